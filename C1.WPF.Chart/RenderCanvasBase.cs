/*
 * Canvas that hands itself to a generic renderer during arrange, redrawing only when the arrange
 * size changes or Dirty is set. Sizes are truncated to whole numbers before rendering.
 */
namespace C1.WPF.Chart
{
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using C1.Chart;

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class RenderCanvasBase : Canvas
	{
		internal IRenderer Renderer { get; set; }

		internal bool Dirty { get; set; }

		private Size last = Size.Empty;
		CanvasRenderEngine engine = new CanvasRenderEngine();

		protected override Size ArrangeOverride(Size arrangeSize)
		{
			if (arrangeSize != last || Dirty)
			{
				if (Renderer != null)
				{
					engine.SetCanvas(this);

					Renderer.Render(engine, (int)arrangeSize.Width, (int)arrangeSize.Height);

					last = arrangeSize;
				}
				Dirty = false;
			}

			return base.ArrangeOverride(arrangeSize);
		}
	}
}
