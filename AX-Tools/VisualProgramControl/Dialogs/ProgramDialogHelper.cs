/*
 * Validation and confirmation shared by the new, change and copy dialogs. Each dialog snapshots
 * the used numbers with GetUsedPrgNumbers in its constructor. On OK it calls TryGetPrgNumber, then
 * ConfirmOverwrite and, where relevant, ConfirmDeleteExcess, returning at the first false. Every
 * warning and prompt uses localized text from the program's resource, with the application name as
 * caption.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace VisualProgramControl.Dialogs
{
    /// <summary>
    /// プログラムの新規・変更・コピーダイアログの共通処理
    /// </summary>
    internal static class ProgramDialogHelper
    {
        /// <summary>
        /// 使用中のプログラム番号（ダイアログ表示前に取得する：ProgramDictionary は編集中の値を確定させるためフォーカスを移す）
        /// </summary>
        public static List<int> GetUsedPrgNumbers(Program program)
        {
            return program.ProgramDictionary.Keys.ToList();
        }

        /// <summary>
        /// 空いている最初のプログラム番号
        /// </summary>
        public static int GetFreePrgNumber(List<int> used)
        {
            // Scans 0 through MAX_PROGRAM_NO for the first number missing from the list; e.g. used
            // {0, 1, 3} gives 2. When every number is taken, FirstOrDefault returns 0, which is in
            // use, so OK then leads to the overwrite prompt.
            return Enumerable.Range(0, ConstDefinition.MAX_PROGRAM_NO + 1).FirstOrDefault(x => !used.Contains(x));
        }

        /// <summary>
        /// プログラム番号（0～999）を取得する。範囲外はメッセージを出す
        /// </summary>
        public static bool TryGetPrgNumber(Program program, string text, out int number)
        {
            // Non-numeric text, negative values and values above MAX_PROGRAM_NO all fall through
            // to the warning. In that case number holds the parsed value or 0, and callers return
            // without using it.
            if (int.TryParse(text, out number) && 0 <= number && number <= ConstDefinition.MAX_PROGRAM_NO)
            {
                return true;
            }

            MessageBox.Show(string.Format(program.Resource.getLanguage("RES_ID_PROGRAM_NO_RANGE_MESSAGE"), ConstDefinition.MAX_PROGRAM_NO),
                            program.Resource.getLanguage("RES_ID_APPNAME"), MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        /// <summary>
        /// 既にあるプログラム番号なら上書きを確認する
        /// </summary>
        public static bool ConfirmOverwrite(Program program, List<int> used, int number)
        {
            // A free number passes without any prompt.
            if (!used.Contains(number)) return true;

            return Confirm(program, string.Format(program.Resource.getLanguage("RES_ID_PROGRAM_OVERWRITE_MESSAGE"), number));
        }

        /// <summary>
        /// 選択中のビジュアルプログラムのブロック番号90超を削除してよいか確認する
        /// </summary>
        public static bool ConfirmDeleteExcess(Program program, object selectPrg, bool isOver)
        {
            if (!isOver) return true;

            return Confirm(program, string.Format(program.Resource.getLanguage("RES_ID_VISUALPROGRAM_DELETE_EXCESS_MESSAGE"), selectPrg));
        }

        private static bool Confirm(Program program, string message)
        {
            // Only a Yes answer confirms; No returns false and the calling dialog stays open.
            return MessageBox.Show(message, program.Resource.getLanguage("RES_ID_APPNAME"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
        }
    }
}
