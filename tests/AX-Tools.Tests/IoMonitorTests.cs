/*
 * Checks the I/O monitor Control against the fixture driver: it reads the I/O parameters, starts
 * monitoring, collects samples, stops, and then decodes the bits in each sample. The AXD flag from
 * DriverTypeManager is passed to GetCount and IsOn, because AXD samples pack the input and output
 * words differently. A second test feeds GetEdges a hand-built ScopeData, so the edge positions
 * can be checked without a driver.
 */
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using MonitorIoControl;
using ResourceManager;
using ValrivelCommLibrary;
using Xunit;

namespace AX_Tools.Tests
{
    // I/O モニタ（MonitorIoControl）: スタンドインの I/O モニタを開始・受信・停止し、届いた標本を復号する
    public class IoMonitorTests
    {
        public IoMonitorTests()
        {
            // Sets an invariant culture so that formatting and parsing numbers from driver replies
            // does not change with the machine locale.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Theory]
        // 標準: 入力 bit0,2,13 と出力 bit1,3,16,17 → ReadData = 入力(14bit) | 出力 << 14
        [InlineData("Ver4.20.GS3", "TS type", "2005", "3000A", new[] { 0, 2, 13, 15, 17, 30, 31 }, new[] { 1, 14, 16 })]
        // AXD（L80 40 で取りに行く）: 入力 bit0,14-16 と出力 bit1,18 → ReadAxdData = 出力 << 17 | 入力(17bit)
        [InlineData("Ver1.00AXD", "AXD-M type", "1C001", "40002", new[] { 0, 14, 15, 16, 18, 35 }, new[] { 1, 13, 17 })]
        public void Monitor_StartReceiveStop_SamplesArriveDecoded(string rom, string driverType, string inHex, string outHex, int[] onBits, int[] offBits)
        {
            // Worked values: in the standard case, 0x2005 sets input bits 0, 2 and 13. 0x3000A
            // sets output bits 1, 3, 16 and 17, which land at 15, 17, 30 and 31 after the shift by
            // 14. In the AXD case, 0x1C001 sets bits 0, 14, 15 and 16, and the output bits 1 and
            // 18 of 0x40002 move to 18 and 35 after the shift by 17.
            using var driver = DriverStandInFixture.Start(rom, "--in", inHex, "--out", outHex, "--io-interval", "50",
                "--serial", "1234567", "--param", "36=4", "--param", "52=1", "--param", "58=11");
            var control = new Control(driver.Comm, new DriverInfo(driverType));
            // The values 4 and 11 were seeded through parameters 36 and 58 with --param.
            Assert.Equal(new short[] { 4, 1, 1, 0, 0, 0, 11 }, control.ReadIoParam());

            Assert.Equal(CONNECT_RESULT.SUCCESS, control.Start().Result);
            Assert.True(driver.Comm.IsIoMonitorWork());
            var watch = Stopwatch.StartNew();
            // Polls until at least three samples have arrived, giving up after 10 seconds; a
            // timeout shows up later as the failing count check.
            while (control.Data.TimeData.Count < 3 && watch.ElapsedMilliseconds < 10000)
            {
                control.Collect();
                Thread.Sleep(50);
            }
            // Stop must end monitor mode; the L88 request that follows proves ordinary commands
            // reach the driver again.
            control.Stop();
            Assert.False(driver.Comm.IsIoMonitorWork());
            // 停止後は通常のコマンドが通る
            Assert.Equal(rom, driver.Comm.L88_ModelInformation().Value);

            var data = control.Data;
            bool axd = DriverTypeManager.IsAXDDriver(driverType);
            // GetCount needs the AXD flag because the two layouts store samples in different lists
            // (ReadData versus ReadAxdData).
            int count = Control.GetCount(data, axd);
            Assert.True(count >= 3);
            Assert.Equal(count, data.TimeData.Count);
            Assert.Equal(("1234567", driverType), (data.SerialNo, data.DriverType));
            Assert.NotEmpty(data.EndTime);
            for (int i = 0; i < count; i++)
            {
                Assert.All(onBits, bit => Assert.True(Control.IsOn(data, axd, i, bit)));
                Assert.All(offBits, bit => Assert.False(Control.IsOn(data, axd, i, bit)));
                // Time stamps may repeat but must never go backwards.
                Assert.True(i == 0 || data.TimeData[i] >= data.TimeData[i - 1]);
            }
        }

        [Fact]
        public void Edges_NormalViewBySample_RealViewByElapsedTime()
        {
            // Over times 1000, 1010, 1500 and 1600, bit 0 reads 1, 1, 0, 1 and bit 1 reads 0, 0,
            // 1, 1.
            var data = new ScopeData { TimeData = { 1000, 1010, 1500, 1600 }, ReadIoData = { 0b01, 0b01, 0b10, 0b11 } };
            // When the last argument is true, positions are sample indices: bit 0 starts high at
            // 0, falls at index 2 and rises at 3. The repeated value at index 1 yields no edge.
            Assert.Equal(new[] { (0.0, true), (2.0, false), (3.0, true) }, Control.GetEdges(data, false, 0, true));
            // When it is false, positions are milliseconds from the first sample: bit 1 starts low
            // and rises at 1500 - 1000 = 500.
            Assert.Equal(new[] { (0.0, false), (500.0, true) }, Control.GetEdges(data, false, 1, false));
        }
    }
}
