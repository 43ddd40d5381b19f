/*
 * Reads the origin offset parameter from the connected driver, asks the user how to set it,
 * computes a new offset from the current pulse position and writes it back. SetOriginOffset drives
 * everything in order: connection check, range chosen by driver type, parameter number chosen,
 * parameter read, warning, dialog. The current-position choice writes at once; the other choice
 * switches to M5 if needed, repeats an OK/Cancel prompt until a confirmed write or Cancel, then
 * restores the saved mode through WriteMode. All calls share the _resource and _valrivelComm
 * passed to the constructor.
 */
using ValrivelCommLibrary;
using ResourceManager;
using OffsetControl.Dialogs;
using System;
using System.Windows;

namespace OffsetControl
{
    /// <summary>
    /// 原点Offsetクラス。
    /// </summary>
    public class OriginOffset
    {
        private ResourceManager.ResourceManager _resource;                      // Resourceクラス
        private ValrivelComm? _valrivelComm;                                      // ValrivelCommクラス

        /// <summary>
        /// Resolved once in the constructor and used as the caption of every message box.
        /// </summary>
        private readonly String AppName;                                        // アプリケーション名

        private readonly int ParamNo3 = 3;                                      // Offsetパラメータ
        /// <summary>
        /// Chosen instead of ParamNo3 only when ConnectDriverType is C_TYPE or OLD_TYPE.
        /// </summary>
        private readonly int ParamNo10 = 10;                                    // Offsetパラメータ(旧タイプ・CタイプID0のみ)

        /// <summary>
        /// Each pair's maximum is its minimum plus 2; ReadOffsetValue subtracts both from positions
        /// above the minimum.
        /// </summary>
        private readonly int OffsetMin = 270335;                                // 原点Offsetの標準最小値
        private readonly int OffsetMax = 270337;                                // 原点Offsetの標準最大値
        private readonly int OffsetMinXS = 2097151;                             // 原点Offsetの標準最小値（XSタイプ)
        private readonly int OffsetMaxXS = 2097153;                             // 原点Offsetの標準最大値(XSタイプ)
        private readonly int OffsetMinAXD = 1048575;                                // 原点Offsetの標準最小値（AXDタイプ)
        private readonly int OffsetMaxAXD = 1048577;                                // 原点Offsetの標準最大値(AXDタイプ)

        /// <summary>
        /// 初期化処理をする Constructorです。
        /// </summary>
        /// <param name="resource">Resourceクラス</param>
        /// <param name="valrivelComm">ValrivelCommクラス</param>
        public OriginOffset(ResourceManager.ResourceManager resource, ValrivelComm valrivelComm)
        {
            this._resource = resource;
            this._valrivelComm = valrivelComm;

            // 言語切替対応
            AppName = _resource.getLanguage("RES_ID_APPNAME");
        }

        /// <summary>
        /// Offsetの繰り返し設定メソッド
        /// </summary>
        public void SetOriginOffset(string driverType)
        {
            // Stops with a notice if the port is closed or no driver type is known, before any
            // parameter access.
            if(!(_valrivelComm.IsOpen()) || _resource.ConnectDriverType == null)
            {
                this.ShowOKMessage(_resource.getLanguage("RES_ID_NOT_CONNECT_MESSAGE"), MessageBoxImage.None);
                return;
            }

            // Offset値の標準最小最大値を初期化
            int offsetMin = OffsetMin;
            // These standard limits stay in force when the driver is neither XS nor an AXD/EXP
            // type.
            int offsetMax = OffsetMax;

            // 接続中のドライバータイプ
            if(_resource.ConnectDriverType == ResourceManager.ResourceManager.XS_TYPE)
            {
                // XS is tested first, so an XS driver never reaches the AXD/EXP check.
                offsetMin = OffsetMinXS;
                offsetMax = OffsetMaxXS;
            }
            else if ( DriverTypeManager.IsAXD_EXP_Driver(_resource.ConnectDriverType) == true)

            {
                offsetMin = OffsetMinAXD;
                offsetMax = OffsetMaxAXD;
            }
            else
            {
                // なにもしない 
            }


            // Offsetパラメータを初期化
            // （CタイプID0・旧タイプのみ10、その他は3）
            int paramNo = (_resource.ConnectDriverType == ResourceManager.ResourceManager.C_TYPE || _resource.ConnectDriverType == ResourceManager.ResourceManager.OLD_TYPE) ? ParamNo10 : ParamNo3;

            // Offsetパラメータを取得
            ValrivelCommResult rtResult = this._valrivelComm.L9_ParamDataOut(paramNo, false);

            // Error時は値を取得できず
            if (rtResult.Result != CONNECT_RESULT.ACM_OK)
            {
                // A failed read ends the whole operation without any message.
                return;
            }
            this.ShowOKMessage(_resource.getLanguage("RES_ID_OFFSET_WARNING_MESS"), MessageBoxImage.Exclamation);

            // 原点Offset設定ダイアログを表示
            OriginOffsetDialog offsetDialog = new OriginOffsetDialog(rtResult.Value);
            // Owned by the main window so it stays in front of it while open.
            offsetDialog.Owner = Application.Current.MainWindow;

            // Blocks until the dialog closes; the choice is read from its properties afterwards.
            offsetDialog.ShowDialog();

            // ダイアログの戻り値がfalseの場合
            if(offsetDialog.DialogResult != true)
            {
                // Cancel or closing the window ends here, before any mode change or write.
                return;
            }


            // 現在位置が選択された場合
            if(offsetDialog.IsCurrentPos == true)
            {
                // 現在位置から原点Offset算出し設定
                this.WriteOffsetValue(offsetMin, offsetMax, paramNo);

                // Returns without touching the operating mode, whatever WriteOffsetValue reports.
                return;
            }
            


            // 動作モードを取得
            rtResult = this._valrivelComm.L21_ModeOut();
            // Saved so WriteMode can restore it; it may be null if the mode read produced no
            // value.
            string? mode = rtResult.Value;

            // M5以外の場合はJOGモード
            if (mode != "M5")
            {
                // Only a mode other than M5 is switched; the loop below repeats while the user
                // presses OK and WriteOffsetValue returns false, and Cancel leaves it without
                // writing.
                this._valrivelComm.M5_JogMode();
            }


            // OKメッセージを表示
            while (this.ShowOKCancelMessage(_resource.getLanguage("RES_ID_OFFSET_SET_ACT_MESS")) == MessageBoxResult.OK)
            {
                // 確認ダイアログではいが選択された場合
                if(this.WriteOffsetValue(offsetMin, offsetMax, paramNo))
                {
                    // 原点Offset算出成功の場合ループを抜ける
                    break;
                }
            }


           
            // Runs after both a successful write and a Cancel, so the mode is always put back.
            this.WriteMode(mode);
        }


