/*
 * Translates driver type strings between the form used in the program and the form stored in
 * parameter files. For the listed AXD types the file form is the base type name, the split value
 * and a resolution text ending in " P/rev". GetSaveString produces that form and GetOpenString
 * turns it back, so a saved type reopens as the same constant. Null, types that IsAXDDriver
 * rejects and AXD types matching none of the entries pass through unchanged.
 */
using ResourceManager;

namespace AX_Tools.FileInfos
{
	public static class FileDriverType
	{
		/// <summary>
		/// Appended to both resolution texts so the stored value carries its unit.
		/// </summary>
		public static readonly string RESOLUTION_UNIT = " P/rev";
		public static readonly string RESOLUTION = DriverTypeManager.RESOLUTION + RESOLUTION_UNIT;
		public static readonly string RESOLUTION_E = DriverTypeManager.RESOLUTION_E + RESOLUTION_UNIT;
		/// <summary>
		/// File value for each supported type and resolution pair; GetOpenString compares against
		/// these by exact string equality, so changing one makes files saved with the former text
		/// open with that raw text as driver type.
		/// </summary>
		public static string AXDS_TYPE_540672_FILEVALUE = ResourceManager.ResourceManager.AXDS_TYPE + ResourceManager.ResourceManager.DRIVER_ACT_SPLIT_VALUE + RESOLUTION;
		public static string AXDS_TYPE_2097152_FILEVALUE = ResourceManager.ResourceManager.AXDS_TYPE + ResourceManager.ResourceManager.DRIVER_ACT_SPLIT_VALUE + RESOLUTION_E;
		public static string AXDH_TYPE_540672_FILEVALUE = ResourceManager.ResourceManager.AXDH_TYPE + ResourceManager.ResourceManager.DRIVER_ACT_SPLIT_VALUE + RESOLUTION;
		public static string AXDH_TYPE_2097152_FILEVALUE = ResourceManager.ResourceManager.AXDH_TYPE + ResourceManager.ResourceManager.DRIVER_ACT_SPLIT_VALUE + RESOLUTION_E;
		public static string AXDM_TYPE_540672_FILEVALUE = ResourceManager.ResourceManager.AXDM_TYPE + ResourceManager.ResourceManager.DRIVER_ACT_SPLIT_VALUE + RESOLUTION;

		/// <summary>
		/// 指定されたドライバータイプをファイル登録用のドライバータイプ文字列へ変換します。
		/// </summary>
		/// <param name="driverType">ドライバータイプ</param>
		/// <returns>ファイル登録用のドライバータイプ文字列</returns>
		public static string GetSaveString(string driverType)
		{
			// Matching goes through DriverTypeManager.IsSameDriver, and the first check that
			// matches decides the file value, so the order of these checks matters.
			if (null == driverType) { return driverType; }
			if (false == DriverTypeManager.IsAXDDriver(driverType)) { return driverType; }
			if (DriverTypeManager.IsSameDriver(driverType, ResourceManager.ResourceManager.AXDS_TYPE_540672)) { return AXDS_TYPE_540672_FILEVALUE; }
			if (DriverTypeManager.IsSameDriver(driverType, ResourceManager.ResourceManager.AXDS_TYPE_2097152)) { return AXDS_TYPE_2097152_FILEVALUE; }
			if (DriverTypeManager.IsSameDriver(driverType, ResourceManager.ResourceManager.AXDH_TYPE_540672)) { return AXDH_TYPE_540672_FILEVALUE; }
			if (DriverTypeManager.IsSameDriver(driverType, ResourceManager.ResourceManager.AXDH_TYPE_2097152)) { return AXDH_TYPE_2097152_FILEVALUE; }
			if (DriverTypeManager.IsSameDriver(driverType, ResourceManager.ResourceManager.AXDM_TYPE_540672)) { return AXDM_TYPE_540672_FILEVALUE; }
			return driverType;
		}

		/// <summary>
		/// ファイルから読込んだドライバータイプ文字列を実際に使用するドライバータイプへ変換します。
		/// </summary>
		/// <param name="driverType">ファイルから読込んだドライバータイプ</param>
		/// <returns>実際に使用するドライバータイプ</returns>
		public static string GetOpenString(string driverType)
		{
			// Unlike GetSaveString, the text read must equal a file value exactly; an AXD string
			// matching none of them is returned as read.
			if (null == driverType) { return driverType; }
			if (false == DriverTypeManager.IsAXDDriver(driverType)) { return driverType; }
			if (AXDS_TYPE_540672_FILEVALUE == driverType) { return ResourceManager.ResourceManager.AXDS_TYPE_540672; }
			if (AXDS_TYPE_2097152_FILEVALUE == driverType) { return ResourceManager.ResourceManager.AXDS_TYPE_2097152; }
			if (AXDH_TYPE_540672_FILEVALUE == driverType) { return ResourceManager.ResourceManager.AXDH_TYPE_540672; }
			if (AXDH_TYPE_2097152_FILEVALUE == driverType) { return ResourceManager.ResourceManager.AXDH_TYPE_2097152; }
			if (AXDM_TYPE_540672_FILEVALUE == driverType) { return ResourceManager.ResourceManager.AXDM_TYPE_540672; }
			return driverType;
		}
	}
}
