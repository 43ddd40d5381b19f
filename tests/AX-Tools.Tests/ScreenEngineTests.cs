/*
 * Drives the R-check, signal I/O and network status engines against the fixture driver and checks
 * the decoded values. The engines receive a ResourceManager created without its constructor,
 * filled only with the communication object and the driver type. The engines run on their own, so
 * each test starts one, waits with WaitFor until the expected state appears, then stops it and
 * checks. The R-check test also keeps DriverStatusClass refreshed from a background task while the
 * measurement runs.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using AxRchkControl;
using ResourceManager;
using ValrivelCommLibrary;
using Xunit;
using RM = ResourceManager.ResourceManager;

namespace AX_Tools.Tests
{
    // R-check・信号 I/O・ネットワークステータス の画面が使うエンジンを、スタンドインに対して確かめる
    public class ScreenEngineTests
    {
        /// <summary>
        /// ROM version the fixture reports for TS-type drivers.
        /// </summary>
        private const string TS = "Ver4.20.GS3";
        /// <summary>
        /// ROM version the fixture reports for AXD drivers.
        /// </summary>
        private const string AXD = "Ver1.00AXD";

        public ScreenEngineTests()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        // ResourceManager のコンストラクタは言語の ResourceDictionary（WPF）を作るので Linux では動かない。
        // エンジンが使うのは通信クラスと接続中のドライバタイプだけなので、それだけを持たせる。
        private static RM Resource(ValrivelComm comm, string connectDriverType)
        {
            // Skips the constructor entirely, so every other field keeps its default value.
            var resource = (RM)RuntimeHelpers.GetUninitializedObject(typeof(RM));
            // If _valrivelComm were renamed, GetField would return null and SetValue would throw a
            // NullReferenceException.
            typeof(RM).GetField("_valrivelComm", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(resource, comm);
            resource.ConnectDriverType = connectDriverType;
            return resource;
        }

        /// <summary>
        /// Spins for at most 15 seconds and ignores the result; a timeout shows up as failing
        /// assertions afterwards.
        /// </summary>
        private static void WaitFor(Func<bool> condition) => SpinWait.SpinUntil(condition, 15000);

        [Fact]
        public async Task Rchk_ShortMeasurementFillsTheHistogramAtEachStopPosition()
        {
            // 2 線式: x1 = (92 番 / 4) & 7 = 5, x1/32 = 95 番 / 512 = 2 → 差 3 の度数
            using var driver = DriverStandInFixture.Start(TS, "--param", "1019=5", "--param", "92=20", "--param", "95=1024");
            var resource = Resource(driver.Comm, RM.TS_TYPE);
            var status = new DriverStatusClass(driver.Comm);
            // Reads the status once before Control is created; the poller below keeps it current
            // after that.
            status.UpdateDriverInfo(true, false, true, false, false);
            resource.DriverStatusClass = status;
            using var stop = new CancellationTokenSource();
            // Refreshes the status every 100 ms until cancelled. The finally block cancels this
            // loop and awaits it, so the task ends before the driver is disposed.
            var poller = Task.Run(() =>
            {
                while (!stop.IsCancellationRequested)
                {
                    status.UpdateDriverInfo(true, false, true, false, false);
                    Thread.Sleep(100);
                }
            });
            try
            {
                // Start 0, step 10 and stop 10 give two stop positions, 0 and 10, which matches
                // DataCnt 2 and AngNow 0 and 10.
                var data = new RchckData { StartAngleValue = 0, StepAngleValue = 10, StopAngleValue = 10, MoveWaitValue = "100" };
                var control = new Control(resource, new DriverInfo(RM.TS_TYPE), data);
                // An empty string means the resolver type check found no problem.
                Assert.Equal(string.Empty, control.ResolvTypeChk());
                Assert.Equal(RchckData.RES_TYPE.Res2Way, control.GetViewResolvType());

                control.StartMoveStartAng();
                // Moving to the start angle has completed by the time the call returns, with the
                // result Stop.
                Assert.Equal(RchckData.STATUS_TYPE.Stop, data.MoveStartAngResult);
                control.StartRdataReset();
                control.Start();
                WaitFor(() => data.RchckStatus != RchckData.STATUS_TYPE.Start);

                Assert.Equal(RchckData.STATUS_TYPE.Stop, data.RchckStatus);
                Assert.Equal(2, data.DataCnt);
                // Eight bins, with a difference d counted in bin d + 3; the difference 3 lands in
                // bin 6, once for each of the two stops.
                Assert.Equal(new[] { 0, 0, 0, 0, 0, 0, 2, 0 }, data.TwoRData);
                Assert.Equal(new[] { 0.0, 10.0 }, data.AngNow.Take(2));
                // X1Data keeps the raw value 20 of parameter 92 at each position.
                Assert.Equal(new[] { 20, 20 }, data.X1Data.Take(2));
                Assert.Equal(0, data.AlarmCnt);
                Assert.Equal(0, data.GearInt);

                // 上位の値が下位より大きい: x1 = 2, x1/32 = 3 → 差 -1 の度数
                driver.Comm.L7_ParamDataIn(92, "8", false);
                driver.Comm.L7_ParamDataIn(95, "1536", false);
                // The histogram is cleared before the second run, so only its new counts remain.
                control.StartRdataReset();
                control.Start();
                WaitFor(() => data.RchckStatus != RchckData.STATUS_TYPE.Start);
                // 8 / 4 = 2 and 1536 / 512 = 3, so the difference -1 falls in bin -1 + 3 = 2.
                Assert.Equal(new[] { 0, 0, 2, 0, 0, 0, 0, 0 }, data.TwoRData);
            }
            finally
            {
                stop.Cancel();
                await poller;
            }
        }

        [Theory]
        [InlineData(TS, "--param", "1009=0000000000000001", 1)]   // GS/TS 等はステータス 1009 の 15 文字目から
        [InlineData("Ver3.60A", "--ram", "0203FF8=0102", 2)]      // S（Ver3.5 以上）は L2 0203FF8 の下位バイト
        public void Rchk_ResolverTypeFromTheDriversStatusValue(string rom, string option, string value, int resType)
        {
            // Both cases report their own resType, yet the view type is Res3Way for each.
            using var driver = DriverStandInFixture.Start(rom, "--param", "1019=5", option, value);
            // The driver type is worked out from the ROM string plus what the driver reports.
            string type = DriverTypeManager.GetType(rom, driver.Comm);
            var data = new RchckData();
            var control = new Control(Resource(driver.Comm, type), new DriverInfo(type), data);

            Assert.Equal(string.Empty, control.ResolvTypeChk());
            // In the TS case, the 1 at character 15 of parameter 1009 gives 1; in the S case, the
            // low byte 02 of 0102 gives 2.
            Assert.Equal(resType, data.GetResType);
            Assert.Equal(RchckData.RES_TYPE.Res3Way, control.GetViewResolvType());
        }

        [Fact]
        public void SignalIo_DecodesInputAndOutputWords_WithNegativeLogicBits()
        {
            // 入力 bit0, bit5（bit12 は負論理で OFF なら ON）、出力 bit0, bit11（負論理）, bit16（L2 5FFFFC0 の bit13）
            using var driver = DriverStandInFixture.Start(TS, "--param", "1019=5", "--in", "21", "--out", "10801");
            var control = new SignalIoControl.Control(Resource(driver.Comm, RM.TS_TYPE), new DriverInfo(RM.TS_TYPE));
            bool[] inputs = { true, false, false, false, false, true, false, false, false, false, false, false, true, false, false, false };
            // Input 12 reads on even though it is not set, and output 11 reads off although its
            // bit is set, because both use negative logic.
            bool[] outputs = { true, false, false, false, false, false, false, false, false, false, false, false, true, false, false, false, true, false };

            control.Start();
            // Waits for both decoded arrays to match, because the engine updates them
            // asynchronously.
            WaitFor(() => control.IsInputSgnalOn.SequenceEqual(inputs) && control.IsOutputSgnalOn.SequenceEqual(outputs));
            control.Stop();

            Assert.Equal(inputs, control.IsInputSgnalOn);
            Assert.Equal(outputs, control.IsOutputSgnalOn);
            // After Stop the engine reports the Stop status.
            Assert.Equal(SignalIoControl.SignalIoData.RUN_STATUS_TYPE.Stop, control.Status);
        }

        [Fact]
        public void SignalIo_Axd_DecodesSixteenInputsEmg2AndSto()
        {
            // ポート状態 1024: 2 バイト目 bit2 = EMG2（0 で ON）、9 バイト目 bit5/6/7 = 安全入力 1/2・STO 出力
            using var driver = DriverStandInFixture.Start(AXD, "--param", "1024=0004000000000000A0",
                "--in", "C021", "--out", "30801");
            string type = RM.AXDS_TYPE;
            var control = new SignalIoControl.Control(Resource(driver.Comm, type), new DriverInfo(type));
            // 0xC021 sets bits 0, 5, 14 and 15, and input 12 reads on through negative logic.
            bool[] inputs = { true, false, false, false, false, true, false, false, false, false, false, false, true, false, true, true };

            control.Start(1);
            WaitFor(() => control.IsInputSgnalOn.SequenceEqual(inputs) && control.IsOutputSto);
            control.Stop();

            Assert.Equal(inputs, control.IsInputSgnalOn);
            // 0x30801 sets bits 0, 11, 16 and 17; bit 11 reads off and bit 12 reads on.
            Assert.Equal(new[] { 0, 12, 16, 17 }, Enumerable.Range(0, 18).Where(i => control.IsOutputSgnalOn[i]));
            Assert.False(control.IsEMG2On);
            Assert.True(control.IsSafety1);
            Assert.False(control.IsSafety2);
            Assert.True(control.IsOutputSto);
        }

        [Fact]
        public void NetworkStatus_DecodesSignalsAndWordsFromTheAxdStatusParameters()
        {
            // Eight words, 00000001 to 00000008, separated by spaces and used for both the input
            // and output word parameters.
            string words = string.Join(" ", Enumerable.Range(1, 8).Select(i => i.ToString("X8")));
            using var driver = DriverStandInFixture.Start(AXD, "--param", "1025=00090121 00000002", "--param", "1026=00000000 00000001",
                "--param", "1027=" + words, "--param", "1028=" + words);
            var control = new NetworkStatusControl.DataControl(Resource(driver.Comm, RM.AXDS_TYPE));

            control.Start();
            WaitFor(() => control.InputWord[0] != null && control.OutputSgnalOn[0]);
            control.Stop();

            // 0-1: 第 2 ワード bit0-1、2-5: bit16-19、6-11: bit0-5、12: bit8
            Assert.Equal(new[] { 1, 2, 5, 6, 11, 12 }, Enumerable.Range(0, 13).Where(i => control.InputSgnalOn[i]));
            // Bit 0 of the second word of parameter 1026 switches on the first output signal.
            Assert.Equal(new[] { true, false }, control.OutputSgnalOn);
            Assert.Equal(words.Split(' '), control.InputWord);
            // Only the first seven of the eight output words are kept.
            Assert.Equal(words.Split(' ').Take(7), control.OutputWord);
        }

        [Fact]
        public void NetworkStatus_StopsWithErrWhenTheWordDataIsShort()
        {
            // No status parameters are seeded, so the engine's word data comes up short.
            using var driver = DriverStandInFixture.Start(AXD);
            var control = new NetworkStatusControl.DataControl(Resource(driver.Comm, RM.AXDS_TYPE));

            control.Start();
            // Waits for the engine to leave Start; it should end in Err, not Stop.
            WaitFor(() => control.Status != NetworkStatusControl.NetworkStatusData.RUN_STATUS_TYPE.Start);

            Assert.Equal(NetworkStatusControl.NetworkStatusData.RUN_STATUS_TYPE.Err, control.Status);
        }
    }
}
