using System;
using System.Windows;

namespace AiGainControl.Models
{
    /// <summary>
    /// 数値演算関連クラス
    /// </summary>
    public static class MathClass
    {
        #region FormatStringをIGainControlのmin,maxプロパティの値から作成する

        /// <summary>
        /// Maximum Minimum というプロパティの設定値から
        /// FormatString をこのプロパティから取得します
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static string GetFormat(C1.WPF.C1NumericBox target)
        {
            // The decimal count is taken from the ToString() text of Minimum and Maximum, and the
            // larger one wins. For example, Minimum 0.05 and Maximum 10 give 2 and 0, so the
            // format is "F2".
            int decimalMin = GetDecimalNum(target.Minimum.ToString());
            int decimalMax = GetDecimalNum(target.Maximum.ToString());
            int decimalValue = GetMaxValue(decimalMax, decimalMin);

            return "F" + decimalValue;
        }

        /// <summary>
        /// 小数である場合は小数点以下の桁数を返し、小数でない場合はゼロを返します
        /// </summary>
        /// <param name="value"></param>
        /// <returns>小数点以下の桁数</returns>
        private static int GetDecimalNum(string value)
        {
            int decimalDotIndex = value.IndexOf('.');
            int decimalNum = 0;
            if (decimalDotIndex >= 0)
            {
                // The substring starts at the dot, so 1 is subtracted. For example, "12.345" gives
                // ".345", which is 4 characters and so 3 decimals. Text with no '.' gives 0.
                decimalNum = value.Substring(decimalDotIndex).Length - 1;
            }
            return decimalNum;
        }
        #endregion

        /// <summary>
        /// 絶対値を返します
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <returns></returns>
        public static int GetAbs(int value1, int value2)
        {
            return Math.Abs(value1 - value2);
        }

        /// <summary>
        /// 絶対値を返します
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <returns></returns>
        public static double GetAbs(double value1, double value2)
        {
            return Math.Abs(value1 - value2);
        }

        /// <summary>
        /// 最小値を返します
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <returns></returns>
        public static int GetMinValue(int value1, int value2)
        {
            return Math.Min(value1, value2);
        }

        /// <summary>
        ///  最大値を返します
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <returns></returns>
        public static int GetMaxValue(int value1, int value2)
        {
            return Math.Max(value1, value2);
        }

        /// <summary>
        /// 監視時間を算出する
        /// </summary>
        /// <param name="moveTime">移動時間</param>
        /// <returns>監視時間（整数）</returns>
        public static int GetMonitorTime(double moveTime)
        {
            // The result is always above moveTime by at least 0.5. For example, 2.0 → 3, 2.4 → 3
            // and 2.6 → 4.
            return (int)Math.Ceiling(moveTime + 0.5);
        }

        /// <summary>
        /// 待ち時間を算出する
        /// </summary>
        /// <param name="time">監視時間</param>
        /// <returns>待ち時間</returns>
        public static int GetWaitTime(double time)
        {
            // For example, 1.2 → ceiling(2.4) = 3.
            return (int)Math.Ceiling(time * 2);
        }

        /// <summary>
        /// 入力値を切り捨てした整数を返します。
        /// </summary>
        /// <param name="value">入力値</param>
        /// <returns>入力値を切り捨てした整数</returns>
        public static double GetMaxIntegerValue(double value)
        {
            return Math.Floor(value);
        }

        /// <summary>
        /// 値を任意の桁数に四捨五入する
        /// </summary>
        /// <param name="value">値</param>
        /// <param name="n">桁数</param>
        /// <returns>四捨五入された値</returns>
        public static double GetRoundPoint(double value, int n)
        {
            // This rounds halves toward +infinity. For example, -2.5 with n = 0 gives floor(-2.0)
            // = -2, which differs from GetRoundDecimal.
            return Math.Floor(value * Math.Pow(10, n) + 0.5) / Math.Pow(10, n);
        }

        /// <summary>
        /// 値を四捨五入して返す。ただし正の場合は正、負の場合は負の値を返す
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>四捨五入された整数値</returns>
        public static long GetRoundDecimal(double value)
        {
            // The magnitude is rounded and the sign is put back, so halves go away from zero: 2.5
            // → 3 and -2.5 → -3. Zero takes the else branch and gives 0.
            if(0 < value)
            {
                return (long)(Math.Floor(value + 0.5));
            }
            else
            {
                return (long)((-1) * Math.Floor(Math.Abs(value) + 0.5));
            }
        }

        /// <summary>
        /// 条件用の振幅設定において角度[秒]単位からpulseに変換する。
        /// </summary>
        /// <param name="amp">振幅値[角度秒]</param>
        /// <param name="resolution">分解能</param>
        /// <returns></returns>
        public static long ConvertCondAngleSecToPulse(int amp, long resolution)
        {
            // 1296000 is 360 × 60 × 60, the number of arc-seconds in a full turn. The product is
            // formed in double. For example, amp 36 with resolution 360000 gives 10.
            return GetRoundDecimal(((double)amp * resolution) / 1296000.0);
        }
    }
}
