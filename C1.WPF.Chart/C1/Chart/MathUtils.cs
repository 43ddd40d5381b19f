using System;
using System.Collections.Generic;
using System.Linq;
using C1.WPF.Chart.Resources;
using SmartAssembly.Attributes;
#if MS_MERGE || AVA_MERGE || DESKTOP
using Rect = System.Windows.Rect;
#endif

namespace C1.Chart
{
    [DoNotObfuscateType]
    internal static class MathUtils
    {
        public const double Sqrt2 = 1.4142135623730951d; //square root of 2
        public const double DivSqrt2 = 0.7071067811865475d; //1/(square root of 2)
        public const double Div3 = 0.3333333333333333d; //1/3
        public const double DivSqrt3 = 0.5773502691895849d; //1/(square root of 3)
        public const double Sqrt3 = 1.732050807569d;
        public const double ToDegrees = 180 / Math.PI;
        public const double ToRadians = Math.PI / 180;

        public static double DistanceToSegement(double x, double y, double x1, double y1, double x2, double y2)
        {
            return Math.Sqrt(DistanceToSegement2(x, y, x1, y1, x2, y2));
        }

        private static double Distance2(double x1, double y1, double x2, double y2)
        {
            double dx = x1 - x2;
            double dy = y1 - y2;
            return dx * dx + dy * dy;
        }

        private static double DistanceToSegement2(double x, double y, double x1, double y1, double x2, double y2)
        {
            double l2 = Distance2(x1, y1, x2, y2);
            if (l2 == 0d) return Distance2(x, y, x1, y1);

            double t = ((x - x1) * (x2 - x1) + (y - y1) * (y2 - y1)) / l2;
            if (t < 0d) return Distance2(x, y, x1, y1);
            if (t > 1d) return Distance2(x, y, x2, y2);

            return Distance2(x, y, x1 + t * (x2 - x1), y1 + t * (y2 - y1));
        }

