/*
 * Exercises the speed-wave monitor against a driver fixture started fresh for each test. Each
 * measuring test sends one relative move, waits for the trigger, reads the 1000-point wave into a
 * ScopeData, and checks lengths, sums and where each trace ends. The standard case runs for two
 * ROM versions whose pulse scale differs by 16, and the AXD case checks the physical channels and
 * identity fields. A muted fixture makes both the trigger wait and the read time out, and
 * WaveTypeData is checked for every enum value.
 */
using System;
using System.Globalization;
using System.Linq;
using MonitorSpeedControl;
using ResourceManager;
using ValrivelCommLibrary;
using Xunit;
using static MonitorSpeedControl.WaveTypeData;

namespace AX_Tools.Tests
{
    // 速度モニタ（MonitorSpeedControl）: スタンドインで 1 回動かし、トリガ後の波形 1000 点を ScopeData に読む
    public class SpeedMonitorTests
    {
        /// <summary>
        /// At 1 ms per point the move ends in the first half of the window, which is what the later
        /// check of 400 to 499 on the last nonzero command point relies on.
        /// </summary>
        private const string Move90In05s = "G91A90F0.5";   // 90° を 0.5 秒（1 点 1ms の 1000 点に収まる）

        public SpeedMonitorTests()
        {
            // xUnit builds a new instance for each test, so the invariant culture is set before
            // every test body, and number formatting in the code under test does not follow the
            // host locale.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Gives the index of the last nonzero sample, or -1 when every sample is zero; the tests
        /// compare these indices to see which trace stops later.
        /// </summary>
        private static int LastNonZero(int[] wave) => Array.FindLastIndex(wave, v => v != 0);

        [Theory]
        // TS 等は標準単位値（L80 66/67、1 点あたりのパルス）、旧機種は内部値（L20/L15、1/16 パルス）
        [InlineData("Ver4.20.GS3", "TS type", 1)]
        [InlineData("Ver3.60A", "S type", 16)]
        public void Measure_Standard_CommandAndSpeedOfTheMove(string rom, string driverType, int scale)
        {
            using var driver = DriverStandInFixture.Start(rom, "--serial", "1234567");
            // The move is sent before WaitTrigger, which must then succeed within 3000 ms.
            Assert.Equal(CONNECT_RESULT.SUCCESS, driver.Comm.S3_MDIdataInputAndExec(Move90In05s).Result);
            var measure = new SpeedWaveMeasure(driver.Comm, new DriverInfo(driverType));
            Assert.Equal(CONNECT_RESULT.SUCCESS, measure.WaitTrigger(3000));

            var scope = new ScopeData();
            Assert.Equal(CONNECT_RESULT.SUCCESS, measure.Read(scope));

            // 指令も速度も 1000 点で、足すと移動量（540672 / 4 パルス）になる。速度は指令より遅れて止まる
            int pulses = 540672 / 4 * scale;
            // Worked value: 540672 / 4 = 135168 pulses for the TS row (scale 1), and 135168 × 16 =
            // 2162688 for the S row. The tuple checks length and sum in one assertion.
            Assert.Equal((1000, pulses), (scope.OrderValueInt.Length, scope.OrderValueInt.Sum()));
            Assert.Equal((1000, pulses), (scope.SpeedValueInt.Length, scope.SpeedValueInt.Sum()));
            Assert.InRange(LastNonZero(scope.OrderValueInt), 400, 499);
            // The speed lags behind the command, which shows as a later last nonzero index in the
            // speed trace.
            Assert.True(LastNonZero(scope.SpeedValueInt) > LastNonZero(scope.OrderValueInt));
            // モニタ時間（1011）が 0 のときは 1ms、AXD 専用の Ch は 0 の波形
            Assert.Equal(("1234567", driverType, 1), (scope.SerialNo, scope.DriverType, scope.SamplingTime));
            // new int[1000] is all zeros, so Ch1 and Ch5 must each be exactly 1000 zero samples
            // here.
            Assert.All(new[] { scope.Ch1ValueInt, scope.Ch5ValueInt }, ch => Assert.Equal(new int[1000], ch));
            // Time is filled by a successful Read; the timeout test checks that it stays null when
            // the read fails.
            Assert.False(string.IsNullOrEmpty(scope.Time));
        }

        [Fact]
        public void Measure_Axd_PhysicalChannelsAndDriverInformation()
        {
            // The number after the slash equals parameter 1014 set below and is expected in
            // scope.Ppr, while DriverTypeOnly keeps only the text before the slash.
            const string type = "AXD-S type / 2097152";
            // Parameters 49, 1004 and 1005 preset here come back as Prm49, DriverSerialNo and
            // MotorSerialNo.
            using var driver = DriverStandInFixture.Start("Ver1.00AXD", "--serial", "7654321", "--param", "1014=2097152",
                "--param", "49=2", "--param", "1004=D0042", "--param", "1005=M0099");
            // モニタ時間は AI ゲインと同じく L7M で書く
            Assert.Equal(CONNECT_RESULT.SUCCESS, driver.Comm.L7_ParamDataIn(1011, "2", true).Result);
            // AXD の波形は 1 行で届き、9600bps で待ち時間に収まる点まで（個数が先頭）: 移動はその中で終わる
            Assert.Equal(CONNECT_RESULT.SUCCESS, driver.Comm.S3_MDIdataInputAndExec("G91A90F0.25").Result);
            // The ModelName set here is expected unchanged in scope.ModelName.
            var measure = new SpeedWaveMeasure(driver.Comm, new DriverInfo(type)) { ModelName = "AX Series" };
            Assert.Equal(CONNECT_RESULT.SUCCESS, measure.WaitTrigger(3000));
            var scope = new ScopeData();
            Assert.Equal(CONNECT_RESULT.SUCCESS, measure.Read(scope));

            // Ch5 は指令（L80 47）、Ch1 は速度フィードバック（L80 41）: 三角形の速度で頂点 120 min-1
            Assert.Equal(120, scope.Ch5ValueInt.Max());
            // The command must end between points 200 and 249, and the speed feedback after it, as
            // in the standard test.
            Assert.InRange(LastNonZero(scope.Ch5ValueInt), 200, 249);
            Assert.True(LastNonZero(scope.Ch1ValueInt) > LastNonZero(scope.Ch5ValueInt));
            // For Ch2 to Ch4 only the length of 1000 is checked, not the values.
            Assert.All(new[] { scope.Ch2ValueInt, scope.Ch3ValueInt, scope.Ch4ValueInt }, ch => Assert.Equal(1000, ch.Length));
            // SamplingTime is 2, following the 2 written to parameter 1011 above; the standard
            // test leaves 1011 at 0 and gets 1.
            Assert.Equal(("7654321", 2, 2, 2097152), (scope.SerialNo, scope.SamplingTime, scope.Prm49, scope.Ppr));
            Assert.Equal(("AXD-S type", "D0042", "M0099", "AX Series"),
                (scope.DriverTypeOnly, scope.DriverSerialNo, scope.MotorSerialNo, scope.ModelName));
        }

        [Fact]
        public void Measure_NoTriggerTimesOut_UnansweredWaveFailsTheRead()
        {
            using var driver = DriverStandInFixture.Start("Ver4.20.GS3");
            var measure = new SpeedWaveMeasure(driver.Comm, new DriverInfo("TS type"));
            // With the fixture's next answer muted, WaitTrigger must return TIMEOUT_ERR once its
            // 200 ms limit passes.
            driver.MuteNext();
            Assert.Equal(CONNECT_RESULT.TIMEOUT_ERR, measure.WaitTrigger(200));

            // MuteNext is called again before Read, and the failed read must leave scope.Time
            // null.
            driver.MuteNext();
            var scope = new ScopeData();
            Assert.Equal(CONNECT_RESULT.TIMEOUT_ERR, measure.Read(scope));
            Assert.Null(scope.Time);
        }

        [Fact]
        public void WaveTypeData_ItemForEachWaveType_NoneForUnknown()
        {
            // The instance named axd is built with true; its speed unit is compared with the false
            // instance at the end.
            var axd = new WaveTypeData(true);
            // Enum.GetValues walks every declared WaveTypeKeyVal, so an enum member without an
            // item fails here.
            foreach (WaveTypeKeyVal type in Enum.GetValues<WaveTypeKeyVal>())
            {
                WaveTypeItem item = axd.GetWaveTypeItem(type);
                Assert.NotNull(item);
                // The initial max combo entry must lie above ShowMin and no higher than ShowMax;
                // for example, ShowMin 0 and ShowMax 100 allow 1 to 100.
                int max = Convert.ToInt32(item.MaxComboDic[item.MaxComboIndexInit]);
                Assert.InRange(max, item.ShowMin + 1, item.ShowMax);
            }
            // 99 is cast to the enum without being a declared member, and the lookup must return
            // null rather than throw.
            Assert.Null(axd.GetWaveTypeItem((WaveTypeKeyVal)99));
            // AXD の速度は物理単位値、標準機は 1 点あたりのパルス
            Assert.NotEqual(axd.GetWaveTypeItem(WaveTypeKeyVal.SPEED_FB).ShowWaveUnit,
                new WaveTypeData(false).GetWaveTypeItem(WaveTypeKeyVal.SPEED_FB).ShowWaveUnit);
        }
    }
}
