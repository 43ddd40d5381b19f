/*
 * Parses one line of I/O monitor output into time, input, output and pulse values, and packs the
 * input and output bits into a single bit field. The one-argument constructor reads
 * space-separated fields and builds the 32-bit ReadData. The two-argument constructor reads
 * comma-separated fields and builds the 36-bit ReadAxdData, setting the other packed value to its
 * type's MaxValue. Both report the outcome in DataResult: COM_ERR for null or empty text, ABNORMAL
 * for a lone "*", DATA_ERR for fewer than four fields or any parse exception, otherwise SUCCESS.
 * Properties not reached before an early return stay zero.
 */
using System;
using System.IO.Ports;
using System.ComponentModel.Design;
using static System.IO.Ports.SerialPort;
using System.Security.AccessControl;
using System.Transactions;
using System.Security.Cryptography.X509Certificates;
using System.ComponentModel.Design.Serialization;
using System.Runtime.InteropServices;

namespace ValrivelCommLibrary
{
    // L81_IOモニタ情報結果
    public class IoMonitorData
    {
        /// <summary>
        /// Outcome of parsing. The numeric properties are only meaningful when it is SUCCESS, since
        /// a parse exception can leave some of them set and others zero.
        /// </summary>
        public IO_MONITOR_DATA_RESULT DataResult{get;}
        public UInt32 Time{get;}
        public UInt32 In{get;}
        public UInt32 Out{get;}

        public UInt32 Pls{get;}

        /// <summary>
        /// Non-AXD packing: 14 input bits in bits 0–13 and 18 output bits in bits 14–31.
        /// </summary>
        public UInt32 ReadData{get;}

        /// <summary>
        /// AXD packing: 17 input bits in bits 0–16 and 19 output bits in bits 17–35.
        /// </summary>
        public UInt64 ReadAxdData{get;}

        // コンストラクタ
        public IoMonitorData(string ioData)
        {
            // データ無効
            if(ioData== null || ioData.Length < 1)
            {
                DataResult = IO_MONITOR_DATA_RESULT.COM_ERR;
                return ;
            }

            // 異常レスポンス
            if( ioData == "*")
            {
                DataResult = IO_MONITOR_DATA_RESULT.ABNORMAL;
                return ;
            }

            // "L81?L* 22538454 2782D3FF (1E1A10)" 理論値
            // "L81?L* 22538344 2FC2F3FF (1E14E4)" 実物　Pulseが違う！
            string[] cols = ioData.Split(' ');

            // 列数が期待に合わない(列数不足)
            if( cols.Length < 4)
            {
                DataResult = IO_MONITOR_DATA_RESULT.DATA_ERR;
                return ;
            }

            // SUCCESS is set before parsing so that any exception below overwrites it with
            // DATA_ERR. Time is read as decimal, and In and Out as hexadecimal.
            DataResult = IO_MONITOR_DATA_RESULT.SUCCESS;
            try
            {
                Time    = Convert.ToUInt32(cols[0]);
                In      = Convert.ToUInt32(cols[1], 16);

                // 必要な情報は下位14bit
                In      = In & 0b0011_1111_1111_1111; 

                // After masking, Out keeps bits 0–15 and moves bits 29–30 down by 13 to bits
                // 16–17; for example, 0x60001234 becomes 0x1234 | 0x30000 = 0x31234.
                Out     = Convert.ToUInt32(cols[2], 16);

                // 必要な情報は下位16bitとbit29～30なので、bit29～30を切り出してbit16～17へ移動する
                Out     = (Out & 0b0000_0000_0000_0000_1111_1111_1111_1111) |
                        ((Out & 0b0110_0000_0000_0000_0000_0000_0000_0000) >> 13);

                if( cols.Length > 3 )
                {
                    int pls = Convert.ToInt32(cols[3], 10);
                    Pls = (UInt32)pls;
                }
                else
                {
                    Pls = 0;
                }

                // In fits in 14 bits and Out in 18, so shifting Out by 14 fills exactly 32 bits;
                // In 0x0005 with Out 0x31234 gives 0xC48D0005.
                ReadData = (UInt32)(In | (Out << 14));

                // Marks the AXD packing as not produced by this constructor.
                ReadAxdData = UInt64.MaxValue;
            }
            // 数値に変換できない。
            catch(FormatException)
            {
                DataResult = IO_MONITOR_DATA_RESULT.DATA_ERR;
            }
            // 数値型に入りきらない。
            catch(OverflowException)
            {
                DataResult = IO_MONITOR_DATA_RESULT.DATA_ERR;
            }
            catch( Exception )
            {
                DataResult = IO_MONITOR_DATA_RESULT.DATA_ERR;
                Console.WriteLine("フォーマットが想定外です。");
            }
        }
        // コンストラクタ
        public IoMonitorData(string ioData, bool isAxd)
        {
            // データ無効
            if(ioData== null || ioData.Length < 1)
            {
                DataResult = IO_MONITOR_DATA_RESULT.COM_ERR;
                return ;
            }

            // 異常レスポンス
            if( ioData == "*")
            {
                DataResult = IO_MONITOR_DATA_RESULT.ABNORMAL;
                return ;
            }

            try
            {
                // 送られてくるデータから、(，)でデータをsplit()で切り出す。
                string[] cols = ioData.Split(',');

                // 列数が期待に合わない(列数不足)
                if( cols.Length < 4)
                {
                    DataResult = IO_MONITOR_DATA_RESULT.DATA_ERR;
                    return ;
                }

                // 数値に変換
                Time    = Convert.ToUInt32(cols[0]);
                In      = Convert.ToUInt32(cols[1], 16);
                Out     = Convert.ToUInt32(cols[2], 16);
                var pls = Convert.ToUInt32(cols[3], 10);
                Pls     = pls;

                // Marks the non-AXD packing as not produced here; this constructor fills
                // ReadAxdData instead.
                ReadData = UInt32.MaxValue;

                UInt64 i1;

                // 入力ビットはb31～b29までの３ビットしかない
                // これを14bitの位置の３ビット分に移動
                i1 = (In >> 29 << 14);


                UInt64 i2;

                // 出力ビットはb31の１ビットしかない
                // これを18bitの位置に移動
                i2 = (Out >> 31 << 18);

                // The input part is In bits 0–13, plus In bits 29–31 moved to 14–16. The output
                // part is Out bits 0–17 plus Out bit 31 at 18, shifted up by 17. For In 0xE0000001
                // and Out 0x80000002 the parts are 0x1C001 and 0x40002 << 17 = 0x800040000, so
                // ReadAxdData is 0x80005C001. i2 is UInt64, so the shift does not lose the top
                // bits.
                ReadAxdData = (i2 | (Out & 0x3FFFF)) << 17 | (i1 | (In & 0x3FFF));

                // SUCCESS is set only after every field has parsed, so a thrown exception leaves
                // DATA_ERR.
                DataResult = IO_MONITOR_DATA_RESULT.SUCCESS;
            }
            // 数値に変換できない。
            catch(FormatException)
            {
                DataResult = IO_MONITOR_DATA_RESULT.DATA_ERR;
                Console.WriteLine("入力文字列は数字文字列ではありません。");
            }
            // UInt32に入りきらない。
            catch(OverflowException)
            {
                DataResult = IO_MONITOR_DATA_RESULT.DATA_ERR;
                Console.WriteLine("数はUInt32に収まりません。");
            }
            catch( Exception )
            {
                DataResult = IO_MONITOR_DATA_RESULT.DATA_ERR;
                Console.WriteLine("フォーマットが想定外です。");
            }
        }

    }
}
