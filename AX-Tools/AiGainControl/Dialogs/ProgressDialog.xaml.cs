/*
 * Shows the progress of an AI gain computation in a window aligned to the top-right corner of the
 * main window, with the system menu removed from its title bar. Status texts come from the
 * resource manager: the caller stores a computation mode with SetActMode, then calls UpdateStatus
 * to show the matching text. SetG1G2 and SetParam show current values. The Cancel button only
 * confirms with the user, sets IsCancel and shows the finishing text; the dialog itself stops no
 * work.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using ResourceManager;

namespace AiGainControl.Dialogs;

/// <summary>
/// ProgressDialog.xaml の相互作用ロジック
/// </summary>
public partial class ProgressDialog : Window
{
        /// <summary>
        /// Source of localised strings; set only by the constructors that take a resource manager.
        /// </summary>
        private ResourceManager.ResourceManager _resource;
    private readonly string AppName;
        /// <summary>
        /// 演算モード
        /// </summary>
    private AI_GAIN_MODE _mode;

    /// <summary>
    /// Set only after the user confirms the cancel prompt.
    /// </summary>
    public bool IsCancel { get; set; }

    /// <summary>
    /// Only the two-argument constructor writes it, and nothing in this class reads it.
    /// </summary>
    public bool IsProcCmp { get; set; }

    [DllImport("user32.dll")]
    private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll")]
    private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

    ///ウィンドウスタイル
    private const int GWL_STYLE = -16;

    ///システムメニューを表示するスタイル値
    private const int WS_SYSMENU = 0x80000;

    /// <summary>
    /// The window handle exists only from this point on, so the style change is made here rather
    /// than in the constructor.
    /// </summary>
    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);

        IntPtr hwnd = new WindowInteropHelper(this).Handle;
        int windowStyle = GetWindowLong(hwnd, GWL_STYLE);

        //ウィンドウのスタイルを変更する
        windowStyle &= ~WS_SYSMENU;  // 右上のシステムメニュー非表示
        // Clearing WS_SYSMENU takes the system menu and its close button off the title bar.
        SetWindowLong(hwnd, GWL_STYLE, windowStyle);
    }


    public ProgressDialog()
    {
        InitializeComponent();
        IsCancel = false;

        // ダイアログの位置をメインウインドウに合わせる。
        this.Owner = Application.Current.MainWindow;
        // Right edges line up: e.g. main window Left 100 and Width 1200 with dialog Width 400 give
        // Left 900, using the width in effect after InitializeComponent.
        this.Left = Application.Current.MainWindow.Left + Application.Current.MainWindow.Width - this.Width;
        this.Top = Application.Current.MainWindow.Top;
    }

    public ProgressDialog(ResourceManager.ResourceManager resource) : this()
    {
        this._resource = resource;
        this.AppName = this._resource.getLanguage("RES_ID_APPNAME");
        // Shows the general progress text at once, whatever _mode holds.
        this.SetStatus(this._resource.getLanguage("RES_ID_AIGAIN_PROGRESS"));
    }

    /// <summary>
    /// メッセージ書き換えしない時、初期化の時はこちらを使用
    /// </summary>
    /// <param name="resource"></param>
    /// <param name="isProcCmp"></param>
    public ProgressDialog(ResourceManager.ResourceManager resource, bool isProcCmp) : this()
    {
        this._resource = resource;
        this.AppName = this._resource.getLanguage("RES_ID_APPNAME");

        // No status text is set here; it changes only when UpdateStatus is called.
        this.IsProcCmp = isProcCmp;
        // メッセージ表示をGプロ受領用にする
        this._mode = AI_GAIN_MODE.AI_GAIN_REGET_WAV;

    }

    private void CancelBtn_Click(object sender, RoutedEventArgs e)
    {
        // 「処理を中断しますか？」
        if (MessageBox.Show(this, this._resource.getLanguage("RES_ID_AIGAIN_CANCEL_MESS")
            , this.AppName, MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK)
        {
            return;
        }
        this.CancelBtn.IsEnabled = false;
        this.IsCancel = true;
        this.UpdateStatus();
    }

    /// <summary>
    /// メッセージ書き換え
    /// </summary>
    public void UpdateStatus()
    {
        // A cancel request takes precedence over every mode.
        if (this.IsCancel)
        {
            this.SetStatus(this._resource.getLanguage("RES_ID_AIFILTER_STATUS_FINISH")); // "終了処理中・・・・・・"
            return;
        }

        switch (this._mode)
        {
            case AI_GAIN_MODE.AI_GAIN_AUTO_THUN:
                // "自動チューニング演算中・・・・・・"
                this.SetStatus(this._resource.getLanguage("RES_ID_AUTO_TUNING_PROGRESS"));
                break;
            case AI_GAIN_MODE.AI_GAIN_ALM_CHK:
                // "アラーム破線確認中・・・・・・"
                this.SetStatus(this._resource.getLanguage("RES_ID_AIGAIN_ALARM_CHECK_PROGRESS"));
                break;
            // Speed and tracking texts each share one format string, filled with 1 for alarm
            // avoidance and 2 for priority computation.
            case AI_GAIN_MODE.AI_GAIN_ALM_CHK_WAV_SPD:
                // 速度HEX:速度アラーム発生回避演算処理中・・・・・・
                this.SetStatus(string.Format(this._resource.getLanguage("RES_ID_AIGAIN_SPEED_PROGRESS"), 1));
                break;
            case AI_GAIN_MODE.AI_GAIN_ALM_CHK_WAV_ADJ:
                // 追従HEX:追従アラーム発生回避演算処理中・・・・・・
                this.SetStatus(string.Format(this._resource.getLanguage("RES_ID_AIGAIN_ADJ_PROGRESS"), 1));
                break;
            case AI_GAIN_MODE.AI_GAIN_SPD_PRIORITY:
                // 速度HEX:速度優先演算処理中・・・・・・
                this.SetStatus(string.Format(this._resource.getLanguage("RES_ID_AIGAIN_SPEED_PROGRESS"), 2));
                break;
            case AI_GAIN_MODE.AI_GAIN_ADJ_PRIORITY:
                // 追従HEX:追従優先演算処理中・・・・・・
                this.SetStatus(string.Format(this._resource.getLanguage("RES_ID_AIGAIN_ADJ_PROGRESS"), 2));
                break;
            case AI_GAIN_MODE.AI_GAIN_REGET_WAV:
                // "Gプロ受領波形演算中・・・・・・"
                this.SetStatus(this._resource.getLanguage("RES_ID_AIGAIN_REGET_PROGRESS"));
                break;
            case AI_GAIN_MODE.AI_GAIN_SEL_AREA_TUNE:
                // "AI GAIN CONTROL演算中・・・・・・"
                this.SetStatus(this._resource.getLanguage("RES_ID_AIGAIN_AREA_PROGRESS"));
                break;
            // SPD_MES and AI_GAIN have no text, so the previous status stays.
            default:
                break;
        }
    }

    public void SetActMode(AI_GAIN_MODE mode)
    {
        // Stores only; the text changes at the next UpdateStatus call.
        this._mode = mode;
    }

    /// <summary>
    /// SPD_MES comes first, so it is the value 0 and the mode of any dialog whose mode was never
    /// set.
    /// </summary>
    public enum AI_GAIN_MODE
    {
        SPD_MES,						// 速度時定数測定
        AI_GAIN,						// AI Gain計算メイン
        AI_GAIN_AUTO_THUN,              // 自動チューニング演算
        AI_GAIN_ALM_CHK,                // アラーム波形確認
        AI_GAIN_ALM_CHK_WAV_SPD,        // アラーム回避:速度
        AI_GAIN_ALM_CHK_WAV_ADJ,        // アラーム回避:追従
        AI_GAIN_SPD_PRIORITY,           // 速度優先演算中・・・・・・
        AI_GAIN_ADJ_PRIORITY,           // 追従優先演算中・・・・・・
        AI_GAIN_REGET_WAV,              // Gプロ再受領波形演算中・・・・・・
        AI_GAIN_SEL_AREA_TUNE,          // AI GAIN CONTROL演算中・・・・・・(選択領域サーチ)
    }

    private void SetStatus(string status)
    {
        this.StatusText.Text = status;
    }

    public void SetG1G2(int g1, int g2)
    {
        // Shown as uppercase hexadecimal without prefix; e.g. 255 becomes "FF".
        this.G1Text.Text = g1.ToString("X");
        this.G2Text.Text = g2.ToString("X");
    }

    public void SetParam(string param67, string param72)
    {
        this.Prm67Text.Text = param67;
        this.Prm72Text.Text = param72;
    }
}
