/*
 * Looks up per-driver specification values, returned as strings, by comparing the driver type with
 * the ResourceManager type constants. Two lookups are provided: the IGain limit, and the lower
 * bound of the IGain automatic adjustment range, where the TH type also depends on the model name.
 * Types that match no constant get "0" or "0.0".
 */
namespace AiGainControl.Models
{
    /// <summary> ドライバー別の仕様値を定義しているクラス </summary>
    public static class SpecifiedParam
    {
        /// <summary>  
        /// ドライバー別IGain制限値を取得する  
        /// </summary>  
        /// <param name="driverType">型式</param>
        /// <returns>IGain制限値</returns>
        public static string GetIGainLimitValue(string driverType)
        {
            // TH, TS and MU share one limit, and XS has its own.
            if (driverType == ResourceManager.ResourceManager.TH_TYPE ||
                driverType == ResourceManager.ResourceManager.TS_TYPE ||
                driverType == ResourceManager.ResourceManager.MU_TYPE)
            {
                return "100000";
            }
            else if (driverType == ResourceManager.ResourceManager.XS_TYPE)
            {
                return "770000";
            }
            return "0";
        }

        /// <summary>  
        /// ドライバー別IGain自動調整範囲の下限値を取得する  
        /// </summary>  
        /// <param name="driverType">型式</param>
        /// <param name="modelName">型名</param>
        /// <returns></returns>
        public static string GetIGainMagSpecifiedValue(string driverType, string modelName)
        {
            if (driverType == ResourceManager.ResourceManager.TH_TYPE)
            {
                // These four TH model names get the lower bound 0.3, and every other TH model gets
                // 1.0.
                if (modelName == "AX4150T" || modelName == "AX4300T" || modelName == "AX4500T" || modelName == "AX410WT")
                {
                    return "0.3";
                }
                else
                {
                    return "1.0";
                }
            }
            else if (driverType == ResourceManager.ResourceManager.TS_TYPE ||
                driverType == ResourceManager.ResourceManager.MU_TYPE ||
                driverType == ResourceManager.ResourceManager.XS_TYPE)
            {
                return "1.0";
            }
            // Fallback for types outside the four known constants.
            return "0.0";
        }
    }
}
