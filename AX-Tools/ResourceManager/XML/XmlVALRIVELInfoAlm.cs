using System.Collections.Generic;
using System.Xml.Serialization;

namespace ResourceManager.XML
{
    /// <summary>
    /// アラーム情報クラス
    /// </summary>
    [XmlRoot("AlmInfos")]
    public class XmlVALRIVELInfoAlm
    {
        // アラーム情報リスト
        [XmlElement("AlmInfo")]
        public List<XmlAlmInfos> AlmInfos { get; set; }
    }

    /// <summary>
    /// アラーム情報クラス（1件分）
    /// </summary>
    public class XmlAlmInfos
    {
        // アラームコード
        [XmlAttribute("ALM_CODE")]
        public string AlmCode { get; set; }

        // アラームメッセージ
        [XmlAttribute("MSG_ID")]
        public string MsgId { get; set; }

        // 備考
        [XmlAttribute("REMARKS")]
        public string Remarks { get; set; }
    }
}
