/*
 * Drives DriverTransfer against a driver fixture for parameter read and write, program write and
 * read, and cancellation. After each transfer, values are read back straight through driver.Comm
 * to see what the driver really holds.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using AX_Tools.Models;
using ResourceManager;
using ResourceManager.XML;
using Xunit;
using RM = ResourceManager.ResourceManager;

namespace AX_Tools.Tests
{
    // ドライバとの読込み・書込み（ProgressBarWindow が作業タスクで動かす DriverTransfer）をスタンドインに対して確かめる
    public class TransferTests
    {
        private const string TS = "Ver4.20.GS3";

        public TransferTests()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// GetUninitializedObject yields a ResourceManager without running any constructor; the
        /// driver type is always TS_TYPE and the fourth argument null.
        /// </summary>
        private static DriverTransfer Transfer(DriverStandInFixture driver, CancellationToken cancel = default)
            => new DriverTransfer((RM)RuntimeHelpers.GetUninitializedObject(typeof(RM)), driver.Comm, new DriverInfo(RM.TS_TYPE), null, cancel);

        /// <summary>
        /// A parameter built with chkShow true is written only once its TempIsCheck is set, as
        /// parameter 62 shows below.
        /// </summary>
        private static XmlParam Param(string no, bool read, bool write, bool chkShow = false)
            => new XmlParam { ParameterNo = no, Read = read, Write = write, ChkShow = chkShow };

        [Fact]
        public void Params_ReadAllReadable_WriteWritesUncheckedBoxesNot()
        {
            using var driver = DriverStandInFixture.Start(TS, "--param", "2=0.5", "--param", "62=3", "--param", "100=7");
            var info = new XmlParamInfo { Parameters = new List<XmlParam> { Param("2", true, true), Param("62", true, true, true), Param("100", false, true), Param("1019", true, false) } };
            var transfer = Transfer(driver);

            Assert.True(transfer.ReadParam(info));
            // Parameter 100 is not readable and keeps an empty TempValue. Parameter 1019 reads 1
            // although the fixture command line does not set it.
            Assert.Equal(new[] { "0.5", "3", "", "1" }, info.Parameters.Select(x => x.TempValue));

            info.Parameters[0].TempValue = "0.8";
            info.Parameters[1].TempValue = "9";          // 書込みチェックなし
            info.Parameters[2].TempValue = "8";
            // 62 stays at 3 because its box is unticked, while 2 and 100, which have no box, are
            // written.
            Assert.True(transfer.WriteParam(info));
            string L9(int no) => driver.Comm.L9_ParamDataOut(no).Value;
            Assert.Equal(new[] { "0.8", "3", "8" }, new[] { L9(2), L9(62), L9(100) });

            // Ticking the box is enough for the next WriteParam to send 9.
            info.Parameters[1].TempIsCheck = true;
            Assert.True(transfer.WriteParam(info));
            Assert.Equal("9", L9(62));
        }

        [Fact]
        public void Programs_WriteReplacesRegisteredNumbers_ReadReturnsThemAll()
        {
            using var driver = DriverStandInFixture.Start(TS);
            driver.Comm.L11_NcProgIn("O1;G91;M30;");
            var transfer = Transfer(driver);

            var programs = new Dictionary<int, string> { [1] = "O1;G90A10.F5;M30;", [7] = "O7;M30;" };
            // Program 1 already exists from L11 and is listed in the second argument; reading back
            // exactly both entries shows its old text was replaced.
            Assert.True(transfer.WriteProgram(programs, new[] { "1" }));
            Assert.Equal(programs, transfer.ReadProgram());
        }

        [Fact]
        public void CancelledWrite_LeavesTheDriverAsItWas()
        {
            using var driver = DriverStandInFixture.Start(TS, "--param", "2=0.5");
            using var cancel = new CancellationTokenSource();
            // The token is cancelled before the transfer is built, so both writes return false and
            // the driver keeps 0.5 and its directory text unchanged.
            cancel.Cancel();
            var transfer = Transfer(driver, cancel.Token);

            var info = new XmlParamInfo { Parameters = new List<XmlParam> { Param("2", true, true) } };
            info.Parameters[0].TempValue = "0.9";
            Assert.False(transfer.WriteParam(info));
            Assert.False(transfer.WriteProgram(new Dictionary<int, string> { [3] = "O3;M30;" }, null));
            Assert.True(transfer.IsCancelled);
            Assert.Equal("0.5", driver.Comm.L9_ParamDataOut(2).Value);
            Assert.Equal("PROG", driver.Comm.L13_NcProgNumDirectoryOut().Value);
        }
    }
}
