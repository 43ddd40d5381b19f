/*
 * Turns a set of stored program texts into editor controls, one per key. Each text is split into a
 * name and a program body, and the body is routed by its content. A visual-program end marker
 * selects the block editor, and a table end marker selects the table editor. Otherwise the segment
 * editor is tried, and the plain NC text editor takes whatever the others cannot convert. The mode
 * string stored with each control records which editor was chosen.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using ResourceManager;
using VisualProgramControl.TableProgram;


namespace VisualProgramControl.Models
{
    /// <summary>
    /// プログラムデータ
    /// </summary>
    /// <remarks>
    /// ビジュアルプログラム、テーブルプログラム、プログラムエディタの画面取得に使用
    /// 
    ///          +--------------VisualProgramControl-------------------+
    ///          |                                                     |
    ///          |            +--VisualProgram                         |
    ///          |            |--TableProgramControl                   |
    /// 依存関係 =>+------------|--NCProgramControl                      |
    ///          |            |--SegmentProgramControl                 |
    ///          |            |--UploadCounterControl                  |
    ///          |            +--RapidTraceControl                     |
    ///          +-----Drive.exe--------------------------------------+
    /// 
    /// VisualProgramControlの下記の処理の為に上位階層の Drive.exeに依存している
    /// VisualProgram => DriveTool
    /// TableProgramControl => DriveTool DriveSelectWindow
    /// NCProgramControl => Drive.exeのEditorの処理
    /// SegmentProgramControl => Drive.exeのEditorの処理
    /// </remarks>
    public static class ProgramData
    {
        /// <summary>
        /// CRLF
        /// </summary>
        private static readonly string CRLF = "\r\n";

        /// <summary>
        /// ビジュアルプログラムの終端
        /// </summary>
        private static readonly string VISUAL_END = "N987M30;";

        /// <summary>
        /// テーブルプログラムの終端
        /// </summary>
        private static readonly string TABLE_END = "N999M30;";

        /// <summary>
        /// プログラム番号とプログラムを取得する
        /// </summary>
        /// <param name="prgDic">プログラムディクショナリ</param>
        /// <param name="resource">リソース</param>
        /// <param name="driverInfo">ドライバ情報</param>
        /// <returns>プログラム</returns>
        public static Dictionary<int, (string note, Control program, string prgMode)> GetPrgData(Dictionary<int, string> prgDic,
            ResourceManager.ResourceManager resource, DriverInfo driverInfo)
        {
            // プログラム情報格納
            var prgData = new Dictionary<int, (string note, Control program, string prgMode)>();

            // プログラム取得
            foreach (var data in prgDic)
            {
                // プログラム名取得
                var index = data.Value.LastIndexOf(":");
                // Example: "ABC:O1;N1M30;" gives "O1;N1M30;" here, and the next line drops
                // everything up to the first ';', leaving "N1M30;". With no ':' the index is -1,
                // so the whole text is used.
                var prgLine = data.Value.Substring(index + 1);
                prgLine = prgLine.Substring(prgLine.IndexOf(";") + 1);
                // Clamped only after the body has been cut, so a text without ':' gets an empty
                // name while keeping its full body.
                if (index < 0) index = 0;
                var prgName = data.Value.Substring(0, index);

                // プログラム格納
                (string, Control, string) viewData;
                // ビジュアルプログラム
                if (prgLine.IndexOf(VISUAL_END) != -1)
                {
                    // The visual marker is tested before the table marker, so a body containing
                    // both opens as a visual program.
                    var vProg = new VisualProgram(resource, driverInfo);
                    // ブロックに変換できない行があれば、行を失わないようNCプログラムのまま開く
                    viewData = vProg.ConvertToBlock(prgLine) ? (prgName, vProg, "visualProgram")
                        : (prgName, new NCProgramControl(resource, prgLine.Replace(";", ";" + CRLF)), "ncProgram");
                }
                // テーブルプログラム
                else if (prgLine.IndexOf(TABLE_END) != -1)
                {
                    var tProg = new TableProgramControl(resource, driverInfo);
                    // The result of ConvertToTable is not checked; the table editor is used
                    // whenever the table marker is present.
                    tProg.ConvertToTable(prgLine);
                    viewData = (prgName, tProg, "tableProgram");
                }
                else
                {
                    // SEGMENTに変換できるプログラムかどうか
                    var sProg = new SegmentProgramControl(resource, driverInfo);
                    if (sProg.ConvertToSegment(prgLine))
                    {
                        viewData = (prgName, sProg, "splitProgram");
                    }
                    else
                    {
                        // A line break is added after each ';' so every statement shows on its own
                        // line in the NC editor.
                        prgLine = prgLine.Replace(";", ";" + CRLF);
                        var nProg = new NCProgramControl(resource, prgLine);
                        viewData = (prgName, nProg, "ncProgram");
                    }
                }

                // Keys come from prgDic, so each is unique and Add cannot collide.
                prgData.Add(data.Key, viewData);
            }

            return prgData;
        }
    }
}
