/*
 * Measures a servo driver's speed response and edits its filter parameters over ValrivelComm, with
 * no screen of its own. Run reads the serial number and may enter test mode (MDI mode check, S8, a
 * 2 s wait). Measure then arms the trigger, reads the waveform with the command that suits the
 * driver type and hands a ScopeData to Transform, which fills Gain and Phase. The static helpers
 * turn those arrays into frequencies, dB chart points and the DC-free gain for the AI filter.
 * Every driver call goes through IsNormal, which on failure records the command text and result in
 * ErrorCommand and ErrorResult for callers that only get null or false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using MonitorFFTControl.Dialogs;
using ResourceManager;
using ValrivelCommLibrary;

namespace MonitorFFTControl
{
    /// <summary>
    /// FFTモニタの計測（画面を使わない部分）
    /// 速度波形をトリガ(L23)後に読み出し(標準:L15 / AXD:L80 41)、FftTransform で周波数特性にする
    /// </summary>
    public class FftMeasurement
    {
        /** FFT点数 2^FftBit（1000点の後ろは0で埋める） */
        public const int FftBit = 10;
        /** FFT計測のサンプリング周期[ms]（1024点 × 0.25ms = 0.256s → 周波数分解能 1/0.256 Hz） */
        public const double SamplingTime = 0.25;
        /** トリガ待ちのタイムアウト[ms] */
        public const ushort TriggerTimeOut = 10000;

        /** フィルタ設定画面の項目のパラメータ番号（ゲイン、LPF1、LPF2、ノッチ1、ノッチ2、Q1、Q2、フィルタ切替） */
        private static readonly int[] FilterParamNo = { 69, 62, 63, 64, 65, 70, 71, 66 };

        /** Valrivel通信ライブラリ */
        private readonly ValrivelComm _valrivel;

        /// <summary>失敗したコマンド</summary>
        public string ErrorCommand { get; private set; }

        /// <summary>失敗したコマンドの通信結果</summary>
        public ValrivelCommResult ErrorResult { get; private set; }

        public FftMeasurement(ValrivelComm valrivel)
        {
            _valrivel = valrivel;
        }

        /// <summary>
        /// シリアルNo取得(L89)
        /// </summary>
        /// <returns>シリアルNo、失敗時はnull</returns>
        public string ReadSerialNo()
        {
            var result = _valrivel.L89_ModeOut();
            // Any result other than NORMAL gives null, and IsNormal has then recorded L89 as the
            // failing command.
            return IsNormal(result, "L89") ? result.Value : null;
        }

        /// <summary>
        /// テストモードの開始：MDIモードにしてMDI脱出(S8)でドライバのFFT動作を始める
        /// </summary>
        public bool StartTestMode()
        {
            var mode = _valrivel.L21_ModeOut();
            if (!IsNormal(mode, "L21")) return false;
            // M3 is sent only when L21 reports a mode other than M3, so a driver already in MDI
            // mode goes straight to S8. A failed M3 stops the sequence before S8.
            if (mode.Value != "M3" && !IsNormal(_valrivel.M3_MDIMode(), "M3")) return false;
            return IsNormal(_valrivel.S8_CurrentStepCommand(), "S8");
        }

        /// <summary>
        /// サーボオフ(M5)
        /// </summary>
        public bool ServoOff()
        {
            return IsNormal(_valrivel.M5_JogMode(), "M5");
        }

        /// <summary>
        /// FFTモニタの計測
        /// テストモード：MDI脱出でドライバのFFT動作を始め、2秒後に計測し、サーボオフする
        /// 通常モード：運転中の速度波形をトリガで計測する
        /// </summary>
        /// <param name="testMode">テストモードか</param>
        /// <param name="driverType">ドライバ種別</param>
        /// <returns>計測データ、失敗時はnull</returns>
        public ScopeData Run(bool testMode, string driverType)
        {
            string serialNo = ReadSerialNo();
            if (serialNo == null) return null;
            // Normal mode measures at once, with no mode change and no servo off.
            if (!testMode) return Measure(driverType, serialNo);

            if (!StartTestMode()) return null;
            // Waits 2000 ms after S8 before arming the trigger. This blocks the calling thread,
            // which is why MonitorFFT runs Run inside Task.Run.
            Thread.Sleep(2000);
            var data = Measure(driverType, serialNo);
            // Servo off is sent even when Measure returned null. If servo off fails, the measured
            // data is discarded and null is returned, so the error fields then describe M5.
            return ServoOff() ? data : null;
        }

        /// <summary>
        /// 速度波形を計測してFFTする
        /// </summary>
        /// <param name="driverType">ドライバ種別</param>
        /// <param name="serialNo">シリアルNo</param>
        /// <returns>計測データ、失敗時はnull</returns>
        public ScopeData Measure(string driverType, string serialNo)
        {
            // L23 is given TriggerTimeOut (10000) as its timeout, and the waveform is read only
            // after it succeeds.
            if (!IsNormal(_valrivel.L23_SpeedWaveformTriggerON(TriggerTimeOut), "L23")) return null;
            bool isAxd = DriverTypeManager.IsAXDDriver(driverType);
            // AXD drivers are read with L80 41 and all others with L15. The name passed to
            // IsNormal follows the same choice, so an error names the command actually sent.
            var wave = isAxd ? _valrivel.L80_41_SpeedWaveformMeasuredValue() : _valrivel.L15_SpeedWaveformMeasuredValue();
            if (!IsNormal(wave, isAxd ? "L80 41" : "L15")) return null;

            // The time is formatted with the shared format string and the invariant culture, so it
            // does not change with the PC's locale.
            var data = new ScopeData
            {
                Time = DateTime.Now.ToString(ResourceManager.ResourceManager.TIME_FORMAT_STRING, CultureInfo.InvariantCulture),
                SerialNo = serialNo,
                DriverType = driverType,
                SpeedValueInt = wave.ArrayValueInt,
            };
            // Gain and Phase are filled in place before the data is returned.
            Transform(data);
            return data;
        }

        /// <summary>
        /// 速度波形をFFTしてゲインと位相を求める
        /// </summary>
        public static void Transform(ScopeData data)
        {
            // n is the FFT size 2^FftBit, which is 1024 points for FftBit 10.
            int n = FftTransform.Ipow2(FftBit);
            var x = new double[n];
            var y = new double[n];
            var wave = new double[n];
            // Samples beyond n are dropped. A shorter waveform leaves the rest of wave at 0, so a
            // 1000-sample read ends in 24 zeros.
            int count = Math.Min(n, data.SpeedValueInt.Length);
            for (int i = 0; i < count; i++)
            {
                wave[i] = data.SpeedValueInt[i];
            }
            FftTransform.Copy_x(ref x, wave, n);
            // x receives the waveform and y is cleared before the FFT overwrites both through ref.
            FftTransform.Zero_y(y, n);
            FftTransform.FFT(ref x, ref y, FftTransform.Inv2pow(n), 1);

            // Only the first n/2 bins are kept (512 for n = 1024), and GetGain and GetPhase fill
            // them from the transformed x and y.
            var gain = new double[n / 2];
            var phase = new double[n / 2];
            FftTransform.GetGain(x, y, n, ref gain);
            FftTransform.GetPhase(x, y, n, ref phase);
            data.Gain = gain;
            data.Phase = phase;
        }

        /// <summary>
        /// AIフィルタに渡すゲイン（要素 i = 周波数 (i+1) / 0.256 Hz、直流分を除く）
        /// </summary>
        public static double[] GetAiFilterGain(ScopeData data)
        {
            // Element 0, the DC bin, is dropped, so result[i] is Gain[i + 1]. Gain must be set and
            // non-empty.
            var gain = new double[data.Gain.Length - 1];
            Array.Copy(data.Gain, 1, gain, 0, gain.Length);
            return gain;
        }

        /// <summary>
        /// ゲイン配列の要素番号の周波数[Hz]
        /// </summary>
        public static double GetFreq(int index)
        {
            // Bin spacing is 1 / (n × SamplingTime / 1000) Hz. With n = 1024 and 0.25 ms the
            // window is 0.256 s, so index 1 is about 3.91 Hz and index 511 about 1996 Hz.
            return index / (FftTransform.Ipow2(FftBit) * SamplingTime / 1000.0);
        }

        /// <summary>
        /// グラフ表示点（周波数、ゲイン[dB]、位相[deg]）。直流分は除く
        /// </summary>
        public static List<FftPoint> GetChartPoints(ScopeData data)
        {
            var points = new List<FftPoint>();
            // An unmeasured slot has no Gain, so it gives an empty list and its chart series stays
            // empty.
            if (data?.Gain == null) return points;
            // Starts at 1 to skip the DC bin.
            for (int i = 1; i < data.Gain.Length; i++)
            {
                // Gain is plotted as 20·log10, so 10 becomes 20 dB and 0.1 becomes −20 dB. A zero
                // gain would be −∞, so it is plotted at −100 dB. A missing phase value is plotted
                // as 0.
                points.Add(new FftPoint
                {
                    Freq = GetFreq(i),
                    Gain = data.Gain[i] != 0.0 ? Math.Log10(data.Gain[i]) * 20.0 : -100.0,
                    Phase = data.Phase != null && i < data.Phase.Length ? data.Phase[i] : 0.0,
                });
            }
            return points;
        }

        /// <summary>
        /// フィルタ設定値をドライバ(RAM)から読む
        /// </summary>
        /// <returns>フィルタ設定値、失敗時はnull</returns>
        public NotchFilterData ReadFilter()
        {
            var values = new string[FilterParamNo.Length];
            for (int i = 0; i < FilterParamNo.Length; i++)
            {
                // Each value is read with L9 and the true flag, in FilterParamNo order. The first
                // failure returns null and drops the values already read.
                var result = _valrivel.L9_ParamDataOut(FilterParamNo[i], true);
                if (!IsNormal(result, "L9M " + FilterParamNo[i])) return null;
                values[i] = result.Value;
            }
            // values[k] belongs to FilterParamNo[k], so the field assignments must follow that
            // array's order.
            return new NotchFilterData
            {
                Gain = values[0], LowPass1 = values[1], LowPass2 = values[2], Notch1 = values[3],
                Notch2 = values[4], Q1 = values[5], Q2 = values[6], FilterSwitch = values[7],
            };
        }

        /// <summary>
        /// フィルタ設定値をドライバに書く
        /// </summary>
        public bool WriteFilter(NotchFilterData data)
        {
            // This array must list the values in the same order as FilterParamNo, so that each
            // value is written to its own parameter number.
            string[] values = { data.Gain, data.LowPass1, data.LowPass2, data.Notch1, data.Notch2, data.Q1, data.Q2, data.FilterSwitch };
            for (int i = 0; i < FilterParamNo.Length; i++)
            {
                // Writing stops at the first failing L7, and parameters written before it keep
                // their new values. The recorded command includes the number and the value for the
                // error message.
                if (!IsNormal(_valrivel.L7_ParamDataIn(FilterParamNo[i], values[i]), "L7 " + FilterParamNo[i] + " " + values[i])) return false;
            }
            return true;
        }

        private bool IsNormal(ValrivelCommResult result, string command)
        {
            // Only NORMAL counts as success. Any other result overwrites ErrorCommand and
            // ErrorResult, which are never cleared, so they always describe the latest failure.
            if (result.Result == CONNECT_RESULT.NORMAL) return true;
            ErrorCommand = command;
            ErrorResult = result;
            return false;
        }
    }

    /// <summary>
    /// グラフ表示点
    /// </summary>
    public class FftPoint
    {
        public double Freq { get; set; }
        public double Gain { get; set; }
        public double Phase { get; set; }
    }
}
