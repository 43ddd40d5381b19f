using System.Collections.Generic;

namespace MonitorIoControl
{
    /// <summary>
    /// I/Oモニタの取得データ（1 サンプル = 各リストの同じ添字）
    /// </summary>
    public class ScopeData
    {
        /// <summary>
        /// モニタ開始時刻
        /// </summary>
        public string StartTime { get; set; }

        /// <summary>
        /// モニタ終了時刻
        /// </summary>
        public string EndTime { get; set; }

        /// <summary>
        /// シリアルナンバー
        /// </summary>
        public string SerialNo { get; set; }

        /// <summary>
        /// ドライバ種別
        /// </summary>
        public string DriverType { get; set; }

        /// <summary>
        /// 入出力信号（IoMonitorData.ReadData: 入力14bit + 出力）
        /// </summary>
        public List<uint> ReadIoData { get; set; } = new List<uint>();

        /// <summary>
        /// タイムスタンプ[ms]
        /// </summary>
        public List<uint> TimeData { get; set; } = new List<uint>();

        /// <summary>
        /// パルス
        /// </summary>
        public List<uint> PlsData { get; set; } = new List<uint>();

        /// <summary>
        /// 入力信号
        /// </summary>
        public List<uint> InData { get; set; } = new List<uint>();

        /// <summary>
        /// 出力信号
        /// </summary>
        public List<uint> OutData { get; set; } = new List<uint>();

        /// <summary>
        /// AXD用入出力信号（IoMonitorData.ReadAxdData: 入力17bit + 出力）
        /// </summary>
        public List<ulong> ReadAxdIoData { get; set; } = new List<ulong>();
    }
}
