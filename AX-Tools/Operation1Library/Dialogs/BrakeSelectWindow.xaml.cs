/*
 * A modal dialog asking whether to release or engage the brake. The caller sets the current state
 * with SetIsBreakSelect, shows the dialog, and reads GetIsRelease when DialogResult is true.
 */
using System.Windows;

namespace Operation1Library.Dialogs
{
    /// <summary>
    /// ブレーキ開放／作動の選択画面
    /// </summary>
    public partial class BrakeSelectWindow : Window
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BrakeSelectWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 現在のブレーキ状態を選択に反映する
        /// </summary>
        /// <param name="isBreakSelect">ブレーキ作動中ならtrue（開放を選んだ状態で開く）</param>
        public void SetIsBreakSelect(bool isBreakSelect)
        {
            releaseRadio.IsChecked = isBreakSelect;
            // The two radios are set to opposite values, so exactly one is checked when the dialog
            // opens.
            brakeRadio.IsChecked = !isBreakSelect;
        }

        /// <summary>
        /// ブレーキ開放を選んだかを取得する
        /// </summary>
        /// <returns>開放ならtrue、作動ならfalse</returns>
        public bool GetIsRelease()
        {
            // IsChecked is a nullable bool, so an unchecked or null state counts as engage.
            return releaseRadio.IsChecked == true;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
