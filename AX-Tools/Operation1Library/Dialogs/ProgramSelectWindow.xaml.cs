/*
 * A dialog for entering an NC program number from 0 to 999. Each text change checks the input,
 * stores the last valid number, and enables OK only while the text is valid.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Operation1Library.Dialogs
{
    /// <summary>
    /// 運転するNCプログラムの番号を選ぶ画面
    /// </summary>
    public partial class ProgramSelectWindow : Window
    {
        /// <summary>
        /// プログラム番号の最大値
        /// </summary>
        private const int PRG_NUM_MAX = 999;

        /// <summary>
        /// 選択したプログラム番号
        /// </summary>
        private int _selectPrgNum;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ProgramSelectWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 選択したプログラム番号を取得する
        /// </summary>
        /// <returns>プログラム番号</returns>
        public int GetSelectPrgNum()
        {
            return _selectPrgNum;
        }

        /// <summary>
        /// 入力が 0～999 の整数のときだけOKを押せるようにする
        /// </summary>
        private void PrgNum_TextChanged(object sender, TextChangedEventArgs e)
        {
            // NumberStyles.None allows digits only. "-1", " 5" and "1,000" are rejected, "0999" is
            // read as 999, and numbers beyond the int range fail TryParse.
            bool valid = int.TryParse(prgNum.Text, NumberStyles.None, CultureInfo.InvariantCulture, out int num) && num <= PRG_NUM_MAX;
            if (valid)
            {
                // Invalid text keeps the previous number, but OK stays disabled.
                _selectPrgNum = num;
            }
            // TextChanged can be raised while the XAML is still loading, before btnOK exists.
            if (btnOK != null)
            {
                btnOK.IsEnabled = valid;
            }
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
