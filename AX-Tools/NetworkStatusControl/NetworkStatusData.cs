/*
 * Holds the run-state enum checked against DataControl.Status and the resource-key tables that
 * UpdateIOName uses to label the signal rows.
 */
namespace NetworkStatusControl
{
    public class NetworkStatusData
    {
        /// <summary>
        /// UpdateStatus stops the monitor when DataControl reports Err.
        /// </summary>
        public enum RUN_STATUS_TYPE
        {
            Start = 0,
            Stop,
            Err
        }
        //位置（Index）
        //入力信号
        public static string[,] SignalInputName = new string[,]
        {
            {"RES_ID_IOSIGNAL_MONITOR_REQUEST",""    ,""},
            {"RES_ID_IOSIGNAL_OPCODE_REQUEST",""    ,""},
            {"RES_ID_IOSIGNAL_MOVEUNIT_0",""    ,""},
            {"RES_ID_IOSIGNAL_MOVEUNIT_1",""    ,""},
            {"RES_ID_IOSIGNAL_MOVESPEED",""    ,""},
            {"RES_ID_IOSIGNAL_DRIVE",""    ,""},
            {"RES_ID_IOSIGNAL_5",""    ,""},
            {"RES_ID_IOSIGNAL_6",""    ,""},
            {"RES_ID_IOSIGNAL_7",""    ,""},
            {"RES_ID_IOSIGNAL_8",""    ,""},
            {"RES_ID_IOSIGNAL_9_PRG2","RES_ID_IOSIGNAL_9_PRG4" ,""},
            {"RES_ID_IOSIGNAL_10_PRG1" ,"RES_ID_IOSIGNAL_10_PRG5" ,""},
            {"RES_ID_IOSIGNAL_13_INPUT" ,""    ,""}
        };
        //出力信号
        public static string[,] SignalOutputName = new string[,]
        {
            {"RES_ID_IOSIGNAL_MONITOR_RUN",""},
            {"RES_ID_IOSIGNAL_OPCODE_COMP",""}
        };
    }
}
