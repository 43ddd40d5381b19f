// Stand-in for the helper classes of ComponentOne's chart core that the C1.WPF.Chart sources call:
// C1.Chart.DataUtils (values out of bound items, OLE dates), C1.Chart.TimeUtils (time axis units),
// C1.Chart.RenderUtils (text, symbols and opacity on an IRenderEngine), C1.Chart.AxisGroupingUtil and
// C1.WPF.Chart.CollectionHelper (change notification of the bound collection). Only the called members.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;

namespace C1.Chart
{
    public enum EllipsisFormat { End }

    internal interface IMultiPieChart : IPieChart
    {
        int NGroups { get; }
        double[] GetValues(int group);
        string GetGroupName(int group);
    }

    internal static class DataUtils
    {
        public static bool IsValid(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }

        public static bool IsValid(double x, double y)
        {
            return IsValid(x) && IsValid(y);
        }

        public static double ToOADate(DateTime date)
        {
            return date.ToOADate();
        }

        public static DateTime FromOADate(double value)
        {
            return DateTime.FromOADate(value);
        }

        // 数値・日付・数値文字列を double に（読めなければ NaN）
        public static double ToDouble(object value)
        {
            switch (value)
            {
                case null: return double.NaN;
                case double d: return d;
                case DateTime dt: return dt.ToOADate();
                case bool b: return b ? 1 : 0;
                case string s:
                    return double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out var r) ? r : double.NaN;
                case IConvertible c:
                    try { return c.ToDouble(CultureInfo.CurrentCulture); } catch (Exception) { return double.NaN; }
                default: return double.NaN;
            }
        }

