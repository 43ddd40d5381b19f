/*
 * Carries one driver reply: the connection outcome, the raw text, and string and integer arrays
 * derived from it. The single-value constructor sizes both arrays to 1000 entries with the text in
 * slot 0. ExpandValuesIntoArray can later replace them with arrays sized by the count at the start
 * of a space-separated reply. GetGainSwitch decodes switch bits from the string passed to it, not
 * from Value.
 */
using System;
using System.IO.Ports;
using System.ComponentModel.Design;
using static System.IO.Ports.SerialPort;
using System.Security.AccessControl;
using System.Transactions;
using System.Security.Cryptography.X509Certificates;
using System.ComponentModel.Design.Serialization;

namespace ValrivelCommLibrary
{
    // 通信結果クラス
    public class ValrivelCommResult
    {

        public CONNECT_RESULT Result { get; }
        public string Value { get; }

        public string[] ArrayValue { get; private set; }

        public int[] ArrayValueInt { get; private set; }

        // 単一値を構成するコンストラクタ
        public ValrivelCommResult(CONNECT_RESULT result, string value)
        {
            this.Result  = result;
            this.Value   = value;

            // Fixed 1000-slot arrays let callers index them before any expansion. Only slot 0 is
            // filled, and ArrayValueInt[0] is set to 0 rather than a parsed value.
            this.ArrayValue = new string[1000];
            this.ArrayValueInt = new int[1000];

            this.ArrayValue[0] = value;
            this.ArrayValueInt[0] = 0;
         }

        // 配列を構成するコンストラクタ
        public ValrivelCommResult(CONNECT_RESULT result, string value, string[] arrayValue, int[] arrayValueInt)
        {
            this.Result  = result;
            this.Value   = value;
            this.ArrayValue = arrayValue;
            this.ArrayValueInt = arrayValueInt;

            Array.Copy(arrayValue, ArrayValue, arrayValue.Length);
            Array.Copy(arrayValueInt, ArrayValueInt, arrayValueInt.Length);
        }

        // 受信値からゲイン切替スイッチの値を取り出す
        public byte[] GetGainSwitch(string receiveValue) {

            // Needs at least 16 characters because hex digits are taken from positions 11–12 and
            // 14–15; shorter input returns null.
            if (receiveValue.Length < 16)
            {
                return null;
            }

            int SwDataCheck = 0x4FE;//1278(dec)

            receiveValue = receiveValue.Substring(11, 2) + receiveValue.Substring(14, 2);
            int byteBuf = Convert.ToInt32(receiveValue, 16); // 16進数

            // 0x4FE keeps bits 1–7 and 10. For digits forming "0412", bits 1, 4 and 10 survive.
            // BYTE0, built from bits 4, 3, 2 and 1, is 1001 = 9, and BYTE1, built from bits 10, 7,
            // 6 and 5, is 1000 = 8.
            byteBuf &= SwDataCheck;

            // BYTE0
            string gSwData0 = string.Empty;
            foreach (int j in new int[] { 1, 2, 3, 4 })
            {
                int bit = byteBuf >> j;
                bit &= 1;
                // Each new bit is prepended, so the highest listed bit ends up as the most
                // significant digit of the four-character binary string.
                gSwData0 = $"{bit}" + gSwData0;
            }

            // BYTE1
            string gSwData1 = string.Empty;
            foreach (int j in new int[] { 5, 6, 7, 10 })
            {
                gSwData1 = $"{byteBuf >> j & 1}" + gSwData1;
            }

            // 2進数byte値へ変換
            byte[] gSwData = { Convert.ToByte(gSwData0, 2), Convert.ToByte(gSwData1, 2) };

            return gSwData;
        }

        /// <summary>
        /// スペース区切りの応答値を解析して、
        /// 配列を作成する
        /// 読み取った波形のデータ数は先頭の値として与えられているので、
        /// その分を切り出す。
        /// </summary>
        public void ExpandValuesIntoArray()
        {
            // 値を切り出す
            var arrValue = Value.Split(' ');

            // 切り出した値が波形データ格納最小数以下の場合、リターン失敗
            if( arrValue.Length  <= 10 )
            {
                // At least 11 tokens are required; otherwise, or when the first token is not a
                // positive integer, the arrays from the constructor are kept.
                return;
            }

            // スペースで区切られた最初の値は、取得値が
            // 何個入っているかを表す。
            int count = 0;
            bool success = Int32.TryParse(arrValue[0], out count);
            // 失敗
            if( !success )
            {
                return;
            }

            // データ数が0個の場合は失敗
            if( count < 1 )
            {
                return;
            }

            // 値を格納する配列を作成
            ArrayValue = new string[count];
            // The arrays are sized by the declared count, not the token count. With count 12 but
            // only 10 values, the last two entries stay null in ArrayValue and 0 in ArrayValueInt.
            // Tokens beyond count are ignored.
            ArrayValueInt = new int[count];

            // 最初にarr[0]に個数を格納しているが、後は1からの値
            // なのでインデックスを1からスタートする。
            for(var index1=1; index1<=count && index1<arrValue.Length; index1++)
            {
                ArrayValue[index1-1] = arrValue[index1];
                int value;
                success = Int32.TryParse( ArrayValue[index1-1], out value );
                if( success )
                {
                    ArrayValueInt[index1-1] = value;
                }
                else
                {
                    // A token that is not an integer is kept as text in ArrayValue but stored as 0
                    // in ArrayValueInt.
                    ArrayValueInt[index1-1] = 0;
                }
            }
        }

    }
}
