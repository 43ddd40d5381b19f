using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace ResourceManager
{
    /// <summary>
    /// Lookups go through static members, and the string cache is static and shared by every
    /// instance.
    /// </summary>
    internal class LanguageXmlSettings : XmlDocument
    {
         static Regex translateRegex = new Regex("_@_(?<key>)");

        /// <summary>
        /// singleton instance
        /// </summary>
        private static LanguageXmlSettings _instance = null;

        static Dictionary<string, string> stringDictionary = new Dictionary<string, string>();

        private const string ERROR_MESSAGE_FILE_NOT_FOUND = "【Error】Language File not found!";

        private LanguageXmlSettings()
        {
        }

        /// <summary>
        /// _instance is assigned only after loading finishes. If the file is missing or unreadable,
        /// it still holds an empty document, and lookups return the not-found text.
        /// </summary>
        public static void Initialize(ZipFileOperation zipFileOperation, string resourcePath)
        {
            LanguageXmlSettings languageXmlSettings = new LanguageXmlSettings();
            languageXmlSettings.OnInitialize(zipFileOperation, resourcePath);
            _instance = languageXmlSettings;
        }

        public static string getValue(string name)
        {
            if (_instance == null)
            {
                return "![key:" + name + " not found]!";
            }

            // Names loaded at initialisation are answered here. A duplicated name therefore
            // returns its first value and never reaches the count check below.
            if (stringDictionary.ContainsKey(name))
            {
                return stringDictionary[name];
            }

            // Only string elements directly under a root element named strings match.
            XmlNodeList xnList = _instance.SelectNodes("strings/string[@name='" + name + "']");
            if (xnList == null || xnList.Count < 1)
            {
                return "![key:" + name + " not found]!";
            }
            else if (xnList.Count > 1)
            {
                return "![key:" + name + " found " + xnList.Count.ToString() + " times]!";
            }
            else if (xnList.Count == 1)
            {
                if (!stringDictionary.ContainsKey(name))
                {
                    // The matching element must carry a value attribute; without it this line
                    // throws.
                    stringDictionary.Add(name, xnList[0].Attributes["value"].Value);
                }
                return xnList[0].Attributes["value"].Value;
            }
            return "";
        }

        /// <summary>
        /// Same lookup as getValue, but every failure, including no instance, yields an empty
        /// string instead of a marker text.
        /// </summary>
        public static string getValueNoError(string name)
        {
            if (_instance == null)
            {
                return "";
            }

            if (stringDictionary.ContainsKey(name))
            {
                return stringDictionary[name];
            }

            XmlNodeList xnList = _instance.SelectNodes("strings/string[@name='" + name + "']");
            if (xnList == null || xnList.Count < 1)
            {
                return "";
            }
            else if (xnList.Count > 1)
            {
                return "";
            }
            else if (xnList.Count == 1)
            {
                if (!stringDictionary.ContainsKey(name))
                {
                    stringDictionary.Add(name, xnList[0].Attributes["value"].Value);
                }
                return xnList[0].Attributes["value"].Value;
            }
            return "";
        }

        /// <summary>
        /// 言語ファイルを読み込み、文字列辞書を作成する
        /// </summary>
        private void OnInitialize(ZipFileOperation zipFileOperation, string resourcePath)
        {
            // A null stream means the resource is absent, and the document then stays empty.
            using (Stream languageFileStream = zipFileOperation.GetFileStream(resourcePath))
            {
                if (languageFileStream == null)
                {
                    return;
                }

                try
                {
                    // With no resolver, DTDs and external entities referenced by the file are not
                    // fetched.
                    this.XmlResolver = null;
                    this.Load(languageFileStream);
                }
                catch (System.Exception)
                {
                    return;
                }

                XmlElement root = this.DocumentElement;
                if (root == null)
                {
                    return;
                }

                // Only direct children named string are cached, and the first occurrence of a name
                // wins. Each needs name and value attributes, or the exception escapes Initialize.
                foreach (XmlNode child in root.ChildNodes)
                {
                    if (child.Name.CompareTo("string") == 0)
                    {
                        string name = child.Attributes["name"].Value;
                        if (!stringDictionary.ContainsKey(name))
                        {
                            stringDictionary.Add(name, child.Attributes["value"].Value);
                        }
                    }
                }
            }
            return;
        }
    }
}
