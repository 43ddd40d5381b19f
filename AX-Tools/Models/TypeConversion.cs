using System;
using System.Linq;

namespace AX_Tools.Models
{
    /// <summary>
    /// 型変換（モニタの波形: 画面は int、ファイルは double で持つ）
    /// </summary>
    public static class TypeConversion
    {
        /// <summary>
        /// double を int へ（最も近い整数）
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>変換後の値</returns>
        public static int ConvertToInt(double value)
        {
            // Midpoints round away from zero: 2.5 gives 3 and -2.5 gives -3, where the default
            // rounding would give 2 and -2.
            return (int)Math.Round(value, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// double 配列を int 配列へ（null は null のまま）
        /// </summary>
        /// <param name="values">値</param>
        /// <returns>変換後の配列</returns>
        public static int[] ConvertToIntArray(double[] values)
        {
            return values?.Select(ConvertToInt).ToArray();
        }

        /// <summary>
        /// int 配列を double 配列へ（null は null のまま）
        /// </summary>
        /// <param name="values">値</param>
        /// <returns>変換後の配列</returns>
        public static double[] ConvertToDoubleArray(int[] values)
        {
            // Every int fits exactly in a double, so this direction loses nothing.
            return values?.Select(x => (double)x).ToArray();
        }
    }
}
