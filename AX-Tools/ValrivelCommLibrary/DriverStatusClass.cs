/*
 * Collects a snapshot of a servo driver's state. It sends a fixed series of read commands through
 * a shared ValrivelComm and keeps each reply as a ValrivelCommResult, which callers read through
 * properties they cannot set. UpdateDriverInfo forwards to readDriverInfo. That method records the
 * connection and AXD flags first. Then, only when connected, it refreshes position, mode, program
 * number, speed, acceleration, servo, brake, deviation, temperature, regenerative load and alarm,
 * in that order. The boolean arguments pick the parameter numbers and the brake command, so the
 * caller must know the driver type beforehand. Results not refreshed on a call keep their earlier
 * values, and all are null until the first connected update.
 */
using System.ComponentModel.Design.Serialization;
using System.Xml.Schema;

namespace ValrivelCommLibrary
{
    //　ドライバのステータスを管理するクラス
    public class DriverStatusClass
    {
        /// <summary>
        /// Brake-status arguments for L2_BrakeStatusOut and parameter numbers for L9_ParamDataOut;
        /// readDriverInfo chooses among them from the flags it is given.
        /// </summary>
        public static readonly string GET_BRAKE_OLD_CMD = "E200";
        public static readonly string GET_BRAKE_CMD = "5FFFFC0";
        public static readonly int GET_SERVO_NEW_PRM = 1022;
        public static readonly int GET_BRAKE_SERVO_PRM_AXD = 1024;
        public static readonly string NO_ALARM = "NO ALARM";
        public static readonly int SPEED_PRM = 14;
        public static readonly int ACC_TIME_PRM = 15;

        //　以下はdriverメーカごとに異なる可能性のあるパラメータ
        // これ以外にも異なる可能性があるパラメータがあるかもしれないので注意！
        // 位置偏差
        // EX : 19, ROBOSV : 18
        private readonly int POS_DEV_PRM    = 18;
        /// <summary>
        /// readDriverInfo uses the _EX number when typeEx is true and the plain number otherwise;
        /// the same rule picks between ACT_TEMP_PRM and ACT_TEMP_PRM_EX.
        /// </summary>
        private readonly int POS_DEV_PRM_EX = 19;

        // 実効値温度
        // EX : 36, ROBOSV : 24
        private readonly int ACT_TEMP_PRM    = 24;
        private readonly int ACT_TEMP_PRM_EX = 36;

        // 回生負荷率
        private readonly int REGEN_LOAD_FACTOR = 108;

        /// <summary>
        /// Every read in readDriverInfo goes through this instance. If it was never connected, its
        /// methods return CONNECT_ERR results, and those are stored like any other reply.
        /// </summary>
        private ValrivelComm _valrivel = null;

        /// <summary>
        /// Latest reply for each query. A reply whose Result is a failure still replaces the
        /// earlier one, so callers should check Result before using Value.
        /// </summary>
        private ValrivelCommResult _currentPosUserDegResult = null;
        private ValrivelCommResult _currentPosUserPlsResult = null;
        private ValrivelCommResult _currentPosActuatorDegResult = null;
        private ValrivelCommResult _currentPosActuatorPlsResult = null;
        private ValrivelCommResult _runModeResult = null;
        private ValrivelCommResult _programNoResult = null;
        private ValrivelCommResult _speedResult = null;
        private ValrivelCommResult _accTimeResult = null;
        private ValrivelCommResult _alarmResult = null;
        private ValrivelCommResult _breakResult = null;
        private ValrivelCommResult _servoResult = null;
        private ValrivelCommResult _posDevResult = null;
        private ValrivelCommResult _actTempResult = null;
        private ValrivelCommResult _regenLoadFactor = null;

        // コンストラクタ
        public DriverStatusClass(ValrivelComm valrivelComm)
        {
            this._valrivel = valrivelComm;
        }

        //　取得したドライバ情報
        // ユーザ絶対原点位置座標(度)
        public ValrivelCommResult CurrentPosUserDegResult{get => _currentPosUserDegResult; private set => _currentPosUserDegResult = value;}

        // ユーザ絶対原点位置座標(ドット)
        public ValrivelCommResult CurrentPosUserPlsResult{get => _currentPosUserPlsResult; private set => _currentPosUserPlsResult = value;}

        // アクチュエータ絶対原点位置座標(度)
        public ValrivelCommResult CurrentPosActuatorDegResult{get => _currentPosActuatorDegResult; private set => _currentPosActuatorDegResult = value;}

        // アクチュエータ絶対原点位置座標(ドット)
        public ValrivelCommResult CurrentPosActuatorPlsResult{get => _currentPosActuatorPlsResult; private set => _currentPosActuatorPlsResult = value;}

        // 運転モード情報
        public ValrivelCommResult RunModeResult{get => _runModeResult; private set => _runModeResult = value;}

        // プログラム番号情報
        public ValrivelCommResult ProgramNoResult{get => _programNoResult; private set => _programNoResult = value;}

        // 速度情報
        public ValrivelCommResult SpeedResult{get => _speedResult; private set => _speedResult = value;}

        // 加減速情報
        public ValrivelCommResult AccTimeResult{get => _accTimeResult; private set => _accTimeResult = value;}

        // 発生中アラーム
        public ValrivelCommResult AlarmResult{get => _alarmResult; private set => _alarmResult = value;}

        // ブレーキ励磁状態
        public ValrivelCommResult BreakResult{get => _breakResult; private set => _breakResult = value;}

        // サーボ指令状態
        public ValrivelCommResult ServoResult{get => _servoResult; private set => _servoResult = value;}

