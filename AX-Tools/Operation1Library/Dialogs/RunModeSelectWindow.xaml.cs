/*
 * A dialog listing run modes M1 to M7 as localized strings in a fixed order. The caller reads
 * GetSelectModeIndex after DialogResult is true, where 0 means M1. Double-clicking the list
 * confirms just like OK does.
 */
using System.Windows;
using System.Windows.Input;

namespace Operation1Library.Dialogs
{
    /// <summary>
    /// 運転モード選択画面（M1～M7）
    /// </summary>
    public partial class RunModeSelectWindow : Window
    {
        /// <summary>
        /// 一覧に並べる運転モードの表示名（M1～M7 の順）
        /// </summary>
        private static readonly string[] MODE_NAME_IDS =
        {
            "RES_ID_SELECT_TEST_MODE_M1", "RES_ID_SELECT_TEST_MODE_M2", "RES_ID_SELECT_TEST_MODE_M3",
            "RES_ID_SELECT_TEST_MODE_M4", "RES_ID_SELECT_TEST_MODE_M5", "RES_ID_SELECT_TEST_MODE_M6",
            "RES_ID_SELECT_TEST_MODE_M7",
        };

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="resource">リソース管理クラス</param>
        public RunModeSelectWindow(ResourceManager.ResourceManager resource)
        {
            InitializeComponent();
            Title = resource.getLanguage("RES_ID_RUN_MODE_SELECT_TITLE");
            foreach (string id in MODE_NAME_IDS)
            {
                // List positions follow MODE_NAME_IDS, so the selected index maps straight to M1
                // to M7.
                modeList.Items.Add(resource.getLanguage(id));
            }
            // The first mode is preselected, so pressing OK without clicking returns 0 rather than
            // -1.
            modeList.SelectedIndex = 0;
        }

        /// <summary>
        /// 選択した運転モードの位置（0:M1 ～ 6:M7）を取得する
        /// </summary>
        /// <returns>選択位置</returns>
        public int GetSelectModeIndex()
        {
            return modeList.SelectedIndex;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void ModeList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click closes the dialog only while an item is selected.
            if (modeList.SelectedIndex >= 0)
            {
                DialogResult = true;
            }
        }
    }
}
