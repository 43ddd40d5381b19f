/*
 * Checks the program-editing library without its WPF views. XMLOrigin definitions embedded in the
 * program assembly are loaded by resource name and cross-checked against each other, and XML
 * parsing rules are tried on small inline documents. CheckValue is tested on range, type, decimal
 * places and special values, and VisualNcConverter is round-tripped between NC text and blocks.
 * The speed-range test also opens Settings.dat from the test output folder.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ResourceManager;
using VisualProgramControl.Models;
using VisualProgramControl.ViewModels;
using VisualProgramControl.XML;
using Xunit;

namespace AX_Tools.Tests
{
    // プログラム編集（VisualProgramControl）: XMLOrigin の定義、設定値のチェック、ビジュアルプログラムのNC変換
    // （テーブル・割出しプログラムのNC変換は WPF のコントロールの中にあるため、ここでは扱わない）
    public class VisualProgramTests
    {
        public VisualProgramTests()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        private static T LoadOrigin<T>(string fileName) where T : class
        {
            // The resource name is the namespace plus the file name; an unknown name makes
            // GetManifestResourceStream return null.
            var stream = typeof(XmlProgram).Assembly.GetManifestResourceStream("VisualProgramControl.XMLOrigin." + fileName);
            return FileOperation.LoadXmlFile<T>(stream, "UTF-8");
        }

        private static T Parse<T>(string xml)
        {
            // Uses the type's XmlSerializer mapping on a literal string, so a single parsing rule
            // can be tried on one element without a file.
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
        }

        [Fact]
        public void XmlOrigin_EachDefinitionLoadsFromTheProgramAssembly()
        {
            foreach (var name in new[] { "Program.xml", "Program_AXD_AX4R.xml", "Program_AXD_AX4R_E.xml", "Program_XS.xml" })
            {
                var program = LoadOrigin<XmlProgram>(name);
                // Setting 9 must allow a maximum of 7 in every program variant.
                Assert.Equal(7, program.Values.Single(x => x.No == "9").MaxValueInt);
            }
            foreach (var name in new[] { "VisualProgramValue.xml", "VisualProgramValue_AXD_AX4R.xml", "VisualProgramValue_AXD_AX4R_E.xml", "VisualProgramValue_XS.xml" })
            {
                // Every value file must contain the block numbered "-".
                Assert.Contains(LoadOrigin<XMLVisualProgramValue>(name).BlockValues, x => x.BlockNo == "-");
            }

            // The table program labels must be exactly 0 to 4, in that order.
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, LoadOrigin<XMLTableProgramInfo>("TableProgram.xml").TablePrograms.Select(x => x.LabelInt));
            Assert.Single(LoadOrigin<XmlTableProgramValueInfo>("TableProgramValueInfo.xml").Values, x => x.IsSegment);
            Assert.Equal("N999M30;", LoadOrigin<XmlTableProgramCodeInfo>("TableProgramCode.xml").TableCodes.Single(x => x.IsLastCode).FixedCode);

            var blocks = LoadOrigin<XMLVisualProgramInfo>("VisualProgram.xml").Blocks;
            var combinations = LoadOrigin<XMLVisualCombinationBlock>("VisualCombinationBlock.xml").CombinationBlocks;
            // SingleBlockNo joins block numbers with '|'; for example, "5|18" splits into 5 and
            // 18, and each must exist in VisualProgram.xml.
            Assert.All(combinations.SelectMany(x => x.SingleBlockNo.Split('|')), no => Assert.Contains(blocks, b => b.BlockNo == no));
            // A sample block may name either a single block or a whole combination string.
            Assert.All(LoadOrigin<XMLVisualSampleProgram>("sampleBlock.xml").SampleBlocks.SelectMany(x => x.Blocks),
                       sub => Assert.True(blocks.Any(b => b.BlockNo == sub.BlockNo) || combinations.Any(c => c.SingleBlockNo == sub.BlockNo)));
        }

        [Fact]
        public void XmlProgram_ParsingRules_SpecialValueUnitListsAndBooleans()
        {
            // An input_special_value of "0" comes back empty, and max_value_double keeps its text
            // form "1.5".
            var setting = Parse<XmlProgram>("<settings><setting name=\"5\" input_special_value=\"0\" max_value_double=\"1.5\" /></settings>").Values[0];
            Assert.Equal(string.Empty, setting.InputSpecialValue);
            Assert.Equal("1.5", setting.MaxValueDoubleStr);

            // The label "x" is not a number and gives -1, and "a" in setting1_unit1 also becomes
            // -1. In setting1_unit2 only "6:2" forms a key with its list, while "7" and "8:b" drop
            // out.
            var table = Parse<XMLTableProgramInfo>("<tables><table label=\"x\" setting1_unit1=\"0|-1|a\" setting1_unit2=\"6:2|7|8:b\" /></tables>").TablePrograms[0];
            Assert.Equal(-1, table.LabelInt);
            Assert.Equal(new[] { 0, -1, -1 }, table.Setting1Units);
            Assert.Equal(new[] { 6 }, table.GetSetting1Unit2().Keys);
            Assert.Equal(new[] { 2 }, table.GetSetting1Unit2()[6]);
            // A plain "true" fills every slot; "2:true" sets only index 2 of 3; any other text
            // gives all false.
            Assert.Equal(new[] { true, true, true }, table.ConvertToBool("true", 3));
            Assert.Equal(new[] { false, false, true }, table.ConvertToBool("2:true", 3));
            Assert.Equal(new[] { false, false }, table.ConvertToBool("yes", 2));

            // is_last_code accepts "True" but not "1", and a leading '|' in n_0 keeps an empty
            // first entry.
            var code = Parse<XmlTableProgramCodeInfo>("<settings><setting is_last_code=\"True\" n_0=\"|G10\" /><setting is_last_code=\"1\" /></settings>").TableCodes;
            Assert.True(code[0].IsLastCode);
            Assert.False(code[1].IsLastCode);
            Assert.Equal(new[] { "", "G10" }, code[0].N0s);

            // input_special_value_1 of "0" also maps to empty, as it does for settings.
            var value = Parse<XMLVisualProgramValue>("<block_values><block_value no=\"16\" input_special_value_1=\"0\" /></block_values>").BlockValues[0];
            Assert.Equal(string.Empty, value.InputSpecialValue1);
        }

        [Fact]
        public void CheckValue_RangeTypeAndDecimalPlaces()
        {
            // The arguments are type, initial, minimum, maximum and special values; Len is 2,
            // matching the decimals of 0.01 and 99.99.
            var dwell = new BlockSettingValue("TYPE_DOUBLE", "0.1", "0.01", "99.99", string.Empty);
            Assert.Equal(2, dwell.Len);
            Assert.True(CheckValue.CheckInputValue(dwell, "99.99"));
            Assert.False(CheckValue.CheckInputValue(dwell, "0.005"));
            Assert.False(CheckValue.CheckInputValue(dwell, "100"));
            // 1.234 lies inside the range, so only its third decimal rejects it.
            Assert.False(CheckValue.CheckInputValue(dwell, "1.234"));
            Assert.False(CheckValue.CheckInputValue(dwell, "abc"));

            Assert.True(CheckValue.CheckInputValue("TYPE_INT", "-5", "-9999", "9999", null));
            Assert.False(CheckValue.CheckInputValue("TYPE_INT", "1.5", "-9999", "9999", null));
            // TYPE_PARAMETER is rejected even for an integer inside the range.
            Assert.False(CheckValue.CheckInputValue("TYPE_PARAMETER", "1", "0", "9", null));
        }

        [Fact]
        public void CheckValue_SpecialValuesReplaceTheRange()
        {
            // With the special list "0|10=500", 0 passes on its own, while 5 fails although it
            // lies inside 0 to 500; 500 passes and 501 fails.
            var gain = new BlockSettingValue("TYPE_INT", "100", "0", "500", "0|10=500");
            Assert.True(CheckValue.CheckInputValue(gain, "0"));
            Assert.False(CheckValue.CheckInputValue(gain, "5"));
            Assert.True(CheckValue.CheckInputValue(gain, "500"));
            Assert.False(CheckValue.CheckInputValue(gain, "501"));

            // Min and max are both 0 here, so the limits can come only from "-1|0.05=0.5": 0.25
            // passes and 0.255 fails.
            Assert.True(CheckValue.CheckInputValue("TYPE_DOUBLE", "0.25", "0", "0", "-1|0.05=0.5"));
            Assert.False(CheckValue.CheckInputValue("TYPE_DOUBLE", "0.255", "0", "0", "-1|0.05=0.5"));
        }

        [Fact]
        public void SpeedRanges_FollowThePointTableRangesPerType()
        {
            // PointTableControl の速度範囲: TS 0.11～300、AXD 0.01～300、AXD-E 0.01～140、XS 0.11～240
            var zip = new ZipFileOperation();
            // Settings.dat is opened from the test output folder; parameter 14 in each of its
            // parameter files must carry the same range.
            Assert.True(zip.ZipFileOpen(Path.Combine(System.AppContext.BaseDirectory, "Settings.dat"), "unused"));
            // Each row gives the XMLOrigin suffix, the parameter file in the archive and the
            // expected (min, max).
            foreach (var (suffix, paramFile, range) in new[] { ("", "Param_T", (0.11, 300.0)), ("_AXD_AX4R", "Param_AXD", (0.01, 300.0)),
                                                               ("_AXD_AX4R_E", "Param_AXD_E", (0.01, 140.0)), ("_XS", "Param_XS", (0.11, 240.0)) })
            {
                // Setting 3 of the program definition holds the speed limits.
                var speed = LoadOrigin<XmlProgram>($"Program{suffix}.xml").Values.Single(x => x.No == "3");
                Assert.Equal(range, (speed.MinValueDouble, speed.MaxValueDouble));

                var blocks = LoadOrigin<XMLVisualProgramValue>($"VisualProgramValue{suffix}.xml").BlockValues;
                // Blocks 1 to 5 hold the speed in their second value, and block 7 in its first.
                Assert.All(blocks.Where(x => new[] { "1", "2", "3", "4", "5" }.Contains(x.BlockNo)),
                           x => Assert.Equal(range, (double.Parse(x.MinValue2), double.Parse(x.MaxValue2))));
                var rotation = blocks.Single(x => x.BlockNo == "7");
                Assert.Equal(range, (double.Parse(rotation.MinValue1), double.Parse(rotation.MaxValue1)));

                var p14 = zip.DeserializeZipFile_FileName<ResourceManager.XML.XmlParamInfo>($"Settings/Param/{paramFile}.xml").GetParamInfo(14);
                Assert.Equal(range, (p14.MinValueDouble, p14.MaxValueDouble));
            }
        }

        [Fact]
        public void VisualProgram_NcCodeToBlocksAndBack_GivesTheSameProgram()
        {
            var blocks = LoadOrigin<XMLVisualProgramInfo>("VisualProgram.xml");
            var combinations = LoadOrigin<XMLVisualCombinationBlock>("VisualCombinationBlock.xml");
            // Eight NC lines give seven items because N987M30; becomes no item. ToNcCode adds that
            // line back only when its flag is true, as the last two asserts check.
            const string nc = "N1G11;N2G101A8;N3G91A1F0.5M21;N4G79S12P-1.5;N5M0;N6J3L10;N7G90.1A-90F1;N987M30;";

            var items = VisualNcConverter.FromNcCode(nc, blocks, combinations);

            Assert.Equal(new[] { "9", "11", "-", "5|18", "17", "23", "2" }, items.Select(x => x.BlockNo));
            Assert.Equal(new[] { "1", "0.5", "1" }, items[3].Values);
            Assert.Equal(new[] { "12", "-1.5" }, items[4].Values);
            // The jump line N6J3L10 gives JumpBlkNo 3, BlkNum 6 and the single value 10.
            Assert.Equal((true, 3, 6, "10"), (items[2].IsLoop, items[2].JumpBlkNo, items[2].BlkNum, items[2].Values.Single()));
            Assert.Equal(nc, VisualNcConverter.ToNcCode(items, true));
            Assert.Equal(nc.Replace("N987M30;", ""), VisualNcConverter.ToNcCode(items, false));
        }

        [Fact]
        public void VisualProgram_AProgramWithALineNoBlockTakes_IsNotConverted()
        {
            // ProgramData.GetPrgData は変換できない（null の）プログラムをNCエディタでそのまま開く
            var blocks = LoadOrigin<XMLVisualProgramInfo>("VisualProgram.xml");
            var combinations = LoadOrigin<XMLVisualCombinationBlock>("VisualCombinationBlock.xml");

            // One line here matches no block, so the result is null instead of a partial list.
            Assert.Null(VisualNcConverter.FromNcCode("N1G10;N2G90A90F10;N3X5;N4M23;N987M30;", blocks, combinations));
        }
    }
}
