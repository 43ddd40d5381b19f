/*
 * Records which failure ended a gain adjustment run, then reports it and rolls the drive
 * parameters back. Callers store a code, optionally with a message, through SetExpCode.
 * RoutineProcAbnormal then chooses a message box and calls RestoreParam on the shared
 * RestoreParamManager, and IsReqScoreDlg says whether the score dialog should still follow. The
 * stored code and message stay until the next SetExpCode call.
 */
using ResourceManager;
using System;
using System.Windows;

namespace AiGainControl.Models
{
    public class AIGainExceptionManager
    {
        /// <summary>
        /// 例外の種類を表す列挙体
        /// </summary>
        public enum EXP_CODE
        {
            /// <summary>
            /// NO_ERR is the initial stored code, so RoutineProcAbnormal neither shows nothing nor
            /// restores anything until a code is set.
            /// </summary>
            NO_ERR              = -1
            ,PROG_STOP           = 0
            ,STORE_CMD_FAIL      = 1
            ,AUTO_THUN_AX_DISABLE = 2
            ,AUTO_THUN_RUN_CANCEL = 3
            ,AUTO_THUN_FAIL      = 4
            ,STORE_PRG_FAIL      = 5
            ,PID_RNG_OVER        = 6
            ,STORE_PID_FAIL      = 7
            ,MOTOR_STOP_FAIL     = 8
            ,ALM_CHK_FAIL        = 9
            ,S7_FAIL             = 10
        }

        /// <summary> リソースマネージャ </summary>
        private ResourceManager.ResourceManager _resource;

        /// <summary> アプリ名称 </summary>
        private readonly string AppName = null;

        /// <summary> 今回のゲイン調整で発生した例外種別 </summary>
        private EXP_CODE _expCode = EXP_CODE.NO_ERR;
        /// <summary> 表示メッセージ </summary>
        private string _errMsg = string.Empty;

        /// <summary> パラメータ復元管理オブジェクト </summary>
        private RestoreParamManager _restoreParam = null;

        /// <summary>
        ///  コンストラクタ
        /// </summary>
        /// <param name="resource">リソースマネージャオブジェクト</param>
        public AIGainExceptionManager(ResourceManager.ResourceManager resource, RestoreParamManager restoreParam)
        {
            this._resource = resource;
            // The application name is read once here and becomes the title of every message box
            // this class shows.
            this.AppName = this._resource.getLanguage("RES_ID_APPNAME");
            this._restoreParam = restoreParam;
        }


        /// <summary>
        /// この値で例外処理を行うか決める
        /// </summary>
        /// <param name="code">例外の種類</param>
        public void SetExpCode(EXP_CODE code)
        {
            // This overload leaves any message from an earlier two-argument call in place.
            this._expCode = code;
        }
        public void SetExpCode(EXP_CODE code, string msg)
        {
            this._expCode = code;
            this._errMsg = msg;
        }


        /// <summary>
        /// 例外の種類に応じたメッセージを表示する。<br/>
        /// 起きた異常に応じた対処を行います。
        /// </summary>
        public void RoutineProcAbnormal()
        {
            // The generic abnormal message is shown only for the cases that set isShow;
            // STORE_CMD_FAIL and S7_FAIL append the stored message after a line break.
            string showMsg = this._resource.getLanguage("RES_ID_ABNORMAL_MESSAGE");
            Boolean isShow = false;

            switch (this._expCode)
            {
                // エラーなし
                case EXP_CODE.NO_ERR:
                    isShow = false;
                    break;

                // ゲイン調整プログラム停止
                case EXP_CODE.PROG_STOP:
                    isShow = false;
                    this._restoreParam.RestoreParam();
                    break;

                case EXP_CODE.STORE_CMD_FAIL:
                    isShow = true;
                    showMsg = showMsg + "\r\nFailure : " + this._errMsg;
                    this._restoreParam.RestoreParam();
                    break;

                // 移動動作不能
                case EXP_CODE.AUTO_THUN_AX_DISABLE:
                // サーボロック解除
                case EXP_CODE.AUTO_THUN_RUN_CANCEL:
                // 移動動作失敗
                case EXP_CODE.AUTO_THUN_FAIL:
                    // The auto-tuning failures restore parameters silently; IsReqScoreDlg also
                    // returns false for exactly these three codes.
                    isShow = false;
                    this._restoreParam.RestoreParam();
                    break;

                case EXP_CODE.STORE_PRG_FAIL:
                    isShow = true;
                    this._restoreParam.RestoreParam();
                    break;

                // 範囲外チェック NG
                case EXP_CODE.PID_RNG_OVER:
                    isShow = true;
                    this._restoreParam.RestoreParam();
                    break;

                // These cases show their own message first and then restore; RestoreParam shows a
                // separate message box if a write fails.
                case EXP_CODE.STORE_PID_FAIL:
                    isShow = false;
                    ShowMessage(this._resource.getLanguage("RES_ID_AIGAIN_PID_ERR_MESSAGE"));
                    this._restoreParam.RestoreParam();
                    break;

                // アラーム停止 
                case EXP_CODE.MOTOR_STOP_FAIL:
                    isShow = false;
                    ShowMessage(this._resource.getLanguage("RES_ID_AIGAIN_ALARM_STOP_ERR_MESSAGE"));
                    this._restoreParam.RestoreParam();
                    break;

                // アラーム 
                case EXP_CODE.ALM_CHK_FAIL:
                    isShow = false;
                    ShowMessage(this._resource.getLanguage("RES_ID_AIGAIN_ERR_MESSAGE"));
                    this._restoreParam.RestoreParam();
                    break;

                // S7_FAIL is the only error code that shows a message without rolling the
                // parameters back.
                case EXP_CODE.S7_FAIL:
                    isShow = true;
                    showMsg = showMsg + "\r\nALM : " + this._errMsg;
                    break;

                default:
                    isShow = false;
                    break;
            }

            // For the isShow cases the message appears after the restore has already run.
            if (isShow)
            {
                ShowMessage(showMsg);
            }
        }
               
        /// <summary>
        ///  点数ダイアログの表示要求を取得する
        /// </summary>
        /// <returns></returns>
        public bool IsReqScoreDlg()
        {
            // Only the three auto-tuning failures suppress the score dialog; every other code,
            // NO_ERR included, requests it.
            switch (this._expCode)
            {
                case EXP_CODE.AUTO_THUN_AX_DISABLE:
                case EXP_CODE.AUTO_THUN_RUN_CANCEL:
                case EXP_CODE.AUTO_THUN_FAIL:
                    return false;
                default:
                    return true;
            }

        }

        /// <summary>
        /// メッセージボックスを表示する
        /// </summary>
        /// <param name="msg">表示メッセージ</param>
        private void ShowMessage(string msg)
        {
            // The message box is owned by the application's main window and has an OK button and
            // no icon.
            MessageBox.Show(Application.Current.MainWindow, msg, this.AppName, MessageBoxButton.OK, MessageBoxImage.None);
        }
    }
}
