using System.Collections.Generic;
#if MAUI
using Microsoft.Maui.Graphics;
#endif
using _Rect = System.Windows.Rect;

namespace C1.Chart
{
	internal class TreeMapItem
	{
		private double _titleSize = 24;

		public TreeMapItem(ITreeMap treemap, double titleSize = 20)
		{
			Treemap = treemap;
			_titleSize = titleSize;
			TitleStroke = Stroke = 0xFFFF0000u;
			Max = double.MinValue;
			Min = double.MaxValue;
			Items = new List<TreeMapItem>();
		}

		public string Label { get; set; }

		public double Value { get; set; }

		public TreeMapItem Parent { get; set; }

		public List<TreeMapItem> Items { get; private set; }

		public double Min { get; set; }

		public double Max { get; set; }

		public object TitleFill { get; set; }

		public object TitleStroke { get; set; }

		public object Fill { get; set; }

		public object Stroke { get; set; }

		public TreeMapType Type { get; set; }

		public ITreeMap Treemap { get; private set; }

		public int Depth { get; set; }

		public object Item { get; set; }

		public void Draw(IRenderEngine engine)
		{
			var rect = Rect;
			var left = rect.Left;
			var top = rect.Top;
			var width = rect.Width;
			var height = rect.Height;
			if (width <= 0 || height <= 0)
				return;

			engine.SetStrokeThickness(0);
			if (IsTitle)
			{
				engine.SetFill(TitleFill);
				engine.SetStroke(TitleStroke);
			}
			else
			{
				engine.SetFill(Fill);
				engine.SetStroke(Stroke);
			}

			Treemap.OnNodeRendering(engine, Item, left, top, width, height, Depth, IsTitle);
			engine.DrawRect(left, top, width, height);
			Treemap.OnNodeRendered(engine, Item, left, top, width, height, Depth, IsTitle);
		}

		public _Rect ItemsRect
		{
			get
			{
				var rect = Rect;
				var rt = _rect;
				var gap = Depth == 1 ? 2.0 : 0.5;
				if (IsTitle)
				{
					if (Type == TreeMapType.Horizontal)
						return new _Rect(rect.Left + rect.Width + 1, rect.Top, System.Math.Max(0, rt.Width - rect.Width - gap * 2), rect.Height + 1);
					else
						return new _Rect(rect.Left, rect.Top + rect.Height + 1, rect.Width + 1, System.Math.Max(0, rt.Height - rect.Height - gap * 2));
				}
				else
					return new _Rect(0, 0, 0, 0);
			}
		}

		private _Rect _rect;

		public _Rect Rect
		{
			get 
			{
				var rt = _rect;
				var gap = Depth == 1 ? 2.0 : 0.5;
				var width = rt.Width;
				var height = rt.Height;
				var left = rt.Left;
				var top = rt.Top;
				if(IsTitle)
				{
					if (Type == TreeMapType.Horizontal)
					{
						width = rt.Width > _titleSize ? _titleSize : width;
						width = System.Math.Max(_titleSize, width - 2 * gap);
						height = height > gap * 2 ? height - gap * 2 : 0;
					}
					else
					{
						height = rt.Height > _titleSize ? _titleSize : height;
						height = System.Math.Max(_titleSize, height - 2 * gap);
						width = width > gap * 2 ? width - gap * 2 : 0;
					}
					left += gap;
					top += gap;
				}
				else
				{
					width = width > gap * 2 ? width - gap * 2 : 0;
					height = height > gap * 2 ? height - gap * 2 : 0;
				}
				return new _Rect(left, top, width, height);
			}
			set 
			{
				if (value != _rect)
				{
					_rect = value;
				}
			}
		}

		private bool _isTitle;

		public bool IsTitle
		{
			get { return _isTitle; }
			set 
			{
				if(value != _isTitle)
				{
					_isTitle = value;
				}
			}
		}
	}
}
