/*
 * Maps a driver type string to a numeric type code string by a linear search through a fixed
 * table. Null or unknown input falls back to "0", so the result is never empty.
 */
namespace AX_Tools.Models
{
    /// <summary>
    /// ドライバ種別の種別番号（.axw ファイルの TypeNo。読込時は空でないことを確認する）
    /// </summary>
    public static class DriverTypeNoInfo
    {
        /// <summary>
        /// 種別番号（並びは TypeFile.xml の種別。AXD は分解能によらず種別ごと）
        /// </summary>
        private static readonly (string driverType, string typeNo)[] TypeNos =
        {
            (ResourceManager.ResourceManager.C_TYPE, "1"),
            (ResourceManager.ResourceManager.H_TYPE, "2"),
            (ResourceManager.ResourceManager.GH_TYPE, "3"),
            (ResourceManager.ResourceManager.S_TYPE, "4"),
            (ResourceManager.ResourceManager.GS_TYPE, "5"),
            (ResourceManager.ResourceManager.TS_TYPE, "6"),
            (ResourceManager.ResourceManager.TH_TYPE, "7"),
            (ResourceManager.ResourceManager.MU_TYPE, "8"),
            (ResourceManager.ResourceManager.XS_TYPE, "9"),
            (ResourceManager.ResourceManager.AXDS_TYPE, "10"),
            (ResourceManager.ResourceManager.AXDH_TYPE, "11"),
            (ResourceManager.ResourceManager.AXDM_TYPE, "12"),
        };

        /// <summary>
        /// その他・未定義の種別の番号
        /// </summary>
        private static readonly string OtherTypeNo = "0";

        /// <summary>
        /// ドライバ種別の種別番号を取得する（空文字を返すことはない）
        /// </summary>
        /// <param name="driverType">ドライバ種別（AXD は「種別 / アクチュエータ」でもよい）</param>
        /// <returns>種別番号</returns>
        public static string GetDriverTypeNo(string driverType)
        {
            if (driverType != null)
            {
                foreach (var (type, typeNo) in TypeNos)
                {
                    // Matches either the exact type or the type followed by the actuator
                    // separator. XS_TYPE alone, or XS_TYPE plus separator plus an actuator name,
                    // both give "9". The first match in table order wins.
                    if (driverType == type || driverType.StartsWith(type + ResourceManager.ResourceManager.DRIVER_ACT_SPLIT_VALUE))
                    {
                        return typeNo;
                    }
                }
            }
            return OtherTypeNo;
        }
    }
}
