/*
 * Carries one stiffness-judgment result (RchkData) with its header strings, moving it between the
 * analysis view, a binary file and a text report. SetData copies from the tab's AxRchkControl,
 * splits model and driver out of the model type, and turns null strings into empty ones so that
 * every writer can store them. SaveFile writes the header, then DataCnt rows, then the summary
 * fields; OpenFile reads them back in that order after the version check callback. The .axd
 * methods delegate to the .axr ones, so both extensions share one layout. SaveFileTxt writes a
 * readable report that OpenFile does not parse.
 */
using AX_Tools.Views;
using ResourceManager;
using System;
using System.Text;

namespace AX_Tools.FileInfos
{
    /// <summary>
    /// *.axd、*.axr　ファイルクラス
    /// </summary>
    public class FileAXR
    {
        /// <summary>
        /// Set only by the second constructor, and OpenFile requires it.
        /// </summary>
        private readonly Func<double, string, bool> CheckFileVer;

        /// <summary>
        /// ファイル形式バージョン
        /// </summary>
        public string Ver { get; set; } = default!;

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
        /// モデル名
        /// </summary>
        public string ModelName { get; private set; } = default!;

        /// <summary>
        /// ROMバージョン
        /// </summary>
        public string RomVer { get; private set; } = default!;

        /// <summary>
        /// 剛性判別解析結果データ
        /// </summary>
        public AxRchkControl.RchckData RchkData { get; private set; } = new AxRchkControl.RchckData();

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public FileAXR()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="checkFileVer"></param>
        public FileAXR(Func<double, string, bool> checkFileVer)
        {
            CheckFileVer = checkFileVer;
        }

        /// <summary>
        /// axdファイルを開く（互換モードファイル）
        /// </summary>
        /// <param name="br"></param>
        /// <param name="isSupportedAxd"></param>
        /// <returns></returns>
        public bool OpenFileAxd(System.IO.BinaryReader br, ref bool isSupportedAxd)
        {
            // The axd reader is the axr reader, so the callback is asked about ".axr" here too.
            return OpenFile(br, ref isSupportedAxd);
        }

