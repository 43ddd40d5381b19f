/*
 * Runs the command sequences that disable the emergency stop before a test run, checking each step
 * in turn. The first failure returns an OPERATION_RESULT naming that step, which ErrorMessage
 * turns into text. Steps completed before a failure stay applied.
 */
using System.Threading;
using ValrivelCommLibrary;

namespace Operation1Library
{
    public class SettingTestRun
    {
        private ValrivelComm _valrivel;

        public SettingTestRun(ValrivelComm valrivel)
        {
            _valrivel = valrivel;
        }

        /// <summary>
        /// Compares the mode reply with servoOffString and sends M5_JogMode only when they differ.
        /// Parameter 52 is written with "999" only when it does not already read "1", and M1 mode
        /// is set last, and only when setM1 is true.
        /// </summary>
        public OPERATION_RESULT SetTempInvalidEmergencyStop(string servoOffString, bool setM1)
        {
            // 暫定的緊急停止無効化
            var result = _valrivel.L7_ParamDataIn(23, "2", true);
            if (result.Result != CONNECT_RESULT.SUCCESS)
            {
                return OPERATION_RESULT.TEMP_EMERGENCY_STOP_ERR;
            }

            // アラームリセット
            result = _valrivel.S7_AlarmReset();
            if (result.Result != CONNECT_RESULT.SUCCESS)
            {
                return OPERATION_RESULT.ALARM_RESET_ERR;
            }

            // 運転モードを確認
            var modeResult = _valrivel.L21_ModeOut();
            if (modeResult.Result != CONNECT_RESULT.SUCCESS)
            {
                return OPERATION_RESULT.GET_RUM_MODE_ERR;
            }

            // サーボOFF
            if (modeResult.Value != servoOffString)
            {
                result = _valrivel.M5_JogMode();
                if (result.Result != CONNECT_RESULT.SUCCESS)
                {
                    return OPERATION_RESULT.SET_SERVO_OFF_ERR;
                }

                // 停止指令と重ならないように待つ
                Thread.Sleep(500);
            }

            // サーボ使用有無
            result = _valrivel.L9_ParamDataOut(52, false);
            if (result.Result != CONNECT_RESULT.SUCCESS)
            {
                return OPERATION_RESULT.GET_SERVO_INFO_ERR;
            }
            else if (result.Value != "1")
            {
                result = _valrivel.L7_ParamDataIn(52, "999", true);
                if (result.Result != CONNECT_RESULT.SUCCESS)
                {
                    return OPERATION_RESULT.SET_SERVO_INFO_ERR;
                }
            }

            // モードをM1モードに
            if (setM1)
            {
                result = _valrivel.M1_AutomaticOperationMode();
                if (result.Result != CONNECT_RESULT.SUCCESS)
                {
                    return OPERATION_RESULT.SET_M1_ERR;
                }
            }
            return OPERATION_RESULT.SUCCESS;
        }

        /// <summary>
        /// Shorter than the temporary sequence: it writes parameter 23 with the flag false, resets
        /// alarms, then writes "1" to parameter 52 without reading it first, with no mode check,
        /// jog switch or wait.
        /// </summary>
        public OPERATION_RESULT SetInvalidEmergencyStop()
        {
            // ジャンパー配線済み区別のため恒久的緊急停止無効化
            var result = _valrivel.L7_ParamDataIn(23, "2", false);
            if (result.Result != CONNECT_RESULT.SUCCESS)
            {
                return OPERATION_RESULT.PERMANENT_EMERGENCY_STOP_ERR;
            }

            // アラームリセット
            result = _valrivel.S7_AlarmReset();
            if (result.Result != CONNECT_RESULT.SUCCESS)
            {
                return OPERATION_RESULT.ALARM_RESET_ERR;
            }
            // サーボ使用無
            result = _valrivel.L7_ParamDataIn(52, "1", false);
            if (result.Result != CONNECT_RESULT.SUCCESS)
            {
                return OPERATION_RESULT.SET_SERVO_UNUSED_ERR;
            }
            return OPERATION_RESULT.SUCCESS;
        }
    }
}