        // "A.B.C" のようなプロパティの道をたどって値を取る（IDictionary はキーで）
        public static object GetValue(object item, string path)
        {
            if (item == null || string.IsNullOrEmpty(path))
                return null;
            object value = item;
            foreach (var name in path.Trim().Split('.'))
            {
                if (value == null)
                    return null;
                if (value is IDictionary dict)
                {
                    value = dict.Contains(name) ? dict[name] : null;
                    continue;
                }
                var pi = value.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (pi != null)
                {
                    value = pi.GetValue(value, null);
                    continue;
                }
                var fi = value.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance);
                if (fi == null)
                    return null;
                value = fi.GetValue(value);
            }
            return value;
        }

        public static string[] SplitBindings(string binding)
        {
            if (string.IsNullOrEmpty(binding))
                return null;
            return binding.Split(',').Select(b => b.Trim()).ToArray();
        }

        public static double GetAbsSum(double[] values)
        {
            double sum = 0;
            if (values != null)
                foreach (var v in values)
                    if (IsValid(v))
                        sum += Math.Abs(v);
            return sum;
        }

        // 系列の X（次元 1, 無ければ番号）と Y（次元 0）の範囲
        public static _Rect GetDataRect(ISeries series)
        {
            var ys = series.GetValues(0);
            if (ys == null || ys.Length == 0)
                return _Rect.Empty;
            var xs = series.GetValues(1);
            double xmin = double.NaN, xmax = double.NaN, ymin = double.NaN, ymax = double.NaN;
            for (int i = 0; i < ys.Length; i++)
            {
                double x = xs != null && i < xs.Length ? xs[i] : i, y = ys[i];
                if (!IsValid(x) || !IsValid(y))
                    continue;
                if (double.IsNaN(xmin) || x < xmin) xmin = x;
                if (double.IsNaN(xmax) || x > xmax) xmax = x;
                if (double.IsNaN(ymin) || y < ymin) ymin = y;
                if (double.IsNaN(ymax) || y > ymax) ymax = y;
            }
            return double.IsNaN(xmin) ? _Rect.Empty : new _Rect(xmin, ymin, xmax - xmin, ymax - ymin);
        }
    }

    internal static class TimeUtils
    {
        // 目盛に使える時間幅（日単位）
        static readonly TimeSpan[] Nice =
        {
            TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(30),
            TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(30),
            TimeSpan.FromHours(1), TimeSpan.FromHours(3), TimeSpan.FromHours(6), TimeSpan.FromHours(12),
            TimeSpan.FromDays(1), TimeSpan.FromDays(2), TimeSpan.FromDays(7), TimeSpan.FromDays(14),
            TimeSpan.FromDays(30), TimeSpan.FromDays(61), TimeSpan.FromDays(91), TimeSpan.FromDays(182), TimeSpan.FromDays(365)
        };

        public static string GetTimeDefaultFormat(double max, double min)
        {
            double days = max - min;
            if (days >= 3 * 365) return "yyyy";
            if (days >= 60) return "MMM yyyy";
            if (days >= 2) return "d MMM";
            if (days >= 2.0 / 24) return "HH:mm";
            return "HH:mm:ss";
        }

        // span 以上で最小の切りのよい幅（1 年を超えれば年の倍数）
        public static TimeSpan NiceTimeSpan(TimeSpan span, string format)
        {
            foreach (var ts in Nice)
                if (ts >= span)
                    return ts;
            return TimeSpan.FromDays(365 * Math.Ceiling(span.TotalDays / 365));
        }

        // OLE 日付 value を unitDays の倍数へ丸める（roundUp で切り上げ）
        public static double RoundTime(double value, double unitDays, bool roundUp)
        {
            if (!DataUtils.IsValid(value) || !(unitDays > 0))
                return double.NaN;
            double n = value / unitDays;
            return (roundUp ? Math.Ceiling(n) : Math.Floor(n)) * unitDays;
        }
    }

    internal static class RenderUtils
    {
        public static bool IsHistogram(ChartType? type)
        {
            return type == ChartType.Histogram;
        }

        public static bool IsRangedHistogram(ChartType? type)
        {
            return type == ChartType.RangedHistogram;
        }

        public static IMultiPieChart AsMultiPie(this IChartBase chart)
        {
            return chart as IMultiPieChart;
        }

        // 描画エンジンの公開プロパティ（無ければ既定値）
        public static T GetValue<T>(object engine, string name)
        {
            var pi = engine == null ? null : engine.GetType().GetProperty(name);
            if (pi != null && pi.GetValue(engine, null) is T t)
                return t;
            return default(T);
        }

        // 色（ARGB の int か WPF の Brush）に不透明度を掛ける
        public static object SetOpacity(object brush, double opacity)
        {
            if (brush is int argb)
            {
                int a = (int)(((uint)argb >> 24) * opacity);
                return (a << 24) | (argb & 0xFFFFFF);
            }
            if (brush is System.Windows.Media.Brush b)
            {
                var clone = b.CloneCurrentValue();
                clone.Opacity = b.Opacity * opacity;
                return clone;
            }
            return brush;
        }

        // pos を基準に ha (0 左,1 中央,2 右) / va (0 上,1 中央,2 下) で文字を置く。test が拒めば描かず Empty。
        public static _Rect RenderText(IRenderEngine engine, string text, _Point pos, int ha = 0, int va = 0,
            _Style lblStyle = null, _Style bdrStyle = null, Func<_Rect, bool> test = null)
        {
            if (string.IsNullOrEmpty(text))
                return _Rect.Empty;
            var sz = engine.MeasureString(text);
            var rect = new _Rect(pos.X - 0.5 * ha * sz.Width, pos.Y - 0.5 * va * sz.Height, sz.Width, sz.Height);
            if (test != null && !test(rect))
                return _Rect.Empty;
            DrawBorder(engine, rect, lblStyle, bdrStyle);
            engine.DrawString(text, new _Point(rect.Left, rect.Top));
            return rect;
        }

        public static _Rect RenderText(IRenderEngine engine, string text, _Point pos, HorizontalAlignment ha, VerticalAlignment va)
        {
            return RenderText(engine, text, pos, ToIndex(ha), ToIndex(va));
        }

        // 矩形 r の中に置く（折り返しは IRenderEngine2 のみ）
        public static _Rect RenderText(IRenderEngine engine, string text, _Rect r, HorizontalAlignment ha, VerticalAlignment va,
            _Style lblStyle, _Style bdrStyle, Func<_Rect, bool> test, TextWrapping wrapping)
        {
            if (wrapping == TextWrapping.Wrap && engine is IRenderEngine2 e2)
            {
                if (test != null && !test(r))
                    return _Rect.Empty;
                DrawBorder(engine, r, lblStyle, bdrStyle);
                e2.DrawString(text, r, wrapping);
                return r;
            }
            if (wrapping == TextWrapping.Truncate)
                text = Compact(engine, text, r.Width);
            var pos = new _Point(r.Left + 0.5 * ToIndex(ha) * r.Width, r.Top + 0.5 * ToIndex(va) * r.Height);
            return RenderText(engine, text, pos, ToIndex(ha), ToIndex(va), lblStyle, bdrStyle, test);
        }

        // center を中心に angle 度回した文字（回す前の位置は RenderText と同じ決め方）
        public static void RenderRotatedText(IRenderEngine engine, string text, _Point pos, int ha, int va, _Point center, double angle,
            _Style lblStyle = null, _Style bdrStyle = null)
        {
            if (string.IsNullOrEmpty(text))
                return;
            if (angle == 0)
            {
                RenderText(engine, text, pos, ha, va, lblStyle, bdrStyle);
                return;
            }
            var sz = engine.MeasureString(text);
            var pt = new _Point(pos.X - 0.5 * ha * sz.Width, pos.Y - 0.5 * va * sz.Height + sz.Height);
            engine.DrawStringRotated(text, pt, center, angle);
        }

        // 円弧に沿う文字: 中心角 rot の方向、半径 r の位置に接線方向へ回して置く
        public static void RenderCircularText(IRenderEngine engine, string text, _Point pos, _Point center, double rot, double r,
            _Style lblStyle, _Style bdrStyle)
        {
            RenderRotatedText(engine, text, pos, 1, 1, pos, rot, lblStyle, bdrStyle);
        }

        public static void DrawSymbol(IRenderEngine engine, double x, double y, double size, SymbolMarker marker)
        {
            double h = 0.5 * size;
            switch (marker)
            {
                case SymbolMarker.Box:
                case SymbolMarker.Square:
                    engine.DrawRect(x - h, y - h, size, size);
                    break;
                case SymbolMarker.OpenDiamond:
                    engine.DrawPolygon(new[] { x, x + h, x, x - h }, new[] { y - h, y, y + h, y });
                    break;
                case SymbolMarker.OpenTri:
                    engine.DrawPolygon(new[] { x, x + h, x - h }, new[] { y - h, y + h, y + h });
                    break;
                case SymbolMarker.OpenInvertedTri:
                    engine.DrawPolygon(new[] { x - h, x + h, x }, new[] { y - h, y - h, y + h });
                    break;
                default:
                    engine.DrawEllipse(x, y, h, h);
                    break;
            }
        }

        // width に収まるよう末尾を "..." で切る
        public static string Compact(IRenderEngine engine, string text, double width, EllipsisFormat format = EllipsisFormat.End)
        {
            if (string.IsNullOrEmpty(text) || engine.MeasureString(text).Width <= width)
                return text;
            for (int n = text.Length - 1; n > 0; n--)
            {
                string s = text.Substring(0, n) + "...";
                if (engine.MeasureString(s).Width <= width)
                    return s;
            }
            return "...";
        }

        // 語の切れ目で width に収まるように改行する（maxLines > 0 なら行数も抑える）
        public static string Wrap(IRenderEngine engine, string text, double width, int maxLines)
        {
            if (string.IsNullOrEmpty(text) || engine.MeasureString(text).Width <= width)
                return text;
            var lines = new List<string>();
            var line = new StringBuilder();
            foreach (var word in text.Split(' '))
            {
                string next = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && engine.MeasureString(next).Width > width)
                {
                    lines.Add(line.ToString());
                    line.Clear().Append(word);
                }
                else
                    line.Clear().Append(next);
            }
            lines.Add(line.ToString());
            if (maxLines > 0 && lines.Count > maxLines)
            {
                lines = lines.Take(maxLines).ToList();
                lines[maxLines - 1] = Compact(engine, lines[maxLines - 1] + "...", width);
            }
            return string.Join("\n", lines);
        }

        static int ToIndex(HorizontalAlignment ha)
        {
            return ha == HorizontalAlignment.Center ? 1 : ha == HorizontalAlignment.Right ? 2 : 0;
        }

        static int ToIndex(VerticalAlignment va)
        {
            return va == VerticalAlignment.Center ? 1 : va == VerticalAlignment.Bottom ? 2 : 0;
        }

        static void DrawBorder(IRenderEngine engine, _Rect rect, _Style lblStyle, _Style bdrStyle)
        {
            if (bdrStyle != null)
            {
                engine.SetFill(bdrStyle.Fill);
                engine.SetStroke(bdrStyle.Stroke);
                engine.SetStrokeThickness(bdrStyle.StrokeThickness);
                engine.SetStrokePattern(bdrStyle.StrokePattern);
                engine.DrawRect(rect.Left - 1, rect.Top - 1, rect.Width + 2, rect.Height + 2);
            }
            if (lblStyle != null)
            {
                if (lblStyle.Font != null)
                    engine.SetFont(lblStyle.Font);
                engine.SetFill(lblStyle.Stroke ?? lblStyle.Fill);
            }
        }
    }
}

