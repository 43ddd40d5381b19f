/*
 * Reads and writes a binary parameter file holding driver type, serial, model name, program texts,
 * parameters with their check flags, type and ROM version numbers and an optional point table.
 * OpenFile and OpenFileAxd parse a BinaryReader field by field into the public properties. Which
 * fields are present depends on the version number read first, and CheckFileVer, supplied by the
 * caller, must accept that version before anything else is read. SetData fills the same properties
 * from the active tab's driver info and its program, parameter and point-table views. SaveFile
 * then writes them in the order the open methods read them, so the save path is SetData, assigning
 * Ver, then SaveFile.
 */
using ResourceManager;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using AX_Tools.Models;
using AX_Tools.Views;
using ParamControl;
using PointTableControl;
using ResourceManager.XML;
using VisualProgramControl;

namespace AX_Tools.FileInfos
{
	public class FileAXW
	{
		/// <summary>
		/// Called with the parsed version number and the extension ".axw"; a false result stops
		/// both open methods before any further field is read.
		/// </summary>
		private Func<double, string, bool> CheckFileVer;

		public FileAXW() { }

		public FileAXW(Func<double, string, bool> checkFileVer)
		{
			CheckFileVer = checkFileVer;
		}

		/// <summary>
		/// Number of parameter slots allocated by OpenFile; OpenFileAxd uses MAX_PARAM_NUM_AXD
		/// instead.
		/// </summary>
		private const int MAX_PARAM_NUM = 120;
		private const int MAX_PARAM_NUM_AXD = 150;

		public string Ver { get; set; }

		public string DriverType { get; private set; }

		public string Serial { get; private set; }


		public string ModelName { get; private set; }

		public int PrgNum { get; private set; }

		public int SegPrgNum { get; private set; }

		public string[] Param { get; private set; }

		public string[] ParamCheck { get; private set; }

		public string TypeNo { get; private set; }

		public string RomVerNo { get; private set; }

		public bool ExistPointTable { get; private set; }

		/// <summary>
		/// Keyed by program number; the open methods Add to it, so a duplicate number in the file
		/// throws and the open returns false through its catch.
		/// </summary>
		public Dictionary<int, string> PrgDic { get; private set; } = new Dictionary<int, string>();

		public Dictionary<int, string> SegPrgDic { get; private set; } = new Dictionary<int, string>();

		/// <summary>
		/// The open methods fill exactly 65 rows: row 0 holds only command and unit texts, rows 1
		/// to 64 hold all five values.
		/// </summary>
		public PointTableItem[] PointTable { get; private set; } = new PointTableItem[65];

