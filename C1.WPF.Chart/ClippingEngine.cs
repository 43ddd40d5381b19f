/*
 * Clips chart polylines against a rectangle using Cohen–Sutherland style region codes.
 * CreateClippedPolyLines clips each pair of neighbouring points with ClipSegmentCS and joins the
 * surviving pieces into WPF Polylines, starting a new Polyline wherever two pieces don't meet.
 * CScode supplies the region code for a point. The ref overload of ClipSegmentCS runs the same
 * clipping on loose coordinates without building arrays.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;

namespace C1.WPF.Chart
{
  internal class ClippingEngine
  {
    /// <summary>
    /// Arrays with fewer than two points give an empty result, and ys must be at least as long as
    /// xs. A piece continues the current Polyline only when its first point exactly equals that
    /// Polyline's last point. For example, with rect 0..10 on both axes, points (-5,5), (5,5),
    /// (8,8) give pieces (0,5)-(5,5) and (5,5)-(8,8), which join into one Polyline.
    /// </summary>
    public static Polyline[] CreateClippedPolyLines(double[] xs, double[] ys, C1.Chart._Rect r)
    {
      List<Polyline> polys = new List<Polyline>();
      Polyline poly = null;
      int cnt = xs.Length;

      for (int i = 1; i < cnt; i++)
      {
        var ptlist = ClipSegmentCS(r, new C1.Chart._Point[] { new C1.Chart._Point(xs[i - 1], ys[i - 1]), new C1.Chart._Point(xs[i], ys[i]) });
        if (ptlist != null)
        {
          if (poly == null)
          {
            poly = new Polyline();
            poly.Points.Add(new Point(ptlist[0].X, ptlist[0].Y));
            poly.Points.Add(new Point(ptlist[1].X, ptlist[1].Y));
          }
          else
          {
            var lastPt = poly.Points.Last();
            if (lastPt.X != ptlist[0].X || lastPt.Y != ptlist[0].Y)
            {
              polys.Add(poly);
              poly = new Polyline();
              poly.Points.Add(new Point(ptlist[0].X, ptlist[0].Y));
              poly.Points.Add(new Point(ptlist[1].X, ptlist[1].Y));
            }
            else
            {
              poly.Points.Add(new Point(ptlist[1].X, ptlist[1].Y));
            }
          }
        }
      }

      // The last Polyline is added here because the loop stores one only when a gap is found.
      if (poly != null && poly.Points.Count > 0) polys.Add(poly);

      return polys.ToArray();
    }

    /// <summary>
    /// Returns the part of segment pts[0]-pts[1] that lies inside rect as a new two-point array, or
    /// null when none of it is inside; pts itself is not changed.
    /// </summary>
    public static C1.Chart._Point[] ClipSegmentCS(C1.Chart._Rect rect, C1.Chart._Point[] pts)
    {
      int X1code, X2code, tmp;
      double x_inv = 0, y_inv = 0; // = a_b_y/a_b_x, x_inv = a_b_x/a_b_y, 
      double t;
      var bAccept = false;
      var pt1 = new C1.Chart._Point(pts[0].X, pts[0].Y);
      var pt2 = new C1.Chart._Point(pts[1].X, pts[1].Y);
      X1code = CScode(rect, pt1.X, pt1.Y);
      X2code = CScode(rect, pt2.X, pt2.Y);
      var a_b_x = (pt2.X - pt1.X);
      var a_b_y = (pt2.Y - pt1.Y);
      // y_inv is the slope dy/dx used when moving a point onto a vertical edge, and x_inv is the
      // inverse slope used for horizontal edges; each stays 0 when its divisor is 0. A zero-length
      // segment is accepted only if its single point is inside.
      if (a_b_x != 0)
        y_inv = (a_b_y) / (a_b_x);
      else
      {
        if(a_b_y == 0)
        {
          if (X1code == 0 && X2code == 0)
          {
            return new[] { new C1.Chart._Point(pt1.X, pt1.Y), new C1.Chart._Point(pt2.X, pt2.Y) };
          }
          else
            return null;
        }
      }
      if (a_b_y != 0)
        x_inv = a_b_x / a_b_y;
      var iterations = 4; // while (true) substitution
      do
      {
        // A shared bit means both points lie outside on the same side, so the segment cannot cross
        // the rectangle.
        if ((X1code & X2code) > 0)
        {
          break;
        }

        if (X1code == 0 && X2code == 0)
        {
          bAccept = true;
          break;
        }

        if (X1code == 0)
        { // set x1, y1 - outer, x2, y2 - inner point
          tmp = X1code;
          X1code = X2code;
          X2code = tmp;

          t = pt1.X; pt1.X = pt2.X; pt2.X = t;
          t = pt1.Y; pt1.Y = pt2.Y; pt2.Y = t;
        }

        // clipped with left bound
        if ((X1code & 1) > 0)
        {
          // Each pass moves the outer point along the segment's line onto one edge; e.g. with rect
          // Left 0 and segment (-5,0)-(5,10), y_inv is 1, so pt1 becomes (0,5).
          pt1.Y += y_inv * (rect.Left - pt1.X);
          pt1.X = rect.Left;
        }
        // clipped with right bound
        else if ((X1code & 2) > 0)
        {
          pt1.Y += y_inv * (rect.Right - pt1.X);
          pt1.X = rect.Right;
        }
        // clipped with bottom bound
        else if ((X1code & 4) > 0)
        {
          {
            pt1.X += x_inv * (rect.Bottom - pt1.Y);
            pt1.Y = rect.Bottom;
          }
        }
        // clipped with top bound
        else if ((X1code & 8) > 0)
        {
          pt1.X += x_inv * (rect.Top - pt1.Y);
          pt1.Y = rect.Top;
        }


        // The moved point is coded again, since landing on one edge can still leave it outside
        // another. Starting at 4 and testing after the decrement allows at most five passes, and a
        // segment not accepted by then gives null.
        X1code = CScode(rect, pt1.X, pt1.Y);

      } while (--iterations >= 0);

      if (bAccept)
      {
        return new C1.Chart._Point[] { new C1.Chart._Point(pt1.X, pt1.Y), new C1.Chart._Point(pt2.X, pt2.Y) };
      }
      else
        return null;
    }

    /// <summary>
    /// Region code bits: 1 left of Left, 2 right of Right, 4 beyond Bottom (greater y), 8 beyond
    /// Top (smaller y). Points on an edge count as inside, and 0 means inside. Example: (-1, 20)
    /// with rect 0..10 gives 1 + 4 = 5.
    /// </summary>
    static int CScode(C1.Chart._Rect rect, double x, double y)
    {
      var n = 0;
      if (x < rect.Left)
        n++;
      else if (x > rect.Right)
        n += 2;

      if (y > rect.Bottom)
        n += 4;
      else if (y < rect.Top)
        n += 8;

      return n;
    }

    /// <summary>
    /// Same clipping as the array overload, but on four coordinates; they are overwritten with the
    /// clipped endpoints only when it returns true and are left as passed when it returns false.
    /// </summary>
    public static bool ClipSegmentCS(C1.Chart._Rect rect, ref double x1, ref double y1, ref double x2, ref double y2)
    {
      int X1code, X2code, tmp;
      double x_inv = 0, y_inv = 0; // = a_b_y/a_b_x, x_inv = a_b_x/a_b_y, 
      double t;
      var bAccept = false;
      var pt1x = x1;
      var pt1y = y1;
      var pt2x = x2;
      var pt2y = y2;
      X1code = CScode(rect, pt1x, pt1y);
      X2code = CScode(rect, pt2x, pt2y);
      var a_b_x = (pt2x - pt1x);
      var a_b_y = (pt2y - pt1y);
      if (a_b_x != 0)
        y_inv = (a_b_y) / (a_b_x);
      else
      {
        if (a_b_y == 0)
        {
          if (X1code == 0 && X2code == 0)
          {
            x1 = pt1x;
            y1 = pt1y;
            x2 = pt2x;
            y2 = pt2y;
            return true;
          }
          return false;
        }
      }
      if (a_b_y != 0)
        x_inv = a_b_x / a_b_y;
      var iterations = 4; // while (true) substitution
      do
      {
        if ((X1code & X2code) > 0)
        {
          break;
        }

        if (X1code == 0 && X2code == 0)
        {
          bAccept = true;
          break;
        }

        if (X1code == 0)
        { // set x1, y1 - outer, x2, y2 - inner point
          tmp = X1code;
          X1code = X2code;
          X2code = tmp;

          t = pt1x; pt1x = pt2x; pt2x = t;
          t = pt1y; pt1y = pt2y; pt2y = t;
        }

        // clipped with left bound
        if ((X1code & 1) > 0)
        {
          pt1y += y_inv * (rect.Left - pt1x);
          pt1x = rect.Left;
        }
        // clipped with right bound
        else
          if ((X1code & 2) > 0)
          {
            pt1y += y_inv * (rect.Right - pt1x);
            pt1x = rect.Right;
          }
          else
            // clipped with bottom bound
            if ((X1code & 4) > 0)
            {
              {
                pt1x += x_inv * (rect.Bottom - pt1y);
                pt1y = rect.Bottom;
              }
            }
            else
              // clipped with top bound
              if ((X1code & 8) > 0)
              {
                pt1x += x_inv * (rect.Top - pt1y);
                pt1y = rect.Top;
              }
        X1code = CScode(rect, pt1x, pt1y);
      } while (--iterations >= 0);

      if (bAccept)
      {
        x1 = pt1x;
        y1 = pt1y;
        x2 = pt2x;
        y2 = pt2y;
        return true;
      }
      else
        return false;
    }
  }
}
