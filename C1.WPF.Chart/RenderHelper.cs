/*
 * Abstract base for a drawing backend bound to a WPF Canvas: subclasses must supply SetCanvas,
 * while BeginDraw, EndDraw and Dispose do nothing by default.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace C1.WPF.Chart
{
    internal abstract class RenderHelper: IDisposable
    {
        public abstract void SetCanvas(Canvas canvas);

        public virtual void BeginDraw(bool redrawAll, Brush brush, Size arrangeSize)
        {
            return;
        }

        public virtual void EndDraw()
        {
            return;
        }

        public virtual void Dispose()
        {
            return;
        }
    }
}
