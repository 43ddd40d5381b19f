/*
 * Holds the user's chosen language for XML serialization. SetLanguage stores the new value and
 * immediately writes the whole object to the user settings file.
 */
using System.Xml.Serialization;

namespace AX_Tools.Models
{
    /// <summary>
    /// ユーザー設定(user_setting.xml)
    /// </summary>
    [XmlRoot("UserSettings")]
    public class UserSettings
    {
        /// <summary>使用する言語</summary>
        public string Language { get; set; } = string.Empty;

        /// <summary>
        /// 言語を変更し、ユーザー設定を保存する
        /// </summary>
        public void SetLanguage(string lang)
        {
            this.Language = lang;
            XMLSerializer.SaveSettings(this);
        }
    }
}
