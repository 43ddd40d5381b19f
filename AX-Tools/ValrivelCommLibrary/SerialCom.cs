/*
 * Runs command/response exchanges with a device over a SerialPort. Each command is written with a
 * CR appended, and replies are read as CR+LF lines through ResponseDataFrame. Connection must
 * succeed before SendSingleData or SendMultiData do anything; otherwise they return CONNECT_ERR.
 * Each exchange runs inside lockObj, so it cannot interleave with the optional I/O monitor task.
 * StartIoMonitor starts that task; it polls or listens for lines and pushes IoMonitorData items
 * into queIoMonitorData until StopIoMonitor clears the work flag and waits for it.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Diagnostics;

namespace ValrivelCommLibrary
{

    public class SerialCom
    {
        /// <summary>
        /// COMポートオブジェクト
        /// </summary>
        private SerialPort myPort;

        /// <summary>
        /// COMポート名
        /// </summary>
        public string PortName { get; set; }

        /// <summary>
        /// ボーレート初期値 = 9600
        /// </summary>
        public int BaudRate { get; set; }

        /// <summary>
        /// パリティービット初期値 = 1
        /// </summary>
        public Parity Parity { get; set; }


        /// <summary>
        /// データビット初期値 = 7
        /// </summary>
        public int DataBits { get; set; }

        /// <summary>
        /// ストップビット初期値 = 1
        /// </summary>
        public StopBits StopBits { get; set; }

        /// <summary>
        /// 受信タイムアウト初期値 = 3000
        /// </summary>
        public ushort TimeOut { get; set; }

        /// <summary>
        /// When true, ReceiveIoMonitor still reads incoming lines but drops them instead of
        /// enqueueing them.
        /// </summary>
        private bool _ioMonitorStopFlg = false;
        /// <summary>
        /// Loop condition for both monitor loops. StartIoMonitor sets it and StopIoMonitor clears
        /// it. A monitor loop that ends on its own by return or break leaves it true.
        /// </summary>
        private bool _ioMonitorWorkFlg = false;
        public bool IsIoMonitorWork
        {
            get
            {
                return _ioMonitorWorkFlg;
            }
        }
        /// <summary>
        /// The running monitor task, which StopIoMonitor waits on and disposes.
        /// </summary>
        private Task _ioResvTask = null;
        /// <summary>
        /// Keeps each send-then-receive exchange whole, both for callers and for the monitor task.
        /// </summary>
        private object lockObj = new object();

        /// <summary>
        /// Filled by the monitor task while holding a lock on the queue object itself, so readers
        /// should lock the same object.
        /// </summary>
        public Queue<IoMonitorData> queIoMonitorData = new Queue<IoMonitorData>();

        private const ushort DefTimeOut = 3000;

        /// <summary>
        /// Defaults are 9600 baud, odd parity, 7 data bits, one stop bit and a 3000 ms timeout.
        /// </summary>
        public SerialCom(string portName)
        {
            PortName = portName;
            BaudRate = 9600;
            Parity = Parity.Odd;
            DataBits = 7;
            StopBits = StopBits.One;
            TimeOut = DefTimeOut;
        }

        /// <summary>
        /// 使用可能なシリアルポートを取得
        /// </summary>
        /// <returns></returns>
        public static string[] GetPortNames()
        {
            return SerialPort.GetPortNames();
        }

        /// <summary>
        /// ポートの状態を確認
        /// </summary>
        /// <returns></returns>
        public bool IsOpen()
        {
            return myPort != null && myPort.IsOpen;
        }

        /// <summary>
        /// ポートを開く
        /// </summary>
        /// <returns>ポートが開いた true / false</returns>
        public bool Connection()
        {
            // A new SerialPort is built on each call from the current property values, so change
            // properties before calling this.
            myPort = new SerialPort(PortName, BaudRate, Parity, DataBits, StopBits);
            myPort.Handshake = Handshake.XOnXOff;

            try
            {
                myPort.Open();
                // NewLine is set so that WriteLine in send ends each command with a CR only.
                myPort.NewLine = "\r";
            }
            catch (UnauthorizedAccessException)
            {
                // On failure the unopened port stays assigned, so IsOpen() returns false and the
                // send methods return CONNECT_ERR.
                return false;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// データ送信（アブソデックスに１行返す）
        /// </summary>
        /// <param name="sendMsg"></param>
        /// <param name="terminalMode"></param>
        /// <returns></returns>
        public ValrivelCommResult SendSingleData(string sendMsg,bool terminalMode = false)
        {

            // This CONNECT_ERR result is what the method returns when the port is missing or
            // closed.
            ValrivelCommResult result = new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            ResponseDataFrame DataFrame = new ResponseDataFrame();
            DataFrame._analyzesResult = CONNECT_RESULT.CONNECT_ERR;

            if (myPort == null)
            {
                return result;
            }

            if (!myPort.IsOpen)
            {
                return result;
            }

            lock (lockObj)
            {
                if (!send(sendMsg))
                {
                    return new ValrivelCommResult(CONNECT_RESULT.SENDL_ERR, "");
                }
                // Reads exactly one line, with the same "!" alarm and "*" error handling as
                // SendMultiData. It uses the TimeOut property as the limit.
                result = ReceiveMultiData(TimeOut, 1);
                // In terminal mode, bytes still arriving after the reply are discarded. The loop
                // repeats every 10 ms until BytesToRead reads zero.
                if (terminalMode)
                {
                    Thread.Sleep(1);
                    int byteToRead = myPort.BytesToRead;
                    while (byteToRead > 0)
                    {
                        myPort.DiscardInBuffer();
                        Thread.Sleep(10);
                        byteToRead = myPort.BytesToRead;
                    }
                }
            }
            return result;
        }

        private ValrivelCommResult ReceiveSingleData(ushort timeOut)
        {
            // Reads in bulk through ReceiveData, using the TimeOut property rather than the
            // timeOut argument.
            ResponseDataFrame DataFrame = ReceiveData(TimeOut);
            CONNECT_RESULT connectResult = DataFrame._analyzesResult;

            string responseData;
            responseData = DataFrame.getResponseData();
            // A reply of just "*" is the device's error response, and it is reported as ABNORMAL.
            if (responseData == "*")
            {
                //コマンド異常応答
                connectResult = CONNECT_RESULT.ABNORMAL;
            }

            return new ValrivelCommResult(connectResult, responseData);
        }

        /// <summary>
        /// データ送信（応答が複数行ある場合）
        /// </summary>
        /// <param name="sendMsg"></param>
        /// <param name="recvCount"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public ValrivelCommResult SendMultiData(string sendMsg,ushort recvCount = 1000 ,ushort timeout = DefTimeOut)
        {
            ValrivelCommResult result = new ValrivelCommResult(CONNECT_RESULT.CONNECT_ERR, "");
            ResponseDataFrame DataFrame = new ResponseDataFrame();
            DataFrame._analyzesResult = CONNECT_RESULT.CONNECT_ERR;

            if (myPort == null)
            {
                return result;
            }

            if (!myPort.IsOpen)
            {
                return result;
            }

            lock (lockObj)
            {
                if (!send(sendMsg))
                {
                    return new ValrivelCommResult(CONNECT_RESULT.SENDL_ERR, "");
                }
                result = ReceiveMultiData(timeout,recvCount);
            }
            return result;
        }

        /// <summary>
        /// Reads lines until recvCount is reached or a read does not succeed. With the default
        /// count, a reply shorter than 1000 lines ends on a timeout, so the result is TIMEOUT_ERR
        /// together with the lines already joined. The worst-case wait is recvCount × timeOut.
        /// </summary>
        private ValrivelCommResult ReceiveMultiData(ushort timeOut, ushort recvCount = 1000 )
        {
            int i = 0;
            CONNECT_RESULT connectResult = CONNECT_RESULT.SUCCESS;
            // Slots past the last line read stay null in the string array and 0 in the int array.
            string[] arrayRecvData = new string[recvCount];
            int[] arrayIntData = new int[recvCount];
            string recvData = "";
            bool occurAlarm = false;
        
            for (i = 0; i < recvCount; i++)
            {
                ResponseDataFrame DataFrame = Receive(timeOut);
                connectResult = DataFrame._analyzesResult;

                string responseData;
                responseData = DataFrame.getResponseData();
                // A leading "!" marks a reply sent while an alarm is active. The mark is stripped
                // before storing, so "!*" still counts as ABNORMAL.
                if (connectResult == CONNECT_RESULT.SUCCESS && responseData.StartsWith("!"))
                {
                    // アラーム発生中の応答
                    responseData = responseData.Substring(1);
                    occurAlarm = true;
                }
                // Stored before the result check, so the failing read's text, empty on timeout,
                // also lands in the array.
                arrayRecvData[i] = responseData;
                if (responseData == "*")
                {
                    connectResult = CONNECT_RESULT.ABNORMAL;
                }

                if (connectResult != CONNECT_RESULT.SUCCESS)
                {
                    break;
                }

                try
                {
                    int data = 0;

                    // 数値文字列かどうかをチェック
                    if (Int32.TryParse(responseData, out data))
                    {
                        arrayIntData[i] = data;
                    }
                    else
                    {
                        arrayIntData[i] = 0;
                    }
                }
                catch (System.FormatException)
                {
                    Console.WriteLine("入力文字列は数字文字列ではありません。");
                }
                catch (System.OverflowException)
                {
                    Console.WriteLine("数はInt32に収まりません。");
                }

                // Lines are joined with single spaces. For example, "10" then "20" gives "10 20".
                if (recvData.Length > 0)
                {
                    recvData = recvData + " " + responseData;
                }
                else
                {
                    recvData = responseData;
                }
            }

            // OccurAlarm is reported only when every line succeeded; any error result takes
            // priority.
            if (occurAlarm && connectResult == CONNECT_RESULT.SUCCESS)
            {
                connectResult = CONNECT_RESULT.OccurAlarm;
            }
            return new ValrivelCommResult(connectResult, recvData, arrayRecvData, arrayIntData);
        }

        /// <summary>
        /// データ待受
        /// </summary>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        private ResponseDataFrame Receive(ushort timeOut)
        {
            ResponseDataFrame DataFrame = new ResponseDataFrame();
            if (myPort == null)
            {
                DataFrame._analyzesResult = CONNECT_RESULT.CONNECT_ERR;
                return DataFrame;
            }
            if (!myPort.IsOpen)
            {
                DataFrame._analyzesResult = CONNECT_RESULT.CONNECT_ERR;
                return DataFrame;
            }

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            do
            {
                try
                {
                    
                    //タイムアウトチェック
                    if (stopWatch.ElapsedMilliseconds > timeOut)
                    {
                        DataFrame._analyzesResult = CONNECT_RESULT.TIMEOUT_ERR;
                        return DataFrame;
                    }


                    // When no data is waiting, continue goes straight to the while check, so the
                    // loop polls without sleeping.
                    if (myPort.BytesToRead < 1)
                    {
                        continue;
                    }

                    //１バイト毎に読んで、応答データを取得する
                    int receiveData = (byte)myPort.ReadByte();

                    if (receiveData != -1)
                    {
                        byte[] receiveByte = new byte[1];   // データ格納用
                        receiveByte[0] = (byte)receiveData;
                        CONNECT_RESULT analyzesResult = DataFrame.AddReceiveData(receiveByte);

                        // Stops on SUCCESS or TERMINATION_ERR. Both leave the frame's result set
                        // for the caller.
                        if (analyzesResult != CONNECT_RESULT.INCOMPLETE)
                        {
                            break;
                        }
                    }
                    
                }
                catch (Exception)
                {
                    try
                    {
                        // Closing the port here also ends the do-while, because its condition is
                        // myPort.IsOpen.
                        myPort.Close();
                    }
                    catch (Exception)
                    {

                    }
                }
            } while(myPort.IsOpen);
            stopWatch.Stop();
            return DataFrame;
        }

        /// <summary>
        /// 受信データ解析
        /// </summary>
        /// <param name="timeOut"></param>
        /// <returns>受信したデータフレーム</returns>
        private ResponseDataFrame ReceiveData(ushort timeOut)
        {
            ResponseDataFrame DataFrame = new ResponseDataFrame();

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            do
            {
                try {
                    if(myPort == null)
                    {
                        DataFrame._analyzesResult = CONNECT_RESULT.CONNECT_ERR;
                        return DataFrame;
                    }


                    //タイムアウトチェック
                    if (stopWatch.ElapsedMilliseconds > timeOut)
                    {
                        // Unlike Receive, a timeout here breaks out and returns through the end of
                        // the method.
                        DataFrame._analyzesResult = CONNECT_RESULT.TIMEOUT_ERR;
                        break;
                    }

                    if (!myPort.IsOpen)
                    {
                        DataFrame._analyzesResult = CONNECT_RESULT.CONNECT_ERR;
                        return DataFrame;
                    }

                    int dataSize = myPort.BytesToRead;
                    byte[] receiveData = new byte[dataSize];

                    //データを全部受信する
                    int index = 0;
                    // Read can return fewer bytes than asked for, so it repeats until all dataSize
                    // bytes are in.
                    while (index < dataSize)
                    {
                        int size = myPort.Read(receiveData, index, dataSize - index);
                        index += size;
                    }

                    if (dataSize > 0)
                    {
                        CONNECT_RESULT analyzesResult = DataFrame.AddReceiveData(receiveData);

                        if (analyzesResult != CONNECT_RESULT.INCOMPLETE)
                        {
                            break;
                        }
                    }
                }
                catch (IOException)
                {
                    try
                    {
                        // Each failure type closes the port, which ends the loop and returns the
                        // frame as it stands.
                        myPort.Close();
                    }
                    catch (Exception)
                    {

                    }
                }
                catch (InvalidOperationException)
                {
                    try
                    {
                        myPort.Close();
                    }
                    catch (Exception)
                    {

                    }
                }
                catch (Exception)
                {
                    try
                    {
                        myPort.Close();
                    }
                    catch (Exception)
                    {

                    }
                }
            }while(myPort.IsOpen);
            stopWatch.Stop();

            return DataFrame;
        }

        /// <summary>
        /// バッファクリア
        /// </summary>
        public void clearBuffer()
        {
            // Does nothing if Connection was never called.
            if (myPort == null)
            {
                return;
            }
            myPort.DiscardInBuffer();
            myPort.DiscardOutBuffer();
        }

        /// <summary>
        /// データ送信
        /// </summary>
        /// <param name="sendMsg"></param>
        /// <returns></returns>
        private bool send(string sendMsg)
        {
            if (myPort == null)
            {
                return false;
            }
            if (!myPort.IsOpen)
            {
                return false;
            }

            try
            {
                // Stale bytes are cleared first so that an earlier unread reply is not taken as
                // this command's answer.
                myPort.DiscardInBuffer();
                myPort.DiscardOutBuffer();
                myPort.WriteLine(sendMsg);
            }
            catch (Exception)
            {
                try
                {
                    // After a write failure the port is closed, so later exchanges return
                    // CONNECT_ERR until Connection is called again.
                    myPort.Close();
                }
                catch (Exception)
                {
                    return false;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// ポートを閉じる
        /// </summary>
        public void Close()
        {
            // Waits 10 ms before closing. The lock is taken on the port object itself, not on
            // lockObj.
            Thread.Sleep(10);
            if (myPort != null)
            {
                lock (myPort)
                {
                    myPort.Close();
                    myPort.Dispose();
                }
            }
        }

        /// <summary>
        /// Clears the queue and starts one background loop. A driverClass of 0 listens for
        /// unsolicited lines; any other value polls with "L80 40". It returns true in every case.
        /// </summary>
        public bool StartIoMonitor(short driverClass = 0)
        {
            queIoMonitorData.Clear();
            _ioMonitorWorkFlg = true;
            if (driverClass == 0)
            {
                _ioResvTask = Task.Run(() => {
                    ReceiveIoMonitor();
                });
            }
            else
            {
                _ioResvTask = Task.Run(() => {
                    ReceiveIoMonitorForAXD();
                });
            }

            return true;
        }
        /// <summary>
        /// Each cycle sends the poll and reads one line with an 850 ms limit. On a timeout, the
        /// partial text is saved in buffData and the read is retried up to 10 more times, so one
        /// cycle can wait about 11 × 850 = 9350 ms. After that, or on any other error, the task
        /// ends without enqueueing anything.
        /// </summary>
        private void ReceiveIoMonitorForAXD()
        {
            ushort timeOut = 850;
            string sendMsg = "L80 40";

            while (_ioMonitorWorkFlg)
            {
                ResponseDataFrame responseData;
                CONNECT_RESULT connectResult;
                string buffData = "";

                lock (lockObj)
                {
                    if (!send(sendMsg))
                    {
                        // A failed send enqueues one error item with null data and stops polling.
                        addQueIoComErrData();
                        break;
                    }
                    responseData = Receive(timeOut);
                    connectResult = responseData._analyzesResult;
                    int errCount = 0;
                    while (connectResult == CONNECT_RESULT.TIMEOUT_ERR)
                    {
                        if (10 > errCount)
                        {
                            // Each Receive starts a fresh frame, so bytes gathered before a
                            // timeout are kept here and placed in front of the completed line.
                            buffData = buffData + responseData.getUnfinishedResponseData();
                            responseData = Receive(timeOut);
                            connectResult = responseData._analyzesResult;
                            errCount++;
                        }
                        else
                        {
                            return;
                        }
                    }
                }

                if (connectResult == CONNECT_RESULT.SUCCESS)
                {
                    string recvData = responseData.getResponseData();
                    addQueIoMonitorData(buffData + recvData);
                }
                else
                {
                    return;
                }
                // The 250 ms pause happens outside lockObj, so other exchanges can run between
                // polls.
                Thread.Sleep(250);
            }
        }

        private void addQueIoComErrData()
        {
            lock (queIoMonitorData)
            {
                IoMonitorData ioData = new IoMonitorData(null, true);
                queIoMonitorData.Enqueue(ioData);
            }
        }

        /// <summary>
        /// Splits a reply on spaces and enqueues each token after the first as its own item. A
        /// first token of "0" enqueues nothing. For example, "2 0001 0002" enqueues "0001" and
        /// "0002".
        /// </summary>
        private void addQueIoMonitorData(string receiveData)
        {
            string[] recvStrArray = receiveData.Split(' ');

            IoMonitorData ioData;

            if (recvStrArray.Length < 1)
            {
                return;
            }

            if (recvStrArray[0] == "0")
            {
                return;
            }

            for (int i = 1; i < recvStrArray.Length; i++)
            {
                ioData = new IoMonitorData(recvStrArray[i], true);
                lock (queIoMonitorData)
                {
                    queIoMonitorData.Enqueue(ioData);
                }
            }
        }

        /// <summary>
        /// Listens for lines with a 500 ms limit. Each timeout sends "L81" and listens again. A
        /// successful line is enqueued as data. Any other result, or a timeout whose resend fails,
        /// enqueues a null error item and ends the task.
        /// </summary>
        private void ReceiveIoMonitor()
        {
            ushort timeOut= 500;
            string sendMsg = "L81";
            bool ioMonitorComErr = false;

            while (_ioMonitorWorkFlg)
            {
                IoMonitorData ioData;
                ResponseDataFrame responseData;
                CONNECT_RESULT connectResult;
                string recvData;

                lock (lockObj)
                {
                    responseData = Receive(timeOut);
                    if (_ioMonitorStopFlg)
                    {
                        // continue leaves the lock and loops again, so lines read while paused are
                        // lost.
                        continue;
                    }
                    connectResult = responseData._analyzesResult;

                    if ((connectResult == CONNECT_RESULT.TIMEOUT_ERR)
                        && send(sendMsg))
                    {
                        continue;
                    }

                    recvData = responseData.getResponseData();
                }

                if (connectResult == CONNECT_RESULT.SUCCESS)
                {
                    ioData = new IoMonitorData(recvData);
                }
                else
                {
                    ioData = new IoMonitorData(null);
                    ioMonitorComErr = true;
                }

                lock (queIoMonitorData)
                {
                    queIoMonitorData.Enqueue(ioData);
                }

                if (ioMonitorComErr)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Drains incoming lines until three reads in a row fail or come back empty; any good line
        /// resets the count. It does not take lockObj.
        /// </summary>
        public void ReceiveIoData()
        {
            ushort timeOut = 500;
            int comRecvCnt = 0;
            do
            {
                ResponseDataFrame responseData = Receive(timeOut);
                if ((responseData._analyzesResult != CONNECT_RESULT.SUCCESS)
                    || (responseData.getResponseData() == ""))
                {
                    comRecvCnt++;
                    Thread.Sleep(10);
                }
                else
                {
                    comRecvCnt = 0;
                }
            } while (comRecvCnt < 3);
        }

        public void StopIoMonitor()
        {
            // Clearing the flag stops the loop only at its next check, so Wait can block for a
            // full cycle, including AXD retries.
            _ioMonitorWorkFlg = false;
            if (_ioResvTask == null)
            {
                return;
            }
            try
            {
                _ioResvTask.Wait();
                DisposeIoResvTask();
            }
            catch (Exception)
            {
                // An exception from Wait, such as a faulted task, is swallowed after disposal, and
                // the task reference is always cleared.
                DisposeIoResvTask();
            }
            finally
            {
                _ioResvTask = null;
            }
        }

        private void DisposeIoResvTask()
        {
            try
            {
                _ioResvTask.Dispose();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Pauses or resumes enqueueing in the listening monitor without stopping its task. The
        /// polling monitor does not check this flag.
        /// </summary>
        public void SetIoMonitorStopFlg(bool flg)
        {
            _ioMonitorStopFlg = flg;
        }
    }
}
