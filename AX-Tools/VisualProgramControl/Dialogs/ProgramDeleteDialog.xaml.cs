/*
 * Confirmation dialog that shows the number and note of the program to be deleted and closes with
 * a true result when OK is pressed.
 */
using System.Windows;

namespace VisualProgramControl.Dialogs
{
    /// <summary>
    /// プログラムの削除ダイアログ（削除するプログラムの確認）
    /// </summary>
    public partial class ProgramDeleteDialog : Window
    {
        /// <param name="selectPrg">削除するプログラム番号</param>
        /// <param name="note">削除するプログラムの注釈</param>
        public ProgramDeleteDialog(object selectPrg, string note)
        {
            InitializeComponent();

            lblPrgNumber.Content = selectPrg;
            lblNote.Content = note;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
