/*
 * Runs bulk transfers between the connected driver and in-memory parameter, NC program and point
 * table data, with no UI of its own. Every loop calls Next before each item to report progress and
 * check for cancellation, and Done after the last item. The progress callback therefore sees
 * counts from 0 up to the total. Per-item driver access goes through a CopyProcessing built from
 * the same communication object and driver info. Reads abort on the first failure, and so do point
 * table writes. Parameter and program writes keep going and report failure at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CompareAllControl;
using PointTableControl;
using ResourceManager;
using ResourceManager.XML;
using ValrivelCommLibrary;

namespace AX_Tools.Models
{
    /// <summary>
    /// ドライバとの読込み・書込み（パラメータ・プログラム・ポイントテーブル）。
    /// 画面を持たず、ProgressBarWindow が作業タスクで動かす。1件ごとの手順は CopyProcessing のものを使う。
    /// </summary>
    public class DriverTransfer
    {
        private readonly ValrivelComm _valrivelComm;
        private readonly DriverInfo _driverInfo;
        private readonly CopyProcessing _copyProcessing;
        private readonly Action<int, int> _progress;
        private readonly CancellationToken _cancel;

        /// <param name="resource">リソース</param>
        /// <param name="valrivelComm">通信クラス</param>
        /// <param name="driverInfo">ドライバ情報</param>
        /// <param name="progress">進捗（済んだ件数, 全件数）</param>
        /// <param name="cancel">中止</param>
        public DriverTransfer(ResourceManager.ResourceManager resource, ValrivelComm valrivelComm, DriverInfo driverInfo, Action<int, int> progress, CancellationToken cancel)
        {
            _valrivelComm = valrivelComm;
            _driverInfo = driverInfo;
            _copyProcessing = new CopyProcessing(resource, valrivelComm, driverInfo);
            _progress = progress;
            _cancel = cancel;
        }

        /// <summary>中止されたか</summary>
        public bool IsCancelled => _cancel.IsCancellationRequested;

        /// <summary>パラメータ83を書込めたか（サーボオフ・アラーム中は書込まない）</summary>
        public bool IsWrite83Param => _copyProcessing.GetIsWrite83Param();

        /// <summary>
        /// 書込むパラメータ（書込み可で値があるもの。書込みチェックのあるものはチェックが入っているものだけ）
        /// </summary>
        public static List<XmlParam> GetWriteParams(XmlParamInfo paramInfo)
        {
            // Items without ChkShow need only Write and a non-empty value; items with ChkShow also
            // need TempIsCheck. For example, a writable parameter with a value but ChkShow set and
            // not checked is skipped.
            return paramInfo.Parameters.Where(x => x.Write && !string.IsNullOrEmpty(x.TempValue) && (!x.ChkShow || x.TempIsCheck)).ToList();
        }

        /// <summary>
        /// 接続中のドライバがポイントテーブルに対応しているか（版数とネットワーク仕様）
        /// </summary>
        public bool IsPointTableSupported()
        {
            // Queries the model information on every call. The result must be OK, and both the
            // version check and the network-spec check must pass.
            ValrivelCommResult modelInfo = _valrivelComm.L88_ModelInformation();
            return modelInfo.Result == CONNECT_RESULT.OK
                && DriverTypeManager.CheckPointTableVersion(modelInfo.Value, _driverInfo.DriverType)
                && DriverTypeManager.ChkXSNetworkSpecDriver(_driverInfo.DriverType, _valrivelComm);
        }

        /// <summary>
        /// 読出し可のパラメータを全て読込み、TempValue に入れる
        /// </summary>
        public bool ReadParam(XmlParamInfo paramInfo)
        {
            // Each TempValue is overwritten as it is read. A failure partway leaves earlier
            // parameters updated and later ones with their old values.
            List<XmlParam> targets = paramInfo.Parameters.Where(x => x.Read).ToList();
            for (int i = 0; i < targets.Count; i++)
            {
                // A cancel, or a parameter number that is not an integer, stops the whole read
                // with false.
                if (!Next(i, targets.Count) || !int.TryParse(targets[i].ParameterNo, out int no))
                {
                    return false;
                }
                ValrivelCommResult result = _copyProcessing.ReadParamFromDriver(no);
                if (result.Result != CONNECT_RESULT.Success)
                {
                    return false;
                }
                targets[i].TempValue = result.Value;
            }
            Done(targets.Count);
            return true;
        }

        /// <summary>
        /// 登録済みのプログラムを全て読込む（プログラムNo., "O番号;"からのNCプログラム）
        /// </summary>
        /// <returns>失敗・中止は null</returns>
        public Dictionary<int, string> ReadProgram()
        {
            ValrivelCommResult directory = _valrivelComm.L13_NcProgNumDirectoryOut();
            if (directory.Result != CONNECT_RESULT.Success)
            {
                return null;
            }
            // A directory value of five characters or fewer is treated as empty. Otherwise
            // trailing whitespace is trimmed, the text is split on single spaces, and the first
            // token is dropped, so tokens "X 1 20" give programs 1 and 20. Doubled spaces produce
            // empty tokens, which fail the int parse and make the read return null.
            string[] programNo = directory.Value.Length <= 5 ? new string[0] : directory.Value.TrimEnd().Split(" ").Skip(1).ToArray();

            Dictionary<int, string> programs = new Dictionary<int, string>();
            for (int i = 0; i < programNo.Length; i++)
            {
                if (!Next(i, programNo.Length) || !int.TryParse(programNo[i], out int no))
                {
                    return null;
                }
                ValrivelCommResult result = _valrivelComm.L12_NcProgOut(no);
                if (result.Result != CONNECT_RESULT.Success)
                {
                    return null;
                }
                // Keyed by program number. A number listed twice is read twice and the last result
                // is kept.
                programs[no] = result.Value;
            }
            Done(programNo.Length);
            return programs;
        }

        /// <summary>
        /// ポイントテーブルを読込む（0行目が共通設定、1行目から点No.0～）
        /// </summary>
        /// <param name="maxRowNo">最終行</param>
        /// <returns>失敗・中止は null</returns>
        public List<PointTableItem> ReadPoint(int maxRowNo)
        {
            List<PointTableItem> points = new List<PointTableItem>();
            // Row 0 reads the common settings. Row r reads point r-1 using the unit from row 0,
            // which is why row 0 is read first. For example, maxRowNo 3 gives four reads (common,
            // then points 0 to 2) with a progress total of 4.
            for (int row = 0; row <= maxRowNo; row++)
            {
                if (!Next(row, maxRowNo + 1))
                {
                    return null;
                }
                PointTableItem item = row == 0
                    ? _copyProcessing.ReadCommonPointTable(new PointTableItem())
                    : _copyProcessing.ReadPointTable(new PointTableItem(), row - 1, points[0].Unit1Value);
                if (item == null)
                {
                    return null;
                }
                points.Add(item);
            }
            Done(maxRowNo + 1);
            return points;
        }

        /// <summary>
        /// パラメータを書込む（GetWriteParams のもの）
        /// </summary>
        public bool WriteParam(XmlParamInfo paramInfo)
        {
            List<XmlParam> targets = GetWriteParams(paramInfo);
            bool success = true;
            for (int i = 0; i < targets.Count; i++)
            {
                if (!Next(i, targets.Count))
                {
                    return false;
                }
                // An unparsable number or a failed write only clears success; the remaining
                // parameters are still written.
                if (!int.TryParse(targets[i].ParameterNo, out int no) || _copyProcessing.WriteParamToDriver(no, targets[i].TempValue) == false)
                {
                    success = false;
                }
            }
            Done(targets.Count);
            return success;
        }

        /// <summary>
        /// プログラムを書込む（登録済みの番号は削除してから）
        /// </summary>
        /// <param name="programs">プログラムNo., "O番号;"からのNCプログラム</param>
        /// <param name="programNo">ドライバに登録済みのプログラムNo.</param>
        public bool WriteProgram(Dictionary<int, string> programs, string[] programNo)
        {
            bool success = true;
            int i = 0;
            foreach (var program in programs)
            {
                // i++ reports the number of programs finished before this one, then advances the
                // count.
                if (!Next(i++, programs.Count))
                {
                    return false;
                }
                // programNo is passed along so the per-program write knows which numbers are
                // already registered on the driver.
                if (!_copyProcessing.WriteProgramToDriver(program.Key, program.Value, programNo))
                {
                    success = false;
                }
            }
            Done(programs.Count);
            return success;
        }

        /// <summary>
        /// ポイントテーブルを書込む（0行目が共通設定、1行目から点No.0～）
        /// </summary>
        public bool WritePoint(List<PointTableItem> points)
        {
            // points[0] is the common row and must exist; an empty list throws here. Its unit is
            // applied to every point row.
            string commonUnit1 = points[0].Unit1Value;
            for (int row = 0; row < points.Count; row++)
            {
                if (!Next(row, points.Count))
                {
                    return false;
                }
                // Row r is written as point r-1. The loop returns false at the first failed row,
                // leaving earlier rows already written.
                bool written = row == 0
                    ? _copyProcessing.WriteCommonPointToDriver(points[row])
                    : _copyProcessing.WritePointToDriver(row - 1, points[row], commonUnit1);
                if (!written)
                {
                    return false;
                }
            }
            Done(points.Count);
            return true;
        }

        /// <summary>
        /// 進捗を知らせ、中止されていなければ true
        /// </summary>
        private bool Next(int done, int total)
        {
            // Progress is reported before the cancel check, so a cancelled run still shows how far
            // it got. The callback may be null.
            _progress?.Invoke(done, total);
            return !_cancel.IsCancellationRequested;
        }

        /// <summary>
        /// 全件済んだことを知らせる
        /// </summary>
        private void Done(int total)
        {
            _progress?.Invoke(total, total);
        }
    }
}
