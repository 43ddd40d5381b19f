/*
 * Checks how comparison rows decide IsMatch, and how CopyProcessing writes parameters and point
 * tables to a DriverStandIn process and reads them back. Objects whose constructors need the
 * screen are made with GetUninitializedObject and then filled by reflection. Only the fields the
 * comparison reads are set that way. Each test that talks to the driver starts its own fixture, so
 * values written in one test do not carry into another.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using AX_Tools.Models;
using CompareAllControl;
using CompareAllControl.GridRowItem;
using ResourceManager;
using ResourceManager.XML;
using Xunit;
using Point = PointTableControl.PointTableItem;
using RM = ResourceManager.ResourceManager;

namespace AX_Tools.Tests
{
    // 比較・コピー（CompareAllControl）: 比較一覧の一致判定と、CopyProcessing がドライバへ書込む手順（スタンドインに対して）
    public class CompareCopyTests
    {
        /// <summary>
        /// ROM version string the fixture reports. Every DriverInfo built in this class uses
        /// TS_TYPE to match it.
        /// </summary>
        private const string TS = "Ver4.20.GS3";

        public CompareCopyTests()
        {
            // xUnit builds the class once per test, so each test runs under the invariant culture.
            // Values such as "0.75" and "12.5" then format and parse with a dot.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        // ResourceManager のコンストラクタは WPF の型を作るので、文字列を引くだけの用途には未初期化のまま渡す
        private static RM Resource() => (RM)RuntimeHelpers.GetUninitializedObject(typeof(RM));

        /// <summary>
        /// Each call gets a new uninitialized ResourceManager and the fixture's already connected
        /// ValrivelComm. Copy writes therefore go straight to the DriverStandIn process.
        /// </summary>
        private static CopyProcessing Copy(DriverStandInFixture driver) => new CopyProcessing(Resource(), driver.Comm, new DriverInfo(RM.TS_TYPE));

        private static Point P(string command, string value1, string unit1, string value2, string unit2)
            => new Point { CommandValue = command, Value1Value = value1, Unit1Value = unit1, Value2Value = value2, Unit2Value = unit2 };

        // 比較一覧の行（コンストラクタは画面を、SetData は画面の表示名を引くので、値だけを持たせる）
        private static PointTableItem Row(Point value)
        {
            // The constructor is skipped. Only PointValue is set, through reflection, and every
            // other field keeps its default value.
            var row = (PointTableItem)RuntimeHelpers.GetUninitializedObject(typeof(PointTableItem));
            typeof(PointTableItem).GetProperty(nameof(PointTableItem.PointValue)).SetValue(row, value);
            return row;
        }

        private static bool ParamMatch(string driver, string edit)
        {
            // The driver side is set before the edit side, and CompareParam runs last. IsMatch is
            // read only after CompareParam has run.
            var item = new ParamItem(Resource(), new XmlParam { ParameterNo = "2", CmbSelectLabelId = "-1", CmbSelectValue = "-1" });
            item.SetDriverData(driver);
            item.SetEditData(edit);
            item.CompareParam();
            return item.IsMatch;
        }

        [Fact]
        public void ParamRow_MatchesWhenOnlyTrailingZerosDiffer_MissingSideIsMismatch()
        {
            // Matching is by value, not text: "1.50" and "1.5" match, and so do "2.0" and "2".
            // "10" against "1" shows that trailing zeros count only after a decimal point. A null
            // edit side never matches.
            Assert.True(ParamMatch("1.50", "1.5"));
            Assert.True(ParamMatch("2.0", "2"));
            Assert.False(ParamMatch("10", "1"));
            Assert.False(ParamMatch("1.5", "1.55"));
            Assert.False(ParamMatch("3", null));
        }

        [Fact]
        public void CompareParams_FreshDriver_EveryRowShowsTheDriverValue()
        {
            var zip = new ZipFileOperation();
            // Opens the Settings.dat copied next to the test binaries. LanguageXmlSettings is
            // initialised from it before any parameter row looks up its display strings.
            Assert.True(zip.ZipFileOpen(Path.Combine(AppContext.BaseDirectory, "Settings.dat"), "unused"));
            LanguageXmlSettings.Initialize(zip, "Settings/Strings_ja-JP.xml");
            var info = zip.DeserializeZipFile_FileName<XmlParamInfo>("Settings/Param/Param_T.xml");
            using var driver = DriverStandInFixture.Start(TS);
            // ReadParam fills each XmlParam's TempValue from the fresh driver. The loop below
            // feeds that value in as the driver side.
            Assert.True(new DriverTransfer(Resource(), driver.Comm, new DriverInfo(RM.TS_TYPE), null, default).ReadParam(info));

            // 比較画面の CompareParam と同じ行（表示・書込みできるパラメータ、編集側は未変更で空）: 選択型もドライバの値を選択肢で表示する
            foreach (XmlParam param in info.Parameters.Where(x => x.Show && x.Write))
            {
                var item = new ParamItem(Resource(), param);
                item.SetDriverData(param.TempValue);
                item.SetEditData(null);
                item.CompareParam();
                // ParameterNo is passed as the assert message, so a failure names the parameter
                // whose driver value showed empty.
                Assert.False(string.IsNullOrEmpty(item.DispDriverData), param.ParameterNo);
            }
        }

        [Fact]
        public void PointRows_CommonOnCommandAndUnits_PointsOnAllFields_MissingSideIsMismatch()
        {
            // These common rows differ only in their values (5 and 9 against 0 and 0) and still
            // match, so common comparison ignores the values. Changing Unit1 from 1 to 2 on the
            // next call breaks the match.
            var common = Row(P("1", "5", "1", "9", "1"));
            var commonEdit = Row(P("1", "0", "1", "0", "1"));
            common.CompareCommonPoint(commonEdit);
            Assert.True(common.IsMatch && commonEdit.IsMatch);
            common.CompareCommonPoint(Row(P("1", "5", "2", "9", "1")));
            Assert.False(common.IsMatch);

            var point = Row(P("2", "12.5", "1", "30", "1"));
            point.ComparePoint(Row(P("2", "12.5", "1", "30", "1")));
            Assert.True(point.IsMatch);
            var edit = Row(P("2", "12.5", "1", "31", "1"));
            point.ComparePoint(edit);
            // A mismatch is marked on both rows, not only on the row that ComparePoint was called
            // on.
            Assert.False(point.IsMatch || edit.IsMatch);
            // Row(null) leaves PointValue null, standing for a missing edit side, and that counts
            // as a mismatch.
            point.ComparePoint(Row(null));
            Assert.False(point.IsMatch);
        }

        [Fact]
        public void CopyParamsToDriver_WrittenWithL7AndReadBack_83NotWrittenWhileServoOff()
        {
            using var driver = DriverStandInFixture.Start(TS);
            var copy = Copy(driver);

            // WriteParamToDriver returns true after a successful write. It returns null further
            // down, when parameter 83 is refused.
            Assert.True(copy.WriteParamToDriver(2, "0.75"));
            Assert.True(copy.WriteParamToDriver(87, "3"));
            Assert.Equal("0.75", driver.Comm.L9_ParamDataOut(2).Value);
            Assert.Equal("3", copy.ReadParamFromDriver(87).Value);
            // GetIsWrite83Param is true before the raw M5 command and false after it. Once it is
            // false, parameter 83 keeps its value 0.
            Assert.True(copy.GetIsWrite83Param());

            // Sends M5 as a raw command, which changes the mode without going through
            // CopyProcessing.
            driver.Comm.commandSendForSingle("M5");
            Assert.Null(copy.WriteParamToDriver(83, "4"));
            Assert.False(copy.GetIsWrite83Param());
            Assert.Equal("0", driver.Comm.L9_ParamDataOut(83).Value);
        }

        [Fact]
        public void CopyPointsToDriver_Params197On_ThousandfoldAndReadBackAlike()
        {
            using var driver = DriverStandInFixture.Start(TS);
            var copy = Copy(driver);

            // A common row with unit 1 and empty values. Writing it sets parameters 197 to 199 to
            // 1, as checked below.
            Assert.True(copy.WriteCommonPointToDriver(P("1", "", "1", "", "1")));
            var edit = P("2", "12.5", "0", "30", "0");
            Assert.True(copy.WritePointToDriver(0, edit, "1"));   // 単位「共通」で共通が deg → 1000 倍
            Assert.True(copy.WritePointToDriver(0, edit, "1"));   // 再試行しても編集側の値は変わらない
            Assert.True(copy.WritePointToDriver(1, P("8", "12", "", "", ""), "1"));        // 割出し: 値1 だけを +3 に
            string L9(int no) => driver.Comm.L9_ParamDataOut(no).Value;
            Assert.Equal(new[] { "1", "1", "1" }, new[] { L9(197), L9(198), L9(199) });
            Assert.Equal(new[] { "2", "0", "0", "12500", "30000" }, new[] { L9(200), L9(201), L9(202), L9(203), L9(204) });
            // Each point takes five consecutive parameters starting at 200, so point 1 starts at
            // 205. Its value 1 lands at 208, three after the command.
            Assert.Equal(new[] { "8", "12" }, new[] { L9(205), L9(208) });

            var common = copy.ReadCommonPointTable(new Point());
            // The common unit read back from 197 is passed in, so reading divides by 1000 again.
            // 12500 and 30000 come back as 12.5 and 30.
            var point = copy.ReadPointTable(new Point(), 0, common.Unit1Value);
            Assert.Equal(("2", "12.5", "30"), (point.CommandValue, point.Value1Value, point.Value2Value));
            Assert.Equal(("8", "12"), (copy.ReadPointTable(new Point(), 1, "1").CommandValue, copy.ReadPointTable(new Point(), 1, "1").Value1Value));
        }
    }
}
