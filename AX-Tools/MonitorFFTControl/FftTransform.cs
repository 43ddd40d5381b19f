/*
 * Runs an in-place radix-2 complex FFT or inverse FFT on parallel real (x) and imaginary (y)
 * arrays of length 2^l, with helpers around it. Ipow2 and Inv2pow convert between exponent and
 * length. Copy_x and Zero_y fill the input arrays. GetGain and GetPhase read the first half of the
 * transformed bins as magnitude and phase.
 */
using System;

namespace MonitorFFTControl;

/// <summary>
///     FFT转换算法
/// </summary>
public static class FftTransform
{
    private const double PI = 3.1415926535897932;

    /// <summary>
    ///     基4FFT(蝶形运算法码)
    /// </summary>
    /// <param name="x:实部;">
    /// </param>
    /// <param name="y:虚数;">
    /// </param>
    /// <param name="l:采样次数的2^n）;">
    /// </param>
    /// <param name="f:=1为DFT，=-1为IDFT;">
    /// </param>
    /// <returns>
    /// </returns>
    public static void FFT(ref double[] x, ref double[] y, int l, double f)
    {
        var i = 0;
        int j;
        int k;
        int s;
        // n = 2^l is the transform length, so x and y need at least n elements.
        var n = Ipow2(l);
        var l2 = n / 2;
        int is0;
        int ip;
        double w1;
        double cc;
        var f0 = 2.0 * PI / n;

        // Each pass halves the butterfly span l2 from n/2 down to 1, giving l passes.
        while (l2 >= 1)
        {
            ip = 0;
            s = 0;

            // Blocks are 2*l2 elements wide, and ip is the block's twiddle index.
            while (s < n)
            {
                is0 = n / 4;
                cc = Math.Cos(f0 * ip);
                // f only flips the sine's sign, so f=1 and f=-1 use conjugate twiddles.
                w1 = Math.Sin(f * f0 * ip);

                for (j = s; j < s + l2; j++)
                {
                    // Rotates the partner k by the twiddle, then replaces the pair with their sum
                    // and difference in place.
                    k = j + l2;
                    var t = (x[k] * cc) - (y[k] * w1);
                    var t1 = (y[k] * cc) + (x[k] * w1);
                    x[k] = x[j] - t;
                    y[k] = y[j] - t1;
                    x[j] = x[j] + t;
                    y[j] = y[j] + t1;
                }

                // Steps ip in bit-reversed order; for n=8, is0 starts at 2 and ip runs 0,2,1,3.
                // The break at is0==0 keeps n≤2 from looping with ip stuck at 0.
                while (is0 <= ip)
                {
                    ip = ip - is0;
                    is0 = is0 / 2;
                    if (is0 == 0)
                    {
                        break;
                    }
                }

                ip = ip + is0;
                s = s + (2 * l2);
            }

            l2 = l2 / 2;
        }

        // Only a negative f divides every element by n, the inverse transform's 1/n factor.
        if (f < 0)
        {
            for (i = 0; i < n; i++)
            {
                x[i] = x[i] / n;
                y[i] = y[i] / n;
            }
        }

        // Results come out bit-reversed, and k tracks i reversed (n=8: 0,4,2,6,1,5,3,7). Swapping
        // only when i<=k exchanges each pair once.
        k = 0;
        //重排计算值的顺序
        for (i = 0; i < n - 1; i++)
        {
            if (i <= k)
            {
                (x[i], x[k]) = (x[k], x[i]);
                (y[i], y[k]) = (y[k], y[i]);
            }

            is0 = n / 2;
            while (is0 <= k)
            {
                k = k - is0;
                is0 = is0 / 2;
            }

            k = k + is0;
        }
    }

    /// <summary>
    ///     计算l的直2幂(即n)
    /// </summary>
    /// <param name="l">
    /// </param>
    /// <returns>
    /// </returns>
    public static int Ipow2(int l)
    {
        var n = 1;
        // l=3 doubles three times to give 8, and l=0 gives 1.
        while (l != 0)
        {
            n *= 2;
            l--;
        }

        return n;
    }

    /// <summary>
    ///     复制
    /// </summary>
    /// <param name="x">
    /// </param>
    /// <param name="w">
    /// </param>
    /// <param name="n">
    /// </param>
    /// <returns>
    /// </returns>
    public static double[] Copy_x(ref double[] x, double[] w, int n)
    {
        var i = 0;
        // Copies w[0..n-1] into x but returns w, not x.
        while (n != 0)
        {
            x[i] = w[i];
            i++;
            n--;
        }

        return w;
    }

    /// <summary>
    ///     虚部清零
    /// </summary>
    /// <param name="y">
    /// </param>
    /// <param name="n">
    /// </param>
    /// <returns>
    /// </returns>
    public static int Zero_y(double[] y, int n)
    {
        var i = 0;
        while (n != 0)
        {
            y[i] = 0;
            i++;
            n--;
        }

        // Returns 1 on every call.
        return 1;
    }

    /// <summary>
    ///     计算以2为底的整数对数
    /// </summary>
    /// <param name="n">
    /// </param>
    /// <returns>
    /// </returns>
    public static int Inv2pow(int n)
    {
        var k = -1;
        // Counts halvings, so n=8 and n=12 both give 3 (floor), and n=0 gives -1.
        while (n != 0)
        {
            n /= 2;
            k++;
        }

        return k;
    }

    public static void GetGain(double[] x, double[] y, int n, ref double[] p)
    {
        // Covers only bins 0..n/2-1, as unscaled sqrt(re²+im²).
        for (var i = 0; i < n / 2; i++)
        {
            p[i] = Math.Sqrt((x[i] * x[i]) + (y[i] * y[i]));
        }
    }

    public static void GetPhase(double[] x, double[] y, int n, ref double[] p)
    {
        for (var i = 0; i < n / 2; i++)
        {
            // Converts Atan2's radians to degrees, from -180 to 180.
            p[i] = Math.Atan2(y[i], x[i]) * 180 / PI;
        }
    }
}
