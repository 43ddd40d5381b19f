/*
 * Loads and saves the tool's project files, and the path's extension picks the format. OpenFile
 * sends .txt to NCProgram and reads binary files with an encoding chosen from the current culture.
 * In .axa and .axar files a header's offset table routes each data block to a per-function reader,
 * while single-function files go straight to one reader. Save works the same way in reverse: for a
 * composite file it saves every function to a temp file, then writes a header built from their
 * sizes followed by the blocks. The File* properties and DriverType keep the objects and driver
 * type from the latest open or save. The version dictionary loaded in the constructor drives both
 * the version checks and the stored version strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using AX_Tools.FileInfos;
using AX_Tools.Models;
using AX_Tools.Views;

using ValrivelCommLibrary;

using MonitorFFTControl;

using MonitorSpeedControl;

using ParamControl;

using PointTableControl;

using ResourceManager;
using ResourceManager.XML;
using ResourceManager.XML.Constant;

using VisualProgramControl;

namespace AX_Tools
{
    /// <summary>
    /// ファイル操作
    /// </summary>
    public class FileAccess
    {
        //--------------------------------
        // [保存/読込で使用するデータ, (定義ID)]
        //--------------------------------
        /// <summary>
        /// AXワークコントローラ情報
        /// </summary>
        public FileAXW FileAxw
        {
            // Replaced by a new instance on every AXW read or save, and set back to null when its
            // read fails; FileAxs, FileAxf, FileAxi, FileAxr and FileABS follow the same pattern.
            get; private set;
        }
        /// <summary>
        /// AXスポット制御情報
        /// </summary>
        public FileAXS FileAxs
        {
            get; private set;
        }
        /// <summary>
        /// AXFFT機能情報
        /// </summary>
        public FileAXF FileAxf
        {
            get; private set;
        }
        /// <summary>
        /// AXI-O情報
        /// </summary>
        public FileAXI FileAxi
        {
            get; private set;
        }
        /// <summary>
        /// AXロボット情報
        /// </summary>
        public FileAXR FileAxr
        {
            get; private set;
        }
        /// <summary>
        /// VALRIVEL情報
        /// </summary>
        public FileVALRIVEL FileABS
        {
            // Unlike the other function objects, this one is always built without the
            // version-check callback, and its driver type is read through AXInfoValue.
            get; private set;
        }
        /// <summary>
        /// ABS-NCプログラム情報
        /// </summary>
        public NCProgram NCProgram
        {
            // Set by .txt opens and by program saves to .txt or .csv; cleared again when the text
            // fails to parse.
            get; private set;
        }
        /// <summary>
        /// ドライバタイプ
        /// </summary>
        public string DriverType
        {
            // A .txt open sets it directly. Binary reads assign it only while it is still null, so
            // in a composite file the first successfully read block in offset-table order supplies
            // it. OpenFile treats a null value after a successful read as a format failure, and
            // SetParamData hands it to a parameter view that has no data yet.
            get; private set;
        }
        /// <summary>
        /// パラメータ値
        /// </summary>
        public string[] Param
        {
            // Param, ParamCheck, ParamName, ParamUnit and ParamShow are parallel arrays built
            // together by SetParamData, one entry per parameter in the view's order;
            // SaveCsvParameter indexes all five with the same i.
            get; private set;
        }
        /// <summary>
        /// パラメータ設定値
        /// </summary>
        public string[] ParamCheck
        {
            get; private set;
        }
        /// <summary>
        /// パラメータ項目
        /// </summary>
        public string[] ParamName
        {
            get; private set;
        }
        /// <summary>
        /// パラメータ単位
        /// </summary>
        public string[] ParamUnit
        {
            get; private set;
        }
        /// <summary>
        /// パラメータ表示設定
        /// </summary>
        public bool[] ParamShow
        {
            get; private set;
        }
        /// <summary>
        /// 全て保存するか
        /// </summary>
        public bool IsAll
        {
            // Set to true when a .axa or .axar file is opened or saved.
            get; private set;
        }


        /// <summary>
        /// アプリケーション名
        /// </summary>
        private string AppName => App.Resource.getLanguage("RES_ID_APPNAME");
        /// <summary>
        /// バージョン
        /// </summary>
        private readonly string PrefixVer = "Ver ";
        /// <summary>
        /// ファイルバージョン文字列辞書
        /// </summary>
        private Dictionary<string, string> _fileVerDic = new Dictionary<string, string>();
        /// <summary>
        /// ポイントテーブル一覧
        /// </summary>
        private List<PointTableItem> pointTableItems = new List<PointTableItem>();

        /// <summary>
        /// FileAccessコンストラクタ
        /// </summary>
        public FileAccess()
        {
            // Loads the defined version for each key once. CheckFileVer, GetDefinedVer and
            // GetDefinedVerStr all read from this dictionary, so a missing key yields version 0.0
            // or an empty version string.
            FileVersionManager fvm = new FileVersionManager();
            _fileVerDic = fvm.GetDefinedVerDictionary();
        }

        /// <summary>
        /// ファイルを開く
        /// </summary>
        /// <param name="fullPath">ファイルパス</param>
        /// <returns>結果</returns>
        public OpenFileResult OpenFile(string fullPath)
        {
            // エンコードパターンを登録
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

            // エンコード情報を取得
            Encoding encoding = GetEncoding();

            // パスに一致するモード設定を探す
            string extension = Path.GetExtension(fullPath);
            // Text files never reach the binary reader. A successful NCProgram parse fixes
            // DriverType to ResourceManager.S_TYPE; a failed one clears NCProgram and reports a
            // format error.
            if (extension == ".txt")
            {
                // ABSコード
                NCProgram = new NCProgram();
                if (NCProgram.OpenFileTxt(fullPath, encoding))
                {
                    DriverType = ResourceManager.ResourceManager.S_TYPE;
                    return OpenFileResult.SUCCESS;
                }
                else
                {
                    NCProgram = null;
                    return OpenFileResult.FAIL_FILE_FORMAT;
                }
            }

            // バイナリファイルを開いて、目的のデータを取得する
            using (FileStream fs = new FileStream(fullPath, FileMode.Open, System.IO.FileAccess.Read))
            using (BinaryReader br = new AxBinaryReader(fs, encoding))
            {
                // Stays SUCCESS for an unrecognised extension, which the final check then turns
                // into FAIL_FILE_FORMAT unless DriverType already holds a value. The stream above
                // names System.IO.FileAccess in full because this class's own name, FileAccess,
                // hides that enum.
                OpenFileResult ret = OpenFileResult.SUCCESS;
                FileOffsetInfo[]? fileOffsetInfo;

                switch (extension)
                {
                    // .axar and .axa share the same header handling and differ only in which
                    // reader each block goes to: OpenFileBinaryAxd here, OpenFileBinary for .axa.
                    case ".axar":
                        IsAll = true;
                        // The header gets CheckFileVer so it can reject a file whose major version
                        // is newer than the defined one; that result comes back through
                        // verCheckResultAxd.
                        FileHeader fileHeaderAxd = new(CheckFileVer);
                        bool verCheckResultAxd = true;
                        fileOffsetInfo = fileHeaderAxd.OpenHeader(br, extension, ref verCheckResultAxd);
                        // The version result is checked before the offset table, so a too-new file
                        // reports FAIL_FILE_VER even if its table is also unreadable.
                        if (!verCheckResultAxd)
                        {
                            return OpenFileResult.FAIL_FILE_VER;
                        }

                        // A null table is reported as a format error before any function property
                        // is touched.
                        if (fileOffsetInfo == null)
                        {
                            return OpenFileResult.FAIL_FILE_FORMAT;
                        }

                        // Offsets in the table count from the first byte after the header, so the
                        // stream position right after OpenHeader is the base. For example, a
                        // header ending at byte 200 and an offset of 1500 seek to byte 1700.
                        long dataTopAxd = fs.Position;

                        for (int i = 0; i < fileOffsetInfo.Length; i++)
                        {
                            fs.Seek(fileOffsetInfo[i].Offset + dataTopAxd, SeekOrigin.Begin);
                            // FileKind is cast straight to FunctionIndex. Kinds with no case in
                            // the reader (AXA, TXT, CSV or values outside the enum) are skipped as
                            // successes, and the first failing block stops the loop and its result
                            // is returned.
                            ret = OpenFileBinaryAxd(br, (FunctionIndex)fileOffsetInfo[i].FileKind, true);
                            if (ret != OpenFileResult.SUCCESS)
                            {
                                return ret;
                            }
                        }
                        break;

                    case ".axa":
                        IsAll = true;
                        FileHeader fileHeader = new(CheckFileVer);
                        bool verCheckResult = true;
                        fileOffsetInfo = fileHeader.OpenHeader(br, extension, ref verCheckResult);
                        if (!verCheckResult)
                        {
                            return OpenFileResult.FAIL_FILE_VER;
                        }

                        if (fileOffsetInfo == null)
                        {
                            return OpenFileResult.FAIL_FILE_FORMAT;
                        }

                        long dataTop = fs.Position;

                        for (int i = 0; i < fileOffsetInfo.Length; i++)
                        {
                            fs.Seek(fileOffsetInfo[i].Offset + dataTop, SeekOrigin.Begin);
                            // .axa blocks go through OpenFileBinary, which, unlike the .axar
                            // reader, turns a failed per-block version check into FAIL_FILE_VER.
                            ret = OpenFileBinary(br, (FunctionIndex)fileOffsetInfo[i].FileKind, true);
                            if (ret != OpenFileResult.SUCCESS)
                            {
                                return ret;
                            }
                        }
                        break;

                    case ".axw":
                        // Single-function files have no header: the reader starts at byte 0 with
                        // isAll false, so only that one function's data is read.
                        ret = OpenFileBinary(br, FunctionIndex.AXW, false);
                        break;

                    case ".axs":
                        ret = OpenFileBinary(br, FunctionIndex.AXS, false);
                        break;

                    case ".axf":
                        ret = OpenFileBinary(br, FunctionIndex.AXF, false);
                        break;

                    case ".axi":
                        ret = OpenFileBinary(br, FunctionIndex.AXI, false);
                        break;

                    // Any other extension, .axr included, is not read here; ret stays SUCCESS and
                    // the DriverType check below decides the result.
                    default:
                        break;
                }

                // ドライバタイプの無いファイル(ヘッダの途中で終わる等)は開かない
                return ret == OpenFileResult.SUCCESS && DriverType == null ? OpenFileResult.FAIL_FILE_FORMAT : ret;
            }
        }

        /// <summary>
        /// fileを全て開く
        /// </summary>
        /// <param name="br">開かれたファイル</param>
        /// <param name="function">ファイルの機能情報</param>
        /// <param name="isAll">全て開くか</param>
        /// <returns>結果</returns>
        private OpenFileResult OpenFileBinaryAxd(BinaryReader br, FunctionIndex function, bool isAll)
        {
            // Every case follows one pattern: build a fresh function object and read its block. On
            // failure the case clears the property and returns FAIL_FILE_FORMAT; otherwise it
            // takes the block's driver type if none is known yet. verCheckResult is passed to the
            // readers but not examined here, so a version rejection inside a block also comes out
            // as FAIL_FILE_FORMAT.
            bool verCheckResult = true;
            switch (function)
            {
                // AXワークコントローラ
                case FunctionIndex.AXW:
                    FileAxw = new FileAXW(CheckFileVer);
                    if (!FileAxw.OpenFileAxd(br, isAll, ref verCheckResult))
                    {
                        FileAxw = null;
                        return OpenFileResult.FAIL_FILE_FORMAT;
                    }
                    if (DriverType == null)
                    {
                        DriverType = FileAxw?.DriverType;
                    }
                    break;
                // AXスポット制御
                case FunctionIndex.AXS:
                    FileAxs = new FileAXS(CheckFileVer);
                    if (!FileAxs.OpenFileAxd(br, isAll, ref verCheckResult))
                    {
                        FileAxs = null;
                        return OpenFileResult.FAIL_FILE_FORMAT;
                    }
                    if (DriverType == null)
                    {
                        DriverType = FileAxs?.DriverType;
                    }
                    break;
                // AXFFT機能
                case FunctionIndex.AXF:
                    FileAxf = new FileAXF(CheckFileVer);
                    if (!FileAxf.OpenFileAxd(br, isAll, ref verCheckResult))
                    {
                        FileAxf = null;
                        return OpenFileResult.FAIL_FILE_FORMAT;
                    }
                    if (DriverType == null)
                    {
                        DriverType = FileAxf?.DriverType;
                    }
                    break;
                // AXI-O
                case FunctionIndex.AXI:
                    FileAxi = new FileAXI(CheckFileVer);
                    if (!FileAxi.OpenFileAxd(br, isAll, ref verCheckResult))
                    {
                        FileAxi = null;
                        return OpenFileResult.FAIL_FILE_FORMAT;
                    }
                    if (DriverType == null)
                    {
                        DriverType = FileAxi?.DriverType;
                    }
                    break;
                // AXロボット
                case FunctionIndex.AXR:
                    // The robot reader takes no isAll flag, so the same call serves composite and
                    // single reads.
                    FileAxr = new FileAXR(CheckFileVer);
                    if (!FileAxr.OpenFileAxd(br, ref verCheckResult))
                    {
                        FileAxr = null;
                        return OpenFileResult.FAIL_FILE_FORMAT;
                    }
                    if (DriverType == null)
                    {
                        DriverType = FileAxr?.DriverType;
                    }
                    break;
                // VALRIVEL
                case FunctionIndex.VALRIVEL:
                    // No version-check callback is passed for VALRIVEL, so its block is judged
                    // only by OpenFileAxd's own result.
                    FileABS = new FileVALRIVEL();
                    if (!FileABS.OpenFileAxd(br))
                    {
                        FileABS = null;
                        return OpenFileResult.FAIL_FILE_FORMAT;
                    }
                    if (DriverType == null)
                    {
                        // For this format the driver type is taken from AXInfoValue rather than a
                        // top-level property.
                        DriverType = FileABS?.AXInfoValue.DriverType;
                    }
                    break;
                // Kinds without a case leave every property untouched and still count as success.
                default:
                    break;
            }

            return OpenFileResult.SUCCESS;
        }

        /// <summary>
        /// fileを開く
        /// </summary>
        /// <param name="br">開かれたファイル</param>
        /// <param name="function">ファイルの機能情報</param>
        /// <param name="isAll">全て開くか</param>
        /// <returns>結果</returns>
        private OpenFileResult OpenFileBinary(BinaryReader br, FunctionIndex function, bool isAll)
        {
            // Same shape as OpenFileBinaryAxd, but it calls OpenFile instead of OpenFileAxd and,
            // on failure, tells a version rejection apart from a format error.
            bool verCheckResult = true;
            switch (function)
            {
                // AXワークコントローラ
                case FunctionIndex.AXW:
                    FileAxw = new FileAXW(CheckFileVer);
                    if (!FileAxw.OpenFile(br, isAll, ref verCheckResult))
                    {
                        FileAxw = null;
                        // verCheckResult starts true, so FAIL_FILE_VER is reported only when the
                        // reader itself set it to false.
                        if (!verCheckResult)
                        {
                            return OpenFileResult.FAIL_FILE_VER;
                        }

                        return OpenFileResult.FAIL_FILE_FORMAT;
                    }
                    if (DriverType == null)
                    {
                        DriverType = FileAxw?.DriverType;
                    }
                    break;
                // AXスポット制御
                case FunctionIndex.AXS:
                    FileAxs = new FileAXS(CheckFileVer);
                    if (!FileAxs.OpenFile(br, isAll, ref verCheckResult))
                    {
                        FileAxs = null;
                        if (!verCheckResult)
                        {
                            return OpenFileResult.FAIL_FILE_VER;
                        }

                        return OpenFileResult.FAIL_FILE_FORMAT;
                    }
                    if (DriverType == null)
                    {
                        DriverType = FileAxs?.DriverType;
                    }
                    break;
                // AXFFT機能
                case FunctionIndex.AXF:
                    FileAxf = new FileAXF(CheckFileVer);
                    if (!FileAxf.OpenFile(br, isAll, ref verCheckResult))
                    {
                        FileAxf = null;
                        if (!verCheckResult)
                        {
                            return OpenFileResult.FAIL_FILE_VER;
                        }

                        return OpenFileResult.FAIL_FILE_FORMAT;
                    }
                    if (DriverType == null)
                    {
                        DriverType = FileAxf?.DriverType;
                    }
                    break;
                // AXI-O
                case FunctionIndex.AXI:
                    FileAxi = new FileAXI(CheckFileVer);
                    if (!FileAxi.OpenFile(br, isAll, ref verCheckResult))
                    {
                        FileAxi = null;
                        if (!verCheckResult)
                        {
                            return OpenFileResult.FAIL_FILE_VER;
                        }

                        return OpenFileResult.FAIL_FILE_FORMAT;
                    }
                    if (DriverType == null)
                    {
                        DriverType = FileAxi?.DriverType;
                    }
                    break;
                // AXロボット
                case FunctionIndex.AXR:
                    FileAxr = new FileAXR(CheckFileVer);
                    if (!FileAxr.OpenFile(br, ref verCheckResult))
                    {
                        FileAxr = null;
                        if (!verCheckResult)
                        {
                            return OpenFileResult.FAIL_FILE_VER;
                        }

                        return OpenFileResult.FAIL_FILE_FORMAT;
                    }
                    if (DriverType == null)
                    {
                        DriverType = FileAxr?.DriverType;
                    }
                    break;
                // VALRIVEL
                case FunctionIndex.VALRIVEL:
                    FileABS = new FileVALRIVEL();
                    if (!FileABS.OpenFile(br))
                    {
                        FileABS = null;
                        return OpenFileResult.FAIL_FILE_FORMAT;
                    }
                    if (DriverType == null)
                    {
                        DriverType = FileABS?.AXInfoValue.DriverType;
                    }
                    break;
                default:
                    break;
            }

            return OpenFileResult.SUCCESS;
        }

        /// <summary>
        /// ファイルを保存する
        /// </summary>
        /// <param name="activeTab">編集中のタブ</param>
        /// <param name="fullPath">ファイルパス</param>
        /// <param name="index">デジタルスイッチ設定値</param>
        /// <returns>正常終了(false/true)</returns>
        public bool Save(DockTabItem activeTab, string fullPath, int index)
        {
            // エンコードパターンを登録
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            // エンコード情報を取得
            Encoding encoding = GetEncoding();

            // The extension alone picks the format; the digital switch index matters only for
            // .txt.
            string extension = Path.GetExtension(fullPath);

            // Any exception thrown by the savers below is caught here, written to the error log
            // and turned into false. A cancelled confirmation, an unknown extension or a
            // per-function saver returning false throws nothing, so Save returns true in those
            // cases.
            try
            {
                switch (extension)
                {
                    // .axar saves through the Axd writers and, unlike .axa, shows no long-line or
                    // NC-directory confirmation before writing.
                    case ".axar":
                        // 全て保存のファイルを保存する
                        IsAll = true;

                        // ファイルに保存したいデータを保存する
                        SaveFileBinaryAxd(activeTab, encoding, fullPath);
                        break;

                    case ".axa":
                        // 全て保存のファイルを保存する
                        IsAll = true;

                        // ファイルに保存したいデータを保存する
                        SaveFileBinary(activeTab, encoding, fullPath);
                        break;

                    // The per-function result is not checked. For .axw the helper may ask for
                    // confirmation first and write nothing if the user cancels.
                    case ".axw":
                        // 保存したいファイルを保存する
                        SaveFileBinary(activeTab, FunctionIndex.AXW, false, encoding, fullPath);
                        break;

                    case ".axs":
                        // 保存したいファイルを保存する
                        SaveFileBinary(activeTab, FunctionIndex.AXS, false, encoding, fullPath);
                        break;

                    case ".axf":
                        // 保存したいファイルを保存する
                        SaveFileBinary(activeTab, FunctionIndex.AXF, false, encoding, fullPath);
                        break;

                    case ".axi":
                        // 保存したいファイルを保存する
                        SaveFileBinary(activeTab, FunctionIndex.AXI, false, encoding, fullPath);
                        break;

                    case ".axr":
                        // .axr is written as text by FileAXR.SaveFileTxt, while composite saves
                        // store robot data through FileAXR.SaveFile or SaveFileAxd.
                        FileAxr = new FileAXR
                        {
                            Ver = GetDefinedVerStr(extension),
                            Memo = string.Empty
                        };
                        FileAxr.SetData(activeTab);
                        FileAxr.SaveFileTxt(encoding, fullPath);
                        break;

                    // .txt output depends on the screen index rather than the tab type; see
                    // SaveFileTxt.
                    case ".txt":
                        SaveFileTxt(activeTab, encoding, fullPath, index);
                        break;

                    case ".csv":
                        SaveFileCsv(activeTab, encoding, fullPath);
                        break;

                    // Unknown extensions only show a warning; no file is created and Save still
                    // returns true.
                    default:
                        // 保存対象では無い拡張子です。
                        MessageBox.Show(
                            Application.Current.MainWindow,
                            App.Resource.getLanguage("RES_ID_FILE_SAVE_EXTENSION_ERR") + "(" + extension + ")",
                            AppName,
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                        break;
                }
            }
            catch (Exception ex)
            {
                // The log is overwritten, so it holds only the most recent save failure.
                WriteErrLog(ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// テキスト形式のファイルを保存する
        /// </summary>
        /// <param name="activeTab">編集中のタブ</param>
        /// <param name="encoding">文字コード情報</param>
        /// <param name="fullPath">ファイルパス</param>
        /// <param name="index">デジタルスイッチ設定値</param>
        private void SaveFileTxt(DockTabItem activeTab, Encoding encoding, string fullPath, int index)
        {
            // Only indexes 3 and 4 produce content. Any other index, and any tab the second
            // overload cannot handle, still leaves an empty file at fullPath, because File.Create
            // creates or truncates it.
            switch (index)
            {
                case 3:
                    // [プログラム画面] ABS-NC
                    NCProgram = new NCProgram();
                    // A new NCProgram replaces any loaded one before the program view is written
                    // to fullPath.
                    NCProgram.SaveFile(fullPath, encoding, activeTab.GetProgramView());
                    break;
                case 4:
                    // [制御パラメータ] 各アプリケーション
                    bool isAxD = DriverTypeManager.IsAXDDriver(activeTab.GetDriverInfo().DriverType);
                    // isAxD comes from the active tab's driver and is used only by the speed
                    // monitor writer.
                    SaveFileTxt(activeTab.GetTabControl(), encoding, fullPath, isAxD);
                    break;
                default:
                    // 上記以外
                    File.Create(fullPath).Close();
                    break;
            }
        }

        /// <summary>
        /// テキスト形式のファイルを保存する
        /// [タブのクラスで分ける]
        /// </summary>
        /// <param name="tabControl">編集中のタブのUserControl</param>
        /// <param name="encoding">文字コード情報</param>
        /// <param name="fullPath">ファイルパス</param>
        /// <param name="isAxD">AXDアプリか</param>
        private void SaveFileTxt(UserControl tabControl, Encoding encoding, string fullPath, bool isAxD)
        {
            // The control's runtime type picks the writer: speed monitor data goes to FileAXS
            // text, FFT data to FileAXF text, and anything else becomes an empty file.
            switch (tabControl)
            {
                case MonitorSpeedControl.MonitorSpeedControl msc:
                    FileAxs = new FileAXS
                    {
                        Ver = GetDefinedVerStr(".axs"),
                        Memo = string.Empty
                    };
                    FileAxs.SaveFile(fullPath, encoding, msc, isAxD);
                    break;
                case MonitorFFT mf:
                    FileAxf = new FileAXF
                    {
                        Ver = GetDefinedVerStr(".axf")
                    };
                    FileAxf.SaveFile(fullPath, encoding, mf);
                    break;
                default:
                    File.Create(fullPath).Close();
                    break;
            }
        }
        
        #region csv保存メソッド
        /// <summary>
        /// csv形式のファイルを保存する
        /// </summary>
        /// <param name="activeTab">編集中のタブ</param>
        /// <param name="encoding">文字コード情報</param>
        /// <param name="fullPath">ファイルパス</param>
        private void SaveFileCsv(DockTabItem activeTab, Encoding encoding, string fullPath)
        {
            // csvはタブから取得
            UserControl tabControl = activeTab.GetTabControl();
            // With no tab control nothing is written and no file is created. The checks compare
            // exact runtime types, so a subclass of these controls matches none of them and at
            // most one branch runs.
            if (tabControl != null)
            {
                // パラメータのcsv保存
                if (tabControl.GetType() == typeof(ParamControl.ParamControl))
                {
                    SaveCsvParameter(activeTab, encoding, fullPath);
                }
                // プログラム(ABS-NC形式)のcsv保存
                if (tabControl.GetType() == typeof(VisualProgramControl.Program))
                {
                    // This is the same NCProgram.SaveFile call, with the same arguments, used for
                    // program saves to .txt.
                    NCProgram = new NCProgram();
                    NCProgram.SaveFile(fullPath, encoding, activeTab.GetProgramView());
                }
                // ポイントテーブルのcsv保存
                if (tabControl.GetType() == typeof(PointTableControl.PointTableControl))
                {
                    SaveCsvPointTable(activeTab, encoding, fullPath);
                }
            }
        }
        #endregion

        /// <summary>
        /// 全てを1つのテキストに保存する ("*.axa")
        /// </summary>
        /// <param name="activeTab">編集中のタブ</param>
        /// <param name="encoding">文字コード情報</param>
        /// <param name="fullPath">ファイルパス</param>
        private void SaveFileBinary(DockTabItem activeTab, Encoding encoding, string fullPath)
        {
            // Builds the .axa file in three stages: confirm, write each function to its own temp
            // file, then pack them. saveInfo has one slot per FunctionIndex up to VALRIVEL, seven
            // in all; slot 0 (AXA) is never filled, and ReadTmpFile skips it.
            try
            {
                (string filePath, bool isSaveData)[] saveInfo = new (string, bool)[(int)FunctionIndex.VALRIVEL + 1];

                // 行数オーバー 確認メッセージ
                bool progCheck = false;
                // The NC directory check runs only when no program string reached 128 characters,
                // so the user sees at most one warning. Cancel returns before any temp file is
                // created.
                progCheck = ProgramSizeCheck(activeTab);

                if (!progCheck)
                {
                    progCheck = NcPrgDirSizeCheck(activeTab);
                }

                if (progCheck)
                {
                    if (MessageBox.Show(
                        Application.Current.MainWindow,
                        App.Resource.getLanguage("RES_ID_FILE_SAVE_WARNING"),
                        AppName,
                        MessageBoxButton.OKCancel,
                        MessageBoxImage.Warning)
                            == MessageBoxResult.Cancel)
                    {
                        return;
                    }
                }

                // 各アプリケーションデータをファイルに保存する
                for (int i = (int)FunctionIndex.AXA + 1; i <= (int)FunctionIndex.VALRIVEL; i++)
                {
                    // GetTempFileName creates an empty file, so a function whose saver returns
                    // false still leaves a zero-length temp file. That slot is flagged false, and
                    // ReadTmpFile deletes the file without packing it.
                    string tempFilePath = Path.GetTempFileName();
                    // The loop covers indices 1 through 6, AXW to VALRIVEL. isAll is true, so the
                    // AXW case skips its own line-length prompt, which was already handled above.
                    bool isSaveData = SaveFileBinary(activeTab, (FunctionIndex)i, true, encoding, tempFilePath);

                    saveInfo[i] = new(tempFilePath, isSaveData);
                }

                if (saveInfo == null)
                {
                    MessageBox.Show(
                        Application.Current.MainWindow,
                        App.Resource.getLanguage("RES_ID_FILE_SAVE_INFO_ERR"),
                        AppName,
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }

                (int[] sizes, List<byte[]> datas) = ReadTmpFile(saveInfo, encoding);
                // sizes keeps one slot per function, -1 where nothing was saved, while datas holds
                // only the saved blocks in index order. The header is built from these sizes, and
                // OpenFile later uses its offset table to find each block.
                SaveFileBinary(sizes, datas, encoding, fullPath, ".axa");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds an .axar file the same way as the .axa path, but through the Axd writers and with
        /// no confirmation, so it never asks the user anything before writing.
        /// </summary>
        private void SaveFileBinaryAxd(DockTabItem activeTab, Encoding encoding, string fullPath)
        {
            try
            {
                (string filePath, bool isSaveData)[] saveInfo = new (string, bool)[(int)FunctionIndex.VALRIVEL + 1];

                // 各アプリケーションデータをファイルに保存する
                for (int i = (int)FunctionIndex.AXA + 1; i <= (int)FunctionIndex.VALRIVEL; i++)
                {
                    string tempFilePath = Path.GetTempFileName();
                    bool isSaveData = SaveFileBinaryAxd(activeTab, (FunctionIndex)i, true, encoding, tempFilePath);

                    saveInfo[i] = new(tempFilePath, isSaveData);
                }

                if (saveInfo == null)
                {
                    MessageBox.Show(
                        Application.Current.MainWindow,
                        App.Resource.getLanguage("RES_ID_FILE_SAVE_INFO_ERR"),
                        AppName,
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }

                (int[] sizes, List<byte[]> datas) = ReadTmpFile(saveInfo, encoding);
                SaveFileBinary(sizes, datas, encoding, fullPath, ".axar");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the exception after a timestamp line to SaveErrLog.txt in the per-user local
        /// application data folder, replacing the file unless overWrite is false. Exceptions while
        /// logging are swallowed, so they never replace the error that Save reports as false.
        /// </summary>
        private static void WriteErrLog(Exception ex, bool overWrite = true)
        {
            try
            {
                string filePath = System.Windows.Forms.Application.LocalUserAppDataPath + "\\SaveErrLog.txt";
                string date = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");

                if (overWrite)
                {
                    File.WriteAllText(
                        filePath,
                        "[" + date + "]" + "\n" + ex.ToString()
                        );
                }
                else
                {
                    File.AppendAllText(
                        filePath,
                        "[" + date + "]" + "\n" + ex.ToString()
                        );
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the temp files back and deletes them. Example: if slots 1 to 6 all save except AXS
        /// (slot 2), sizes become [-1, s1, -1, s3, s4, s5, s6] and the list holds five arrays in
        /// slot order. Each size is its file's length and each array is the whole file, so the two
        /// agree for every saved slot.
        /// </summary>
        private (int[], List<byte[]>) ReadTmpFile((string, bool)[] saveInfo, Encoding encoding)
        {
            // Starting every size at -1 marks the slots with no data, including slot 0, which the
            // loop never visits.
            int[] fileSizes = Enumerable.Repeat(-1, saveInfo.Length).ToArray();
            List<byte[]> dataList = new List<byte[]>();

            for (int i = 1; i < saveInfo.Length; i++)
            {
                string filePath = saveInfo[i].Item1;
                FileInfo fileInfo = new FileInfo(filePath);

                if (saveInfo[i].Item2)
                {
                    using (FileStream fs = new FileStream(filePath, FileMode.Open))
                    using (BinaryReader br = new BinaryReader(fs, encoding))
                    {
                        fileSizes[i] = (int)fileInfo.Length;
                        dataList.Add(br.ReadBytes((int)fs.Length));
                    }
                }
                // Deletion runs whether or not the slot was saved, so no temp file outlives this
                // call unless reading throws first.
                fileInfo.Delete();
            }
            return (fileSizes, dataList);
        }

        /// <summary>
        /// Writes the composite file. FileMode.Create replaces any existing file, the header is
        /// filled from the encoding, the per-slot sizes and the version string for the given
        /// extension, and the saved blocks follow back to back in the order the sizes list them.
        /// </summary>
        private void SaveFileBinary(int[] fileSizes, List<byte[]> dataList, Encoding encoding, string fullPath, string extension)
        {
            using (FileStream fs = new(fullPath, FileMode.Create))
            using (BinaryWriter bw = new(fs))
            {
                FileHeader fileHeader = new();
                fileHeader.SetData(encoding, fileSizes, GetDefinedVerStr(extension));
                fileHeader.SaveFileHeader(bw);

                for (int i = 0; i < dataList.Count; i++)
                {
                    bw.Write(dataList[i]);
                }
            }
        }

        /// <summary>
        /// Saves one function's data through its Axd writer and returns that writer's result. Each
        /// object is rebuilt and stamped with the defined version string for its own extension,
        /// except VALRIVEL, which gets none, before its data is taken from the tab.
        /// </summary>
        private bool SaveFileBinaryAxd(DockTabItem activeTab, FunctionIndex function, bool isAll, Encoding encoding, string fullPath)
        {
            try
            {
                switch (function)
                {
                    case FunctionIndex.AXW:
                        FileAxw = new FileAXW
                        {
                            Ver = GetDefinedVerStr(".axw")
                        };
                        FileAxw.SetDataAxd(isAll, string.Empty, activeTab);
                        return FileAxw.SaveFileAxd(isAll, encoding, fullPath);

                    case FunctionIndex.AXS:
                        FileAxs = new FileAXS
                        {
                            Ver = GetDefinedVerStr(".axs"),
                            Memo = string.Empty
                        };
                        FileAxs.SetDataAxd(isAll, activeTab);
                        return FileAxs.SaveFileAxd(isAll, encoding, fullPath);

                    case FunctionIndex.AXF:
                        FileAxf = new FileAXF
                        {
                            Ver = GetDefinedVerStr(".axf")
                        };
                        FileAxf.SetDataAxd(activeTab);
                        return FileAxf.SaveFileAxd(isAll, encoding, fullPath);

                    case FunctionIndex.AXI:
                        FileAxi = new FileAXI
                        {
                            Ver = GetDefinedVerStr(".axi"),
                            Memo = string.Empty
                        };
                        FileAxi.SetDataAxd(activeTab);
                        return FileAxi.SaveFileAxd(isAll, encoding, fullPath);

                    case FunctionIndex.AXR:
                        FileAxr = new FileAXR
                        {
                            Ver = GetDefinedVerStr(".axr"),
                            Memo = string.Empty
                        };
                        FileAxr.SetDataAxd(activeTab);
                        return FileAxr.SaveFileAxd(encoding, fullPath);

                    case FunctionIndex.VALRIVEL:
                        FileABS = new FileVALRIVEL();
                        FileABS.SetDataAxd(activeTab);
                        return FileABS.SaveFileAxd(encoding, fullPath);
                    default:
                        // The composite loop passes only 1 through 6, each of which has a case, so
                        // this warning is reached only through other values.
                        MessageBox.Show(
                            Application.Current.MainWindow,
                            App.Resource.getLanguage("RES_ID_FILE_SAVE_UNDEFINED_ERR") + "(" + function.ToString() + ")",
                            AppName,
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                        return false;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// ファイルを保存する
        /// </summary>
        /// <param name="activeTab">編集中のタブ</param>
        /// <param name="function">ファイルの機能情報</param>
        /// <param name="isAll">全て保存するか</param>
        /// <param name="encoding">文字コード情報</param>
        /// <param name="fullPath">ファイルパス</param>
        /// <returns>正常終了(false/true)</returns>
        private bool SaveFileBinary(DockTabItem activeTab, FunctionIndex function, bool isAll, Encoding encoding, string fullPath)
        {
            // Each case creates a fresh function object and stamps the defined version string for
            // its extension; VALRIVEL gets none. It then copies the tab's data in and returns
            // whether its writer succeeded.
            switch (function)
            {
                
                // Only a standalone .axw save prompts here; composite saves pass isAll true and do
                // their own check. Cancel returns false before FileAxw is replaced, so the
                // previous object stays in the property.
                case FunctionIndex.AXW:
                    // 行数オーバー 確認メッセージ
                    if (!isAll && 
                        ProgramSizeCheck(activeTab) &&
                        MessageBox.Show(
                        Application.Current.MainWindow,
                        App.Resource.getLanguage("RES_ID_FILE_SAVE_WARNING"),
                        AppName,
                        MessageBoxButton.OKCancel,
                        MessageBoxImage.Warning)
                            == MessageBoxResult.Cancel)
                    {
                        return false;
                    }
                    FileAxw = new FileAXW
                    {
                        Ver = GetDefinedVerStr(".axw")
                    };
                    FileAxw.SetData(isAll, string.Empty, activeTab);
                    return FileAxw.SaveFile(isAll, encoding, fullPath);

                case FunctionIndex.AXS:
                    FileAxs = new FileAXS
                    {
                        Ver = GetDefinedVerStr(".axs"),
                        Memo = string.Empty
                    };
                    FileAxs.SetData(isAll, activeTab);
                    return FileAxs.SaveFile(isAll, encoding, fullPath);

                case FunctionIndex.AXF:
                    FileAxf = new FileAXF
                    {
                        Ver = GetDefinedVerStr(".axf")
                    };
                    FileAxf.SetData(activeTab);
                    return FileAxf.SaveFile(isAll, encoding, fullPath);

                case FunctionIndex.AXI:
                    FileAxi = new FileAXI
                    {
                        Ver = GetDefinedVerStr(".axi"),
                        Memo = string.Empty
                    };
                    FileAxi.SetData(activeTab);
                    return FileAxi.SaveFile(isAll, encoding, fullPath);

                case FunctionIndex.AXR:
                    FileAxr = new FileAXR
                    {
                        Ver = GetDefinedVerStr(".axr"),
                        Memo = string.Empty
                    };
                    FileAxr.SetData(activeTab);
                    return FileAxr.SaveFile(encoding, fullPath);

                case FunctionIndex.VALRIVEL:
                    FileABS = new FileVALRIVEL();
                    FileABS.SetData(activeTab);
                    return FileABS.SaveFile(encoding, fullPath);

                default:
                    MessageBox.Show(
                        Application.Current.MainWindow,
                        App.Resource.getLanguage("RES_ID_FILE_SAVE_UNDEFINED_ERR") + "(" + function.ToString() + ")",
                        AppName,
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return false;
            }
        }

        /// <summary>
        /// [UI表示言語から参照する]
        /// 使用するエンコード情報を取得する
        /// </summary>
        /// <returns>エンコード情報</returns>
        private Encoding GetEncoding()
        {
            // The code-page encodings below need CodePagesEncodingProvider, which OpenFile and
            // Save register before calling this. The choice follows CurrentCulture, not the UI
            // culture, and compares whole culture names, so only an exact match selects a code
            // page.
            string language = System.Threading.Thread.CurrentThread.CurrentCulture.ToString();

            if (language == ResourceManager.ResourceManager.LANG_JAPAN)
            {
                return System.Text.Encoding.GetEncoding("shift_jis");
            }
            else if (language == ResourceManager.ResourceManager.LANG_ENGLISH)
            {
                return System.Text.Encoding.GetEncoding("Windows-1252");
            }
            else if (language == ResourceManager.ResourceManager.LANG_SIMPLIFIED_CHINESE)
            {
                return System.Text.Encoding.GetEncoding("gb2312");
            }
            else if (language == ResourceManager.ResourceManager.LANG_TRADITIONAL_CHINESE)
            {
                return System.Text.Encoding.GetEncoding("big5");
            }
            else if (language == ResourceManager.ResourceManager.LANG_KORIA)
            {
                return System.Text.Encoding.GetEncoding("ks_c_5601-1987");
            }
            else
            {
                // Fallback for every other culture; ASCII encodes characters outside its 7-bit
                // range as '?'.
                return System.Text.Encoding.ASCII;
            }
        }

        /// <summary>
        /// ファイルのバージョンが最新かを確認する
        /// </summary>
        /// <remarks>
        /// [ファイルバージョンのコントロールを元にしている]
        /// </remarks>
        /// <param name="ver">確認するバージョン</param>
        /// <param name="function">機能情報</param>
        /// <returns>結果(false/true)</returns>
        private bool CheckFileVer(double ver, string function)
        {
            // Only the integer parts are compared, so minor revisions never fail. With a defined
            // version of 2.5, a file at 2.9 passes (2 vs 2) while one at 3.0 fails (3 > 2); older
            // files always pass. If the key is missing, the defined version is 0, so any file at
            // version 1.0 or later is rejected.
            int lastVer = (int)Math.Truncate(GetDefinedVer(function));
            int nowVer = (int)Math.Truncate(ver);
            if (lastVer < nowVer)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 定義されているバージョンを取得する
        /// </summary>
        /// <param name="function"></param>
        /// <returns>バージョン</returns>
        private double GetDefinedVer(string function)
        {
            // Returns 0.0 both for a missing key and for a value double.TryParse cannot read with
            // the current culture's number format.
            if (_fileVerDic.ContainsKey(function) && double.TryParse(_fileVerDic[function], out double ver))
            {
                return ver;
            }
            else
            {
                return 0.0;
            }
        }

        /// <summary>
        /// 定義されているバージョンの文字列を取得する
        /// </summary>
        /// <param name="function"></param>
        /// <returns>バージョン文字列</returns>
        private string GetDefinedVerStr(string function)
        {
            if (_fileVerDic.ContainsKey(function))
            {
                // A stored "2.5" becomes "Ver 2.5"; this is the string the savers assign to Ver,
                // and a missing key gives an empty version.
                return PrefixVer + _fileVerDic[function];
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// プログラムがPCツールの行数超過をしているかを確認する
        /// </summary>
        /// <param name="activeTab">編集中のタブ</param>
        /// <returns>結果(false/true)</returns>
        private bool ProgramSizeCheck(DockTabItem activeTab)
        {
            // Measures the characters in each entry, not the number of entries. The check is true
            // as soon as any main or segment program string is 128 characters or longer (127
            // passes, 128 triggers), and the main dictionary is scanned first.
            Dictionary<int, string> oldPrgDic = activeTab.GetProgramView().GetPrgDic();
            Dictionary<int, string> oldSegprgDic = activeTab.GetProgramView().GetSegPrgDic();
            foreach (KeyValuePair<int, string> kvp in oldPrgDic)
            {
                if (kvp.Value.Length >= 128)
                {
                    return true;
                }
            }

            foreach (KeyValuePair<int, string> kvp in oldSegprgDic)
            {
                if (kvp.Value.Length >= 128)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// プログラムがNCドライブの行数超過をしているかを確認する
        /// </summary>
        /// <param name="activeTab">編集中のドライバタブ</param>
        /// <returns>結果(false/true)</returns>
        private bool NcPrgDirSizeCheck(DockTabItem activeTab)
        {
            // Applies the same 128-character limit to the NC program directory string from the
            // VALRIVEL info view.
            if (activeTab.GetValrivelInfoView().GetAXInfoValue().NcPrgDir.Length >= 128)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// パラメータのデータをセットする
        /// </summary>
        /// <param name="param">パラメータ設定</param>
        private void SetParamData(ParamControl.ParamControl param)
        {
            // A view with no parameter data yet is first given the current DriverType so it can
            // build its list. Its values are then written as empty strings, since nothing has been
            // entered; otherwise each parameter's pending TempValue is used.
            XmlParamInfo umd = param.GetParamView();
            if (umd == null)
            {
                param.SetDriverType(DriverType);
                umd = param.GetParamView();
                Param = Enumerable.ToArray(Enumerable.Repeat(string.Empty, umd.Parameters.Count));
            }
            else
            {
                Param = Enumerable.ToArray(umd.Parameters.Select(x => x.TempValue));
            }

            // All five arrays come from the same Parameters sequence, so they share length and
            // order, which SaveCsvParameter needs when it indexes them together.
            ParamName = Enumerable.ToArray(umd.Parameters.Select(x => x.Name));
            ParamUnit = Enumerable.ToArray(umd.Parameters.Select(x => x.Unit));
            // Each check flag passes through Convert.ToInt32 and is written as that number's text.
            ParamCheck = Enumerable.ToArray(umd.Parameters.Select(x => Convert.ToInt32(x.TempIsCheck).ToString()));
            ParamShow = Enumerable.ToArray(umd.Parameters.Select(x => x.Show));
        }

        /// <summary>
        /// パラメータをCSVで保存する
        /// </summary>
        /// <param name="activeTab">編集中のタブ</param>
        /// <param name="encoding">文字コード情報</param>
        /// <param name="fullPath">ファイルパス</param>
        private void SaveCsvParameter(DockTabItem activeTab, Encoding encoding, string fullPath)
        {
            // [パラメータのデータをセットする]
            SetParamData(activeTab.GetParamView());

            // The file is overwritten, since append is false, and written in the chosen encoding.
            // The header has five columns: number, name, stored flag, value and unit.
            using (StreamWriter sw = new StreamWriter(fullPath, false, encoding))
            {
                // ヘッダー行の書き込み
                sw.Write("No.");
                sw.Write(",");
                sw.Write(App.Resource.getLanguage("RES_ID_ITEM_NAME"));
                sw.Write(",");
                sw.Write(App.Resource.getLanguage("RES_ID_STORE"));
                sw.Write(",");
                sw.Write(App.Resource.getLanguage("RES_ID_SETTING_VALUE"));
                sw.Write(",");
                sw.Write(App.Resource.getLanguage("RES_ID_UNIT"));
                sw.Write(sw.NewLine);

                // パラメータ行の書き込み
                for (int i = 0; i < Param.Length; i++)
                {
                    // 表示設定のもののみ保存する
                    if (ParamShow[i])
                    {
                        // Row numbers are the 1-based position in the full list, not among the
                        // written rows, so hidden parameters leave gaps: if the third one is
                        // hidden, the rows read 1, 2, 4.
                        sw.Write((i+1).ToString());
                        sw.Write(",");

                        // 特殊ID作成時の不具合の回避
                        string nameConvert = App.Resource.getLanguage(ParamName[i]);
                        // ParamName holds a resource ID. The looked-up text may contain line
                        // breaks, which are removed so each parameter stays on one CSV row.
                        nameConvert = nameConvert.Replace("\n", "");
                        nameConvert = nameConvert.Replace("\r", "");
                        sw.Write(nameConvert);
                        sw.Write(",");
                        // bool型のParamCheckを、int型→string型に変換
                        sw.Write(ParamCheck[i]);
                        sw.Write(",");
                        sw.Write(Param[i]);
                        sw.Write(",");
                        // 単位の中身は、番号やVALRIVEL-Config情報の場合もあるため、ここで変換してる
                        if (ParamUnit[i] != String.Empty)
                        {
                            // An empty unit is skipped, leaving the last column blank; a non-empty
                            // one is treated as a resource ID and translated.
                            sw.Write(App.Resource.getLanguage(ParamUnit[i]));
                        }
                        sw.Write(sw.NewLine);
                    }
                }
            }
        }

        /// <summary>
        /// ポイントテーブルをCSVで保存する
        /// </summary>
        /// <param name="activeTab">編集中のタブ</param>
        /// <param name="encoding">文字コード情報</param>
        /// <param name="fullPath">ファイルパス</param>
        private void SaveCsvPointTable(DockTabItem activeTab, Encoding encoding, string fullPath)
        {
            // The existing list is passed in and replaced by whatever the view returns. Item 0 is
            // the common row and must exist: an empty list throws at the first index, which Save
            // logs and reports as false.
            pointTableItems = activeTab.GetPointTableView().GetPointTableDataView(pointTableItems);

            using (StreamWriter sw = new StreamWriter(fullPath, false, encoding))
            {
                // ヘッダー行の書き込み
                sw.Write("No.");
                sw.Write(",");
                sw.Write(App.Resource.getLanguage("RES_ID_POINT_HEADER_COMMAND_SELECT"));
                sw.Write(",");
                sw.Write(App.Resource.getLanguage("RES_ID_POINT_HEADER_VALUE1"));
                sw.Write(",");
                sw.Write(App.Resource.getLanguage("RES_ID_POINT_HEADER_UNIT"));
                sw.Write(",");
                sw.Write(App.Resource.getLanguage("RES_ID_POINT_HEADER_VALUE2"));
                sw.Write(",");
                sw.Write(App.Resource.getLanguage("RES_ID_POINT_HEADER_UNIT"));
                sw.Write(sw.NewLine);

                // 共通の書き込み
                sw.Write(App.Resource.getLanguage("RES_ID_POINT_COMMON"));
                sw.Write(",");
                sw.Write(pointTableItems[0].CommandValue);
                sw.Write(",");
                sw.Write(pointTableItems[0].Value1Value);
                sw.Write(",");
                sw.Write(pointTableItems[0].Unit1Value);
                sw.Write(",");
                sw.Write(pointTableItems[0].Value2Value);
                sw.Write(",");
                sw.Write(pointTableItems[0].Unit2Value);
                sw.Write(",");
                // Data rows end with a comma before the newline, which gives them a seventh, empty
                // field that the header row lacks.
                sw.Write(sw.NewLine);

                // ポイントテーブルの書き込み(0は共通で、既に行っている)
                for (int i = 1; i < pointTableItems.Count; i++)
                {
                    // Point numbers start at 0: list item 1 is written as point 0, item 2 as point
                    // 1.
                    sw.Write((i-1).ToString());
                    sw.Write(",");
                    sw.Write(pointTableItems[i].CommandValue);
                    sw.Write(",");
                    sw.Write(pointTableItems[i].Value1Value);
                    sw.Write(",");
                    sw.Write(pointTableItems[i].Unit1Value);
                    sw.Write(",");
                    sw.Write(pointTableItems[i].Value2Value);
                    sw.Write(",");
                    sw.Write(pointTableItems[i].Unit2Value);
                    sw.Write(",");
                    sw.Write(sw.NewLine);
                }
            }
        }

        /// <summary>
        /// ファイルの機能
        /// </summary>
        public enum FunctionIndex : uint
        {
            /// <summary>
            /// AX-ALL
            /// [マイコンは読み込まない]
            /// </summary>
            AXA,
            /// <summary>
            /// AXワークコントローラ
            /// </summary>
            AXW,
            /// <summary>
            /// AXスポット制御
            /// </summary>
            AXS,
            /// <summary>
            /// AXFFT機能
            /// </summary>
            AXF,
            /// <summary>
            /// AXI-O
            /// </summary>
            AXI,
            /// <summary>
            /// AXロボット
            /// </summary>
            AXR,
            /// <summary>
            /// VALRIVEL
            /// [マイコンは読み込まない]
            /// </summary>
            VALRIVEL,
            /// <summary>
            /// [どのID種も使わない拡張子]
            /// </summary>
            TXT,
            /// <summary>
            /// [どのID種も使わない拡張子]
            /// </summary>
            CSV,
        }

        /// <summary>
        /// ファイル開く時の結果
        /// </summary>
        public enum OpenFileResult
        {
            /// <summary>
            /// 成功
            /// </summary>
            SUCCESS,
            /// <summary>
            /// バージョン不正
            /// </summary>
            FAIL_FILE_VER,
            /// <summary>
            /// ファイル形式不正
            /// </summary>
            FAIL_FILE_FORMAT,
            /// <summary>
            /// 失敗(原因は上記以外)
            /// </summary>
            FAIL
        }
    }
}
