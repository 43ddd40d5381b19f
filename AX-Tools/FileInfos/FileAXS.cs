/*
 * Reads and writes binary capture files and writes plain-text exports, holding each capture slot
 * as one entry in a set of parallel arrays (dates, sample times, waves, parameters) shared by
 * every method. OpenFileAxd reads the five-channel layout and OpenFile reads the order/actual
 * layout plus a 16×16 score-table block. Both gate each block on a version number taken from the
 * version string. SetData, SetDataAxd and SetSpeedData refill the same arrays from an open tab's
 * speed view. The public SaveFile and SaveFileAxd overloads write either one file holding every
 * slot or one file per slot whose date is not empty. The open methods call the delegate given to
 * the constructor, so an instance meant for reading should be built with that constructor.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

using AiGainControl.Models;
using AX_Tools.Models;
using AX_Tools.Views;
using AxTuningShowControl;
using MonitorSpeedControl;

namespace AX_Tools.FileInfos
{
    /// <summary>
    /// Every array property is indexed by capture slot, so index i of Date, SmpTime, the waves,
    /// Ppr, Prm49 and the parameter arrays all describe the same capture. Reads and SetSpeedData
    /// reallocate them together, and the writers read them together by that shared index.
    /// </summary>
    public class FileAXS
    {
        #region 共用
        /// <summary> 读取的文件入力日期 </summary>
        public string[] Date { get; private set; }

        /// <summary> 获取的文件版本 </summary>
        public string Ver { get; set; }

        /// <summary> 文件描述 </summary>
        public string Memo { get; set; }

        /// <summary> 驱动器类型名称 </summary>
        public string DriverType { get; private set; }

        /// <summary> 获取的文件里的Serial </summary>
        public string Serial { get; private set; }

        /// <summary> 采样时间 </summary>
        public double[] SmpTime { get; private set; }

        /// <summary> 指对其 </summary>
        public double[][] OrderWave { get; private set; }

        /// <summary> 实际 </summary>
        public double[][] ActualWave { get; private set; }

        /// <summary> PPR </summary>
        public int[] Ppr { get; private set; }
        #endregion

        #region ver 1.3 ~ axd专用
        /// <summary> Ch1 </summary>
        public double[][] Ch1Wave { get; private set; }

        /// <summary> Ch2 </summary>
        public double[][] Ch2Wave { get; private set; }

        /// <summary> Ch3 </summary>
        public double[][] Ch3Wave { get; private set; }

        /// <summary> Ch4 </summary>
        public double[][] Ch4Wave { get; private set; }

        /// <summary> Ch5 </summary>
        public double[][] Ch5Wave { get; private set; }

        /// <summary> [Axdパラメータデータ] 制御モード </summary>
        public int[] Prm49 { get; private set; }
        #endregion

        #region ver 1.4 ~ axa専用
        /// <summary> モデル名 </summary>
        public string ModelName { get; private set; }

        /// <summary> 计分表数据 </summary>
        public AiGainControl.Models.AIGainExecData ScoreTableData { get; private set; } = new();

        #endregion

        #region ver1.7 ~ axd専用
        /// <summary>
        /// One gain-parameter set per slot. It is read from files of version 1.7 and above by
        /// ReadAxdGainParam and written by WriteAxdGainParam, which substitutes a default instance
        /// for a null entry.
        /// </summary>
        public GainSettingValue[] GainSettingValue { get; private set; }


        /// <summary>
        /// One filter-parameter set per slot, read and written right after the matching gain set,
        /// so the two stay interleaved slot by slot in the file.
        /// </summary>
        public FFTSettingValue[] FilterSettingValue { get; private set; }
        #endregion
        #region ver1.8 ~ axd専用
        /// <summary>
        /// Per-slot driver type string, present in five-channel files of version 1.8 and above. It
        /// is read and written together with the three arrays below as a block of four strings per
        /// slot.
        /// </summary>
        public string[] DriverTypeOnlys { get; private set; }

        /// <summary>
        /// Per-slot driver serial, second of the four strings kept for each slot in version 1.8 and
        /// above.
        /// </summary>
        public string[] DriverSerials { get; private set; }

        /// <summary>
        /// Per-slot model name, third of the four strings. SetSpeedData sets it to "" when the
        /// source capture has no model name.
        /// </summary>
        public string[] ModelNames { get; private set; }

        /// <summary>
        /// Per-slot motor serial, last of the four strings written for each slot.
        /// </summary>
        public string[] MotorSerials { get; private set; }
        #endregion

        #region axd, axa時に使用する想定
        /// <summary>
        /// Called with the parsed file version and the text ".axs". A false result makes both open
        /// methods stop right after reading the version string and report the result through their
        /// ref flag.
        /// </summary>
        private Func<double, string, bool> CheckFileVer;
        #endregion

        /// <summary>
        /// Number of capture slots in a whole-file read. In that mode Date gets this length, and
        /// every later per-slot loop runs over Date.Length.
        /// </summary>
        private readonly int MaxGraphNum = 10;
        /// <summary>
        /// Number of doubles in every fixed-size wave record. At 8 bytes each, one channel takes
        /// 8000 bytes of the stream, and save paths pad missing score-table waves with this many
        /// zeros.
        /// </summary>
        private readonly int MaxWaveNum = 1000;

        /// <summary>
        /// Leaves CheckFileVer null. Calling an open method on such an instance throws inside its
        /// try block, so the call returns false.
        /// </summary>
        public FileAXS() { }

        /// <summary>
        /// Stores the version check that both open methods consult before reading past the version
        /// string.
        /// </summary>
        public FileAXS(Func<double, string, bool> checkFileVer)
        {
            CheckFileVer = checkFileVer;
        }

        #region 打开文件
        /// <summary>
        /// 打开文件 .axd
        /// </summary>
        /// <param name="br">二进制对象</param>
        /// <param name="isSupportedAxd">若是此版本能支持 则返回True 不能则false</param>
        public bool OpenFileAxd(BinaryReader br, bool isAll, ref bool isSupportedAxd)
        {
            // Any exception, such as reaching the end of a truncated stream, makes the method
            // return false. Properties assigned before the failure keep their new values.
            try
            {

                // 获取版本
                Ver = br.ReadString();
                //  截取text并转换添加入数组
                double.TryParse(Ver[4..], out var fileVer);

                // fileVer is parsed from the version string starting at its fifth character. A
                // tail that does not parse leaves fileVer at 0, and a string shorter than four
                // characters throws, which ends in false.
                isSupportedAxd = CheckFileVer(fileVer, ".axs");
                if (!isSupportedAxd)
                {
                    return false;
                }

                // A version below 1.0 that the check still accepted ends in false without any
                // further read.
                if (fileVer >= 1.0)
                {
                    //获取数据入力日期
                    if (fileVer >= 1.01)
                    {
                        // From version 1.01, a header date comes before the memo only in
                        // single-capture files; in whole files each slot carries its own date
                        // instead. The caller's isAll must therefore match how the file was
                        // written, or every following field is misaligned.
                        if (!isAll)
                            Date = new string[1] { br.ReadString() };
                        Memo = br.ReadString();
                    }
                    // The stored driver type goes through FileDriverType.GetOpenString, the
                    // counterpart of the GetSaveString call that the five-channel whole-file
                    // writer uses.
                    DriverType = FileDriverType.GetOpenString(br.ReadString());
                    Serial = br.ReadString();
                    // A whole-file read always expects exactly MaxGraphNum slots, so a file with a
                    // different slot count runs out of data or leaves trailing bytes unread.
                    if (isAll)
                    {
                        // 获取波形类型
                        Date = new string[MaxGraphNum];
                        OrderWave = new double[MaxGraphNum][];
                        ActualWave = new double[MaxGraphNum][];
                        Ch1Wave = new double[MaxGraphNum][];
                        Ch2Wave = new double[MaxGraphNum][];
                        Ch3Wave = new double[MaxGraphNum][];
                        Ch4Wave = new double[MaxGraphNum][];
                        Ch5Wave = new double[MaxGraphNum][];
                        Ppr = new int[MaxGraphNum];
                        Prm49 = new int[MaxGraphNum];
                        GainSettingValue = new GainSettingValue[MaxGraphNum];
                        FilterSettingValue = new FFTSettingValue[MaxGraphNum];
                        DriverTypeOnlys = new string[MaxGraphNum];
                        DriverSerials = new string[MaxGraphNum];
                        ModelNames = new string[MaxGraphNum];
                        MotorSerials = new string[MaxGraphNum];
                        // Sample times exist per slot only from version 1.5. For older files
                        // SmpTime is not reassigned and keeps whatever an earlier use left in it.
                        if (fileVer >= 1.5)
                        {
                            SmpTime = new double[MaxGraphNum];
                        }
                        // Each slot is stored as: optional sample time, date, channel waves, then
                        // a PPR integer.
                        for (int i = 0; i < Date.Length; i++)
                        {
                            if (fileVer >= 1.5)
                            {
                                SmpTime[i] = br.ReadDouble();
                            }

                            Date[i] = br.ReadString();
                            // Files before version 1.7 hold only the Ch5 and Ch1 waves per slot;
                            // the true flag tells the helper to stop after those two.
                            ReadWaveDataAxd(br, i, fileVer < 1.7);
                            Ppr[i] = br.ReadInt32();
                        }
                    }
                    else
                    {
                        // A single-capture read sizes every array to one slot. Date keeps the
                        // single header string read above, which exists only for version 1.01 and
                        // above.
                        OrderWave = new double[1][];
                        ActualWave = new double[1][];
                        Ch1Wave = new double[1][];
                        Ch2Wave = new double[1][];
                        Ch3Wave = new double[1][];
                        Ch4Wave = new double[1][];
                        Ch5Wave = new double[1][];
                        Ppr = new int[1];
                        Prm49 = new int[1];
                        GainSettingValue = new GainSettingValue[1];
                        FilterSettingValue = new FFTSettingValue[1];
                        DriverTypeOnlys = new string[1];
                        DriverSerials = new string[1];
                        ModelNames = new string[1];
                        MotorSerials = new string[1];

                        if (fileVer >= 1.5)
                        {
                            // In a single-capture file the sample time sits after the serial and
                            // before the waves.
                            SmpTime = new double[1] { br.ReadDouble() };
                        }
                        ReadWaveDataAxd(br, 0, fileVer < 1.7);
                        Ppr[0] = br.ReadInt32();
                    }
                }
                else
                {
                    return false;
                }
                // Trailing blocks follow all the slots instead of being interleaved with them.
                // Each block repeats once per entry of Date: ten times for a whole file and once
                // for a single capture.
                if (Date != null && fileVer >= 1.6)
                {
                    for (int i = 0; i < Date.Length; i++)
                    {
                        // Control-mode values exist from version 1.6 on, one integer per slot.
                        Prm49[i] = br.ReadInt32();
                    }
                }
                if (Date != null && fileVer >= 1.7)
                {
                    for (int i = 0; i < Date.Length; i++)
                    {
                        // Each slot's gain set is immediately followed by its filter set. The
                        // helper always consumes eleven strings, even though it blanks the last
                        // one for versions below 2.
                        GainSettingValue[i] = ReadAxdGainParam(br, fileVer);
                        FilterSettingValue[i] = ReadFilterParam(br);
                    }
                }

                // From version 1.8, four strings per slot follow in the order driver type, driver
                // serial, model name, motor serial.
                if (Date != null && fileVer >= 1.8)
                {
                    for (int i = 0; i < Date.Length; i++)
                    {
                        DriverTypeOnlys[i] = br.ReadString();
                        DriverSerials[i] = br.ReadString();
                        ModelNames[i] = br.ReadString();
                        MotorSerials[i] = br.ReadString();
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool OpenFile(BinaryReader br, bool isAll, ref bool isSupported)
        {
            // As in the five-channel reader, any exception becomes a false result and leaves
            // partly filled properties behind.
            try
            {
                // 获取版本
                Ver = br.ReadString();
                //  截取text并转换添加入数组
                double.TryParse(Ver[4..], out var fileVer);

                // The parsed version is the same tail-of-string number, checked through the same
                // delegate with the same ".axs" text.
                isSupported = CheckFileVer(fileVer, ".axs");
                if (!isSupported)
                {
                    return false;
                }

                if (fileVer >= 1.0)
                {
                    //获取数据入力日期
                    if (fileVer >= 1.01)
                    {
                        if (!isAll)
                            Date = new string[1] { br.ReadString() };
                        Memo = br.ReadString();
                    }
                    // Unlike the five-channel reader, this layout stores the driver type text as
                    // written, with no conversion.
                    DriverType = br.ReadString();
                    Serial = br.ReadString();
                    // Versions from 1.1 up to but not including 1.5 keep one shared sample time in
                    // the header. From 1.5 on, each slot stores its own sample time before its
                    // date.
                    if (1.1 <= fileVer && fileVer < 1.5)
                    {
                        SmpTime = new double[1] { br.ReadDouble() };
                    }
                    // Each slot here holds only a date and the order and actual waves, with no PPR
                    // field. Ppr is sized to match but is not filled by this method.
                    if (isAll)
                    {
                        // 获取波形类型
                        Date = new string[MaxGraphNum];
                        OrderWave = new double[MaxGraphNum][];
                        ActualWave = new double[MaxGraphNum][];
                        Ppr = new int[MaxGraphNum];
                        Prm49 = new int[MaxGraphNum];
                        if (fileVer >= 1.5)
                        {
                            SmpTime = new double[MaxGraphNum];
                        }
                        for (int i = 0; i < Date.Length; i++)
                        {
                            if (fileVer >= 1.5)
                            {
                                SmpTime[i] = br.ReadDouble();
                            }

                            Date[i] = br.ReadString();
                            // Reads the order wave then the actual wave, MaxWaveNum doubles each.
                            ReadWaveData(br, i);
                        }
                    }
                    else
                    {
                        OrderWave = new double[1][];
                        ActualWave = new double[1][];
                        Ppr = new int[1];
                        Prm49 = new int[1];
                        if (fileVer >= 1.5)
                        {
                            SmpTime = new double[1] { br.ReadDouble() };
                        }
                        // A single capture is read into slot 0. Its header date was already read
                        // above, before the memo.
                        ReadWaveData(br, 0);
                    }
                }
                else
                {
                    return false;
                }
                // The score-table block exists only in whole files of version 1.5 and above. It
                // sits after all slots and before the control-mode integers, the same order
                // SaveFileAxa writes.
                if (isAll && fileVer >= 1.5)
                {
                    ReadTableData(br);
                }
                if (Date != null && fileVer >= 1.6)
                {
                    for (int i = 0; i < Date.Length; i++)
                    {
                        // One control-mode integer per slot, present from version 1.6.
                        Prm49[i] = br.ReadInt32();
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Channel order in the stream is Ch5, Ch1, Ch2, Ch3, Ch4, which matches both binary
        /// writers. Each channel is MaxWaveNum doubles.
        /// </summary>
        private void ReadWaveDataAxd(BinaryReader br, int no, bool isOldVer)
        {
            Ch1Wave[no] = new double[MaxWaveNum];
            Ch2Wave[no] = new double[MaxWaveNum];
            Ch3Wave[no] = new double[MaxWaveNum];
            Ch4Wave[no] = new double[MaxWaveNum];
            Ch5Wave[no] = new double[MaxWaveNum];
            for (int i2 = 0; i2 < Ch5Wave[no].Length; i2++)
            {
                Ch5Wave[no][i2] = br.ReadDouble();
            }
            for (int i2 = 0; i2 < Ch1Wave[no].Length; i2++)
            {
                Ch1Wave[no][i2] = br.ReadDouble();
            }

            // Old files hold only two channels, so Ch2 to Ch4 are set to the very same array as
            // Ch1. A change to one of them shows in all four, and a later save writes the Ch1
            // values four times.
            if (isOldVer)
            {

                Ch2Wave[no] = Ch1Wave[no];
                Ch3Wave[no] = Ch1Wave[no];
                Ch4Wave[no] = Ch1Wave[no];
                return;
            }
            // Newer files store Ch2, Ch3 and Ch4 after Ch1, each as a full-length record.
            for (int i2 = 0; i2 < Ch2Wave[no].Length; i2++)
            {
                Ch2Wave[no][i2] = br.ReadDouble();
            }
            for (int i2 = 0; i2 < Ch3Wave[no].Length; i2++)
            {
                Ch3Wave[no][i2] = br.ReadDouble();
            }
            for (int i2 = 0; i2 < Ch4Wave[no].Length; i2++)
            {
                Ch4Wave[no][i2] = br.ReadDouble();
            }
        }

        /// <summary>
        /// Fills one slot's order and actual waves, in that order, each from MaxWaveNum doubles.
        /// </summary>
        private void ReadWaveData(BinaryReader br, int no)
        {
            OrderWave[no] = new double[MaxWaveNum];
            for (int i2 = 0; i2 < OrderWave[no].Length; i2++)
            {
                OrderWave[no][i2] = br.ReadDouble();
            }
            ActualWave[no] = new double[MaxWaveNum];
            for (int i2 = 0; i2 < ActualWave[no].Length; i2++)
            {
                ActualWave[no][i2] = br.ReadDouble();
            }
        }

        /// <summary>
        /// The table header uses the length-prefixed format handled by ReadString below rather than
        /// BinaryReader strings. After the header comes a chain of records, each preceded by a
        /// boolean end flag plus three padding bytes; reading continues while the flag is false.
        /// </summary>
        private void ReadTableData(BinaryReader br)
        {
            ModelName = ReadString(br);
            ScoreTableData.MaxG1 = br.ReadInt32();
            ScoreTableData.MaxG2 = br.ReadInt32();
            ScoreTableData.Prm67 = ReadString(br);
            ScoreTableData.Prm72 = ReadString(br);
            ScoreTableData.Prm67Max = ReadString(br);
            ScoreTableData.Prm72Max = ReadString(br);

            // The first flag can be true right away, in which case no grid records follow and the
            // dictionary is left as it was.
            var isNoData = br.ReadBoolean();
            br.ReadBytes(3);


            // The table takes its identity fields from the file header just read, so DriverType
            // and Serial must be set before this call.
            ScoreTableData.DriverType = DriverType;
            ScoreTableData.ModelName = ModelName;
            ScoreTableData.SerialNo = Serial;

            while (!isNoData)
            {
                // Each record starts with the two key strings and a third string that is read and
                // dropped; the writer puts "1.00" there. The 16×16 grid follows.
                var prm67 = br.ReadString();
                var prm72 = br.ReadString();
                br.ReadString();
                ReadWaveData(br, prm67, prm72);

                // The padding after each flag must be consumed so that the next record or the
                // trailing control-mode block starts on the right byte.
                isNoData = br.ReadBoolean();
                br.ReadBytes(3);
            }
        }

        /// <summary>
        /// Builds one 16×16 grid, 256 cells. Each cell holds two ints, a time string, four doubles,
        /// an alarm string, a bool with three padding bytes, an int score, another bool with
        /// padding, then 1000 order doubles and 1000 speed doubles. That makes at least 16000 bytes
        /// of wave data per cell.
        /// </summary>
        private void ReadWaveData(BinaryReader br, string prm67, string prm72)
        {
            var cellData = new ScoreTableCellData[16, 16];
            for (var i = 0; i < cellData.GetLength(0); i++)
            {
                for (var j = 0; j < cellData.GetLength(1); j++)
                {
                    cellData[i, j] = new ScoreTableCellData();
                    // The two leading integers of a cell go to SetG1G2 in stream order, the same
                    // order the writer emits G1 then G2.
                    cellData[i, j].SetG1G2(br.ReadInt32(), br.ReadInt32());
                    cellData[i, j].ScopeData.Time = br.ReadString();
                    cellData[i, j].PGain = br.ReadDouble();
                    cellData[i, j].IGain = br.ReadDouble();
                    cellData[i, j].IGainOrigin = br.ReadDouble();
                    cellData[i, j].DGain = br.ReadDouble();
                    cellData[i, j].AlarmCode = br.ReadString();
                    cellData[i, j].IsPIDRangeIn = br.ReadBoolean();
                    br.ReadBytes(3);
                    cellData[i, j].Score = br.ReadInt32();
                    cellData[i, j].IsGetWave = br.ReadBoolean();
                    br.ReadBytes(3);

                    // One buffer is filled twice: first with the order wave, converted, and then
                    // with the speed wave, converted.
                    var orderValue = new double[MaxWaveNum];
                    for (int wi = 0; wi < orderValue.Length; wi++)
                    {
                        orderValue[wi] = br.ReadDouble();
                    }
                    cellData[i, j].ScopeData.OrderValueInt = TypeConversion.ConvertToIntArray(orderValue);

                    for (int wi = 0; wi < orderValue.Length; wi++)
                    {
                        orderValue[wi] = br.ReadDouble();
                    }
                    cellData[i, j].ScopeData.SpeedValueInt = TypeConversion.ConvertToIntArray(orderValue);

                    // Cells read from a file always get sampling time 1 and number 1, along with
                    // the header's driver type and serial.
                    cellData[i, j].ScopeData.SamplingTime = 1;
                    cellData[i, j].ScopeData.No = 1;
                    cellData[i, j].ScopeData.DriverType = DriverType;
                    cellData[i, j].ScopeData.SerialNo = Serial;
                }
            }

            // Stored through the indexer, so a later record with the same key pair replaces an
            // earlier grid instead of failing.
            ScoreTableData.ScoreTableDataDic[(prm67, prm72)] = cellData;
        }

        /// <summary>
        /// Skips the three marker bytes the writer emits, then reads one length byte that counts
        /// UTF-16 code units and takes twice that many bytes. For example, length 2 over the bytes
        /// 41 00 42 00 decodes as ASCII to "A\0B\0", and removing the NULs gives "AB". The single
        /// length byte limits a value to 255 units.
        /// </summary>
        private string ReadString(BinaryReader br)
        {
            br.ReadBytes(3);
            var len = br.ReadByte();
            return Encoding.ASCII.GetString(br.ReadBytes(len * 2)).Replace("\0", string.Empty);
        }
        #endregion


        #region ver1.7 ~测试表设定参数
        /// <summary>
        /// 读取测试表设定参数
        /// </summary>
        /// <param name="br"></param>
        /// <returns></returns>
        private static GainSettingValue ReadAxdGainParam(BinaryReader br, double ver)
        {
            // Reads eleven strings in exactly the order WriteAxdGainParam writes them; any change
            // to one method must be mirrored in the other.
            var gainParamData = new GainSettingValue();
            gainParamData.G1 = br.ReadString();
            gainParamData.G2 = br.ReadString();
            gainParamData.StrPRM83 = br.ReadString();
            gainParamData.StrPRM121 = br.ReadString();
            gainParamData.StrPRM122 = br.ReadString();
            gainParamData.StrRamPRM120 = br.ReadString();
            gainParamData.StrPRM120 = br.ReadString();
            gainParamData.StrPRM80 = br.ReadString();
            gainParamData.StrPRM81 = br.ReadString();
            gainParamData.StrPRM82 = br.ReadString();
            gainParamData.StrPRM123 = br.ReadString();
            // The eleventh string is still consumed to keep the stream aligned, but for versions
            // below 2 its value is replaced with an empty string.
            if (ver < 2)
            {
                gainParamData.StrPRM123 = string.Empty;
            }

            return gainParamData;
        }

        /// <summary>
        /// 读取测试表设定参数
        /// </summary>
        /// <param name="br"></param>
        /// <returns></returns>
        private static GainSettingValue ReadGainParam(BinaryReader br)
        {
            // Eight-string gain layout, read in the same order WriteGainParam writes it.
            var gainParamData = new GainSettingValue();
            gainParamData.G1 = br.ReadString();
            gainParamData.G2 = br.ReadString();
            gainParamData.StrPRM80 = br.ReadString();
            gainParamData.StrPRM81 = br.ReadString();
            gainParamData.StrPRM82 = br.ReadString();
            gainParamData.StrPRM87 = br.ReadString();
            gainParamData.StrPRM88 = br.ReadString();
            gainParamData.StrPRM89 = br.ReadString();
            return gainParamData;
        }

        /// <summary>
        /// 读取测试表设定参数
        /// </summary>
        /// <param name="br"></param>
        /// <returns></returns>
        private static FFTSettingValue ReadFilterParam(BinaryReader br)
        {
            // Seven filter strings, read in the same order WriteFilterParam writes them.
            var fftParamData = new FFTSettingValue();
            fftParamData.StrPRM62 = br.ReadString();
            fftParamData.StrPRM63 = br.ReadString();
            fftParamData.StrPRM64 = br.ReadString();
            fftParamData.StrPRM65 = br.ReadString();
            fftParamData.StrPRM66 = br.ReadString();
            fftParamData.StrPRM70 = br.ReadString();
            fftParamData.StrPRM71 = br.ReadString();
            return fftParamData;
        }
        #endregion




        /// <summary>
        /// Refills every slot from the tab's speed view. SetSpeedData resets DriverType to empty
        /// and sets it only from slots with a non-empty date, so when no slot has data the driver
        /// type comes from the tab's driver info instead.
        /// </summary>
        public void SetDataAxd(bool isAll, DockTabItem activeTab)
        {
            SetSpeedData(activeTab.GetSpeedView());
            if (DriverType == string.Empty)
            {
                DriverType = activeTab.GetDriverInfo().DriverType;
            }
            if (Serial == string.Empty)
            {
                Serial = string.Empty;
            }

        }
        /// <summary>
        /// Loads the slots and then takes the tab's score table. When no slot supplied a driver
        /// type, the grids are scanned for cells with a non-null time. The break leaves only the
        /// innermost loop, so the scan goes on, and the driver type and serial of the last matching
        /// cell in iteration order are kept.
        /// </summary>
        public void SetData(bool isAll, DockTabItem activeTab)
        {
            SetSpeedData(activeTab.GetSpeedView());
            ScoreTableData = activeTab.GetScoreTableData();
            if (DriverType == string.Empty)
            {
                foreach (var item in ScoreTableData.ScoreTableDataDic)
                {
                    for (var i = 0; i < 16; i++)
                    {
                        for (var j = 0; j < 16; j++)
                        {
                            if (item.Value[i, j].ScopeData.Time != null)
                            {
                                DriverType = item.Value[i, j].ScopeData.DriverType;
                                Serial = item.Value[i, j].ScopeData.SerialNo;
                                break;
                            }
                        }
                    }
                }
                // If neither the slots nor any grid cell gave a driver type, the tab's driver info
                // is used, the same fallback as in SetDataAxd.
                if (DriverType == string.Empty)
                {
                    DriverType = activeTab.GetDriverInfo().DriverType;
                }
            }
        }

        /// <summary>
        /// 与数据相关联
        /// </summary>
        /// <param name="speed"></param>
        private void SetSpeedData(MonitorSpeedControl.MonitorSpeedControl speed)
        {
            // The chart data is read at i + 1, so scope numbers run from 1 to Count. Every array
            // is resized to Count, and Serial and DriverType start empty before the loop.
            var date = speed.GetChartData();
            var len = date.Count;
            SmpTime = new double[len];
            Date = new string[len];
            Serial = string.Empty;
            ActualWave = new double[len][];
            OrderWave = new double[len][];
            Ch1Wave = new double[len][];
            Ch2Wave = new double[len][];
            Ch3Wave = new double[len][];
            Ch4Wave = new double[len][];
            Ch5Wave = new double[len][];
            Prm49 = new int[len];
            Ppr = new int[len];
            GainSettingValue = new GainSettingValue[len];
            FilterSettingValue = new FFTSettingValue[len];
            DriverType = string.Empty;
            DriverTypeOnlys = new string[len];
            DriverSerials = new string[len];
            ModelNames = new string[len];
            MotorSerials = new string[len];

            for (var i = 0; i < OrderWave.Length; i++)
            {
                var scopeData = date[i + 1];
                SmpTime[i] = scopeData.SamplingTime;
                Date[i] = scopeData.Time;
                // Integer wave arrays from the view are turned into the double arrays that both
                // binary writers and the text export use.
                ActualWave[i] = TypeConversion.ConvertToDoubleArray(scopeData.SpeedValueInt);

                OrderWave[i] = TypeConversion.ConvertToDoubleArray(scopeData.OrderValueInt);
                Ch1Wave[i] = TypeConversion.ConvertToDoubleArray(scopeData.Ch1ValueInt);
                Ch2Wave[i] = TypeConversion.ConvertToDoubleArray(scopeData.Ch2ValueInt);
                Ch3Wave[i] = TypeConversion.ConvertToDoubleArray(scopeData.Ch3ValueInt);
                Ch4Wave[i] = TypeConversion.ConvertToDoubleArray(scopeData.Ch4ValueInt);
                Ch5Wave[i] = TypeConversion.ConvertToDoubleArray(scopeData.Ch5ValueInt);
                Prm49[i] = scopeData.Prm49;
                Ppr[i] = scopeData.Ppr;
                GainSettingValue[i] = scopeData.GainParamValue;
                FilterSettingValue[i] = scopeData.FilterParamValue;
                // When the capture has no model name, the four identity strings are set to "" so
                // that the writers have non-null text for this slot.
                if (scopeData.ModelName == null)
                {
                    DriverTypeOnlys[i] = "";
                    DriverSerials[i] = "";
                    ModelNames[i] = "";
                    MotorSerials[i] = "";
                }
                // Only slots with a non-empty date update the shared Serial and DriverType, so the
                // last such slot's values win.
                if (Date[i] != string.Empty)
                {
                    Serial = scopeData.SerialNo;
                    DriverType = scopeData.DriverType;

                    // The four per-slot identity strings are taken from the capture only when it
                    // reports a driver type.
                    if (scopeData.DriverTypeOnly != null)
                    {
                        DriverTypeOnlys[i] = scopeData.DriverTypeOnly;
                        DriverSerials[i] = scopeData.DriverSerialNo;
                        ModelNames[i] = scopeData.ModelName;
                        MotorSerials[i] = scopeData.MotorSerialNo;
                    }
                }
            }
        }

        /// <summary>
        /// 保存文件 .axd
        /// </summary>
        /// <param name="fullPath">完整路径</param>
        /// <returns></returns>
        public bool SaveFileAxd(bool isAll, Encoding encoding, string fullPath)
        {
            try
            {
                // With isAll every slot goes into one five-channel file. Otherwise each slot with
                // a non-empty date gets its own file named after its 1-based scope number, and the
                // loop stops at the first failed write.
                if (isAll)
                {
                    return SaveFileAxd(encoding, fullPath);
                }

                // The loop is bounded by OrderWave.Length, which equals Date.Length after
                // SetSpeedData or after either reader.
                for (int i = 0; i < OrderWave.Length; i++)
                {
                    if (Date[i] != string.Empty)
                    {
                        var path = GetFullPath(fullPath, i + 1);
                        if (!SaveFileAxs(encoding, path, i + 1, true))
                        {
                            return false;
                        }

                    }
                }
                return true;
            }
            catch (Exception)
            {
                // Exceptions are rethrown to the caller, unlike the open methods, which turn them
                // into false.
                throw;
            }
        }

        /// <summary>
        /// 保存文件
        /// </summary>
        /// <param name="fullPath">完整路径</param>
        /// <returns></returns>
        public bool SaveFile(bool isAll, Encoding encoding, string fullPath)
        {
            try
            {
                // With isAll every slot plus the score table goes into one file through
                // SaveFileAxa. Otherwise one order/actual file is written per slot with a
                // non-empty date.
                if (isAll)
                {
                    return SaveFileAxa(encoding, fullPath);
                }
                for (int i = 0; i < OrderWave.Length; i++)
                {
                    if (Date[i] != string.Empty)
                    {
                        var path = GetFullPath(fullPath, i + 1);
                        if (!SaveFileAxs(encoding, path, i + 1, false))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Inserts the scope number in parentheses before the extension; for example, dir/run.axs
        /// with scopeNo 3 becomes dir/run(3).axs in the same folder.
        /// </summary>
        private string GetFullPath(string fullPath, int scopeNo)
        {
            var fileDir = Path.GetDirectoryName(fullPath);
            var ext = Path.GetExtension(fullPath);
            var fileName = Path.GetFileNameWithoutExtension(fullPath);
            return Path.Combine(fileDir, $"{fileName}({scopeNo}){ext}");
        }

        /// <summary>
        /// Writes the whole-file five-channel layout that OpenFileAxd reads with isAll. The header
        /// has no date, and per-slot sample time, control mode, gain/filter and identity blocks are
        /// always written. The Ver string must therefore parse to 1.8 or above, and Date must have
        /// MaxGraphNum entries, for the reader to consume every block.
        /// </summary>
        private bool SaveFileAxd(Encoding encoding, string fullPath)
        {
            try
            {
                // 初始化
                using (var fs = new FileStream(fullPath, FileMode.Create))
                {
                    // 添加数据
                    using var bw = new BinaryWriter(fs, encoding);
                    bw.Write(Ver);
                    bw.Write(Memo);
                    // Converts the driver type with GetSaveString; the reader undoes this with
                    // GetOpenString.
                    bw.Write(FileDriverType.GetSaveString(DriverType));
                    bw.Write(Serial);

                    // Per-slot order is sample time, date, Ch5, Ch1, Ch2, Ch3, Ch4, then PPR.
                    // Array lengths are written as they are, and the reader expects MaxWaveNum
                    // values per channel.
                    for (var i = 0; i < Date.Length; i++)
                    {
                        bw.Write(SmpTime[i]);
                        bw.Write(Date[i]);

                        for (int i2 = 0; i2 < Ch5Wave[i].Length; i2++)
                        {
                            bw.Write(Ch5Wave[i][i2]);
                        }

                        for (int i2 = 0; i2 < Ch1Wave[i].Length; i2++)
                        {
                            bw.Write(Ch1Wave[i][i2]);
                        }

                        for (int i2 = 0; i2 < Ch2Wave[i].Length; i2++)
                        {
                            bw.Write(Ch2Wave[i][i2]);
                        }

                        for (int i2 = 0; i2 < Ch3Wave[i].Length; i2++)
                        {
                            bw.Write(Ch3Wave[i][i2]);
                        }

                        for (int i2 = 0; i2 < Ch4Wave[i].Length; i2++)
                        {
                            bw.Write(Ch4Wave[i][i2]);
                        }
                        bw.Write(Ppr[i]);
                    }
                    // Control-mode integers for all slots follow the slot data as one block,
                    // matching the reader's version 1.6 block.
                    for (var i = 0; i < Date.Length; i++)
                    {
                        bw.Write(Prm49[i]);
                    }

                    // Gain and filter sets are interleaved per slot, matching the reader's version
                    // 1.7 loop.
                    for (var i = 0; i < Date.Length; i++)
                    {
                        var gainParam = GainSettingValue[i];
                        WriteAxdGainParam(bw, gainParam);
                        var filterParam = FilterSettingValue[i];
                        WriteFilterParam(bw, filterParam);
                    }

                    // The four identity strings per slot close the file, matching the reader's
                    // version 1.8 loop.
                    for (var i = 0; i < Date.Length; i++)
                    {
                        bw.Write(DriverTypeOnlys[i]);
                        bw.Write(DriverSerials[i]);
                        bw.Write(ModelNames[i]);
                        bw.Write(MotorSerials[i]);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A null slot entry is written as a default instance, so every slot still contributes
        /// eleven strings and the reader stays aligned.
        /// </summary>
        private static void WriteAxdGainParam(BinaryWriter bw, GainSettingValue gainParamData)
        {
            if (gainParamData == null)
            {
                gainParamData = new GainSettingValue();
            }
            bw.Write(gainParamData.G1);
            bw.Write(gainParamData.G2);
            bw.Write(gainParamData.StrPRM83);
            bw.Write(gainParamData.StrPRM121);
            bw.Write(gainParamData.StrPRM122);
            bw.Write(gainParamData.StrRamPRM120);
            bw.Write(gainParamData.StrPRM120);
            bw.Write(gainParamData.StrPRM80);
            bw.Write(gainParamData.StrPRM81);
            bw.Write(gainParamData.StrPRM82);
            bw.Write(gainParamData.StrPRM123);
        }

        /// <summary>
        /// Writes the eight-string gain layout read back by ReadGainParam, again replacing null
        /// with a default instance.
        /// </summary>
        private static void WriteGainParam(BinaryWriter bw, GainSettingValue gainParamData)
        {
            if (gainParamData == null)
            {
                gainParamData = new GainSettingValue();
            }
            bw.Write(gainParamData.G1);
            bw.Write(gainParamData.G2);
            bw.Write(gainParamData.StrPRM80);
            bw.Write(gainParamData.StrPRM81);
            bw.Write(gainParamData.StrPRM82);
            bw.Write(gainParamData.StrPRM87);
            bw.Write(gainParamData.StrPRM88);
            bw.Write(gainParamData.StrPRM89);
        }
        /// <summary>
        /// Writes the seven filter strings in ReadFilterParam's order, with the same null
        /// replacement.
        /// </summary>
        private static void WriteFilterParam(BinaryWriter bw, FFTSettingValue fftParamData)
        {
            if (fftParamData == null)
            {
                fftParamData = new FFTSettingValue();
            }
            bw.Write(fftParamData.StrPRM62);
            bw.Write(fftParamData.StrPRM63);
            bw.Write(fftParamData.StrPRM64);
            bw.Write(fftParamData.StrPRM65);
            bw.Write(fftParamData.StrPRM66);
            bw.Write(fftParamData.StrPRM70);
            bw.Write(fftParamData.StrPRM71);
        }

        /// <summary>
        /// Writes the whole-file order/actual layout read by OpenFile with isAll for version 1.5
        /// and above. It contains the header without a date, per-slot sample time, date, order and
        /// actual waves, then the score-table header, then the grid records with an end marker, and
        /// finally the control-mode integers.
        /// </summary>
        private bool SaveFileAxa(Encoding encoding, string fullPath)
        {
            try
            {
                // 初始化
                using (var fs = new FileStream(fullPath, FileMode.Create))
                {
                    // 添加数据
                    using var bw = new BinaryWriter(fs, encoding);
                    bw.Write(Ver);
                    bw.Write(Memo);
                    bw.Write(DriverType);
                    bw.Write(Serial);
                    for (var i = 0; i < Date.Length; i++)
                    {
                        bw.Write(SmpTime[i]);
                        bw.Write(Date[i]);
                        for (int i2 = 0; i2 < OrderWave[i].Length; i2++)
                        {
                            bw.Write(OrderWave[i][i2]);
                        }

                        for (int i2 = 0; i2 < ActualWave[i].Length; i2++)
                        {
                            bw.Write(ActualWave[i][i2]);
                        }
                    }

                    #region 写入测试表数据
                    // MAX_G1, MAX_G2
                    var enc = Encoding.Unicode;
                    // The model name written here comes from App.Resource, not from the ModelName
                    // property filled by the reader.
                    var buff = enc.GetBytes(App.Resource.ModelName);
                    // Each table header string is written as three marker bytes, a length byte
                    // equal to UTF-16 byte count / 2, then the UTF-16 bytes. For example, a
                    // five-character value gives 10 bytes and a length byte of 5, which is what
                    // ReadString expects.
                    bw.Write(new byte[] { 0xFF, 0xFE, 0xFF });
                    bw.Write((byte)(buff.Length / 2));
                    bw.Write(buff);
                    bw.Write(ScoreTableData.MaxG1);
                    bw.Write(ScoreTableData.MaxG2);
                    buff = enc.GetBytes(ScoreTableData.Prm67);
                    bw.Write(new byte[] { 0xFF, 0xFE, 0xFF });
                    bw.Write((byte)(buff.Length / 2));
                    bw.Write(buff);
                    buff = enc.GetBytes(ScoreTableData.Prm72);
                    bw.Write(new byte[] { 0xFF, 0xFE, 0xFF });
                    bw.Write((byte)(buff.Length / 2));
                    bw.Write(buff);
                    buff = enc.GetBytes(ScoreTableData.Prm67Max);
                    bw.Write(new byte[] { 0xFF, 0xFE, 0xFF });
                    bw.Write((byte)(buff.Length / 2));
                    bw.Write(buff);
                    buff = enc.GetBytes(ScoreTableData.Prm72Max);
                    bw.Write(new byte[] { 0xFF, 0xFE, 0xFF });
                    bw.Write((byte)(buff.Length / 2));
                    bw.Write(buff);
                    // Each record is preceded by a false flag, and a single true flag after the
                    // last record ends the reader's loop.
                    bool noData = false;
                    var param67 = ScoreTableData.Prm67Max;
                    var param72 = string.Empty;
                    // Walks at most five Prm67 values and five Prm72 values, starting from the Max
                    // values and stepping with GetNextParam67 and GetNextParam72. A step that
                    // yields "0" stops that walk. Up to 25 grids are written, and dictionary keys
                    // outside this walk are not saved.
                    for (var i = 0; i < 5; i++)
                    {
                        if (i != 0)
                        {
                            param67 = ScoreTableData.GetNextParam67(param67);
                            if (param67 == "0")
                            {
                                break;
                            }
                        }

                        for (var j = 0; j < 5; j++)
                        {
                            // Prm72 restarts at its Max value for every Prm67 value, and each
                            // later step is taken from the previous Prm72 value.
                            param72 = j == 0 ? ScoreTableData.Prm72Max : ScoreTableData.GetNextParam72(param72);
                            if (param72 == "0")
                            {
                                break;
                            }

                            // Key pairs with no grid are skipped without writing anything, so the
                            // reader sees only present records.
                            if (!ScoreTableData.ScoreTableDataDic.ContainsKey((param67, param72)))
                            {
                                continue;
                            }

                            // A false flag followed by three zero bytes matches the reader's
                            // ReadBoolean and ReadBytes(3) pair.
                            bw.Write(noData);
                            bw.Write(new byte[3]);

                            bw.Write(param67);
                            bw.Write(param72);
                            // This third string is read and discarded by ReadTableData, but it
                            // must be present to keep the record aligned.
                            bw.Write("1.00");

                            var cellData = ScoreTableData.ScoreTableDataDic[(param67, param72)];
                            for (var g1 = 0; g1 < cellData.GetLength(0); g1++)
                            {
                                for (var g2 = 0; g2 < cellData.GetLength(1); g2++)
                                {
                                    // Cell fields are written in the exact order the grid reader
                                    // consumes them, including the three padding bytes after each
                                    // boolean.
                                    bw.Write(cellData[g1, g2].G1);
                                    bw.Write(cellData[g1, g2].G2);
                                    var time = cellData[g1, g2].ScopeData.Time;
                                    // A null time is written as an empty string, because
                                    // BinaryWriter cannot write a null string.
                                    if (time == null)
                                    {
                                        time = string.Empty;
                                    }

                                    bw.Write(time);
                                    bw.Write(cellData[g1, g2].PGain);
                                    bw.Write(cellData[g1, g2].IGain);
                                    bw.Write(cellData[g1, g2].IGainOrigin);
                                    bw.Write(cellData[g1, g2].DGain);

                                    bw.Write(cellData[g1, g2].AlarmCode);
                                    bw.Write(cellData[g1, g2].IsPIDRangeIn);
                                    bw.Write(new byte[3]);
                                    bw.Write(cellData[g1, g2].Score);
                                    bw.Write(cellData[g1, g2].IsGetWave);
                                    bw.Write(new byte[3]);

                                    // A missing wave is written as MaxWaveNum zeros, so every cell
                                    // has the fixed size the reader expects.
                                    var orderValue = cellData[g1, g2].ScopeData.OrderValueInt != null ? TypeConversion.ConvertToDoubleArray(cellData[g1, g2].ScopeData.OrderValueInt) : Enumerable.Repeat((double)0, MaxWaveNum).ToArray();
                                    for (int i2 = 0; i2 < orderValue.Length; i2++)
                                    {
                                        bw.Write(orderValue[i2]);
                                    }
                                    var speedValue = cellData[g1, g2].ScopeData.SpeedValueInt != null ? TypeConversion.ConvertToDoubleArray(cellData[g1, g2].ScopeData.SpeedValueInt) : Enumerable.Repeat((double)0, MaxWaveNum).ToArray();
                                    for (int i2 = 0; i2 < speedValue.Length; i2++)
                                    {
                                        bw.Write(speedValue[i2]);
                                    }
                                }
                            }
                        }
                    }
                    // The closing true flag with its padding ends the reader's record loop.
                    noData = true;
                    bw.Write(noData);
                    bw.Write(new byte[3]);
                    // Control-mode integers come after the table, the position where OpenFile
                    // reads them for version 1.6 and above.
                    for (var i = 0; i < Date.Length; i++)
                    {
                        bw.Write(Prm49[i]);
                    }
                    #endregion 写入测试表数据
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }



        /// <summary>
        /// 保存文件
        /// </summary>
        /// <param name="fullPath">完整路径</param>
        /// <param name="isAxd">AXD->true AXS->false</param>
        /// <returns></returns>
        private bool SaveFileAxs(Encoding encoding, string fullPath, int scopeNo, bool isAxd)
        {
            // Writes one slot; scopeNo is 1-based, so slot index scopeNo - 1 is used throughout.
            // The order is Ver, the slot's date, memo, driver type, serial, sample time, waves,
            // optional PPR, control mode, the five-channel parameter blocks, and finally the
            // encoding's code page.
            try
            {
                // 初始化
                using (var fs = new FileStream(fullPath, FileMode.Create))
                {
                    // 添加数据
                    using var bw = new BinaryWriter(fs, encoding);
                    bw.Write(Ver);
                    bw.Write(Date[scopeNo - 1]);
                    bw.Write(Memo);
                    bw.Write(DriverType);
                    bw.Write(Serial);
                    bw.Write(SmpTime[scopeNo - 1]);
                    if (isAxd)
                    {
                        // Five-channel single files keep the Ch5-first channel order of the
                        // whole-file layout.
                        foreach (var wave in new[] { Ch5Wave, Ch1Wave, Ch2Wave, Ch3Wave, Ch4Wave })
                        {
                            for (int i = 0; i < wave[scopeNo - 1].Length; i++)
                            {
                                bw.Write(wave[scopeNo - 1][i]);
                            }
                        }
                    }
                    else
                    {
                        // The order wave comes before the actual wave, the order ReadWaveData
                        // reads them.
                        for (int i = 0; i < OrderWave[scopeNo - 1].Length; i++)
                        {
                            bw.Write(OrderWave[scopeNo - 1][i]);
                        }
                        for (int i = 0; i < ActualWave[scopeNo - 1].Length; i++)
                        {
                            bw.Write(ActualWave[scopeNo - 1][i]);
                        }
                    }
                    // PPR appears only in five-channel files, between the waves and the
                    // control-mode integer, where OpenFileAxd reads it.
                    if (isAxd)
                    {
                        bw.Write(Ppr[scopeNo - 1]);
                    }
                    bw.Write(Prm49[scopeNo - 1]);
                    if (isAxd)
                    {
                        var gainParam = GainSettingValue[scopeNo - 1];
                        WriteAxdGainParam(bw, gainParam);
                        var filterParam = FilterSettingValue[scopeNo - 1];
                        WriteFilterParam(bw, filterParam);
                        bw.Write(DriverTypeOnlys[scopeNo - 1]);
                        bw.Write(DriverSerials[scopeNo - 1]);
                        bw.Write(ModelNames[scopeNo - 1]);
                        bw.Write(MotorSerials[scopeNo - 1]);
                    }
                    // The encoding's code page is appended as a 32-bit integer after all other
                    // fields.
                    bw.Write(encoding.CodePage);
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Refreshes every slot from the given speed view, then writes one text file per slot with
        /// a non-empty date, named through GetFullPath. Exceptions are rethrown to the caller.
        /// </summary>
        public void SaveFile(string fullPath, Encoding encoding, MonitorSpeedControl.MonitorSpeedControl speedView, bool isAxd)
        {
            try
            {
                SetSpeedData(speedView);

                for (int i = 0; i < OrderWave.Length; i++)
                {
                    if (Date[i] != string.Empty)
                    {
                        var path = GetFullPath(fullPath, i + 1);

                        // The writer belongs to the if block, so each file is closed before the
                        // next slot is processed.
                        using var sw = new StreamWriter(path, false, encoding);
                        sw.WriteLine(Ver);
                        sw.WriteLine(Date[i]);
                        sw.WriteLine(Memo);
                        sw.WriteLine(DriverType);
                        sw.WriteLine(Serial);
                        // The sample time is right-aligned in four characters with one decimal;
                        // for example, 0.5 is written as " 0.5 ms".
                        sw.WriteLine($"{SmpTime[i], 4:f1} ms");

                        // A blank line separates the header from the first wave block, and further
                        // blank lines separate the wave blocks.
                        sw.WriteLine();

                        // The text export lists Ch1 to Ch5 in numeric order, unlike the Ch5-first
                        // binary order. Each value goes on its own line, seven characters wide
                        // with one decimal, so 3 is written as "    3.0".
                        if (isAxd)
                        {
                            for (int ii = 0; ii < Ch1Wave[i].Length; ii++)
                            {
                                sw.WriteLine($"{Ch1Wave[i][ii], 7:f1}");
                            }
                            sw.WriteLine();
                            for (int ii = 0; ii < Ch2Wave[i].Length; ii++)
                            {
                                sw.WriteLine($"{Ch2Wave[i][ii], 7:f1}");
                            }
                            sw.WriteLine();
                            for (int ii = 0; ii < Ch3Wave[i].Length; ii++)
                            {
                                sw.WriteLine($"{Ch3Wave[i][ii], 7:f1}");
                            }
                            sw.WriteLine();
                            for (int ii = 0; ii < Ch4Wave[i].Length; ii++)
                            {
                                sw.WriteLine($"{Ch4Wave[i][ii], 7:f1}");
                            }
                            sw.WriteLine();
                            for (int ii = 0; ii < Ch5Wave[i].Length; ii++)
                            {
                                sw.WriteLine($"{Ch5Wave[i][ii], 7:f1}");
                            }
                        }
                        else
                        {
                            // Order/actual text exports put the actual wave first and the order
                            // wave second, the reverse of the binary layout.
                            for (int ii = 0; ii < ActualWave[i].Length; ii++)
                            {
                                sw.WriteLine($"{ActualWave[i][ii], 7:f1}");
                            }


                            sw.WriteLine();
                            for (int ii = 0; ii < OrderWave[i].Length; ii++)
                            {
                                sw.WriteLine($"{OrderWave[i][ii], 7:f1}");
                            }
                        }

                        // The encoding's code page closes each text file, as in the binary
                        // single-slot writer.
                        sw.WriteLine(encoding.CodePage);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

        }
    }
}
