/*
 * Dialog for changing a program's number and note. On OK it validates the typed number. It then
 * asks before overwriting an existing program, unless the number is unchanged. Only after that
 * does it expose the note and number and close with a true result.
 */
using System.Collections.Generic;
using System.Windows;

namespace VisualProgramControl.Dialogs
{
    /// <summary>
    /// プログラム番号・注釈の変更ダイアログ
    /// </summary>
    public partial class ProgramChangeDialog : Window
    {
        private readonly Program _program;
        private readonly object _selectPrg;
        private readonly List<int> _usedPrgNumbers;

        /// <summary>注釈</summary>
        public string InputNote { get; private set; }
        /// <summary>変更後のプログラム番号</summary>
        public int SelectPrgNumber { get; private set; }

        /// <param name="selectPrg">選択中のプログラム番号</param>
        /// <param name="note">選択中のプログラムの注釈</param>
        /// <param name="program">プログラム一覧</param>
        public ProgramChangeDialog(object selectPrg, string note, Program program)
        {
            InitializeComponent();

            _program = program;
            // Taken once here, so the overwrite check compares against the numbers as they stood
            // when the dialog opened.
            _usedPrgNumbers = ProgramDialogHelper.GetUsedPrgNumbers(program);
            _selectPrg = selectPrg;
            txtPrgNumber.Text = selectPrg?.ToString();
            txtNote.Text = note;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            if (!ProgramDialogHelper.TryGetPrgNumber(_program, txtPrgNumber.Text, out int number)) return;
            // Keeping the same number skips the overwrite prompt, because that number already
            // belongs to the program being edited. The comparison is done as text, so a selectPrg
            // of 5 matches an input of "5".
            if (number.ToString() != _selectPrg?.ToString() && !ProgramDialogHelper.ConfirmOverwrite(_program, _usedPrgNumbers, number)) return;

            InputNote = txtNote.Text;
            SelectPrgNumber = number;
            DialogResult = true;
        }
    }
}