namespace C1.Chart
{
    // 軸の階層ラベル: 項目ごとの名前（BindingX）を第 0 段、GroupNames の各名前で連続する同じ値を上の段にまとめる。
    // GroupItemsPath があれば各項目の子の集まりを平らにして項目とする。
    internal static class AxisGroupingUtil
    {
        public static void PrepareHierarchicalItems(object itemsSource, string bindingX, string binding, string groupNames, string itemsPath,
            Action<object, List<IEnumerable<DoubleRange>>> done)
        {
            var items = new List<object>();
            var parents = new List<object>();
            foreach (var item in (itemsSource as IEnumerable) ?? new object[0])
            {
                var children = string.IsNullOrEmpty(itemsPath) ? null : DataUtils.GetValue(item, itemsPath) as IEnumerable;
                if (children == null)
                {
                    items.Add(item);
                    parents.Add(null);
                }
                else
                    foreach (var child in children)
                    {
                        items.Add(child);
                        parents.Add(item);
                    }
            }
            var levels = new List<IEnumerable<DoubleRange>>();
            levels.Add(items.Select((it, i) => new DoubleRange(Convert.ToString(DataUtils.GetValue(it, bindingX)), i, i)).ToList());
            foreach (var name in groupNames.Split(',').Select(n => n.Trim()).Where(n => n.Length > 0))
            {
                var ranges = new List<DoubleRange>();
                for (int i = 0; i < items.Count; i++)
                {
                    var v = DataUtils.GetValue(items[i], name) ?? DataUtils.GetValue(parents[i], name);
                    var label = Convert.ToString(v);
                    if (ranges.Count > 0 && ranges[ranges.Count - 1].Name == label && ranges[ranges.Count - 1].Max == i - 1)
                        ranges[ranges.Count - 1].Max = i;
                    else
                        ranges.Add(new DoubleRange(label, i, i));
                }
                levels.Add(ranges);
            }
            done(items, levels);
        }
    }
}

