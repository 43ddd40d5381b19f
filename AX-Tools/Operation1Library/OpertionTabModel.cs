/*
 * Holds the state and checks shared by the operation and adjustment tabs: the resource manager,
 * the ValrivelComm connection and the application name. All of these are static members that only
 * the constructor assigns, so every static helper here depends on an instance having been built
 * first. The helpers read or write driver parameters through the connection, report failures in
 * message boxes owned by the main window, and return false so callers can stop. Driver-type
 * predicates compare ResourceMng.ConnectDriverType with the ResourceManager type constants to
 * choose which gain check or tuning path applies.
 */
using System;
using System.Globalization;
using System.Windows;
using ValrivelCommLibrary;
using ResourceManager;

namespace Operation1Library
{
    public class OpertionTabModel
    {
        static ResourceManager.ResourceManager resourceMng;
        public static ResourceManager.ResourceManager ResourceMng
        {
            get => resourceMng;
            private set => resourceMng = value;
        }

        /// <summary>
        /// Instance field, unlike the others; it holds the status last passed in and stays null
        /// until SetDriverStatus is called.
        /// </summary>
        private DriverStatusClass _driverStatusClass;
        public void SetDriverStatus(DriverStatusClass driverStatusClass)
        {
            _driverStatusClass = driverStatusClass;
        }
        public DriverStatusClass GetDriverStatus()
        {
            return _driverStatusClass;
        }

        private static string _appName;
        public static string APP_NAME
        {
            get => _appName;
            private set
            {
                _appName = value;
            }
        }

        private static ValrivelComm _valrivelComm;
        public static ValrivelComm ValrivelComm
        {
            get => _valrivelComm;
            private set => _valrivelComm = value;
        }

        /// <summary>
        /// Parameter numbers and RAM addresses passed to the connection's read and write calls;
        /// replies are compared as text, and NO_ALARM must match the L1_AlarmNumOut reply exactly.
        /// </summary>
        public static readonly int MU_G1_PARAM = 101;
        public static readonly int MU_G2_PARAM = 102;
        public static readonly int TSXS_G1G2_PARAM = 1015;
        public static readonly string SGS_G1G2_START_ADD = "FFFF83B0";
        public static readonly string SGS_G1G2_END_ADD = "FFFF83B1";
        public static readonly int SERVO_PARAM = 83;
        public static readonly int FRICTION_PARAM = 87;
        public static readonly int OSCILLATION_ANGLE_PARAM = 89;
        public static readonly string NO_ALARM = "NO ALARM";
        public static readonly string MODE_M3 = "M3";
        public static readonly string MODE_M5 = "M5";
        public static readonly string MODE_M6 = "M6";
        public static readonly int AXD_G1_PARAM = 121;
        public static readonly int AXD_G2_PARAM = 122;
        public static readonly int AXD_INERTIA_PARAM = 120;
        /// <summary>
        /// Set by the constructor so that the static AdjustmentUpdateGainValue can reach the
        /// adjustment tab.
        /// </summary>
        static Adjustment _adjustmentControl;

        /// <summary>
        /// Copies the connection reference and the application name once; if the resource manager
        /// later holds a different ValrivelComm, the statics keep the old one until another
        /// instance is built.
        /// </summary>
        public OpertionTabModel(ResourceManager.ResourceManager resource, Adjustment adjustmentControl)
        {
            ResourceMng = resource;
            ValrivelComm = ResourceMng.ValrivelComm;
            APP_NAME = ResourceMng.getLanguage("RES_ID_APPNAME");
            _adjustmentControl = adjustmentControl;
        }


