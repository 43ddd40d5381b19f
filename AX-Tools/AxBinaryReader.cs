/*
 * A BinaryReader whose ReadString accepts two length-prefixed string layouts. It first tries the
 * standard 7-bit-encoded length read and keeps that result when it holds no control characters.
 * Otherwise, or when that read hits the end of the stream, it rewinds and reads a one-byte length,
 * or 0xFF followed by a two-byte little-endian length, then decodes those bytes with the stored
 * encoding.
 */
using System.IO;
using System.Text;

namespace AX_Tools
{
    /// <summary>
    /// バイナリ読み込みで使用する文字列読み込みを可変長に対応する
    /// </summary>
    internal class AxBinaryReader : BinaryReader
    {
        /// <summary>
        /// Kept separately because the fallback decodes raw bytes itself; the one-argument
        /// constructor matches BinaryReader's own UTF-8 default.
        /// </summary>
        private Encoding encoding;

        /// <summary >
        /// 指定したStreamを入力ストリームをして、UTF-8エンコードで初期化する。 
        /// </summary >
        /// <param name ="input"></param >
        public AxBinaryReader(Stream input) :
            base(input)
        {
            this.encoding = System.Text.Encoding.UTF8;
        }

        public AxBinaryReader(Stream input, Encoding encoding) :
            base(input, encoding)
        {
            this.encoding = encoding;
        }

        public AxBinaryReader(Stream input, Encoding encoding, bool leaveOpen) :
            base(input, encoding, leaveOpen)
        {
            this.encoding = encoding;
        }

        /// <summary >
        /// System.IO.BinaryReader.ReadString()をオーバーライドしたもの。
        /// 先頭バイトが255ならば次の2Bを長さとして可変長に対応する。 
        /// </summary >
        /// <returns ></returns >
        public override string ReadString()
        {
            // Start of the length prefix, so both fallbacks can rewind and reread it.
            long pos = this.BaseStream.Position;
            long length = this.BaseStream.Length;

            try
            {
                //文字列の後に制御文字があると、BinaryReaderは制御文字が現れるまで読み込んでしまう
                string str = base.ReadString();
                // 表示可能な文字かどうかを判定
                if (IsDisplayableString(str))
                {
                    return str;
                }

                this.BaseStream.Seek(pos, SeekOrigin.Begin);

                byte firstByte = this.ReadByte();
                int strLength = firstByte;
                // 先頭バイトが 255 ならば、次の2Bを長さとして可変長に対応させる
                if (firstByte == 0xff)
                {
                    // Example: bytes FF 2C 01 give 0x2C + (0x01 << 8) = 44 + 256 = 300 bytes to
                    // read, while a first byte of 0x05 gives 5 bytes.
                    byte lengthPart1 = this.ReadByte();
                    byte lengthPart2 = this.ReadByte();
                    strLength = (int)(lengthPart1 + (lengthPart2 << 8));
                }
                byte[] bytes = this.ReadBytes(strLength);
                return this.encoding.GetString(bytes);
            }
            catch (EndOfStreamException)
            {
                // Reached when the standard read decodes a length running past the end of the
                // stream; the same custom read is then done from the saved position.
                this.BaseStream.Seek(pos, SeekOrigin.Begin);

                byte firstByte = this.ReadByte();
                int strLength = firstByte;
                // 先頭バイトが 255 ならば、次の2Bを長さとして可変長に対応させる
                if (firstByte == 0xff)
                {
                    byte lengthPart1 = this.ReadByte();
                    byte lengthPart2 = this.ReadByte();
                    strLength = (int)(lengthPart1 + (lengthPart2 << 8));
                }
                byte[] bytes = this.ReadBytes(strLength);
                return this.encoding.GetString(bytes);
            }
        }

        private bool IsDisplayableString(string input)
        {
            string str = input;
            for (int i = 0; i < str.Length; i++)
            {
                // Any control character, such as NUL or a newline, marks the standard read as
                // misread.
                if (char.IsControl(str[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
