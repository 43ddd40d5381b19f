/*
 * Forwards home-screen actions to the main window, looked up afresh on every call. When the
 * application's main window is not a Views.MainWindow, each call does nothing.
 */
using System.Windows;

namespace AX_Tools.Models
{
    /// <summary>
    /// ホーム画面の操作：メイン画面のリボン・アクティブなタブ・サイドパネルを切り替える
    /// </summary>
    public class HomeModel
    {
        private static Views.MainWindow MainWindow => Application.Current.MainWindow as Views.MainWindow;

        /// <summary>
        /// リボンを選び、アクティブなタブの画面を切り替える
        /// </summary>
        public void changeView(int ribIndex, string name)
        {
            MainWindow?.ChangeView(ribIndex, name);
        }

        /// <summary>サイドパネルの調整タブを選ぶ</summary>
        public void SelectAdjustTab()
        {
            MainWindow?.OperationPanel.SelectAdjust();
        }

        /// <summary>サイドパネルの運転タブを選ぶ</summary>
        public void SelectOperationTab()
        {
            MainWindow?.OperationPanel.SelectOperation();
        }
    }
}