		/// <summary>
		/// Same layout as OpenFile but with 150 parameter slots, all of slots 100 to 150 and 150
		/// check strings read from version 1.3, and no check of program numbers, TypeNo or RomVerNo
		/// afterwards.
		/// </summary>
		public bool OpenFileAxd(BinaryReader br, bool isAll, ref bool isSupportedAxd)
		{
			try
			{
				// バージョン情報取得
				Ver = br.ReadString();

				double verNum = 0;

				// The number is taken from the fifth character on; if parsing fails verNum stays
				// 0, which ends in false below even if CheckFileVer accepts it, and a version
				// string shorter than four characters throws and is caught.
				double.TryParse(Ver.Substring(4), out verNum);

				// ファイルのverはサポートしているか？
				isSupportedAxd = CheckFileVer(verNum, ".axw");

				// 非サポートの場合は終了
				if (isSupportedAxd == false)
				{
					return false;
				}

				// Every later field is read only when its version gate allows it; e.g. a 1.1 file
				// has a driver type but no model name and only parameters 1 to 83.
				if (verNum >= 1.0)
				{
					// ドライバータイプ取得
					if (verNum > 1.0)
					{
						// The stored text is mapped back to the in-program driver type by
						// FileDriverType.GetOpenString.
						DriverType = FileDriverType.GetOpenString(br.ReadString());
					}

					// シリアル番号取得
					Serial = br.ReadString();
					if (verNum >= 1.2)
					{
						ModelName = br.ReadString();
					}
					// プログラム数取得
					PrgNum = br.ReadInt32();
					// プログラム番号(4Byte) + プログラム(文字列)数分取得
					for (int i = 0; i < PrgNum; i++)
					{
						PrgDic.Add(br.ReadInt32(), br.ReadString());
					}

					// 分割プログラム数取得
					SegPrgNum = br.ReadInt32();
					// 分割プログラム番号(4Byte) + 分割プログラム(文字列)数分取得
					for (int i = 0; i < SegPrgNum; i++)
					{
						SegPrgDic.Add(br.ReadInt32(), br.ReadString());
					}

					// ReadParamData needs Param allocated first, since it writes into fixed
					// indexes.
					int num = MAX_PARAM_NUM_AXD;
					Param = new string[num];

					// Parameters 1 to 71 are present in every version from 1.0.
					ReadParamData(br, 1, 71);
					if (verNum > 1.0)
					{
						ReadParamData(br, 72, 83);
					}

					if (verNum >= 1.2)
					{
						ReadParamData(br, 84, 99);
					}
					if (verNum >= 1.3)
					{
						// From 1.3 the remaining slots up to 150 are filled, then 150 check
						// strings follow in the same order.
						ReadParamData(br, 100, Param.Length);

						ParamCheck = new string[num];

						for (int i = 1; i <= ParamCheck.Length; ++i)
						{
							ParamCheck[i - 1] = br.ReadString();
						}

						TypeNo = br.ReadString();
						RomVerNo = br.ReadString();
					}
					if (verNum >= 1.4)
					{
						// When isAll is false the point-table section is left unread and
						// ExistPointTable keeps its previous value.
						if (isAll == false) { return true; }

						ExistPointTable = br.ReadBoolean();
						// Three padding bytes follow the flag; SaveFile writes three zero bytes in
						// the same place.
						br.ReadBytes(3);
						if (ExistPointTable == false) { return true; }

						// Row 0 has no value fields in the file, so its values are set empty here.
						PointTableItem wkItem = new PointTableItem();
						wkItem.CommandValue = br.ReadString();
						wkItem.Unit1Value = br.ReadString();
						wkItem.Unit2Value = br.ReadString();
						wkItem.Value1Value = string.Empty;
						wkItem.Value2Value = string.Empty;

						PointTable[0] = wkItem;

						// Reads the remaining 64 rows, five strings each.
						for (int i = 0; i < PointTable.Length - 1; ++i)
						{
							wkItem = new PointTableItem();
							wkItem.CommandValue = br.ReadString();
							wkItem.Unit1Value = br.ReadString();
							wkItem.Unit2Value = br.ReadString();
							wkItem.Value1Value = br.ReadString();
							wkItem.Value2Value = br.ReadString();
							PointTable[i + 1] = wkItem;
						}
					}

					return true;
				}

				return false;
			}
			catch (Exception ex)
			{
				return false;
			}
		}