namespace C1.WPF.Chart
{
    // 束ねた集まりの増減と、その要素の値の変更を CollectionChanged で知らせる
    internal class CollectionHelper : IDisposable
    {
        private object _itemsSource;
        private readonly List<INotifyPropertyChanged> _items = new List<INotifyPropertyChanged>();

        public CollectionHelper(object itemsSource)
        {
            ItemsSource = itemsSource;
        }

        public event EventHandler CollectionChanged;

        public object ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                if (_itemsSource is INotifyCollectionChanged old)
                    old.CollectionChanged -= OnSourceCollectionChanged;
                _itemsSource = value;
                if (_itemsSource is INotifyCollectionChanged ncc)
                    ncc.CollectionChanged += OnSourceCollectionChanged;
            }
        }

        public void AttachPropertyChangedEvent(INotifyPropertyChanged item)
        {
            if (!_items.Contains(item))
            {
                item.PropertyChanged += OnItemPropertyChanged;
                _items.Add(item);
            }
        }

        public void Dispose()
        {
            foreach (var item in _items)
                item.PropertyChanged -= OnItemPropertyChanged;
            _items.Clear();
            ItemsSource = null;
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (var item in e.OldItems.OfType<INotifyPropertyChanged>())
                {
                    item.PropertyChanged -= OnItemPropertyChanged;
                    _items.Remove(item);
                }
            CollectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
