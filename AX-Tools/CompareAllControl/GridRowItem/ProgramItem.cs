/*
 * Holds one program row and compares the driver program with the edit-screen program. Each setter
 * reads a type label and NC code from the given Control according to its concrete type. It then
 * removes CR and LF and prefixes "O", the row No and ";". CompareProgram then sets IsMatch by
 * plain string equality of the two codes. The tuples keep the Control and mode that were passed
 * in, with an empty first element.
 */
using System.Text.RegularExpressions;
using System.Windows.Controls;

using ResourceManager;

namespace CompareAllControl.GridRowItem
{
    /// <summary>
    /// プログラム情報項目クラス
    /// </summary>
    public class ProgramItem : BaseGridItem
    {
        readonly ResourceManager.ResourceManager _resource;

        /// <summary>
        /// ドライバのプログラムの値（種類, プログラム, 編集種類）
        /// </summary>
        public (string, Control, string) DriverProgramTupple { get; private set; }
        /// <summary>
        /// 編集画面のプログラムの値（種類, プログラム, 編集種類）
        /// </summary>
        public (string, Control, string) EditProgramTupple { get; private set; }
        /// <summary>
        /// ドライバの種類
        /// </summary>
        public string DriverPrgType { get; private set; }
        /// <summary>
        /// ドライバのプログラムの値
        /// </summary>
        public string DriverCode { get; private set; }
        /// <summary>
        /// 編集画面の種類
        /// </summary>
        public string EditPrgType { get; private set; }
        /// <summary>
        /// 編集画面のプログラムの値
        /// </summary>
        public string EditCode { get; private set; }
        /// <summary>
        /// チェックボックス状態
        /// </summary>
        public bool? IsCopyTarget { get; set; }

        /// <summary>
        /// NCプログラム先頭文字
        /// </summary>
        readonly string NCProgramStart = "O";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="resource">リソースファイル</param>
        /// <param name="no">No.</param>
        public ProgramItem(ResourceManager.ResourceManager resource, string no) : base(no)
        {
            // Both sides start as empty strings, so comparing before either setter runs gives a
            // match. If only one setter has run, the result is a mismatch.
            _resource = resource;
            DriverPrgType = string.Empty;
            DriverCode = string.Empty;
            EditPrgType = string.Empty;
            EditCode = string.Empty;
            IsCopyTarget = false;
        }

        /// <summary>
        /// プログラム情報を設定する処理
        /// </summary>
        /// <param name="prg">プログラム情報</param>
        /// <param name="mode">プログラムモード</param>
        public void SetDriverData(Control prg, string mode)
        {
            var prgInfo = GetProgramData(prg);
            DriverPrgType = prgInfo.Item1;
            // For example, with No "3", code "G01\r\nX10\r\n" becomes "O3;G01X10". Line breaks
            // therefore never affect the comparison.
            DriverCode = GetNCProgram(Regex.Replace(prgInfo.Item2, "\r|\n", string.Empty));

            // The first element is an empty string, not the type label stored in DriverPrgType.
            DriverProgramTupple = (string.Empty, prg, mode);
        }

        /// <summary>
        /// 編集画面のプログラム情報を設定する処理
        /// </summary>
        /// <param name="prg">プログラム情報</param>
        /// <param name="mode">プログラムモード</param>
        public void SetEditData(Control prg, string mode)
        {
            var prgInfo = GetProgramData(prg);
            EditPrgType = prgInfo.Item1;
            EditCode = GetNCProgram(Regex.Replace(prgInfo.Item2, "\r|\n", string.Empty));

            // The first element is an empty string, not the type label stored in EditPrgType.
            EditProgramTupple = (string.Empty, prg, mode);
        }

        /// <summary>
        /// プログラムを比較する処理
        /// </summary>
        public void CompareProgram()
        {
            CompareData(DriverCode, EditCode);
        }

        /// <summary>
        /// ドライバのプログラムの値または編集画面のプログラムの値を、
        /// 先頭に「O」「No.」「;」をつけたNCプログラム形式に変換する処理
        /// </summary>
        /// <param name="ncCode">ドライバのプログラムの値または編集画面のプログラムの値</param>
        /// <returns>NCプログラム形式変換後のドライバのプログラムの値または編集画面のプログラムの値</returns>
        private string GetNCProgram(string ncCode)
        {
            // The row's No is inserted as it is, so both sides share the same prefix and only the
            // program code decides the comparison.
            return $"{NCProgramStart}{No};{ncCode}";
        }

        /// <summary>
        /// プログラム情報を取得する処理
        /// </summary>
        /// <param name="prg">プログラム情報</param>
        /// <returns>プログラム情報</returns>
        private (string, string) GetProgramData(Control prg)
        {
            string? prgType = string.Empty;
            string ncCode = string.Empty;
            // A Control that matches none of these cases yields an empty type and empty code.
            // After GetNCProgram the code is just "O{No};", so two such controls compare as equal.
            switch(prg)
            {
                case VisualProgramControl.VisualProgram vp:
                    prgType = _resource.getLanguage("RES_ID_PROGRAM_VISUALPROGRAM");
                    ncCode = vp.ConvertToNcCode(true);
                    break;
                case VisualProgramControl.NCProgramControl ncp:
                    prgType = _resource.getLanguage("RES_ID_PROGRAM_NCPROGRAM");
                    // This case reads its code through CopyNcCode instead of ConvertToNcCode.
                    ncCode = ncp.CopyNcCode();
                    break;
                case VisualProgramControl.TableProgramControl tp:
                    prgType = _resource.getLanguage("RES_ID_PROGRAM_TABLEPROGRAM");
                    ncCode = tp.ConvertToNcCode(true);
                    break;
                case VisualProgramControl.SegmentProgramControl sp:
                    prgType = _resource.getLanguage("RES_ID_PROGRAM_SPLITPROGRAM");
                    ncCode = sp.ConvertToNcCode(true);
                    break;
            }

            return (prgType!, ncCode);
        }
    }
}