        private static double Distance(_Point pt1, _Point pt2)
        {
            double dx = pt1.X - pt2.X;
            double dy = pt1.Y - pt2.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public static double Distance(_Rect rect, _Point pt)
        {
            if (pt.X < rect.Left)
            {
                if (pt.Y < rect.Top)
                {
                    return Distance(pt, new _Point(rect.Left, rect.Top));
                }
                else if (pt.Y > rect.Bottom)
                {
                    return Distance(pt, new _Point(rect.Left, rect.Bottom));
                }
                else
                {
                    return rect.Left - pt.X;
                }
            }
            else if (pt.X > rect.Right)
            {
                if (pt.Y < rect.Top)
                {
                    return Distance(pt, new _Point(rect.Right, rect.Top));
                }
                else if (pt.Y > rect.Bottom)
                {
                    return Distance(pt, new _Point(rect.Right, rect.Bottom));
                }
                else
                {
                    return pt.X - rect.Right;
                }
            }
            else
            {
                if (pt.Y < rect.Top)
                {
                    return rect.Top - pt.Y;
                }
                else if (pt.Y > rect.Bottom)
                {
                    return pt.Y - rect.Bottom;
                }
                else
                {
                    return 0d;
                }
            }
        }

        public static double ClampAngle(double angle)
        {
            var res = ((angle + 180) % 360) - 180;
            if (res < -180)
            {
                res += 360;
            }
            return res;
        }

        public static System.Windows.Media.Matrix RotateAt(double centerX, double centerY, double angle)
        {
            angle = angle % 360.0;
            angle = angle * MathUtils.ToRadians;
            double sin = Math.Sin(angle);
            double cos = Math.Cos(angle);
            double newOffsetX = centerX * (1 - cos) + centerY * (sin);
            double newOffsetY = centerY * (1 - cos) - centerX * (sin);
            System.Windows.Media.Matrix matrix = new System.Windows.Media.Matrix(cos, sin, -sin, cos, newOffsetX, newOffsetY);
            return matrix;
        }

        public static double Average(double x1, double x2)
        {
            return 0.5 * (x1 + x2);
        }

        public static double Average(double x1, double x2, double x3)
        {
            return (x1 + x2 + x3) / 3.0;
        }

        public static double Average(double x1, double x2, double x3, double x4)
        {
            return 0.25 * (x1 + x2 + x3 + x4);
        }

        public static double Min(double x1, double x2, double x3)
        {
            return Math.Min(x1, Math.Min(x2, x3));
        }

        public static double Max(double x1, double x2, double x3)
        {
            return Math.Max(x1, Math.Max(x2, x3));
        }


        public static double Min(double x1, double x2, double x3, double x4)
        {
            return Math.Min(x1, Math.Min(x2, Math.Min(x3, x4)));
        }

        public static int MinLen(double[] x1, double[] x2, double[] x3, double[] x4)
        {
            int n1 = x1 != null ? x1.Length : 0;
            int n2 = x2 != null ? x2.Length : 0;
            int n3 = x3 != null ? x3.Length : 0;
            int n4 = x4 != null ? x4.Length : 0;
            return (int)Min((double)n1, (double)n2, (double)n3, (double)n4);
        }


        public static double[] AvgTrueRng(double[] highs, double[] lows, double[] closes, int period = 14)
        {
            double[] trueRng = TrueRng(highs, lows, closes, period);
            int len = (int)Min((double)highs.Length, (double)lows.Length, (double)closes.Length, (double)trueRng.Length);

            List<double> rList = new List<double>();

            if (len > period && period > 1)
            {
                for (int i = 0; i < len; i++)
                {
                    if (i + 1 == period)
                        rList.Add(trueRng.Take(period).Average());
                    else if (i + 1 > period)
                        rList.Add(((period - 1) * rList[rList.Count - 1] + trueRng[i]) / period);
                }
            }

            return rList.ToArray();
        }

        public static double[] TrueRng(double[] highs, double[] lows, double[] closes, int period = 14)
        {
            int len = (int)Min((double)highs.Length, (double)lows.Length, (double)closes.Length);

            List<double> trueRng = new List<double>();
            for (int i = 0; i < len; i++)
            {
                if (i == 0)
                    trueRng.Add(highs[i] - lows[i]);
                else
                    trueRng.Add(Max(highs[i] - lows[i], Math.Abs(highs[i] - closes[i - 1]), Math.Abs(lows[i] - closes[i - 1])));
            }

            return trueRng.ToArray();
        }

        public static double[] Range(int begin, int end, int step = 1)
        {
            var list = new List<double>();
            for (var x = begin; x <= end; x += step)
                list.Add(x);

            return list.ToArray();
        }

        public static double[] Ema(double[] vals, int period)
        {
            List<double> list = new List<double>();
            if (vals != null)
            {
                var multiplier = 2.0 / (period + 1);

                var sma = MathUtils.Sma(vals, period);

                List<double> vals2 = vals.Skip(period - 1).ToList();

                for (int i = 0; i < vals2.Count; i++)
                {
                    if (i == 0)
                        list.Add(sma[0]);
                    else
                        list.Add((vals2[i] - list[i - 1]) * multiplier + list[i - 1]);
                }
            }

            return list.ToArray();
        }

        public static double[] Sma(double[] vals, int period)
        {
            List<double> list = new List<double>();

            if (period > 0 && vals != null)
            {
                for (int i = period; i <= vals.Length; i++)
                    list.Add(vals.Skip(i - period).Take(period).Average());
            }

            return list.ToArray();
        }

        public static double[] Smma(double[] vals, int period, int shift = 0)
        {
            List<double> list = new List<double>();
            if (vals == null || vals.Length == 0) return list.ToArray();
            list.Add(vals[0]);

            if (period > 0 && vals != null)
            {
                for (int i = 1, len = vals.Length; i < len; i++)
                {
                    list.Add((list[i - 1] * (period - 1) + vals[i]) / period);
                }
            }

            var arr = list.ToArray();
            Array.Copy(arr, 0, arr, shift, arr.Length - shift);

            for (int i = 0; i <= shift; i++)
            {
                arr[i] = double.NaN;
            }

            return arr;
        }

        internal static List<int> ZigZag(double[] highs, double[] lows, int obsStart, int obsEnd, float minSwingPct)
        {
            var up = false;
            var down = false;
            var lowIndex = obsStart;
            var highIndex = obsStart;
            var zigZag = new List<int>();
            for (var i = obsStart; i < obsEnd; i++)
            {
                if (highs[i] > highs[highIndex])
                {
                    highIndex = i;
                    if (!down && ((highs[highIndex] - lows[lowIndex]) / lows[lowIndex]) * 100 >= minSwingPct)
                    {
                        zigZag.Add(lowIndex);
                        up = false;
                        down = true;
                    }
                    if (down)
                    {
                        lowIndex = highIndex;
                    }
                }
                else if (lows[i] < lows[lowIndex])
                {
                    lowIndex = i;
                    if (!up && ((highs[highIndex] - lows[lowIndex]) / lows[lowIndex]) * 100 >= minSwingPct)
                    {
                        zigZag.Add(highIndex);
                        up = true;
                        down = false;
                    }
                    if (up)
                    {
                        highIndex = lowIndex;
                    }
                }
            }
            return zigZag;
        }

        public static double Variance(double[] values)
        {
            var mean = values.Average();
            var averages = values.Select(value => Math.Pow(value - mean, 2));
            return averages.Average();
        }

        public static double StdDeviation(double[] values)
        {
            return Math.Sqrt(Variance(values));
        }

        public static _Point FindIntersection(double x1, double y1, double x2, double y2, double x3, double y3, double x4, double y4)
        {
            if (x1 == x2 && x3 == x4 && x1 == x3) throw new Exception(C1_WPF_FlexChart.MathUtilsExceptions.AmbiguousVerticalIntersection);
            if (y1 == y2 && y3 == y4 && y1 == y3) throw new Exception(C1_WPF_FlexChart.MathUtilsExceptions.AmbiguousHorizontalIntersection);
            if (x1 == x2 && x3 == x4) return new _Point();
            if (y1 == y2 && y3 == y4) return new _Point();

            double x, y;

            if (x1 == x2)
            {
                double k2 = (y4 - y3) / (x4 - x3);
                double b2 = -k2 * x3 + y3;
                x = x1;
                y = (b2 + k2 * x1);
            }
            else if (x3 == x4)
            {
                double k1 = (y2 - y1) / (x2 - x1);
                double b1 = -k1 * x1 + y1;
                x = x3;
                y = (b1 + k1 * x3);
            }
            else
            {
                double k1 = (y2 - y1) / (x2 - x1);
                double b1 = -k1 * x1 + y1;
                double k2 = (y4 - y3) / (x4 - x3);
                double b2 = -k2 * x3 + y3;

                x = (b1 - b2) / (k2 - k1);
                y = (b2 + k2 * x);
            }

            return new _Point { X = x, Y = y };
        }
    }

