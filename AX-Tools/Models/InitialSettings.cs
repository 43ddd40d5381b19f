using System;
using System.IO;
using System.Xml.Serialization;

namespace AX_Tools.Models
{
    /// <summary>
    /// 初期設定ファイル(InitialSettings.xml、プログラムと同じフォルダ)
    /// </summary>
    [XmlRoot("InitialSettings")]
    public class InitialSettings
    {
        /// <summary>初期設定ファイルのパス</summary>
        public static string SettingsFilePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InitialSettings.xml");

        /// <summary>初期言語</summary>
        public string Language { get; set; }
    }
}
