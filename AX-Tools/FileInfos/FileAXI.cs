/*
 * Holds one capture of monitored I/O signal data and moves it between the live monitor view and a
 * binary file. SetData fills the arrays from a tab's MonitorIo chart data, always sized to 30000
 * entries. SaveFile and SaveFileAxd then write the header strings and the arrays in a fixed order
 * through a BinaryWriter. OpenFile and OpenFileAxd read that order back, gated on the number
 * parsed from the leading version string and on the CheckFileVer callback given to the
 * constructor. The .axd layout adds the input, output and 64-bit arrays and maps the driver type
 * through FileDriverType in both directions, while the .axi layout stores it as is.
 */
using AX_Tools.Views;
using MonitorIoControl;
using System;
using System.Linq;
using System.Text;

namespace AX_Tools.FileInfos
{
    /// <summary>
    /// *.axd、*.axf　ファイルクラス
    /// </summary>
    public class FileAXI
    {
        // バージョンチェック用
        private readonly Func<double, string, bool> CheckFileVer;

        /// <summary>
        /// ファイル形式バージョン
        /// </summary>
        public string Ver { get; set; } = default!;

        /// <summary>
        /// モニタ開始時刻
        /// </summary>
        public string StartDate { get; private set; } = default!;

        /// <summary>
        /// モニタ終了時刻
        /// </summary>
        public string StopDate { get; private set; } = default!;

        /// <summary>
        /// メモデータ
        /// </summary>
        public string Memo { get; set; } = default!;

        /// <summary>
        /// ドライバ種別
        /// </summary>
        public string DriverType { get; private set; } = default!;

        /// <summary>
        /// シリアルナンバー
        /// </summary>
        public string Serial { get; private set; } = default!;

        /// <summary>
        /// 出力信号数
        /// </summary>
        public int IoOutCnt { get; private set; }

        /// <summary>
        /// 入出力信号データ
        /// </summary>
        public uint[] IOData { get; private set; } = default!;

        /// <summary>
        /// axd用入出力信号データ
        /// </summary>
        public ulong[] IODataAxd { get; private set; } = default!;

        /// <summary>
        /// 入力信号データ
        /// </summary>
        public uint[] InData { get; private set; } = default!;

        /// <summary>
        /// 出力信号データ
        /// </summary>
        public uint[] OutData { get; private set; } = default!;

        /// <summary>
        /// タイムスタンプ
        /// </summary>
        public uint[] Time { get; private set; } = default!;

        /// <summary>
        /// パルスフラグ
        /// </summary>
        public uint[] Pls { get; private set; } = default!;

        /// <summary>
        /// サーボパラメータ
        /// </summary>
        public short[] Param { get; private set; } = new short[7];

        /// <summary>
        /// ファイルデータ最大値
        /// </summary>
        private readonly int MaxIONum = 30000;

        /// <summary>
        /// 旧ファイルデータ最大値
        /// </summary>
        private readonly int MaxIONumOld = 3000;

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public FileAXI()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="checkFileVer"></param>
        public FileAXI(Func<double, string, bool> checkFileVer)
        {
            // Only this constructor sets the callback that OpenFile and OpenFileAxd invoke, so
            // instances used for reading must be created here; through the parameterless
            // constructor the Invoke call throws and the catch makes the read return false.
            CheckFileVer = checkFileVer;
        }