    /// <summary>
    /// The interpolated Spline curve.
    /// </summary>
    internal class Spline
    {
        /// <summary>
        /// This value defines the length of a single &apos;step&apos; along the spline. Adjusting this
        /// value should have the equivalent effect of changing the number of steps per segment.
        /// </summary>
        private const double k = 0.002;

        /// <summary>
        /// The Catmull-Rom matrix which, when multiplied by the knot-matrix, gives the power-matrix.
        /// </summary>
        private static double[,] m = new double[4, 4] {
                                    {-0.5, 1.5, -1.5, 0.5},
                                    {1, -2.5, 2, -0.5},
                                    {-0.5, 0, 0.5, 0},
                                    {0, 1, 0, 0}
                                 };

        private _Point[] _a;
        private _Point[] _b;
        private _Point[] _c;
        private _Point[] _d;
        private int _len;
        private int? incX, incY;
        private double[] _x, _y;

        /// <summary>
        /// Constructs spline curve from two coordinate arrays
        /// </summary>
        /// <param name="x">x coordinates</param>
        /// <param name="y">y coordinates</param>
        public Spline(double[] x, double[] y)
        {
            _x = x;
            _y = y;
            _len = x.Length;
            _a = new _Point[_len - 1];
            _b = new _Point[_len - 1];
            _c = new _Point[_len - 1];
            _d = new _Point[_len - 1];
            incX = incY = null;

            for (int i = 0; i < _len - 1; i++)
            {
                // F = (fi , fi+1 , fi+2 , fi+3)
                _Point f1 = i == 0 ? new _Point(x[i], y[i]) : new _Point(x[i - 1], y[i - 1]);
                _Point f2 = new _Point(x[i], y[i]);
                _Point f3 = new _Point(x[i + 1], y[i + 1]);
                _Point f4 = (i == _len - 2) ? new _Point(x[i + 1], y[i + 1]) : new _Point(x[i + 2], y[i + 2]);

                // A, B, C and D are the 3rd degree polynomials interpolating between p2 and p3
                _a[i].X = f1.X * m[0, 0] + f2.X * m[0, 1] + f3.X * m[0, 2] + f4.X * m[0, 3];
                _b[i].X = f1.X * m[1, 0] + f2.X * m[1, 1] + f3.X * m[1, 2] + f4.X * m[1, 3];
                _c[i].X = f1.X * m[2, 0] + f2.X * m[2, 1] + f3.X * m[2, 2] + f4.X * m[2, 3];
                _d[i].X = f1.X * m[3, 0] + f2.X * m[3, 1] + f3.X * m[3, 2] + f4.X * m[3, 3];

                _a[i].Y = f1.Y * m[0, 0] + f2.Y * m[0, 1] + f3.Y * m[0, 2] + f4.Y * m[0, 3];
                _b[i].Y = f1.Y * m[1, 0] + f2.Y * m[1, 1] + f3.Y * m[1, 2] + f4.Y * m[1, 3];
                _c[i].Y = f1.Y * m[2, 0] + f2.Y * m[2, 1] + f3.Y * m[2, 2] + f4.Y * m[2, 3];
                _d[i].Y = f1.Y * m[3, 0] + f2.Y * m[3, 1] + f3.Y * m[3, 2] + f4.Y * m[3, 3];

                // compare the segment from i to i + 1
                {
                    if(incX != 0)
                    {
                        int s = Math.Sign(x[i + 1] - x[i]);
                        if (!incX.HasValue && s != 0)
                        {
                            incX = s;
                        }
                        else if (incX != s)
                            incX = 0;
                    }

                    if (incY != 0)
                    {
                        int s = Math.Sign(y[i + 1] - y[i]);
                        if (!incY.HasValue && s != 0)
                        {
                            incY = s;
                        }
                        else if (incY != s)
                            incY = 0;
                    }
                }
            }
        }

