/*
 * Draws chart primitives onto a WPF Canvas by turning each call into a new shape, text or image
 * element added to the current canvas. Setter calls for stroke, fill, dash pattern, thickness,
 * font and clip change state held in fields, and draw calls read that state, so callers set the
 * style before drawing. A canvas must be assigned through SetCanvas before any draw call. Where
 * clipping is applied, it is done either by a Clip geometry shifted into each element's local
 * coordinates or, for polylines, by cutting the lines geometrically with ClippingEngine. Text is
 * measured with one shared, reused TextBlock.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Image = System.Windows.Controls.Image;

namespace C1.WPF.Chart
{
  internal class CanvasRenderEngine : RenderHelper, C1.Chart.IRenderEngine2
  {
    /// <summary>
    /// Clears the new canvas's children before switching to it, so drawing starts from an empty
    /// surface; the previous canvas keeps its elements.
    /// </summary>
    public override void SetCanvas(Canvas cnv)
    {
      cnv.Children.Clear();
      _cnv = cnv;
    }

    /// <summary>
    /// Switches to another canvas, clearing it only when asked, and returns the one used before so
    /// a caller can draw into a temporary canvas and then switch back.
    /// </summary>
    public Canvas SetCanvas(Canvas cnv, bool clear)
    {
      var old = _cnv;
      if (clear) cnv.Children.Clear();
      _cnv = cnv;
      return old;
    }

    /// <summary>
    /// The packed int colour is turned into a Color by the FromArgb extension and wrapped in a new
    /// solid brush.
    /// </summary>
    public void SetStroke(int color)
    {
      _stroke = new SolidColorBrush(color.FromArgb());
    }

    /// <summary>
    /// Returns a faded copy of a brush or colour without changing the argument. A SolidColorBrush
    /// gets a new brush with the same colour and the given Opacity; an int has its alpha scaled,
    /// e.g. alpha 200 with opacity 0.5 becomes 100, the cast dropping any fraction. Any other value
    /// comes back unchanged.
    /// </summary>
    public object SetOpacity(object brush, double opacity)
    {
      var br = brush as SolidColorBrush;
      if (br != null)
      {
        var cbr = new SolidColorBrush();
        cbr.Color = br.Color;
        cbr.Opacity = opacity;
        brush = cbr;
      } else if (brush is int)
      {
        var clr = ((int)brush).FromArgb();
        clr.A = (byte) (clr.A*opacity);
        brush = clr.ToArgb();
      }

      return brush;
    }

    /// <summary>
    /// An int is routed to the int overload; a value that is neither int nor Brush leaves the
    /// stroke null.
    /// </summary>
    public void SetStroke(object color)
    {
      if (color is int)
        SetStroke((int)color);
      else
        _stroke = color as Brush;
    }

    /// <summary>
    /// The array is copied into a new DoubleCollection, so later changes to the caller's array
    /// don't affect drawing; null turns dashing off for the following shapes.
    /// </summary>
    public void SetStrokePattern(double[] pattern)
    {
      if(pattern != null)
      {
        _strokePattern = new DoubleCollection();
        foreach(var d in pattern)
          _strokePattern.Add(d);
      }
      else
      {
        _strokePattern = null;
      }
    }

    /// <summary>
    /// As with SetStroke, an int becomes a solid brush and a non-brush value sets the fill to null,
    /// which leaves polygons, rectangles, ellipses and pie or donut segments unfilled.
    /// </summary>
    public void SetFill(object color)
    {
      if (color is int)
        SetFill((int)color);
      else
        _fill = color as Brush;
    }

    /// <summary>
    /// Anything other than an XamlFont sets the font to null, which makes UpdateFont reset text to
    /// default font values.
    /// </summary>
    public void SetFont(object font)
    {
      _font = font as XamlFont;
    }
    public void SetStrokeThickness(double thickness)
    {
      _thickness = thickness;
    }

    public void SetFill(int color)
    {
      _fill = new SolidColorBrush(color.FromArgb());
    }

    public void DrawLine(double x1, double y1, double x2, double y2)
    {
      // Line coordinates are canvas coordinates because the Line is not offset, so the clip
      // rectangle is used unchanged.
      var line = new Line { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, StrokeThickness = _thickness, Stroke = _stroke };
      if(_strokePattern != null)
        line.StrokeDashArray = GetStrokePattern();
      if(_clip != null)
        line.Clip = new RectangleGeometry { Rect = _clip.Rect };
      _cnv.Children.Add(line);
    }

    public void DrawLines(double[] xs, double[] ys)
    {
      // With custom clipping the points are cut against the clip rectangle and each visible run
      // becomes its own Polyline, so no Clip geometry is needed; CUSTOM_CLIPPING is initialised
      // true, so this branch runs whenever a clip is set.
      if (CUSTOM_CLIPPING && _clip != null)
      {
        var r = _clip.Rect;
        var plines = ClippingEngine.CreateClippedPolyLines(xs, ys, new C1.Chart._Rect(r.X, r.Y, r.Width, r.Height));
        foreach (var poly in plines)
        {
          poly.StrokeThickness = _thickness;
          poly.Stroke = _stroke;
          if (_strokePattern != null)
            poly.StrokeDashArray = GetStrokePattern();
          _cnv.Children.Add(poly);
        }
      }
      else
      {
        // Without a clip the whole line is one Polyline; xs and ys are read pairwise, so ys must
        // be at least as long as xs.
        var pts = new PointCollection();
        int count = xs.Length;
        for (int i = 0; i < count; i++)
          pts.Add(new Point(xs[i], ys[i]));
        var poly = new Polyline { StrokeThickness = _thickness, Stroke = _stroke };
        if(_strokePattern != null)
          poly.StrokeDashArray = GetStrokePattern();
        poly.Points = pts;
        if (_clip != null)
          poly.Clip = new RectangleGeometry { Rect = _clip.Rect };
        _cnv.Children.Add(poly);
      }
    }

    public void DrawPolygon(double[] xs, double[] ys)
    {
      var pts = new PointCollection();
      int count = xs.Length;
      for (int i = 0; i < count; i++)
        pts.Add(new Point(xs[i], ys[i]));
      // The Polygon closes the outline itself and uses the current fill; like lines, it is clipped
      // in canvas coordinates.
      var poly = new Polygon { StrokeThickness = _thickness, Stroke = _stroke, Fill = _fill };
      if(_strokePattern != null)
        poly.StrokeDashArray = GetStrokePattern();
      poly.Points = pts;
      if (_clip != null)
        poly.Clip = new RectangleGeometry { Rect = _clip.Rect };
      _cnv.Children.Add(poly);
    }


    public void DrawImage(object source, double x, double y, double w, double h)
    {
      var img = new Image { Width = w, Height = h };
      Canvas.SetLeft(img, x);
      Canvas.SetTop(img, y);
      // An ImageSource is used directly, a Stream is decoded into a BitmapImage, and any other
      // source leaves the Image empty.
      if (source is System.Windows.Media.ImageSource)
      {
        img.Source = source as System.Windows.Media.ImageSource;
      }
      else if (source is System.IO.Stream)
      {
        // OnLoad makes BitmapImage read the whole stream during EndInit, which is why the stream
        // can be disposed when this block ends; the caller's stream is disposed by this call.
        using (var stream = source as System.IO.Stream)
        {
          var bi = new System.Windows.Media.Imaging.BitmapImage();
          bi.BeginInit();
          bi.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
          bi.StreamSource = stream;
          bi.EndInit();
          img.Source = bi;
        }
      }
      // The Image is placed with Canvas.Left and Top, and Clip is in the element's own
      // coordinates, so the clip rectangle is shifted by -x, -y; e.g. clip Left 50 with x 80 gives
      // a local Left of -30.
      if (_clip != null)
      img.Clip = new RectangleGeometry { Rect = new Rect(_clip.Rect.Left -  x, _clip.Rect.Top - y, _clip.Rect.Width, _clip.Rect.Height) };
      _cnv.Children.Add(img);
    }

    public void DrawRect(double x, double y, double w, double h)
    {
      // Negative sizes draw nothing, since WPF does not accept a negative Width or Height.
      if (w < 0 || h < 0) return;
      var rect = new Rectangle { Width = w, Height = h, StrokeThickness = _thickness, Stroke = _stroke };
      if(_fill != null)
        rect.Fill = _fill;
      if (_strokePattern != null)
        rect.StrokeDashArray = GetStrokePattern();
      Canvas.SetLeft(rect, x);
      Canvas.SetTop(rect, y);
      if (_clip != null)
        rect.Clip = new RectangleGeometry { Rect = new Rect(_clip.Rect.Left - x, _clip.Rect.Top - y, _clip.Rect.Width, _clip.Rect.Height) };
      _cnv.Children.Add(rect);
    }

    public void DrawEllipse(double cx, double cy, double rx, double ry)
    {
      var el = new Ellipse { Width = rx * 2, Height = ry * 2, Stroke = _stroke, StrokeThickness = _thickness };
      if (_strokePattern != null)
        el.StrokeDashArray = GetStrokePattern();
      if(_fill != null)
        el.Fill = _fill;
      // The ellipse's top-left corner sits at (cx - rx, cy - ry), so the clip is shifted by that
      // corner; e.g. cx 100 and rx 20 put the element at 80, and clip Left 50 becomes local -30.
      if (_clip != null)
        el.Clip = new RectangleGeometry { Rect = new Rect(_clip.Rect.Left - cx + rx, _clip.Rect.Top - cy + ry, _clip.Rect.Width, _clip.Rect.Height) };
      Canvas.SetLeft(el, cx - rx);
      Canvas.SetTop(el, cy - ry);
      _cnv.Children.Add(el);
    }

    /// <summary>
    /// Selects geometric clipping in DrawLines; initialised true.
    /// </summary>
    private bool CUSTOM_CLIPPING = true;

    /// <summary>
    /// Used only by MeasureString and never added to a canvas, so its settings carry over from one
    /// measurement to the next.
    /// </summary>
    private TextBlock _tb = new TextBlock();
    private Canvas _cnv;
    /// <summary>
    /// Fill starts as solid black, so shapes and text are black until SetFill is called.
    /// </summary>
    private Brush _fill = new SolidColorBrush(Colors.Black);
    private Brush _stroke;
    private DoubleCollection _strokePattern;
    private double _thickness = 1;
    private XamlFont _font;
    /// <summary>
    /// Current clip in canvas coordinates, or null when clipping is off; set by SetClipRect.
    /// </summary>
    private RectangleGeometry _clip;
    /// <summary>
    /// Measures against an unlimited size, giving the text's natural size in the current font; the
    /// Wrap setting the other overload leaves on _tb has no width to wrap against here.
    /// </summary>
    public C1.Chart._Size MeasureString(string s)
    {
      UpdateFont(_tb);
      _tb.Text = s;
      _tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
      return new C1.Chart._Size(_tb.DesiredSize.Width, _tb.DesiredSize.Height); 
    }
    /// <summary>
    /// Wraps within layoutSize.Width, so the returned height grows with the number of wrapped
    /// lines; the Wrap setting stays on the shared TextBlock afterwards.
    /// </summary>
    public C1.Chart._Size MeasureString(string s, C1.Chart._Size layoutSize)
    {
      UpdateFont(_tb);
      _tb.TextWrapping = TextWrapping.Wrap;
      _tb.Text = s;
      _tb.Measure(new Size(layoutSize.Width, layoutSize.Height));
      return new C1.Chart._Size(_tb.DesiredSize.Width, _tb.DesiredSize.Height);

    }
    /// <summary>
    /// Copies the current font onto a TextBlock. A null family or a size of 0 counts as unset and
    /// clears that property to its default, while style, weight and stretch are always copied. With
    /// no font every property is cleared, so a reused TextBlock does not keep an earlier font.
    /// </summary>
    private void UpdateFont(TextBlock tb)
    {
      if (_font != null)
      {
        if (_font.FontFamily != null)
          tb.FontFamily = _font.FontFamily;
        else
          tb.ClearValue(TextBlock.FontFamilyProperty);

        if (_font.FontSize != 0)
          tb.FontSize = _font.FontSize;
        else
          tb.ClearValue(TextBlock.FontSizeProperty);

        tb.FontStyle = _font.FontStyle;
        tb.FontWeight = _font.FontWeight;
        tb.FontStretch = _font.FontStretch;
      }
      else
      {
        tb.ClearValue(TextBlock.FontFamilyProperty);
        tb.ClearValue(TextBlock.FontSizeProperty);
        tb.ClearValue(TextBlock.FontStyleProperty);
        tb.ClearValue(TextBlock.FontWeightProperty);
        tb.ClearValue(TextBlock.FontStretchProperty);
      }
    }

    private DoubleCollection GetStrokePattern()
    {
      return _strokePattern;
    }

    public void DrawString(string s, C1.Chart._Point pos)
    {
      // Text is painted with the fill brush, not the stroke, with its top-left corner at pos.
      var tb = new TextBlock { Text = s, Foreground = _fill, Margin = new Thickness(0) };
      UpdateFont(tb);
      Canvas.SetLeft(tb, pos.X);
      Canvas.SetTop(tb, pos.Y);
      if (_clip != null)
        tb.Clip = new RectangleGeometry { Rect = new Rect(_clip.Rect.Left - pos.X, _clip.Rect.Top - pos.Y, _clip.Rect.Width, _clip.Rect.Height) };
      _cnv.Children.Add(tb);
    }

    public void DrawString(string s, C1.Chart._Rect area, C1.Chart.TextWrapping textWrapping = C1.Chart.TextWrapping.None)
    {
      // Width is fixed to the area's width but the height is not, so text can extend below the
      // area; Truncate maps to NoWrap, the same as None.
      var tb = new TextBlock { Text = s, Foreground = _fill, Margin = new Thickness(0), Width = area.Width };
      switch (textWrapping)
      {
        case C1.Chart.TextWrapping.None: tb.TextWrapping = TextWrapping.NoWrap; break;
        case C1.Chart.TextWrapping.Wrap: tb.TextWrapping = TextWrapping.Wrap; break;
        case C1.Chart.TextWrapping.Truncate: tb.TextWrapping = TextWrapping.NoWrap; break;
      }
      UpdateFont(tb);
      Canvas.SetLeft(tb, area.Left);
      Canvas.SetTop(tb, area.Top);
      if (_clip != null)
        tb.Clip = new RectangleGeometry { Rect = new Rect(_clip.Rect.Left - area.Left, _clip.Rect.Top - area.Top, _clip.Rect.Width, _clip.Rect.Height) };
      _cnv.Children.Add(tb);
    }

    public void DrawStringRotated(string s, C1.Chart._Point pos, C1.Chart._Point center, double angle)
    {
      var tb = new TextBlock { Text = s, Foreground = _fill };
      UpdateFont(tb);
      // The element's top is placed at pos.Y minus the text height, so pos marks the bottom-left
      // of the unrotated text. RotateAt gets the centre in the element's local coordinates, i.e.
      // center minus the element's top-left (pos.X, pos.Y - height), which is why sz.Height is
      // added to the Y offset.
      var sz = MeasureString(s);
      var mtx = C1.Chart.MathUtils.RotateAt(center.X - pos.X, center.Y - pos.Y + sz.Height, -angle); 
      tb.RenderTransform = new MatrixTransform { Matrix = mtx };
      var x = pos.X;
      var y = pos.Y - sz.Height;
      // Clip lies in the element's local space before its RenderTransform, so the clip rectangle
      // is rotated by the opposite angle around the same point to stay aligned with the canvas
      // clip once the text is rotated.
      if(_clip != null)
      {
        var mtxc = C1.Chart.MathUtils.RotateAt(center.X - pos.X, center.Y - pos.Y + sz.Height, angle);
        var geometry = new RectangleGeometry { Rect = new Rect(_clip.Rect.X - x, _clip.Rect.Y - y, _clip.Rect.Width, _clip.Rect.Height)}; 
        geometry.Transform = new MatrixTransform { Matrix = mtxc };
        tb.Clip = geometry;
      }
      Canvas.SetLeft(tb, pos.X);
      Canvas.SetTop(tb, pos.Y - sz.Height);
      _cnv.Children.Add(tb);
    }

    public void DrawUIElement(UIElement element, double x, double y)
    {
      // When clipping is on, any Clip already on the caller's element is replaced; without a clip,
      // the element's own Clip is left alone.
      if (_clip != null)
        element.Clip = new RectangleGeometry { Rect = new Rect(_clip.Rect.X - x, _clip.Rect.Y - y, _clip.Rect.Width, _clip.Rect.Height) };
      Canvas.SetLeft(element, x);
      Canvas.SetTop(element, y);
      _cnv.Children.Add(element);
    }

    public void SetClipRect(C1.Chart._Rect? rect)
    {
      // A null rectangle, or one with zero or negative width or height, turns clipping off for
      // every later draw call.
      if (rect != null && rect.Value.Width > 0 && rect.Value.Height > 0)
        _clip = new RectangleGeometry { Rect = new Rect(rect.Value.Left, rect.Value.Top, rect.Value.Width, rect.Value.Height) };
      else _clip = null;
    }

    public void DrawPieSegment(double cx, double cy, double radius, double angle, double sweep)
    {
      // A zero or negative radius draws nothing.
      if (radius <= 0) return;
      double rx = radius, ry = radius;
      Point center = new Point(cx, cy);
      // An exact full turn is shortened by 0.001 radians, since an arc whose end point equals its
      // start point draws nothing. A full pie then starts on the rim at p1 and skips both radial
      // lines, giving a closed disc instead of a wedge with a seam to the centre.
      var fullPie = (sweep == (System.Math.PI * 2));
      if (fullPie) sweep = System.Math.PI * 2 - 0.001;
      double ang1 = angle;
      double ang2 = angle + sweep;
      var cos1 = System.Math.Cos(ang1);
      var sin1 = System.Math.Sin(ang1);
      var cos2 = System.Math.Cos(ang2);
      var sin2 = System.Math.Sin(ang2);
      // Angles are in radians from the positive x axis, and with y pointing down, growing angles
      // move clockwise on screen; e.g. centre (0,0), radius 10, angle 0 and sweep π/2 give p1
      // (10,0) and p2 (0,10).
      Point p1 = new Point(center.X + rx * cos1, center.Y + ry * sin1);
      Point p2 = new Point(center.X + rx * cos2, center.Y + ry * sin2);

      PathFigure pFig = new PathFigure();
      pFig.StartPoint = center;
      pFig.IsClosed = true;
      pFig.Segments = new PathSegmentCollection();

      LineSegment line1 = new LineSegment();
      line1.Point = p1;

      ArcSegment arc = new ArcSegment();
      arc.Point = p2;
      pFig.IsFilled = true;
      arc.Size = new Size(rx, ry);
      // IsLargeArc must be set for sweeps over half a circle, or the shorter arc between p1 and p2
      // would be drawn.
      arc.IsLargeArc = sweep > System.Math.PI;
      arc.SweepDirection = System.Windows.Media.SweepDirection.Clockwise;

      LineSegment line2 = new LineSegment();
      line2.Point = center;

      if (!fullPie) pFig.Segments.Add(line1); else pFig.StartPoint = p1;
      pFig.Segments.Add(arc);
      if (!fullPie) pFig.Segments.Add(line2);

      PathGeometry pGeo = new PathGeometry();
      pGeo.Figures.Add(pFig);

      Path path = new Path { Stroke = _stroke, StrokeThickness = _thickness };
      path.Data = pGeo;
      if (_fill != null) path.Fill = _fill;
      if(_strokePattern != null)
        path.StrokeDashArray = GetStrokePattern();
      _cnv.Children.Add(path);
    }

    public void DrawDonutSegment(double cx, double cy, double radius, double innerRadius, double angle, double sweep)
    {
      if (radius <= 0) return;
      // A negative inner radius is clamped to 0, which gives a pie-shaped segment.
      if (innerRadius < 0) innerRadius = 0;
      var center = new Point(cx, cy);
      var rx = radius;
      var ry = radius;
      var rxi = innerRadius;
      var ryi = innerRadius;
      // As in DrawPieSegment, a full turn is shortened by 0.001 radians so the arcs have distinct
      // end points; unlike the pie, the radial lines are kept.
      var fullDonut = (sweep == (System.Math.PI * 2));
      if (fullDonut) sweep = System.Math.PI * 2 - 0.001;

      var ang1 = angle;
      var ang2 = angle + sweep;
      var cos1 = System.Math.Cos(ang1);
      var sin1 = System.Math.Sin(ang1);
      var cos2 = System.Math.Cos(ang2);
      var sin2 = System.Math.Sin(ang2);

      var p1 = new Point(center.X + rx * cos1, center.Y + ry * sin1);
      var p2 = new Point(center.X + rx * cos2, center.Y + ry * sin2);
      // ip1 lies on the inner circle at the end angle and ip2 at the start angle, because the
      // outline runs out along the start edge, clockwise round the outer arc, in along the end
      // edge and counterclockwise back along the inner arc to ip2.
      var ip1 = new Point(center.X + rxi * cos2, center.Y + ryi * sin2);
      var ip2 = new Point(center.X + rxi * cos1, center.Y + ryi * sin1);

      var pFig = new PathFigure();
      pFig.StartPoint = ip2;
      pFig.IsClosed = true;
      pFig.Segments = new PathSegmentCollection();

      var line1 = new LineSegment { Point = p1 };

      ArcSegment arc1 = new ArcSegment();
      arc1.Point = p2;
      pFig.IsFilled = true;
      arc1.Size = new Size(rx, ry);
      arc1.IsLargeArc = sweep > System.Math.PI;
      arc1.SweepDirection = System.Windows.Media.SweepDirection.Clockwise;

      var line2 = new LineSegment { Point = ip1 };

      ArcSegment arc2 = new ArcSegment();
      arc2.Point = ip2;
      arc2.Size = new Size(rxi, ryi);
      arc2.IsLargeArc = sweep > System.Math.PI;
      arc2.SweepDirection = System.Windows.Media.SweepDirection.Counterclockwise;

      pFig.Segments.Add(line1);
      pFig.Segments.Add(arc1);
      pFig.Segments.Add(line2);
      pFig.Segments.Add(arc2);

      PathGeometry pGeo = new PathGeometry();
      pGeo.Figures.Add(pFig);

      Path path = new Path { Stroke = _stroke, StrokeThickness = _thickness };
      path.Data = pGeo;
      if (_fill != null) path.Fill = _fill;
      if (_strokePattern != null)
        path.StrokeDashArray = GetStrokePattern();
      if (_clip != null)
      {
        path.Clip = new RectangleGeometry { Rect = _clip.Rect };
      }
      _cnv.Children.Add(path);
    }
  }
}