        /// <summary>
        /// 原点Offset値設定メソッド
        /// </summary>
        private bool WriteOffsetValue(int offsetMin, int offsetMax, int paramNo)
        {
            string msgYn;

            // 原点offset値を算出
            string offsetValue = this.ReadOffsetValue(offsetMin, offsetMax);
            // An empty string only comes from a failed position read, since int.ToString never
            // returns one.
            if (offsetValue.Length == 0)
            {
                return false;
            }

            // The resource text is used as a format string, with offsetValue filling its
            // placeholder.
            msgYn = _resource.getLanguage("RES_ID_OFFSET_SET_PARAM_MESS");

            // 確認メッセージ
            if (ShowYesNoMessage(string.Format(msgYn, offsetValue)) != MessageBoxResult.Yes)
            {
                return false;
            }

            // 原点Offsetパラメータを設定
            this._valrivelComm.L7_ParamDataIn(paramNo, offsetValue, false);

            // True means the user confirmed and the write was issued.
            return true;
        }


        /// <summary>
        /// 原点Offset値取得メソッド
        /// </summary>
        private string ReadOffsetValue(int offsetMin, int offsetMax)
        {
            // 現在位置を（パルス）を取得し原点Offset値を算出
            ValrivelCommResult rtResult = this._valrivelComm.L3_CurrentPosOut_Pulse_ACTR();
            // Fails on a communication error or on a value that is not a whole number.
            if (rtResult.Result != CONNECT_RESULT.ACM_OK || !int.TryParse(rtResult.Value, out int currentPos))
            {
                return string.Empty;
            }


            // Positions at or below offsetMin are returned unchanged.
            if (offsetMin < currentPos)
            {
                // With the standard limits, a position of 300000 gives 300000 - 270335 - 270337 =
                // -240672.
                currentPos = currentPos - offsetMin - offsetMax;
            }

            return currentPos.ToString();
        }


        /// <summary>
        /// 動作モード設定メソッド
        /// </summary>
        private void WriteMode(string? mode)
        {
            string msgYn;

            // 動作モードを設定
            switch (mode)
            {
                // Each saved mode is restored by its matching command.
                case "M1":
                    this._valrivelComm.M1_AutomaticOperationMode();
                    break;
                case "M2":
                    this._valrivelComm.M2_SingleBlockMode();
                    break;
                case "M3":
                    this._valrivelComm.M3_MDIMode();
                    break;
                case "M4":
                    this._valrivelComm.M4_JogMode();
                    break;
                case "M5":
                    // For a saved M5, Yes switches to M1 and No leaves the driver in M5.
                    msgYn = _resource.getLanguage("RES_ID_SERVO_ON_QUESTION_MESS");
                    // 確認メッセージ
                    if (ShowYesNoMessage(msgYn) == MessageBoxResult.Yes)
                    {
                        this._valrivelComm.M1_AutomaticOperationMode();
                    }
                    break;
                case "M6":
                    this._valrivelComm.M6_PulseTrainInputMode();
                    break;
                case "M7":
                    this._valrivelComm.M7_NetworkOperationMode();
                    break;
                // A null or unknown saved mode leaves the driver in M5.
                default:
                    // なにもしない 
                    break;
            }
        }


        /// <summary>
        /// OK/キャンセルメッセージを表示
        /// </summary>
        /// <param name="msg">表示メッセージ</param>
        private MessageBoxResult ShowOKCancelMessage(string msg)
        {
            // These three helpers parent every box to the main window and caption it with AppName.
            return MessageBox.Show(Application.Current.MainWindow, msg, AppName, MessageBoxButton.OKCancel, MessageBoxImage.Warning);
        }


        /// <summary>
        /// はい/いいえメッセージを表示
        /// </summary>
        /// <param name="msg">表示メッセージ</param>
        private MessageBoxResult ShowYesNoMessage(string msg)
        {
            return MessageBox.Show(Application.Current.MainWindow, msg, AppName, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }


        /// <summary>
        /// OKメッセージを表示
        /// </summary>
        /// <param name="msg">表示メッセージ</param>
        /// <param name="image">表示アイコン</param>
        private void ShowOKMessage(string msg, MessageBoxImage image)
        {
            MessageBox.Show(Application.Current.MainWindow, msg, AppName, MessageBoxButton.OK, image);
        }

    }
}
