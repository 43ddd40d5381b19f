/*
 * Opens the Settings.dat archive under a base directory and serves what the tool reads from it:
 * localized strings, the driver type list, per-driver parameter tables, AI gain tables and alarm
 * lists. The constructor sets the order of work: open the archive, load the language file, read
 * TypeFile.xml, then build the localized AXD labels and actuator names through getLanguage. Later
 * lookups turn a driver type string into an archive entry and deserialize it through
 * ZipFileOperation. Parameter info and alarm info are cached per instance in two dictionaries, so
 * repeated requests reuse the first object that was built.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ValrivelCommLibrary;
using System.Windows.Data;
using System.Globalization;
using System.Threading;

using System.Xml.Serialization;
using ResourceManager.XML;

namespace ResourceManager
{
    public class ResourceManager
    {
        /// <summary>
        /// Culture names passed as lang. Each one selects the archive entry
        /// Settings/Strings_&lt;lang&gt;.xml in SetLanguage and also becomes the thread culture
        /// there.
        /// </summary>
        public static readonly string LANG_JAPAN = "ja-JP";
        public static readonly string LANG_KORIA = "ko-KR";
        public static readonly string LANG_ENGLISH = "en-US";
        public static readonly string LANG_TRADITIONAL_CHINESE = "zh-TW";
        public static readonly string LANG_SIMPLIFIED_CHINESE = "zh-CN";
        /// <summary>
        /// Pattern for DateTime.ToString. The slash and the colon are format characters, so the
        /// current culture's date and time separators take their place.
        /// </summary>
        public static readonly string TIME_FORMAT_STRING = "yyyy/MM/dd HH:mm:ss";
        /// <summary>
        /// Joins a driver type label and an actuator label into one string. GetXml splits on this
        /// same text, so the spaces around the slash are part of the match.
        /// </summary>
        public static readonly string DRIVER_ACT_SPLIT_VALUE = " / ";

        /// <summary>
        /// Driver type labels. Callers' driverType strings are compared against these with plain
        /// string equality, so case and spacing must match exactly.
        /// </summary>
        public static readonly string OTHER_TYPE = "Other type";
        public static readonly string UNDEFINE_TYPE = "Undefine";
        public static readonly string UNDEFINE_type = "Undefine type";
        public static readonly string OLD_TYPE = "Old type";
        public static readonly string C_TYPE = "C type";
        public static readonly string H_TYPE = "H type";
        public static readonly string GH_TYPE = "GH type";
        public static readonly string S_TYPE = "S type";
        public static readonly string GS_TYPE = "GS type";
        public static readonly string TS_TYPE = "TS type";
        public static readonly string TH_TYPE = "TH type";
        public static readonly string MU_TYPE = "MU type";
        public static readonly string XS_TYPE = "XS type";
        public static readonly string AXDH_TYPE = "AXD-H type";
        public static readonly string AXDS_TYPE = "AXD-S type";
        public static readonly string AXDM_TYPE = "AXD-M type";
        /// <summary>
        /// Not readonly. The constructor fills these from empty with the type label, the separator
        /// and a localized actuator name, so they stay empty until a ResourceManager has been
        /// constructed.
        /// </summary>
        public static string AXDS_TYPE_540672 = "";
        public static string AXDS_TYPE_2097152 = "";
        public static string AXDH_TYPE_540672 = "";
        public static string AXDH_TYPE_2097152 = "";
        public static string AXDM_TYPE_540672 = "";

        /// <summary>
        /// Starting ModelName. It is in none of the AI gain model lists, so GetXmlAIGainTableInfo
        /// returns null until ModelName is set to a listed model.
        /// </summary>
        public static readonly string DEFAULT_MODELNAME = "AX Series";

        public enum USER_KIND
        {
            ADMIN,
            USER,
            MEISTER
        }

        /// <summary>
        /// Applied to the archive before it is opened. Every later entry read goes through the
        /// archive opened with it.
        /// </summary>
        private readonly string ZipPassword = "<zip-password>";
        /// <summary>
        /// Appended to the base directory with no separator in between, so baseDirectory must
        /// already end with one.
        /// </summary>
        private readonly string ZipFile = "Settings.dat";

        private readonly string DictionaryKey = "Strings";
        private readonly string XPath = "strings";

        /// <summary>
        /// Opened once in the constructor and reused for every later archive read.
        /// </summary>
        private ZipFileOperation _zipFileOperation;

        /// <summary>
        /// Rebuilt by each SetLanguage call. GetResouceDictionary hands out this instance.
        /// </summary>
        private ResourceDictionary _resDir;

        private string _zipDirectory;

        /// <summary>
        /// Maps a driver type string to its parameter info. Aliases are mapped to S_TYPE first, and
        /// an entry is added only when a driver in TypeFile matched.
        /// </summary>
        Dictionary<string, TypeFileManager> _xmlDictionary = new Dictionary<string, TypeFileManager>();
        /// <summary>
        /// Maps an alarm file path to its deserialized contents, which already hold localized text.
        /// At most two keys arise: the general file and the AXD file.
        /// </summary>
        Dictionary<string, XmlVALRIVELInfoAlm> _xmlAlmInfoDictionary = new Dictionary<string, XmlVALRIVELInfoAlm>();

        /// <summary>
        /// Null if TypeFile.xml is missing or fails to deserialize. In that case GetXml returns
        /// null.
        /// </summary>
        private XmlTypeFile _TypeFile;

        #region **xmlファイル情報**
        /// <summary>
        /// xmlファイルのエンコード情報
        /// </summary>
        public readonly string XML_ENCODING = "UTF-8";
        public readonly string ROOT_FOLDER = "Settings";

        /// <summary>ドライバタイプ情報</summary>
        public XmlTypeFile TypeFile { get { return _TypeFile; } }
        /// <summary>アブソデックスCOM</summary>
        private ValrivelComm _valrivelComm;

        /// <summary>
        /// ValrivelComの取得
        /// </summary>
        public ValrivelComm ValrivelComm { get { return _valrivelComm; } }
        /// <summary>装置との接続タイプ</summary>
        public String ConnectDriverType { get; set; }
        /// <summary>ROMバージョン</summary>
        public string RomVer { get; set; }
        /// <summary>ドライバのステータス</summary>
        public DriverStatusClass DriverStatusClass { get; set; }
        /// <summary>モデル名情報</summary>
        public string ModelName { get; set; } = DEFAULT_MODELNAME;

        public USER_KIND UserAccount { get; private set; }

        /// <summary>
        /// SetLanguage sets this only after all of its steps succeed, so a failed language load
        /// leaves the previous value.
        /// </summary>
        public string AppLang { get; set; }
        #endregion
        #region **モデル毎のゲイン調整表名情報**
        /// <summary>
        /// Models that have AI gain tables, one list per driver type. GetFileName matches ModelName
        /// against these with exact, case-sensitive equality.
        /// </summary>
        private readonly string[] AIGainTHModel = new string[] { "AX1150T", "AX1210T", "AX410WT", "AX4150T", "AX4300T", "AX4500T" };
        private readonly string[] AIGainTSModel = new string[] { "AX1022T", "AX1045T", "AX1075T", "AX2006T", "AX2012T", "AX2018T", "AX4009T", "AX4022T", "AX4045T", "AX4075T" };
        private readonly string[] AIGainMUModel = new string[] { "AX6001M", "AX6003M" };
        private readonly string[] AIGainXSModel = new string[] { "AX7022X", "AX7045X" };
        #endregion

        /// <summary>
        /// The order matters. The archive must be open before SetLanguage reads from it, and the
        /// language must be loaded before getLanguage builds the AXD labels and actuator names.
        /// </summary>
        public ResourceManager(string lang, string baseDirectory, ValrivelComm valrivelComm, USER_KIND _userAccount)
        {
            this._valrivelComm = valrivelComm;
            this._zipDirectory = baseDirectory;
            this._zipFileOperation = new ZipFileOperation();
            this._zipFileOperation.ZipFileOpen(_zipDirectory + ZipFile, ZipPassword);
            // Loads Strings_<lang>.xml, fills the resource dictionary and switches this thread's
            // culture. On any exception it returns false.
            SetLanguage(lang);

            // A missing or malformed entry leaves _TypeFile null. The check below handles that
            // case, and so does GetXml.
            _TypeFile = this._zipFileOperation.DeserializeZipFile_FileName<XmlTypeFile>(ROOT_FOLDER + "/TypeFile.xml", XML_ENCODING);

            this.UserAccount = _userAccount;

            // Gives, for example, AXD-S type / <text for RES_ID_AXD_ACTUATOR_540672>. This is the
            // combined form that GetXml later splits on DRIVER_ACT_SPLIT_VALUE.
            AXDS_TYPE_540672 = AXDS_TYPE_540672 + AXDS_TYPE + DRIVER_ACT_SPLIT_VALUE + getLanguage("RES_ID_AXD_ACTUATOR_540672");
            AXDS_TYPE_2097152 = AXDS_TYPE_2097152 + AXDS_TYPE + DRIVER_ACT_SPLIT_VALUE + getLanguage("RES_ID_AXD_ACTUATOR_2097152");
            AXDH_TYPE_540672 = AXDH_TYPE + DRIVER_ACT_SPLIT_VALUE + getLanguage("RES_ID_AXD_ACTUATOR_540672");
            AXDH_TYPE_2097152 = AXDH_TYPE + DRIVER_ACT_SPLIT_VALUE + getLanguage("RES_ID_AXD_ACTUATOR_2097152");
            AXDM_TYPE_540672 = AXDM_TYPE + DRIVER_ACT_SPLIT_VALUE + getLanguage("RES_ID_AXD_ACTUATOR_540672");

            // With no driver list there are no actuator names to localize, so construction ends
            // here with every other field already set.
            if (_TypeFile == null || _TypeFile.Drivers == null) return;
            foreach (var dr in _TypeFile.Drivers)
            {
                // Replaces each actuator with its localized text, looked up by ActuatorID. GetXml
                // compares the actuator half of a driver type string against this name, so both
                // sides come from the same language.
                if (!string.IsNullOrEmpty(dr.ActuatorID)) dr.Actuator = getLanguage(dr.ActuatorID);
            }
        }

        public string getLanguage(string key)
        {
            return LanguageXmlSettings.getValue(key);
        }
        public string getLanguageNoValueBlank(string key)
        {
            return LanguageXmlSettings.getValueNoError(key);
        }

        /// <summary>
        /// Loads one language: first the string table into LanguageXmlSettings, then a new
        /// ResourceDictionary, then this thread's culture. Any exception returns false, and steps
        /// completed before the failure stay in effect.
        /// </summary>
        private bool SetLanguage(string lang)
        {
            try
            {
                // For lang ja-JP this becomes Settings/Strings_ja-JP.xml.
                string zipFileName = ROOT_FOLDER + "/Strings_" + lang + ".xml";
                LanguageXmlSettings.Initialize(_zipFileOperation, zipFileName);

                // Exposes the same language document to XAML bindings under the dictionary key
                // Strings, rooted at the strings element.
                XmlDataProvider xmlDataProvider = new XmlDataProvider();
                xmlDataProvider.Document = this._zipFileOperation.GetFileData_XML(zipFileName);
                xmlDataProvider.XPath = XPath;

                _resDir = new ResourceDictionary();
                _resDir.Add(DictionaryKey, xmlDataProvider);
                // 画面の {DynamicResource RES_ID_…} が引けるように文字列をキーで持たせる
                foreach (System.Xml.XmlNode node in xmlDataProvider.Document.SelectNodes(XPath + "/string")) _resDir[node.Attributes["name"].Value] = node.Attributes["value"].Value;

                // new CultureInfo throws for an unknown name, which lands in the catch. Only the
                // calling thread's cultures change.
                Thread.CurrentThread.CurrentCulture = new CultureInfo(lang);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(lang);

                this.AppLang = lang;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Settings.datに指定言語の文字列ファイルがあるか
        /// </summary>
        public bool HasLanguage(string lang)
        {
            // Matching ignores case, as in GetMatchZipEntry.
            return this._zipFileOperation.GetMatchZipEntry(ROOT_FOLDER + "/Strings_" + lang + ".xml") != null;
        }

        /// <summary>
        /// Returns null if SetLanguage failed before it created a dictionary.
        /// </summary>
        public ResourceDictionary GetResouceDictionary()
        {
            return _resDir;
        }

        /// <summary>
        /// Resolves a driver type string to its parameter info. Aliases are mapped first, then the
        /// cache is checked, then the TypeFile drivers are scanned for the first whose Type (and
        /// Actuator, when one is given) matches. That driver's ParamFile is deserialized and the
        /// result is cached.
        /// </summary>
        private TypeFileManager GetXml(string driverType)
        {
            if (TypeFile == null || TypeFile.Drivers == null) return null;

            // Undefined and old type labels share the S type table. The alias also becomes the
            // cache key.
            if (driverType == UNDEFINE_TYPE || driverType == OLD_TYPE || driverType == UNDEFINE_type)
            {
                driverType = S_TYPE;
            }
            TypeFileManager typeFileManager = null;

            // 指定タイプの情報をキャッシュに持っているかチェック
            if (_xmlDictionary.ContainsKey(driverType))
            {
                typeFileManager = _xmlDictionary[driverType];
                return typeFileManager;
            }

            typeFileManager = new TypeFileManager();
            foreach (XmlTypeFile_Driver driver in TypeFile.Drivers)
            {
                // AXD-S type / X splits into [AXD-S type, X]. A plain label such as H type gives
                // one element, so only Type is compared.
                string[] driverActuatorValues = driverType.Split(DRIVER_ACT_SPLIT_VALUE, StringSplitOptions.RemoveEmptyEntries);

                // An empty driverType splits into nothing and matches no driver.
                if (driverActuatorValues.Length == 0 || driver.Type != driverActuatorValues[0])
                {
                    continue; // Type not same.
                }

                // The actuator is accepted when the text is equal or when
                // DriverTypeManager.IsMatchResolution accepts the pair. Elements after the second
                // are ignored.
                if (driverActuatorValues.Length > 1 && driver.Actuator != driverActuatorValues[1] && 
                    !DriverTypeManager.IsMatchResolution(driver.Actuator, driverActuatorValues[1]))
                {
                    continue; // Actuator not same.
                }

                // A driver with no ParamFile still matches and is cached with XmlParamInfo null. A
                // ParamFile that names a missing entry also gives null.
                if (!string.IsNullOrEmpty(driver.ParamFile))
                {
                    typeFileManager.XmlParamInfo = this._zipFileOperation.DeserializeZipFile_FileName<XmlParamInfo>(ROOT_FOLDER + "/" + driver.ParamFile, XML_ENCODING);
                }

                // キャッシュリストへ
                _xmlDictionary.Add(driverType, typeFileManager);
                // Stops at the first matching driver, so driver order in TypeFile.xml decides
                // between candidates.
                break;
            }

            // If no driver matched, this is an empty manager that was never cached. The next call
            // for the same type scans again, and the caller gets a null XmlParamInfo.
            return typeFileManager;
        }

        public XmlParamInfo GetXmlParamInfo(string driverType)
        {
            TypeFileManager typeFileManager = GetXml(driverType);
            if (typeFileManager == null)
            {
                return null;
            }
            return typeFileManager.XmlParamInfo;
        }

        /// <summary>
        /// Picks a file name from the driver type and ModelName, then loads the _P, _I and _D
        /// tables. Types other than TH, TS, MU and XS, or a ModelName missing from that type's
        /// list, return null.
        /// </summary>
        public AIGainTableInfo GetXmlAIGainTableInfo(string driverType)
        {
            string fileName = string.Empty;
            if (driverType == TH_TYPE)
            {
                fileName = GetFileName("TH", AIGainTHModel);
            }
            else if (driverType == TS_TYPE)
            {
                fileName = GetFileName("TS", AIGainTSModel);
            }
            else if (driverType == MU_TYPE)
            {
                fileName = GetFileName("MU", AIGainMUModel);
            }
            else if (driverType == XS_TYPE)
            {
                fileName = GetFileName("XS", AIGainXSModel);
            }

            if (fileName == string.Empty)
            {
                return null;
            }

            // TS type with ModelName AX1022T gives Settings/AIGain/TS_AX1022T, which then yields
            // TS_AX1022T_P.xml and its _I and _D siblings.
            fileName = ROOT_FOLDER + "/AIGain/" + fileName;
            XmlG2Gain pGains = this._zipFileOperation.DeserializeZipFile_FileName<XmlG2Gain>($"{fileName}_P.xml", XML_ENCODING);
            XmlG2Gain iGains = this._zipFileOperation.DeserializeZipFile_FileName<XmlG2Gain>($"{fileName}_I.xml", XML_ENCODING);
            XmlG2Gain dGains = this._zipFileOperation.DeserializeZipFile_FileName<XmlG2Gain>($"{fileName}_D.xml", XML_ENCODING);

            // All three tables are required: one missing or unreadable file returns null for the
            // whole set. Nothing is cached, so each call reads the archive again.
            if (pGains == null || iGains == null || dGains == null) return null;
            return new AIGainTableInfo(pGains, iGains, dGains);
        }

        private string GetFileName(string driverName, string[] modelNames)
        {
            // Ordinal equality: AX1022T matches, but ax1022t does not.
            int index = Array.IndexOf(modelNames, this.ModelName);
            if (index < 0)
            {
                // Invalid model name.
                return string.Empty;
            }
            return driverName + "_" + modelNames[index];
        }

        /// <summary>
        /// Loads the alarm list for a driver type, using a separate file for AXD drivers. Each
        /// message id is replaced by its localized text before caching.
        /// </summary>
        public XmlVALRIVELInfoAlm GetXmlVALRIVELInfo(string driverType)
        {
            // アラーム情報を取得する
            string fileName = ROOT_FOLDER + "/VALRIVELInfo/AlmInfo.xml";
            if (DriverTypeManager.IsAXDDriver(driverType)) fileName = ROOT_FOLDER + "/VALRIVELInfo/AlmInfo_AXD.xml";

            // すでにキャッシュにある？
            if (_xmlAlmInfoDictionary.ContainsKey(fileName))
            {
                // Cached objects already hold localized text, so they are returned without being
                // translated again.
                return _xmlAlmInfoDictionary[fileName];
            }

            XmlVALRIVELInfoAlm xmlAbso = this._zipFileOperation.DeserializeZipFile_FileName<XmlVALRIVELInfoAlm>(fileName, XML_ENCODING);
            foreach (XmlAlmInfos almInfo in xmlAbso.AlmInfos)
            {
                // Overwrites the id in place, so afterwards MsgId holds display text rather than
                // the key. Cached lists keep the language that was active when they were first
                // loaded.
                almInfo.MsgId = getLanguage(almInfo.MsgId);
            }

            // キャッシュにセットする
            _xmlAlmInfoDictionary[fileName] = xmlAbso;

            return xmlAbso;
        }
    }

    /// <summary>
    /// Cache value for GetXml. Holds one matched driver's parameter info, or null if that driver
    /// has no parameter file.
    /// </summary>
    public class TypeFileManager
    {
        XmlParamInfo _xmlParamInfo;
        public XmlParamInfo XmlParamInfo { get { return _xmlParamInfo; } set { _xmlParamInfo = value; } }
    }
}
