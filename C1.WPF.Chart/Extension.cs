/*
 * Converts WPF colors to and from packed 32-bit ARGB integers, and reads an axis's minimum and
 * maximum through its IAxis interface.
 */
using System;
using System.Windows.Media;
using C1.Chart;
using SmartAssembly.Attributes;

namespace C1.WPF.Chart
{
    [DoNotObfuscateType]
    internal static class Extensions
    {
        public static int ToArgb(this Color clr)
        {
            // Alpha goes in the top byte, so an alpha of 255 makes the result negative.
            return clr.A << 24 | clr.R << 16 | clr.G << 8 | clr.B;
        }

        public static Color FromArgb(this int clr)
        {
            var bs = BitConverter.GetBytes(clr);
            // On little-endian machines bs[0] is the lowest byte, so 0xFF102030 gives alpha FF,
            // red 10, green 20 and blue 30.
            return Color.FromArgb(bs[3], bs[2], bs[1], bs[0]);
        }

        public static double GetMin(this Axis axis)
        {
            return ((IAxis)axis).GetMin();
        }

        public static double GetMax(this Axis axis)
        {
            return ((IAxis)axis).GetMax();
        }
   }
}
