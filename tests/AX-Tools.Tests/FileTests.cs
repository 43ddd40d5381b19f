/*
 * Builds files field by field with a Shift_JIS BinaryWriter, opens them through
 * FileAccess.OpenFile and checks the parsed classes. It then saves them with the same classes and
 * opens the saved files again. WriteAxw and the inline writers follow the field order the readers
 * expect, so a layout change in a reader needs the matching change here. The .axa tests join
 * separately saved parts behind a FileHeader, and further tests check that malformed files and
 * newer major versions are refused. Each test instance has its own temp directory, deleted in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using AX_Tools.FileInfos;
using AXInfoControl;
using MonitorFFTControl;
using ResourceManager.XML.Constant;
using Xunit;
using static AX_Tools.FileAccess;

namespace AX_Tools.Tests
{
    // ファイル（FileAccess と FileInfos）: テストが書いたファイルを FileAccess.OpenFile で開き、
    // 開いたデータを同じクラスの保存処理で書き直して開き直す。画面から集める SetData（DockTabItem）と
    // NCProgram.SaveFile（Program 画面）は WPF なのでここでは通らない。
    public class FileTests : IDisposable
    {
        /// <summary>
        /// Shift_JIS only becomes available after the code pages provider is registered, which the
        /// static constructor does once before calling GetEncoding.
        /// </summary>
        private static readonly Encoding Sjis;
        private readonly string _dir = Directory.CreateTempSubdirectory("axfiles").FullName;

        static FileTests()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Sjis = Encoding.GetEncoding("shift_jis");
        }

        public FileTests()
        {
            // FileAccess は ja-JP の時 Shift_JIS で読み書きする
            CultureInfo.CurrentCulture = new CultureInfo("ja-JP");
        }

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// Builds "Ver " plus the version that FileVersionManager defines for the extension, the
        /// form the readers compare against.
        /// </summary>
        private static string Ver(string ext) => "Ver " + new FileVersionManager().GetDefinedVerDictionary()[ext];

        /// <summary>
        /// Strings go through the Shift_JIS writer, so each length prefix counts encoded bytes, not
        /// characters.
        /// </summary>
        private string Write(string name, Action<BinaryWriter> write)
        {
            var path = Path.Combine(_dir, name);
            using var bw = new BinaryWriter(new FileStream(path, FileMode.Create), Sjis);
            write(bw);
            return path;
        }

        private static FileAccess Open(string path, OpenFileResult expected = OpenFileResult.SUCCESS)
        {
            var file = new FileAccess();
            Assert.Equal(expected, file.OpenFile(path));
            return file;
        }

        private static void Repeat(int count, Action<int> write)
        {
            for (int i = 0; i < count; i++) write(i);
        }

        // 全て保存（.axa）: 部分ファイルを FunctionIndex 順に FileHeader の後ろへつなぐ（FileAccess の保存と同じ）
        private string Bundle(string name, params (FunctionIndex kind, string part)[] parts)
        {
            // One size slot for each FunctionIndex up to VALRIVEL, where -1 marks a part left out
            // of the bundle.
            var sizes = Enumerable.Repeat(-1, (int)FunctionIndex.VALRIVEL + 1).ToArray();
            foreach (var (kind, part) in parts) sizes[(int)kind] = (int)new FileInfo(part).Length;
            var header = new FileHeader();
            // The header records each part's byte length, and the parts follow it with no
            // separators.
            header.SetData(Sjis, sizes, Ver(".axa"));
            var path = Path.Combine(_dir, name);
            using var bw = new BinaryWriter(new FileStream(path, FileMode.Create));
            header.SaveFileHeader(bw);
            // Parts are appended in FunctionIndex order whatever order the caller gives. The
            // second bundle below relies on this by passing the parts shuffled.
            foreach (var (_, part) in parts.OrderBy(p => p.kind)) bw.Write(File.ReadAllBytes(part));
            return path;
        }

        #region .axw
        /// <summary>
        /// Each program text has a memo before the colon and an O number that matches its key.
        /// </summary>
        private static string Program(int no) => $"メモ{no}:O{no};G01X{no};M30;";

        private static void WriteAxw(BinaryWriter bw, int[] prgNos, string typeNo, bool isAll)
        {
            bw.Write(Ver(".axw"));
            bw.Write("TS type");
            bw.Write("シリアル1");
            bw.Write("AX Series");
            // Writes the program count, then a number and text for each program. One segment
            // program follows: count 1, number 7, then its text.
            bw.Write(prgNos.Length);
            foreach (var no in prgNos) { bw.Write(no); bw.Write(Program(no)); }
            bw.Write(1);
            bw.Write(7);
            bw.Write("*分割;P1");
            // 120 parameter values, then 120 check flags alternating between 0 and 1.
            Repeat(120, i => bw.Write($"p{i + 1}"));
            Repeat(120, i => bw.Write((i % 2).ToString()));
            bw.Write(typeNo);
            bw.Write("4.20000000");
            // A standalone .axw ends with the code page. The bundle form continues with the point
            // table instead.
            if (!isAll)
            {
                bw.Write(Sjis.CodePage);
                return;
            }
            // The point table is written as a presence flag and three zero bytes. Then comes the
            // common row, followed by 64 point rows of command, two units and two values.
            bw.Write(true);
            bw.Write(new byte[3]);
            bw.Write("共通"); bw.Write("mm"); bw.Write("s");
            Repeat(64, i => { bw.Write($"C{i}"); bw.Write("mm"); bw.Write("s"); bw.Write($"{i}.5"); bw.Write($"-{i}"); });
        }

        private static void AssertAxw(FileAXW axw, int[] prgNos, bool withTable)
        {
            // TypeNo is expected to be "6", so this check fits only files written with type number
            // 6.
            Assert.Equal(("TS type", "シリアル1", "AX Series", "6", "4.20000000"), (axw.DriverType, axw.Serial, axw.ModelName, axw.TypeNo, axw.RomVerNo));
            Assert.Equal(prgNos.ToDictionary(n => n, Program), axw.PrgDic);
            Assert.Equal(new Dictionary<int, string> { [7] = "*分割;P1" }, axw.SegPrgDic);
            Assert.Equal(Enumerable.Range(1, 120).Select(i => $"p{i}"), axw.Param);
            Assert.Equal(Enumerable.Range(0, 120).Select(i => (i % 2).ToString()), axw.ParamCheck);
            Assert.Equal(withTable, axw.ExistPointTable);
            if (!withTable) return;
            // PointTable[0] is the common row, and the 64 rows after it are the points.
            Assert.Equal(("共通", "mm", "s"), (axw.PointTable[0].CommandValue, axw.PointTable[0].Unit1Value, axw.PointTable[0].Unit2Value));
            Assert.Equal(Enumerable.Range(0, 64).Select(i => ($"C{i}", "mm", "s", $"{i}.5", $"-{i}")),
                axw.PointTable.Skip(1).Select(p => (p.CommandValue, p.Unit1Value, p.Unit2Value, p.Value1Value, p.Value2Value)));
        }

        [Fact]
        public void Axw_ProgramsAndParameters_ReadBackAfterSave()
        {
            int[] prgNos = { 0, 1, 999 };
            // With isAll false, the standalone layout is written with no point table.
            var file = Open(Write("a.axw", bw => WriteAxw(bw, prgNos, "6", false)));
            AssertAxw(file.FileAxw, prgNos, false);
            Assert.Equal("TS type", file.DriverType);

            var saved = Path.Combine(_dir, "b.axw");
            // false saves the standalone layout, the same one that was just read.
            Assert.True(file.FileAxw.SaveFile(false, Sjis, saved));
            AssertAxw(Open(saved).FileAxw, prgNos, false);
        }

        [Theory]
        [InlineData(new[] { 1, 1 }, "6")]   // 同じプログラム番号
        [InlineData(new[] { 1000 }, "6")]   // 0～999 の外
        [InlineData(new[] { -1 }, "6")]
        [InlineData(new[] { 1 }, "")]       // 種別番号なし
        public void Axw_BadProgramNumberOrNoTypeNo_Refused(int[] prgNos, string typeNo)
        {
            // A duplicate, out-of-range or missing type number gives FAIL_FILE_FORMAT and leaves
            // FileAxw null.
            var file = Open(Write("a.axw", bw => WriteAxw(bw, prgNos, typeNo, false)), OpenFileResult.FAIL_FILE_FORMAT);
            Assert.Null(file.FileAxw);
        }
        #endregion

        [Fact]
        public void Axs_SpeedWave_ReadBackAfterSave()
        {
            // 1000 samples each: order values 0 to 999, and actual values of minus half the order
            // value.
            var order = Enumerable.Range(0, 1000).Select(i => (double)i).ToArray();
            var actual = order.Select(v => -v / 2).ToArray();
            var path = Write("a.axs", bw =>
            {
                bw.Write(Ver(".axs"));
                bw.Write("2024/01/02 03:04:05"); bw.Write("メモ"); bw.Write("XS type"); bw.Write("S-9");
                // The sampling time 2.0 comes before the two 1000-sample waves. The 3 written
                // after them is read back as Prm49.
                bw.Write(2.0);
                Array.ForEach(order, bw.Write);
                Array.ForEach(actual, bw.Write);
                bw.Write(3);
                bw.Write(Sjis.CodePage);
            });
            void AssertAxs(FileAXS axs)
            {
                // A standalone file holds one scope, so each per-scope field is a one-element
                // sequence.
                Assert.Equal(("2024/01/02 03:04:05", "メモ", "XS type", "S-9", 2.0, 3),
                    (axs.Date.Single(), axs.Memo, axs.DriverType, axs.Serial, axs.SmpTime.Single(), axs.Prm49.Single()));
                Assert.Equal(order, axs.OrderWave.Single());
                Assert.Equal(actual, axs.ActualWave.Single());
            }
            var file = Open(path);
            AssertAxs(file.FileAxs);

            // 1 スコープ毎に「名前(スコープNo).axs」
            Assert.True(file.FileAxs.SaveFile(false, Sjis, Path.Combine(_dir, "b.axs")));
            AssertAxs(Open(Path.Combine(_dir, "b(1).axs")).FileAxs);
        }

        [Fact]
        public void Axi_IoMonitor_ReadBackAfterSave()
        {
            var path = Write("a.axi", bw =>
            {
                bw.Write(Ver(".axi"));
                bw.Write("開始"); bw.Write("終了"); bw.Write(""); bw.Write("TH type"); bw.Write("S-2");
                bw.Write(3);
                // Three arrays of 30000 uints with only the first three entries set: I/O words,
                // times and pulses. The count 3 is written before them.
                Repeat(30000, i => bw.Write((uint)(i < 3 ? 0x4001 + i : 0)));
                Repeat(30000, i => bw.Write((uint)(i < 3 ? 10 * i : 0)));
                Repeat(30000, i => bw.Write((uint)(i < 3 ? i % 2 : 0)));
                // Seven short parameters follow, then the code page.
                Repeat(7, i => bw.Write((short)(i + 1)));
                bw.Write(Sjis.CodePage);
            });
            void AssertAxi(FileAXI axi)
            {
                Assert.Equal(("開始", "終了", "TH type", "S-2", 3), (axi.StartDate, axi.StopDate, axi.DriverType, axi.Serial, axi.IoOutCnt));
                Assert.Equal(new uint[] { 0x4001, 0x4002, 0x4003 }, axi.IOData.Take(3));
                Assert.Equal(new uint[] { 0, 10, 20 }, axi.Time.Take(3));
                Assert.Equal(new uint[] { 0, 1, 0 }, axi.Pls.Take(3));
                // The full 30000-entry length is kept, unused entries included.
                Assert.Equal(30000, axi.IOData.Length);
                Assert.Equal(new short[] { 1, 2, 3, 4, 5, 6, 7 }, axi.Param);
            }
            var file = Open(path);
            AssertAxi(file.FileAxi);

            Assert.True(file.FileAxi.SaveFile(false, Sjis, Path.Combine(_dir, "b.axi")));
            AssertAxi(Open(Path.Combine(_dir, "b.axi")).FileAxi);
        }

        private static ScopeData MeasuredScope()
        {
            var scope = new ScopeData
            {
                Time = "2024/01/02 03:04:05", SerialNo = "シリアル", DriverType = "XS type",
                SpeedValueInt = Enumerable.Range(0, 1000).Select(i => (int)(500 * Math.Sin(i * 0.3))).ToArray(),
            };
            // Transform fills Gain and Phase from SpeedValueInt, so the read-back file can be
            // compared against the same arrays.
            FftMeasurement.Transform(scope);
            return scope;
        }

        private static void AssertAxf(FileAXF axf, ScopeData measured, int no)
        {
            // The file has ten scope slots whether or not they were measured.
            Assert.Equal(("XS type", "シリアル", 10), (axf.DriverType, axf.Serial, axf.Date.Length));
            Assert.Equal(measured.Time, axf.Date[no - 1]);
            // Wave is stored in a form that ConvertToIntArray turns back into the integer samples.
            Assert.Equal(measured.SpeedValueInt, AX_Tools.Models.TypeConversion.ConvertToIntArray(axf.Wave[no - 1]));
            Assert.Equal(measured.Gain, axf.Gain[no - 1]);
            Assert.Equal(measured.Phase, axf.Phase[no - 1]);
            // 未計測のスコープは時刻が空で値なし（FFT モニタの未計測と同じ）
            Assert.All(Enumerable.Range(0, 10).Where(i => i != no - 1), i => Assert.True(axf.Date[i] == "" && axf.Wave[i] == null && axf.Gain[i] == null && axf.Phase[i] == null));
        }

        [Fact]
        public void Axf_FftScopes_ReadBackAsWritten()
        {
            var measured = MeasuredScope();
            var axf = new FileAXF { Ver = Ver(".axf") };
            // Scope 1 is given with no data and must read back empty, like the scopes never
            // measured. Scope 3 carries the measurement.
            axf.SetScopeData(new Dictionary<int, ScopeData> { [1] = new ScopeData { No = "1" }, [3] = measured });
            var path = Path.Combine(_dir, "a.axf");
            Assert.True(axf.SaveFile(false, Sjis, path));

            var file = Open(path);
            AssertAxf(file.FileAxf, measured, 3);
            Assert.Equal("XS type", file.DriverType);
        }

        /// <summary>
        /// NcPrgDir repeats one entry 40 times to make a long string. The trailing spaces in the
        /// alarm fields must survive the round trip as written.
        /// </summary>
        private static readonly AXInfoValue Info = new AXInfoValue
        {
            ModelName = "AX Series", MotorSerial = "M-1", DriverSerialNo = "D-1", MotorSoftVer = "1.0", CurOffset = "12.5", OriginOffset = "-3",
            DriverType = "TS type", DriverSerial = "N/A", DriverSoftVer = "4.20", ResolvSoftVer = "2.1",
            NcPrgDir = string.Concat(Enumerable.Repeat("0001 ", 40)), GainSW = "1-2", AlmInfoL22 = "A1 ", AlmHis = "A1 B2 ",
        };

        /// <summary>
        /// Lists all fourteen values, so two AXInfoValue objects compare in one assert.
        /// </summary>
        private static string[] Fields(AXInfoValue v) => new[] { v.ModelName, v.MotorSerial, v.DriverSerialNo, v.MotorSoftVer, v.CurOffset, v.OriginOffset,
            v.DriverType, v.DriverSerial, v.DriverSoftVer, v.ResolvSoftVer, v.NcPrgDir, v.GainSW, v.AlmInfoL22, v.AlmHis };

        [Fact]
        public void Axa_BundleOfParts_EachPartReadBack_AlsoAfterSavingThePartsAgain()
        {
            var measured = MeasuredScope();
            // With isAll true, the .axw part includes the point table, the layout used inside a
            // bundle.
            var axwPart = Write("axw.part", bw => WriteAxw(bw, new[] { 2, 5 }, "6", true));
            var axf = new FileAXF { Ver = Ver(".axf") };
            axf.SetScopeData(new Dictionary<int, ScopeData> { [2] = measured });
            var axfPart = Path.Combine(_dir, "axf.part");
            // Every part saved for a bundle is written with the first argument set to true.
            Assert.True(axf.SaveFile(true, Sjis, axfPart));
            var valrivel = new FileVALRIVEL();
            valrivel.SetData(Info);
            var infoPart = Path.Combine(_dir, "info.part");
            Assert.True(valrivel.SaveFile(Sjis, infoPart));

            void AssertBundle(FileAccess file)
            {
                Assert.True(file.IsAll);
                AssertAxw(file.FileAxw, new[] { 2, 5 }, true);
                AssertAxf(file.FileAxf, measured, 2);
                Assert.Equal(Fields(Info), Fields(file.FileABS.AXInfoValue));
                // No .axs part was included, so FileAxs stays null.
                Assert.Null(file.FileAxs);
                Assert.Equal("TS type", file.DriverType);
            }
            var first = Open(Bundle("a.axa", (FunctionIndex.VALRIVEL, infoPart), (FunctionIndex.AXW, axwPart), (FunctionIndex.AXF, axfPart)));
            AssertBundle(first);

            // The parts are saved again from the opened bundle over the same files, then bundled
            // in a different order. The result must read back the same.
            Assert.True(first.FileAxw.SaveFile(true, Sjis, axwPart));
            Assert.True(first.FileAxf.SaveFile(true, Sjis, axfPart));
            Assert.True(first.FileABS.SaveFile(Sjis, infoPart));
            AssertBundle(Open(Bundle("b.axa", (FunctionIndex.AXW, axwPart), (FunctionIndex.AXF, axfPart), (FunctionIndex.VALRIVEL, infoPart))));
        }

        [Fact]
        public void Axa_TruncatedHeader_Refused()
        {
            var path = Write("a.axa", bw =>
            {
                // The length and the count 3 promise three entries, but only two values of the
                // first entry are written.
                bw.Write(128u + 3 * 12);
                bw.Write(Ver(".axa").PadRight(16, '\0').ToCharArray());
                bw.Write((uint)Sjis.CodePage);
                bw.Write(new byte[100]);
                bw.Write(3u);
                bw.Write((uint)FunctionIndex.AXW); bw.Write(0u);   // 1 件目の途中で終わる
            });
            // 部品もドライバタイプも無いファイルはタブを開かない
            Open(path, OpenFileResult.FAIL_FILE_FORMAT);
        }

        [Theory]
        [InlineData(".axw")]
        [InlineData(".axs")]
        [InlineData(".axf")]
        [InlineData(".axi")]
        [InlineData(".axa")]
        public void NewerMajorVersionThanDefined_Refused_NewerMinorIsNot(string ext)
        {
            // Ver(ext) is "Ver " followed by the number. Substring(4) leaves the number, and the
            // cast keeps its integer part; for example, "Ver 2.10" gives 2.
            int major = (int)double.Parse(Ver(ext).Substring(4));
            string WriteVer(string name, string ver) => Write(name + ext, bw =>
            {
                // .axa starts with a uint and then the version padded to 16 characters. The other
                // formats start with a length-prefixed string.
                if (ext == ".axa") { bw.Write(0u); bw.Write(ver.PadRight(16, '\0').ToCharArray()); }
                else bw.Write(ver);
            });
            Open(WriteVer("new", $"Ver {major + 1}.00"), OpenFileResult.FAIL_FILE_VER);
            // A higher minor version under the defined major must not be refused for its version.
            // The file may still fail for the rest of its content, which is missing.
            Assert.NotEqual(OpenFileResult.FAIL_FILE_VER, new FileAccess().OpenFile(WriteVer("minor", $"Ver {major}.99")));
        }

        [Fact]
        public void NcProgramText_ReadAsNCProgramSavesIt()
        {
            var programs = new Dictionary<int, string> { [1] = "メモ:O1;G01X10;M30;", [20] = ":O20;G04P1;M30;" };
            // NCProgram.SaveFile の書き方: コロンまでの行、続けて ";" 毎に改行
            var path = Path.Combine(_dir, "a.txt");
            File.WriteAllText(path, string.Concat(programs.Select(p =>
            {
                int colon = p.Value.LastIndexOf(':');
                // Each program is split at its last colon. The memo line runs through the colon,
                // and then each statement ending in ';' goes on its own line.
                return p.Value[..(colon + 1)] + "\r\n" + p.Value[(colon + 1)..].Replace(";", ";\r\n") + "\r\n";
            })), Sjis);

            var file = Open(path);
            Assert.Equal(programs, file.NCProgram.PrgDic);
            // A plain text program file reports S_TYPE as its driver type.
            Assert.Equal(ResourceManager.ResourceManager.S_TYPE, file.DriverType);
        }
    }
}