		/// <summary>
		/// Parses the file into the properties; returns false when the version is not accepted, is
		/// below 1.0, a read fails, or the checks after the parameters fail, while isSupported
		/// reports only the CheckFileVer result.
		/// </summary>
		public bool OpenFile(BinaryReader br, bool isAll, ref bool isSupported)
		{
			try
			{
				// バージョン情報取得
				Ver = br.ReadString();

				double verNum = 0;

				double.TryParse(Ver.Substring(4), out verNum);

				// ファイルのverはサポートしているか？
				isSupported = CheckFileVer(verNum, ".axw");

				// 非サポートの場合は終了
				if (isSupported == false)
				{
					return false;
				}

				if (verNum >= 1.0)
				{
					// ドライバータイプ取得
					if (verNum > 1.0)
					{
						DriverType = FileDriverType.GetOpenString(br.ReadString());
					}

					// シリアル番号取得
					Serial = br.ReadString();
					if (verNum >= 1.2)
					{
						ModelName = br.ReadString();
					}
					// プログラム数取得
					PrgNum = br.ReadInt32();
					// プログラム番号(4Byte) + プログラム(文字列)数分取得
					for (int i = 0; i < PrgNum; i++)
					{
						PrgDic.Add(br.ReadInt32(), br.ReadString());
					}

					// 分割プログラム数取得
					SegPrgNum = br.ReadInt32();
					// 分割プログラム番号(4Byte) + 分割プログラム(文字列)数分取得
					for (int i = 0; i < SegPrgNum; i++)
					{
						SegPrgDic.Add(br.ReadInt32(), br.ReadString());
					}

					// 120 slots; slots the file's version does not provide stay null.
					int num = MAX_PARAM_NUM;
					Param = new string[num];

					ReadParamData(br, 1, 71);
					if (verNum > 1.0)
					{
						ReadParamData(br, 72, 83);
					}

					if (verNum >= 1.2)
					{
						ReadParamData(br, 84, 99);
					}
					if (verNum >= 1.3)
					{
						// Before 1.5 only parameters 100 to 102 are stored; from 1.5 all of 100 to
						// 120 are read, 21 values.
						for (int i = 100; i <= Param.Length; i++)
						{
							// Ver1.5(R7)より前の場合は以下の項目数で終わり
							if (103 <= i && 1.5 > verNum)
							{
								break;
							}
							Param[i - 1] = br.ReadString();
						}

						ParamCheck = new string[num];

						// Check strings follow the same cut: 102 entries before 1.5, 120 from 1.5.
						for (int i = 1; i <= ParamCheck.Length; ++i)
						{
							// Ver1.5(R7)より前の場合は以下の項目数で終わり
							if (103 <= i && 1.5 > verNum)
							{
								break;
							}
							ParamCheck[i - 1] = br.ReadString();
						}

						TypeNo = br.ReadString();
						RomVerNo = br.ReadString();
					}

					// Any program number outside 0 to 999 rejects the whole file.
					foreach (var item in PrgDic)
					{
						if (item.Key < 0 || 999 < item.Key) { return false; }
					}

					// Empty TypeNo or RomVerNo rejects the file; before 1.3 they were never read
					// and remain null, which this comparison does not reject.
					if (TypeNo == string.Empty || RomVerNo == string.Empty) { return false; }

					if (verNum >= 1.4)
					{
						if (isAll == false) { return true; }

						ExistPointTable = br.ReadBoolean();
						br.ReadBytes(3);
						if (ExistPointTable == false) { return true; }

						PointTableItem wkItem = new PointTableItem();
						wkItem.CommandValue = br.ReadString();
						wkItem.Unit1Value = br.ReadString();
						wkItem.Unit2Value = br.ReadString();
						wkItem.Value1Value = string.Empty;
						wkItem.Value2Value = string.Empty;

						PointTable[0] = wkItem;

						for (int i = 0; i < PointTable.Length - 1; ++i)
						{
							wkItem = new PointTableItem();
							wkItem.CommandValue = br.ReadString();
							wkItem.Unit1Value = br.ReadString();
							wkItem.Unit2Value = br.ReadString();
							wkItem.Value1Value = br.ReadString();
							wkItem.Value2Value = br.ReadString();
							PointTable[i + 1] = wkItem;
						}
					}

					return true;
				}

				return false;
			}
			catch (Exception ex)
			{
				return false;
			}
		}

		/// <summary>
		/// Reads endParamNo − paramNo + 1 strings, storing parameter number n at index n − 1; e.g.
		/// (1, 71) fills indexes 0 to 70.
		/// </summary>
		private void ReadParamData(BinaryReader br, int paramNo, int endParamNo)
		{
			for (int i = paramNo; i <= endParamNo; i++)
			{
				Param[i - 1] = br.ReadString();
			}
		}

		public void SetDataAxd(bool isAll, string serial, DockTabItem activeTab)
		{
			SetData(isAll, serial, activeTab);
		}

		/// <summary>
		/// Fills every saved field from the tab except Ver. DriverType is taken first because
		/// TypeNo and the defaults in SetParamData depend on it.
		/// </summary>
		public void SetData(bool isAll, string serial, DockTabItem activeTab)
		{
			DriverType = activeTab.GetDriverInfo().DriverType;
			TypeNo = DriverTypeNoInfo.GetDriverTypeNo(DriverType);
			Serial = serial;
			ModelName = ResourceManager.ResourceManager.DEFAULT_MODELNAME;
			RomVerNo = GetRomVerNo();

			SetProgramData(activeTab.GetProgramView());
			SetParamData(activeTab.GetParamView());
			SetPointTableData(isAll, activeTab.GetPointTableView());
		}

		/// <summary>
		/// Drops the first three characters of App.Resource.RomVer and keeps the text up to the
		/// second dot, formatted with eight decimals. E.g. "abc1.23.4" gives "1.23.4", then "1.23",
		/// then "1.23000000"; a null or shorter-than-four value gives "0.00000000".
		/// </summary>
		private string GetRomVerNo()
		{
			double result = 0.0;
			string ver = App.Resource.RomVer;
			if (null != ver && 4 <= ver.Length)
			{
				ver = ver.Substring(3);
				int index1st = ver.IndexOf(".");
				int index2nd = ver.Substring(index1st + 1).IndexOf(".");
				double.TryParse(ver.Substring(0, index1st + 1 + index2nd), out result);
			}
			return string.Format("{0:f8}", result);
		}

