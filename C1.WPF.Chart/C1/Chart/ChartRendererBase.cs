/*
 * Base class for chart renderers that lays out the legend, header and footer by carving space out
 * of a rectangle. MeasureLegend and DrawTitle each take the remaining rectangle, record their
 * element's box in LegendRect, HeaderRect or FooterRect, and return the smaller rectangle that is
 * left, so each later call works inside what earlier ones left. DrawTitle draws the title and its
 * border immediately, while MeasureLegend only records the legend's box. RenderChart is an empty
 * hook for subclasses.
 */
using System;
using System.Linq;
using System.Windows;
using C1.Util;

namespace C1.Chart
{
    class ChartRendererBase
    {
        /// <summary>
        /// Must also implement IStyleProvider; DrawTitle casts it and would throw
        /// InvalidCastException otherwise.
        /// </summary>
        protected IChartBase _chartBase;

        protected _Rect _legendRect;
        public _Rect LegendRect { get { return _legendRect; } }
        protected _Rect _headerRect;
        public _Rect HeaderRect { get { return _headerRect; } }
        protected _Rect _footerRect;
        public _Rect FooterRect { get { return _footerRect; } }

        /// <summary>
        /// Set by MeasureLegend from the legend's own choice for the given width and height.
        /// </summary>
        protected Position _legendPosition;

        /// <summary>
        /// Largest share of the width (left or right legend) or height (top or bottom legend) that
        /// a legend may take.
        /// </summary>
        private const double MAX_LEGEND_SIZE = 0.67;
        protected _Rect MeasureLegend(IRenderEngine engine, ILegend legend, _Rect rect)
        {
            double w = rect.Width;
            double h = rect.Height;

            // get legend size (in world coordinates)
            _legendPosition = legend.GetPosition(w, h);
            _Size legendSize = legend.GetDesiredSize(engine, w, h);

            // calculate and set legend rectangle
            _Point ptLegend = new _Point();
            // Right: a 500-wide legend in a 600-wide rectangle is capped at 0.67 × 600 = 402,
            // leaving w = 198, and sits at Left + 198, centred vertically. Left places it at
            // rect.Left and starts the remaining area 402 further right. Top and Bottom cap the
            // height the same way and put x at half the leftover width.
            switch (_legendPosition)
            {
                case Position.Right:
                    legendSize.Width = System.Math.Min(legendSize.Width, MAX_LEGEND_SIZE * w);
                    w -= legendSize.Width;
                    // Side legends are limited only to the full height, not to the 0.67 share; top
                    // and bottom legends are never limited in width.
                    legendSize.Height = System.Math.Min(legendSize.Height, rect.Height);
                    ptLegend = new _Point(rect.Left + w, rect.Top + .5 * (h - legendSize.Height));
                    break;
                case Position.Left:
                    legendSize.Width = System.Math.Min(legendSize.Width, MAX_LEGEND_SIZE * w);
                    w -= legendSize.Width;
                    legendSize.Height = System.Math.Min(legendSize.Height, rect.Height);
                    ptLegend = new _Point(rect.Left, rect.Top + .5 * (h - legendSize.Height));
                    rect.Left += legendSize.Width;
                    break;
                case Position.Top:
                    legendSize.Height = System.Math.Min(legendSize.Height, MAX_LEGEND_SIZE * h);
                    h -= legendSize.Height;
                    ptLegend = new _Point(.5 * (w - legendSize.Width), rect.Top);
                    rect.Top += legendSize.Height;
                    break;
                case Position.Bottom:
                    legendSize.Height = System.Math.Min(legendSize.Height, MAX_LEGEND_SIZE * h);
                    h -= legendSize.Height;
                    // The legend takes the strip just below the shrunken area, at rect.Top + h.
                    ptLegend = new _Point(.5 * (w - legendSize.Width), rect.Top + h);
                    break;
            }
            // Any position outside the four cases leaves the legend at (0, 0) with its desired
            // size and leaves the rectangle unchanged.
            _legendRect = new _Rect(ptLegend.X, ptLegend.Y, legendSize.Width, legendSize.Height);
            rect.Width = w;
            rect.Height = h;
            return rect;
        }