        private static int max_iterations = 100;

        /// <summary>
        /// Calculates point on spline at the position val
        /// </summary>
        public _Point Calculate(double val)
        {
            int len = (int)val;
            if (len < 0) len = 0;
            if (len > _len - 2) len = _len - 2;
            if (len < 0) return new _Point(_x[0], _y[0]);
            _Point pt = new _Point();
            double t = val - len;
            pt.X = ((_a[len].X * t + _b[len].X) * t + _c[len].X) * t + _d[len].X;
            pt.Y = ((_a[len].Y * t + _b[len].Y) * t + _c[len].Y) * t + _d[len].Y;
            return pt;
        }

        /// <summary>
        /// Calculates points on spline curve
        /// </summary>
        /// <returns>Result including x coordinates and y coordinates</returns>
        public SplineResult Calculate()
        {
            List<double> xsList = new List<double>();
            List<double> ysList = new List<double>();

            _Point old_pt = Calculate(0);
            xsList.Add(old_pt.X);
            ysList.Add(old_pt.Y);

            var step = _len * k;
            var dt = step;
            while (true)
            {
                _Point pt = Calculate(dt);

                if (Math.Abs(old_pt.X - pt.X) >= 1 || Math.Abs(old_pt.Y - pt.Y) >= 1)
                {
                    xsList.Add(pt.X);
                    ysList.Add(pt.Y);
                    old_pt = pt;
                }

                if (dt > _len - 1)
                {
                    break;
                }

                dt += step;
            }

            return new SplineResult { Xs = xsList.ToArray(), Ys = ysList.ToArray() };
        }

