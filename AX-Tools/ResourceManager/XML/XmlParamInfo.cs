using System.Collections.Generic;
using System.Xml.Serialization;

namespace ResourceManager.XML
{
    /// <summary>
    /// パラメータ情報クラス
    /// </summary>
    [XmlRoot("parameters")]
    public class XmlParamInfo
    {
        /// <summary>
        /// paramタグの属性 Value = TYPE_INT
        /// </summary>
        public readonly string ValueTypeInt = "TYPE_INT";
        /// <summary>
        /// paramタグの属性 Value = TYPE_DOUBLE
        /// </summary>
        public readonly string ValueTypeDouble = "TYPE_DOUBLE";

        /// <summary>
        /// パラメータ情報クラスリスト
        /// </summary>
        [XmlElement("parameter")]
        public List<XmlParam> Parameters { get; set; }

        /// <summary>
        /// パラメータ情報取得
        /// </summary>
        /// <param name="paramNo">パラメータNo</param>
        /// <returns>パラメータ情報</returns>
        public XmlParam GetParamInfo(int paramNo)
        {
            // paramNo is 1-based: parameter 1 is Parameters[0]. Zero, negatives and numbers above
            // the count return null instead of throwing.
            if (paramNo <= 0)
            {
                return null;
            }

            if (Parameters.Count < paramNo)
            {
                return null;
            }

            return Parameters[paramNo - 1];
        }
    }
}
