/*
 * Dialog for copying a program to another number. The source number is shown as a label, and the
 * number box starts at the first free number. On OK the number must be in range, and a used number
 * needs overwrite confirmation. If the source visual program has blocks beyond 90, the user must
 * also agree to their removal. Only then are the note and number exposed and the dialog closed
 * with a true result.
 */
using System.Collections.Generic;
using System.Windows;

namespace VisualProgramControl.Dialogs
{
    /// <summary>
    /// プログラムのコピーダイアログ
    /// </summary>
    public partial class ProgramCopyDialog : Window
    {
        private readonly Program _program;
        private readonly object _selectPrg;
        private readonly List<int> _usedPrgNumbers;
        private readonly bool _isOver;

        /// <summary>コピー先の注釈</summary>
        public string InputNote { get; private set; }
        /// <summary>コピー先のプログラム番号</summary>
        public int SelectPrgNumber { get; private set; }

        /// <param name="selectPrg">コピー元のプログラム番号</param>
        /// <param name="note">コピー元の注釈</param>
        /// <param name="program">プログラム一覧</param>
        /// <param name="isOver">コピー元のビジュアルプログラムにブロック番号90超があるか</param>
        public ProgramCopyDialog(object selectPrg, string note, Program program, bool isOver)
        {
            InitializeComponent();

            _program = program;
            _usedPrgNumbers = ProgramDialogHelper.GetUsedPrgNumbers(program);
            _selectPrg = selectPrg;
            _isOver = isOver;
            lblSource.Content = selectPrg;
            txtPrgNumber.Text = ProgramDialogHelper.GetFreePrgNumber(_usedPrgNumbers).ToString();
            txtNote.Text = note;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            if (!ProgramDialogHelper.TryGetPrgNumber(_program, txtPrgNumber.Text, out int number)) return;
            // Unlike the change dialog, every used number triggers the prompt, including the
            // source's own number.
            if (!ProgramDialogHelper.ConfirmOverwrite(_program, _usedPrgNumbers, number)) return;
            // Asked last, so the prompt appears only after the number checks pass; answering No
            // leaves the dialog open.
            if (!ProgramDialogHelper.ConfirmDeleteExcess(_program, _selectPrg, _isOver)) return;

            InputNote = txtNote.Text;
            SelectPrgNumber = number;
            DialogResult = true;
        }
    }
}
