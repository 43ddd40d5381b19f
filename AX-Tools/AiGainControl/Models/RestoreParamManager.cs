/*
 * Backs up a fixed set of drive parameters over the Valrivel link and writes them back later.
 * BackUpParam reads every number in ParamNo into ParamDic. RestoreParam writes all of them back,
 * while RestoreParamNormalEnd writes back only the ParamNoNormal subset. Each method stops at the
 * first failed transfer, shows a message naming the parameter and returns false; with no open
 * connection, each returns true without doing anything.
 */
using System.Collections.Generic;
using System.Windows;

using ResourceManager;
using ValrivelCommLibrary;

namespace AiGainControl.Models
{
    /// <summary>
    /// パラメータ復元管理オブジェクト
    /// 本オブジェクトは適用ボタンが押されるまで、1でもエラーが返った時点でゲイン調整ダイアログを閉じればOK
    /// </summary>
    public class RestoreParamManager
    {
        readonly string AppName = null;

        /// <summary>
        /// Maps each parameter number to the value string read from the drive; a second backup
        /// overwrites existing entries instead of adding duplicates.
        /// </summary>
        public Dictionary<int, string> ParamDic { get; private set; } = new Dictionary<int, string>();

        /// <summary> リソースマネージャ </summary>
        private ResourceManager.ResourceManager _resource;
        /// <summary> アップワータ通信情報 </summary>
        private ValrivelComm _valrivelComm;

        /// <summary> 戻すパラメータ番号の配列 </summary>
        public int[] ParamNo = { 1, 16, 17, 19, 67, 72, 81, 80, 82, 89, 13, 47 };
        /// <summary>
        /// Every number here also appears in ParamNo, so a completed backup always has a value for
        /// it.
        /// </summary>
        public int[] ParamNoNormal = { 1, 16, 17, 19, 89 };

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public RestoreParamManager(ResourceManager.ResourceManager resource)
        {
            this._resource = resource;
            this._valrivelComm = resource.ValrivelComm;
            this.AppName = this._resource.getLanguage("RES_ID_APPNAME");
        }

        /// <summary>
        ///  パラメータの設定
        /// </summary>
        /// <param name="paramNo"></param>
        /// <param name="value"></param>
        private void SetParamDic(int paramNo, string value)
        {
            if (ParamDic.ContainsKey(paramNo))
            {
                this.ParamDic[paramNo] = value;
            }
            else
            {
                this.ParamDic.Add(paramNo, value);
            }

            return;
        }

        /// <summary>
        ///  ゲイン調整ダイアログを開いた際にパラメータを復元するために現在のパラメータを保存しておく
        /// </summary>
        /// <returns>正常に終了すればtrue</returns>
        public bool BackUpParam()
        {
            if (this._valrivelComm == null || !this._valrivelComm.IsOpen())
            {
                // A missing or closed link counts as success and leaves ParamDic unchanged.
                return true;
            }

            // パラメータを読み取って配列に置いておく
            foreach (var paramNo in ParamNo)
            {
                // 通信思案はRestoreParamで行うそれまでここでは値を取る
                ValrivelCommResult result = this._valrivelComm.L9_ParamDataOut(paramNo, true);
                if (result.Result != CONNECT_RESULT.RESULT_OK)
                {
                    ShowMessage(string.Format(this._resource.getLanguage("RES_ID_PARAM_READ_ERR_MESSAGE"), paramNo));
                    // A failed read stops the loop, so ParamDic may hold only the parameters read
                    // before the failure.
                    return false;
                }
                SetParamDic(paramNo, result.Value);
            }

            return true;
        }

        /// <summary>
        /// パラメータを戻す
        /// </summary>
        /// <returns>正常に終了すればtrue</returns>
        public bool RestoreParam()
        {
            // The loop below looks up ParamDic for every entry of ParamNo, so it relies on a
            // complete backup; a missing number throws KeyNotFoundException.
            if (this._valrivelComm == null || !this._valrivelComm.IsOpen())
            {
                return true;
            }

            // ここで通信
            foreach (var paramNo in this.ParamNo)
            {
                // ここで通信
                if (this._valrivelComm.L7_ParamDataIn(paramNo, ParamDic[paramNo], true).Result != CONNECT_RESULT.RESULT_OK)
                {
                    ShowMessage(string.Format(this._resource.getLanguage("RES_ID_PARAM_STORE_ERR_MESSAGE"), paramNo));
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// 通常終了としてパラメータを戻す
        /// </summary>
        /// <returns>正常に終了すればtrue</returns>
        public bool RestoreParamNormalEnd()
        {
            // Unlike RestoreParam, this method treats an empty ParamDic (no backup taken) as
            // nothing to restore.
            if (this._valrivelComm == null || !this._valrivelComm.IsOpen() || this.ParamDic.Count == 0)
            {
                return true;
            }

            // Writes parameters 1, 16, 17, 19 and 89 in that order. The other numbers in ParamNo,
            // such as 80, 81 and 82 (whose limits CheckPIDValue uses for the PID gains), keep
            // their current values.
            foreach (var paramNo in this.ParamNoNormal)
            {
                // ここで通信
                if (this._valrivelComm.L7_ParamDataIn(paramNo, ParamDic[paramNo], true).Result != CONNECT_RESULT.RESULT_OK)
                {
                    ShowMessage(string.Format(this._resource.getLanguage("RES_ID_PARAM_STORE_ERR_MESSAGE"), paramNo));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// メッセージボックスを表示する
        /// </summary>
        /// <param name="msg">表示メッセージ</param>
        private void ShowMessage(string msg)
        {
            MessageBox.Show(Application.Current.MainWindow, msg, this.AppName, MessageBoxButton.OK, MessageBoxImage.None);
        }
    }
}
