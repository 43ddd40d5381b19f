/*
 * Wraps a chart's legend: setters store layout options and invalidate the chart, while sizing,
 * positioning, hit testing and drawing go to a renderer obtained from the chart. On a canvas
 * engine the legend draws into its own child canvas and caches the position and rectangle, so
 * scrolling can redraw the legend alone. Styles layer the chart's legend, title and group header
 * styles over the chart's base style. A lazily created vertical scroll bar on the chart's render
 * canvas scrolls the content.
 */
namespace C1.WPF.Chart
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using C1.Chart;
	using _Colors = System.Windows.Media.Colors;
	using _Brush = System.Windows.Media.Brush;
	using SysVer = System.Environment;
	using _SysIO = System.IO;
	using Orientation = C1.Chart.Orientation;
	using TextWrapping = C1.Chart.TextWrapping;
	using System.Windows.Media;
	using System.Windows.Controls.Primitives;
	using System.Windows;
	using System.Windows.Controls;

	internal class Legend : ILegend, IStyleProvider, IScrollableLegend
	{
		LegendRenderer _renderer;
		FlexChartBase _chart;

		Position _position = Position.Right;
		string _title;
		Orientation _orientation = Orientation.Auto;
		bool _reversed = false;
		int _itemMaxWidth = 0;
		TextWrapping _textWrapping = TextWrapping.None;

		/// <summary>
		/// Non-null only after a render through a canvas engine; InvalidateLegend then redraws the
		/// legend alone with the cached pos and rect.
		/// </summary>
		CanvasRenderEngine cnvRenderEngine;
		Position pos;
		_Rect rect;
		bool rendering;
		/// <summary>
		/// Wheel delta not yet turned into scroll steps; remainders below 120 carry over between
		/// calls.
		/// </summary>
		int wheelDelta;

		ScrollBar _scrollBar;
		LegendScrollBars _scrollBars = LegendScrollBars.None;
		/// <summary>
		/// Used while the scroll bar's Width or Height is unset (NaN).
		/// </summary>
		_Size defaultScrollBarSize = new _Size(SystemParameters.VerticalScrollBarWidth, SystemParameters.HorizontalScrollBarHeight);

		internal Legend(FlexChartBase chart)
		{
			_chart = chart;
			_renderer = chart.CreateLegendRenderer(this);
		}
		public Position Position
		{
			get
			{
				return _position;
			}
			set
			{
				if (_position != value)
				{
					_position = value;
					Invalidate();
				}
			}
		}

		public string Title
		{
			get { return _title; }
			set
			{
				if (_title != value)
				{
					_title = value;
					Invalidate();
				}
			}
		}

		public Orientation Orientation
		{
			get
			{
				return _orientation;
			}
			set
			{
				if (_orientation != value)
				{
					_orientation = value;
					Invalidate();
				}
			}
		}

		public bool Reversed
		{
			get { return _reversed; }
			set
			{
				if (_reversed != value)
				{
					_reversed = value;
					Invalidate();
				}
			}
		}

		public int ItemMaxWidth
		{
			get { return _itemMaxWidth; }
			set
			{
				if (_itemMaxWidth != value)
				{
					_itemMaxWidth = value;
					_chart.Invalidate();
				}
			}
		}

		public TextWrapping TextWrapping
		{
			get { return _textWrapping; }
			set
			{
				if (_textWrapping != value)
				{
					_textWrapping = value;
					_chart.Invalidate();
				}
			}
		}

		public Position GetPosition(double w, double h)
		{
			return _renderer.GetPosition(w, h);
		}

		public _Size GetDesiredSize(IRenderEngine engine, double w, double h)
		{
			return _renderer.GetDesiredSize(engine, w, h);
		}

		public void Render(IRenderEngine engine, Position pos, _Rect rect)
		{
			// The engine is pointed at _legCanvas and the renderer draws. The previous canvas is
			// then restored, and _legCanvas is attached to it once.
			cnvRenderEngine = engine as CanvasRenderEngine;

			if (cnvRenderEngine != null)
			{
				// A nested call made while this render is running returns without drawing.
				if (rendering) return;
				rendering = true;

				var canvas = cnvRenderEngine.SetCanvas(_legCanvas, true);
				_renderer.Render(engine, pos, rect);
                this.pos = pos;
                this.rect = rect;
                
                cnvRenderEngine.SetCanvas(canvas, false);

				if (!canvas.Children.Contains(_legCanvas))
					canvas.Children.Add(_legCanvas);
                _legCanvas.UpdateLayout();
                rendering = false;
			}
			else
				_renderer.Render(engine, pos, rect);
		}

        private Canvas _legCanvas = new Canvas();

		public int HitTest(double x, double y)
		{
			return _renderer.HitTest(new _Point(x, y));
		}

		public _Style GetStyle(string name = null)
		{
			// Title and group header styles combine the specific style, the chart's legend style
			// and the chart's base style in that order, skipping null ones. Other names combine
			// the legend style with the base style, or use the base style alone.
			_Style baseStyle = ((IStyleProvider)_chart).GetStyle(null);
			if (name == "Title" || name == "GroupHeader")
			{
				_Style titleStyle = null;
				var titleChartStyle = name == "Title" ? _chart.LegendTitleStyle : _chart.LegendGroupHeaderStyle;
				var legendStyle = _chart.LegendStyle;
				if (titleChartStyle == null)
					titleStyle = legendStyle != null ? legendStyle.ToStyle().Combine(baseStyle) : baseStyle;
				else
				{
					if (legendStyle != null)
					titleStyle = titleChartStyle.ToStyle().Combine(legendStyle.ToStyle()).Combine(baseStyle);
					else
						titleStyle = titleChartStyle.ToStyle().Combine(baseStyle);
				}
				return titleStyle;
			}
			else if (_chart.LegendStyle != null)
			{
				var style = _chart.LegendStyle.ToStyle();
				return style.Combine(baseStyle);
			}
			else
				return baseStyle;
		}

		void IStyleProvider.SetStyle(_Style style, string name)
		{
			// A null style clears the chart property; names other than Title and GroupHeader set
			// the general legend style.
			var chartStyle = style == null ? null : new ChartStyle(style);
			if (name == "Title")
				_chart.LegendTitleStyle = chartStyle;
			else if (name == "GroupHeader")
				_chart.LegendGroupHeaderStyle = chartStyle;
			else
				_chart.LegendStyle = chartStyle;
		}

		#region ** invalidate

		void Invalidate()
		{
			_chart.Invalidate();
		}

		#endregion



		public LegendScrollBars ScrollBars
		{
			get { return _scrollBars; }
			set
			{
				if (_scrollBars != value)
				{
					_scrollBars = value;
					Invalidate();
				}
			}
		}

		void IScrollableLegend.ShowScrollBar(C1.Chart._Rect rect, int min, int max, int largeChange)
		{
			// The bar is shown only when the range exceeds one page. Maximum is max minus
			// largeChange: min 0, max 10 and largeChange 4 give values 0 to 6 with a viewport of
			// 4.
			if (max > largeChange)
			{
				if (_scrollBar == null)
					_scrollBar = CreateScrollBar();

				var canvas = _chart != null ? _chart.RenderCanvas : null;
				if (canvas != null && !canvas.Children.Contains(_scrollBar)) 
					canvas.Children.Add(_scrollBar);

				_scrollBar.Minimum = min;
				_scrollBar.Maximum = max - largeChange;
				_scrollBar.SmallChange = 1;
				_scrollBar.LargeChange = largeChange;
				_scrollBar.ViewportSize = largeChange;

                Canvas.SetLeft(_scrollBar, rect.Left);
                Canvas.SetTop(_scrollBar, rect.Top);
                _scrollBar.Width = rect.Width;
                _scrollBar.Height = rect.Height;
			}
			else
				HideScrollBar();
		}

		ScrollBar CreateScrollBar()
		{
			var _scrollBar = new ScrollBar { Orientation = System.Windows.Controls.Orientation.Vertical };

			if (_chart != null)
				_scrollBar.Style = _chart.LegendScrollBarStyle;

			// Each value change redraws the legend through InvalidateLegend.
			_scrollBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(OnScrollBarValueChanged);
			return _scrollBar;
		}

		void HideScrollBar()
		{
			if (_scrollBar != null)
			{
				var canvas = _chart != null ? _chart.RenderCanvas : null;
				if (canvas != null && canvas.Children.Contains(_scrollBar)) 
					canvas.Children.Remove(_scrollBar);
			}
		}

		void IScrollableLegend.HideScrollBar()
		{
			HideScrollBar();
		}

		int IScrollableLegend.ScrollPosition
		{
			get
			{
				// The double value is truncated; the result is 0 when no bar exists.
				return (int)(_scrollBar != null ? _scrollBar.Value : 0);
			}
			set
			{
				if (_scrollBar != null)
					_scrollBar.Value = value;
			}

		}

		_Size IScrollableLegend.ScrollBarSize
		{
			get
			{
				// Created lazily so the size is known before the bar is first shown.
				if (_scrollBar == null) _scrollBar = CreateScrollBar();
				return new _Size(double.IsNaN(_scrollBar.Width) ? defaultScrollBarSize.Width : _scrollBar.Width, 
					double.IsNaN(_scrollBar.Height) ? defaultScrollBarSize.Height : _scrollBar.Height);
			}
		}

		internal _Rect Rect
		{
			get { return _renderer.Rect; }
		}

		internal void OnMouseWheel(int delta)
		{
			var sb = _scrollBar;
			// Wheel input counts only while the bar is attached, that is, shown.
			if (sb != null && sb.Parent != null)
			{
				wheelDelta += delta;
				// Each 120 units moves one SmallChange step, clamped to the bar's range, and a
				// positive delta moves toward Minimum. Deltas of 60 then 60 give one step; a delta
				// of -240 gives two steps toward Maximum.
				while (Math.Abs(wheelDelta) >= 120)
				{
					if (wheelDelta > 0)
					{
						wheelDelta -= 120;
						sb.Value = Math.Max(sb.Minimum, sb.Value - sb.SmallChange);
					}
					else
					{
						wheelDelta += 120;
						sb.Value = Math.Min(sb.Maximum, sb.Value + sb.SmallChange);
					}
				}
			}
		}
		
		private void InvalidateLegend()
        {
            // Without a canvas engine from the last render, the whole chart is invalidated
            // instead.
            if (cnvRenderEngine != null)
                Render(cnvRenderEngine, pos, rect);
            else if (_chart != null)
                _chart.Invalidate();
        }

        void OnScrollBarValueChanged(object s, RoutedPropertyChangedEventArgs<double> e)
        { 
            InvalidateLegend();
        }
	}
}