        /// <summary>
        /// axrファイルを開く
        /// </summary>
        /// <param name="br"></param>
        /// <param name="isSupported"></param>
        /// <returns></returns>
        public bool OpenFile(System.IO.BinaryReader br, ref bool isSupported)
        {
            // Any read failure returns false; values read before the failure stay in the
            // properties and in RchkData.
            try
            {
                // ファイル形式バージョン
                Ver = br.ReadString();
                // バージョンのみ取り出す
                double.TryParse(Ver.Substring(4), out var ver);

                // The number is the text after the first four characters of Ver, or 0 if it does
                // not parse; the callback alone decides whether to continue.
                isSupported = CheckFileVer.Invoke(ver, ".axr");
                if (!isSupported)
                {
                    return false;
                }

                // The start and stop times live in RchkData, not in properties of this class.
                RchkData.StartTime = br.ReadString();
                RchkData.StopTime = br.ReadString();
                Memo = br.ReadString();
                // ドライバ種別
                DriverType = FileDriverType.GetOpenString(br.ReadString());

                Serial = br.ReadString();
                ModelName = br.ReadString();
                RomVer = br.ReadString();
                RchkData.DataCnt = br.ReadInt32();
                // The row count is capped at the capacity of Alm. For example, a stored count of
                // 120 with a 100-slot Alm reads 100 rows. The other per-row arrays are indexed
                // with the same bound, so they must be at least as long as Alm.
                if (RchkData.Alm.Length < RchkData.DataCnt)
                {
                    RchkData.DataCnt = RchkData.Alm.Length;
                }

                // Each row is two doubles, two ints and two length-prefixed strings, in SaveFile's
                // order.
                for (int i = 0; i < RchkData.DataCnt; i++)
                {
                    RchkData.Ang0[i] = br.ReadDouble();
                    RchkData.AngNow[i] = br.ReadDouble();
                    RchkData.X1Data[i] = br.ReadInt32();
                    RchkData.X132Data[i] = br.ReadInt32();
                    RchkData.Alm[i] = br.ReadString();
                    RchkData.Cog[i] = br.ReadString();
                }

                RchkData.Dosu = br.ReadString();
                RchkData.CogMax = br.ReadSingle();
                RchkData.Judge = br.ReadString();

                // The enum is stored as an int, and the cast does not validate it, so an unknown
                // number yields a value with no named member.
                RchkData.ResType = (AxRchkControl.RchckData.RES_TYPE)br.ReadInt32();

                // The Avg/Sigma pair count is not stored; it comes from Avg.Length, so writer and
                // reader must share that length and Sigma must be at least as long.
                for (int i = 0; i < RchkData.Avg.Length; i++)
                {
                    RchkData.Avg[i] = br.ReadString();
                    RchkData.Sigma[i] = br.ReadString();
                }

                // GearInt is saved as text; text that does not parse leaves it 0.
                int.TryParse(br.ReadString(), out RchkData.GearInt);
                RchkData.AlarmCnt = br.ReadInt32();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// データセット
        /// </summary>
        /// <param name="activeTab"></param>
        public void SetData(DockTabItem activeTab)
        {
            // Everything below comes from the tab's analysis control.
            AxRchkControl.AxRchkControl chkRes = activeTab.GetRChkView();

            Serial = chkRes.GetSerialNo();

            RchkData = chkRes.GetRchkData();
            RomVer = chkRes.GetRomVer();
            // RomVer is blanked when either it or the start time is null, so the writers always
            // get a string.
            if (RchkData.StartTime == null || RomVer == null)
            {
                RomVer = string.Empty;
            }

            // axr側はモデル名に機種、ドライバ機種が格納されているため、取り出して分ける(新ファイルフォーマットは除く)
            //（Ax7では"]"が付いていたが後に削除された"）
            string type = RchkData.ModelType?.TrimEnd(']') ?? string.Empty;
            // The model type holds model and driver as "model[driver]", optionally without the
            // closing bracket. For example, "A1[B2]" trims to "A1[B2", "[" sits at index 2, so
            // ModelName is "A1" and DriverType is "B2". Without "[" the default model name and the
            // tab's driver type are used.
            var res = type.IndexOf("[");
            if (-1 < res)
            {
                // Ax7対応ファイル
                ModelName = type.Substring(0, res);
                DriverType = type.Substring(res + 1);
            }
            else
            {
                // Ax7以外のファイル
                ModelName = ResourceManager.ResourceManager.DEFAULT_MODELNAME;
                DriverType = activeTab.GetDriverInfo().DriverType;
            }

            // Null strings are replaced because BinaryWriter.Write(string) throws on null.
            if (RchkData.StartTime == null)
            {
                RchkData.StartTime = string.Empty;
            }
            if (RchkData.StopTime == null)
            {
                RchkData.StopTime = string.Empty;
            }

            // Only the first DataCnt rows are cleaned; those are exactly the rows SaveFile and
            // SaveFileTxt write.
            for (int i = 0; i < RchkData.DataCnt; i++)
            {
                if (RchkData.Alm[i] == null)
                {
                    RchkData.Alm[i] = string.Empty;
                }
                if (RchkData.Cog[i] == null)
                {
                    RchkData.Cog[i] = string.Empty;
                }
            }

            // Avg and Sigma are cleaned over Avg's full length, the same bound the writer loops
            // over.
            for (int i = 0; i < RchkData.Avg.Length; i++)
            {
                if (RchkData.Avg[i] == null)
                {
                    RchkData.Avg[i] = string.Empty;
                }
                if (RchkData.Sigma[i] == null)
                {
                    RchkData.Sigma[i] = string.Empty;
                }
            }
        }
        /// <summary>
        /// データセットオーバーロード、アクティブタブ以外でも使用するために引数追加
        /// </summary>
        public void SetDataAxd(DockTabItem activeTab)
        {
            // A plain alias of SetData.
            SetData(activeTab);
        }

        /// <summary>
        /// axrファイルを保存
        /// </summary>
        /// <param name="encoding"></param>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public bool SaveFile(Encoding encoding, string fullPath)
        {
            try
            {
                // FileMode.Create overwrites an existing file.
                using var fs = new System.IO.FileStream(fullPath, System.IO.FileMode.Create);
                using var bw = new System.IO.BinaryWriter(fs, encoding, false);

                // The order must mirror OpenFile field for field; the driver type is converted
                // with GetSaveString here and reversed with GetOpenString on reading.
                bw.Write(Ver);
                bw.Write(RchkData.StartTime);
                bw.Write(RchkData.StopTime);
                bw.Write(Memo);
                // ドライバ種別
                bw.Write(FileDriverType.GetSaveString(DriverType));
                bw.Write(Serial);
                bw.Write(ModelName);
                bw.Write(RomVer);
                // DataCnt is both stored and used as the row bound, so it must not exceed any
                // per-row array.
                bw.Write(RchkData.DataCnt);

                for (int i = 0; i < RchkData.DataCnt; i++)
                {
                    bw.Write(RchkData.Ang0[i]);
                    bw.Write(RchkData.AngNow[i]);
                    bw.Write(RchkData.X1Data[i]);
                    bw.Write(RchkData.X132Data[i]);
                    bw.Write(RchkData.Alm[i]);
                    bw.Write(RchkData.Cog[i]);
                }

                bw.Write(RchkData.Dosu);
                bw.Write(RchkData.CogMax);
                bw.Write(RchkData.Judge);

                bw.Write((int)RchkData.ResType);

                for (int i = 0; i < RchkData.Avg.Length; i++)
                {
                    bw.Write(RchkData.Avg[i]);
                    bw.Write(RchkData.Sigma[i]);
                }

                // GearInt goes out as a string because OpenFile parses it back from text.
                bw.Write(RchkData.GearInt.ToString());
                bw.Write(RchkData.AlarmCnt);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// axdファイルに保存(axrファイルと同じ形式のため、SaveFileを使用)
        /// </summary>
        /// <param name="encoding"></param>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public bool SaveFileAxd(Encoding encoding, string fullPath)
        {
            // The .axd extension uses the .axr layout unchanged.
            return SaveFile(encoding, fullPath);
        }

        /// <summary>
        /// txtファイル保存
        /// </summary>
        /// <param name="encoding"></param>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public bool SaveFileTxt(Encoding encoding, string fullPath)
        {
            try
            {
                // The false argument truncates rather than appends.
                using var sw = new System.IO.StreamWriter(fullPath, false, encoding);

                sw.WriteLine(Ver);
                sw.WriteLine(RchkData.StartTime);
                sw.WriteLine(RchkData.StopTime);
                sw.WriteLine(Memo);
                sw.WriteLine(DriverType);
                sw.WriteLine(Serial);
                sw.WriteLine(ModelName);
                sw.WriteLine(RomVer);
                // The "<Data>" marker separates the header lines from the rows.
                sw.WriteLine("<Data>");

                for (int i = 0; i < RchkData.DataCnt; i++)
                {
                    // Each row has two angles right-aligned in 7 columns with 2 decimals, two
                    // counts in 4 columns, the alarm text as is, and Cog in 6 columns. For
                    // example, 3.5 becomes "   3.50". Formatting uses the current culture.
                    var line = string.Format("{0,7:F2}  {1,7:F2}  {2,4}  {3,4}  {4}  {5,6}",
                        RchkData.Ang0[i],
                        RchkData.AngNow[i],
                        RchkData.X1Data[i],
                        RchkData.X132Data[i],
                        RchkData.Alm[i],
                        RchkData.Cog[i]);
                    sw.WriteLine(line);
                }

                // A localized label taken from the application resources.
                sw.WriteLine(App.Resource.getLanguage("RES_ID_SAVE_FILE_DOSU"));
                sw.WriteLine(RchkData.Dosu);
                // CogMax is written with 3 decimals in at least 5 columns, so 0.12345 becomes
                // "0.123".
                sw.WriteLine(string.Format("CogMax = {0,5:F3}", RchkData.CogMax));
                sw.WriteLine(RchkData.Judge);
                // The code page is the last line; the driver type above is written raw, not
                // through GetSaveString.
                sw.WriteLine(encoding.CodePage);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
