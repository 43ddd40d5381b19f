/*
 * Checks the arithmetic behind the FFT monitor and the AI filter. FftTransform is run on a known
 * cosine, and FftMeasurement is run against a DriverStandIn process. AiFilter's private peak and Q
 * steps are called by reflection on a hand-built gain curve. AiFilter is created without its
 * constructor and given only an AiFilterSetting, so those methods see just the settings they read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using AiFilterControl;
using AiFilterControl.Dialogs;
using MonitorFFTControl;
using MonitorFFTControl.Dialogs;
using ValrivelCommLibrary;
using Xunit;

namespace AX_Tools.Tests
{
    // FFT モニタ（FftTransform と FftMeasurement）と AI フィルタ（AiFilter）の計算
    public class FftTests
    {
        public FftTests()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void FftTransform_CosinePeaksAtItsBin_InverseGivesInputBack()
        {
            // l is the base-2 exponent of n (2^8 = 256). The cosine sits exactly on bin 10, so no
            // energy leaks into other bins.
            const int l = 8, n = 256, bin = 10;
            const double a = 3.0;
            var input = Enumerable.Range(0, n).Select(i => a * Math.Cos(2 * Math.PI * bin * i / n)).ToArray();
            var x = (double[])input.Clone();
            var y = new double[n];

            // The last argument 1 runs the forward transform in place on x and y. -1 below runs
            // the inverse, which must restore x and leave y at zero to 9 places.
            FftTransform.FFT(ref x, ref y, l, 1);
            var gain = new double[n / 2];
            FftTransform.GetGain(x, y, n, ref gain);
            Assert.Equal(bin, Array.IndexOf(gain, gain.Max()));
            // A real cosine splits its energy across two conjugate bins. The gain at bin 10 is
            // therefore 3 × 256 / 2 = 384, with no division by n.
            Assert.Equal(a * n / 2, gain[bin], 6);
            Assert.All(gain.Where((g, i) => i != bin), g => Assert.True(g < 1e-6));

            FftTransform.FFT(ref x, ref y, l, -1);
            for (int i = 0; i < n; i++)
            {
                Assert.Equal(input[i], x[i], 9);
                Assert.Equal(0.0, y[i], 9);
            }
        }

        [Fact]
        public void Measurement_ReadsSpeedWaveAfterTrigger_TestModeEndsInServoOff_FilterRoundTrip()
        {
            const string ts = "Ver4.20.GS3";
            // --serial sets the serial number that FftMeasurement copies into the result.
            using var driver = DriverStandInFixture.Start(ts, "--serial", "7654321");
            var comm = driver.Comm;
            var measurement = new FftMeasurement(comm);
            Assert.Equal(CONNECT_RESULT.SUCCESS, comm.S3_MDIdataInputAndExec("G91A90F0.5").Result);

            // 通常モード: L23 のトリガ後に L15 の速度波形を読み、1024 点（後ろは 0）で FFT する
            var data = measurement.Run(false, ResourceManager.ResourceManager.TS_TYPE);
            Assert.NotNull(data);
            Assert.Equal(("7654321", ResourceManager.ResourceManager.TS_TYPE), (data.SerialNo, data.DriverType));
            Assert.Equal(comm.L15_SpeedWaveformMeasuredValue().ArrayValueInt, data.SpeedValueInt);
            // 512 gains, half of the 1024 transformed points.
            Assert.Equal(512, data.Gain.Length);
            Assert.Equal(data.SpeedValueInt.Sum(v => (double)v), data.Gain[0], 3);   // 直流分 = 波形の和
            var aiGain = FftMeasurement.GetAiFilterGain(data);
            // The AI filter curve starts from bin 1, dropping the direct component at bin 0.
            Assert.True(aiGain.Length >= 256);
            Assert.Equal(data.Gain[1], aiGain[0]);
            // GetFreq(1) is 1 / 0.256 ≈ 3.906 Hz, the bin spacing that goes with a 0.256 s record.
            Assert.Equal(1 / 0.256, FftMeasurement.GetFreq(1), 9);

            // テストモード: MDI 脱出で計測し、終わればサーボオフ（M5）
            Assert.NotNull(measurement.Run(true, ResourceManager.ResourceManager.TS_TYPE));
            Assert.Equal("M5", comm.L21_ModeOut().Value);

            // フィルタ設定: 書いた値を読み戻す（69, 62..65, 70, 71, 66）
            var filter = new NotchFilterData { Gain = "700", LowPass1 = "150", LowPass2 = "400", Notch1 = "300", Notch2 = "450", Q1 = "1.5", Q2 = "2.0", FilterSwitch = "5" };
            // The eight fields are written and read back as strings, so text such as "2.0" keeps
            // its exact form.
            Assert.True(measurement.WriteFilter(filter));
            var read = measurement.ReadFilter();
            Assert.Equal(new[] { "700", "150", "400", "300", "450", "1.5", "2.0", "5" },
                new[] { read.Gain, read.LowPass1, read.LowPass2, read.Notch1, read.Notch2, read.Q1, read.Q2, read.FilterSwitch });
        }

        [Fact]
        public void AiFilter_PicksPeakInRange_QFromRegressionCrossing_FlatCurveHasNoVibration()
        {
            // 1.0（0 dB）の上に、bin 77（300.8 Hz）の共振（40 dB、両隣 20 dB）と範囲外 bin 180（703 Hz）の 60 dB
            var gain = Enumerable.Repeat(1.0, 256).ToArray();
            // Array index i stands for bin i + 1, matching the frequency 77 / 0.256 checked for
            // vib[76]. The ratios 100, 10 and 1000 are 40, 20 and 60 dB under 20·log10.
            gain[76] = 100.0;
            gain[75] = gain[77] = 10.0;
            gain[179] = 1000.0;
            // コンストラクタは FFT モニタ画面（WPF）を持つので使わず、設定画面が決める AI フィルタ設定だけを持たせる
            var filter = (AiFilter)RuntimeHelpers.GetUninitializedObject(typeof(AiFilter));
            var setting = new AiFilterSetting();
            // Sets the private settings field by reflection. The default DetailSetting supplies
            // the QVal used in the fixed-Q case.
            typeof(AiFilter).GetField("_filterSetting", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(filter, setting);
            var detail = setting.DetailSetting;
            detail.QSelect = AiFilter.NOTCH_Q_SELECT.Q_AUTO;
            object Call(string name, params object[] args) => typeof(AiFilter).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(filter, args);

            var vib = new List<AiFilterVibData>();
            // CreateVibData fills the list it is given, with one entry per gain value.
            Call("CreateVibData", gain, vib);
            Assert.Equal(40.0, vib[76].ddB, 9);
            Assert.Equal(77 / 0.256, vib[76].dFreq, 9);

            var peek = new StPeekFreq();
            // SerchVib picks the 40 dB peak at index 76 rather than the larger 60 dB value at
            // index 179.
            Assert.True((bool)Call("SerchVib", vib, peek));
            Assert.Equal((76, 77 / 0.256), (peek.iPeekIndex, peek.dPeekFreq));
            // ピークから下って回帰直線を下回る点 bin 75 → Q = 77 / ((77 - 75) * 2 * 5) を 0.1 で切捨て
            Assert.Equal(3.8, (double)Call("CalcQ", vib, peek), 9);
            // With Q_FIX, CalcQ ignores the curve and returns the configured QVal.
            detail.QSelect = AiFilter.NOTCH_Q_SELECT.Q_FIX;
            Assert.Equal(detail.QVal, (double)Call("CalcQ", vib, peek));

            var flat = new List<AiFilterVibData>();
            Call("CreateVibData", Enumerable.Repeat(1.0, 256).ToArray(), flat);
            // A flat 0 dB curve has no peak, so SerchVib returns false.
            Assert.False((bool)Call("SerchVib", flat, new StPeekFreq()));
        }
    }
}
