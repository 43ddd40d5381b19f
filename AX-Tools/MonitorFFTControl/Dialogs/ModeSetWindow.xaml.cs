/*
 * Asks the user for one mode choice; GetMode reads the TestMode checkbox after OK sets
 * DialogResult.
 */
using System.Windows;


namespace MonitorFFTControl.Dialogs
{
	/// <summary>
	/// ModeSetWindow.xaml の相互作用ロジック
	/// </summary>
    public partial class ModeSetWindow : Window
    {
        public ModeSetWindow()
        {
            InitializeComponent();
        }

        #region ＯＫ処理
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
        #endregion

		/// <summary>
		/// Returns true when the TestMode box is checked.
		/// </summary>
		public bool GetMode()
		{
			return this.TestMode.IsChecked.Value;
		}
	}
}
