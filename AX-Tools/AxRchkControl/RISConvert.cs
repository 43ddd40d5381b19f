/*
 * Runs a stepwise rotation check on a connected servo driver. Start launches a background loop
 * that, every 500 ms, moves the axis to the next angle and waits for it to arrive. M5M1 then
 * samples position drift and the alarm state, and RChk reads resolver counters and bins them into
 * histograms in the shared RchckData. The angle starts at NextMoveAngle, which StartRdataReset
 * sets to StartAngleValue, and rises by StepAngleValue until it passes StopAngleValue, a step
 * fails, or Stop clears the run flag. ResolvTypeChk followed by GetViewResolvType sets ResType,
 * which picks the two-way or three-way reading path in RChk. All driver I/O goes through the
 * ValrivelComm object taken from the resource manager, and driver-type predicates choose parameter
 * numbers, scaling and modes.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using WpfEx = AxRchkControl.Dialogs;
using System.Windows;

using System.Diagnostics;

using SRC = ResourceManager;

namespace AxRchkControl
{
    /// <summary>
    /// No locks are taken: the run flags and the shared RchckData are written both by the worker
    /// task that Start launches and by calls such as Stop from the caller's thread.
    /// </summary>
    public class Control
    {
        private readonly SRC.ResourceManager _resource;
        private readonly SRC.DriverInfo _driverInfo;
        /// <summary>
        /// Taken once from the resource manager in the constructor; every mode switch, MDI command
        /// and parameter read in this class goes through it.
        /// </summary>
        private readonly ValrivelCommLibrary.ValrivelComm _valrivel;

        /// <summary>
        /// M5M1 returns this when the alarm text read is empty or "ALM7 ". RChk counts any other
        /// return as an alarm.
        /// </summary>
        public static readonly string NO_ALARM = "NO ALARM";

        /// <summary>
        /// Three decimal places, used both in G-code move commands (12.5 becomes A12.500) and in
        /// display strings.
        /// </summary>
        public static readonly string FORMAT = "{0:F3}";

        /// <summary>
        /// The per-step arrays in RchckData hold 1000 entries, so Run caps DataCnt at 999. The same
        /// constant also serves as a 1000 ms sleep in M5M1.
        /// </summary>
        private const int ResDataMax = 1000;

        private String AppName = String.Empty;

        private RchckData _rchckData;
        /// <summary>
        /// Cleared by Stop, by a failed step or by passing the stop angle. Run, RChk and MoveWait
        /// all poll it so they can end early.
        /// </summary>
        private bool _runFlg = false;
        
        /// <summary>
        /// Set only while StartMoveStartAng runs, so MoveWait keeps waiting during the start-angle
        /// move even though _runFlg is false.
        /// </summary>
        private bool _StartMoveRunFlg = false;


        //
        // コンストラクタ
        //
        public Control(SRC.ResourceManager resource, SRC.DriverInfo driverInfo, RchckData rchckData)
        {
            _resource = resource;
            _driverInfo = driverInfo;
            _rchckData = rchckData;

            AppName = _resource.getLanguage("RES_ID_APPNAME");
            _valrivel = _resource.ValrivelComm;
        }

        public void SetRchckData(RchckData rchckData)
        {
            // The worker loop reads _rchckData afresh on each step, so swapping it during a run
            // sends later steps into the new object.
            _rchckData = rchckData;
        }

        /// <summary>
        /// Returns at once; the measurement runs on a thread-pool task, and progress shows up in
        /// RchckStatus and the other RchckData fields.
        /// </summary>
        public void Start()
        {
            _runFlg = true;
            _rchckData.RchckStatus = RchckData.STATUS_TYPE.Start;

            // 非同期実行
            System.Threading.Tasks.Task.Run(() =>
            {
                Run();
            }); // System.Threading.Tasks.Task.Run end
        }

        /// <summary>
        /// Polls every 1 ms and runs one step once 500 ms have passed. The stopwatch restarts only
        /// after the step finishes, so a slow move stretches the period rather than overlapping the
        /// next step.
        /// </summary>
        private void Run()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            while (_runFlg)
            {
                if (sw.ElapsedMilliseconds >= 500)
                {
                    // 内部処理
                    _rchckData.RchckResult = RChk(_rchckData.NextMoveAngle);
                    // A false result covers a move timeout, a lost connection, an unparsable
                    // position or the run flag being cleared mid-step; in every case the loop ends
                    // with status Err.
                    if (_rchckData.RchckResult != true)
                    {
                        _runFlg = false;
                        _rchckData.RchckStatus = RchckData.STATUS_TYPE.Err;
                        break;
                    }

                    // 次移動角度を計算
                    if (_rchckData.DataCnt < (ResDataMax - 1)) { _rchckData.DataCnt = ++_rchckData.DataCnt; }

                    _rchckData.StopTime = GetDateTimeNow();

                    // Example: start -10, step 5, stop 10 gives steps at -10, -5, 0, 5 and 10.
                    // After 10 the next angle, 15, exceeds 10 and the run ends with status Stop.
                    _rchckData.NextMoveAngle += _rchckData.StepAngleValue;

                    // RChk 終了確認
                    if (_rchckData.NextMoveAngle > _rchckData.StopAngleValue)
                    {
                        _runFlg = false;
                        _rchckData.RchckStatus = RchckData.STATUS_TYPE.Stop;
                        _rchckData.StopTime = GetDateTimeNow();
                    }

                    sw.Restart(); // Reset
                }

                System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Only clears the flag. The worker stops at its next check of _runFlg, either at the top
        /// of Run's loop or inside MoveWait's 500 ms polling.
        /// </summary>
        public void Stop()
        {
            _runFlg = false;
            _rchckData.RchckStatus = RchckData.STATUS_TYPE.Cancel;
            _rchckData.StopTime = GetDateTimeNow();
        }

        /// <summary>
        /// Local time, formatted with the resource manager's time format under a culture built from
        /// its English language identifier, so the text does not follow the system locale.
        /// </summary>
        public string GetDateTimeNow()
        {
            DateTime dt = DateTime.Now;

            return dt.ToString(SRC.ResourceManager.TIME_FORMAT_STRING, CultureInfo.CreateSpecificCulture(SRC.ResourceManager.LANG_ENGLISH));
        }

        /// <summary>
        /// Runs on the calling thread, so MoveStartAng's position waits, each up to about 50 s,
        /// block the caller.
        /// </summary>
        public void StartMoveStartAng()
        {
            _StartMoveRunFlg = true;
            _rchckData.MoveStartAngResult = RchckData.STATUS_TYPE.Start;

            if (MoveStartAng())
            {
                _rchckData.MoveStartAngResult = RchckData.STATUS_TYPE.Stop;
            }
            else
            {
                _rchckData.MoveStartAngResult = RchckData.STATUS_TYPE.Err;
            }
            _StartMoveRunFlg = false;
        }

        /// <summary>
        /// Clearing the flag makes a MoveWait in progress on another thread return false at its
        /// next pass.
        /// </summary>
        public void StopMoveStartAng()
        {
            _StartMoveRunFlg = false;
            _rchckData.MoveStartAngResult = RchckData.STATUS_TYPE.Cancel;
        }

        /// <summary>
        /// Prepares the axis and moves it to StartAngleValue. Returns false if the driver is
        /// disconnected, a position will not parse, the wait times out, or both run flags are
        /// clear.
        /// </summary>
        public bool MoveStartAng()
        {
            // MDIモードへ切替
            _valrivel.M3_MDIMode();

            // Parameter 2 is set to 1 here and to 0.3 at the end; the early returns below skip
            // that last write and leave it at 1.
            _valrivel.L7_ParamDataIn(1, "5", true);
            _valrivel.L7_ParamDataIn(2, "1", true);
            // The results of these setup commands are not examined; success is judged only by the
            // later position wait.
            ValrivelCommLibrary.ValrivelCommResult result = _valrivel.S3_MDIdataInputAndExec("G105G10");

            _valrivel.S3_MDIdataInputAndExec("G92.1A0");

            // 初期化
            double moveAngle = _rchckData.StartAngleValue;

            // 移動角度が-180の場合は特別対応
            if (moveAngle == -180)
            {
                // 接続機器がない場合
                ValrivelCommLibrary.DriverStatusClass ds = _resource.DriverStatusClass;
                // A start angle of exactly -180 never commands -180 itself: the axis goes to -170
                // unless it is already within 5 degrees of it. Example: at -172, |-170 - (-172)| =
                // 2, so there is no move; at 0 the distance is 170, so it moves.
                if ((ds == null) || (ds.IsConnect == false)) { return false; }

                // 現在位置を取得する
                double nowMoveAng;
                // A position that does not parse as a number aborts the move.
                if (double.TryParse(ds.CurrentPosUserDegResult.Value, out nowMoveAng) != true) { return false; }

                // 現在位置が-170°から5°より離れている場合
                if (5 < Math.Abs(-170 - nowMoveAng))
                {
                    // -170°へ移動する
                    result = _valrivel.S3_MDIdataInputAndExec("G90A-170F2");

                    // 移動完了待ち
                    if (MoveWait(-170) != true) { return false; }
                }
            }
            else
            {
                // Example: 12.5 produces "G90.1A12.500F2".
                string moveAngleStr = String.Format(Control.FORMAT, moveAngle);
                string moveAngCode = String.Format("G90.1A{0}F2", moveAngleStr);
                result = _valrivel.S3_MDIdataInputAndExec(moveAngCode);

                // 移動完了待ち
                if (MoveWait(moveAngle) != true) { return false; }
            }

            _valrivel.L7_ParamDataIn(2, "0.3", true);

            return true;
        }

        /// <summary>
        /// Reads the resolver type code into GetResType. Returns an empty string on success, or a
        /// localized error message when a driver exchange does not finish normally.
        /// </summary>
        public string ResolvTypeChk()
        {
            int rType = 0;

            if (IsResolveGetPrmType())
            {
                // 送信
                ValrivelCommLibrary.ValrivelCommResult result = _valrivel.L9_ParamDataOut(1009);

                // 判定（送信完了の時のみ実行）
                if (result.Result == ValrivelCommLibrary.CONNECT_RESULT.NORMAL)
                {
                    // The number starts at character index 14 of the reply. A shorter reply, or
                    // text that does not parse, leaves rType at 0, which GetViewResolvType treats
                    // as two-way.
                    if (14 < result.Value.Length)
                    {
                        int.TryParse(result.Value.Substring(14), out rType);
                    }
                }
                else
                {
                    return GetErrorMess(result);
                }

                _rchckData.GetResType = rType;
            }
            else
            {
                // 送信
                ValrivelCommLibrary.ValrivelCommResult result = _valrivel.L88_ModelInformation();

                // 判定（送信完了の時のみ実行）
                if (result.Result == ValrivelCommLibrary.CONNECT_RESULT.NORMAL)
                {
                    double version;
                    // A version that cannot be read is treated as 0, which selects the first query
                    // string.
                    if (SRC.DriverTypeManager.GetVer(result.Value, out version) != true)
                    {
                        version = 0;
                    }

                    string command = "";
                    // Below 3, from 3 to below 3.5, and 3.5 or higher each send a different query;
                    // for example, version 3.2 selects the second.
                    if (version < 3)
                    {
                        command = "0007FF8";
                    }
                    else if (version < 3.5)
                    {
                        command = "A007FF8";
                    }
                    else
                    {
                        command = "0203FF8";
                    }

                    ValrivelCommLibrary.ValrivelCommResult result2 = _valrivel.L2_BrakeStatusOut(command);

                    // 判定（送信完了の時のみ実行）
                    if (result2.Result == ValrivelCommLibrary.CONNECT_RESULT.NORMAL)
                    {
                        // Parsed as hexadecimal with only the low byte kept: "1A02" gives 0x1A02 &
                        // 0xFF = 0x02, a three-way code. A failed parse stores 0.
                        int.TryParse(result2.Value, System.Globalization.NumberStyles.HexNumber, null, out rType);
                        rType = rType & 0xFF;

                        _rchckData.GetResType = rType;
                    }
                    else
                    {
                        return GetErrorMess(result2);
                    }
                }
                else
                {
                    return GetErrorMess(result);
                }
            }
            return String.Empty;
        }



        /// <summary>
        /// Codes 0x00 and 0xFF map to two-way, and 0x01 or 0x02 to three-way. Any other code leaves
        /// ResType as it was, which is two-way by default.
        /// </summary>
        public RchckData.RES_TYPE GetViewResolvType()
        {
            if ((_rchckData.GetResType == 0x00) || (_rchckData.GetResType == 0xFF)) { _rchckData.ResType = RchckData.RES_TYPE.Res2Way; }            // 2Way分解能は0
            else if ((_rchckData.GetResType == 0x01) || (_rchckData.GetResType == 0x02)) { _rchckData.ResType = RchckData.RES_TYPE.Res3Way; }       // 3Way分解能は1 or 2

            return _rchckData.ResType;
        }

        /// <summary>
        /// Stores and returns the model name followed by the driver type in square brackets.
        /// </summary>
        public string GetModelType(string driverType)
        {
            // 機種名[ドライバタイプ]
            _rchckData.ModelType = _resource.ModelName + "[" + driverType + "]";

            return _rchckData.ModelType;
        }

        /// <summary>
        /// Run begins from NextMoveAngle, so this should precede Start. It rewinds the angle and
        /// clears the counters and per-step arrays, but leaves ResType, GetResType and the time and
        /// display strings as they are.
        /// </summary>
        public void StartRdataReset()
        {
            _rchckData.NextMoveAngle = _rchckData.StartAngleValue;

            _rchckData.GearInt = 0;
            _rchckData.AlarmCnt = 0;
            _rchckData.DataCnt = 0;
            _rchckData.CogMax = 0;

            Array.Clear(_rchckData.Ang0, 0, _rchckData.Ang0.Length);
            Array.Clear(_rchckData.AngNow, 0, _rchckData.AngNow.Length);
            Array.Clear(_rchckData.X1Data, 0, _rchckData.X1Data.Length);
            Array.Clear(_rchckData.X132Data, 0, _rchckData.X132Data.Length);
            // Clearing the string arrays Alm and Cog sets their entries to null, not to empty
            // strings.
            Array.Clear(_rchckData.Alm, 0, _rchckData.Alm.Length);
            Array.Clear(_rchckData.Cog, 0, _rchckData.Cog.Length);

            Array.Clear(_rchckData.TwoRData, 0, _rchckData.TwoRData.Length);
            Array.Clear(_rchckData.Three1RData, 0, _rchckData.Three1RData.Length);
            Array.Clear(_rchckData.Three2RData, 0, _rchckData.Three2RData.Length);
        }

        /// <summary>
        /// One measurement step at angle ang: move and wait, run M5M1, then read resolver counters
        /// into the histogram for ResType. It returns false only when the run flag is clear or the
        /// move wait fails. Alarms, including "CONNECT ERROR" from M5M1, raise AlarmCnt but do not
        /// stop the run.
        /// </summary>
        public bool RChk(double ang)
        {
            if (_runFlg != true) { return false; } // バックグラウンド実行時、強制停止にて停止する場合ここでオート停止する。

            // MDIモードへ切替
            _valrivel.M3_MDIMode();

            // 移動
            string moveAngleStr = String.Format(Control.FORMAT, ang);
            string moveAngCode = String.Format("G90.1A{0}F2", moveAngleStr);
            ValrivelCommLibrary.ValrivelCommResult result =  _valrivel.S3_MDIdataInputAndExec(moveAngCode);

            // 移動完了待ち
            if (MoveWait(ang) != true)
            {
                return false;
            }

            // M5M1の実行
            if (M5M1() != NO_ALARM)
            {
                // アラームありのカウント
                _rchckData.AlarmCnt++;
            }

            // 2Wayの場合
            if (_rchckData.ResType == RchckData.RES_TYPE.Res2Way)
            {
                int x1 = 0;
                int x132 = 0;

                // C and old drivers read parameters 48 and 49 with false as the second argument;
                // the others read 92 and 95 with true. A failed parse leaves 0.
                if (IsCOldDriver() == false)
                {
                    int.TryParse(_valrivel.L9_ParamDataOut(92, true).Value, out x1);
                    int.TryParse(_valrivel.L9_ParamDataOut(95, true).Value, out x132);
                }
                else
                {
                    int.TryParse(_valrivel.L9_ParamDataOut(48, false).Value, out x1);
                    int.TryParse(_valrivel.L9_ParamDataOut(49, false).Value, out x132);
                }

                // The raw, unscaled readings are stored and shown; the scaling below only affects
                // the histogram value.
                _rchckData.X1Data[_rchckData.DataCnt] = x1;
                _rchckData.X132Data[_rchckData.DataCnt] = x132;

                _rchckData.X1 = x1.ToString();
                _rchckData.X132 = x132.ToString();

                int x18_1;
                bool isMuAxdDriver = IsMuAxdDriver();

                // Scaling is chosen in this order. A type containing "EX" keeps bits 1 to 3 of x1
                // and divides x132 by 8192. MU or AXD keeps the low three bits of x1. All others
                // keep bits 2 to 4 of x1 and divide x132 by 512. Example: x1 = 20 gives (20 / 4) &
                // 7 = 5.
                if ((_resource.ConnectDriverType !=  null) && (_resource.ConnectDriverType.Contains("EX")))
                {
                    x1 = (x1 / 2) & 0x07;
                    x132 = x132 / 8192;
                }
                else if(isMuAxdDriver == true)
                {
                    x1 = x1 & 0x07;
                }
                else
                {
                    x1 = ((x1 / 4) & 0x07);
                    x132 = x132 / 512;
                }

                // The folding below depends only on IsMuAxdDriver, separately from the EX check
                // above. For MU or AXD, x132 is ignored and a value above 4 becomes negative, for
                // example 6 becomes -2, giving -3 to 4.
                if (isMuAxdDriver == true)
                {
                    if (0x04 < x1)
                    {
                        x18_1 = x1 - 8;
                    }
                    else
                    {
                        x18_1 = x1;
                    }
                }
                else
                {
                    // The difference is folded by 8 only once. Example: x1 = 1, x132 = 6 gives -5,
                    // plus 8 gives 3. A difference outside -11 to 12 stays out of range and is
                    // counted in GearInt by RDUpdate1.
                    x18_1 = x1 - x132;

                    if (0x04 < x18_1)
                    {
                        x18_1 -= 0x08;
                    }
                    else if (x18_1 < -3)
                    {
                        x18_1 += 0x08;
                    }
                }

                RDUpdate1(x18_1);
            }
            // 3Way場合
            else if(_rchckData.ResType == RchckData.RES_TYPE.Res3Way)
            {
                int x18_1 = 0;
                int x132_18 = 0;

                // C and old drivers read parameters 47 and 48, the others 94 and 92; a failed
                // parse leaves 0.
                if (IsCOldDriver() == false)
                {
                    int.TryParse(_valrivel.L9_ParamDataOut(94, true).Value, out x18_1);
                    int.TryParse(_valrivel.L9_ParamDataOut(92, true).Value, out x132_18);
                }
                else
                {
                    int.TryParse(_valrivel.L9_ParamDataOut(47, false).Value, out x18_1);
                    int.TryParse(_valrivel.L9_ParamDataOut(48, false).Value, out x132_18);
                }

                // Integer division truncates toward zero: 12288 becomes 3 and -5000 becomes -1.
                x18_1 = x18_1 / 4096;
                x132_18 = x132_18 / 4096;
                
                // Unlike the two-way path, these are the scaled values that get stored and
                // displayed.
                _rchckData.X1Data[_rchckData.DataCnt] = x18_1;
                _rchckData.X132Data[_rchckData.DataCnt] = x132_18;

                _rchckData.X1 = x18_1.ToString();
                _rchckData.X132 = x132_18.ToString();

                RDUpdate2(x18_1, x132_18);
            }

            return true;
        }

        /// <summary>
        /// Values -3 to 4 land in TwoRData[value + 3], so -3 goes to index 0 and 4 to index 7. Any
        /// other value adds to GearInt instead.
        /// </summary>
        private void RDUpdate1(int rData)
        {
            switch (rData)
            {
                case -3:
                    _rchckData.TwoRData[0]++;
                    break;
                case -2:
                    _rchckData.TwoRData[1]++;
                    break;
                case -1:
                    _rchckData.TwoRData[2]++;
                    break;
                case 0:
                    _rchckData.TwoRData[3]++;
                    break;
                case 1:
                    _rchckData.TwoRData[4]++;
                    break;
                case 2:
                    _rchckData.TwoRData[5]++;
                    break;
                case 3:
                    _rchckData.TwoRData[6]++;
                    break;
                case 4:
                    _rchckData.TwoRData[7]++;
                    break;
                default:
                    _rchckData.GearInt++;
                    break;
            }
        }
        /// <summary>
        /// Two independent histograms, each using index value + 8 for -8 to 7. Each out-of-range
        /// value adds one to GearInt, so a single step can add two.
        /// </summary>
        private void RDUpdate2(int x18_1, int x132_18)
        {
            switch (x18_1)
            {
                case -8:
                    _rchckData.Three1RData[0]++;
                    break;
                case -7:
                    _rchckData.Three1RData[1]++;
                    break;
                case -6:
                    _rchckData.Three1RData[2]++;
                    break;
                case -5:
                    _rchckData.Three1RData[3]++;
                    break;
                case -4:
                    _rchckData.Three1RData[4]++;
                    break;
                case -3:
                    _rchckData.Three1RData[5]++;
                    break;
                case -2:
                    _rchckData.Three1RData[6]++;
                    break;
                case -1:
                    _rchckData.Three1RData[7]++;
                    break;
                case 0:
                    _rchckData.Three1RData[8]++;
                    break;
                case 1:
                    _rchckData.Three1RData[9]++;
                    break;
                case 2:
                    _rchckData.Three1RData[10]++;
                    break;
                case 3:
                    _rchckData.Three1RData[11]++;
                    break;
                case 4:
                    _rchckData.Three1RData[12]++;
                    break;
                case 5:
                    _rchckData.Three1RData[13]++;
                    break;
                case 6:
                    _rchckData.Three1RData[14]++;
                    break;
                case 7:
                    _rchckData.Three1RData[15]++;
                    break;
                default:
                    _rchckData.GearInt++;
                    break;
            }

            switch (x132_18)
            {
                case -8:
                    _rchckData.Three2RData[0]++;
                    break;
                case -7:
                    _rchckData.Three2RData[1]++;
                    break;
                case -6:
                    _rchckData.Three2RData[2]++;
                    break;
                case -5:
                    _rchckData.Three2RData[3]++;
                    break;
                case -4:
                    _rchckData.Three2RData[4]++;
                    break;
                case -3:
                    _rchckData.Three2RData[5]++;
                    break;
                case -2:
                    _rchckData.Three2RData[6]++;
                    break;
                case -1:
                    _rchckData.Three2RData[7]++;
                    break;
                case 0:
                    _rchckData.Three2RData[8]++;
                    break;
                case 1:
                    _rchckData.Three2RData[9]++;
                    break;
                case 2:
                    _rchckData.Three2RData[10]++;
                    break;
                case 3:
                    _rchckData.Three2RData[11]++;
                    break;
                case 4:
                    _rchckData.Three2RData[12]++;
                    break;
                case 5:
                    _rchckData.Three2RData[13]++;
                    break;
                case 6:
                    _rchckData.Three2RData[14]++;
                    break;
                case 7:
                    _rchckData.Three2RData[15]++;
                    break;
                default:
                    _rchckData.GearInt++;
                    break;
            }
        }

        /// <summary>
        /// Measures drift after switching to jog mode and reads the alarm, recording both at index
        /// DataCnt. It depends on MoveWait having just stored the reached position in
        /// AngNow[DataCnt], which it compares against and then overwrites with the settled
        /// position.
        /// </summary>
        private string M5M1()
        {
            string alarm = String.Empty;

            _valrivel.M5_JogMode();

            double nowPos;

            // 移動完了待ち
            bool isCOldDriver = IsCOldDriver();
            // C and old drivers are polled with MovingChk up to 100 times until motion stops; the
            // others wait a fixed 1000 ms.
            if (isCOldDriver == true)
            {
                for (int i = 0; i < 100; i++)
                {
                    if (MovingChk() != true) { break; }
                }
            }
            else
            {
                System.Threading.Thread.Sleep(ResDataMax);
            }

            ValrivelCommLibrary.DriverStatusClass dst = _resource.DriverStatusClass;

            // Without a connection the step records "CONNECT ERROR" as its alarm and skips the
            // drift measurement and the mode change.
            if ((dst == null) || (dst.IsConnect == false))
            {
                alarm = "CONNECT ERROR";

                _rchckData.AlarmStr = alarm;
                _rchckData.Alm[_rchckData.DataCnt] = alarm;

                return alarm;
            }

            // An unparsable position is taken as 0, which then shows as a large drift.
            if (double.TryParse(dst.CurrentPosUserDegResult.Value, out nowPos) != true) { nowPos = 0; }

            _rchckData.NowAngle = String.Format(Control.FORMAT, nowPos);

            // Drift is the reached position minus the settled position, adjusted only when it
            // exceeds 270 in size. Example: 179.99 - (-179.98) = 359.97, minus 360 gives -0.03.
            double angCog = _rchckData.AngNow[_rchckData.DataCnt] - nowPos;
            if (270 < angCog) { angCog -= 360; } // +/- をまたいだ移動した場合を考慮
            if (angCog < (-270)) { angCog += 360; }

            _rchckData.AngNow[_rchckData.DataCnt] = nowPos;


            _rchckData.Diff = String.Format(Control.FORMAT, angCog);


            _rchckData.Cog[_rchckData.DataCnt] = _rchckData.Diff;
            // CogMax keeps the largest absolute drift of the run, narrowed to float.
            if (_rchckData.CogMax < Math.Abs(angCog)) { _rchckData.CogMax = (float)Math.Abs(angCog); }
            _rchckData.MaxDiff = String.Format(Control.FORMAT, _rchckData.CogMax);

            bool isTsThMuAxdDriver = IsTsThMuAxdDriver();
            // EX types, and TS, TH, MU and AXD types, switch to M10 mode before the alarm is read;
            // the others switch to automatic operation mode.
            if ((_resource.ConnectDriverType.Contains("EX")) || (isTsThMuAxdDriver == true))
            {
                _valrivel.M10_Mode();
            }
            else
            {
                _valrivel.M1_AutomaticOperationMode();
            }

            // 誤報防止の待ち時間
            if (isCOldDriver == true)
            {
                System.Threading.Thread.Sleep(ResDataMax);
            }

            // アラーム1桁目信号取得
            alarm = _valrivel.L1_AlarmNumOut().Value;

            // For drivers other than C and old, a nonzero parameter 90 replaces the alarm text
            // read with "ALM F". An unparsable value counts as 0.
            if (isCOldDriver != true)
            {
                int intParam90;
                int.TryParse(_valrivel.L9_ParamDataOut(90, true).Value, out intParam90);

                if (intParam90 != 0)
                {
                    alarm = "ALM F";
                }
            }

            // The alarm text is stored before normalization, so "ALM7 " still appears in AlarmStr
            // and Alm even though the method returns NO_ALARM for it.
            _rchckData.AlarmStr = alarm;
            _rchckData.Alm[_rchckData.DataCnt] = alarm;


            // The comparison includes the trailing space.
            if (alarm == "ALM7 ") { alarm = NO_ALARM; }
            if (alarm == String.Empty) { alarm = NO_ALARM; }

            return alarm;
        }

        /// <summary>
        /// 移動中かどうかを確認する
        /// </summary>
        /// <returns>true: 移動中  false: 停止または未接続</returns>
        private bool MovingChk()
        {
            // Each of the two position samples follows a sleep of MoveWaitValue milliseconds,
            // taken as 0 when the text is missing or not an integer, so one call lasts about twice
            // that.
            int waitTime;
            int.TryParse(_rchckData.MoveWaitValue, out waitTime);

            System.Threading.Thread.Sleep(waitTime);

            ValrivelCommLibrary.DriverStatusClass dst = _resource.DriverStatusClass;
            if ((dst == null) || (dst.IsConnect == false)) { return false; }

            ValrivelCommLibrary.ValrivelCommResult result = dst.CurrentPosUserDegResult;
            double nowPos1 = 0;
            if (result == null) { nowPos1 = 0; }
            else
            {
                if (double.TryParse(result.Value, out nowPos1) != true) { nowPos1 = 0; }
            }

            System.Threading.Thread.Sleep(waitTime);

            double nowPos2 = 0;
            result = dst.CurrentPosUserDegResult;
            if (result == null) { nowPos2 = 0; }
            else
            {
                if (double.TryParse(result.Value, out nowPos2) != true) { nowPos2 = 0; }
            }

            // A sample that is missing or unparsable reads as 0, so a failed read on only one of
            // the two can register as movement.
            if (0.01f < Math.Abs(nowPos1 - nowPos2)) { return true; }

            return false;
        }

        /// <summary>
        /// Polls every 500 ms until the position is within 0.05 degrees of moveAngle. It gives up
        /// after 101 polls (about 50 s), on disconnect, on an unparsable position, or when neither
        /// run flag is set. On success it records the target and the reached position at index
        /// DataCnt.
        /// </summary>
        public bool MoveWait(double moveAngle)
        {
            double nowAngle = 0;
            double mosAngle;
            int cnt = 0;

            // 移動角度を表示用として保存
            _rchckData.MoveAngle = String.Format(Control.FORMAT, moveAngle);

            // 移動完了待ち
            do
            {
                if ((_runFlg != true) && (_StartMoveRunFlg != true)) { return false; } // バックグラウンド実行時、強制停止にて停止する場合ここでオート停止する。

                // 接続機器がない場合
                ValrivelCommLibrary.DriverStatusClass ds = _resource.DriverStatusClass;
                if ((ds == null) || (ds.IsConnect == false)) { return false; }

                // 現在位置を取得する
                if (double.TryParse(ds.CurrentPosUserDegResult.Value, out nowAngle) != true) { return false; }

                _rchckData.NowAngle = string.Format(Control.FORMAT, nowAngle);

                // 移動誤差の計算
                mosAngle = moveAngle - nowAngle;

                // Example: target 179 and current -179 give 358, adjusted to -2, so the wait
                // measures the short way round.
                if (270 < mosAngle) { mosAngle -= 360; } // +/- をまたいだ移動した場合を考慮
                if (mosAngle < (-270)) { mosAngle += 360; }

                //待ち時間
                System.Threading.Thread.Sleep(500);

                // The error is computed before the sleep, so the loop condition uses the position
                // read before the latest 500 ms pause.
                cnt++;
                if(100 < cnt) { return false; }
            }
            while (Math.Abs(mosAngle) > 0.05);


            // 移動角度／現在位置を保存
            _rchckData.Ang0[_rchckData.DataCnt] = moveAngle;
            _rchckData.AngNow[_rchckData.DataCnt] = nowAngle;

            return true;
        }
        /// <summary>
        /// C and old types select the older parameter numbers, the MovingChk-based wait and the
        /// extra 1000 ms pause used elsewhere in this class.
        /// </summary>
        public bool IsCOldDriver()
        {
            // C Or Old
            if (_resource.ConnectDriverType == SRC.ResourceManager.C_TYPE) { return true; }
            else if (_resource.ConnectDriverType == SRC.ResourceManager.OLD_TYPE) { return true; }

            return false;
        }

        /// <summary>
        /// True for the MU type or any type DriverTypeManager reports as AXD. This selects the
        /// simpler two-way scaling and folding in RChk.
        /// </summary>
        public bool IsMuAxdDriver()
        {
            // MU AXD
            if (_resource.ConnectDriverType == SRC.ResourceManager.MU_TYPE) { return true; }
            else if (SRC.DriverTypeManager.IsAXDDriver(_resource.ConnectDriverType) == true) { return true; }

            return false;
        }

        public bool IsMuDriver()
        {
            // MU
            if (_resource.ConnectDriverType == SRC.ResourceManager.MU_TYPE) { return true; }

            return false;
        }

        /// <summary>
        /// Together with EX types, these are the types that M5M1 switches to M10 mode.
        /// </summary>
        public bool IsTsThMuAxdDriver()
        {
            // TS TH MU AXD
            if (_resource.ConnectDriverType == SRC.ResourceManager.TS_TYPE) { return true; }
            else if (_resource.ConnectDriverType == SRC.ResourceManager.TH_TYPE) { return true; }
            else if (_resource.ConnectDriverType == SRC.ResourceManager.MU_TYPE) { return true; }
            else if (SRC.DriverTypeManager.IsAXDDriver(_resource.ConnectDriverType) == true) { return true; }

            return false;
        }

        /// <summary>
        /// For these types, ResolvTypeChk reads parameter 1009 instead of querying model
        /// information.
        /// </summary>
        private bool IsResolveGetPrmType()
        {
            // パラメータから分解能を取得するドライバータイプ
            if (_resource.ConnectDriverType == SRC.ResourceManager.GS_TYPE) { return true; }
            else if (_resource.ConnectDriverType == SRC.ResourceManager.GH_TYPE) { return true; }
            else if (_resource.ConnectDriverType == SRC.ResourceManager.TS_TYPE) { return true; }
            else if (_resource.ConnectDriverType == SRC.ResourceManager.TH_TYPE) { return true; }
            else if (_resource.ConnectDriverType == SRC.ResourceManager.MU_TYPE) { return true; }
            else if (_resource.ConnectDriverType == SRC.ResourceManager.XS_TYPE) { return true; }

            // オプションドライバにも対応
            else if (SRC.DriverTypeManager.IsAXDDriver(_resource.ConnectDriverType) == true) { return true; }

            return false;
        }
        /// <summary>
        /// Timeout and send errors have their own localized texts. Every other result, including
        /// NORMAL if one is passed, falls back to the connection-error text.
        /// </summary>
        private String GetErrorMess(ValrivelCommLibrary.ValrivelCommResult commResult)
        {
            String errorMess;
            if (commResult.Result == ValrivelCommLibrary.CONNECT_RESULT.TIMEOUT)
            {
                errorMess = _resource.getLanguage("RES_ID_TIMEOUT_ERR_MESSAGE");
            }
            else if (commResult.Result == ValrivelCommLibrary.CONNECT_RESULT.SENDL_ERROR)
            {
                errorMess = _resource.getLanguage("RES_ID_SENDL_ERR_MESSAGE");
            }
            else
            {
                errorMess = _resource.getLanguage("RES_ID_CONNECT_ERR_MESSAGE");
            }
            return errorMess;
        }
    }
}
