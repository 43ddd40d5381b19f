/*
 * Converts between the editor's block list and NC text in both directions. ToNcCode sorts the
 * items by N number and writes one N-prefixed statement per item, filling each format's {n}
 * placeholders from the item's values. FromNcCode splits the text into statements and matches each
 * one against the single-block definitions, then the combination definitions, using the
 * definitions' match and replace patterns. It then moves loops ahead of their contents for
 * display. VisualBlockItem is the record both directions exchange. A single statement that matches
 * nothing makes the whole read return null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using VisualProgramControl.XML;

namespace VisualProgramControl.Models
{
    /// <summary>
    /// ビジュアルプログラムの1ブロック分のNC変換情報
    /// </summary>
    public class VisualBlockItem
    {
        /// <summary>ブロック番号（合成ブロックは"|"区切り、ループは"-"）</summary>
        public string BlockNo { get; set; }
        /// <summary>NCコードの書式（合成ブロックは単一ブロック毎）</summary>
        public List<string> NcCodeList { get; set; } = new List<string>();
        /// <summary>設定値</summary>
        public string[] Values { get; set; } = new string[0];
        /// <summary>ループブロックか</summary>
        public bool IsLoop { get; set; }
        /// <summary>N番号（ループブロックはループ終端の番号）</summary>
        public int BlkNum { get; set; }
        /// <summary>ループの戻り先のN番号</summary>
        public int JumpBlkNo { get; set; }
    }

    /// <summary>
    /// ビジュアルプログラムのブロックとNCコードの相互変換
    /// </summary>
    /// <remarks>
    /// 1ブロック＝1行「N(番号)(コード);」。コードはブロック定義(nc_code)に設定値を埋めたもの、
    /// 合成ブロックは単一ブロックのコードを続けたもの。ループは終端の行に「J(戻り先)L(回数)」。
    /// NCコードからの読込はブロック定義の nc_code_match で照合し、nc_code_replace で設定値を取り出す。
    /// </remarks>
    public static class VisualNcConverter
    {
        /// <summary>ビジュアルプログラムの終端</summary>
        public const string VISUAL_END = "N987M30;";

        /// <summary>
        /// Captures the N number and the code up to the next semicolon; any text outside such
        /// statements is skipped.
        /// </summary>
        private static readonly Regex StatementRegex = new Regex(@"N(\d+)([^;]*);");
        /// <summary>
        /// Matches placeholders such as {0} or {12}; used to count how many values a format
        /// consumes.
        /// </summary>
        private static readonly Regex PlaceHolderRegex = new Regex(@"\{(\d+)\}");

        /// <summary>
        /// ブロックをNCコードに変換する（N番号順）
        /// </summary>
        public static string ToNcCode(IEnumerable<VisualBlockItem> items, bool isAddLast)
        {
            var sb = new StringBuilder();
            // Ordering by BlkNum rather than list order puts a loop, whose BlkNum is its end
            // number, after the blocks it repeats.
            foreach (var item in items.OrderBy(x => x.BlkNum))
            {
                sb.Append($"N{item.BlkNum}{FormatBlock(item)};");
            }
            if (isAddLast)
            {
                sb.Append(VISUAL_END);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 1ブロックのコード（N番号と";"を除く）
        /// </summary>
        public static string FormatBlock(VisualBlockItem item)
        {
            if (item.NcCodeList == null || item.NcCodeList.Count == 0) return string.Empty;

            if (item.IsLoop)
            {
                // A loop format takes JumpBlkNo as {0} and the first value as {1}; e.g. a format
                // "J{0}L{1}" with JumpBlkNo 3 and Values {"5"} gives "J3L5".
                return string.Format(item.NcCodeList[0], item.JumpBlkNo, GetValue(item.Values, 0));
            }

            var sb = new StringBuilder();
            int offset = 0;
            foreach (var ncCode in item.NcCodeList)
            {
                int count = GetValueCount(ncCode);
                // Values are consumed in sequence across the combined formats. With formats
                // "G{0}X{1}" and "F{0}" and values {a, b, c}, the first format takes a and b and
                // the second takes c. Indexes past the array become empty strings.
                var args = Enumerable.Range(offset, count).Select(i => (object)GetValue(item.Values, i)).ToArray();
                sb.Append(string.Format(ncCode, args));
                offset += count;
            }
            return sb.ToString();
        }

        /// <summary>
        /// NCコードの書式が使う設定値の数
        /// </summary>
        public static int GetValueCount(string ncCode)
        {
            // The count is the highest placeholder index plus one, not the number of placeholders.
            // So "A{0}B{2}" gives 3, "A{0}A{0}" gives 1, and no placeholders or a null format give
            // 0.
            return PlaceHolderRegex.Matches(ncCode ?? string.Empty).Select(m => int.Parse(m.Groups[1].Value) + 1).DefaultIfEmpty(0).Max();
        }

        /// <summary>
        /// NCコードをブロックに変換する（ブロック配置エリアの並び：ループはループ内の先頭ブロックの前）
        /// </summary>
        /// <returns>どのブロック定義にも合わない行があれば null（行を失わないよう、NCプログラムのまま扱う）</returns>
        public static List<VisualBlockItem> FromNcCode(string ncCode, XMLVisualProgramInfo blockInfo, XMLVisualCombinationBlock combinationInfo)
        {
            var items = new List<VisualBlockItem>();
            foreach (Match m in StatementRegex.Matches(ncCode ?? string.Empty))
            {
                // The end marker is compared as a whole statement; reading stops there and
                // anything after it is ignored.
                if (m.Value == VISUAL_END) break;

                var item = ParseBlock(m.Groups[2].Value, blockInfo, combinationInfo);
                // One unrecognised statement discards every block parsed so far.
                if (item == null) return null;

                // A digit run too large for int makes int.Parse throw here.
                item.BlkNum = int.Parse(m.Groups[1].Value);
                items.Add(item);
            }

            // Each loop moves from its end position to just before the first block whose N number
            // is at least the loop's jump target, or to the end if there is none. For example, N1,
            // N2, N3 followed by a loop at N4 jumping to 2 becomes N1, loop, N2, N3. ToList takes
            // a snapshot because the list is modified inside the loop.
            foreach (var loop in items.Where(x => x.IsLoop).ToList())
            {
                items.Remove(loop);
                int index = items.FindIndex(x => loop.JumpBlkNo <= x.BlkNum);
                items.Insert(index < 0 ? items.Count : index, loop);
            }
            return items;
        }

        /// <summary>
        /// 1行のコードからブロックを求める（単一ブロック、合成ブロックの順に照合）
        /// </summary>
        private static VisualBlockItem ParseBlock(string code, XMLVisualProgramInfo blockInfo, XMLVisualCombinationBlock combinationInfo)
        {
            // Single blocks are tried in definition order and the first pattern that covers the
            // entire code wins, so definition order decides between overlapping patterns.
            foreach (var block in blockInfo?.Blocks ?? new List<XmlVisualProgram>())
            {
                var values = MatchBlock(block, code, 0, out int end);
                // A match that stops short of the end of the code is rejected, which leaves longer
                // statements to the combination search.
                if (values == null || end != code.Length) continue;

                var item = new VisualBlockItem { BlockNo = block.BlockNo, NcCodeList = new List<string> { block.NcCode } };
                if (block.BlockNo == ConstDefinition.LOOP_BLOCK)
                {
                    item.IsLoop = true;
                    // For the loop block, the first extracted value is the jump target and the
                    // remaining values become the settings.
                    item.JumpBlkNo = int.Parse(values[0]);
                    item.Values = values.Skip(1).ToArray();
                }
                else
                {
                    item.Values = values;
                }
                return item;
            }

            foreach (var combination in combinationInfo?.CombinationBlocks ?? new List<XmlCombinationBlock>())
            {
                // A combination lists its single block numbers separated by SPLIT_VALUE; a
                // combination that names an undefined block is skipped.
                var blocks = combination.SingleBlockNo.Split(ConstDefinition.SPLIT_VALUE)
                                        .Select(no => blockInfo?.Blocks.FirstOrDefault(x => x.BlockNo == no)).ToList();
                if (blocks.Any(x => x == null)) continue;

                var values = new List<string>();
                int pos = 0;
                foreach (var block in blocks)
                {
                    // Each part must match exactly where the previous part ended, because
                    // MatchBlock anchors with \G; pos carries the end position forward.
                    var blockValues = MatchBlock(block, code, pos, out pos);
                    if (blockValues == null)
                    {
                        values = null;
                        break;
                    }
                    values.AddRange(blockValues);
                }
                // Success needs every part to match and the parts together to cover the whole
                // code.
                if (values == null || pos != code.Length) continue;

                return new VisualBlockItem
                {
                    BlockNo = combination.SingleBlockNo,
                    NcCodeList = blocks.Select(x => x.NcCode).ToList(),
                    Values = values.ToArray()
                };
            }
            return null;
        }

        /// <summary>
        /// start の位置からブロック定義のコードに合うか照合し、合えば設定値を返す
        /// </summary>
        private static string[] MatchBlock(XmlVisualProgram block, string code, int start, out int end)
        {
            end = start;
            if (string.IsNullOrEmpty(block.NcCodeMatch)) return null;

            // \G pins the match to start so the pattern cannot skip ahead, and the non-capturing
            // group keeps alternations in the definition pattern inside the anchor.
            var m = new Regex(@"\G(?:" + block.NcCodeMatch + ")").Match(code, start);
            if (!m.Success) return null;

            end = m.Index + m.Length;
            if (string.IsNullOrEmpty(block.NcCodeReplace)) return new string[0];
            // The replace template turns captured groups into a SPLIT_VALUE-separated list, e.g.
            // $1 and $2 joined by the separator give two values. An empty template means the block
            // has no values.
            return m.Result(block.NcCodeReplace).Split(ConstDefinition.SPLIT_VALUE);
        }

        private static string GetValue(string[] values, int index)
        {
            // Null arrays and indexes past the end yield an empty string instead of throwing.
            return (values != null && index < values.Length) ? values[index] : string.Empty;
        }
    }
}
