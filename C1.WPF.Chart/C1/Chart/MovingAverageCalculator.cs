/*
 * Computes a moving average of a y series against its x values and caches the result in XVals and
 * YVals. Calculate fills the cache once, using the method chosen by Type. Each output point keeps
 * the x of the last input point in its window. Changing Type or Period clears the cache and raises
 * PropertyChanged, so the next Calculate call recomputes.
 */
namespace C1.Chart
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using SmartAssembly.Attributes;

	[DoNotObfuscateType]
	internal class MovingAverageCalculator : INotifyPropertyChanged
	{
		/// <summary>
		/// Period is the window length; Type picks the averaging method.
		/// </summary>
		MovingAverageType _type = MovingAverageType.Simple;
		int _period = 2;
		double[] _xvals = null;
		double[] _yvals = null;

		public MovingAverageCalculator()
		{
		}
		public MovingAverageType Type
		{
			get { return _type; }
			set 
			{
				if (_type != value)
				{
					_type = value;
					ClearCache();
					OnPropertyChanged("Type");
				}
			}
		}
		public int Period
		{
			get { return _period; }
			set 
			{
				if (_period != value)
				{
					_period = value;
					ClearCache();
					OnPropertyChanged("Period");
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
		public void ClearCache()
		{
			_xvals = null;
			_yvals = null;
		}

		/// <summary>
		/// While a result is cached the arguments are ignored. Without x values the indices 0, 1,
		/// 2, … stand in, and with no y values the cache stays null.
		/// </summary>
		public void Calculate(double[] xvals, double[] yvals)
		{
			if (_xvals != null && _yvals != null)
				return;
			if (xvals == null && yvals != null)
			{
				var len = yvals.Length;
				xvals = new double[len];
				for (int i = 0; i < len; i++)
					xvals[i] = i;
			}
			if (xvals != null && yvals != null)
			{
				switch (Type)
				{
					case MovingAverageType.Simple:
						CalculateSimple(xvals, yvals);
						break;
					case MovingAverageType.Exponential:
						CalculateExpotential(xvals, yvals);
						break;
					case MovingAverageType.Weighted:
						CalculateWeighted(xvals, yvals);
						break;
					case MovingAverageType.Triangular:
						CalculateTriangular(xvals, yvals);
						break;
				}
			}
		}
		/// <summary>
		/// Keeps a running window total: add the newest value and drop the one p places back. The
		/// first full window ends at index p-1. With p = 2 and y = [1, 3, 5] the output is 2 at
		/// x[1] and 4 at x[2]. For the triangular case the early points get partial averages, so
		/// the output is as long as the input.
		/// </summary>
		void CalculateSimple(double[] ox, double[] oy, bool forTMA = false)
		{
			var count = ox.Length;
			var p = Period;
			double total = 0;
			var newxList = new List<double>();
			var newyList = new List<double>();
			for (int i = 0; i < count; i++)
			{
				total += oy[i];
				if (i >= p)
					total -= oy[i - p];
				if (i >= p - 1)
				{
					newxList.Add(ox[i]);
					newyList.Add(total / p);
				}
				else if (forTMA)
				{
					newxList.Add(ox[i]);
					newyList.Add(total / (i+1));
				}
			}
			_xvals = newxList.ToArray();
			_yvals = newyList.ToArray();
		}
		
		/// <summary>
		/// Weights run 1..p, the newest weighted p, so the divisor is p(p+1)/2. `sum` holds the p
		/// values before index i. Each step adds p*y[i] and subtracts that sum, which lowers every
		/// older weight by one. With p = 2 and y = [1, 2, 3]: 5/3 at x[1], then 11 - 3 = 8, giving
		/// 8/3 at x[2].
		/// </summary>
		void CalculateWeighted(double[] ox, double[] oy)
		{
			var count = ox.Length;
			var p = Period;
			double _d = p * (p + 1) * 0.5;
			double sum = 0;
			double lastSum = 0;
			var newxList = new List<double>();
			var newyList = new List<double>();

			for (int i = 0; i < count; i++)
			{
				if (i > 0)
					sum += oy[i - 1];
				if (i > p)
					sum -= oy[i - p - 1];
				if (i < p - 1)
					lastSum += oy[i] * (i + 1);
				else
				{
					lastSum += oy[i] * p;
					if (i > p - 1)
					{
						lastSum -= sum;
					}
					newxList.Add(ox[i]);
					newyList.Add(lastSum / _d);
				}
			}
			_xvals = newxList.ToArray();
			_yvals = newyList.ToArray();
		}

		/// <summary>
		/// Seeds with the mean of the first p-1 values, then applies smoothing factor 2/(p+1) from
		/// index p-1 on. With p = 3 the seed is (y0+y1)/2 and the factor is 0.5.
		/// </summary>
		void CalculateExpotential(double[] ox, double[] oy)
		{
			var count = ox.Length;
			var p = Period;
			double xt = 0;
			var newxList = new List<double>();
			var newyList = new List<double>();
			for (int i = 0; i < count; i++)
			{
				if (i <= p - 2)
				{
					xt += oy[i];
					if (i == p - 2)
						xt /= (p - 1);
				}
				else
				{
					xt = xt + 2 / (p + 1.0) * (oy[i] - xt);
					newxList.Add(ox[i]);
					newyList.Add(xt);
				}
			}
			_xvals = newxList.ToArray();
			_yvals = newyList.ToArray();
		}

		/// <summary>
		/// Runs a simple average that keeps partial averages, then averages that result again over
		/// the same period. The second pass reads its input from the cache the first pass filled,
		/// and yields count - period + 1 points.
		/// </summary>
		void CalculateTriangular(double[] ox, double[] oy)
		{
			var period = Period;
			CalculateSimple(ox, oy, true);
			var newxList = new List<double>();
			var newyList = new List<double>();
			double total = 0;
			ox = _xvals;
			oy = _yvals;
			var count = ox.Length;
			for (int i = 0; i < count; i++)
			{
				total += oy[i];
				if (i >= period)
					total -= oy[i - period];
				if (i >= period - 1)
				{
					newxList.Add(ox[i]);
					newyList.Add(total / period);
				}
			}
			_xvals = newxList.ToArray();
			_yvals = newyList.ToArray();
		}

		public event PropertyChangedEventHandler PropertyChanged;
		void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
