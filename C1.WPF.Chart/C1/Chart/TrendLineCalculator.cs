/*
 * Fits a trend line to a data series and caches its sampled points in XVals and YVals, and the fit
 * coefficients in Coeffs. Calculate does the work once. Changing FitType, Order, SampleCount, MinX
 * or MaxX clears the cache and raises PropertyChanged. Min, max and average fit types give a
 * two-point segment from CalculateSimple. The other types are solved by LeastSquaresMethod and
 * then sampled evenly across the x range.
 */
namespace C1.Chart
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;

	internal class TrendLineCalculator : INotifyPropertyChanged
	{
		FitType _fitType = FitType.Linear;
		int _order = 2;
		int _sampleCount = 200;
		double[] _xvals = null;
		double[] _yvals = null;
		double[] _coeffs = null;
		/// <summary>
		/// NaN means the sampled range comes from the data's own x extent.
		/// </summary>
		double _minx = double.NaN;
		double _maxx = double.NaN;

		public TrendLineCalculator()
		{
		}
		public FitType FitType
		{
			get { return _fitType; }
			set 
			{
				if (_fitType != value)
				{
					_fitType = value;
					ClearCache();
					OnPropertyChanged("FitType");
				}
			}
		}
		public int Order
		{
			get { return _order; }
			set 
			{
				if (_order != value)
				{
					_order = value;
					ClearCache();
					OnPropertyChanged("Order");
				}
			}
		}
		public int SampleCount
		{
			get { return _sampleCount; }
			set 
			{
				if (_sampleCount != value)
				{
					_sampleCount = value;
					ClearCache();
					OnPropertyChanged("SampleCount"); 
				}
			}
		}
		public double MinX
		{
			get { return _minx; }
			set 
			{
				if (_minx != value)
				{
					_minx = value;
					ClearCache();
					OnPropertyChanged("MinX"); 
				}
			}
		}
		public double MaxX
		{
			get { return _maxx; }
			set 
			{
				if (_maxx != value)
				{
					_maxx = value;
					ClearCache();
					OnPropertyChanged("MaxX"); 
				}
			}
		}
		public double[] XVals
		{
			get { return _xvals; }
		}
		public double[] YVals
		{
			get { return _yvals; }
		}
		public double[] Coeffs
		{
			get { return _coeffs; }
		}
		public void ClearCache()
		{
			_xvals = null; 
			_yvals = null;
			_coeffs = null;
		}

		/// <summary>
		/// Returns true at once while a result is cached, and also when there are no y values.
		/// Returns false when the solve fails or no valid points exist, leaving XVals null so a
		/// later call computes again.
		/// </summary>
		public bool Calculate(double[] xvals, double[] yvals)
		{
			if (_xvals != null && _yvals != null)
				return true;
			if (xvals == null && yvals != null)
			{
				var len = yvals.Length;
				xvals = new double[len];
				for (int i = 0; i < len; i++)
					xvals[i] = i;
			}
			if (xvals != null && yvals != null)
			{
				double minx = MinX;
				double maxx = MaxX;
				switch (_fitType)
				{
					case FitType.MinX:
					case FitType.MaxX:
					case FitType.AverageX:
					case FitType.MinY:
					case FitType.MaxY:
					case FitType.AverageY:
						return CalculateSimple(xvals, yvals);
				}
				// Only pairs that DataUtils.IsValid accepts are used, up to the shorter array's
				// length. The min and max x are tracked from those pairs.
				var count = Math.Min(xvals.Length, yvals.Length);
				var ix = new List<double>();
				var iy = new List<double>();
				double minX = double.MaxValue;
				double maxX = double.MinValue;
				for (int i = 0; i < count; i++)
				{
					if (!DataUtils.IsValid(xvals[i], yvals[i]))
						continue;
					ix.Add(xvals[i]);
					if (xvals[i] < minX) minX = xvals[i];
					if (xvals[i] > maxX) maxX = xvals[i];
					iy.Add(yvals[i]);
				}
				xvals = ix.ToArray();
				yvals = iy.ToArray();
				count = xvals.Length;
				// The coefficient count is capped by the number of points, so three points with
				// Order 5 gives three coefficients.
				int ordercount = Math.Min(_order + 1, count);
				// One less than SampleCount is used, so the default 200 yields 199 points.
				int sampleCount = Math.Max(_sampleCount - 1, 1);
				_coeffs = new double[ordercount];

				if (!LeastSquaresMethod.SolveLeastSquares(count, xvals, yvals, ordercount, _coeffs, _fitType, false))
				{
					return false;
				}

				if (!double.IsNaN(minx))
					minX = minx;
				if (!double.IsNaN(maxx))
					maxX = maxx;
				// With 199 samples over x from 0 to 99, the step is 99/198 = 0.5, giving x = 0,
				// 0.5, …, 99.
				var del = (maxX - minX) / (sampleCount - 1);
				_xvals = new double[sampleCount];
				_yvals = new double[sampleCount];
				for (int k = 0; k < sampleCount; k++)
				{
					double xk = minX + del * k;
					double yk = LeastSquaresMethod.Aproximate(_fitType, _coeffs, xk);
					_xvals[k] = xk;
					_yvals[k] = yk;
				}
			}
			return true;
		}
		/// <summary>
		/// Collects the min, max and mean of the valid x and y values. Returns false when there are
		/// none. Otherwise builds one segment: min, max or average x gives a vertical line spanning
		/// the y range, and min, max or average y gives a horizontal line spanning the x range.
		/// </summary>
		bool CalculateSimple(double[] xvals, double[] yvals)
		{
			var count = Math.Min(xvals.Length, yvals.Length);
			var ft = _fitType;
			double minx = double.MaxValue, maxx = double.MinValue;
			double miny = double.MaxValue, maxy = double.MinValue;
			double sumx = 0;
			double sumy = 0;
			int n = 0;
			for (int i = 0; i < count; i++)
			{
				double x = xvals[i];
				double y = yvals[i];
				if (!DataUtils.IsValid(x, y))
					continue;
				if (x < minx) minx = x;
				if (x > maxx) maxx = x;
				sumx += x;
				if (y < miny) miny = y;
				if (y > maxy) maxy = y;
				sumy += y;
				n++;
			}
			if (n == 0) return false;
			sumx /= n;
			sumy /= n;
			_xvals = new double[2];
			_yvals = new double[2];
			switch (ft)
			{
				case FitType.MinX:
					_xvals[0] = minx;
					_xvals[1] = minx;
					_yvals[0] = miny;
					_yvals[1] = maxy;
					break;
				case FitType.MaxX:
					_xvals[0] = maxx;
					_xvals[1] = maxx;
					_yvals[0] = miny;
					_yvals[1] = maxy;
					break;
				case FitType.MinY:
					_xvals[0] = minx;
					_xvals[1] = maxx;
					_yvals[0] = miny;
					_yvals[1] = miny;
					break;
				case FitType.MaxY:
					_xvals[0] = minx;
					_xvals[1] = maxx;
					_yvals[0] = maxy;
					_yvals[1] = maxy;
					break;
				case FitType.AverageX:
					_xvals[0] = sumx;
					_xvals[1] = sumx;
					_yvals[0] = miny;
					_yvals[1] = maxy;
					break;
				case FitType.AverageY:
					_xvals[0] = minx;
					_xvals[1] = maxx;
					_yvals[0] = sumy;
					_yvals[1] = sumy;
					break;
			}
			return true;
		}
		public event PropertyChangedEventHandler PropertyChanged;
		void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
