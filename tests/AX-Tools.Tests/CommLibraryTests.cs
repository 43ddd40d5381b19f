/*
 * Checks the serial library's parsing of driver replies: line assembly in ResponseDataFrame, the
 * count-then-values lists of ValrivelCommResult, the gain-switch reply, and the I/O monitor lines
 * in standard and comma-separated form.
 */
using System.Text;
using ValrivelCommLibrary;
using Xunit;

namespace AX_Tools.Tests
{
    public class CommLibraryTests
    {
        [Fact]
        public void ResponseDataFrame_AssemblesLineAndRejectsBareLf()
        {
            var frame = new ResponseDataFrame();
            Assert.Equal(CONNECT_RESULT.INCOMPLETE, frame.AddReceiveData(Encoding.ASCII.GetBytes("12")));
            // A reply may arrive in pieces; the frame reports INCOMPLETE until CR LF arrives, then
            // gives the text without the terminator.
            Assert.Equal(CONNECT_RESULT.SUCCESS, frame.AddReceiveData(Encoding.ASCII.GetBytes("3\r\n")));
            Assert.Equal("123", frame.getResponseData());

            var broken = new ResponseDataFrame();
            // An LF with no CR before it is a termination error, not an incomplete line.
            Assert.Equal(CONNECT_RESULT.TERMINATION_ERR, broken.AddReceiveData(Encoding.ASCII.GetBytes("12\n")));
        }

        [Fact]
        public void ExpandValuesIntoArray_TakesCountThenValues()
        {
            // The first token is the count, 11; the value "x" that cannot be parsed leaves the
            // last element 0.
            var result = new ValrivelCommResult(CONNECT_RESULT.SUCCESS, "11 0 1 2 3 4 5 6 7 8 9 x");
            result.ExpandValuesIntoArray();
            Assert.Equal(11, result.ArrayValueInt.Length);
            Assert.Equal(9, result.ArrayValueInt[9]);
            Assert.Equal(0, result.ArrayValueInt[10]);

            var shortResult = new ValrivelCommResult(CONNECT_RESULT.SUCCESS, "3 1 2 3");
            shortResult.ExpandValuesIntoArray();
            // A count of 3 still yields a 1000-element array.
            Assert.Equal(1000, shortResult.ArrayValueInt.Length);

            // 先頭の個数より値が少ない応答は、ある値だけを取る
            var fewer = new ValrivelCommResult(CONNECT_RESULT.SUCCESS, "20 1 2 3 4 5 6 7 8 9 10");
            fewer.ExpandValuesIntoArray();
            Assert.Equal((20, 10, 0), (fewer.ArrayValueInt.Length, fewer.ArrayValueInt[9], fewer.ArrayValueInt[10]));
        }

        [Fact]
        public void GetGainSwitch_DecodesBothBytes()
        {
            var result = new ValrivelCommResult(CONNECT_RESULT.SUCCESS, "");
            Assert.Equal(new byte[] { 2, 8 }, result.GetGainSwitch("FFFF83B0 : 1E 04"));
            // A reply with no " : " data part yields null.
            Assert.Null(result.GetGainSwitch("FFFF83B0"));
        }

        [Fact]
        public void IoMonitorData_DecodesStandardAxdAndMalformed()
        {
            var std = new IoMonitorData("22538454 2782D3FF 60001234 100");
            Assert.Equal(IO_MONITOR_DATA_RESULT.SUCCESS, std.DataResult);
            Assert.Equal(22538454u, std.Time);
            Assert.Equal(0x13FFu, std.In);
            Assert.Equal(0x31234u, std.Out);
            Assert.Equal(100u, std.Pls);
            // ReadData packs In into the low 14 bits and Out above them.
            Assert.Equal(0x13FFu | (0x31234u << 14), std.ReadData);

            var axd = new IoMonitorData("100,E0001234,80005678,42", true);
            Assert.Equal(IO_MONITOR_DATA_RESULT.SUCCESS, axd.DataResult);
            Assert.Equal(((0x40000UL | 0x5678UL) << 17) | (0x1C000UL | 0x1234UL), axd.ReadAxdData);

            Assert.Equal(IO_MONITOR_DATA_RESULT.DATA_ERR, new IoMonitorData("12 ZZ 00").DataResult);
            Assert.Equal(IO_MONITOR_DATA_RESULT.DATA_ERR, new IoMonitorData("a b c d").DataResult);
            // "*" in comma-separated form is reported as ABNORMAL, and a null line as COM_ERR.
            Assert.Equal(IO_MONITOR_DATA_RESULT.ABNORMAL, new IoMonitorData("*", true).DataResult);
            Assert.Equal(IO_MONITOR_DATA_RESULT.COM_ERR, new IoMonitorData(null).DataResult);
        }
    }
}
