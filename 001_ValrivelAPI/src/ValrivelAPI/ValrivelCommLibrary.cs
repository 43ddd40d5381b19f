using System;
using System.IO.Ports;

using Hr = System.Int32;

namespace ValrivelCommLibrary
{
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
        INCOMPLETE
    }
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