        /// <summary>
        /// The header or footer box being drawn is reset to Empty first, so a null or empty title
        /// leaves it empty and returns rect unchanged. A header is taken from the top, while a
        /// footer sits in the strip freed below the new bottom.
        /// </summary>
        protected _Rect DrawTitle(IRenderEngine engine, _Rect rect, string title, bool isFooter)
        {
            _Size textSize = new _Size();
            if (isFooter)
                _footerRect = _Rect.Empty;
            else
                _headerRect = _Rect.Empty;

            if (!string.IsNullOrEmpty(title))
            {
                var style = ((IStyleProvider)_chartBase).GetStyle(null);

                var titleStyle = ((IStyleProvider)_chartBase).GetStyle(isFooter ? "Footer" : "Header");
                // Without a Header or Footer style the chart's default style is used. Otherwise a
                // missing Stroke is taken from Fill before combining, because the text is later
                // filled with the title style's Stroke.
                if (titleStyle == null)
                    titleStyle = style;
                else
                {
                    if (titleStyle.Stroke == null)
                        titleStyle.Stroke = titleStyle.Fill;
                    titleStyle = titleStyle.Combine(style);
                }

                var borderStyle = ((IStyleProvider)_chartBase).GetStyle(isFooter ? "FooterBorder" : "HeaderBorder");
                engine.SetFont(titleStyle.Font);
                textSize = engine.MeasureString(title);
                int textAlign = titleStyle.HAlign;

                // calculate title rectangle
                double borderOffset = 0;
                double padding = 2; // margin around text (fixed)
                if (borderStyle != null)
                    borderOffset = borderStyle.StrokeThickness;
                // For example, text 14 high with a border 1 thick gives h = 14 + 2 + 4 = 20. The
                // full h is taken from rect even when the title is narrower than rect.
                double h = textSize.Height + 2 * borderOffset + 2 * padding;
                double w = textSize.Width + 2 * borderOffset + 2 * padding;
                rect.Height -= h;
                if (isFooter)
                {
                    // Any HAlign value other than 0 or 2 centres the box.
                    if (textAlign == 0) // left
                        _footerRect = new _Rect(rect.Left, rect.Bottom, w, h);
                    else if (textAlign == 2) // right
                        _footerRect = new _Rect(rect.Left + rect.Width - w, rect.Bottom, w, h);
                    else // center
                        _footerRect = new _Rect(rect.Left + 0.5 * (rect.Width - w), rect.Bottom, w, h);
                    if (borderStyle != null)
                    {
                        engine.SetFill(borderStyle.Fill);
                        engine.SetStroke(borderStyle.Stroke);
                        engine.SetStrokePattern(borderStyle.StrokePattern);
                        engine.SetStrokeThickness(borderStyle.StrokeThickness);
                        // Inset by half the stroke thickness, so a stroke centred on the outline
                        // stays inside the title box.
                        engine.DrawRect(_footerRect.Left + .5 * borderOffset,
                                         _footerRect.Top + .5 * borderOffset,
                                         _footerRect.Width - borderOffset,
                                         _footerRect.Height - borderOffset);
                    }

                    // Text is filled with the title style's Stroke, which is why Stroke was
                    // defaulted from Fill above.
                    engine.SetFill(titleStyle.Stroke);
                    _Rect textRect = new _Rect(_footerRect.Left + borderOffset + padding,
                                     _footerRect.Top + borderOffset + padding,
                                     textSize.Width, textSize.Height);
                    // The anchor point matches the alignment: the left edge, the right edge with
                    // mode 2, or the centre with mode 1.
                    if (textAlign == 0)
                        RenderUtils.RenderText(engine, title, new _Point(textRect.Left, textRect.Top));
                    else if (textAlign == 2)
                        RenderUtils.RenderText(engine, title, new _Point(textRect.Right, textRect.Top), 2);
                    else
                        RenderUtils.RenderText(engine, title, new _Point(textRect.Left + .5 * textRect.Width, textRect.Top), 1);
                }
                else
                {
                    if (textAlign == 0) // left
                        _headerRect = new _Rect(rect.Left, rect.Top, w, h);
                    else if (textAlign == 2) // right
                        _headerRect = new _Rect(rect.Left + rect.Width - w, rect.Top, w, h);
                    else // center
                        _headerRect = new _Rect(rect.Left + 0.5 * (rect.Width - w), rect.Top, w, h);
                    if (borderStyle != null)
                    {
                        engine.SetFill(borderStyle.Fill);
                        engine.SetStroke(borderStyle.Stroke);
                        engine.SetStrokePattern(borderStyle.StrokePattern);
                        engine.SetStrokeThickness(borderStyle.StrokeThickness);
                        engine.DrawRect(_headerRect.Left + .5 * borderOffset,
                                         _headerRect.Top + .5 * borderOffset,
                                         _headerRect.Width - borderOffset,
                                         _headerRect.Height - borderOffset);
                    }

                    engine.SetFill(titleStyle.Stroke);
                    _Rect textRect = new _Rect(_headerRect.Left + borderOffset + padding,
                                     _headerRect.Top + borderOffset + padding,
                                     textSize.Width, textSize.Height);
                    if (textAlign == 0)
                        RenderUtils.RenderText(engine, title, new _Point(textRect.Left, textRect.Top));
                    else if (textAlign == 2)
                        RenderUtils.RenderText(engine, title, new _Point(textRect.Right, textRect.Top), 2);
                    else
                        RenderUtils.RenderText(engine, title, new _Point(textRect.Left + .5 * textRect.Width, textRect.Top), 1);

                    // Only the header moves Top; the footer stays in the space that the reduced
                    // Height freed at the bottom.
                    rect.Top += h;
                }
            }
            return rect;
        }

        /// <summary>
        /// Does nothing here; subclasses supply the drawing.
        /// </summary>
        public virtual void RenderChart(IChartBase chart, IRenderEngine engine, double x, double y, double w, double h)
        {
        }
    }
}
