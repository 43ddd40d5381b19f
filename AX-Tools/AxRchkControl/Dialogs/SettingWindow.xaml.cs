/*
 * A settings dialog whose OK button sets DialogResult to true, which closes the window and reports
 * acceptance when it was opened with ShowDialog.
 */
using System.Windows;
using System.Windows.Controls;

using System.Xml.Serialization;


namespace AxRchkControl.Dialogs
{
    /// <summary>
    /// SettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SettingWindow : Window
    {
        public SettingWindow()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
