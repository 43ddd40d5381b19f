/*
 * Describes the layout of one gain table file for XmlSerializer: a gains root holding repeated
 * gain elements, each carrying sixteen attributes G1_0 to G1_15. The values stay strings here.
 * AIGainTableInfo.GetGains converts them to doubles and uses element order as the G2 index.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ResourceManager.XML
{
    /// <summary>
    /// ゲイン情報クラス
    /// </summary>
    [XmlRoot("gains")]
    public class XmlG2Gain
    {
        /// <summary>
        /// ゲイン情報クラスリスト
        /// </summary>
        [XmlElement("gain")]
        public List<XmlG2Gains> G2Gains { get; set; }
    }

    /// <summary>
    /// ゲイン情報クラス（1行分）
    /// </summary>
    public class XmlG2Gains
    {
        [XmlAttribute("G1_0")]
        public string G1_0 { get; set; }

        [XmlAttribute("G1_1")]
        public string G1_1 { get; set; }

        [XmlAttribute("G1_2")]
        public string G1_2 { get; set; }

        [XmlAttribute("G1_3")]
        public string G1_3 { get; set; }

        [XmlAttribute("G1_4")]
        public string G1_4 { get; set; }

        [XmlAttribute("G1_5")]
        public string G1_5 { get; set; }

        [XmlAttribute("G1_6")]
        public string G1_6 { get; set; }

        [XmlAttribute("G1_7")]
        public string G1_7 { get; set; }

        [XmlAttribute("G1_8")]
        public string G1_8 { get; set; }

        [XmlAttribute("G1_9")]
        public string G1_9 { get; set; }

        [XmlAttribute("G1_10")]
        public string G1_10 { get; set; }

        [XmlAttribute("G1_11")]
        public string G1_11 { get; set; }

        [XmlAttribute("G1_12")]
        public string G1_12 { get; set; }

        [XmlAttribute("G1_13")]
        public string G1_13 { get; set; }

        [XmlAttribute("G1_14")]
        public string G1_14 { get; set; }

        /// <summary>
        /// Last column. XmlSerializer ignores any attributes in the file beyond G1_15.
        /// </summary>
        [XmlAttribute("G1_15")]
        public string G1_15 { get; set; }
    }
}
