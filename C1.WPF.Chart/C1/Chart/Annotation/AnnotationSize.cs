/*
 * Decides whether a point lies on or near a drawn annotation, using the shape's bounds and point
 * list plus a tolerance, minDist. HitTest picks a test by the annotation's interface: an ellipse
 * or circle equation, polygon containment then edge proximity, a band around a line, or the bounds
 * grown by minDist for any other kind. Bounds and Points must be filled in before HitTest runs,
 * since a polygon or line without the expected points never hits.
 */
using System;
using System.Windows;

namespace C1.Chart.Annotation
{
	internal class AnnotationSize
	{
		public IAnnotationBase Annotation;
		public _Rect ShapeBoundsRectangle = new _Rect();
		/// <summary>
		/// Polygon vertices in order, or for lines two endpoints followed by an entry holding
		/// offsets.
		/// </summary>
		public _Point[] Points;

		public bool HitTest(_Point pt, int minDist)
		{
			// Hit test for visible annotation elements (lines, ellipse, polygon etc).
			if (this.Annotation is IEllipse)
			{
				// Ellipse equation with both semi-axes widened by minDist: a point Width/2 +
				// minDist right of centre gives exactly 1 and still hits.
				return Math.Pow(pt.X - this.ShapeBoundsRectangle.Left - this.ShapeBoundsRectangle.Width / 2, 2) / Math.Pow((this.Annotation as IEllipse).Width / 2 + minDist, 2)
						+ Math.Pow(pt.Y - this.ShapeBoundsRectangle.Top - this.ShapeBoundsRectangle.Height / 2, 2) / Math.Pow((this.Annotation as IEllipse).Height / 2 + minDist, 2) <= 1;
			}
			else if (this.Annotation is ICircle)
			{
				return Math.Pow(pt.X - this.ShapeBoundsRectangle.Left - this.ShapeBoundsRectangle.Width / 2, 2) + Math.Pow(pt.Y - this.ShapeBoundsRectangle.Top - this.ShapeBoundsRectangle.Width / 2, 2) <=
					Math.Pow((this.Annotation as ICircle).Radius + minDist, 2);
			}
			else if (this.Annotation is IPolygon)
			{
				if (this.Points != null && this.Points.Length > 2)
				{
					// Check if point is in polygon 
					if (IsPointInPolygon(this.Points, pt, minDist))
						return true;
					// Check near lines
					var lenght = this.Points.Length;

					for (int i = 0; i <= lenght - 1; i++)
					{
						var start = this.Points[i];
						// The last edge wraps back to the first vertex, closing the polygon.
						var end = i < lenght - 1 ? this.Points[i + 1] : this.Points[0];

						if (this.LineHitTest(start, end, pt, minDist))
							return true;
					}

					return false;
				}
			}
			else if (this.Annotation is ILine)
			{
				if (this.Points != null && this.Points.Length == 3)
				{
					// The third point is not a vertex: its values widen the band tested for
					// inclined lines, and its Y trims the bounds for horizontal and vertical
					// lines.
					var interceptHalfWidth = this.Points[2].X;
					var interceptHalfHeight = this.Points[2].Y;

					if (this.Points[0].Y == this.Points[1].Y)
					{
						// Horizontal lines
						var r = new _Rect(this.ShapeBoundsRectangle.Left,
							this.ShapeBoundsRectangle.Top, this.ShapeBoundsRectangle.Width, this.ShapeBoundsRectangle.Height);
						r.Height -= interceptHalfHeight;
						return r.Contains(pt.X, pt.Y);
					}
					else if (this.Points[0].X == this.Points[1].X)
					{
						// Vertical lines
						var r = new _Rect(this.ShapeBoundsRectangle.Left,
							this.ShapeBoundsRectangle.Top, this.ShapeBoundsRectangle.Width, this.ShapeBoundsRectangle.Height);
						r.Left += interceptHalfHeight;
						r.Width -= interceptHalfHeight;
						return r.Contains(pt.X, pt.Y);
					}
					else
					{
						// Inclined lines 
						return -pt.X * (this.Points[0].Y - this.Points[1].Y) / (this.Points[1].X - this.Points[0].X) -
							(this.Points[0].X * this.Points[1].Y - this.Points[1].X * this.Points[0].Y) / (this.Points[1].X - this.Points[0].X)
						   - (minDist + interceptHalfWidth / 2 + interceptHalfHeight) < pt.Y &&
						   pt.Y < -pt.X * (this.Points[0].Y - this.Points[1].Y) / (this.Points[1].X - this.Points[0].X) -
						   (this.Points[0].X * this.Points[1].Y - this.Points[1].X * this.Points[0].Y) / (this.Points[1].X - this.Points[0].X) + (minDist + interceptHalfWidth / 2);
					}
				}
			}
			else
				// Other cases
				return this.IncreasedRectangleContains(pt, minDist);

			return false;
		}

		private bool LineHitTest(_Point start, _Point end, _Point pt, int minDist)
		{
			// Ordering the endpoints by X lets the range check below treat start.X as the minimum.
			if (start.X > end.X)
			{
				var x = end;
				end = start;
				start = x;
			}

			var k = (start.Y - end.Y) / (start.X - end.X);
			var b = start.Y - k * start.X;

			// A point hits when it lies within minDist vertically of the edge and inside its X
			// span; for (0,0) to (10,10), k is 1 and b is 0, so (5,7) with minDist 3 hits because
			// 2 < 7 < 8.
			return k * pt.X + b - minDist < pt.Y && pt.Y < k * pt.X + b + minDist &&
				 pt.X >= start.X &&
				 pt.X <= end.X;
		}

		public bool IncreasedRectangleContains(_Point pt, int minDist)
		{
			return this.ShapeBoundsRectangle.Left - minDist <= pt.X && this.ShapeBoundsRectangle.Left + this.ShapeBoundsRectangle.Width + minDist >= pt.X &&
			   this.ShapeBoundsRectangle.Top - minDist <= pt.Y && this.ShapeBoundsRectangle.Top + this.ShapeBoundsRectangle.Height + minDist >= pt.Y;
		}

		static bool IsPointInPolygon(_Point[] points, _Point testPoint, int minDist = 0)
		{
			bool result = false;
			int count = points.Length;
			// j trails i, so the first edge tested joins the last vertex to the first.
			int j = count - 1;
			for (int i = 0; i < count; i++)
			{
				if (points[i].Y < testPoint.Y && points[j].Y >= testPoint.Y ||
					points[j].Y < testPoint.Y && points[i].Y >= testPoint.Y)
				{
					// The straddle test above makes the two Y values differ, so this never divides
					// by zero; each crossing left of the point flips the parity, and an odd count
					// means inside.
					if (points[i].X + (testPoint.Y - points[i].Y) /
						(points[j].Y - points[i].Y) * (points[j].X - points[i].X) < testPoint.X)
					{
						result = !result;
					}
				}

				j = i;
			}

			return result;
		}
	}
}
