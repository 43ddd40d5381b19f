/*
 * Classifies a connected drive into a driver type string, using its ROM version string and a few
 * parameter reads, then answers capability questions about such strings. GetType gets a numeric
 * version from GetVer and chooses a type by keyword and version range. For the GS3 and AXD
 * families it also reads the driver version, resolution and model parameters over ValrivelComm.
 * The Check* and IsAXD* predicates look only at the resulting type strings: AXD families are
 * matched by prefix and resolution by substring. ChkDriverTypeAsync compares the connected type
 * with a requested one; on an AXDS or AXDH resolution mismatch it asks the user, switches
 * resolution, waits for the link to reopen and re-reads the resolution.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ValrivelCommLibrary;

namespace ResourceManager
{
    /// <summary>
    /// ドライバタイプ定義
    /// </summary>
    public static class DriverTypeManager
    {
        /// <summary>
        /// Resolution values as the drive reports them in parameter 1014. They are compared whole
        /// against that reading and also searched for as substrings inside AXD driver type strings,
        /// so an AXD type name carries its resolution.
        /// </summary>
        public static readonly string RESOLUTION = "540672";
        public static readonly string RESOLUTION_E = "2097152";
        private static readonly string AX1R = "AX1R";
        private static readonly string AX2R = "AX2R";
        private static readonly string AX4R = "AX4R";
        private static readonly string AX6R = "AX6R";

        /// <summary>
        /// 機種毎ドライバータイプを取得．error時 UNDEFINE_TYPEを返却
        /// </summary>
        /// <param name="strRomVer">ROMバージョン</param>
        /// <param name="_ValrivelComm">ValrivelComm</param>
        /// <returns>ドライバ名</returns>
        public static string GetType(string strRomVer, ValrivelComm _ValrivelComm)
        {
            // 返却値初期化
            string strType = ResourceManager.UNDEFINE_TYPE;

            // ROMバージョン取得
            double dValue;
            // GetVer fails on null, on strings shorter than four characters and on an unparsable
            // number, and each of these cases returns UNDEFINE_TYPE.
            if (false == GetVer(strRomVer, out dValue))
            {
                // ROMバージョンの取得に失敗した場合はUNDIFINE
                return strType;
            }

            // Strings of seven characters or fewer are never classified and fall through to
            // UNDEFINE_TYPE at the end, even when the version parsed.
            if (7 < strRomVer.Length)
            {
                // Branch order settles overlaps: MU wins over everything. Because "AXD" also
                // contains "X", an AXD string with a version from 7.0 up to but not including 8.0
                // is returned as XS before the AXD branch is reached.
                if (-1 != strRomVer.IndexOf("MU"))
                {
                    return ResourceManager.MU_TYPE;
                }
                else if ((-1 != strRomVer.IndexOf("X")) && ((7 <= dValue) && (8 > dValue)))
                {
                    return ResourceManager.XS_TYPE;
                }
                else if (-1 != strRomVer.IndexOf("GS3"))
                {
                    // 7.0からドライバー版数:*となったのでX230 or X240のチェックを追加
                    string nrelVal = _ValrivelComm.L9_ParamDataOut(1019, true).Value; // ドライバー版数

                    bool isInt = false;
                    int intVal;
                    // Example: a reading of "8" parses to 8, which is greater than 7, giving TH;
                    // "7", "abc" or an empty reading fall through to TS.
                    isInt = int.TryParse(nrelVal, out intVal);

                    // ドライバー版数= '*' or ドライバー版数>7 ならTH
                    if (nrelVal == "*" || (isInt && 7 < Convert.ToDouble(intVal)))
                    {
                        return ResourceManager.TH_TYPE;
                    }

                    // '*'でない かつ ドライバー版数<=7 ならTS
                    // もし '*' 検出 判定に失敗した場合は 安全側に倒してTSを設定する
                    return ResourceManager.TS_TYPE;
                }
                else if (-1 != strRomVer.IndexOf("AXD"))
                {
                    // 7.0からドライバー版数:*となったのでX230 or X240のチェックを追加
                    string nrelVal = _ValrivelComm.L9_ParamDataOut(1019, true).Value; // ドライバー版数
                    //  X用パラメータのdriver<7なら従来通り
                    string stype = _ValrivelComm.L9_ParamDataOut(1014, true).Value; // 分解能
                    // The driver version picks the family (AXDH, AXDM or AXDS), and the resolution
                    // reading then picks the variant within AXDH and AXDS.
                    string modelType = _ValrivelComm.L9_ParamDataOut(1006, true).Value ?? "";   // モデル種類
                    bool isInt = false;
                    int intVal;
                    isInt = int.TryParse(nrelVal, out intVal);

                    // ドライバー版数= '*' or ドライバー版数>7 ならAXDHとして分解能から判定
                    if (nrelVal == "*" || (isInt && 7 < Convert.ToDouble(intVal)))
                    {
                        return GetAXDH_ModelType(stype, modelType);
                    }

                    // This is checked only after the AXDH test, so "5" here means AXDM. Every
                    // other value, including a failed or non-numeric read, becomes AXDS.
                    if (nrelVal == "5")
                    {
                        return ResourceManager.AXDM_TYPE_540672;   // ドライバ種別:5 なら540672固定
                    }

                    return GetAXDS_ModelType(stype, modelType);
                }
                else if ((-1 != strRomVer.IndexOf("GS")) && ((3.58 <= dValue) && (4 > dValue)))
                {
                    // Reached only for strings without "GS3" that contain "GS" and have versions
                    // from 3.58 up to but not including 4. For example, a GS string at 3.55 skips
                    // this and becomes S_TYPE on the next test.
                    return ResourceManager.GS_TYPE;
                }
                else if ((3.5 <= dValue) && (4 > dValue))
                {
                    // Any remaining version from 3.5 up to but not including 4 is S, whatever
                    // keyword the string carries.
                    return ResourceManager.S_TYPE;
                }
                else if ((-1 != strRomVer.IndexOf("GH")) && ((3.18 <= dValue) && (3.5 > dValue)))
                {
                    // GH needs both the keyword and the range 3.18 up to but not including 3.5; a
                    // GH string at 3.10 drops to the next test and becomes H.
                    return ResourceManager.GH_TYPE;
                }
                else if ((3.0 <= dValue) && (3.5 > dValue))
                {
                    return ResourceManager.H_TYPE;
                }
                else if ((1.2 <= dValue) && (3.0 > dValue))
                {
                    // C covers 1.2 up to but not including 3.0, and everything below 1.2 is OLD.
                    return ResourceManager.C_TYPE;
                }
                else if (1.2 > dValue)
                {
                    return ResourceManager.OLD_TYPE;
                }
            }

            // Versions of 4.0 or more that matched none of the keywords, such as a plain 5.0, end
            // here as UNDEFINE_TYPE.
            return strType;
        }
        /// <summary>
        /// Any resolution other than exactly RESOLUTION_E, including an empty or failed reading,
        /// yields the 540672 variant.
        /// </summary>
        private static string GetAXDS_ModelType(string resolution, string modelVal)
        {
            if (modelVal == null)
            {
                return ResourceManager.AXDS_TYPE_540672;
            }
            if (resolution == RESOLUTION_E)
            {
                return ResourceManager.AXDS_TYPE_2097152;
            }
            return ResourceManager.AXDS_TYPE_540672;
        }
        /// <summary>
        /// Same rule as the AXDS helper, mapped onto the AXDH constants.
        /// </summary>
        private static string GetAXDH_ModelType(string resolution, string modelVal)
        {
            if (modelVal == null)
            {
                return ResourceManager.AXDH_TYPE_540672;
            }

            if (resolution == RESOLUTION_E)
            {
                return ResourceManager.AXDH_TYPE_2097152;
            }
            return ResourceManager.AXDH_TYPE_540672;
        }

        /// <summary>
        /// ROMバージョン文字列からバージョン値を取得する
        /// </summary>
        /// <param name="strRomVer">ROMバージョン文字列</param>
        /// <param name="dbVer">ROMバージョン</param>
        /// <returns>成否true/false</returns>
        public static bool GetVer(string strRomVer, out double dbVer)
        {
            // dbVer is set to 0 on this path so that the out parameter is always assigned.
            if (null == strRomVer || 4 > strRomVer.Length)
            {
                dbVer = 0;
                return false;
            }

            // The first three characters are skipped as a prefix. The integer part is kept whole;
            // after the point, digits are appended only until the first non-digit, and isParse
            // then stops every later segment as well.
            string strTmp = strRomVer.Substring(3);
            string[] versions = strTmp.Split(".");
            bool isParse = false;
            strTmp = versions[0];

            if (1 < versions.Length)
            {
                // 小数点も付けておく
                strTmp += ".";
                // Example: "Ver3.58X" becomes "3.58X", splits into "3" and "58X", and builds
                // "3.58", which parses to 3.58. "Ver7.1.2" builds "7." then "1" then "2", which
                // parses to 7.12.
                for (int index = 1; index < versions.Length; index++)
                {
                    for (int verIndex = 0; verIndex < versions[index].Length; verIndex++)
                    {
                        if (true == isParse)
                        {
                            break;
                        }

                        int iChk;
                        if (false == int.TryParse(versions[index][verIndex].ToString(), out iChk))
                        {
                            isParse = true;
                            break;
                        }

                        strTmp += iChk.ToString();
                    }
                }
            }

            // The integer part is not filtered, so "Ver3A.5" builds "3A.5" and fails here.
            if (false == double.TryParse(strTmp, out dbVer))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// ドライバ種別チェック
        /// </summary>
        /// <param name="driverType">ドライバタイプ</param>
        /// <returns>ドライバ種別パラメータの有無</returns>
        public static bool CheckParamType(string driverType)
        {
            // Returns true only for H, GH, S, GS, TS, TH, MU, XS, or a string starting with an AXD
            // family prefix. Any other string returns false.
            if (driverType == ResourceManager.H_TYPE)
            {
                return true;
            }
            if (driverType == ResourceManager.GH_TYPE)
            {
                return true;
            }
            if (driverType == ResourceManager.S_TYPE)
            {
                return true;
            }
            if (driverType == ResourceManager.GS_TYPE)
            {
                return true;
            }
            if (driverType == ResourceManager.TS_TYPE)
            {
                return true;
            }
            if (driverType == ResourceManager.TH_TYPE)
            {
                return true;
            }
            if (driverType == ResourceManager.MU_TYPE)
            {
                return true;
            }
            if (driverType == ResourceManager.XS_TYPE)
            {
                return true;
            }
            if (IsAXDDriver(driverType))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// ドライバ種別チェック
        /// </summary>
        /// <param name="driverType">ドライバタイプ</param>
        /// <returns>成否</returns>
        public static bool CheckCompareType(string driverType)
        {
            // A narrower set than CheckParamType: H, GH, S and GS are left out.
            if (driverType == ResourceManager.TS_TYPE)
            {
                return true;
            }
            if (driverType == ResourceManager.TH_TYPE)
            {
                return true;
            }
            if (driverType == ResourceManager.MU_TYPE)
            {
                return true;
            }
            if (driverType == ResourceManager.XS_TYPE)
            {
                return true;
            }
            if (IsAXDDriver(driverType))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// ドライバ種別チェック
        /// </summary>
        /// <param name="driverType">ドライバ名</param>
        /// <returns>成否</returns>
        public static bool CheckPointtableType(string driverType)
        {
            // Narrower again: MU is also left out, which leaves TS, TH, XS and the AXD types.
            if (driverType == ResourceManager.TS_TYPE)
            {
                return true;
            }
            if (driverType == ResourceManager.TH_TYPE)
            {
                return true;
            }
            if (driverType == ResourceManager.XS_TYPE)
            {
                return true;
            }
            if (IsAXDDriver(driverType))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// パラメータがAXD型かどうか
        /// </summary>
        /// <param name="driverType">ドライバータイプ</param>
        /// <returns>成否</returns>
        public static bool IsAXDDriver(string driverType)
        {
            // The family checks match with StartsWith, so a type string that carries a resolution
            // or other text after the family prefix still counts.
            if (null == driverType)
            {
                return false;
            }

            if (IsAXDS_Driver(driverType))
            {
                return true;
            }
            if (IsAXDH_Driver(driverType))
            {
                return true;
            }
            if (IsAXDM_Driver(driverType))
            {
                return true;
            }


            return false;
        }

        private static bool IsAXDS_Driver(string driverType)
        {
            if (null == driverType)
            {
                return false;
            }
            if (driverType.StartsWith(ResourceManager.AXDS_TYPE))
            {
                return true;
            }
            return false;
        }
        private static bool IsAXDH_Driver(string driverType)
        {
            if (null == driverType)
            {
                return false;
            }
            if (driverType.StartsWith(ResourceManager.AXDH_TYPE))
            {
                return true;
            }
            return false;
        }
        private static bool IsAXDM_Driver(string driverType)
        {
            if (null == driverType)
            {
                return false;
            }
            if (driverType.StartsWith(ResourceManager.AXDM_TYPE))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Example: an AXD type containing "2097152" gives true. One containing only "540672" gives
        /// false, and so does any non-AXD string.
        /// </summary>
        public static bool IsAXD_EXP_Driver(string driverType)
        {
            if (false == IsAXDDriver(driverType))
            {
                return false;
            }
            if (true == driverType.Contains(RESOLUTION_E))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// The mirror of IsAXD_EXP_Driver: true for AXD types whose string contains "540672".
        /// </summary>
        public static bool IsAXD_NOT_EXP_Driver(string driverType)
        {
            if (false == IsAXDDriver(driverType))
            {
                return false;
            }
            if (true == driverType.Contains(RESOLUTION))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// ポイントテーブル対応バージョンかチェックする
        /// </summary>
        /// <param name="strRomVer">ROMバージョン</param>
        /// <param name="driverType">ドライバーログイン時確認でAXが想定された時はドライバー型を指定</param>
        /// <returns>成否</returns>
        public static bool CheckPointTableVersion(string strRomVer, string driverType)
        {
            // TS/TH/XS機種以外はバージョンによらずNG
            if (false == CheckPointtableType(driverType))
            {
                // Types outside TS, TH, XS and AXD fail whatever the version.
                return false;
            }
            // AXD機種の場合は事前チェック不要。
            if (IsAXDDriver(driverType))
            {
                // AXD types are accepted without reading the version string at all.
                return true;
            }

            // ドライババージョンが2要素以上取得できたか
            string[] version = strRomVer.Replace("Ver", "").Split(".");

            // Example: "Ver4.2GS3" becomes "4" and "2GS3", which gives major 4 and minor 2. A
            // version with no "." ends at the final false.
            if (version.Length >= 2)
            {
                int iMajVer = Convert.ToInt32(version[0]);
                // 小数点以下は先頭の数字だけを読む（"10X" → 10）
                if (false == int.TryParse(new string(version[1].TakeWhile(char.IsAsciiDigit).ToArray()), out int iMinVer))
                {
                    // A minor part with no leading digit, such as "X2", makes the check fail.
                    return false;
                }

                // TS/TH機種とXS機種でO.K.条件を切り分ける
                if (0 < strRomVer.IndexOf("GS3"))
                {
                    // TS/TH機種

                    // Ver4.2以上はO.K.
                    if (4 < iMajVer)
                    {
                        return true;
                    }
                    // TS/TH types pass from 4.2 upward: 4.1 fails, while 4.2 and 5.0 pass. The
                    // keyword must sit after the first character, because IndexOf must be greater
                    // than 0.
                    if ((4 == iMajVer) && (2 <= iMinVer))
                    {
                        return true;
                    }
                }
                else if (0 < strRomVer.IndexOf("X"))
                {
                    // XS機種
                    if (7 < iMajVer)
                    {
                        return true;
                    }
                    // XS types pass from 7.1 upward: 7.0 fails, while 7.1 and 8.0 pass. A string
                    // containing both "GS3" and "X" is judged only by the TS/TH rule above.
                    if ((7 == iMajVer) && (1 <= iMinVer))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// ネットワーク仕様のドライバかどうかを判定する。
        /// </summary>
        /// <param name="driverType">ドライバタイプ</param>
        /// <param name="_ValrivelComm">通信</param>
        /// <returns>ネットワーク仕様ならtrue</returns>
        public static bool ChkXSNetworkSpecDriver(string driverType, ValrivelComm _ValrivelComm)
        {
            if (ResourceManager.TS_TYPE == driverType || ResourceManager.TH_TYPE == driverType || ResourceManager.XS_TYPE == driverType)
            {
                ValrivelCommResult dtGetValue = _ValrivelComm.L9_ParamDataOut(1020, true);// ネットワーク仕様
                // For TS/TH/XS, any successfully read value other than "0" and "1" counts as
                // network spec. A failed read gives false.
                if ((dtGetValue.Result == CONNECT_RESULT.Success) && (dtGetValue.Value != "0") && (dtGetValue.Value != "1"))
                {
                    return true;
                }
            }
            else if (IsAXDDriver(driverType))
            {
                ValrivelCommResult dtGetValue = _ValrivelComm.L9_ParamDataOut(1020, true);// ネットワーク仕様
                if (dtGetValue.Result == CONNECT_RESULT.Success)
                {
                    // AXD types use a stricter list: only "2", "5" or "6" count, and a failed read
                    // gives false.
                    if (dtGetValue.Value == "2" || dtGetValue.Value == "5" || dtGetValue.Value == "6")
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 機種名作成（ex 699TH698H4）
        /// </summary>
        /// <param name="driverType">ドライバタイプ</param>
        /// <param name="strRomVer">ROMバージョン</param>
        /// <param name="dVer">ROMバージョン値</param>
        /// <param name="_ValrivelComm">通信</param>
        /// <returns>機種名</returns>
        public static string GetModelName(string driverType, string strRomVer, double dVer, ValrivelComm _ValrivelComm)
        {
            // ドライバの種類より文字列を切り出し
            string modelType = null;
            // modelType stays null for types with no model-name rule. That selects
            // DEFAULT_MODELNAME at the end, without any parameter read.
            if (driverType == ResourceManager.TS_TYPE || driverType == ResourceManager.TH_TYPE)
            {
                modelType = "T";
            }
            else if (driverType == ResourceManager.MU_TYPE)
            {
                modelType = "M";
            }
            else if (driverType == ResourceManager.XS_TYPE)
            {
                modelType = "X";
            }
            // This is a separate if, not an else-if: AXD types get an empty suffix whatever was
            // set above, and the GS/GH/S test runs only for non-AXD types.
            if (IsAXDDriver(driverType))
            {
                modelType = "";
            }
            else if (driverType == ResourceManager.GS_TYPE
                || driverType == ResourceManager.GH_TYPE
                || (driverType == ResourceManager.S_TYPE && 3.6 <= dVer))
            {
                // S_TYPE takes part only from version 3.6, with an empty suffix. GS and GH get
                // "G", and S below 3.6 keeps null.
                if (driverType != ResourceManager.S_TYPE)
                {
                    modelType = "G";
                }
                else
                {
                    modelType = "";
                }
            }

            if (null != modelType)
            {
                ValrivelCommResult strModelInfo = _ValrivelComm.L9_ParamDataOut(1006, true);
                if (strModelInfo.Result != CONNECT_RESULT.Success)
                {
                    // When the read fails, only the suffix is returned: "T" for TS, or an empty
                    // string for AXD.
                    return modelType;
                }
                // Example: a model value "ABC" read from an XS drive gives "ABCX".
                return strModelInfo.Value + modelType;
            }

            return ResourceManager.DEFAULT_MODELNAME;
        }

        /// <summary>
        /// ドライバ種別チェック(例：TS→THは成功を返却)
        /// </summary>
        /// <param name="driver">ドライバ種別</param>
        /// <param name="resource">ResourceManager</param>
        /// <param name="msgID">メッセージID</param>
        /// <returns>成否</returns>
        public static async Task<bool> ChkDriverTypeAsync(string driver, ResourceManager resource, string msgID)
        {
            ValrivelComm _ValrivelComm = resource.ValrivelComm;
            // If the model information read fails, type stays empty and is passed on unchanged to
            // the comparison.
            ValrivelCommResult dtGetValue = _ValrivelComm.L88_ModelInformation();
            string type = string.Empty;
            if (dtGetValue.Result == CONNECT_RESULT.Success)
            {
                type = DriverTypeManager.GetType(dtGetValue.Value, _ValrivelComm);
            }
            /* 現在のドライブと設定したいドライバの種類をチェック */
            return await ChkDriverTypeAsync(type, driver, resource, msgID);
        }

        /// <summary>
        /// ドライバ種別チェック(例：TS→THは成功を返却)
        /// </summary>
        /// <param name="connectDriver">接続中ドライバ種別</param>
        /// <param name="driver">ドライバ種別</param>
        /// <param name="resource">ResourceManager</param>
        /// <param name="msgID">メッセージID</param>
        /// <returns>成否</returns>
        public static async Task<bool> ChkDriverTypeAsync(string connectDriver, string driver, ResourceManager resource, string msgID)
        {

            // Matching types, including the same AXD family with the same resolution, return true
            // without showing any dialog.
            if (IsSameDriver(connectDriver, driver) == true)
            {
                return true;
            }

            string appName = resource.getLanguage("RES_ID_APPNAME");
            string changeRes;
            // Only a resolution change within AXDS or within AXDH is offered, and changeRes holds
            // the target resolution. AXDM and all other mismatches show the msgID message and
            // fail.
            if ((IsSameDriver(connectDriver, ResourceManager.AXDS_TYPE_540672) == true && IsSameDriver(driver, ResourceManager.AXDS_TYPE_2097152) == true)
                || (IsSameDriver(connectDriver, ResourceManager.AXDH_TYPE_540672) == true && IsSameDriver(driver, ResourceManager.AXDH_TYPE_2097152) == true))
            {
                changeRes = RESOLUTION_E;
            }
            else if ((IsSameDriver(connectDriver, ResourceManager.AXDS_TYPE_2097152) == true && IsSameDriver(driver, ResourceManager.AXDS_TYPE_540672) == true)
                  || (IsSameDriver(connectDriver, ResourceManager.AXDH_TYPE_2097152) == true && IsSameDriver(driver, ResourceManager.AXDH_TYPE_540672) == true))
            {
                changeRes = RESOLUTION;
            }
            else
            {
                MessageBox.Show(Application.Current.MainWindow, resource.getLanguage(msgID), appName, MessageBoxButton.OK, MessageBoxImage.None);
                return false;
            }
            // The user must confirm with OK. Cancel or closing the dialog returns false without
            // sending anything to the drive.
            if (MessageBox.Show(Application.Current.MainWindow, resource.getLanguage("RES_ID_CHANGE_RESOLUTION_MESSAGE"), appName, MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
            {
                return false;
            }
            ValrivelComm _ValrivelComm = resource.ValrivelComm;
            ValrivelCommResult dtGetValue = _ValrivelComm.L25_SwitchResolutionSwitching(changeRes);
            // The switch counts as accepted only when the command reports Success with the value
            // "0". The restart notice is shown before waiting for the drive to reconnect.
            if (dtGetValue.Result == CONNECT_RESULT.Success
             && dtGetValue.Value == "0")
            {
                MessageBox.Show(Application.Current.MainWindow, resource.getLanguage("RES_ID_RESTART_OK_MESSAGE"), appName, MessageBoxButton.OK, MessageBoxImage.None);
            }
            else
            {
                MessageBox.Show(Application.Current.MainWindow, resource.getLanguage("RES_ID_CHANGE_RESOLUTION_ERR_MESSAGE"), appName, MessageBoxButton.OK, MessageBoxImage.None);
                return false;
            }
            // The main window is disabled during the wait so the user cannot act while the link
            // reopens. It is enabled again before any result message appears.
            Application.Current.MainWindow.IsEnabled = false;
            bool isConnectOpen = await IsConnectOpenAsync(resource);
            Application.Current.MainWindow.IsEnabled = true;
            if (!isConnectOpen)
            {
                MessageBox.Show(Application.Current.MainWindow, resource.getLanguage("RES_ID_CHANGE_RESOLUTION_ERR_MESSAGE"), appName, MessageBoxButton.OK, MessageBoxImage.None);
                return false;
            }
            // A reopened link is not enough: the resolution parameter must now equal the requested
            // value, otherwise the change counts as failed.
            if (_ValrivelComm.L9_ParamDataOut(1014, true).Value != changeRes)
            {
                MessageBox.Show(Application.Current.MainWindow, resource.getLanguage("RES_ID_CHANGE_RESOLUTION_ERR_MESSAGE"), appName, MessageBoxButton.OK, MessageBoxImage.None);
                return false;
            }
            return true;
        }
        private static async Task<bool> IsConnectOpenAsync(ResourceManager resource)
        {
            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
            /* 通信チェック */
            stopwatch.Start();
            // Polls IsOpen about every 500 ms until 2000 ms have passed, which gives roughly four
            // or five checks. The sleep runs on a thread-pool thread, so the awaiting UI thread
            // stays responsive.
            while (stopwatch.ElapsedMilliseconds < 2000)
            {
                if (resource.ValrivelComm.IsOpen())
                {//通信の確立が確認できた
                    return true;
                }
                await Task.Run(() => System.Threading.Thread.Sleep(500));
            }
            return false;
        }

        /// <summary>
        /// Equal strings match, including two nulls. Otherwise both strings must belong to the same
        /// AXD family and share a resolution, so non-AXD types match only when they are exactly
        /// equal.
        /// </summary>
        public static bool IsSameDriver(string connectDriver, string driver)
        {
            if (connectDriver == driver)
            {
                return true;
            }
            if (IsAXDS_Driver(connectDriver) && IsAXDS_Driver(driver))
            {
                return IsMatchResolution(connectDriver, driver);
            }
            else if (IsAXDH_Driver(connectDriver) && IsAXDH_Driver(driver))
            {
                return IsMatchResolution(connectDriver, driver);
            }
            else if (IsAXDM_Driver(connectDriver) && IsAXDM_Driver(driver))
            {
                return IsMatchResolution(connectDriver, driver);
            }
            return false;
        }
        /// <summary>
        /// Null on either side gives false. A pair matches when both contain RESOLUTION or both
        /// contain RESOLUTION_E; strings containing neither value never match.
        /// </summary>
        public static bool IsMatchResolution(string connectDriver, string driver)
        {
            if (null == connectDriver || null == driver)
            {
                return false;
            }
            if (connectDriver.Contains(RESOLUTION) && driver.Contains(RESOLUTION))
            {
                return true;
            }
            if (connectDriver.Contains(RESOLUTION_E) && driver.Contains(RESOLUTION_E))
            {
                return true;
            }
            return false;
        }
    }
}
