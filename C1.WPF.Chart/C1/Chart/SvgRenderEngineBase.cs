/*
 * Builds an SVG document in memory by adding one XML element per drawing call to a single root svg
 * element, and returns the markup from ToString. The setter methods store stroke color, thickness,
 * dash pattern and fill in fields, and the draw calls read those fields, so state must be set
 * before the shape it applies to is drawn. Subclasses supply conversion of ARGB colors to hex and
 * to opacity, text measuring, font and brush handling, and optionally image bytes through
 * GetPixels. SetClipRect adds a clipPath element and keeps its id, which later polylines, polygons
 * and rectangles reference until it is cleared with null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Xml.Linq;


namespace C1.Chart
{
	internal abstract class SvgRenderEngineBase : IRenderEngine2, IRenderEngine
	{
		/// <summary>
		/// Shared by all instances; supplies the numeric suffix of each clipPath id.
		/// </summary>
		protected static Random rnd = new Random();

		/// <summary>
		/// Colors are kept as ARGB ints and turned into attribute text by ArgbToHex only when a
		/// shape is drawn.
		/// </summary>
		protected int _stroke;
		protected int _fill;
		protected double _strokeThickness;
		protected XDocument _doc;
		protected XElement _svg;
		protected string _fontFamily;
		protected int idxClip = 0;
		/// <summary>
		/// Default 16; DrawString also adds it to y to move from the top of the text to its
		/// baseline.
		/// </summary>
		protected double _fontSize = 16;
		protected string _fontUnit = "px";
		/// <summary>
		/// Comma-separated dash lengths; empty means a solid line, and no stroke-dasharray
		/// attribute is written.
		/// </summary>
		protected string _strokePattern = string.Empty;
		protected XNamespace xn = "http://www.w3.org/2000/svg";
		protected XNamespace xnx = "http://www.w3.org/1999/xhtml";
		/// <summary>
		/// Id of the current clipPath; null means shapes are written without a clip-path attribute.
		/// </summary>
		protected string clipId = null;
		/// <summary>
		/// Set by DrawLine, DrawRect, DrawEllipse, DrawPieSegment and DrawDonutSegment, but not by
		/// polylines, polygons, text or images.
		/// </summary>
		internal XElement _lastElement = null;

		/// <summary>
		/// Creates a document whose root svg element is in the SVG namespace; every drawn shape
		/// becomes a child of that root.
		/// </summary>
		public SvgRenderEngineBase(double w, double h)
		{
			_doc = new XDocument();
			_svg = new XElement(xn + "svg");
			_doc.Add(_svg);
		}

		public abstract _Size MeasureString(string s);

		public abstract _Size MeasureString(string s, _Size layoutSize);

		public abstract void SetStroke(object brush);

		public abstract void SetFill(object brush);

		public abstract void SetFont(object font);

		protected abstract string ArgbToHex(int argb);

		protected abstract double GetOpacity(int argb);

		public void SetStroke(int color)
		{
			_stroke = color;
		}

		public void SetStrokeThickness(double thickness)
		{
			_strokeThickness = thickness;
		}

		/// <summary>
		/// Example: {4, 2.5} becomes "4,2.5", formatted with the invariant culture so the decimal
		/// mark is a dot. Null or an empty array clears the pattern to solid.
		/// </summary>
		public void SetStrokePattern(double[] pattern)
		{
			_strokePattern = string.Empty;
			if (pattern != null)
			{
				for (int len = pattern.Length, i = 0; i < len; i++)
				{
					var separator = i == len - 1 ? string.Empty : ",";
					_strokePattern = string.Concat(_strokePattern, pattern[i].ToString(CultureInfo.InvariantCulture), separator);
				}
			}
		}

		public void SetFill(int color)
		{
			_fill = color;
		}

		public object SetOpacity(object brush, double opacity)
		{
			return RenderUtils.SetOpacity(brush, opacity);
		}

		public void DrawLine(double x1, double y1, double x2, double y2)
		{
			var el = new XElement(xn + "line");
			el.SetAttributeValue("stroke", ArgbToHex(_stroke));
			el.SetAttributeValue("stroke-width", _strokeThickness);
			if (!string.IsNullOrEmpty(_strokePattern))
				el.SetAttributeValue("stroke-dasharray", _strokePattern);
			el.SetAttributeValue("x1", Round(x1));
			el.SetAttributeValue("x2", Round(x2));
			el.SetAttributeValue("y1", Round(y1));
			el.SetAttributeValue("y2", Round(y2));
			_svg.Add(el);
			_lastElement = el;
		}

		/// <summary>
		/// Two decimals keep attribute text short; for example 10.456 is written as 10.46.
		/// </summary>
		protected double Round(double value)
		{
			return Math.Round(value, 2);
		}

		/// <summary>
		/// Points are paired up to the shorter array, so extra coordinates are ignored; null or
		/// empty input draws nothing. Example: xs {0, 10}, ys {5, 7.25} gives points "0,5 10,7.25 "
		/// with a trailing space. Fill is "none", so the line stays open.
		/// </summary>
		public void DrawLines(double[] xs, double[] ys)
		{
			if (xs != null && ys != null)
			{
				var len = Math.Min(xs.Length, ys.Length);
				if (len > 0)
				{
					var el = new XElement(xn + "polyline");
					el.SetAttributeValue("stroke", ArgbToHex(_stroke));
					el.SetAttributeValue("stroke-width", _strokeThickness);
					if (!string.IsNullOrEmpty(_strokePattern))
						el.SetAttributeValue("stroke-dasharray", _strokePattern);
					el.SetAttributeValue("fill", "none");
					var sb = new StringBuilder();
					for (int i = 0; i < len; i++)
						sb.Append(Round(xs[i]).ToString(CultureInfo.InvariantCulture) + "," + Round(ys[i]).ToString(CultureInfo.InvariantCulture) + " ");
					el.SetAttributeValue("points", sb);
					if (clipId != null)
						el.SetAttributeValue("clip-path", "url(#" + clipId + ")");
					_svg.Add(el);
				}
			}
		}

		/// <summary>
		/// Fills and strokes the rectangle with the current state and applies the current clip.
		/// </summary>
		public void DrawRect(double x, double y, double w, double h)
		{
			var el = new XElement(xn + "rect");
			el.SetAttributeValue("fill", ArgbToHex(_fill));
			SetFillOpacity(el);
			el.SetAttributeValue("stroke", ArgbToHex(_stroke));
			el.SetAttributeValue("stroke-width", _strokeThickness);
			if (!string.IsNullOrEmpty(_strokePattern))
				el.SetAttributeValue("stroke-dasharray", _strokePattern);
			el.SetAttributeValue("x", Round(x));
			el.SetAttributeValue("y", Round(y));
			// A positive width below 0.05 would round to 0 or near it; it is replaced by 0.1 so
			// the rectangle stays visible. Example: w = 0.004 is written as 0.1. Zero and negative
			// sizes are only rounded.
			if (w > 0 && w < 0.05)
				el.SetAttributeValue("width", 0.1);
			else
				el.SetAttributeValue("width", Round(w));
			if (h > 0 && h < 0.05)
				el.SetAttributeValue("height", 0.1);
			else
				el.SetAttributeValue("height", Round(h));
			if (clipId != null)
				el.SetAttributeValue("clip-path", "url(#" + clipId + ")");
			_svg.Add(el);
			_lastElement = el;
		}

		/// <summary>
		/// Unlike rectangles, ellipses ignore the current clip.
		/// </summary>
		public void DrawEllipse(double cx, double cy, double rx, double ry)
		{
			var el = new XElement(xn + "ellipse");
			el.SetAttributeValue("fill", ArgbToHex(_fill));
			SetFillOpacity(el);
			el.SetAttributeValue("stroke", ArgbToHex(_stroke));
			el.SetAttributeValue("stroke-width", _strokeThickness);
			if (!string.IsNullOrEmpty(_strokePattern))
				el.SetAttributeValue("stroke-dasharray", _strokePattern);
			el.SetAttributeValue("cx", Round(cx));
			el.SetAttributeValue("cy", Round(cy));
			el.SetAttributeValue("rx", Round(rx));
			el.SetAttributeValue("ry", Round(ry));
			_svg.Add(el);
			_lastElement = el;
		}

		public void DrawPolygon(double[] xs, double[] ys)
		{
			if (xs != null && ys != null)
			{
				var len = Math.Min(xs.Length, ys.Length);
				if (len > 0)
				{
					var el = new XElement(xn + "polygon");
					el.SetAttributeValue("stroke", ArgbToHex(_stroke));
					el.SetAttributeValue("stroke-width", _strokeThickness);
					if (!string.IsNullOrEmpty(_strokePattern))
						el.SetAttributeValue("stroke-dasharray", _strokePattern);
					el.SetAttributeValue("fill", ArgbToHex(_fill));
					SetFillOpacity(el);
					var sb = new StringBuilder();
					for (int i = 0; i < len; i++)
						sb.Append(Round(xs[i]).ToString(CultureInfo.InvariantCulture) + "," + Round(ys[i]).ToString(CultureInfo.InvariantCulture) + " ");
					el.SetAttributeValue("points", sb.ToString());
					if (clipId != null)
						el.SetAttributeValue("clip-path", "url(#" + clipId + ")");
					_svg.Add(el);
				}
			}
		}

		/// <summary>
		/// The element is added only when GetPixels returns bytes. The base GetPixels returns null,
		/// so nothing is drawn unless a subclass overrides it. The bytes are embedded as a base64
		/// data URI labelled image/png.
		/// </summary>
		public virtual void DrawImage(object source, double x, double y, double w, double h)
		{
			var el = new XElement(xn + "image");
			el.SetAttributeValue("x", Round(x));
			el.SetAttributeValue("y", Round(y));
			el.SetAttributeValue("width", Round(w));
			el.SetAttributeValue("height", Round(h));
			var pixels = GetPixels(source);
			if (pixels != null)
			{
				string b64png = Convert.ToBase64String(pixels);
				el.SetAttributeValue("href", string.Format("data:image/png;base64,{0}", b64png));
				_svg.Add(el);
			}
		}

		protected virtual byte[] GetPixels(object source)
		{
			return null;
		}

		/// <summary>
		/// SVG places text by its baseline, so pos.Y plus the font size puts the top of the text
		/// near pos. An empty font unit falls back to "px".
		/// </summary>
		public virtual void DrawString(string s, _Point pos)
		{
			if (string.IsNullOrEmpty(s))
				return;
			var el = new XElement(xn + "text");
			MeasureString(s);
			el.SetValue(s);
			el.SetAttributeValue("fill", ArgbToHex(_fill));
			el.SetAttributeValue("x", pos.X);
			el.SetAttributeValue("y", pos.Y + _fontSize);
			el.SetAttributeValue("font-size", _fontSize.ToString(CultureInfo.InvariantCulture) + (string.IsNullOrEmpty(_fontUnit) ? "px" : _fontUnit));
			el.SetAttributeValue("font-family", _fontFamily);
			_svg.Add(el);
		}

		/// <summary>
		/// Puts the text in an XHTML paragraph inside a foreignObject within a switch, so HTML
		/// layout can wrap it. The object is given four times the area height, so wrapped lines
		/// that run past the area are still inside it.
		/// </summary>
		public void DrawString(string s, _Rect area, TextWrapping textWrapping = TextWrapping.None)
		{
			if (string.IsNullOrEmpty(s))
				return;
			var sw = new XElement(xn + "switch");
			var fo = new XElement(xn + "foreignObject");
			fo.SetAttributeValue("x", area.Left);
			fo.SetAttributeValue("y", area.Top);
			fo.SetAttributeValue("width", area.Width);
			fo.SetAttributeValue("height", area.Height * 4);
			XNamespace xhtml = "http://www.w3.org/1999/xhtml";
			var p = new XElement(xhtml + "p");
			p.SetValue(s);
			var styles = new Dictionary<string, string>();
			styles.Add("color", ArgbToHex(_fill));
			styles.Add("font-size", _fontSize.ToString(CultureInfo.InvariantCulture) + (string.IsNullOrEmpty(_fontUnit) ? "px" : _fontUnit));
			styles.Add("font-family", _fontFamily);
			styles.Add("margin", "0px");
			styles.Add("padding", "0px");
			styles.Add("-webkit-margin-before", "0px");
			styles.Add("-webkit-margin-after", "0px");
			// Wrap breaks long words; every other TextWrapping value keeps the text on one line.
			if (textWrapping == TextWrapping.Wrap)
				styles.Add("word-wrap", "break-word");
			else
				styles.Add("white-space", "nowrap");
			// Joins the styles as "key:value" pairs separated by semicolons, e.g.
			// "color:...;font-size:16px;...".
			var sb = new StringBuilder();
			foreach (var kv in styles)
			{
				if (sb.Length != 0)
					sb.Append(';');
				sb.Append(kv.Key + ":" + kv.Value);
			}
			p.SetAttributeValue("style", sb.ToString());
			sw.Add(fo);
			fo.Add(p);
			_svg.Add(sw);
		}

		/// <summary>
		/// The angle is negated, so angle 90 writes rotate(-90,x,y) about center. Unlike
		/// DrawString, y is not shifted by the font size and font-size is written without a unit.
		/// </summary>
		public virtual void DrawStringRotated(string s, _Point pos, _Point center, double angle)
		{
			if (string.IsNullOrEmpty(s))
				return;
			var el = new XElement(xn + "text");
			MeasureString(s);
			el.SetValue(s);
			el.SetAttributeValue("fill", ArgbToHex(_fill));
			el.SetAttributeValue("x", pos.X);
			el.SetAttributeValue("y", pos.Y);
			el.SetAttributeValue("font-size", _fontSize);
			el.SetAttributeValue("font-family", _fontFamily);
			el.SetAttributeValue("transform", string.Format(CultureInfo.InvariantCulture, "rotate({0},{1},{2})", -angle, center.X, center.Y));
			_svg.Add(el);
		}

		public override string ToString()
		{
			return _doc.ToString();
		}

		/// <summary>
		/// The clip is widened by 1 on each side and rounded to whole units. Example: Left 10.3 and
		/// Width 50 give x = 9 and width = 52. Each call adds a new clipPath, and earlier ones stay
		/// in the document. Null clears clipId.
		/// </summary>
		public void SetClipRect(_Rect? clipRect)
		{
			if (clipRect.HasValue)
			{
				var clip = new XElement(xn + "clipPath");
				var rect = new XElement(xn + "rect");
				rect.SetAttributeValue("x", Math.Round(clipRect.Value.Left - 1));
				rect.SetAttributeValue("y", Math.Round(clipRect.Value.Top - 1));
				rect.SetAttributeValue("width", Math.Round(clipRect.Value.Width + 2));
				rect.SetAttributeValue("height", Math.Round(clipRect.Value.Height + 2));
				clip.Add(rect);
				clipId = "clip" + rnd.Next().ToString();
				clip.SetAttributeValue("id", clipId);
				_svg.Add(clip);
			}
			else
				clipId = null;
		}

		/// <summary>
		/// Angles are in radians, measured from the positive x axis. Example: center (100,100),
		/// radius 50, angle 0, sweep π/2 gives p1 (150,100) and p2 (100,150), and the path "M100
		/// 100 L150 100 A50 50 0 0 1 100 150 Z". The large-arc flag is 1 only when sweep is greater
		/// than π.
		/// </summary>
		public void DrawPieSegment(double cx, double cy, double radius, double angle, double sweep)
		{
			var el = new XElement(xn + "path");
			var center = new _Point(Round(cx), Round(cy));
			var p1 = new _Point(Round(cx + Math.Cos(angle) * radius), Round(cy + Math.Sin(angle) * radius));
			var p2 = new _Point(Round(cx + Math.Cos(angle + sweep) * radius), Round(cy + Math.Sin(angle + sweep) * radius));
			radius = Round(radius);
			var largeArc = sweep > Math.PI ? 1 : 0;
			var path = string.Empty;
			// For a full circle the start and end points coincide, and an SVG arc with equal
			// endpoints draws nothing. The endpoint is therefore moved 0.1 down in y, and no line
			// to the center is drawn.
			if (sweep >= Math.PI * 2)
				path = string.Format(CultureInfo.InvariantCulture, "M{0} {1} A{2} {3} 0 {4} 1 {5} {6} Z",
					p1.X, p1.Y, radius, radius, largeArc, p1.X, p1.Y + 0.1);
			else
				path = string.Format(CultureInfo.InvariantCulture, "M{0} {1} L{2} {3} A{4} {5} 0 {6} 1 {7} {8} Z",
					center.X, center.Y, p1.X, p1.Y, radius, radius, largeArc, p2.X, p2.Y);
			el.SetAttributeValue("d", path);
			el.SetAttributeValue("fill", ArgbToHex(_fill));
			el.SetAttributeValue("stroke", ArgbToHex(_stroke));
			el.SetAttributeValue("stroke-width", _strokeThickness);
			if (!string.IsNullOrEmpty(_strokePattern))
				el.SetAttributeValue("stroke-dasharray", _strokePattern);
			SetFillOpacity(el);
			_svg.Add(el);
			_lastElement = el;
		}

		/// <summary>
		/// The path draws the outer arc from p1 to p2, a line in to p4, the inner arc back to p3
		/// with the opposite sweep flag, and then closes.
		/// </summary>
		public void DrawDonutSegment(double cx, double cy, double radius, double innerRadius, double angle, double sweep)
		{
			var el = new XElement(xn + "path");
			var p1 = new _Point(Round(cx + Math.Cos(angle) * radius), Round(cy + Math.Sin(angle) * radius));
			var p2 = new _Point(Round(cx + Math.Cos(angle + sweep) * radius), Round(cy + Math.Sin(angle + sweep) * radius));
			var p3 = new _Point(Round(cx + Math.Cos(angle) * innerRadius), Round(cy + Math.Sin(angle) * innerRadius));
			var p4 = new _Point(Round(cx + Math.Cos(angle + sweep) * innerRadius), Round(cy + Math.Sin(angle + sweep) * innerRadius));
			radius = Round(radius);
			innerRadius = Round(innerRadius);
			var largeArc = sweep > Math.PI ? 1 : 0;
			var path = string.Empty;
			// For a full ring the path has two closed circles: the outer one starting at p1 and
			// the inner one starting at (cx + innerRadius, cy). The inner circle runs in the
			// opposite direction, which leaves a hole under the default nonzero fill rule. Each
			// circle ends 0.1 below its start so the arc is not empty.
			if (sweep >= Math.PI * 2)
			{
				p4 = new _Point(cx + innerRadius, cy);
				path = string.Format(CultureInfo.InvariantCulture, "M{0} {1}  A{2} {3} 0 {4} 1 {5} {6}z M{7} {8}  A{9} {10} 0 {11} 0 {12} {13} Z",
					p1.X, p1.Y, radius, radius, largeArc, p1.X, p1.Y + 0.1, p4.X, p4.Y, innerRadius, innerRadius, largeArc, p4.X, p4.Y + 0.1);
			}
			else
				path = string.Format(CultureInfo.InvariantCulture, "M{0} {1}  A{2} {3} 0 {4} 1 {5} {6} L {7} {8}  A{9} {10} 0 {11} 0 {12} {13} Z",
					p1.X, p1.Y, radius, radius, largeArc, p2.X, p2.Y, p4.X, p4.Y, innerRadius, innerRadius, largeArc, p3.X, p3.Y);
			el.SetAttributeValue("d", path);
			el.SetAttributeValue("fill", ArgbToHex(_fill));
			SetFillOpacity(el);
			el.SetAttributeValue("stroke", ArgbToHex(_stroke));
			el.SetAttributeValue("stroke-width", _strokeThickness);
			if (!string.IsNullOrEmpty(_strokePattern))
				el.SetAttributeValue("stroke-dasharray", _strokePattern);
			_svg.Add(el);
			_lastElement = el;
		}

		/// <summary>
		/// Writes fill-opacity only when GetOpacity reports less than 1 for the current fill;
		/// otherwise SVG's default of fully opaque applies.
		/// </summary>
		protected void SetFillOpacity(XElement el)
		{
			var opacity = GetOpacity(_fill);
			if (opacity < 1)
				el.SetAttributeValue("fill-opacity", opacity);
		}
	}
}
