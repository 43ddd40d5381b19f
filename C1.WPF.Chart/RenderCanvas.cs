/*
 * Canvas that draws a FlexChart into itself during arrange with either a canvas or a Direct2D
 * engine, chosen from the chart's RenderMode. It redraws only when the arrange size changes or
 * Dirty is set, and it releases its engine when unloaded so the next arrange rebuilds it.
 */
namespace C1.WPF.Chart
{
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using C1.Chart;

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class RenderCanvas : Canvas
	{
		private RenderMode currentRenderMode;

		internal ChartRenderer ChartRenderer { get; set; }

		internal IChart Chart { get; set; }

		internal bool Dirty { get; set; }

		private Size last = Size.Empty;
		private RenderHelper renderHelper = null; 
		private IRenderEngine engine = null;

		public RenderCanvas()
		{
			Unloaded += RenderCanvas_Unloaded;
		}

		protected override Size ArrangeOverride(Size arrangeSize)
		{
			if (arrangeSize != last || Dirty)
			{
				if (ChartRenderer != null && Chart != null)
				{
					// if we need to change render mode
					var newRenderMode = ((FlexChart)Chart).RenderMode;
					// A mode switch disposes the old helper and clears Children, so visuals from
					// the previous engine do not remain.
					if(currentRenderMode != newRenderMode)
					{
						currentRenderMode = newRenderMode;
						engine = null;
						if(renderHelper != null)
						{
							renderHelper.Dispose();
							renderHelper = null;
						}
						
						Children.Clear();
					}
					
					// creating render engine and render helper
					if (engine == null || renderHelper == null)
					{
						switch (newRenderMode)
						{
							case RenderMode.Default:
								var canvasEngine = new CanvasRenderEngine();
								engine = canvasEngine;
								renderHelper = canvasEngine;
								break;
							case RenderMode.Direct2D:
								var d2DEngine = new Direct2DRenderEngine(false);
								engine = d2DEngine;
								renderHelper = d2DEngine;
								break;
						}
					}
					
					// drawing
					renderHelper.SetCanvas(this);
					// Drawing is bracketed by BeginDraw and EndDraw on the helper.
					renderHelper.BeginDraw(true, Background, arrangeSize);
					ChartRenderer.RenderChart(Chart, engine, arrangeSize.Width, arrangeSize.Height);
					renderHelper.EndDraw();
					
					last = arrangeSize;
				}
				Dirty = false;
			}

			return base.ArrangeOverride(arrangeSize);
		}
		
		private void RenderCanvas_Unloaded(object sender, RoutedEventArgs e)
		{
			if(renderHelper != null)
				renderHelper.Dispose();
			renderHelper = null;
			engine = null;
			// Resetting last forces a full redraw after the canvas is loaded again.
			last = Size.Empty;
		}
	}
}