        public SplineResult Calculate(_Rect clip)
        {
            if (incX != 0)
            {
                double beg = 0, end = _len - 1;
                for (int i = 1; i < _len; i++)
                {
                    double x = _x[i];
                    if (incX > 0)
                    {
                        if (x < clip.Left) beg = i;
                        if (x > clip.Right)
                        {
                            end = i;
                            break;
                        }
                    }
                    else
                    {
                        if (x > clip.Right) beg = i;
                        if (x < clip.Left)
                        {
                            end = i;
                            break;
                        }
                    }
                }

                if (beg > end)
                {
                    beg = 0;
                    end = _len - 1;
                }
                else
                {
                    if (incX > 0)
                    {
                        if (_x[(int)beg] < clip.Left) beg = FindX(beg, beg + 1, clip.Left);
                        if (_x[(int)end] > clip.Right) end = FindX(end - 1, end, clip.Right);
                    }
                    else
                    {
                        if (_x[(int)beg] > clip.Right) beg = FindX(beg + 1, beg, clip.Right);
                        if (_x[(int)end] < clip.Left) end = FindX(end, end - 1, clip.Left);
                    }    
                }

                return Calculate(beg, end);
            }
            else if (incY != 0)
            {
                double beg = 0, end = _len - 1;
                for (int i = 1; i < _len; i++)
                {
                    double y = _y[i];
                    if (incY > 0)
                    {
                        if (y < clip.Top) beg = i;
                        if (y > clip.Bottom)
                        {
                            end = i;
                            break;
                        }
                    }
                    else
                    {
                        if (y > clip.Bottom) beg = i;
                        if (y < clip.Top)
                        {
                            end = i;
                            break;
                        }
                    }
                }

                if (beg > end)
                {
                    beg = 0;
                    end = _len - 1;
                }
                else
                {
                    if (incY > 0)
                    {
                        if (_y[(int)beg] < clip.Top) beg = FindY(beg, beg + 1, clip.Top);
                        if (_y[(int)end] > clip.Bottom) end = FindY(end - 1, end, clip.Bottom);
                    }
                    else
                    {
                        if (_y[(int)beg] > clip.Bottom) beg = FindY(beg + 1, beg, clip.Bottom);
                        if (_y[(int)end] < clip.Top) end = FindY(end, end - 1, clip.Top);
                    }    
                }

                return Calculate(beg, end);
            }
            else
                return Calculate();
        }

        private double FindX(double x1, double x2, double x0)
        {
            double val = 0;
            for (int i = 0; i < max_iterations; i++)
            {
                val = 0.5 * (x1 + x2);
                double x = Calculate(val).X;
                if (Math.Abs(x - x0) < 1)
                {
                    break;
                }

                if (x > x0) x2 = val;
                else if (x < x0) x1 = val;
            }
            return val;
        }

        private double FindY(double y1, double y2, double y0)
        {
            double val = 0;
            for (int i = 0; i < max_iterations; i++)
            {
                val = 0.5 * (y1 + y2);
                double y = Calculate(val).Y;
                if (Math.Abs(y - y0) < 1)
                {
                    break;
                }

                if (y > y0) y2 = val;
                else if (y < y0) y1 = val;
            }
            return val;
        }

        private SplineResult Calculate(double start, double end)
        {
            List<double> xsList = new List<double>();
            List<double> ysList = new List<double>();

            _Point old_pt = Calculate(start);
            xsList.Add(old_pt.X);
            ysList.Add(old_pt.Y);

            var dt = (end - start) * k;
            var step = dt + start;
            while (true)
            {
                _Point pt = Calculate(step);

                if (Math.Abs(old_pt.X - pt.X) >= 1 || Math.Abs(old_pt.Y - pt.Y) >= 1)
                {
                    xsList.Add(pt.X);
                    ysList.Add(pt.Y);
                    old_pt = pt;
                }

                if (step > end)
                {
                    break;
                }

                step += dt;
            }

            return new SplineResult { Xs = xsList.ToArray(), Ys = ysList.ToArray() };
        }

        /// <summary>
        /// Converts points to spline curve
        /// </summary>
        /// <param name="x">The source x coordinates</param>
        /// <param name="y">The source y coordinates</param>
        /// <returns>Result of interpolation</returns>
        public static SplineResult ConvertToSpline(List<double> x, List<double> y)
        {
            Spline spline = new Spline(x.ToArray(), y.ToArray());
            return spline.Calculate();
        }

        /// <summary>
        /// Interpolation result defines arrays of x coordinates and y coordinates
        /// </summary>
        public class SplineResult
        {
            public double[] Xs { get; set; }
            public double[] Ys { get; set; }
        }

    }
}
