/*
 * Runs the driver's background I/O monitor and gathers its samples into one ScopeData. Callers
 * read the label parameters with ReadIoParam first, then call Start, call Collect repeatedly while
 * monitoring, and call Stop to drain the rest. Start replaces Data only when the start command
 * succeeds, and it records the monitor mode that Stop relies on. In this class, success means
 * CONNECT_RESULT.SUCCESS. The static helpers read a stored ScopeData to count samples, test a bit,
 * place a sample on the horizontal axis and list a signal's edges.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ResourceManager;
using ValrivelCommLibrary;

namespace MonitorIoControl
{
    /// <summary>
    /// I/Oモニタの通信とデータ収集（画面を持たない部分）
    /// ValrivelComm のバックグラウンド I/O モニタ（L80 2 / L81 / AXD は L80 40 / L80 0）を開始・停止し、
    /// 受信キューの IoMonitorData を ScopeData に溜める
    /// </summary>
    public class Control
    {
        /// <summary>
        /// 保持する最大点数（.axi ファイルの点数）。超えたら古いものから捨てる
        /// </summary>
        public static readonly int MaxIONum = 30000;

        /// <summary>
        /// 信号名を切り替えるパラメータ（IoNameSelect の ioLabelParam、.axi のサーボパラメータ）
        /// </summary>
        public static readonly int[] IoParamNo = { 36, 52, 53, 54, 56, 57, 58 };

        private readonly ValrivelComm _valrivel;
        private readonly DriverInfo _driverInfo;
        /// <summary>
        /// Set by Start from the driver type and read by Stop, so both use the same monitor mode.
        /// </summary>
        private bool _isAxdStart;

        /// <summary>
        /// 取得データ
        /// </summary>
        public ScopeData Data { get; set; } = new ScopeData();

        /// <summary>
        /// モニタ中に通信異常があった
        /// </summary>
        public bool IsComErr { get; private set; }

        public Control(ValrivelComm valrivel, DriverInfo driverInfo)
        {
            _valrivel = valrivel;
            _driverInfo = driverInfo;
        }

        /// <summary>
        /// 信号名切替パラメータの読出し（モニタ中はコマンドを送れないので開始前に読む）
        /// TS,TH,MU,XS,AXD は全て、それ以外は 36 のみ（SignalIoControl と同じ）
        /// </summary>
        public short[] ReadIoParam()
        {
            string dType = _driverInfo.DriverType;
            bool isDriver = ResourceManager.ResourceManager.TS_TYPE == dType
                || ResourceManager.ResourceManager.TH_TYPE == dType
                || ResourceManager.ResourceManager.MU_TYPE == dType
                || ResourceManager.ResourceManager.XS_TYPE == dType
                || DriverTypeManager.IsAXDDriver(dType);

            var param = new short[IoParamNo.Length];
            for (int i = 0; i < IoParamNo.Length; i++)
            {
                // For drivers outside the listed types only parameter 36 (index 0) is read, and
                // the other entries stay 0.
                if (i != 0 && !isDriver)
                {
                    continue;
                }
                // Parameter 36 is read with the flag false and the rest with true. A failed read
                // or a non-integer value silently leaves 0.
                var result = _valrivel.L9_ParamDataOut(IoParamNo[i], i != 0);
                if (result.Result == CONNECT_RESULT.SUCCESS
                    && short.TryParse(result.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out short value))
                {
                    param[i] = value;
                }
            }
            return param;
        }

        /// <summary>
        /// IoNameSelect に渡す形（パラメータ番号 → 値の文字列）
        /// </summary>
        public static Dictionary<int, string> ToLabelParam(short[] param)
        {
            var labelParam = new Dictionary<int, string>();
            for (int i = 0; i < IoParamNo.Length; i++)
            {
                // Entries missing from param become "0". For example, param {1} gives 36 → "1" and
                // 52, 53, 54, 56, 57 and 58 → "0".
                labelParam.Add(IoParamNo[i], i < param.Length ? param[i].ToString(CultureInfo.InvariantCulture) : "0");
            }
            return labelParam;
        }

        /// <summary>
        /// モニタ開始（AXD は driverClass 1）。成功したら新しい ScopeData に溜め始める
        /// </summary>
        public ValrivelCommResult Start()
        {
            // The mode flag is set even if the start command later fails. The new ScopeData is
            // kept only when the start succeeds.
            _isAxdStart = DriverTypeManager.IsAXDDriver(_driverInfo.DriverType);
            var data = new ScopeData
            {
                StartTime = DateTime.Now.ToString(),
                EndTime = string.Empty,
                DriverType = _driverInfo.DriverType,
            };
            // A failed serial read does not prevent monitoring; SerialNo then keeps its default.
            var serial = _valrivel.L89_ModeOut();
            if (serial.Result == CONNECT_RESULT.SUCCESS)
            {
                data.SerialNo = serial.Value;
            }

            // Driver class 1 is used for AXD and 0 otherwise. On failure, the previous Data and
            // IsComErr are left as they were.
            var result = _valrivel.L80_2_StartIoMonitor(_isAxdStart ? (short)1 : (short)0);
            if (result.Result == CONNECT_RESULT.SUCCESS)
            {
                Data = data;
                IsComErr = false;
            }
            return result;
        }

        /// <summary>
        /// 受信キューのサンプルを取り込む
        /// </summary>
        /// <returns>取り込んだ点数</returns>
        public int Collect()
        {
            var que = _valrivel.L81_GetIoMonitorData();
            int count = 0;
            // Locks the queue object returned by L81 while draining it, so the drain does not
            // interleave with other code that locks the same object.
            lock (que)
            {
                while (que.Count > 0)
                {
                    var io = que.Dequeue();
                    // A COM_ERR sample sets IsComErr, which stays set until the next successful
                    // Start. Every sample that is not SUCCESS is dropped.
                    if (io.DataResult == IO_MONITOR_DATA_RESULT.COM_ERR)
                    {
                        IsComErr = true;
                    }
                    if (io.DataResult != IO_MONITOR_DATA_RESULT.SUCCESS)
                    {
                        continue;
                    }
                    // Each accepted sample appends one value to all six lists, which keeps them
                    // index-aligned as long as they started at equal length.
                    Add(Data.ReadIoData, io.ReadData);
                    Add(Data.ReadAxdIoData, io.ReadAxdData);
                    Add(Data.TimeData, io.Time);
                    Add(Data.PlsData, io.Pls);
                    Add(Data.InData, io.In);
                    Add(Data.OutData, io.Out);
                    count++;
                }
            }
            return count;
        }

        private static void Add<T>(List<T> list, T value)
        {
            // Once a list holds MaxIONum values, the oldest is removed first. For example, the
            // 30001st sample drops sample 0, so index 0 then holds sample 1.
            if (list.Count >= MaxIONum)
            {
                list.RemoveAt(0);
            }
            list.Add(value);
        }

        /// <summary>
        /// モニタ停止。標準ドライバは停止前に送られた残りの行を読み捨て、残りのサンプルを取り込む
        /// </summary>
        public ValrivelCommResult Stop()
        {
            var result = _valrivel.L80_0_StopIoMonitor();
            // Only the standard driver needs leftover lines read off; AXD mode skips this step.
            if (!_isAxdStart)
            {
                _valrivel.IoMonitorData();
            }
            // The final Collect picks up samples still queued after the stop. The stop command's
            // own result is returned whatever these later steps do.
            Collect();
            Data.EndTime = DateTime.Now.ToString();
            return result;
        }

        /// <summary>
        /// 点数（AXD は ReadAxdIoData、それ以外は ReadIoData）
        /// </summary>
        public static int GetCount(ScopeData data, bool isAxd)
        {
            return isAxd ? data.ReadAxdIoData.Count : data.ReadIoData.Count;
        }

        /// <summary>
        /// index 番目のサンプルで bit（IoName の行）の信号が ON か
        /// </summary>
        public static bool IsOn(ScopeData data, bool isAxd, int index, int bit)
        {
            if (isAxd)
            {
                // AXD samples are tested as 64-bit values and standard ones as 32-bit values.
                // index must be below GetCount.
                return ((data.ReadAxdIoData[index] >> bit) & 1UL) != 0;
            }
            return ((data.ReadIoData[index] >> bit) & 1U) != 0;
        }

        /// <summary>
        /// 横軸の位置: 通常表示はサンプル番号、実時間表示は先頭サンプルからの経過時間[ms]
        /// </summary>
        public static double GetX(ScopeData data, int index, bool isNomal)
        {
            // Falls back to the sample number when no time exists for this index.
            if (isNomal || data.TimeData.Count <= index)
            {
                return index;
            }
            // unchecked lets the subtraction wrap instead of throwing in a checked context. For
            // example, times 1000 and 1250 give 250.
            return unchecked(data.TimeData[index] - data.TimeData[0]);
        }

        /// <summary>
        /// 信号の変化点（先頭のサンプルと、値が変わったサンプル）の横軸位置と値
        /// </summary>
        public static List<(double X, bool IsOn)> GetEdges(ScopeData data, bool isAxd, int bit, bool isNomal)
        {
            var edges = new List<(double X, bool IsOn)>();
            int count = GetCount(data, isAxd);
            for (int i = 0; i < count; i++)
            {
                bool on = IsOn(data, isAxd, i, bit);
                // The first sample always adds an edge, and later samples add one only when the
                // value changes. For example, off, off, on, on, off gives edges at samples 0, 2
                // and 4. With no samples the list stays empty.
                if (edges.Count == 0 || edges[edges.Count - 1].IsOn != on)
                {
                    edges.Add((GetX(data, i, isNomal), on));
                }
            }
            return edges;
        }
    }
}
