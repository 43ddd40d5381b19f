/*
 * Reads and writes the FFT monitor's measurements for up to ten scopes as a binary .axf file or
 * the compatible .axd file, and also writes each measured scope as a text file. Data comes in from
 * a file through ReadFile, or from the FFT view through SetScopeData. It goes out through the
 * binary SaveFile or the per-scope text SaveFile. Both binary paths use one layout: version
 * string, driver type, serial, scope count, then for each scope a time string and fixed-size
 * arrays of 1000 wave, 512 gain and 512 phase doubles. The .axd variants differ only in passing
 * the driver type string through FileDriverType on read and on write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using AX_Tools.Models;
using AX_Tools.Views;
using MonitorFFTControl;

namespace AX_Tools.FileInfos
{
    /// <summary>
    /// *.axd、*.axf　ファイルクラス（FFTモニタ）
    /// </summary>
    /// <remarks>
    /// 形式: バージョン、ドライバ種別、シリアル、スコープ数、スコープ毎に計測時刻・速度波形(1000点)・
    /// ゲイン(512点)・位相(512点)、単独ファイルのみ最後にコードページ。未計測のスコープは計測時刻が空で値は 0。
    /// </remarks>
    public class FileAXF
    {
        // バージョンチェック用
        private readonly Func<double, string, bool> CheckFileVer;

        /// <summary>
        /// ファイル形式バージョン
        /// </summary>
        public string Ver { get; set; } = default!;

        /// <summary>
        /// ドライバ種別
        /// </summary>
        public string DriverType { get; private set; } = default!;

        /// <summary>
        /// シリアルナンバー
        /// </summary>
        public string Serial { get; private set; } = default!;

        /// <summary>
        /// スコープ毎の計測時刻（未計測は空）
        /// </summary>
        public string[] Date { get; private set; } = default!;

        /// <summary>
        /// スコープ毎の速度波形（未計測は null）
        /// </summary>
        public double[][] Wave { get; private set; } = default!;

        /// <summary>
        /// スコープ毎のゲイン（要素 i = 周波数 i / 0.256 Hz、未計測は null）
        /// </summary>
        public double[][] Gain { get; private set; } = default!;

        /// <summary>
        /// スコープ毎の位相[deg]（未計測は null）
        /// </summary>
        public double[][] Phase { get; private set; } = default!;

        /// <summary>
        /// スコープ数（FFTモニタの MonitorFFT.MaxScopeNum）
        /// </summary>
        private readonly int MaxScopeNum = 10;

        /// <summary>
        /// 速度波形の点数
        /// </summary>
        private readonly int MaxWaveNum = 1000;

        /// <summary>
        /// ゲイン・位相の点数
        /// </summary>
        private readonly int MaxFftNum = 512;

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public FileAXF()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="checkFileVer"></param>
        public FileAXF(Func<double, string, bool> checkFileVer)
        {
            // ReadFile invokes CheckFileVer, so opening a file needs an instance built with this
            // constructor.
            CheckFileVer = checkFileVer;
        }

        /// <summary>
        /// axdファイルを開く（互換モードファイル）
        /// </summary>
        public bool OpenFileAxd(BinaryReader br, bool isAll, ref bool isSupportedAxd)
        {
            return ReadFile(br, true, ref isSupportedAxd);
        }

        /// <summary>
        /// axfファイルを開く
        /// </summary>
        public bool OpenFile(BinaryReader br, bool isAll, ref bool isSupported)
        {
            return ReadFile(br, false, ref isSupported);
        }

        /// <summary>
        /// Returns false for an unsupported version, a version below 1.0, a scope count outside 0
        /// to 10, or any read error. isSupported reflects only the version check. Properties
        /// assigned before a failure keep their new values. Reading stops after the last scope and
        /// leaves unread the trailing code page that a standalone save appends.
        /// </summary>
        private bool ReadFile(BinaryReader br, bool isAxd, ref bool isSupported)
        {
            try
            {
                // ファイル形式バージョン
                Ver = br.ReadString();
                // バージョンのみ取り出す
                double.TryParse(Ver.Substring(4), out var ver);

                // The first four characters of Ver are skipped before parsing, so "Ver 1.00" gives
                // 1.0. Text that does not parse leaves ver at 0, which fails the check below. A
                // Ver shorter than four characters throws and ends in the catch.
                isSupported = CheckFileVer.Invoke(ver, ".axf");
                if (!isSupported || ver < 1.0)
                {
                    return false;
                }

                // ドライバ種別
                DriverType = isAxd ? FileDriverType.GetOpenString(br.ReadString()) : br.ReadString();
                Serial = br.ReadString();

                int num = br.ReadInt32();
                // A negative or oversized count rejects the file before any array is allocated
                // from it.
                if (num < 0 || MaxScopeNum < num)
                {
                    return false;
                }

                Date = new string[num];
                Wave = new double[num][];
                Gain = new double[num][];
                Phase = new double[num][];
                // Every scope takes the same 2024 doubles (16192 bytes) whatever its state,
                // because unmeasured scopes are saved as zeros. Reading a fixed size keeps the
                // stream aligned for the next scope.
                for (int i = 0; i < num; i++)
                {
                    Date[i] = br.ReadString();
                    Wave[i] = ReadArray(br, MaxWaveNum);
                    Gain[i] = ReadArray(br, MaxFftNum);
                    Phase[i] = ReadArray(br, MaxFftNum);
                    // An empty time marks an unmeasured scope. Its arrays are still read to move
                    // the stream forward, then set to null.
                    if (Date[i] == string.Empty)
                    {
                        // 未計測のスコープ
                        Wave[i] = Gain[i] = Phase[i] = null;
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
        /// Reads exactly num doubles with no length prefix. A stream that ends early throws
        /// EndOfStreamException, which ReadFile turns into false.
        /// </summary>
        private static double[] ReadArray(BinaryReader br, int num)
        {
            var values = new double[num];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = br.ReadDouble();
            }
            return values;
        }

        /// <summary>
        /// データセットオーバーロード、アクティブタブ以外でも使用するために引数追加
        /// </summary>
        public void SetDataAxd(DockTabItem activeTab)
        {
            SetData(activeTab);
        }

        /// <summary>
        /// データセット
        /// </summary>
        /// <param name="activeTab"></param>
        public void SetData(DockTabItem activeTab)
        {
            // SetScopeData clears DriverType, so the fallback below takes the tab's driver type
            // whenever no measured scope supplied a non-empty one.
            SetScopeData(activeTab.GetFFTView().GetChartData());
            if (string.IsNullOrEmpty(DriverType))
            {
                DriverType = activeTab.GetDriverInfo().DriverType;
            }
        }

        /// <summary>
        /// FFTモニタのスコープ毎の計測データをセットする（キーはスコープNo 1～）
        /// </summary>
        /// <param name="scopeData">スコープ毎の計測データ</param>
        internal void SetScopeData(Dictionary<int, ScopeData> scopeData)
        {
            // Always builds all ten scopes whatever the dictionary holds, replacing data from an
            // earlier read. Ver is left unchanged, so it must already hold a value before a binary
            // save.
            Date = new string[MaxScopeNum];
            Wave = new double[MaxScopeNum][];
            Gain = new double[MaxScopeNum][];
            Phase = new double[MaxScopeNum][];
            DriverType = string.Empty;
            Serial = string.Empty;

            for (int i = 0; i < MaxScopeNum; i++)
            {
                // Keys are 1-based scope numbers, so index i looks up key i+1. A missing key
                // leaves data null, which gives an empty time and all-zero arrays, not null
                // arrays.
                scopeData.TryGetValue(i + 1, out var data);
                Date[i] = data?.Time ?? string.Empty;
                Wave[i] = FitArray(TypeConversion.ConvertToDoubleArray(data?.SpeedValueInt), MaxWaveNum);
                Gain[i] = FitArray(data?.Gain, MaxFftNum);
                Phase[i] = FitArray(data?.Phase, MaxFftNum);
                // Every measured scope overwrites DriverType and Serial, so they end up taken from
                // the highest-numbered measured scope. For example, with scopes 2 and 5 measured,
                // the values come from scope 5.
                if (Date[i] != string.Empty)
                {
                    DriverType = data.DriverType ?? string.Empty;
                    Serial = data.SerialNo ?? string.Empty;
                }
            }
        }

        /// <summary>
        /// ファイルの点数にそろえる（足りない分・無い値は 0）
        /// </summary>
        private static double[] FitArray(double[] values, int num)
        {
            // Pads or truncates to num. A 300-point gain fills 300 values and leaves 212 zeros in
            // the 512-point result. A 1200-point wave keeps its first 1000 values.
            var result = new double[num];
            if (values != null)
            {
                Array.Copy(values, result, Math.Min(values.Length, num));
            }
            return result;
        }

        /// <summary>
        /// axdファイル保存
        /// </summary>
        public bool SaveFileAxd(bool isAll, Encoding encoding, string fullPath)
        {
            return SaveFile(isAll, encoding, fullPath, true);
        }

        /// <summary>
        /// axfファイル保存
        /// </summary>
        /// <param name="isAll">全て保存のファイルの一部か（コードページを書かない）</param>
        /// <param name="encoding"></param>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public bool SaveFile(bool isAll, Encoding encoding, string fullPath)
        {
            return SaveFile(isAll, encoding, fullPath, false);
        }

        /// <summary>
        /// FileMode.Create replaces an existing file. The count written is Date.Length: 10 after
        /// SetScopeData, or the count read after ReadFile. Any exception, including one from
        /// writing a null string field, returns false.
        /// </summary>
        private bool SaveFile(bool isAll, Encoding encoding, string fullPath, bool isAxd)
        {
            try
            {
                using var fs = new FileStream(fullPath, FileMode.Create);
                using var bw = new BinaryWriter(fs, encoding, false);

                bw.Write(Ver);
                // ドライバ種別
                bw.Write(isAxd ? FileDriverType.GetSaveString(DriverType) : DriverType);
                bw.Write(Serial);
                bw.Write(Date.Length);

                for (int i = 0; i < Date.Length; i++)
                {
                    bw.Write(Date[i]);
                    // WriteArray passes each array through FitArray. Null arrays from unmeasured
                    // scopes are written as zeros, so every scope keeps the fixed sizes ReadFile
                    // expects.
                    WriteArray(bw, Wave[i], MaxWaveNum);
                    WriteArray(bw, Gain[i], MaxFftNum);
                    WriteArray(bw, Phase[i], MaxFftNum);
                }

                // In a standalone file the code page is the last four bytes, after all scopes.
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

        private static void WriteArray(BinaryWriter bw, double[] values, int num)
        {
            var data = FitArray(values, num);
            for (int i = 0; i < data.Length; i++)
            {
                bw.Write(data[i]);
            }
        }

        /// <summary>
        /// txtファイル保存（計測済みのスコープ毎に「ファイル名(スコープNo).拡張子」）
        /// </summary>
        /// <param name="fullPath"></param>
        /// <param name="encoding"></param>
        /// <param name="fftView">FFTモニタ</param>
        public void SaveFile(string fullPath, Encoding encoding, MonitorFFT fftView)
        {
            try
            {
                // Reloads from the FFT view first, so this instance's earlier contents are
                // replaced and every array is non-null at its fixed length.
                SetScopeData(fftView.GetChartData());

                for (int i = 0; i < Date.Length; i++)
                {
                    if (Date[i] == string.Empty)
                    {
                        continue;
                    }

                    // Name is built from the chosen path plus the 1-based scope number, in the
                    // same folder. For example, "data.txt" at scope index 2 gives "data(3).txt".
                    // An existing file of that name is overwritten.
                    var path = Path.Combine(Path.GetDirectoryName(fullPath), $"{Path.GetFileNameWithoutExtension(fullPath)}({i + 1}){Path.GetExtension(fullPath)}");
                    using var sw = new StreamWriter(path, false, encoding);
                    sw.WriteLine(Ver);
                    sw.WriteLine(Date[i]);
                    sw.WriteLine(DriverType);
                    sw.WriteLine(Serial);

                    sw.WriteLine();
                    for (int ii = 0; ii < Wave[i].Length; ii++)
                    {
                        // Wave values use fixed-point with one decimal, right-aligned to width 7.
                        // The rows below give frequency (width 8, 2 decimals), gain (12, 4) and
                        // phase (8, 2), separated by two spaces.
                        sw.WriteLine($"{Wave[i][ii],7:f1}");
                    }

                    // 周波数[Hz]、ゲイン、位相[deg]
                    sw.WriteLine();
                    for (int ii = 0; ii < Gain[i].Length; ii++)
                    {
                        sw.WriteLine($"{FftMeasurement.GetFreq(ii),8:f2}  {Gain[i][ii],12:f4}  {Phase[i][ii],8:f2}");
                    }

                    // The code page is the last line of each text file, mirroring the binary
                    // format.
                    sw.WriteLine(encoding.CodePage);
                }
            }
            catch (Exception)
            {
                // Errors are rethrown rather than returned. Files already written for earlier
                // scopes remain when a later one fails.
                throw;
            }
        }
    }
}