        /// <summary>
        /// Fails with a message when the connection is not open, and otherwise while the I/O
        /// monitor is running; the order means only one message appears.
        /// </summary>
        public static bool PreCheck()
        {
            if (!ValrivelComm.IsOpen())
            {
                MessageBox.Show(Application.Current.MainWindow, ResourceMng.getLanguage("RES_ID_NOT_CONNECT_MESSAGE"), APP_NAME, MessageBoxButton.OK, MessageBoxImage.None);
                return false;
            }

            if (ValrivelComm.IsIoMonitorWork())
            {
                MessageBox.Show(Application.Current.MainWindow, ResourceMng.getLanguage("RES_ID_IO_RUNNING_ERR"), APP_NAME, MessageBoxButton.OK, MessageBoxImage.None);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true only when the alarm query succeeds and reports exactly NO_ALARM; a failed
        /// query and an active alarm show different warnings.
        /// </summary>
        public static bool AlarmCheck()
        {
            var alarmNum = ValrivelComm.L1_AlarmNumOut();
            if (alarmNum.Result != CONNECT_RESULT.SUCCESS)
            {
                MessageBox.Show(Application.Current.MainWindow, ResourceMng.getLanguage("RES_ID_ALARM_GET_ERR_MESSAGE"), APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            if (alarmNum.Value != NO_ALARM)
            {
                MessageBox.Show(Application.Current.MainWindow, ResourceMng.getLanguage("RES_ID_ALARM_ERR_MESSAGE"), APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// TIMEOUT and SENDL each get their own text; every other result, including SUCCESS if it
        /// is passed in, gets the generic connection error.
        /// </summary>
        public void ResultErrorCommand(ValrivelCommResult commResult)
        {
            if (commResult.Result == CONNECT_RESULT.TIMEOUT)
            {
                MessageBox.Show(Application.Current.MainWindow, ResourceMng.getLanguage("RES_ID_TIMEOUT_ERR_MESSAGE"), APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else if (commResult.Result == CONNECT_RESULT.SENDL)
            {
                MessageBox.Show(Application.Current.MainWindow, ResourceMng.getLanguage("RES_ID_SENDL_ERR_MESSAGE"), APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                MessageBox.Show(Application.Current.MainWindow, ResourceMng.getLanguage("RES_ID_CONNECT_ERR_MESSAGE"), APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Uses the same mapping as ResultErrorCommand, but goes through Dispatcher.Invoke so that
        /// a worker thread can call it. Invoke blocks the caller until the box is closed. The
        /// window argument only supplies the dispatcher; the box is still owned by the main window.
        /// </summary>
        public void DispacherResultError(ValrivelCommResult commResult, Window window)
        {
            if (commResult.Result == CONNECT_RESULT.TIMEOUT)
            {
                window.Dispatcher.Invoke(() =>
                {
                    MessageBox.Show(Application.Current.MainWindow, ResourceMng.getLanguage("RES_ID_TIMEOUT_ERR_MESSAGE"), APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                });
            }
            else if (commResult.Result == CONNECT_RESULT.SENDL)
            {
                window.Dispatcher.Invoke(() =>
                {
                    MessageBox.Show(Application.Current.MainWindow, ResourceMng.getLanguage("RES_ID_SENDL_ERR_MESSAGE"), APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                });
            }
            else
            {
                window.Dispatcher.Invoke(() =>
                {
                    MessageBox.Show(Application.Current.MainWindow, ResourceMng.getLanguage("RES_ID_CONNECT_ERR_MESSAGE"), APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                });
            }
        }

        /// <summary>
        /// Any driver type whose name contains "EX" skips the check and returns true. Otherwise
        /// parameter 26 is read: the value "2" triggers a warning and a write of "1", and any other
        /// value is left alone. Returns false after a failed read, once the communication error has
        /// been shown, or silently after a failed write.
        /// </summary>
        public bool SetNcNotOut()
        {
            if(!ResourceMng.ConnectDriverType.Contains("EX"))
            {
                int PRM26 = 26;
                var lcommResult = ValrivelComm.L9_ParamDataOut(PRM26, false);
                if (lcommResult.Result == CONNECT_RESULT.SUCCESS)
                {
                    if (lcommResult.Value == "2")
                    {
                        MessageBox.Show(Application.Current.MainWindow, String.Format(ResourceMng.getLanguage("RES_ID_NC_PRG_OUT_MESSAGE"), PRM26.ToString()), APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);

                        var lsetcommResult = ValrivelComm.L7_ParamDataIn(PRM26, "1", false);
                        if (lsetcommResult.Result != CONNECT_RESULT.SUCCESS)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    this.ResultErrorCommand(lcommResult);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Both parameters are read before either is compared, and each must be exactly the text
        /// "0". For example, "0" and "5" gives false; a failed read also gives false, so false does
        /// not separate read errors from non-zero gains.
        /// </summary>
        public static bool IsMuG1G2Zero()
        {
            var commResult = ValrivelComm.L9_ParamDataOut(MU_G1_PARAM, false);
            if (commResult.Result != CONNECT_RESULT.SUCCESS)
            {
                return false;
            }
            var commG2Result = ValrivelComm.L9_ParamDataOut(MU_G2_PARAM, false);
            if (commG2Result.Result != CONNECT_RESULT.SUCCESS)
            {
                return false;
            }
            if (commResult.Value != "0")
            {
                return false;
            }
            if(commG2Result.Value != "0")
            {
                return false;
            }
            return true;
        }

        public static bool IsTsXsG1G2Zero()
        {
            // The reply is treated as hexadecimal text; replies shorter than two characters or
            // that fail to parse give false.
            var commResult = ValrivelComm.L9_ParamDataOut(TSXS_G1G2_PARAM, true);

            if (commResult.Result != CONNECT_RESULT.SUCCESS)
            {
                return false;
            }

            string hexValue = commResult.Value;
            if (hexValue.Length < 2)
            {
                return false;
            }

            if (!int.TryParse(hexValue, NumberStyles.HexNumber, null, out int iv))
            {
                return false;
            }

            // Only the masked bits decide the result, which covers bits 1 to 7 and bit 10.
            // Example: "0400" parses to 0x400, which shares bit 10 with the mask, so the result is
            // false. "0101" sets only bits 0 and 8, both outside the mask, so the result is true.
            var under16bits = 0b0000_0100_1111_1110; //G1G2自動調整切換下位16bit
            if ((under16bits & iv) == 0x0000)
            {
                return true;
            }

            return false;
        }

        public static bool IsSGsG1G2Zero()
        {
            // Reads the RAM range between the two addresses, then passes the third array element
            // to GetGainSwitch; the first two values it returns must both be zero, and a null or
            // shorter result gives false.
            var commResult = ValrivelComm.L99_RAMDataHexOut(SGS_G1G2_START_ADD, SGS_G1G2_END_ADD);
            if (commResult.Result != CONNECT_RESULT.SUCCESS)
            {
                return false;
            }

            string hexValue = commResult.ArrayValue[2];
            if(hexValue == null)
            {
                return false;
            }

            var Values = commResult.GetGainSwitch(hexValue);
            if (Values == null || Values.Length < 2)
            {
                return false;
            }
            if ((Values[0] == 0) && (Values[1] == 0))
            {// G1G2には0が入っている
                return true;
            }

            return false;
        }

        /// <summary>
        /// TS and XS use the hexadecimal parameter check, S and GS use the RAM check, and any other
        /// type returns false without reading anything.
        /// </summary>
        public static bool IsTsXsSGsG1G2Zero()
        {
            if (ResourceMng.ConnectDriverType == ResourceManager.ResourceManager.TS_TYPE || ResourceMng.ConnectDriverType == ResourceManager.ResourceManager.XS_TYPE)
            {
                if (!(IsTsXsG1G2Zero()))
                {
                    return false;
                }
            }
            else if (ResourceMng.ConnectDriverType == ResourceManager.ResourceManager.S_TYPE || ResourceMng.ConnectDriverType == ResourceManager.ResourceManager.GS_TYPE)
            {
                if(!(IsSGsG1G2Zero()))
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        public static void AdjustmentUpdateGainValue()
        {
            _adjustmentControl.UpdateGainValue();
        }

        /// <summary>
        /// TS, MU and XS count as new tuning drivers, and S and GS count as old ones.
        /// IsAutoOnlyDriver covers TS, XS, S and GS but not MU, so these sets overlap.
        /// </summary>
        public static bool IsTuningNewDriver()
        {
            if (ResourceMng.ConnectDriverType == ResourceManager.ResourceManager.TS_TYPE)
            {
                return true;
            }
            if (ResourceMng.ConnectDriverType == ResourceManager.ResourceManager.MU_TYPE)
            {
                return true;
            }
            if (ResourceMng.ConnectDriverType == ResourceManager.ResourceManager.XS_TYPE)
            {
                return true;
            }
            return false;
        }

        public static bool IsTuningOldDriver()
        {
            if (ResourceMng.ConnectDriverType == ResourceManager.ResourceManager.S_TYPE)
            {
                return true;
            }
            if (ResourceMng.ConnectDriverType == ResourceManager.ResourceManager.GS_TYPE)
            {
                return true;
            }
            return false;
        }

        public static bool IsAutoOnlyDriver()
        {
            if (ResourceMng.ConnectDriverType == ResourceManager.ResourceManager.TS_TYPE)
            {
                return true;
            }
            if (ResourceMng.ConnectDriverType == ResourceManager.ResourceManager.XS_TYPE)
            {
                return true;
            }
            if (ResourceMng.ConnectDriverType == ResourceManager.ResourceManager.S_TYPE)
            {
                return true;
            }
            if (ResourceMng.ConnectDriverType == ResourceManager.ResourceManager.GS_TYPE)
            {
                return true;
            }
            return false;
        }

        public static bool IsAxdDriver()
        {
            return DriverTypeManager.IsAXDDriver(ResourceMng.ConnectDriverType);
        }

        /// <summary>
        /// Writes three parameters in order: the inertia text as given, then "0" to SERVO_PARAM,
        /// then "-1" to AXD_G2_PARAM, stopping at the first failure. Earlier writes stay in effect,
        /// so false can mean a partly applied change.
        /// </summary>
        public static bool InertiaValCmd(string SetInertiaVal)
        {
            var invertiaResult = ValrivelComm.L70_ParamDataIn(AXD_INERTIA_PARAM, SetInertiaVal, false);
            if (invertiaResult.Result != CONNECT_RESULT.SUCCESS)
            {
                return false;
            }
            var servoResult = ValrivelComm.L70_ParamDataIn(SERVO_PARAM, "0" , false);
            if (servoResult.Result != CONNECT_RESULT.SUCCESS)
            {
                return false;
            }
            var g2Result = ValrivelComm.L70_ParamDataIn(AXD_G2_PARAM, "-1", false);
            if (g2Result.Result != CONNECT_RESULT.SUCCESS)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true when value parses as a double within min and max inclusive and has at most
        /// defLen digits after the '.'. Example with min 0, max 10 and defLen 2: "3.14" passes,
        /// "3.141" fails on places, "12" fails on range and "abc" fails to parse. Parsing follows
        /// the current culture.
        /// </summary>
        public static bool RangeDoubleCheck(double min, double max, string value, int defLen)
        {
            double result;
            bool result1 = double.TryParse(value, out result);
            if (!result1)
            {
                return false;
            }
            // Trailing zeros count here because the flag is false, so "1.50" has two places.
            var decimalPlaces = GetDecimalPlaces(value, false);

            if ((min <= result) && (result <= max) && (decimalPlaces <= defLen))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts the characters after the first '.', or returns 0 for null, empty or no point.
        /// With trimEndZeroFlg true the zeros are cut first: "2.500" gives 1 instead of 3, and
        /// "100" becomes "1" but still has no point, so it gives 0.
        /// </summary>
        private static int GetDecimalPlaces(string target, bool trimEndZeroFlg)
        {
            if (string.IsNullOrEmpty(target))
                return 0;

            if (trimEndZeroFlg)
                target = target.TrimEnd('0');

            int index = target.IndexOf('.');
            if (index < 0)
                return 0;

            return target.Substring(index + 1).Length;
        }
    }
}
