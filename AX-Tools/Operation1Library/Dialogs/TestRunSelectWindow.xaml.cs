/*
 * Modal dialog for choosing between a temporary and a permanent test-run setting. The caller
 * builds it with a resource manager for the localized texts, shows it, and after OK reads the
 * choice through GetIsTempCheck.
 */
using System.Windows;

namespace Operation1Library.Dialogs
{
    /// <summary>
    /// 試運転設定の選択画面（一時設定／常時設定）
    /// </summary>
    public partial class TestRunSelectWindow : Window
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="resource">リソース管理クラス</param>
        /// <param name="isAxd">AXDならtrue（安全入力の注意を出す）</param>
        public TestRunSelectWindow(ResourceManager.ResourceManager resource, bool isAxd)
        {
            InitializeComponent();
            Title = resource.getLanguage("RES_ID_TEST_RUN_SELECT_TITLE");
            tempText.Text = resource.getLanguage("RES_ID_TEST_RUN_SELECT_TEMP");
            permanentText.Text = resource.getLanguage("RES_ID_TEST_RUN_SELECT_PERMANENT");
            // For AXD drivers the localized safety-input note is made visible. Otherwise axdNote
            // keeps the visibility set in XAML.
            if (isAxd)
            {
                axdNote.Text = resource.getLanguage("RES_ID_TEST_RUN_SELECT_AXD_NOTE");
                axdNote.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 一時設定を選んだかを取得する
        /// </summary>
        /// <returns>一時設定ならtrue、常時設定ならfalse</returns>
        public bool GetIsTempCheck()
        {
            // IsChecked is a nullable bool, so both false and null count as the permanent choice.
            return tempRadio.IsChecked == true;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it and makes
            // ShowDialog return true.
            DialogResult = true;
        }
    }
}