        /// <summary>
        /// axdファイルを開く（互換モードファイル）
        /// </summary>
        /// <param name="br"></param>
        /// <param name="isAll"></param>
        /// <param name="isSupportedAxd"></param>
        /// <returns></returns>
        public bool OpenFileAxd(System.IO.BinaryReader br, bool isAll, ref bool isSupportedAxd)
        {
            // The try spans the whole read, so a stream that ends early or a version string
            // shorter than four characters makes the method return false; properties assigned
            // before the failure keep their newly read values.
            try
            {
                // ファイル形式バージョン
                Ver = br.ReadString();
                // バージョンのみ取り出す
                double.TryParse(Ver.Substring(4), out var ver);

                // 全てのバージョンサポートしていない場合は終了
                isSupportedAxd = CheckFileVer.Invoke(ver, ".axi");
                // ver is the text after the first four characters of Ver parsed as a double, or 0
                // when it does not parse. The callback receives the ".axi" kind even in this axd
                // reader. A rejection returns before anything past the version string is consumed.
                if (!isSupportedAxd)
                {
                    return false;
                }

                // Below version 1 nothing more is read, yet this method still returns true with
                // the other properties unchanged; OpenFile returns false in the same case.
                if (1 <= ver)
                {
                    // ファイル形式バージョン 1.0以降
                    StartDate = br.ReadString();
                    StopDate = br.ReadString();
                    Memo = br.ReadString();
                    // ドライバ種別
                    DriverType = FileDriverType.GetOpenString(br.ReadString());
                    Serial = br.ReadString();
                    IoOutCnt = br.ReadInt32();
                    // The array length is not stored in the file, so it comes from the version:
                    // 1.01 or later means 30000 entries per array, older files 3000. For example,
                    // ver 1.0 reads 3000 values (12000 bytes) per block. A wrong length shifts
                    // every later field.
                    var num = 1.01 <= ver ? MaxIONum : MaxIONumOld;

                    // Blocks follow in the order IOData, Time, Pls, InData, OutData, the same
                    // order SaveFileAxd writes them.
                    IOData = new uint[num];
                    for (int i = 0; i < IOData.Length; i++)
                    {
                        IOData[i] = br.ReadUInt32();
                    }

                    Time = new uint[num];
                    for (int i = 0; i < Time.Length; i++)
                    {
                        Time[i] = br.ReadUInt32();
                    }

                    Pls = new uint[num];
                    for (int i = 0; i < Pls.Length; i++)
                    {
                        Pls[i] = br.ReadUInt32();
                    }

                    InData = new uint[num];
                    for (int i = 0; i < InData.Length; i++)
                    {
                        InData[i] = br.ReadUInt32();
                    }

                    OutData = new uint[num];
                    for (int i = 0; i < OutData.Length; i++)
                    {
                        OutData[i] = br.ReadUInt32();
                    }

                    // The 64-bit block exists only from 1.2 and comes before the servo parameters,
                    // matching SaveFileAxd. For older files IODataAxd keeps whatever it held
                    // before.
                    if (1.2 <= ver)
                    {
                        // ファイル形式バージョン 1.2以降
                        IODataAxd = new ulong[num];
                        for (int i = 0; i < IODataAxd.Length; i++)
                        {
                            IODataAxd[i] = br.ReadUInt64();
                        }
                    }

                    // Param is filled in place, so it must already hold seven elements. Seven
                    // shorts occupy 14 bytes. Files older than 1.1 leave its previous values.
                    if (1.1 <= ver)
                    {
                        // サーボパラメータ
                        for (int i = 0; i < Param.Length; ++i)
                        {
                            Param[i] = br.ReadInt16();
                        }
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
        /// axiファイルを開く
        /// </summary>
        /// <param name="br"></param>
        /// <param name="isAll"></param>
        /// <param name="isSupported"></param>
        /// <returns></returns>
        public bool OpenFile(System.IO.BinaryReader br, bool isAll, ref bool isSupported)
        {
            // Reads the .axi layout: the same header as OpenFileAxd, then only IOData, Time and
            // Pls, then the optional parameters.
            try
            {
                // ファイル形式バージョン
                Ver = br.ReadString();
                // バージョンのみ取り出す
                double.TryParse(Ver.Substring(4), out var ver);

                // バージョンサポートしていない場合は終了
                isSupported = CheckFileVer.Invoke(ver, ".axi");
                if (!isSupported)
                {
                    return false;
                }

                // Files below version 1 fall through to the return false further down.
                if (1 <= ver)
                {
                    // ファイル形式バージョン 1.0以降
                    StartDate = br.ReadString();
                    StopDate = br.ReadString();
                    Memo = br.ReadString();
                    // The driver type is kept as stored, matching SaveFile, which also writes it
                    // unconverted.
                    DriverType = br.ReadString();
                    Serial = br.ReadString();
                    IoOutCnt = br.ReadInt32();
                    // Same sizing rule as the axd reader: 30000 entries from 1.01, else 3000.
                    var num = 1.01 <= ver ? MaxIONum : MaxIONumOld;

                    IOData = new uint[num];
                    for (int i = 0; i < IOData.Length; i++)
                    {
                        IOData[i] = br.ReadUInt32();
                    }

                    Time = new uint[num];
                    for (int i = 0; i < Time.Length; i++)
                    {
                        Time[i] = br.ReadUInt32();
                    }

                    Pls = new uint[num];
                    for (int i = 0; i < Pls.Length; i++)
                    {
                        Pls[i] = br.ReadUInt32();
                    }

                    // v1.1以降
                    if (1.1 <= ver)
                    {
                        // サーボパラメータ
                        for (int i = 0; i < Param.Length; ++i)
                        {
                            // Param directly follows Pls here, because SaveFile writes no InData,
                            // OutData or IODataAxd.
                            Param[i] = br.ReadInt16();
                        }
                    }

                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// データセットオーバーロード、アクティブタブ以外でも使用するために引数追加
        /// </summary>
        public void SetDataAxd(DockTabItem activeTab)
        {
            // Both entry points share one fill, so the axd-only arrays are populated whichever one
            // is called.
            SetData(activeTab);
        }
        /// <summary>
        /// データセット
        /// </summary>
        /// <param name="activeTab"></param>
        public void SetData(DockTabItem activeTab)
        {
            // GetChartData is called once, and every array below is copied from that single
            // result.
            MonitorIo monIo = activeTab.GetIOView();

            var data = monIo.GetChartData();

            // IoOutCnt becomes the number of ReadIoData entries.
            IoOutCnt = data.ReadIoData.Count;

            // Null strings become empty because BinaryWriter.Write(string) throws on null, which
            // would make a later save fail.
            StartDate = data.StartTime ?? string.Empty;
            StopDate = data.EndTime ?? string.Empty;

            Serial = data.SerialNo ?? string.Empty;

            DriverType = data.DriverType;
            // When the chart data carries no driver type, the tab's driver info supplies it.
            if (string.IsNullOrEmpty(DriverType))
            {
                DriverType = activeTab.GetDriverInfo().DriverType;
            }

            // DataRecorderで取得できる時刻情報は30000点が最大
            IOData = Enumerable.Repeat(0U, MaxIONum).ToArray();
            // Each array is a fresh zero-filled 30000-entry buffer with the source copied into its
            // front. For example, 1200 samples leave 28800 trailing zeros, so saved files always
            // hold 30000 values per array, the count a reader expects from version 1.01. A source
            // longer than 30000 throws IndexOutOfRangeException, which SetData does not catch.
            for (int i = 0; i < data.ReadIoData.Count; i++)
            {
                IOData[i] = data.ReadIoData[i];
            }

            InData = Enumerable.Repeat(0U, MaxIONum).ToArray();
            for (int i = 0; i < data.InData.Count; i++)
            {
                InData[i] = data.InData[i];
            }

            OutData = Enumerable.Repeat(0U, MaxIONum).ToArray();
            for (int i = 0; i < data.OutData.Count; i++)
            {
                OutData[i] = data.OutData[i];
            }

            IODataAxd = Enumerable.Repeat(0UL, MaxIONum).ToArray();
            for (int i = 0; i < data.ReadAxdIoData.Count; i++)
            {
                IODataAxd[i] = data.ReadAxdIoData[i];
            }

            Time = Enumerable.Repeat(0u, MaxIONum).ToArray();
            for (int i = 0; i < data.TimeData.Count; i++)
            {
                Time[i] = data.TimeData[i];
            }

            Pls = Enumerable.Repeat(0U, MaxIONum).ToArray();
            for (int i = 0; i < data.PlsData.Count; i++)
            {
                Pls[i] = data.PlsData[i];
            }

            // Param is replaced by the returned array. The savers write its full length while the
            // readers take exactly seven values, so it must hold seven for a saved file to read
            // back.
            Param = monIo.GetIOParam();
        }

        /// <summary>
        /// axdファイル保存
        /// </summary>
        /// <param name="isAll">AxModuleTools用データ追加保存</param>
        /// <param name="encoding"></param>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public bool SaveFileAxd(bool isAll, Encoding encoding, string fullPath)
        {
            try
            {
                // FileMode.Create truncates an existing file. The using declarations dispose the
                // writer and then the stream when the method ends, flushing the data.
                using var fs = new System.IO.FileStream(fullPath, System.IO.FileMode.Create);
                using var bw = new System.IO.BinaryWriter(fs, encoding, false);

                // The field order must mirror OpenFileAxd. Ver is written unchanged, and on
                // reopening it decides the block length and the optional blocks, so it must agree
                // with the arrays. For example, Ver 1.0 with 30000-entry arrays would be read back
                // as 3000-entry blocks.
                bw.Write(Ver);
                bw.Write(StartDate);
                bw.Write(StopDate);
                bw.Write(Memo);
                // ドライバ種別
                bw.Write(FileDriverType.GetSaveString(DriverType));
                bw.Write(Serial);
                bw.Write(IoOutCnt);

                // Every element is written whether or not it was filled.
                for (int i = 0; i < IOData.Length; i++)
                {
                    bw.Write(IOData[i]);
                }

                for (int i = 0; i < Time.Length; i++)
                {
                    bw.Write(Time[i]);
                }

                for (int i = 0; i < Pls.Length; i++)
                {
                    bw.Write(Pls[i]);
                }

                for (int i = 0; i < InData.Length; i++)
                {
                    bw.Write(InData[i]);
                }

                for (int i = 0; i < OutData.Length; i++)
                {
                    bw.Write(OutData[i]);
                }

                // IODataAxd and Param are written unconditionally, so OpenFileAxd reads them back
                // in place only when Ver is 1.2 or later.
                for (int i = 0; i < IODataAxd.Length; i++)
                {
                    bw.Write(IODataAxd[i]);
                }

                for (int i = 0; i < Param.Length; ++i)
                {
                    bw.Write(Param[i]);
                }

                // Without isAll, a four-byte code page is appended after Param; the readers here
                // stop before it.
                if (!isAll)
                {
                    // バージョンがマルチバイトで文字化けしたため最後にエンコード情報を書き込む
                    bw.Write(encoding.CodePage);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// axiファイル保存
        /// </summary>
        /// <param name="isAll">AxModuleTools用データ追加保存</param>
        /// <param name="encoding"></param>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public bool SaveFile(bool isAll, Encoding encoding, string fullPath)
        {
            try
            {
                using var fs = new System.IO.FileStream(fullPath, System.IO.FileMode.Create);
                using var bw = new System.IO.BinaryWriter(fs, encoding, false);

                // Same header as SaveFileAxd, but the driver type is written raw and only IOData,
                // Time and Pls are written, as OpenFile expects.
                bw.Write(Ver);
                bw.Write(StartDate);
                bw.Write(StopDate);
                bw.Write(Memo);
                bw.Write(DriverType);
                bw.Write(Serial);
                bw.Write(IoOutCnt);

                for (int i = 0; i < IOData.Length; i++)
                {
                    bw.Write(IOData[i]);
                }

                for (int i = 0; i < Time.Length; i++)
                {
                    bw.Write(Time[i]);
                }

                for (int i = 0; i < Pls.Length; i++)
                {
                    bw.Write(Pls[i]);
                }

                // Param is written always, but OpenFile reads it only for version 1.1 or later.
                for (int i = 0; i < Param.Length; ++i)
                {
                    bw.Write(Param[i]);
                }

                // The same optional trailing code page as in SaveFileAxd.
                if (!isAll)
                {
                    // バージョンがマルチバイトで文字化けしたため最後にエンコード情報を書き込む
                    bw.Write(encoding.CodePage);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