        // 位置偏差
        public ValrivelCommResult PosDevResult{get => _posDevResult; private set => _posDevResult = value;}

        // 実行温度
        public ValrivelCommResult ActTempResult{get => _actTempResult; private set => _actTempResult = value;}

        // 回生負荷率
        public ValrivelCommResult RegenLoadFactor{get => _regenLoadFactor; private set => _regenLoadFactor = value;}

        // サーボ新コマンド対応
        public bool IsServoNewCmd
        { 
            get;
            private set;
        }    = false;

        // 通信接続中
        public bool IsConnect 
        { 
            get;
            private set;
        }       = false;

        // AXDドライバ判定
        public bool IsAXDDriver
        { 
            get;
            private set;
        }       = false;

        // ドライバステータス 取得
        public void UpdateDriverInfo(bool connect, bool bleakOldCmd, bool servoNewCmd, bool typeEx, bool isAXDDriver)
        {
            // Single public entry point. With connect false, only IsConnect and IsAXDDriver change
            // and every stored result is left untouched.
            readDriverInfo(connect, bleakOldCmd, servoNewCmd, typeEx, isAXDDriver);
        }

        // 通信相手からドライバ情報を取得
        private void readDriverInfo(bool connect, bool bleakOldCmd, bool servoNewCmd, bool typeEx, bool isAXDDriver)
        {
            // RS232通信接続状態
            IsConnect = connect;

            // AXD ドライバ判定
            IsAXDDriver = isAXDDriver;

            // The two flags are written before this check, so a lost connection is still visible
            // to callers while the results from the last connected update stay readable.
            if( connect == false)
            {
                return;
            }

            // ユーザ絶対原点位置座標
            _currentPosUserDegResult = _valrivel.L6_CurrentPosOut_Degree_G92();
            _currentPosUserPlsResult = _valrivel.L5_CurrentPosOut_Pulse_G92();

            // アクチュエータ絶対原点位置座標
            _currentPosActuatorDegResult = _valrivel.L4_CurrentPosOut_Degree_ACTR();
            // Both coordinate systems are read in degrees and in pulses, four separate round
            // trips, before mode and program number.
            _currentPosActuatorPlsResult = _valrivel.L3_CurrentPosOut_Pulse_ACTR();

            // 運転モード
            _runModeResult = this._valrivel.L21_ModeOut();

            // 実行中プログラムNo
            _programNoResult = _valrivel.L10_ProgNumOut();

            // 速度設定値
            SpeedResult     = _valrivel.L9_ParamDataOut(SPEED_PRM, true);

            // 加減速
            _accTimeResult = _valrivel.L9_ParamDataOut(ACC_TIME_PRM, true);

            // サーボ外部指令、ブレーキ励磁状況取得
            IsServoNewCmd = servoNewCmd;
            // AXD drivers report servo command and brake state in one parameter, so a single L9
            // read fills both results with the same object; callers pick out the bits they need,
            // for example with Bits.
            if( isAXDDriver == true)
            {
                // サーボ外部指令、ブレーキ励磁状況取得
                _servoResult = _valrivel.L9_ParamDataOut(GET_BRAKE_SERVO_PRM_AXD, true);

                // ブレーキ励磁状況取得
                _breakResult = _servoResult;
            }
            else
            {
                // サーボ外部指令、ブレーキ励磁状況取得
                if( servoNewCmd == true)
                {
                    // 新コマンド
                    _servoResult = _valrivel.L9_ParamDataOut(GET_SERVO_NEW_PRM, true);
                }

                // On the non-AXD path the servo result above is refreshed only when servoNewCmd is
                // true and otherwise keeps its earlier value. The brake state is always read with
                // L2, using GET_BRAKE_CMD, or GET_BRAKE_OLD_CMD when bleakOldCmd is true.
                string getPrmCmd = GET_BRAKE_CMD;
                if( bleakOldCmd == true)
                {
                    // 旧コマンド
                    getPrmCmd = GET_BRAKE_OLD_CMD;
                }
                    // ブレーキ取得
                var L2Command = getPrmCmd;
                _breakResult = _valrivel.L2_BrakeStatusOut(L2Command);
            }

            // 位置偏差
            if( typeEx == true)
            {
                // Both reads use the L9M form because memFlg is passed as true, as for every
                // parameter read in this method.
                _posDevResult = _valrivel.L9_ParamDataOut(POS_DEV_PRM_EX, true);
                _actTempResult = _valrivel.L9_ParamDataOut(ACT_TEMP_PRM_EX, true);
            }
            else
            {
                _posDevResult = _valrivel.L9_ParamDataOut(POS_DEV_PRM, true);
                _actTempResult = _valrivel.L9_ParamDataOut(ACT_TEMP_PRM, true);
            }

            // 回生負荷率
            if( isAXDDriver == true)
            {
                // Only AXD drivers are queried here; for other drivers RegenLoadFactor keeps
                // whatever an earlier call stored, or null.
                _regenLoadFactor    = _valrivel.L9_ParamDataOut(REGEN_LOAD_FACTOR,true);
            }

            // 発生中アラーム
            _alarmResult = _valrivel.L1_AlarmNumOut();
        }

        /// <summary>
        /// Returns bit j of a as 0 or 1. For example, Bits(0b1010, 1) shifts to 0b101 and masks to
        /// 1, while Bits(0b1010, 2) gives 0. C# uses only the low five bits of the shift count for
        /// an int.
        /// </summary>
        public static int Bits(int a, int j)
        {
            return (a >> j) & 1;
        }
    }
}
