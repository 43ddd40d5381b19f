/*
 * Captures one speed waveform from the connected driver and turns waveforms into chart points. A
 * caller first calls WaitTrigger, then calls Read with a ScopeData. Read picks the channel table
 * for the current driver type through GetChWaves and runs each ChWave's read command in table
 * order. It copies up to 1000 values into a new array through that entry's setter. It then records
 * the serial number, time and sampling interval. For AXD drivers it also records extra parameters
 * and the gain and filter settings returned by the injected delegates. ToPoints then maps any of
 * these arrays onto time and value pairs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using AxTuningShowControl;
using ResourceManager;
using ValrivelCommLibrary;
using static MonitorSpeedControl.WaveTypeData;

namespace MonitorSpeedControl
{
    /// <summary>
    /// 速度波形の計測（画面を持たない部分）
    /// L23 でトリガを待ち、波形コマンドで 1000 点を読んで ScopeData に入れる。
    ///   TS,TH,XS,MU : L80 66（指令）/ L80 67（速度）標準単位値
    ///   それ以外の標準機 : L20（指令）/ L15（速度）内部値
    ///   AXD : L80 47（指令）/ L80 41～44（速度FB、速度指令、電流FB、位置偏差）物理単位値
    /// </summary>
    public class SpeedWaveMeasure
    {
        /// <summary>波形の点数</summary>
        public const int WAVE_NUM = 1000;

        /// <summary>モニタ時間（1 点の間隔[ms]）のパラメータ（AIゲインも L7M で書く）</summary>
        private const int MONITOR_TIME_PRM = 1011;

        /// <summary>
        /// Both objects are passed in and not created here. Read looks up _driverInfo.DriverType on
        /// every call, so a driver change between calls changes which commands are sent.
        /// </summary>
        private readonly ValrivelComm _valrivelComm;
        private readonly DriverInfo _driverInfo;

        /// <summary>モデル名（AXD のスコープに残す）</summary>
        public string ModelName { get; set; }

        /// <summary>計測時のゲイン設定の取得（調整状態表示、AXD）</summary>
        public Func<GainSettingValue> GetGainSetting { get; set; }

        /// <summary>計測時のフィルタ設定の取得（調整状態表示、AXD）</summary>
        public Func<FFTSettingValue> GetFilterSetting { get; set; }

        public SpeedWaveMeasure(ValrivelComm valrivelComm, DriverInfo driverInfo)
        {
            _valrivelComm = valrivelComm;
            _driverInfo = driverInfo;
        }

        /// <summary>
        /// チャートの Ch（ChSettingCtl の行）1 つ分の波形: 種類、名称、読出しコマンドと ScopeData の置き場所
        /// </summary>
        public class ChWave
        {
            public WaveTypeKeyVal WaveType { get; }
            public string NameId { get; }
            /// <summary>
            /// Read sends this channel's driver command. Get and Set point at the matching
            /// ScopeData array, so one table entry drives both reading and storing.
            /// </summary>
            public Func<ValrivelComm, ValrivelCommResult> Read { get; }
            public Func<ScopeData, int[]> Get { get; }
            public Action<ScopeData, int[]> Set { get; }

            public ChWave(WaveTypeKeyVal waveType, string nameId, Func<ValrivelComm, ValrivelCommResult> read,
                          Func<ScopeData, int[]> get, Action<ScopeData, int[]> set)
            {
                WaveType = waveType;
                NameId = nameId;
                Read = read;
                Get = get;
                Set = set;
            }
        }

        /// <summary>
        /// The array index is the chart's Ch number, counted from Ch0, so reordering entries
        /// changes which row shows which wave.
        /// </summary>
        private static readonly ChWave[] StandardWaves =
        {
            new ChWave(WaveTypeKeyVal.MOVE_POSI, "RES_ID_SPEED_MONITOR_WAVE_ORDER", c => c.L80_66_SpeedWaveformMeasuredValue(), s => s.OrderValueInt, (s, v) => s.OrderValueInt = v),
            new ChWave(WaveTypeKeyVal.SPEED_FB, "RES_ID_SPEED_MONITOR_WAVE_SPEED_FB", c => c.L80_67_SpeedWaveformMeasuredValue(), s => s.SpeedValueInt, (s, v) => s.SpeedValueInt = v),
        };

        /// <summary>
        /// Stores into the same fields as StandardWaves. Only the read commands differ.
        /// </summary>
        private static readonly ChWave[] OldWaves =
        {
            new ChWave(WaveTypeKeyVal.MOVE_POSI, "RES_ID_SPEED_MONITOR_WAVE_ORDER", c => c.L20_SpeedWaveformMeasuredValue(), s => s.OrderValueInt, (s, v) => s.OrderValueInt = v),
            new ChWave(WaveTypeKeyVal.SPEED_FB, "RES_ID_SPEED_MONITOR_WAVE_SPEED_FB", c => c.L15_SpeedWaveformMeasuredValue(), s => s.SpeedValueInt, (s, v) => s.SpeedValueInt = v),
        };

        // AXD の Ch5 は指令（.axs の AXD 形式で Ch5 が先頭、旧版は Ch5 と Ch1 の 2 波形）
        private static readonly ChWave[] AxdWaves =
        {
            new ChWave(WaveTypeKeyVal.MOVE_POSI, "RES_ID_SPEED_MONITOR_WAVE_ORDER", c => c.L80_47_SpeedWaveformMeasuredValue(), s => s.Ch5ValueInt, (s, v) => s.Ch5ValueInt = v),
            new ChWave(WaveTypeKeyVal.SPEED_FB, "RES_ID_SPEED_MONITOR_WAVE_SPEED_FB", c => c.L80_41_SpeedWaveformMeasuredValue(), s => s.Ch1ValueInt, (s, v) => s.Ch1ValueInt = v),
            new ChWave(WaveTypeKeyVal.SPEED_OPE, "RES_ID_SPEED_MONITOR_WAVE_SPEED_OPE", c => c.L80_42_SpeedWaveformMeasuredValue(), s => s.Ch2ValueInt, (s, v) => s.Ch2ValueInt = v),
            new ChWave(WaveTypeKeyVal.I_FB, "RES_ID_SPEED_MONITOR_WAVE_I_FB", c => c.L80_43_SpeedWaveformMeasuredValue(), s => s.Ch3ValueInt, (s, v) => s.Ch3ValueInt = v),
            new ChWave(WaveTypeKeyVal.POSITION_DEVIATION, "RES_ID_SPEED_MONITOR_WAVE_POSITION_DEVIATION", c => c.L80_44_SpeedWaveformMeasuredValue(), s => s.Ch4ValueInt, (s, v) => s.Ch4ValueInt = v),
        };

        /// <summary>
        /// ドライバ種別の Ch ごとの波形（Ch0 から順）
        /// </summary>
        public static ChWave[] GetChWaves(string driverType)
        {
            // The AXD check runs first. Only the four listed types get StandardWaves, and every
            // other type string gets OldWaves.
            if (DriverTypeManager.IsAXDDriver(driverType))
            {
                return AxdWaves;
            }
            if (driverType == ResourceManager.ResourceManager.TS_TYPE
                || driverType == ResourceManager.ResourceManager.TH_TYPE
                || driverType == ResourceManager.ResourceManager.XS_TYPE
                || driverType == ResourceManager.ResourceManager.MU_TYPE)
            {
                return StandardWaves;
            }
            return OldWaves;
        }

        /// <summary>
        /// 空のスコープ（未計測: 時刻は空文字、波形は 0）
        /// </summary>
        public static ScopeData CreateEmptyScope(int no)
        {
            // Empty strings mark the scope as unmeasured. FillEmptyWaves then gives it 1000 zeros
            // in every wave.
            var scope = new ScopeData { No = no, Time = string.Empty, SerialNo = string.Empty, DriverType = string.Empty };
            FillEmptyWaves(scope);
            return scope;
        }

        /// <summary>
        /// 無い波形を 0 の波形にする（ファイルは波形ごとに常に 1000 点を持つ）
        /// </summary>
        public static void FillEmptyWaves(ScopeData scope)
        {
            // ??= only replaces null arrays. An existing array is kept as it is, whatever its
            // length.
            scope.OrderValueInt ??= new int[WAVE_NUM];
            scope.SpeedValueInt ??= new int[WAVE_NUM];
            scope.Ch1ValueInt ??= new int[WAVE_NUM];
            scope.Ch2ValueInt ??= new int[WAVE_NUM];
            scope.Ch3ValueInt ??= new int[WAVE_NUM];
            scope.Ch4ValueInt ??= new int[WAVE_NUM];
            scope.Ch5ValueInt ??= new int[WAVE_NUM];
        }

        /// <summary>
        /// トリガ待ち（L23）。時間内にトリガが無ければ TIMEOUT_ERR
        /// </summary>
        public CONNECT_RESULT WaitTrigger(ushort timeout)
        {
            // Returns only the status field of the L23 result.
            return _valrivelComm.L23_SpeedWaveformTriggerON(timeout).Result;
        }

        /// <summary>
        /// ドライバに記録された波形と計測時の情報を読む
        /// </summary>
        /// <param name="scope">入れ先</param>
        /// <returns>最初に失敗したコマンドの結果、全て読めたら SUCCESS</returns>
        public CONNECT_RESULT Read(ScopeData scope)
        {
            string driverType = _driverInfo.DriverType;
            // Reading stops at the first failed command. Waves already stored in scope stay there,
            // while Time and SerialNo keep their previous values.
            foreach (ChWave wave in GetChWaves(driverType))
            {
                ValrivelCommResult result = wave.Read(_valrivelComm);
                if (result.Result != CONNECT_RESULT.SUCCESS)
                {
                    return result.Result;
                }
                // A fresh array is made every time, so shallow copies made earlier keep their own
                // data. For example, 800 returned values fill indexes 0 to 799 and leave 200
                // zeros, while 1200 returned values keep only the first 1000.
                var values = new int[WAVE_NUM];
                Array.Copy(result.ArrayValueInt, values, Math.Min(WAVE_NUM, result.ArrayValueInt.Length));
                wave.Set(scope, values);
            }

            // If this fails, Read returns before Time is set, so the scope still looks as it did
            // before.
            ValrivelCommResult serial = _valrivelComm.L89_ModeOut();
            if (serial.Result != CONNECT_RESULT.SUCCESS)
            {
                return serial.Result;
            }
            // The time stamp comes from the PC clock when Read runs, written in the invariant
            // culture.
            scope.Time = DateTime.Now.ToString(ResourceManager.ResourceManager.TIME_FORMAT_STRING, CultureInfo.InvariantCulture);
            scope.SerialNo = serial.Value;
            scope.DriverType = driverType;
            // ReadInt gives 0 when the command fails or the value is not an integer. Any value of
            // 0 or below becomes 1, so the X axis never collapses. For example, a failed read
            // gives 0, which becomes 1, and X then runs from 0 to 999.
            int samplingTime = ReadInt(MONITOR_TIME_PRM, true, 0);
            scope.SamplingTime = samplingTime > 0 ? samplingTime : 1;

            if (DriverTypeManager.IsAXDDriver(driverType))
            {
                // Keeps the part before the first separator. A type without a separator is kept
                // whole.
                scope.DriverTypeOnly = driverType.Split(ResourceManager.ResourceManager.DRIVER_ACT_SPLIT_VALUE)[0];
                scope.DriverSerialNo = _valrivelComm.L9_ParamDataOut(1004, true).Value;
                scope.MotorSerialNo = _valrivelComm.L9_ParamDataOut(1005, true).Value;
                // A null ModelName is stored as an empty string.
                scope.ModelName = ModelName ?? string.Empty;
                // The default values match ScopeData: 1 for Prm49 and 0 for Ppr.
                scope.Prm49 = ReadInt(49, false, 1);
                scope.Ppr = ReadInt(1014, true, 0);
                // Either delegate may be unset, and then null is stored.
                scope.GainParamValue = GetGainSetting?.Invoke();
                scope.FilterParamValue = GetFilterSetting?.Invoke();
            }
            // On non-AXD drivers the Ch arrays are still null at this point unless scope already
            // had them. This call gives any null wave 1000 zeros.
            FillEmptyWaves(scope);
            return CONNECT_RESULT.SUCCESS;
        }

        /// <summary>
        /// Returns defaultValue when the command fails or the text is not a plain integer in the
        /// invariant culture. For example, "12.5" or an empty string returns the default.
        /// </summary>
        private int ReadInt(int prmNo, bool memFlg, int defaultValue)
        {
            ValrivelCommResult result = _valrivelComm.L9_ParamDataOut(prmNo, memFlg);
            if (result.Result == CONNECT_RESULT.SUCCESS
                && int.TryParse(result.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
            {
                return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// チャートの点（X: 時間[ms]、Y: 値）
        /// </summary>
        public class WavePoint
        {
            public double X { get; set; }
            public double Y { get; set; }
        }

        /// <summary>
        /// 波形をチャートの点にする（X はサンプリング時間の間隔）
        /// </summary>
        public static List<WavePoint> ToPoints(int[] values, int samplingTime)
        {
            var points = new List<WavePoint>(values.Length);
            for (int i = 0; i < values.Length; i++)
            {
                // The cast to double happens before the multiply, so the int product can't
                // overflow. With samplingTime 2, the X values run 0, 2, 4 … 1998 for 1000 values.
                points.Add(new WavePoint { X = (double)i * samplingTime, Y = values[i] });
            }
            return points;
        }
    }
}
