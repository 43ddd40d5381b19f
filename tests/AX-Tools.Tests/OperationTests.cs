/*
 * Exercises the operation and adjustment logic. Test-run settings are checked against the fixture
 * driver by reading modes and parameters back through ValrivelComm. ErrorMessage's mapping from
 * OPERATION_RESULT to string keys is checked, including the AXD variants. The auto-tuning lookup
 * tables and the numeric range check used by the panel are checked as pure functions. Static state
 * is set by reflection or by skipping constructors, because the real constructors need WPF types.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using Operation1Library;
using ResourceManager;
using ValrivelCommLibrary;
using Xunit;

namespace AX_Tools.Tests
{
    // 運転・調整パネル（Operation1Library）のロジック: 試運転設定（スタンドインに対して）、エラーメッセージ、オートチューニングの表
    public class OperationTests
    {
        /// <summary>
        /// ROM version the fixture reports for the tests that need a TS-type driver.
        /// </summary>
        private const string TS = "Ver4.20.GS3";

        public OperationTests()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void TempTestRun_DisablesEmergencyStopAndServoOnInputInRamOnly_ServoOffThenM1()
        {
            // Parameter 52 starts at 0, so the stored copy can be shown unchanged after the
            // RAM-only edit.
            using var driver = DriverStandInFixture.Start(TS, "--param", "52=0");   // 入力 14 はサーボオン入力
            var comm = driver.Comm;

            // With false as the second argument, the driver is left in mode M5 and parameters 23
            // and 52 are changed only in RAM.
            Assert.Equal(OPERATION_RESULT.SUCCESS, new SettingTestRun(comm).SetTempInvalidEmergencyStop(Operation1Control.MODE_M5, false));
            Assert.Equal("M5", comm.L21_ModeOut().Value);
            // Passing true to L9_ParamDataOut reads the RAM copy; leaving it out reads the stored
            // value. Parameter 23 is 2 in RAM but 1 stored, and 52 is 999 in RAM but still 0
            // stored.
            Assert.Equal(("2", "1"), (comm.L9_ParamDataOut(23, true).Value, comm.L9_ParamDataOut(23).Value));
            Assert.Equal(("999", "0"), (comm.L9_ParamDataOut(52, true).Value, comm.L9_ParamDataOut(52).Value));

            // The second call, with true, reports OK rather than SUCCESS and returns the driver to
            // mode M1.
            Assert.Equal(OPERATION_RESULT.OK, new SettingTestRun(comm).SetTempInvalidEmergencyStop(Operation1Control.MODE_M5, true));
            Assert.Equal("M1", comm.L21_ModeOut().Value);
        }

        [Fact]
        public void PermanentTestRun_StoresEmergencyStopOffAndServoUnused()
        {
            using var driver = DriverStandInFixture.Start(TS);
            var comm = driver.Comm;

            // The permanent variant changes the stored values: 23 becomes 2 and 52 becomes 1, and
            // the driver ends in mode M1.
            Assert.Equal(OPERATION_RESULT.SUCCESS, new SettingTestRun(comm).SetInvalidEmergencyStop());
            Assert.Equal(("2", "1"), (comm.L9_ParamDataOut(23).Value, comm.L9_ParamDataOut(52).Value));
            Assert.Equal("M1", comm.L21_ModeOut().Value);
        }

        [Fact]
        public void GainChange_FreshTsDriver_GainSwitchesAtZero()
        {
            using var driver = DriverStandInFixture.Start(TS);
            // 運転パネルが ResourceManager から受け取る接続（コンストラクタは WPF の Adjustment を取る）
            typeof(OpertionTabModel).GetProperty(nameof(OpertionTabModel.ValrivelComm)).SetValue(null, driver.Comm);
            Assert.True(OpertionTabModel.IsTsXsG1G2Zero());
        }

        [Fact]
        public void TestRun_UnconnectedPort_FailsAtFirstStep()
        {
            // This ValrivelComm is never connected, so the first driver command fails. Each method
            // returns its own error code rather than throwing.
            var setting = new SettingTestRun(new ValrivelComm());
            Assert.Equal(OPERATION_RESULT.TEMP_EMERGENCY_STOP_ERR, setting.SetTempInvalidEmergencyStop(Operation1Control.MODE_M5, true));
            Assert.Equal(OPERATION_RESULT.PERMANENT_EMERGENCY_STOP_ERR, setting.SetInvalidEmergencyStop());
        }

        [Fact]
        public void ErrorMessage_MapsResultToKey_AxdVariants_UnknownIsError()
        {
            var zip = new ZipFileOperation();
            // The strings come from the Settings.dat copied beside the test binaries, so expected
            // texts use the same keys that ErrorMessage resolves.
            Assert.True(zip.ZipFileOpen(Path.Combine(AppContext.BaseDirectory, "Settings.dat"), "unused"));
            LanguageXmlSettings.Initialize(zip, "Settings/Strings_ja-JP.xml");
            // ResourceManager のコンストラクタは WPF の型を使うので、文字列を引くだけの ErrorMessage には未初期化のまま渡す
            var resource = (ResourceManager.ResourceManager)RuntimeHelpers.GetUninitializedObject(typeof(ResourceManager.ResourceManager));
            var message = new ErrorMessage(resource);
            string Text(string key) => LanguageXmlSettings.getValue(key);

            // The boolean chooses AXD wording; the temporary emergency-stop error switches to the
            // _AXD key.
            Assert.Equal(Text("RES_ID_INVALID_EMERGENCY_TEMP_STOP_ERR"), message.GetMessage(OPERATION_RESULT.TEMP_EMERGENCY_STOP_ERR, false));
            Assert.Equal(Text("RES_ID_INVALID_EMERGENCY_TEMP_STOP_ERR_AXD"), message.GetMessage(OPERATION_RESULT.TEMP_EMERGENCY_STOP_ERR, true));
            Assert.Equal(Text("RES_ID_INVALID_EMERGENCY_STOP_ERR_AXD"), message.GetMessage(OPERATION_RESULT.PERMANENT_EMERGENCY_STOP_ERR, true));
            // SET_SERVO_INFO_ERR gives its plain key even when AXD is true.
            Assert.Equal(Text("RES_ID_INVALID_SERVO_ON_TEMP_ERR"), message.GetMessage(OPERATION_RESULT.SET_SERVO_INFO_ERR, true));
            Assert.Equal(Text("RES_ID_NOT_SERVO_ON_SET_ERR"), message.GetMessage(OPERATION_RESULT.SET_SERVO_UNUSED_ERR, false));
            // ALARM_RESET_ERR must map to a key present in the file, otherwise the lookup would
            // return the not-found marker.
            Assert.DoesNotContain("not found", message.GetMessage(OPERATION_RESULT.ALARM_RESET_ERR, false));
            // SUCCESS has no message key and falls through to the literal ERROR.
            Assert.Equal("ERROR", message.GetMessage(OPERATION_RESULT.SUCCESS, false));
        }

        [Fact]
        public void AutoTurnStopSpeed_ByResolutionAndModel_UnknownFallsBackToFirst_SizeOutOfRangeIsSmall()
        {
            // Arguments are resolution, model and size index, and known combinations return table
            // values.
            Assert.Equal("2400", AutoTurnDefinition.GetAutoTurnStopSpeedData("2097152", "AX4R-045", 2));
            Assert.Equal("700", AutoTurnDefinition.GetAutoTurnStopSpeedData("540672", "AX1R-075", 3));
            // The unknown model AX9R-999 uses the first model's row, giving 900.
            Assert.Equal("900", AutoTurnDefinition.GetAutoTurnStopSpeedData("2097152", "AX9R-999", 3));
            // Size index 0 is outside the table and is treated as the small size.
            Assert.Equal("80", AutoTurnDefinition.GetAutoTurnStopSpeedData("540672", "AX4R-300", 0));
        }

        [Fact]
        public void AutoTurnFriction_ByModel_UnknownFallsBackToFirst_SizeOutOfRangeIsMedium()
        {
            Assert.Equal("2600", AutoTurnDefinition.GetAutoTurnFrictionData("AX8R-070", 3));
            // An empty model name also falls back to the first row.
            Assert.Equal("400", AutoTurnDefinition.GetAutoTurnFrictionData("", 1));
            // Size index 5 is out of range and is read as the medium size, 700.
            Assert.Equal("700", AutoTurnDefinition.GetAutoTurnFrictionData("AX2R-012", 5));
        }

        [Fact]
        public void SpeedAccRange_BoundsAndDecimalPlaces()
        {
            // Arguments are min, max, text and allowed decimal places; the maximum itself, written
            // with two places, passes.
            Assert.True(OpertionTabModel.RangeDoubleCheck(0.01, 300, "300.00", 2));
            // 0.001 fails: it has three decimal places and is below the 0.01 minimum.
            Assert.False(OpertionTabModel.RangeDoubleCheck(0.01, 300, "0.001", 2));
            // 50.5 exceeds the maximum of 50.
            Assert.False(OpertionTabModel.RangeDoubleCheck(0.01, 50, "50.5", 2));
            // Non-numeric text is rejected with false, not an exception.
            Assert.False(OpertionTabModel.RangeDoubleCheck(0.01, 50, "fast", 2));
        }
    }
}
