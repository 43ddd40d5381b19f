/*
 * Wraps a SerialCom link to the driver. Each protocol command is a method that builds the command
 * text and returns the reply as a ValrivelCommResult. Connection creates the SerialCom and
 * remembers the port name for RetryConnection. Until Connection is called, _serialCom is null and
 * the command methods return a CONNECT_ERR result with an empty value instead of sending. Most
 * commands go through SendSingleData; waveform and memory dumps use SendMultiData, and several L80
 * reads parse their reply with ExpandValuesIntoArray. L80 2 and L80 0 also start and stop a
 * background I/O monitor in SerialCom, whose parsed lines are fetched with L81_GetIoMonitorData.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System.ComponentModel.Design;
using static System.IO.Ports.SerialPort;
using System.Security.AccessControl;
using System.Transactions;
using System.Security.Cryptography.X509Certificates;
using System.ComponentModel.Design.Serialization;

namespace ValrivelCommLibrary
{
    // 通信ライブラリ　管理クラス
    public class ValrivelComm
    {
        /// <summary>
        /// Null until Connection. Discconnect closes it but leaves it assigned, so afterwards the
        /// command methods still reach this closed instance instead of returning CONNECT_ERR.
        /// </summary>
        private SerialCom? _serialCom;
        /// <summary>
        /// Port name given to the last Connection call, reused by RetryConnection; null before the
        /// first connect.
        /// </summary>
        private string? _portName;

        // COMポート情報リストを取得
        public static string[] GetPortNames()
        {
            return SerialCom.GetPortNames();
        }
        
        /// <summary>
        /// No port is opened here; the instance is unusable for commands until Connection succeeds.
        /// </summary>
        public ValrivelComm() {
            // 通信機能クラスインスタンス変数初期化
            _serialCom = null;
        }

        // 接続
        public CONNECT_RESULT Connection(string portName)
        {
            // 接続する際のポート名を保持(再接続時に使用)
            _portName = portName;

            // A new SerialCom is created on every call. The port name is stored before the open
            // attempt, so RetryConnection reuses it even when this attempt fails.
            _serialCom = new SerialCom(portName);
            if (_serialCom.Connection() == false) {
                //接続失敗
                return CONNECT_RESULT.FAILURE;
            }
            return CONNECT_RESULT.SUCCESS;
        }

        // 前回の接続を切断し再接続する
        public CONNECT_RESULT RetryConnection()
        {
            // Closes the current port before reopening the saved one, then reduces any non-SUCCESS
            // outcome to FAILURE.
            Discconnect();
            var result = Connection(_portName);
            if (result != CONNECT_RESULT.SUCCESS)
            {
                return CONNECT_RESULT.FAILURE;
            }
            return CONNECT_RESULT.SUCCESS;
        }

        // 切断
        public void Discconnect() {
            // Only closes the port. IsOpen afterwards reports SerialCom's own state rather than
            // taking the null branch.
            if (_serialCom != null) {
                _serialCom.Close();
            }
        }

        // 接続状態を問い合わせる
        public bool IsOpen()
        {
            if (_serialCom == null)
            {
                return false;
            }
            // False before Connection; otherwise the answer comes from SerialCom, including after
            // Discconnect.
            return _serialCom.IsOpen();
        }

        // 接続しているポート名を取得
        public string? GetPortName()
        {
            return _portName;
        }

        // モニタータスクがバックグラウンドで動いているかどうか。
        // モニタータスクがバックグラウンドで動いている間はコマンドを発行できないので、
        // コマンドを発行する際はこの処理で確認すること。
        public bool IsIoMonitorWork()
        {
            if( _serialCom == null)
            {
                return false;
            }
            // False when never connected; otherwise SerialCom's flag for the monitor started by
            // L80_2_StartIoMonitor.
            return _serialCom.IsIoMonitorWork;
        }

        // レスポンスが1つ返答されるコマンドの送信
        public ValrivelCommResult commandSendForSingle(string command, bool terminalMode = false)
        {
            if( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            // Sends any raw command text; terminalMode is forwarded unchanged to SendSingleData.
            var  command_response =  _serialCom.SendSingleData( command, terminalMode );
            return command_response;
        }
        // 受信バッファクリア
        public void ClearBuffer()
        {
            if ( _serialCom == null)
            {
                return;
            }
            // Discards data already received by SerialCom; does nothing before Connection.
            _serialCom.clearBuffer();
        }

        // ロボシリダードコマンド
        public ValrivelCommResult L1_AlarmNumOut()
        {
            // The command methods repeat this guard, so an unconnected instance never reaches
            // SerialCom and the caller gets a CONNECT_ERR result whose Value is empty.
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "L1";
            return _serialCom.SendSingleData(command);
        }

        public ValrivelCommResult L2_BrakeStatusOut(string ncProg)
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            // The argument follows after one space; DriverStatusClass passes one of its two brake
            // command strings here.
            command = "L2 " + ncProg;
            return _serialCom.SendSingleData(command);
        }

        public ValrivelCommResult L3_CurrentPosOut_Pulse_ACTR()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
           string command;
            command = "L3";
            // L3 to L6 send a bare code with no argument; DriverStatusClass calls all four on each
            // connected update.
            return _serialCom.SendSingleData(command);
        }

        public ValrivelCommResult L4_CurrentPosOut_Degree_ACTR()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "L4";
            return _serialCom.SendSingleData(command);
        }

        public ValrivelCommResult L5_CurrentPosOut_Pulse_G92()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "L5";
            return _serialCom.SendSingleData(command);
        }

        public ValrivelCommResult L6_CurrentPosOut_Degree_G92()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "L6";
            return _serialCom.SendSingleData(command);
        }

        //　加速度変更、速度変更
        // memFlg = falseの場合、L7でデータ書き込み
        // memFlg = trueの場合、L7Mでデータ書き込み
        //　数値化できないとMatchLimited Errorになる
        public ValrivelCommResult L7_ParamDataIn(int prmNum, string prmData, bool memFlg = false)
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            // memFlg picks the L7M form, otherwise L7. The parameter number and data follow,
            // separated by single spaces, so L7_ParamDataIn(14, "100", true) sends "L7M 14 100".
            // prmData is inserted exactly as given.
            if ( memFlg ==  true)
            {
                command = "L7M";
            }
            else
            {
                command = "L7";
            }
            command = command + " " + $"{prmNum} {prmData}";
            return _serialCom.SendSingleData(command);
        }
        // L70コマンド
        public ValrivelCommResult L70_ParamDataIn(int prmNum, string prmData, bool memFlg = false)
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            // Same layout as L7 with the L70 and L70M prefixes; L70_ParamDataIn(15, "50") sends
            // "L70 15 50".
            if ( memFlg ==  true)
            {
                command = "L70M";
            }
            else
            {
                command = "L70";
            }
            command = command + " " + $"{prmNum} {prmData}";
            return _serialCom.SendSingleData(command);
        }

        // L9コマンド
        public ValrivelCommResult L9_ParamDataOut(int prmNum, bool memFlg = false)
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            // DriverStatusClass always passes memFlg true, so its reads go out as, for example,
            // "L9M 14".
            if ( memFlg ==  true)
            {
                command = "L9M";
            }
            else
            {
                command = "L9";
            }
            command = command + " " + $"{prmNum}";
            return _serialCom.SendSingleData(command);
        }

        public ValrivelCommResult L10_ProgNumOut()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "L10";
            // The reply is returned as is; no parsing is done here.
            return _serialCom.SendSingleData(command);
        }

        public ValrivelCommResult L11_NcProgIn(string ncProg)
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            // The program text is appended verbatim after one space.
            command = "L11 " + ncProg;
            return _serialCom.SendSingleData(command);
        }

        public ValrivelCommResult L12_NcProgOut(int ncProgNum)
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            // The number is written as decimal text, so L12_NcProgOut(7) sends "L12 7"; L16 and
            // L17 follow the same pattern.
            command = "L12 " + $"{ncProgNum}";
            return _serialCom.SendSingleData(command);
        }

        public ValrivelCommResult L13_NcProgNumDirectoryOut()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "L13";
            return _serialCom.SendSingleData(command);
        }

        public ValrivelCommResult L16_NcProgOut(int progNum)
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "L16 " + $"{progNum}";
            return _serialCom.SendSingleData(command);
        }

        public ValrivelCommResult L17_NcProgDel(int progNum)
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "L17 " + $"{progNum}";
            return _serialCom.SendSingleData(command);
        }

        // progNum1 → 対象
        // progNum2 → 変更名
        public ValrivelCommResult L18_NcProgDel(int nowProgNum, int newProgNum)
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            // nowProgNum is sent before newProgNum, so L18_NcProgDel(3, 5) sends "L18 3 5".
            command = "L18" + " " + $"{nowProgNum}" + " " + $"{newProgNum}";
            return _serialCom.SendSingleData(command);
        }

        public ValrivelCommResult L19_NextExecOneBlockOfProgOut()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "L19";
            return _serialCom.SendSingleData(command);
        }

        public ValrivelCommResult L21_ModeOut()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "L21";
            return _serialCom.SendSingleData(command);
        }

        public ValrivelCommResult L88_ModelInformation()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "L88";
            return _serialCom.SendSingleData(command);
        }

        /// <summary>
        /// Sends L89, a different code from the L21 sent by L21_ModeOut.
        /// </summary>
        public ValrivelCommResult L89_ModeOut()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "L89";
            return _serialCom.SendSingleData(command);
        }

        public ValrivelCommResult L91_AlarmHistoryOut()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "L91";
            return _serialCom.SendSingleData(command);
        }

        ////////波形関連
        //　L1...コマンド
        public ValrivelCommResult L15_SpeedWaveformMeasuredValue()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "L15";
 
            // Reply collected with SendMultiData(command, 1000, 3000), the same arguments passed
            // for L80 67, L20 and L80 66.
            return _serialCom.SendMultiData( command, 1000, 3000 );
        }

        //　16進数(内部値)⇒標準単位値
        public ValrivelCommResult L80_67_SpeedWaveformMeasuredValue()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "L80 67";

            return _serialCom.SendMultiData( command, 1000, 3000 );
        }

        // 16進数(内部値)⇒物理単位値(解像度から計算した値)
        public ValrivelCommResult L80_41_SpeedWaveformMeasuredValue()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "L80 41";
            
            var result = _serialCom.SendSingleData( command, false );
            // The L80 41 to 47 replies are read as one line whose first space-separated token is a
            // count. ExpandValuesIntoArray turns that line into ArrayValue and ArrayValueInt. The
            // result is returned even when that parsing leaves the constructor's arrays in place.
            result.ExpandValuesIntoArray();
            return result;
        }

        public ValrivelCommResult L80_42_SpeedWaveformMeasuredValue()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "L80 42";

            
            var result = _serialCom.SendSingleData( command, false );
            result.ExpandValuesIntoArray();
            return result;
        }

        public ValrivelCommResult L80_43_SpeedWaveformMeasuredValue()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "L80 43";

            
            var result = _serialCom.SendSingleData( command, false );
            // Identical to the other single-line L80 waveform reads apart from the sub-code after
            // "L80 ".
            result.ExpandValuesIntoArray();
            return result;
        }

        public ValrivelCommResult L80_44_SpeedWaveformMeasuredValue()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "L80 44";
           
            var result = _serialCom.SendSingleData( command, false );
            result.ExpandValuesIntoArray();
            return result;
        }

        public ValrivelCommResult L80_45_SpeedWaveformMeasuredValue()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "L80 45";
            
            var result = _serialCom.SendSingleData( command, false );
            result.ExpandValuesIntoArray();
            return result;
        }

        public ValrivelCommResult L80_46_SpeedWaveformMeasuredValue()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "L80 46";
            
            var result = _serialCom.SendSingleData( command, false );
            result.ExpandValuesIntoArray();
            return result;
        }

        ///// L3...コマンド
        ////　内部値配列
        public ValrivelCommResult L20_SpeedWaveformMeasuredValue()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "L20";
            
            // Same SendMultiData arguments as L15; only the command code differs.
            return _serialCom.SendMultiData( command, 1000, 3000 );
        }

        ////　標準単位値
        public ValrivelCommResult L80_66_SpeedWaveformMeasuredValue()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "L80 66";
            
            return _serialCom.SendMultiData( command, 1000, 3000 );
        }

        // 物理単位値(解像度から計算した値)
        public ValrivelCommResult L80_47_SpeedWaveformMeasuredValue()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "L80 47";
            
            var result = _serialCom.SendSingleData( command, false );
            // Expanded in the same way as L80 41 to 46, so ArrayValueInt holds 0 for any token
            // that is not an integer.
            result.ExpandValuesIntoArray();
            return result;
        }

        public ValrivelCommResult L23_SpeedWaveformTriggerON(ushort timeout)
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "L23";
           
            // The caller's timeout is passed as the third argument, where the fixed multi-data
            // reads pass 3000; the second argument is 2 here.
            return _serialCom.SendMultiData( command, 2, timeout );
        }

        public ValrivelCommResult L99_RAMDataHexOut(string startAddress, string endAddress)
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            // Start and end addresses are inserted verbatim, separated by single spaces, as in
            // "L99 " + startAddress + " " + endAddress.
            command = "L99" + " " + startAddress + " " + endAddress;
            
            return _serialCom.SendMultiData( command,  3, 3000);
        }

        // ドライブ指令
        public ValrivelCommResult S1_StartUp()
        {        
            // The S and M commands other than S3 are sent as the bare code with no argument.
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "S1";
            
            return _serialCom.SendSingleData( command );
        }

        public ValrivelCommResult S2_ProgramStop()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "S2";
            
            return _serialCom.SendSingleData( command );
        }

        public ValrivelCommResult S3_MDIdataInputAndExec(string NcCode)
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            // NcCode is appended verbatim after one space.
            command = "S3" + " " + NcCode;
            
            return _serialCom.SendSingleData( command );
        }

        public ValrivelCommResult S4_ReturnToOrigin()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "S4";
            
            return _serialCom.SendSingleData( command);
        }

        public ValrivelCommResult S5_JogCW()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "S5";
            
            return _serialCom.SendSingleData( command);
        }

        public ValrivelCommResult S6_JogCCW()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "S6";
      
            return _serialCom.SendSingleData( command);
        }

        public ValrivelCommResult S7_AlarmReset()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "S7";
        
            return _serialCom.SendSingleData( command);
        }

        public ValrivelCommResult S8_CurrentStepCommand()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command = "S8";
        
            // The reply is returned unchanged; its Value holds whatever text SendSingleData
            // produced.
            var commResult = _serialCom.SendSingleData(command);
            return commResult;
        }

        public ValrivelCommResult S10_AnswerReply()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command = "S10";
        
            return _serialCom.SendSingleData(command);
        }

        public ValrivelCommResult S20_ContinuousRotationStop()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "S20";
        
            return _serialCom.SendSingleData( command);
        }

        // ドライブモード指令
        public ValrivelCommResult M1_AutomaticOperationMode()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "M1";

            return _serialCom.SendSingleData( command);
        }

        public ValrivelCommResult M2_SingleBlockMode()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "M2";

            return _serialCom.SendSingleData( command);
        }

        public ValrivelCommResult M3_MDIMode()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "M3";

            return _serialCom.SendSingleData( command);
        }

        public ValrivelCommResult M4_JogMode()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "M4";

            return _serialCom.SendSingleData( command);
        }

        /// <summary>
        /// Sends M5, a different code from M4_JogMode despite the shared name.
        /// </summary>
        public ValrivelCommResult M5_JogMode()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "M5";

            return _serialCom.SendSingleData( command);
        }

        public ValrivelCommResult M6_PulseTrainInputMode()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "M6";

            return _serialCom.SendSingleData( command);
        }

        public ValrivelCommResult M7_NetworkOperationMode()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "M7";

            return _serialCom.SendSingleData( command);
        }

        public ValrivelCommResult M10_Mode()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "M10";

            return _serialCom.SendSingleData( command);
        }

        public ValrivelCommResult L80_2_StartIoMonitor(short driverClass=0)
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "L80 2";

            // バックグラウンドで動かすモニタータスクの有効化
            var commResult = _serialCom.SendSingleData( command);

            // モニタータスク停止要求フラグを停止していない状態に。
            _serialCom.SetIoMonitorStopFlg(false);

            // The stop flag is cleared before the reply is checked, so it is false even when L80 2
            // fails. On failure the monitor is not started and the driver's reply is returned.
            if( commResult.Result != CONNECT_RESULT.SUCCESS)
            {
                return commResult;
            }

            // モニタータスクの有効化
            var isSuccess = _serialCom.StartIoMonitor(driverClass);
            // If SerialCom cannot start the monitor, the L80 2 reply is dropped and a FAILURE
            // result with an empty Value is returned. driverClass is forwarded to StartIoMonitor
            // unchanged.
            if( !isSuccess)
            {
                return new ValrivelCommResult(CONNECT_RESULT.FAILURE, "");
            }

            // On success the caller receives the reply to L80 2 itself, not anything from the
            // monitor.
            return commResult;
        }

        public ValrivelCommResult L80_0_StopIoMonitor()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "L80 0";

            // モニタータスク停止要求フラグを停止状態に。
            _serialCom.SetIoMonitorStopFlg(true);
            // The stop flag is raised before L80 0 is sent, and StopIoMonitor is called after the
            // send whatever the reply says.
            var commResult = _serialCom.SendSingleData( command );
            _serialCom.StopIoMonitor();
            return commResult;
        }
        /// <summary>
        /// Forwards to SerialCom.ReceiveIoData; does nothing before Connection.
        /// </summary>
        public void IoMonitorData()
        {
            if ( _serialCom == null)
            {
                return;
            }
            _serialCom.ReceiveIoData();
        }

        public Queue<IoMonitorData> L81_GetIoMonitorData()
        {
            if ( _serialCom == null)
            {
                return new Queue<IoMonitorData>();
            }
            // Returns SerialCom's queIoMonitorData. Before Connection a new empty queue is
            // returned instead, so callers need no null check.
            return _serialCom.queIoMonitorData;
        }

        public ValrivelCommResult L22_AlarmNumOut()
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            command = "L22";
            return _serialCom.SendSingleData(command);
        }

        public ValrivelCommResult L25_SwitchResolutionSwitching(string resolution)
        {
            if ( _serialCom == null)
            {
                return new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            }
            string command;
            // The resolution text follows after one space; L25_SwitchResolutionSwitching("2")
            // sends "L25 2".
            command = "L25" + " " + resolution;
            return _serialCom.SendSingleData(command);
        }

    }
}
