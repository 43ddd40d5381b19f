using System;
using System.IO.Ports;

using Hr = System.Int32;

namespace ValrivelCommLibrary
{
    /// <summary>
    /// The aliases at the end share the value of their base member, so they compare equal, and
    /// ToString may return any of the names.
    /// </summary>
    public enum CONNECT_RESULT
    {
        /// <summary>
        /// 成功
        /// </summary>
        SUCCESS,

        /// <summary>
        /// 失敗
        /// </summary>
        FAILURE,

        /// <summary>
        /// 接続NG
        /// </summary>
        CONNECT_ERR,

        /// <summary>
        /// タイムアウト
        /// </summary>
        TIMEOUT_ERR,

        /// <summary>
        /// 途中異常
        /// </summary>
        ABNORMAL,

        /// <summary>
        /// 処理中断
        /// </summary>
        INTERRUPTION,

        /// <summary>
        /// データ終端異常
        /// </summary>
        TERMINATION_ERR,

        /// <summary>
        /// データ受信途中
        /// </summary>
        INCOMPLETE,

        /// <summary>
        /// コマンド送信失敗
        /// </summary>
        SENDL_ERR,

        /// <summary>
        /// アラーム発生中の応答（先頭が"!"の応答）
        /// </summary>
        OccurAlarm,

        // 各画面が使う別名
        OK = SUCCESS, Success = SUCCESS, NORMAL = SUCCESS, RESULT_OK = SUCCESS, NO_ERROR = SUCCESS,
        CONNECT_NORMAL = SUCCESS, NORMALEND = SUCCESS, ACM_OK = SUCCESS, NONE = SUCCESS,
        /// <summary>
        /// RecErr counts as a timeout, ERROR as ABNORMAL, and ERR_DISCONNECTED as CONNECT_ERR.
        /// </summary>
        TIMEOUT = TIMEOUT_ERR, TIMEOUT_NG = TIMEOUT_ERR, RecErr = TIMEOUT_ERR,
        SENDL = SENDL_ERR, SENDL_NG = SENDL_ERR, SENDL_ERROR = SENDL_ERR, SendErr = SENDL_ERR,
        ERROR = ABNORMAL, ERR_DISCONNECTED = CONNECT_ERR
    }
    /// <summary>
    /// A separate result set for I/O monitor data; its values do not correspond to CONNECT_RESULT
    /// values.
    /// </summary>
    public enum IO_MONITOR_DATA_RESULT
    {
        /// <summary>
        /// 成功
        /// </summary>
        SUCCESS,

        /// <summary>
        /// データエラー
        /// </summary>
        DATA_ERR,

        /// <summary>
        /// 通信エラー
        /// </summary>
        COM_ERR,

        /// <summary>
        /// コマンド異常応答
        /// </summary>
        ABNORMAL
    }
}
