/*
 * Stores the driver information block as a binary sequence: one version string followed by
 * fourteen strings in a fixed order. Values come from a file through OpenFile, or from the driver
 * information view through SetData, and leave through SaveFile. The read order in OpenFile and the
 * write order in SaveFile must stay identical, because fields carry nothing but each string's own
 * length prefix. The .axd variants convert only the driver type through FileDriverType.
 */
using AX_Tools.Views;
using AXInfoControl;
using System;
using System.Text;

namespace AX_Tools.FileInfos
{
    /// <summary>
    /// VALRIVEL情報（ドライバ情報）ファイルクラス（全て保存のファイルの一部）
    /// </summary>
    /// <remarks>
    /// 形式: バージョン、ドライバ情報の各項目（表示用の警報情報は読込後に SetDispValue で作るので保存しない）。
    /// </remarks>
    public class FileVALRIVEL
    {
        /// <summary>
        /// ファイル形式バージョン
        /// </summary>
        private readonly string FileVer = "Ver 1.00";

        /// <summary>
        /// ファイル形式バージョン
        /// </summary>
        public string Ver { get; private set; } = default!;

        /// <summary>
        /// ドライバ情報
        /// </summary>
        public AXInfoValue AXInfoValue { get; private set; } = new AXInfoValue(string.Empty);

        /// <summary>
        /// axdファイルを開く（互換モードファイル）
        /// </summary>
        /// <param name="br"></param>
        /// <returns></returns>
        public bool OpenFileAxd(System.IO.BinaryReader br)
        {
            // The driver type is converted only after a successful read, so a failed open leaves
            // the earlier value untouched.
            if (!OpenFile(br))
            {
                return false;
            }
            // ドライバ種別
            AXInfoValue.DriverType = FileDriverType.GetOpenString(AXInfoValue.DriverType);
            return true;
        }

        /// <summary>
        /// ファイルを開く
        /// </summary>
        /// <param name="br"></param>
        /// <returns></returns>
        public bool OpenFile(System.IO.BinaryReader br)
        {
            try
            {
                // ファイル形式バージョン
                Ver = br.ReadString();
                // バージョンのみ取り出す
                double.TryParse(Ver.Substring(4), out var ver);
                // No version callback is used here; only unparsable versions or versions below 1.0
                // are rejected. "Ver 1.00" parses from "1.00" to 1.0 and passes.
                if (ver < 1.0)
                {
                    return false;
                }

                // Fields fill a local object and replace AXInfoValue only after the last read. A
                // truncated stream returns false without changing AXInfoValue, although Ver has
                // already been overwritten.
                var value = new AXInfoValue(string.Empty);
                value.ModelName = br.ReadString();
                value.MotorSerial = br.ReadString();
                value.DriverSerialNo = br.ReadString();
                value.MotorSoftVer = br.ReadString();
                value.CurOffset = br.ReadString();
                value.OriginOffset = br.ReadString();
                value.DriverType = br.ReadString();
                value.DriverSerial = br.ReadString();
                value.DriverSoftVer = br.ReadString();
                value.ResolvSoftVer = br.ReadString();
                value.NcPrgDir = br.ReadString();
                value.GainSW = br.ReadString();
                value.AlmInfoL22 = br.ReadString();
                value.AlmHis = br.ReadString();
                AXInfoValue = value;

                return true;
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
            SetData(activeTab);
        }

        /// <summary>
        /// データセット
        /// </summary>
        /// <param name="activeTab"></param>
        public void SetData(DockTabItem activeTab)
        {
            SetData(activeTab.GetValrivelInfoView().GetAXInfoValue());
        }

        /// <summary>
        /// データセット（ドライバ情報画面の値）
        /// </summary>
        /// <param name="value">ドライバ情報</param>
        internal void SetData(AXInfoValue value)
        {
            // Ver is set to the current format version so that a later save writes a readable
            // header.
            Ver = FileVer;
            AXInfoValue = value;
        }

        /// <summary>
        /// axdファイル保存
        /// </summary>
        /// <param name="encoding"></param>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public bool SaveFileAxd(Encoding encoding, string fullPath)
        {
            return SaveFile(encoding, fullPath, true);
        }

        /// <summary>
        /// ファイル保存
        /// </summary>
        /// <param name="encoding"></param>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public bool SaveFile(Encoding encoding, string fullPath)
        {
            return SaveFile(encoding, fullPath, false);
        }

        /// <summary>
        /// Each null field is written as an empty string, so a reader always finds fourteen
        /// strings. Ver comes from SetData or OpenFile, which must run first. No code page is
        /// appended, unlike FileAXF's standalone save. FileMode.Create replaces any existing file,
        /// and errors return false.
        /// </summary>
        private bool SaveFile(Encoding encoding, string fullPath, bool isAxd)
        {
            try
            {
                using var fs = new System.IO.FileStream(fullPath, System.IO.FileMode.Create);
                using var bw = new System.IO.BinaryWriter(fs, encoding, false);

                var value = AXInfoValue;
                bw.Write(Ver);
                bw.Write(value.ModelName ?? string.Empty);
                bw.Write(value.MotorSerial ?? string.Empty);
                bw.Write(value.DriverSerialNo ?? string.Empty);
                bw.Write(value.MotorSoftVer ?? string.Empty);
                bw.Write(value.CurOffset ?? string.Empty);
                bw.Write(value.OriginOffset ?? string.Empty);
                // ドライバ種別
                bw.Write((isAxd ? FileDriverType.GetSaveString(value.DriverType) : value.DriverType) ?? string.Empty);
                bw.Write(value.DriverSerial ?? string.Empty);
                bw.Write(value.DriverSoftVer ?? string.Empty);
                bw.Write(value.ResolvSoftVer ?? string.Empty);
                bw.Write(value.NcPrgDir ?? string.Empty);
                bw.Write(value.GainSW ?? string.Empty);
                bw.Write(value.AlmInfoL22 ?? string.Empty);
                bw.Write(value.AlmHis ?? string.Empty);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
