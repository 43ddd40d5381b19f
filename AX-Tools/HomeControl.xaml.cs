/*
 * Home screen with one shortcut button per main view. The constructor labels each button with the
 * same localized string its ribbon entry uses. Each click handler asks a HomeModel to switch views
 * by passing a ribbon index and a view key. The gain and speed-monitor handlers also select a
 * further tab after the switch.
 */
using System.Windows;
using System.Windows.Controls;

namespace AX_Tools
{
    /// <summary>
    /// HomeControl.xaml の相互作用ロジック
    /// </summary>
    public partial class HomeControl : UserControl
    {
        /// <summary>
        /// Created once in the constructor and shared by all click handlers, so every view switch
        /// from this screen goes through it.
        /// </summary>
        private Models.HomeModel _model;
        /// <summary>
        /// コンストラクター
        /// </summary>
        public HomeControl()
        {
            InitializeComponent();
            this._model = new Models.HomeModel();

            // ボタン名はリボンの同じ画面の文字列
            ResourceManager.ResourceManager resource = App.Resource;
            this.btnPortSet.Content = resource.getLanguage("RES_ID_RIBBON_COM_SETTING");
            this.btnEdit.Content = resource.getLanguage("RES_ID_RIBBON_PROGRAM");
            this.btnGain.Content = resource.getLanguage("RES_ID_RIBBON_AI_GAIN");
            this.btnFFT.Content = resource.getLanguage("RES_ID_RIBBON_FFT");
            this.btnIo.Content = resource.getLanguage("RES_ID_RIBBON_IO");
            this.btnMonitor.Content = resource.getLanguage("RES_ID_RIBBON_SPEED");
        }

        private void btnPortSet_Click(object sender, RoutedEventArgs e)
        {
            // Each handler pairs a ribbon index with a view key, here 1 and "setting". Gain and
            // FFT share index 2 and speed and I/O share index 4, so the key alone tells those
            // views apart.
            int ribIndex = 1;
            this._model.changeView(ribIndex, "setting");
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            int ribIndex = 3;
            this._model.changeView(ribIndex, "visualProgram");
        }

        private void btnGain_Click(object sender, RoutedEventArgs e)
        {
            int ribIndex = 2;
            this._model.changeView(ribIndex, "aiGain");
            this._model.SelectAdjustTab();
        }

        private void BtnFFT_Click(object sender, RoutedEventArgs e)
        {
            int ribIndex = 2;
            this._model.changeView(ribIndex, "monitorFFT");
        }

        private void btnMonitor_Click(object sender, RoutedEventArgs e)
        {
            int ribIndex = 4;
            this._model.changeView(ribIndex, "monitorSpeed");
            this._model.SelectOperationTab();
        }

        private void BtnIo_Click(object sender, RoutedEventArgs e)
        {
            int ribIndex = 4;
            this._model.changeView(ribIndex, "monitorIo");
        }
    }
}
