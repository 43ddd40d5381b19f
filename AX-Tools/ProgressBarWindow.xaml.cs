/*
 * Runs one driver read or write job on a worker thread while this modal window shows the current
 * step and a progress bar. The caller first picks the job with a Task… method, which stores it in
 * _work (read methods and TaskWriteAll also store a DriverInfo). The caller then calls ShowDialog.
 * Window_ContentRendered starts the job once the window is on screen and closes the window when
 * the job returns. Results stay in fields and are read through the getters after ShowDialog
 * returns. The Cancel button and any close attempt both cancel the shared token source that
 * DriverTransfer receives.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AX_Tools.Models;
using CompareAllControl.GridRowItem;
using ResourceManager;
using ResourceManager.XML;
using ValrivelCommLibrary;
using VisualProgramControl.Models;

namespace AX_Tools
{
    /// <summary>
    /// ドライバとの読込み・書込みを作業タスクで行い、進捗を表示する（中止可、終われば閉じる）。
    /// Task～ で処理を決めてから ShowDialog し、閉じた後で GetResult～ で結果を取る。
    /// </summary>
    public partial class ProgressBarWindow : Window
    {
        private readonly ValrivelComm _valrivelComm;
        /// <summary>
        /// Created once per window and never replaced in this code, so once cancelled it stays
        /// cancelled for this window.
        /// </summary>
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private DriverInfo _driverInfo;
        /// <summary>
        /// The job set by a Task… method. It stays null when TaskWriteParam's confirmation is
        /// declined or no Task… method was called; the window then closes as soon as it renders.
        /// </summary>
        private Action<DriverTransfer> _work;
        /// <summary>
        /// True only while the job is awaited. Window_Closing uses it to turn a close into a cancel
        /// request.
        /// </summary>
        private bool _isRunning;

        // 読込み結果
        private bool _resultReadParam;
        private bool _resultReadProgram;
        private bool _resultReadPoint;
        private bool _resultReadAll;
        private Dictionary<int, string> _readPrograms;
        private Dictionary<int, (string, Control, string)> _programDictionary;
        private List<PointTableControl.PointTableItem> _pointTableList;

        // 書込み結果
        private bool _resultWriteParam;
        private bool _resultWriteProgram;
        private bool _resultWritePoint;
        private bool _resultWriteAll;
        /// <summary>
        /// Starts true, so it keeps that value when no parameter write ran. Parameter writes
        /// overwrite it from DriverTransfer.IsWrite83Param.
        /// </summary>
        private bool _isWrite83Param = true;
        private bool _isCancelWriteParam;
        private bool _isCancelWriteProgram;

        public ProgressBarWindow(ValrivelComm valrivelComm)
        {
            InitializeComponent();
            _valrivelComm = valrivelComm;
            Title = App.Resource.getLanguage("RES_ID_APPNAME");
        }

        #region 処理の指定
        // 全データ読込み（パラメータ・プログラム・ポイントテーブル）
        public void TaskReadAll(string[] titles, XmlParamInfo paramInfo, DriverInfo driverInfo, int maxRowNo)
        {
            _driverInfo = driverInfo;
            _work = transfer =>
            {
                ShowTitle(titles[0]);
                _resultReadParam = transfer.ReadParam(paramInfo);
                ShowTitle(titles[1]);
                _readPrograms = transfer.ReadProgram();
                // ReadProgram reports failure with null, so any non-null dictionary, even an empty
                // one, counts as success.
                _resultReadProgram = _readPrograms != null;
                bool isPointSupported = transfer.IsPointTableSupported();
                if (isPointSupported)
                {
                    ShowTitle(titles[2]);
                    _pointTableList = transfer.ReadPoint(maxRowNo);
                    _resultReadPoint = _pointTableList != null;
                }
                // A point-table failure only counts when the driver supports point tables.
                // Example: parameters true, programs true, tables unsupported gives true, even
                // though _resultReadPoint stays false.
                _resultReadAll = _resultReadParam && _resultReadProgram && (_resultReadPoint || !isPointSupported);
            };
        }

        // パラメータ読込み
        public void TaskReadParam(XmlParamInfo paramInfo, DriverInfo driverInfo, string title)
        {
            _driverInfo = driverInfo;
            _work = transfer =>
            {
                ShowTitle(title);
                _resultReadParam = transfer.ReadParam(paramInfo);
            };
        }

        // プログラム読込み
        public void TaskReadProgram(DriverInfo driverInfo, string title)
        {
            _driverInfo = driverInfo;
            _work = transfer =>
            {
                ShowTitle(title);
                _readPrograms = transfer.ReadProgram();
                _resultReadProgram = _readPrograms != null;
            };
        }

        // ポイントテーブル読込み
        public void TaskReadPoint(int maxRowNo, DriverInfo driverInfo, string title)
        {
            _driverInfo = driverInfo;
            _work = transfer =>
            {
                ShowTitle(title);
                _pointTableList = transfer.ReadPoint(maxRowNo);
                _resultReadPoint = _pointTableList != null;
            };
        }

        // 全データ書込み（ポイントテーブルは編集データがあり、ドライバが対応している場合）
        public void TaskWriteAll(string[] titles, XmlParamInfo paramInfo, List<PointTableControl.PointTableItem> pointList, DriverInfo driverInfo,
            Dictionary<int, (string, Control, string)> programDic, string[] programNo)
        {
            _driverInfo = driverInfo;
            // Conversion runs here on the calling thread, not inside the job, because it reads the
            // editor Control objects in the dictionary. A null dictionary means no program step.
            Dictionary<int, string> programs = programDic == null ? null : GetNcPrograms(programDic);
            _work = transfer =>
            {
                ShowTitle(titles[0]);
                _resultWriteParam = transfer.WriteParam(paramInfo);
                _isWrite83Param = transfer.IsWrite83Param;
                // Skipped steps are preset to success, so the combined result reflects only the
                // steps that actually ran.
                _resultWriteProgram = true;
                if (programs != null)
                {
                    ShowTitle(titles[1]);
                    _resultWriteProgram = transfer.WriteProgram(programs, programNo);
                }
                _resultWritePoint = true;
                // Points are written only when the caller passed edited data and the driver
                // reports point-table support.
                if (pointList != null && transfer.IsPointTableSupported())
                {
                    ShowTitle(titles[2]);
                    _resultWritePoint = transfer.WritePoint(pointList);
                }
                _resultWriteAll = _resultWriteParam && _resultWriteProgram && _resultWritePoint;
            };
        }

        // パラメータ書込み（書込むパラメータを確認してから）
        public void TaskWriteParam(XmlParamInfo paramInfo, string title)
        {
            // 書込みチェックのあるパラメータの書込む・書込まないを確認する
            XmlParamInfo confirmInfo = new XmlParamInfo { Parameters = paramInfo.Parameters.Where(x => x.ChkShow).ToList() };
            // The dialog is shown before this window and is owned by the application's main
            // window. If confirmed, the job writes the full paramInfo, not only the ChkShow subset
            // the dialog listed.
            ParamWriteConfirm confirm = new ParamWriteConfirm(App.Resource, confirmInfo) { Owner = Application.Current.MainWindow };
            if (confirm.ShowDialog() != true)
            {
                // Declining leaves _work null. ShowDialog on this window then closes at once, and
                // GetIsCancelWriteParam reports true.
                _isCancelWriteParam = true;
                return;
            }
            _work = transfer =>
            {
                ShowTitle(title);
                _resultWriteParam = transfer.WriteParam(paramInfo);
                _isWrite83Param = transfer.IsWrite83Param;
                // Takes DriverTransfer's cancel state, so a cancel during the write is reported
                // through the same flag as declining the confirmation.
                _isCancelWriteParam = transfer.IsCancelled;
            };
        }

        // プログラム書込み
        public void TaskWriteProgram(Dictionary<int, (string, Control, string)> programDictionary, string[] programNo, string title)
        {
            Dictionary<int, string> programs = GetNcPrograms(programDictionary);
            _work = transfer =>
            {
                ShowTitle(title);
                _resultWriteProgram = transfer.WriteProgram(programs, programNo);
                _isCancelWriteProgram = transfer.IsCancelled;
            };
        }

        // ポイントテーブル書込み
        public void TaskWritePoint(List<PointTableControl.PointTableItem> pointList, string title)
        {
            _work = transfer =>
            {
                ShowTitle(title);
                _resultWritePoint = transfer.WritePoint(pointList);
            };
        }
        #endregion

        #region 結果
        /// <summary>
        /// Read these only after ShowDialog returns. Fields of steps that did not run keep their
        /// defaults: false or null, except _isWrite83Param.
        /// </summary>
        public bool GetResultReadParam() => _resultReadParam;
        public bool GetResultReadProgram() => _resultReadProgram;
        public bool GetResultReadPoint() => _resultReadPoint;
        public bool GetResultReadAll() => _resultReadAll;
        /// <summary>
        /// Set in Window_ContentRendered from the programs read, so it stays null unless a program
        /// read returned data.
        /// </summary>
        public Dictionary<int, (string, Control, string)> getProgramDictionary() => _programDictionary;
        public List<PointTableControl.PointTableItem> getPointTableList() => _pointTableList;
        public bool GetResultWriteAll() => _resultWriteAll;
        public bool GetResultWriteParam() => _resultWriteParam;
        public bool GetResultWriteProgram() => _resultWriteProgram;
        public bool GetResultWritePoint() => _resultWritePoint;
        public bool GetIsWrite83Param() => _isWrite83Param;
        public bool GetIsCancelWriteParam() => _isCancelWriteParam;
        public bool GetIsCancelWriteProgram() => _isCancelWriteProgram;
        #endregion

        /// <summary>
        /// 編集画面のプログラムを"O番号;"からのNCプログラムにする（比較画面と同じ変換）
        /// </summary>
        private Dictionary<int, string> GetNcPrograms(Dictionary<int, (string, Control, string)> programDictionary)
        {
            // Each key is the program number. A ProgramItem is built with that number as text and
            // loaded from the entry's Control and third string; its EditCode becomes the value.
            // Example: key 5 maps to the EditCode of an item created with "5".
            Dictionary<int, string> programs = new Dictionary<int, string>();
            foreach (var program in programDictionary)
            {
                ProgramItem item = new ProgramItem(App.Resource, program.Key.ToString());
                item.SetEditData(program.Value.Item2, program.Value.Item3);
                programs[program.Key] = item.EditCode;
            }
            return programs;
        }

        private void ShowTitle(string text)
        {
            // Called from the worker thread, so the text change is posted to the UI dispatcher
            // without waiting for it.
            Dispatcher.BeginInvoke(() => message.Text = text);
        }

        private void ShowProgress(int done, int total)
        {
            Dispatcher.BeginInvoke(() =>
            {
                // Maximum is at least 1, so a total of 0 gives a bar with range 0 to 1 instead of
                // a zero range.
                progressBar.Maximum = Math.Max(total, 1);
                progressBar.Value = done;
            });
        }

        private async void Window_ContentRendered(object sender, EventArgs e)
        {
            // The guard stops a second start. With no job the window goes straight to Close.
            if (_work != null && !_isRunning)
            {
                _isRunning = true;
                // DriverTransfer gets the progress callback and the token, so the job can report
                // progress and stop when cancelled.
                DriverTransfer transfer = new DriverTransfer(App.Resource, _valrivelComm, _driverInfo, ShowProgress, _cancel.Token);
                // The job runs on a thread-pool thread, so the UI thread stays free to draw
                // progress and handle Cancel. Execution continues on the UI thread after the
                // await.
                await Task.Run(() => _work(transfer));
                // 読込んだプログラムは画面の部品にする（UIスレッドで）
                if (_readPrograms != null)
                {
                    // Conversion uses the _driverInfo stored by the read Task… method that set the
                    // job.
                    _programDictionary = ProgramData.GetPrgData(_readPrograms, App.Resource, _driverInfo);
                }
                // Cleared before Close, so Window_Closing lets this close through.
                _isRunning = false;
            }
            // Also reached when no job was set, so the dialog never stays open without work.
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            _cancel.Cancel();
            // Disabled so repeated clicks do nothing. The window closes only after the job returns
            // in Window_ContentRendered.
            btnCancel.IsEnabled = false;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // 処理中に閉じる操作は中止として扱い、処理が止まってから閉じる
            if (_isRunning)
            {
                _cancel.Cancel();
                btnCancel.IsEnabled = false;
                // Cancelling the close keeps the window open. Window_ContentRendered closes it
                // after the job has returned.
                e.Cancel = true;
            }
        }
    }
}
