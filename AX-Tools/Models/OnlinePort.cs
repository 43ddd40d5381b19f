using System;
using System.Collections;
using ValrivelCommLibrary;

namespace AX_Tools.Models
{
    /// <summary>
    /// 新規作成ダイアログに渡す COM ポートの位置（WPF を使わない）
    /// </summary>
    public static class OnlinePort
    {
        /// <summary>
        /// 接続中（前回接続）のポートの一覧での位置。一覧になければ先頭の"-"（0）
        /// </summary>
        /// <param name="portList">COMポート一覧（"-"が先頭）</param>
        /// <param name="valrivelComm">通信クラス</param>
        public static int GetPortIndex(IList portList, ValrivelComm valrivelComm)
        {
            // IndexOf returns -1 when the port is not in the list. Math.Max turns that into 0, the
            // leading "-".
            return Math.Max(portList.IndexOf(valrivelComm.GetPortName()), 0);
        }
    }
}
