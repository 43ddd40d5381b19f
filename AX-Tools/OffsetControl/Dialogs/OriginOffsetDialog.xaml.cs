/*
 * A modal WPF window that shows a passed-in value in CurrentPos and lets the user choose how the
 * offset is set; the caller reads IsCurrentPos after ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Controls;


namespace OffsetControl.Dialogs
{
    /// <summary>
    /// 原点Offset設定ダイアログ
    /// </summary>
    public partial class OriginOffsetDialog : Window
    {
        // 現在位置が選択されているか
        public bool IsCurrentPos { get; private set; }

        // コンストラクタ
        public OriginOffsetDialog()
        {
            InitializeComponent();
        }

        // コンストラクタ
        public OriginOffsetDialog(string currentPos) : this()
        {
            CurrentPos.Text = currentPos;
        }



        // OKボタンが押下された場合
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // IsCurrentPos becomes true whenever PosSet is not checked, including when IsChecked
            // is null.
            if(PosSet.IsChecked == true)
            {
                IsCurrentPos = false;
            }
            else
            {
                IsCurrentPos = true;
            }
            
            // Setting DialogResult closes the window and makes ShowDialog return true; Cancel's
            // plain Close leaves it not true.
            DialogResult = true;
        }

        // キャンセルボタンが押下された場合。
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
