/*
 * Works out a maximum motor speed for the connected driver from its type and ROM version text,
 * reading drive parameters through the passed communication object. GetMaxRpm takes one of two
 * paths. For the types listed in the first condition, the speed is parameter 40 as read.
 * Otherwise, above a version threshold, a small limit is chosen and then offset by 100. The two
 * other methods each read a single parameter and fall back to "1".
 */
using ValrivelCommLibrary;
using ResourceManager;

namespace VisualProgramControl.Models
{
    /// <summary>
    /// GRPバージョンから最大モータ速度を取得
    /// </summary>
    class MaxRpmValue
    {
        /// <summary>
        /// 最大モータ速度を取得する
        /// </summary>
        /// <param name="driverType">ドライバタイプ</param>
        /// <param name="strRomVer">ROMバージョン</param>
        /// <param name="_ValrivelComm">Valrivel通信</param>
        /// <returns>最大モータ速度</returns>
        public static int GetMaxRpm(string driverType, string strRomVer, ValrivelComm _ValrivelComm)
        {
            // Returned unchanged when the version number cannot be extracted, or when neither
            // branch below applies.
            int iMaxRpm = 100;
            // ROMバージョンから数値のみのバージョンのみを取得。
            if (!DriverTypeManager.GetVer(strRomVer, out var iVerNum)) return iMaxRpm;

            // カムレス回路ドライバまたはMUの場合
            if (DriverTypeManager.IsAXDDriver(driverType) || driverType == ResourceManager.ResourceManager.TS_TYPE || driverType == ResourceManager.ResourceManager.TH_TYPE ||
                driverType == ResourceManager.ResourceManager.MU_TYPE || driverType == ResourceManager.ResourceManager.XS_TYPE ||
                (driverType == ResourceManager.ResourceManager.GS_TYPE && iVerNum >= 3.66) ||
                (driverType == ResourceManager.ResourceManager.GH_TYPE && iVerNum >= 3.23) || strRomVer.IndexOf("Ver3.65GS.A") != -1)
            {
                // The parameter text is used as-is; if it is not an integer, TryParse leaves
                // iMaxRpm at 0 rather than at the default.
                int.TryParse(_ValrivelComm.L9_ParamDataOut(40, true).Value, out iMaxRpm);
            }
            // 3DInverterの場合
            else if (iVerNum >= 3.1)
            {
                var driveType = _ValrivelComm.L9_ParamDataOut(40, false);
                // Only the value "2" selects the fixed limits below; any other value goes to the
                // else branch.
                if (driveType.Value == "2")
                {
                    // GSの場合は型式名を大別して制限数値を設定する
                    if (driverType == ResourceManager.ResourceManager.GS_TYPE)
                    {
                        string modelName = DriverTypeManager.GetModelName(driverType, strRomVer, iVerNum,
                                                                          _ValrivelComm);

                        iMaxRpm = 200;

                        // For GS drivers the limit starts at 200. It drops to 140 when the third
                        // character of the model name is '4', or to 40 for that one exact model.
                        if (modelName.Length >= 3 && modelName[2] == '4')
                        {
                            if (modelName == "AX4075G")
                            {
                                iMaxRpm = 40;
                            }
                            else
                            {
                                iMaxRpm = 140;
                            }
                        }
                    }
                    else
                    {
                        // バージョンによって最大回転数が異なる仕様対応
                        if (3.5 <= iVerNum)
                        {
                            iMaxRpm = 50;
                        }
                        else
                        {
                            iMaxRpm = 80;
                        }
                    }
                }
                else
                {
                    // #2753
                    // 初期表示だけ<00>コマンドで取得するので値ができていない状態の回避
                    iMaxRpm = 0;
                    // Other values give 0, except that a GS driver whose value is neither "0" nor
                    // "1" uses the value itself as the limit.
                    if (driverType == ResourceManager.ResourceManager.GS_TYPE && driveType.Value != "0" && driveType.Value != "1")
                    {
                        int.TryParse(driveType.Value, out iMaxRpm);
                    }
                }

                // 基準100より2下がる為
                iMaxRpm += 100;

            }

            // In the version branch, 100 has been added to every limit; for example, a non-GS
            // driver with value "2" at version 3.5 returns 150. The first branch returns the
            // parameter unchanged.
            return iMaxRpm;
        }

        /// <summary>
        /// カムモード情報を取得する
        /// </summary>
        /// <param name="_ValrivelComm">Valrivel通信 </param>
        /// <returns>カムモード情報</returns>
        public static string GetCamValue(ValrivelComm _ValrivelComm)
        {

            ValrivelCommResult cam = _ValrivelComm.L9_ParamDataOut(1, false);
            // Any result other than NORMALEND yields "1", so callers always receive a value.
            if (cam.Result != CONNECT_RESULT.NORMALEND)
            {
                // 取得に失敗した場合のデフォルト値
                return "1";
            }
            return cam.Value;
        }

        /// <summary>
        /// MC2のパラメータを取得する
        /// </summary>
        /// <param name="_ValrivelComm">Valrivel通信 </param>
        /// <returns>MC2のパラメータ情報</returns>
        public static string GetMC2Value(ValrivelComm _ValrivelComm)
        {
            // Same pattern as GetCamValue, but for parameter 2.
            ValrivelCommResult mc2 = _ValrivelComm.L9_ParamDataOut(2, false);
            if (mc2.Result != CONNECT_RESULT.NORMALEND)
            {
                // 取得に失敗した場合のデフォルト値
                return "1";
            }
            return mc2.Value;
        }
    }
}
