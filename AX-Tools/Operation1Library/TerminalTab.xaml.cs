/*
 * Provides a terminal tab in which the user types or picks a device command, sends it through the
 * shared ValrivelComm connection, and sees each sent command with its reply in a scrolling
 * history. Typed text is checked against fixed command tables before it is sent. Typing one of two
 * key strings switches to a wider mode, and those flags are never cleared in this class.
 * UpdateInfo enables the whole grid only while the driver reports a connection. Each send records
 * a history pair and also puts the command at the top of the combo box's drop-down list, both
 * capped at HIS_COUNT entries.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

using ValrivelCommLibrary;

namespace Operation1Library;

/// <summary>
/// TerminalTab.xaml の相互作用ロジック
/// </summary>
public partial class TerminalTab : UserControl
{
    private readonly ResourceManager.ResourceManager _resource;
    private readonly ValrivelComm _valrivel;
    /// <summary>
    /// One limit used for two things: the number of send/reply pairs kept in the history panel, and
    /// the number of earlier commands kept in the combo box's drop-down.
    /// </summary>
    private readonly int HIS_COUNT = 20;
    /// <summary>
    /// Typing this exact text turns on _mode1, which widens the allowed command set; it is checked
    /// after MODE2_STRING in SendInputCmd.
    /// </summary>
    private readonly string MODE1_STRING = "VALRIVEL";
    /// <summary>
    /// Typing this exact text turns on _mode2, under which every input is sent without the SendChk
    /// filter.
    /// </summary>
    private readonly string MODE2_STRING = "VALRIVEL2";
    private readonly int TEXT_MAX_LENGTH = 2000;
    /// <summary>
    /// Name of the editable text box part inside the standard WPF ComboBox template; both the
    /// length limit and the focus handling look it up by this name.
    /// </summary>
    private readonly String COMB_TEXT_STYLE_NAME = "PART_EditableTextBox";

    //OTサーボモードで選択可能なコマンド
    private readonly String[] M_NomalCmds = new string[] { "M1", "M2", "M3", "M4", "M5", "M6", "M7" };
    /// <summary>
    /// Exact-match lists: an input passes only if it equals an entry, so "S10" passes but "S10 5"
    /// does not.
    /// </summary>
    private readonly String[] S_NomalCmds = new string[] { "S1", "S2", "S4", "S5", "S6", "S7", "S10", "S20" };
    private readonly String[] L_NomalCmds = new string[] { "L1", "L3", "L4", "L5", "L6", "L10", "L13", "L19", "L21", "L23", "L89" };
    /// <summary>
    /// Prefix lists: each entry ends in a space, so "L7 100" matches "L7 " while "L70" matches
    /// nothing here.
    /// </summary>
    private readonly String[] L_NomalStartCmds = new string[] { "L7 ", "L7M ", "L9 ", "L9M ", "L11 ", "L12 ", "L16 ", "L17 ", "L18 ", "L25 ", };

    //VALRIVELモードで選択可能なコマンド
    private readonly String[] M_AbsoCmds = new string[] { "M10" };
    /// <summary>
    /// Accepted only while _mode1 is set, whether as an exact match or, for the next array, as a
    /// prefix.
    /// </summary>
    private readonly String[] L_AbsoCmds = new string[] { "L22", "L24", "L81", "L88", "L91" };
    private readonly String[] L_AbsoStartCmds = new string[] { "L2 ", "L80 ", "L82 ", "L97 ", "L98 ", "L99 " };

    /// <summary>
    /// Once set, neither flag is reset by any code in this class, so a mode lasts for the life of
    /// the control.
    /// </summary>
    private bool _mode1 = false, _mode2 = false;
    /// <summary>
    /// Number of history pairs counted in the panel; it goes no higher than HIS_COUNT after each
    /// AddHistory call.
    /// </summary>
    private int _hisTextCount = 0;

    //履歴表示用の文字列
    private readonly String ALL_CODE_SEND = "";
    /// <summary>
    /// Readonly but filled from language resources in the constructor; the text is shown as the
    /// reply for key commands and for rejected input.
    /// </summary>
    private readonly String SPECIAL_CODE_SEND = "";
    private readonly String NON_DEFINE_CODE = "";
    private readonly String APP_NAME = String.Empty;

    public TerminalTab(ResourceManager.ResourceManager resource)
    {
        InitializeComponent();
        _resource = resource;
        _valrivel = _resource.ValrivelComm;

        APP_NAME = _resource.getLanguage("RES_ID_APPNAME");
        SPECIAL_CODE_SEND = _resource.getLanguage("RES_ID_TERM_SPECIAL_CODE");
        ALL_CODE_SEND = _resource.getLanguage("RES_ID_TERM_ALL_CODE");
        NON_DEFINE_CODE = _resource.getLanguage("RES_ID_TERM_NON_DEFINE_CODE");

        // The list is built before the grid is disabled, so it is already filled when the device
        // later comes online.
        SetCmdList();

        SetOffLineImage();
    }

    /// <summary>
    /// 一覧用のコマンドリスト作成
    /// </summary>
    private void SetCmdList()
    {
        var cmdItemList = new ObservableCollection<CmdListItem>
        {
            new CmdListItem( "M1", _resource.getLanguage("RES_ID_TERMINAL_CODE_M1" )),
            new CmdListItem("M2", _resource.getLanguage("RES_ID_TERMINAL_CODE_M2")),
            new CmdListItem("M3", _resource.getLanguage("RES_ID_TERMINAL_CODE_M3")),
            new CmdListItem("M4", _resource.getLanguage("RES_ID_TERMINAL_CODE_M4")),
            new CmdListItem("M5", _resource.getLanguage("RES_ID_TERMINAL_CODE_M5")),
            new CmdListItem("M6", _resource.getLanguage("RES_ID_TERMINAL_CODE_M6")),
            new CmdListItem("M7", _resource.getLanguage("RES_ID_TERMINAL_CODE_M7")),

            new CmdListItem( "S1", _resource.getLanguage("RES_ID_TERMINAL_CODE_S1")),
            new CmdListItem("S2", _resource.getLanguage("RES_ID_TERMINAL_CODE_S2")),
            new CmdListItem("S3", _resource.getLanguage("RES_ID_TERMINAL_CODE_S3")),
            new CmdListItem("S4", _resource.getLanguage("RES_ID_TERMINAL_CODE_S4")),
            new CmdListItem("S5", _resource.getLanguage("RES_ID_TERMINAL_CODE_S5")),
            new CmdListItem("S6", _resource.getLanguage("RES_ID_TERMINAL_CODE_S6")),
            new CmdListItem("S7", _resource.getLanguage("RES_ID_TERMINAL_CODE_S7")),
            new CmdListItem("S10", _resource.getLanguage("RES_ID_TERMINAL_CODE_S10")),
            new CmdListItem("S20", _resource.getLanguage("RES_ID_TERMINAL_CODE_S20")),

            new CmdListItem( "L1", _resource.getLanguage("RES_ID_TERMINAL_CODE_L1") ),
            new CmdListItem("L3", _resource.getLanguage("RES_ID_TERMINAL_CODE_L3")),
            new CmdListItem("L4", _resource.getLanguage("RES_ID_TERMINAL_CODE_L4")),
            new CmdListItem("L5", _resource.getLanguage("RES_ID_TERMINAL_CODE_L5")),
            new CmdListItem("L6", _resource.getLanguage("RES_ID_TERMINAL_CODE_L6")),
            new CmdListItem("L7", _resource.getLanguage("RES_ID_TERMINAL_CODE_L7")),
            new CmdListItem("L9", _resource.getLanguage("RES_ID_TERMINAL_CODE_L9")),
            new CmdListItem("L10", _resource.getLanguage("RES_ID_TERMINAL_CODE_L10")),
            new CmdListItem("L11", _resource.getLanguage("RES_ID_TERMINAL_CODE_L11")),
            new CmdListItem("L12", _resource.getLanguage("RES_ID_TERMINAL_CODE_L12")),
            new CmdListItem("L13", _resource.getLanguage("RES_ID_TERMINAL_CODE_L13")),
            new CmdListItem("L16", _resource.getLanguage("RES_ID_TERMINAL_CODE_L16")),
            new CmdListItem("L17", _resource.getLanguage("RES_ID_TERMINAL_CODE_L17")),
            new CmdListItem("L18", _resource.getLanguage("RES_ID_TERMINAL_CODE_L18")),
            new CmdListItem("L19", _resource.getLanguage("RES_ID_TERMINAL_CODE_L19")),
            new CmdListItem("L21", _resource.getLanguage("RES_ID_TERMINAL_CODE_L21")),
            new CmdListItem("L89", _resource.getLanguage("RES_ID_TERMINAL_CODE_L89")),
        };

        cmdListBox.ItemsSource = cmdItemList;
        // The list shows each item's description text, while SetSendCmd copies the item's Cmd into
        // the input box.
        cmdListBox.DisplayMemberPath = "LastName";
    }

    /// <summary>
    /// 一覧用のコマンドリストにVALRIVEL用のコマンドを追加
    /// </summary>
    private void AddAbsoCmdList()
    {
        // Reuses the collection created by SetCmdList; SendInputCmd calls this only the first time
        // _mode1 is set, so the extra items are added just once.
        var cmdItemList = cmdListBox.ItemsSource as ObservableCollection<CmdListItem>;

        cmdItemList.Add(new CmdListItem("L2", _resource.getLanguage("RES_ID_TERMINAL_CODE_L2")));
        cmdItemList.Add(new CmdListItem("L22", _resource.getLanguage("RES_ID_TERMINAL_CODE_L22")));
        cmdItemList.Add(new CmdListItem("L80", _resource.getLanguage("RES_ID_TERMINAL_CODE_L80")));
        cmdItemList.Add(new CmdListItem("L81", _resource.getLanguage("RES_ID_TERMINAL_CODE_L81")));
        cmdItemList.Add(new CmdListItem("L82", _resource.getLanguage("RES_ID_TERMINAL_CODE_L82")));
        cmdItemList.Add(new CmdListItem("L88", _resource.getLanguage("RES_ID_TERMINAL_CODE_L88")));
        cmdItemList.Add(new CmdListItem("L91", _resource.getLanguage("RES_ID_TERMINAL_CODE_L91")));
        cmdItemList.Add(new CmdListItem("L97", _resource.getLanguage("RES_ID_TERMINAL_CODE_L97")));
        cmdItemList.Add(new CmdListItem("L98", _resource.getLanguage("RES_ID_TERMINAL_CODE_L98")));
        cmdItemList.Add(new CmdListItem("L99", _resource.getLanguage("RES_ID_TERMINAL_CODE_L99")));

        cmdListBox.ItemsSource = cmdItemList;
    }

    /// <summary>
    /// コンボボックスのエディットコントロールの文字列最大文数と入力文字の大文字化を設定
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ComboBox_Loaded(object sender, RoutedEventArgs e)
    {
        var comb = (ComboBox)sender;


        // The editable part exists only in the template, so it is fetched after the control has
        // loaded.
        if (comb != null)
        {
            //コンボボックス編集欄TextBoxに文字数制限と大文字変換を設定
            var content = comb.Template.FindName(COMB_TEXT_STYLE_NAME, comb) as TextBox;     //コンボボックスの編集欄
            if (content != null)
            {
                content.MaxLength = TEXT_MAX_LENGTH;
                // Upper-casing typed text lets it match the upper-case command tables and key
                // strings, which are compared exactly and case-sensitively.
                content.CharacterCasing = CharacterCasing.Upper;
            }
        }
    }

    /// <summary>
    /// デバイスがオフラインだった時に呼ばれる
    /// </summary>
    public void SetOffLineImage()
    {
        TerminalGrid.IsEnabled = false;
    }

    /// <summary>
    /// オンライン時の表示更新
    /// </summary>
    /// <param name="driverStatusClass"></param>
    public void UpdateInfo(DriverStatusClass driverStatusClass)
    {
        // Any status without a connection disables the grid, so neither sending nor list selection
        // is possible offline.
        if (driverStatusClass.IsConnect == false)
        {
            //オフライン処理
            SetOffLineImage();
            return;
        }

        //オンライン処理
        TerminalGrid.IsEnabled = true;
    }

    /// <summary>
    /// 入力リストの各アイテムのマウスダブルクリック時処理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        var item = sender as ListBoxItem;

        SetSendCmd(item);
    }

    /// <summary>
    /// 入力リストの各アイテムのキーダウン時処理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ListBoxItem_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            var item = sender as ListBoxItem;

            SetSendCmd(item);
        }
    }

    /// <summary>
    /// リスト選択したコマンドを送信欄に設定し、編集欄にフォーカスを移動する
    /// </summary>
    /// <param name="listBoxItem"></param>
    private void SetSendCmd(ListBoxItem listBoxItem)
    {
        // A hard cast: the list's items are CmdListItem objects from SetCmdList or AddAbsoCmdList.
        var item = (CmdListItem)listBoxItem.DataContext;
        if (item == null) return;

        // Only the bare command goes into the box; the user can then type any arguments after it.
        cmdInputCmb.Text = item.Cmd;

        //コンボボックスの編集欄からTextBoxを取得し、フォーカスを移動する
        var content = cmdInputCmb.Template.FindName(COMB_TEXT_STYLE_NAME, cmdInputCmb) as TextBox;     //コンボボックスの編集欄
        if (content != null)
        {
            // Queued on the dispatcher so it runs after the current click or key handling has
            // finished; the caret is then put after the inserted command, ready for arguments.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                //フォーカスを移動
                content.Focus();

                //テキストの最後にカーソルを移動する
                content.SelectionStart = content.Text.Length;
            }));
        }
    }

    /// <summary>
    /// 送信ボタンを押したときに送信
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SendBtn_Click(object sender, RoutedEventArgs e)
    {
        SendInputCmd();

        //選択がのこっていると、Enter押しで2回送信されるので選択なしで終了する
        cmdInputCmb.SelectedIndex = -1;
    }

    /// <summary>
    /// 送信可能なコマンドか判定
    /// </summary>
    /// <param name="inputCmd"></param>
    /// <param name="isAbsoMode"></param>
    /// <returns></returns>
    private bool SendChk(string inputCmd, bool isAbsoMode)
    {
        // Commands are routed by their first letter; anything not starting with M, S or L is
        // rejected.
        if (inputCmd.StartsWith("M"))
        {
            if (M_NomalCmds.Contains(inputCmd) == true) return true;
            if (isAbsoMode == true && M_AbsoCmds.Contains(inputCmd) == true) return true;
            return false;
        }

        if (inputCmd.StartsWith("S"))
        {
            // S3 itself is not in the exact list; only the form with a space passes, so "S3 12" is
            // accepted and "S33" is rejected.
            if (S_NomalCmds.Contains(inputCmd) == true) return true;

            //invalid command S33-S38の除外
            if (inputCmd.StartsWith("S3 ") == true) return true;

            return false;
        }

        if (inputCmd.StartsWith("L"))
        {
            if (L_NomalCmds.Contains(inputCmd) == true) return true;
            // Prefix entries apply in both modes; the next two checks add the mode-1 commands only
            // when isAbsoMode is true.
            if (L_NomalStartCmds.Any(o => inputCmd.StartsWith(o)) == true) return true;
            if (isAbsoMode == true && L_AbsoCmds.Contains(inputCmd) == true) return true;
            if (isAbsoMode == true && L_AbsoStartCmds.Any(o => inputCmd.StartsWith(o)) == true) return true;
            return false;
        }
        return false;
    }

    /// <summary>
    /// 選択した送信コマンドを実際に送信
    /// </summary>
    private void SendInputCmd()
    {
        //変数の初期化
        var inputCmd = cmdInputCmb.Text;

        //空送信の場合、処理なし
        if (inputCmd.Length == 0 || inputCmd == " ") return;

        //キーコマンド
        if (inputCmd == MODE2_STRING)
        {
            // The key string itself is not sent to the device; it is recorded in history with the
            // mode message as its reply.
            _mode2 = true;
            AddHistory(inputCmd, ALL_CODE_SEND);
            ClearInputTxt();
        }
        else if (inputCmd == MODE1_STRING)
        {
            if(_mode1 == false)
            {
                //モードを初回設定したら、該当コマンドリストを追加
                AddAbsoCmdList();
            }
            _mode1 = true;
            AddHistory(inputCmd, SPECIAL_CODE_SEND);
            ClearInputTxt();
        }
        else
        {
            // Mode 2 takes priority and skips SendChk, sending any input with the mode flag set to
            // true.
            if (_mode2)
            {
                var ret = SendCmd(inputCmd, true);
                AddHistory(inputCmd, ret);
            }
            else if (SendChk(inputCmd, _mode1))
            {
                // Passes _mode1 to the connection call, so mode-1 commands are sent in the
                // matching mode.
                var ret = SendCmd(inputCmd, _mode1);
                AddHistory(inputCmd, ret);
            }
            else
            {
                // Rejected input is still recorded in history, and in the combo box list, with a
                // message instead of a device reply.
                AddHistory(inputCmd, NON_DEFINE_CODE);
            }

            // The input is cleared in all three cases, after the history entry has been added.
            ClearInputTxt();
        }
    }

    /// <summary>
    /// 入力欄をクリアする
    /// </summary>
    private void ClearInputTxt()
    {
        cmdInputCmb.Text = "";
    }

    /// <summary>
    /// 履歴の送信文を青文字に設定。編集不可のtextboxと一緒に送受信履歴に表示する。
    /// </summary>
    /// <param name="sendTxt"></param>
    /// <param name="reciveTxt"></param>
    private void AddHistory(string sendTxt, string reciveTxt)
    {
        var sendTextBox = new System.Windows.Controls.TextBox();
        sendTextBox.Text = ">" + sendTxt;
        sendTextBox.TextWrapping = TextWrapping.Wrap;
        sendTextBox.Foreground = Brushes.Blue;
        // Each entry adds two text boxes, command then reply, so the panel's children always come
        // and go in pairs.
        historyPanel.Children.Add(sendTextBox);

        //送信履歴から、受信分のTextBoxを請生成し、PanelのChildにテキストを設定
        var recvTextBox = new System.Windows.Controls.TextBox();
        recvTextBox.Text = reciveTxt;
        recvTextBox.TextWrapping = TextWrapping.Wrap;
        historyPanel.Children.Add(recvTextBox);

        if (_hisTextCount == 0)
        {
            // Done once, before the count first rises: the two children at the front of the panel
            // are removed.
            historyPanel.Children.RemoveRange(0, 2);
        }

        _hisTextCount++;

        //履歴保存数を超えていたら古い履歴を削除(2個単位)
        if (_hisTextCount > HIS_COUNT)
        {
            // Example: the 21st pair raises the count to 21, which is more than 20, so the oldest
            // pair at the front is removed and the count goes back to 20.
            historyPanel.Children.RemoveRange(0, 2);
            _hisTextCount--;
        }

        //履歴に進んで表示
        hisScrollViewer.ScrollToBottom();

        //入力コマンドのコンボボックに、選択文字工列を追加
        cmdInputCmb.Items.Insert(0, sendTxt);

        //入力コマンドの履歴リスト保存数を超えていたら古い履歴を削除
        if (cmdInputCmb.Items.Count > HIS_COUNT)
        {
            // The newest command is inserted at index 0, so a 21st item sits at index 20 and is
            // the oldest; it is removed. Repeated commands are not merged, so each send adds a new
            // item.
            cmdInputCmb.Items.RemoveAt(HIS_COUNT);
        }
    }

    /// <summary>
    /// コマンド送信をしてには結果を受信して表示用文章を返却する
    /// </summary>
    /// <param name="inputCmd">送信するコマンド文字列</param>
    /// <param name="ValrivelMode">VALRIVELモード</param>
    /// <returns></returns>
    private string SendCmd(string inputCmd, bool ValrivelMode)
    {
        //送信モードだけカーソルを待機中にする
        this.Cursor = Cursors.Wait;

        //コマンドの送信
        var ret = _valrivel.commandSendForSingle(inputCmd, ValrivelMode);
        // SUCCESS and ERROR both mean the device answered, so only the other results show a
        // warning.
        if (ret.Result != CONNECT_RESULT.SUCCESS && ret.Result != CONNECT_RESULT.ERROR)
        {
            // A timeout gets its own message; every other failure result is reported as a lost
            // connection.
            if (ret.Result == CONNECT_RESULT.TIMEOUT)
            {
                //警告メッセージ
                MessageBox.Show(Window.GetWindow(this), _resource.getLanguage("RES_ID_TIMEOUT_ERR_MESSAGE"), APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                //通信自体が出来ていないエラー
                //警告メッセージ
                MessageBox.Show(Window.GetWindow(this), _resource.getLanguage("RES_ID_CONNECT_ERR_MESSAGE"), APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        // The buffer is cleared after every result, success or failure, before the reply is handed
        // back.
        _valrivel.ClearBuffer();

        // The cursor is reset only here, after the call has returned its result directly; nothing
        // in this method catches an exception, so if the call throws, the wait cursor stays on.
        this.Cursor = Cursors.Arrow;     //カーソル戻し

        //エラー応答の場合
        if (ret.Result == CONNECT_RESULT.ERROR)
        {
            //エラーのリターンなので"*"を返却する
            return "*";
        }

        // For SUCCESS and for the failure results, the raw reply value goes into history; only
        // ERROR is replaced by "*".
        return ret.Value;
    }

    /// <summary>
    /// 送信コマンド欄でEnterキーを押したときの処理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ComboBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            SendInputCmd();

            //選択がのこっていると、Enter押しで2回送信されるので選択なしで終了する
            cmdInputCmb.SelectedIndex = -1;
        }
    }
}

/// <summary>
/// リスト表示用のアイテム（左の枠に設定説明を表示するため）
/// </summary>
public class CmdListItem
{
    public String Cmd {get; set;}
    /// <summary>
    /// Shown in the list through DisplayMemberPath; Cmd is the text copied into the input box.
    /// </summary>
    public String LastName {get; set;}

    public CmdListItem(String cmd, String name)
    {
        Cmd = cmd;
        LastName = name;
    }
}
