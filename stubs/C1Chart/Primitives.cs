// Stand-in for the geometry structs of ComponentOne's chart core (C1.Chart._Rect, _Point, _Size, _Margin):
// plain value types with the members the C1.WPF.Chart sources use.
using System;

namespace C1.Chart
{
    public struct _Point
    {
        public double X;
        public double Y;

        public _Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public _Point Clone() => this;

    }

    public struct _Size
    {
        public double Width;
        public double Height;

        public _Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

    }

    public struct _Rect
    {
        public double Left;
        public double Top;
        public double Width;
        public double Height;

        public _Rect(double left, double top, double width, double height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public static readonly _Rect Empty = new _Rect(0, 0, 0, 0);

        public double X { get => Left; set => Left = value; }
        public double Y { get => Top; set => Top = value; }
        public double Right => Left + Width;
        public double Bottom => Top + Height;
        public _Point Center => new _Point(Left + Width / 2, Top + Height / 2);

        // Empty は何も含まない
        public bool Contains(double x, double y) => this != Empty && x >= Left && x <= Right && y >= Top && y <= Bottom;

        // 重なりがあるか
        public bool Intersect(_Rect r) => r.Left < Right && r.Right > Left && r.Top < Bottom && r.Bottom > Top;

        // 二つの矩形の重なり（重ならなければ Empty）
        public static _Rect Intersect(_Rect a, _Rect b)
        {
            double l = Math.Max(a.Left, b.Left), t = Math.Max(a.Top, b.Top);
            double r = Math.Min(a.Right, b.Right), btm = Math.Min(a.Bottom, b.Bottom);
            return r >= l && btm >= t ? new _Rect(l, t, r - l, btm - t) : Empty;
        }

        public static bool operator ==(_Rect a, _Rect b) => a.Left == b.Left && a.Top == b.Top && a.Width == b.Width && a.Height == b.Height;
        public static bool operator !=(_Rect a, _Rect b) => !(a == b);
        public override bool Equals(object obj) => obj is _Rect r && r == this;
        public override int GetHashCode() => Left.GetHashCode() ^ (Top.GetHashCode() * 7) ^ (Width.GetHashCode() * 31) ^ (Height.GetHashCode() * 131);
    }

    public struct _Margin
    {
        public double Left;
        public double Top;
        public double Right;
        public double Bottom;

        public _Margin(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        // 矩形を余白の分だけ内側へ縮める
        public _Rect Apply(_Rect rect)
        {
            return new _Rect(rect.Left + Left, rect.Top + Top,
                Math.Max(0, rect.Width - Left - Right), Math.Max(0, rect.Height - Top - Bottom));
        }
    }
}
