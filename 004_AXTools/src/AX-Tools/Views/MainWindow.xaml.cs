using System.Windows;
using System.Windows.Controls;

namespace AX_Tools.Views
{
    /// <summary>
    /// メイン画面：リボン(0:ホーム 1:設定 2:調整 3:編集 4:運転)とドライバ毎のタブ
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly string _commandLineArg;

        public MainWindow(string commandLineArg)
        {
            InitializeComponent();
            this._commandLineArg = commandLineArg;

            var resource = App.Resource;
            this.Title = resource.getLanguage("RES_ID_APPNAME");
            this.ribHome.Header = resource.getLanguage("RES_ID_RIBBON_HOME");
            this.ribSetting.Header = resource.getLanguage("RES_ID_RIBBON_SETTING");
            this.ribAdjust.Header = resource.getLanguage("RES_ID_RIBBON_ADJUST");
            this.ribEdit.Header = resource.getLanguage("RES_ID_RIBBON_EDIT");
            this.ribOperation.Header = resource.getLanguage("RES_ID_RIBBON_OPERATION");
        }

        private void Ribbon_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
