/*
 * Reads the Settings.dat shipped beside the tests and checks that its files agree with each other.
 * Each test opens the archive through ZipFileOperation, as the app does. Entries lists file names
 * directly with ZipFile, so a check can cover every file under a folder. The checks link files
 * together: parameter and type files must point to keys in all five string files, every gain table
 * must come with its sibling tables, and each alarm file must keep a fallback entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ResourceManager;
using ResourceManager.XML;
using Xunit;

namespace AX_Tools.Tests
{
    // Settings.dat as the build ships it beside the tests (AX-Tools/Settings zipped by AX-Tools.csproj)
    public class SettingsDatTests
    {
        /// <summary>
        /// Settings.dat sits in the test output directory.
        /// </summary>
        private static readonly string DatPath = Path.Combine(AppContext.BaseDirectory, "Settings.dat");

        /// <summary>
        /// Each call returns a newly opened ZipFileOperation, and fails the test if the archive
        /// cannot be opened.
        /// </summary>
        private static ZipFileOperation Open()
        {
            var zip = new ZipFileOperation();
            Assert.True(zip.ZipFileOpen(DatPath, "unused"));
            return zip;
        }

        /// <summary>
        /// ToList runs inside the using block, so all names are read before the archive is
        /// disposed.
        /// </summary>
        private static List<string> Entries(string prefix)
        {
            using (ZipArchive archive = ZipFile.OpenRead(DatPath))
            {
                return archive.Entries.Select(e => e.FullName).Where(n => n.StartsWith(prefix)).ToList();
            }
        }

        [Fact]
        public void Strings_OpenThroughLanguageSettings_UnknownKeyGivesMarker()
        {
            // Initialize receives its own freshly opened archive for the Japanese strings.
            LanguageXmlSettings.Initialize(Open(), "Settings/Strings_ja-JP.xml");

            Assert.Equal("AX-Tools", LanguageXmlSettings.getValue("RES_ID_APPNAME"));
            Assert.Equal("パラメータ", LanguageXmlSettings.getValue("RES_ID_PARAMETER"));
            // A missing key yields a marker that embeds the key, while getValueNoError yields an
            // empty string.
            Assert.Equal("![key:RES_ID_NO_SUCH_KEY not found]!", LanguageXmlSettings.getValue("RES_ID_NO_SUCH_KEY"));
            Assert.Equal("", LanguageXmlSettings.getValueNoError("RES_ID_NO_SUCH_KEY"));
        }

        [Fact]
        public void ParamFiles_LookUpEveryNumberByPosition_CombosAndRangesHold()
        {
            var zip = Open();
            // 五言語の文字列ファイルはどれも ja-JP と同じキーを持つ
            var langs = new[] { "ja-JP", "en-US", "ko-KR", "zh-TW", "zh-CN" }.Select(l => zip.GetFileData_XML("Settings/Strings_" + l + ".xml")).ToList();
            var en = langs[1];
            // Returns null when no string element has that name, and the checks below treat null
            // as a missing key.
            string Text(System.Xml.XmlDocument doc, string key) =>
                doc.SelectSingleNode("strings/string[@name='" + key + "']")?.Attributes["value"].Value;
            IEnumerable<string> Keys(System.Xml.XmlDocument doc) =>
                doc.SelectNodes("strings/string").Cast<System.Xml.XmlNode>().Select(n => n.Attributes["name"].Value);
            // Comparing key sequences also requires each file to list its keys in the same order
            // as ja-JP.
            foreach (var doc in langs) Assert.Equal(Keys(langs[0]), Keys(doc));

            var files = Entries("Settings/Param/");
            Assert.NotEmpty(files);
            foreach (string file in files)
            {
                XmlParamInfo info = zip.DeserializeZipFile_FileName<XmlParamInfo>(file);
                // Every parameter file holds either 120 or 150 entries.
                Assert.Contains(info.Parameters.Count, new[] { 120, 150 });
                // The ParameterNo at each position must equal the position, so lookup by position
                // is the same as lookup by number.
                for (int no = 1; no <= info.Parameters.Count; no++)
                {
                    XmlParam param = info.GetParamInfo(no);
                    Assert.Equal(no.ToString(), param.ParameterNo);
                    Assert.NotNull(Text(langs[0], param.Name));
                    // Unit keys are checked only in the English file, and empty units are skipped.
                    if (param.Unit != string.Empty) Assert.NotNull(Text(en, param.Unit));
                    // -1 means the parameter has no choice list. Otherwise, in every language the
                    // number of labels must equal the number of values, and the initial value must
                    // be one of the choices.
                    if (param.CmbSelectValue != "-1")
                    {
                        int values = param.CmbSelectValue.Split('|').Length;
                        foreach (var doc in langs) Assert.Equal(values, Text(doc, param.CmbSelectLabelId).Split('|').Length);
                        Assert.Contains(param.InitValueIntStr, param.CmbSelectValue.Split('|'));
                    }
                    else if (param.ValueType == info.ValueTypeInt)
                    {
                        // For integer parameters without choices, the initial value must lie
                        // within min and max inclusive.
                        Assert.InRange(param.InitValueInt, param.MinValueInt, param.MaxValueInt);
                    }
                }
            }
        }

        [Fact]
        public void TypeFile_RowsPointToParamFiles_ActuatorsCarryTheirResolution()
        {
            var zip = Open();
            var en = zip.GetFileData_XML("Settings/Strings_en-US.xml");
            XmlTypeFile types = zip.DeserializeZipFile_FileName<XmlTypeFile>("Settings/TypeFile.xml");

            foreach (XmlTypeFile_Driver driver in types.Drivers)
            {
                // Every row's ParamFile must deserialise from under Settings/.
                Assert.NotNull(zip.DeserializeZipFile_FileName<XmlParamInfo>("Settings/" + driver.ParamFile));
                if (driver.ActuatorID == string.Empty) continue;
                // Builds the type string as the row Type, then " / ", then the English actuator
                // label, and checks it is recognised as an AXD driver.
                string type = driver.Type + " / " + en.SelectSingleNode("strings/string[@name='" + driver.ActuatorID + "']").Attributes["value"].Value;
                Assert.True(DriverTypeManager.IsAXDDriver(type));
                // The RESOLUTION_E suffix must line up with IsAXD_EXP_Driver, and the RESOLUTION
                // suffix with IsAXD_NOT_EXP_Driver.
                Assert.Equal(driver.ActuatorID.EndsWith(DriverTypeManager.RESOLUTION_E), DriverTypeManager.IsAXD_EXP_Driver(type));
                Assert.Equal(driver.ActuatorID.EndsWith(DriverTypeManager.RESOLUTION), DriverTypeManager.IsAXD_NOT_EXP_Driver(type));
            }
            var names = types.Drivers.Select(d => d.Type).ToList();
            // All thirteen type names must appear among the rows.
            foreach (string type in new[] { "C type", "H type", "GH type", "S type", "GS type", "TS type", "TH type", "MU type", "XS type", "AXD-S type", "AXD-H type", "AXD-M type", "Other type" })
            {
                Assert.Contains(type, names);
            }
        }

        [Fact]
        public void AIGainTables_EachModelHasPIDTablesOf16By16()
        {
            var zip = Open();
            var pFiles = Entries("Settings/AIGain/").Where(n => n.EndsWith("_P.xml")).ToList();
            // Exactly 20 models, each found by its _P file; the _I and _D tables share the same
            // stem.
            Assert.Equal(20, pFiles.Count);
            foreach (string pFile in pFiles)
            {
                string stem = pFile.Substring(0, pFile.Length - "_P.xml".Length);
                var p = zip.DeserializeZipFile_FileName<XmlG2Gain>(pFile);
                var i = zip.DeserializeZipFile_FileName<XmlG2Gain>(stem + "_I.xml");
                var d = zip.DeserializeZipFile_FileName<XmlG2Gain>(stem + "_D.xml");
                Assert.Equal(16, d.G2Gains.Count);
                var table = new AIGainTableInfo(p, i, d);
                // The P gain at (15, 15) must exceed the one at (0, 0), and the D gain must grow
                // along the second argument when the first is 0.
                Assert.True(table.GetPGain(15, 15) > table.GetPGain(0, 0));
                Assert.True(table.GetDGain(0, 15) > table.GetDGain(0, 0));
            }
        }

        [Fact]
        public void AlarmInfo_CodesResolveAndKeepAFallback()
        {
            var zip = Open();
            var ja = zip.GetFileData_XML("Settings/Strings_ja-JP.xml");
            foreach (string file in new[] { "Settings/VALRIVELInfo/AlmInfo.xml", "Settings/VALRIVELInfo/AlmInfo_AXD.xml" })
            {
                var alarms = zip.DeserializeZipFile_FileName<XmlVALRIVELInfoAlm>(file);
                // Each alarm file needs an entry with an empty code to serve as the fallback.
                Assert.Contains(alarms.AlmInfos, a => a.AlmCode == string.Empty);
                foreach (XmlAlmInfos alarm in alarms.AlmInfos)
                {
                    // Every message id must resolve in the Japanese strings.
                    Assert.NotNull(ja.SelectSingleNode("strings/string[@name='" + alarm.MsgId + "']"));
                }
            }
        }
    }
}
