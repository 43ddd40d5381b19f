/*
 * Exercises ValrivelComm one job at a time against a DriverStandIn process on the far end of a
 * pseudo-terminal pair. The jobs cover connecting, parameter and NC program transfer, operation
 * modes, alarms, timeouts, waveforms, RAM dumps, I/O monitoring, driver status and driver-type
 * detection. Each test starts its own fixture and passes options such as --param, --alarm or
 * --ram, so the process begins in the state the test needs. Results are read from the Result,
 * Value and ArrayValue members each job returns.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using ResourceManager;
using ValrivelCommLibrary;
using Xunit;

namespace AX_Tools.Tests
{
    // ドライバとの通信の各ジョブを、擬似端末の先のスタンドインに対して ValrivelComm 経由で確かめる
    public class DriverCommTests
    {
        private const string TS = "Ver4.20.GS3";

        public DriverCommTests()
        {
            // Invariant culture, so double.Parse reads the reported positions with a dot as the
            // decimal separator.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void Connection_OpensPortPathAndDisconnects()
        {
            // Starts unconnected, so this test makes the first and only Connection call on the
            // port.
            using var driver = DriverStandInFixture.StartUnconnected(TS);
            Assert.False(driver.Comm.IsOpen());
            Assert.Equal(CONNECT_RESULT.SUCCESS, driver.Comm.Connection(driver.Port));
            Assert.True(driver.Comm.IsOpen());
            Assert.Equal(TS, driver.Comm.L88_ModelInformation().Value);

            driver.Comm.Discconnect();
            Assert.False(driver.Comm.IsOpen());
            // After Discconnect a job does not throw; it reports CONNECT_ERR in Result.
            Assert.Equal(CONNECT_RESULT.CONNECT_ERR, driver.Comm.L88_ModelInformation().Result);

            // A path with no device behind it gives FAILURE rather than an exception. A separate
            // ValrivelComm is used, so the fixture's port is not touched.
            Assert.Equal(CONNECT_RESULT.FAILURE, new ValrivelComm().Connection(Path.Combine(driver.Dir, "none")));
        }

        [Fact]
        public void NewSession_DialogGetsTheConnectedPortsIndex_ElseTheFirst()
        {
            // 二つ目のオンラインのタブ：接続中はポート一覧が固定され、"-" のままではオンラインの OK が押せない
            using var driver = DriverStandInFixture.Start(TS);
            var ports = new List<string> { "-", "COM1", driver.Port };
            // The connected port sits at index 2 of this list. When the port is missing from the
            // list, or the comm is not connected, index 0 comes back.
            Assert.Equal(2, Models.OnlinePort.GetPortIndex(ports, driver.Comm));
            Assert.Equal(0, Models.OnlinePort.GetPortIndex(new List<string> { "-", "COM1" }, driver.Comm));
            Assert.Equal(0, Models.OnlinePort.GetPortIndex(ports, new ValrivelComm()));
        }

        [Fact]
        public void Parameters_WriteThenReadBack_InMemoryAndRam()
        {
            using var driver = DriverStandInFixture.Start(TS);
            var comm = driver.Comm;
            // L7 writes parameter 14 and L9 reads it back.
            Assert.Equal(CONNECT_RESULT.SUCCESS, comm.L7_ParamDataIn(14, "5").Result);
            Assert.Equal("5", comm.L9_ParamDataOut(14).Value);

            // M 付き（RAM だけ）: L9M は新しい値、L9 は書き込み済みの値のまま
            Assert.Equal(CONNECT_RESULT.SUCCESS, comm.L7_ParamDataIn(14, "7", true).Result);
            Assert.Equal("7", comm.L9_ParamDataOut(14, true).Value);
            Assert.Equal("5", comm.L9_ParamDataOut(14).Value);

            // L70 takes a decimal value, here 2.5 for parameter 120, with the same RAM-only flag.
            // It is read back through L9 with that flag.
            Assert.Equal(CONNECT_RESULT.SUCCESS, comm.L70_ParamDataIn(120, "2.5", true).Result);
            Assert.Equal("2.5", comm.L9_ParamDataOut(120, true).Value);
        }

        [Fact]
        public void NcProgram_WriteListReadRenumberDelete()
        {
            using var driver = DriverStandInFixture.Start(TS);
            var comm = driver.Comm;
            // Statements end in ';', and the O12 header gives the program the number 12.
            const string program = "O12;N1G11;N2G91;N3A90F0.5;N4M30;";
            var written = comm.L11_NcProgIn(program);
            // A successful write reports Value "0" together with SUCCESS.
            Assert.Equal((CONNECT_RESULT.SUCCESS, "0"), (written.Result, written.Value));

            // 呼出し側（CopyProcessing / AIGain）と同じ読み方: 先頭の項目名を除いた番号の並び
            Assert.Equal(new[] { "12" }, comm.L13_NcProgNumDirectoryOut().Value.TrimEnd().Split(" ").Skip(1));
            // L12 returns the program text exactly as it was written.
            Assert.Equal(program, comm.L12_NcProgOut(12).Value);

            // L18 renumbers program 12 to 13, so L17 can then delete 13. Afterwards the directory
            // listing is at most five characters long.
            Assert.Equal(CONNECT_RESULT.SUCCESS, comm.L18_NcProgDel(12, 13).Result);
            Assert.Equal(CONNECT_RESULT.SUCCESS, comm.L17_NcProgDel(13).Result);
            Assert.True(comm.L13_NcProgNumDirectoryOut().Value.Length <= 5);
        }

        [Fact]
        public void OperationPanel_RunsSelectedProgramAndReturnsHome()
        {
            using var driver = DriverStandInFixture.Start(TS);
            var comm = driver.Comm;
            comm.L11_NcProgIn("O3;N1G11;N2G91;N3A45F0.5;N4M30;");
            // Automatic mode M1 is selected before L16 picks program 3, and L10 confirms the
            // selection.
            Assert.Equal(CONNECT_RESULT.SUCCESS, comm.M1_AutomaticOperationMode().Result);
            Assert.Equal(CONNECT_RESULT.SUCCESS, comm.L16_NcProgOut(3).Result);
            Assert.Equal("3", comm.L10_ProgNumOut().Value);

            // S1 runs the program, and its A45 move shows up as 45 degrees in L6. S4 then brings
            // the L3 actuator pulse count back to 0.
            Assert.Equal(CONNECT_RESULT.SUCCESS, comm.S1_StartUp().Result);
            Assert.Equal(45.0, double.Parse(comm.L6_CurrentPosOut_Degree_G92().Value));
            Assert.Equal(CONNECT_RESULT.SUCCESS, comm.S4_ReturnToOrigin().Result);
            Assert.Equal("0", comm.L3_CurrentPosOut_Pulse_ACTR().Value);

            Assert.Equal(CONNECT_RESULT.SUCCESS, comm.M5_JogMode().Result);
            Assert.Equal("M5", comm.L21_ModeOut().Value);
        }

        [Fact]
        public void Alarm_MarksWritesAsOccurAlarmUntilReset_ModeReadsPlain()
        {
            // --alarm 71 starts the driver with an alarm already active.
            using var driver = DriverStandInFixture.Start(TS, "--alarm", "71");
            var comm = driver.Comm;
            var written = comm.L7_ParamDataIn(14, "5");
            // While the alarm is active, a write returns OccurAlarm with Value "0" instead of
            // SUCCESS.
            Assert.Equal((CONNECT_RESULT.OccurAlarm, "0"), (written.Result, written.Value));
            // L21 に印は無い: 運転パネルはモードを読んでから AlarmCheck（L1）でアラームを知らせる
            Assert.Equal((CONNECT_RESULT.SUCCESS, "M1"), (comm.L21_ModeOut().Result, comm.L21_ModeOut().Value));
            var alarm = comm.L1_AlarmNumOut();
            Assert.Equal(CONNECT_RESULT.SUCCESS, alarm.Result);
            Assert.NotEqual(DriverStatusClass.NO_ALARM, alarm.Value);

            // After the S7 reset, writes succeed again and L1 reports NO_ALARM.
            Assert.Equal(CONNECT_RESULT.SUCCESS, comm.S7_AlarmReset().Result);
            Assert.Equal(CONNECT_RESULT.SUCCESS, comm.L7_ParamDataIn(14, "5").Result);
            Assert.Equal(DriverStatusClass.NO_ALARM, comm.L1_AlarmNumOut().Value);
        }

        [Fact]
        public void UnknownCommandIsAbnormal_NoAnswerIsTimeout()
        {
            using var driver = DriverStandInFixture.Start(TS);
            // "*" は値に載らず ArrayValue に残る（端末画面はそのため "*" を自分で返す）
            var unknown = driver.Comm.commandSendForSingle("L77");
            // L77 is not a command the driver knows: Result is ABNORMAL and Value is empty.
            Assert.Equal((CONNECT_RESULT.ABNORMAL, "", "*"), (unknown.Result, unknown.Value, unknown.ArrayValue[0]));

            // MuteNext drops only the next answer, so L23 times out. The L88 that follows is still
            // answered, showing the comm works again after a timeout.
            driver.MuteNext();
            Assert.Equal(CONNECT_RESULT.TIMEOUT_ERR, driver.Comm.L23_SpeedWaveformTriggerON(200).Result);
            Assert.Equal(TS, driver.Comm.L88_ModelInformation().Value);
        }

        [Fact]
        public void SpeedWaveform_ThousandLinesArriveWhole()
        {
            using var driver = DriverStandInFixture.Start(TS);
            var comm = driver.Comm;
            // Starts a relative 90-degree move by MDI, so the captured waveform holds nonzero
            // speed samples.
            Assert.Equal(CONNECT_RESULT.SUCCESS, comm.S3_MDIdataInputAndExec("G91A90F0.5").Result);
            // A successful trigger leaves a value in ArrayValue[1].
            var trigger = comm.L23_SpeedWaveformTriggerON(3000);
            Assert.Equal(CONNECT_RESULT.SUCCESS, trigger.Result);
            Assert.NotNull(trigger.ArrayValue[1]);

            var wave = comm.L15_SpeedWaveformMeasuredValue();
            Assert.Equal(CONNECT_RESULT.SUCCESS, wave.Result);
            // There are 1000 space-separated samples, none missing and at least one positive, so
            // the long response arrived whole.
            Assert.Equal(1000, wave.Value.Split(' ').Length);
            Assert.DoesNotContain(wave.ArrayValue, v => v == null);
            Assert.Contains(wave.ArrayValueInt, v => v > 0);

            // 物理単位値は「個数 値 値 …」の 1 行で届き、個数だけの配列に展開される
            var physical = comm.L80_41_SpeedWaveformMeasuredValue();
            Assert.Equal(CONNECT_RESULT.SUCCESS, physical.Result);
            // The count token is not stored, so the array holds one entry fewer than the line has
            // tokens.
            Assert.Equal(physical.Value.Split(' ').Length - 1, physical.ArrayValueInt.Length);
            Assert.Contains(physical.ArrayValueInt, v => v > 0);
        }

        [Fact]
        public void RamDump_ThirdLineCarriesGainSwitch()
        {
            // --ram presets the RAM word at the given address. The third line of the two-address
            // dump is what GetGainSwitch decodes.
            using var driver = DriverStandInFixture.Start("Ver3.60A", "--ram", "FFFF83B0=1E04");
            var dump = driver.Comm.L99_RAMDataHexOut("FFFF83B0", "FFFF83B1");
            Assert.Equal(CONNECT_RESULT.SUCCESS, dump.Result);
            Assert.Equal(new byte[] { 2, 8 }, dump.GetGainSwitch(dump.ArrayValue[2]));
        }

        [Theory]
        [InlineData(TS, 0)]
        [InlineData("Ver1.00AXD", 1)]
        public void IoMonitor_QueuesDecodedSamplesUntilStopped(string rom, short driverClass)
        {
            // --in presets the input word as hex 1234, and --io-interval spaces the samples 20 ms
            // apart.
            using var driver = DriverStandInFixture.Start(rom, "--in", "1234", "--io-interval", "20");
            var comm = driver.Comm;
            // Per the inline data, driverClass is 0 for the TS ROM and 1 for the AXD ROM.
            Assert.Equal(CONNECT_RESULT.SUCCESS, comm.L80_2_StartIoMonitor(driverClass).Result);
            Assert.True(comm.IsIoMonitorWork());
            var queue = comm.L81_GetIoMonitorData();
            // Polls up to 100 times at 50 ms intervals, about five seconds, until two samples are
            // queued. The queue returned by L81 fills in the background while the monitor runs.
            for (int i = 0; i < 100 && queue.Count < 2; i++)
            {
                Thread.Sleep(50);
            }
            comm.L80_0_StopIoMonitor();
            Assert.False(comm.IsIoMonitorWork());

            Assert.True(queue.Count >= 2);
            Assert.All(queue, d => Assert.Equal(IO_MONITOR_DATA_RESULT.SUCCESS, d.DataResult));
            // Peek reads the oldest sample, whose In word equals the preset 0x1234.
            Assert.Equal(0x1234u, queue.Peek().In);
        }

        [Theory]
        [InlineData(TS, false)]
        [InlineData("Ver1.00AXD", true)]
        public void DriverStatus_ReadsPositionModeSpeedBrakeAndAlarm(string rom, bool axd)
        {
            // Parameter 14 is preset to 30, which comes back as SpeedResult. The absolute move to
            // 90 degrees sets the position that is read.
            using var driver = DriverStandInFixture.Start(rom, "--param", "14=30");
            driver.Comm.S3_MDIdataInputAndExec("G90A90F0.5");

            var status = new DriverStatusClass(driver.Comm);
            // The last flag is true only for the AXD ROM, and RegenLoadFactor is filled only in
            // that case.
            status.UpdateDriverInfo(true, false, true, false, axd);
            Assert.True(status.IsConnect);
            Assert.Equal(90.0, double.Parse(status.CurrentPosUserDegResult.Value));
            Assert.Equal("135168", status.CurrentPosActuatorPlsResult.Value);
            Assert.Equal("M1", status.RunModeResult.Value);
            Assert.Equal("30", status.SpeedResult.Value);
            Assert.Equal(DriverStatusClass.NO_ALARM, status.AlarmResult.Value);
            Assert.Equal(CONNECT_RESULT.SUCCESS, status.BreakResult.Result);
            Assert.Equal(CONNECT_RESULT.SUCCESS, status.ServoResult.Result);
            Assert.Equal(axd, status.RegenLoadFactor != null);
        }

        [Theory]
        [InlineData("Ver3.60A", "1", nameof(ResourceManager.ResourceManager.S_TYPE))]
        [InlineData("Ver3.65GS.A", "1", nameof(ResourceManager.ResourceManager.GS_TYPE))]
        [InlineData(TS, "5", nameof(ResourceManager.ResourceManager.TS_TYPE))]
        [InlineData(TS, "8", nameof(ResourceManager.ResourceManager.TH_TYPE))]
        [InlineData("Ver7.10.X", "1", nameof(ResourceManager.ResourceManager.XS_TYPE))]
        [InlineData("Ver1.00MU", "1", nameof(ResourceManager.ResourceManager.MU_TYPE))]
        [InlineData("Ver1.00AXD", "5", nameof(ResourceManager.ResourceManager.AXDM_TYPE_540672))]
        public void DriverTypeManager_ClassifiesTheRomVersionsTheDriverPosesAs(string rom, string driverVersion, string expectedField)
        {
            // Parameter 1019 is preset to the driver version. The same TS ROM string classifies as
            // TS_TYPE with 5 and as TH_TYPE with 8, so GetType also reads 1019 from the driver.
            using var driver = DriverStandInFixture.Start(rom, "--param", "1019=" + driverVersion);
            string romVersion = driver.Comm.L88_ModelInformation().Value;
            // The expected type is read by reflection from the static field named in the inline
            // data.
            var expected = typeof(ResourceManager.ResourceManager).GetField(expectedField).GetValue(null);
            Assert.Equal(expected, DriverTypeManager.GetType(romVersion, driver.Comm));
        }
    }
}
