/*
 * Progress dialog for an AI filter run. It strips the system menu and swallows Alt+F4, so it
 * cannot be closed from its title bar or by Alt+F4. While the run is going, UpdateFilterVal shows
 * the trial count and the parameters whose apply bits are set. After confirmation, the Break
 * button sets a flag that outside code reads through GetAIStopFlg. SetCompleteStatus swaps Break
 * for OK and makes later Break clicks ineffective, so it is meant to follow the last update.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace AiFilterControl.Dialogs
{
    /// <summary>
    /// AiFilterStatusWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class AiFilterStatusWindow : Window
    {
        readonly ResourceManager.ResourceManager _resource;

        private readonly string AppName = string.Empty;
        private bool _isBreak;
        private bool _isStart = true;
        /// <summary>
        /// Set while the confirmation box is open, so a repeated click on Break does not stack a
        /// second box.
        /// </summary>
        private bool _isBreakClick;
        /// <summary>
        /// Shown in place of a parameter whose apply bit in Prm66 is clear.
        /// </summary>
        private readonly string NOT_SET_DATA = "-";

        #region ｸﾛｰｽﾞﾎﾞﾀﾝの無効化
        private const int GWL_STYLE = -16;          //ウィンドウのスタイルを設定
        private const int WS_SYSMENU = 0x80000;    //タイトルバーにシステムメニューを表示
        /// <summary>
        /// Alt+F4 arrives as WM_SYSKEYDOWN carrying VK_F4; WndProc compares against these two
        /// values.
        /// </summary>
        int WM_SYSKEYDOWN = 0x0104;
        int VK_F4 = 0x0073;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);


        /// <summary>
        /// Runs once the native window exists, which is the earliest point where
        /// WindowInteropHelper yields a real handle to restyle and hook.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // ウインドウ ハンドルを取得
            base.OnSourceInitialized(e);
            IntPtr hwnd = new WindowInteropHelper(this).Handle;

            // 現在のウィンドウスタイルを取得して
            int style = GetWindowLong(hwnd, GWL_STYLE);

            // システムメニューを表示するスタイルを除いて、スタイルを設定
            style = style & ~WS_SYSMENU;
            // Clearing WS_SYSMENU removes the system menu and, with it, the title-bar close
            // button.
            SetWindowLong(hwnd, GWL_STYLE, style);

            /*
             * このウィンドウにメッセージフックを登録する。
             * WndProc で、フックされたメッセージを処理する。
             */
            HwndSource.FromHwnd(hwnd).AddHook(WndProc);
        }

        /// <summary>
        /// Marking Alt+F4 as handled stops default processing from turning it into a close; every
        /// other message passes through untouched.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            /*
             * ・システムキー押下メッセージ
             * ・仮想キーが F4
             * を処理をハンドルしたとして戻す。
             */
            if (msg == WM_SYSKEYDOWN && (int)wParam == VK_F4)
            {
                handled = true;
            }
            return IntPtr.Zero;
        }
        #endregion

        /// <summary>
        /// Starts in the running state with Break visible and OK collapsed; resource is used at
        /// once, so it must not be null.
        /// </summary>
        public AiFilterStatusWindow(ResourceManager.ResourceManager resource)
        {
            InitializeComponent();

            _resource = resource;  //リソースのセット
            AppName = _resource.getLanguage("RES_ID_APPNAME");
            trialNumText.Visibility = Visibility.Visible;
            _isBreak = false;
            _isStart = true;
            //中止ボタン
            breakBtn.Visibility = Visibility.Visible;
            breakBtn.IsEnabled = true;
            //OKボタン
            okBtn.Visibility = Visibility.Collapsed;

        }
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// 中止ボタン
        /// </summary>
        private void Break_Click(object sender, RoutedEventArgs e)
        {
            if (_isBreakClick)
            {
                return;
            }
            _isBreakClick = true;
            //確認メッセージ出力
            MessageBoxResult result = MessageBox.Show(
                        System.Windows.Application.Current.MainWindow,
                        _resource.getLanguage("RES_ID_AIFILTER_CANCEL_MESS"),
                        AppName,
                        MessageBoxButton.OKCancel,
                        MessageBoxImage.Warning);
            // Cleared whatever the answer, so Break can be pressed again after a Cancel.
            _isBreakClick = false;
            if (result == MessageBoxResult.Cancel)
            {
                return;
            }
            
            // After SetCompleteStatus, a confirmed Break changes nothing.
            if(!_isStart)
            {
                return;
            }

            // The window stays open and the stop is only signalled; disabling Break keeps the
            // request from being repeated.
            statusMess.Text = _resource.getLanguage("RES_ID_AIFILTER_STATUS_FINISH");
            breakBtn.IsEnabled = false;
            _isBreak = true;
        }

        /// <summary>
        /// 中止フラグ取得
        /// </summary>
        public bool GetAIStopFlg()
        {
            return _isBreak;
        }

        /// <summary>
        /// フィルタ値更新
        /// </summary>
        public void UpdateFilterVal(AiFilterParam stApplyPrm, int trialNum)
        {
            statusMess.Text = _resource.getLanguage("RES_ID_AIFILTER_STATUS_RUN");
            trialNumText.Text = string.Format(_resource.getLanguage("RES_ID_AIFILTER_TRIAL_NUM"), trialNum.ToString());

            uint applySetVal;
            // A failed parse (null, text or a negative number) leaves applySetVal at 0, so every
            // field shows "-". Example: Prm66 "5" is binary 0101, so Prm62, Prm64 and Prm70 are
            // shown, while Prm63, Prm65 and Prm71 show "-".
            uint.TryParse(stApplyPrm.Prm66, out applySetVal);
            //LPF特性①
            uint filterApplyBit = 0x00000001;
            if ((applySetVal & filterApplyBit) == 0)
            {
                prm62Text.Text = NOT_SET_DATA;
            }
            else
            {
                prm62Text.Text = stApplyPrm.Prm62;
            }

            //LPF特性②
            filterApplyBit = filterApplyBit << 1;
            if ((applySetVal & filterApplyBit) == 0)
            {
                prm63Text.Text = NOT_SET_DATA;
            }
            else
            {
                prm63Text.Text = stApplyPrm.Prm63;
            }

            //LPF設定値
            filterApplyBit = filterApplyBit << 1;
            if ((applySetVal & filterApplyBit) == 0)
            {
                prm64Text.Text = NOT_SET_DATA;
                prm70Text.Text = NOT_SET_DATA;
            }
            else
            {
                prm64Text.Text = stApplyPrm.Prm64;
                prm70Text.Text = stApplyPrm.Prm70;
            }

            //NOTCH特性
            filterApplyBit = filterApplyBit << 1;
            if ((applySetVal & filterApplyBit) == 0)
            {
                prm65Text.Text = NOT_SET_DATA;
                prm71Text.Text = NOT_SET_DATA;
            }
            else
            {
                prm65Text.Text = stApplyPrm.Prm65;
                prm71Text.Text = stApplyPrm.Prm71;
            }
        }

        /// <summary>
        /// 完了状態に
        /// </summary>
        public void SetCompleteStatus()
        {
            // Hidden keeps the trial text's layout space, while Break is collapsed so OK can take
            // its place.
            trialNumText.Visibility = Visibility.Hidden;
            statusMess.Text = _resource.getLanguage("RES_ID_AIFILTER_FINISH_MESS");
            breakBtn.Visibility = Visibility.Collapsed;
            okBtn.Visibility = Visibility.Visible;
            // Marks the run finished so Break_Click ignores any later confirmation.
            _isStart = false;
        }
    }
}
