/*
 * Holds static lookup tables of resource key strings naming the input and output signals, plus a
 * run-state enum, so callers read them without creating an instance. Each row is one signal, and
 * each column holds an alternative key for that signal.
 */
namespace SignalIoControl
{
    public class SignalIoData
    {
        public SignalIoData()
        {

        }

        /// <summary>
        /// Stop and Err take the implicit values 1 and 2, following Start's explicit 0.
        /// </summary>
        public enum RUN_STATUS_TYPE
        {
            Start = 0,
            Stop,
            Err,
        }


        /// <summary>
        /// Rows run in signal order, so for the first 14 rows row i covers input 5+i, and the two
        /// jog rows follow; row 9, for example, is signal 14 with three keys. A rectangular array
        /// needs rows of equal length, so rows with fewer keys are padded with empty strings, and
        /// GetLength(0) gives 16.
        /// </summary>
        public static string[,] SignalInputName = new string[,]
        {
            {"RES_ID_IOSIGNAL_5","","" },
            {"RES_ID_IOSIGNAL_6","","" },
            {"RES_ID_IOSIGNAL_7","","" },
            {"RES_ID_IOSIGNAL_8","","" },
            { "RES_ID_IOSIGNAL_9_PRG2" , "RES_ID_IOSIGNAL_9_PRG4", ""},
            {"RES_ID_IOSIGNAL_10_PRG1", "RES_ID_IOSIGNAL_10_PRG5", "" },
            {"RES_ID_IOSIGNAL_11","","" },
            {"RES_ID_IOSIGNAL_12","","" },
            {"RES_ID_IOSIGNAL_13","","" },
            {"RES_ID_IOSIGNAL_14_PRG_STOP","RES_ID_IOSIGNAL_14_SRV_ON", "RES_ID_IOSIGNAL_14_SRV_ON_NOT" },
            { "RES_ID_IOSIGNAL_15_ROT_STOP", "RES_ID_IOSIGNAL_15_READY_RET","" },
            { "RES_ID_IOSIGNAL_16_ANSWER", "RES_ID_IOSIGNAL_16_CNT_RESET","" },
            { "RES_ID_IOSIGNAL_17","","" },
            { "RES_ID_IOSIGNAL_18","","" },
            { "RES_ID_IOSIGNAL_JOG_CW","","" },
            { "RES_ID_IOSIGNAL_JOG_CCW","","" },
        };
        /// <summary>
        /// Matches SignalInputName row for row except row 12, whose key carries the AXD marker.
        /// </summary>
        public static string[,] SignalInputNameAxd = new string[,]
        {
            {"RES_ID_IOSIGNAL_5","","" },
            {"RES_ID_IOSIGNAL_6","","" },
            {"RES_ID_IOSIGNAL_7","","" },
            {"RES_ID_IOSIGNAL_8","","" },
            { "RES_ID_IOSIGNAL_9_PRG2" , "RES_ID_IOSIGNAL_9_PRG4", ""},
            {"RES_ID_IOSIGNAL_10_PRG1", "RES_ID_IOSIGNAL_10_PRG5","" },
            {"RES_ID_IOSIGNAL_11","","" },
            {"RES_ID_IOSIGNAL_12","","" },
            {"RES_ID_IOSIGNAL_13","","" },
            {"RES_ID_IOSIGNAL_14_PRG_STOP","RES_ID_IOSIGNAL_14_SRV_ON" , "RES_ID_IOSIGNAL_14_SRV_ON_NOT"},
            { "RES_ID_IOSIGNAL_15_ROT_STOP", "RES_ID_IOSIGNAL_15_READY_RET","" },
            { "RES_ID_IOSIGNAL_16_ANSWER", "RES_ID_IOSIGNAL_16_CNT_RESET","" },
            { "RES_ID_IOSIGNAL_AXD_17","","" },
            { "RES_ID_IOSIGNAL_18","","" },
            { "RES_ID_IOSIGNAL_JOG_CW","","" },
            { "RES_ID_IOSIGNAL_JOG_CCW","","" },
        };



        /// <summary>
        /// Two columns per row, and row i covers output 33+i; row 13 is signal 46 with keys for
        /// INDEX1 and HOME_POS, and the table has 18 rows.
        /// </summary>
        public static string[,] SignalOutputName = new string[,]
        {
            {"RES_ID_IOSIGNAL_33","" },
            {"RES_ID_IOSIGNAL_34","" },
            {"RES_ID_IOSIGNAL_35","" },
            {"RES_ID_IOSIGNAL_36","" },
            {"RES_ID_IOSIGNAL_37","" },
            {"RES_ID_IOSIGNAL_38","" },
            {"RES_ID_IOSIGNAL_39","" },
            {"RES_ID_IOSIGNAL_40","" },
            {"RES_ID_IOSIGNAL_41","" },
            {"RES_ID_IOSIGNAL_42","" },
            {"RES_ID_IOSIGNAL_43","" },
            {"RES_ID_IOSIGNAL_44","" },
            {"RES_ID_IOSIGNAL_45","" },
            {"RES_ID_IOSIGNAL_46_INDEX1","RES_ID_IOSIGNAL_46_HOME_POS" },
            {"RES_ID_IOSIGNAL_47_INDEX2","RES_ID_IOSIGNAL_47_SRV_STATE" },
            {"RES_ID_IOSIGNAL_48_TIMING","RES_ID_IOSIGNAL_48_READY_STATE" },
            {"RES_ID_IOSIGNAL_49","" },
            {"RES_ID_IOSIGNAL_50","" },
        };
    }
}