		private void SetProgramData(Program program)
		{
			PrgDic = program.GetPrgDic();
			PrgNum = PrgDic.Count;
			SegPrgDic = program.GetSegPrgDic();
			SegPrgNum = SegPrgDic.Count;
		}

		/// <summary>
		/// With no parameter data or no edits, the view is reset to the current driver type and
		/// Param becomes one empty string per parameter; otherwise each edited TempValue is taken.
		/// ParamCheck always comes from TempIsCheck, converted to an integer and then to text.
		/// </summary>
		private void SetParamData(ParamControl.ParamControl param)
		{
			XmlParamInfo paramInfo = param.GetParam();
			if (null == paramInfo || false == param.GetIsChangeData())
			{
				param.SetDriverType(DriverType);
				paramInfo = param.GetParam();
				Param = Enumerable.Repeat(string.Empty, paramInfo.Parameters.Count).ToArray();
			}
			else
			{
				Param = paramInfo.Parameters.Select(x => x.TempValue).ToArray();
			}
			ParamCheck = paramInfo.Parameters.Select(x => Convert.ToInt32(x.TempIsCheck).ToString()).ToArray();
		}

		/// <summary>
		/// The point table is kept only when isAll is set and the view reports changed data;
		/// PointTable then takes the view's rows, and SaveFile writes as many rows as it holds.
		/// </summary>
		private void SetPointTableData(bool isAll, PointTableControl.PointTableControl pointTable)
		{
			if (false == isAll || null == pointTable || false == pointTable.GetIsChangeData())
			{
				ExistPointTable = false;
				return;
			}
			ExistPointTable = pointTable.GetIsChangeData();
			if (ExistPointTable == false) { return; }

			PointTable = pointTable.GetPointTableData().ToArray();
		}

		public bool SaveFileAxd(bool isAll, System.Text.Encoding encoding, string fullPath)
		{
			return SaveFile(isAll, encoding, fullPath);
		}

		/// <summary>
		/// Writes fields in the order OpenFile reads them for the newest version, always including
		/// driver type, model name, every Param and ParamCheck entry, TypeNo and RomVerNo.
		/// FileMode.Create replaces an existing file, and any exception returns false.
		/// </summary>
		public bool SaveFile(bool isAll, System.Text.Encoding encoding, string fullPath)
		{
			try
			{
				using (FileStream fs = new FileStream(fullPath, FileMode.Create))
				{
					using (BinaryWriter bw = new BinaryWriter(fs, encoding))
					{
						bw.Write(Ver);
						bw.Write(FileDriverType.GetSaveString(DriverType));
						bw.Write(Serial);
						bw.Write(ModelName);
						bw.Write(PrgNum);
						foreach (var item in PrgDic)
						{
							bw.Write(item.Key);
							bw.Write(item.Value);
						}

						bw.Write(SegPrgNum);
						foreach (var item in SegPrgDic)
						{
							bw.Write(item.Key);
							bw.Write(item.Value);
						}

						for (int i = 0; i < Param.Length; i++)
						{
							bw.Write(Param[i]);
						}

						for (int i = 0; i < ParamCheck.Length; i++)
						{
							bw.Write(ParamCheck[i]);
						}

						bw.Write(TypeNo);
						bw.Write(RomVerNo);

						// Without isAll the encoding's code page is written as an int32 instead of
						// the point-table section; the open methods stop before this point when
						// their isAll is false.
						if (isAll)
						{
							bw.Write(ExistPointTable);
							bw.Write(new Byte[3]);
							if (ExistPointTable)
							{
								// Row 0 is written without value fields, matching the read side.
								bw.Write(PointTable[0].CommandValue);
								bw.Write(PointTable[0].Unit1Value);
								bw.Write(PointTable[0].Unit2Value);

								for (int i = 0; i < PointTable.Length - 1; ++i)
								{
									bw.Write(PointTable[i + 1].CommandValue);
									bw.Write(PointTable[i + 1].Unit1Value);
									bw.Write(PointTable[i + 1].Unit2Value);
									bw.Write(PointTable[i + 1].Value1Value);
									bw.Write(PointTable[i + 1].Value2Value);
								}
							}
						}
						else
						{
							bw.Write(encoding.CodePage);
						}
					}
				}

				return true;
			}
			catch (Exception ex)
			{
				return false;
			}
		}
	}
}
