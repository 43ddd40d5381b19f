/*
 * Plots waterfall columns on top of the column plotter, then draws connector lines between them.
 * For each column, GetSymbolOrigin picks where its bar starts and GetSymbolStyle picks its style
 * by kind: start, intermediate total, total, rising or falling. PlotSeries must call the base plot
 * first, because the connectors are built from the rectangle hit areas that plot registers under
 * index 0. Each connector joins the previous connected column's edge to the next column.
 */
using C1.WPF.Chart;
using System;

namespace C1.Chart.Plotters
{

    [SmartAssembly.Attributes.DoNotObfuscateTypeAttribute()]
    internal class WaterfallPlotter : ColumnPlotter
    {
        public WaterfallPlotter(IChart chart, DataInfo info)
            : base(chart, info)
        {
        }

        /// <summary>
        /// Start, total and intermediate-total columns rest on the given origin; any other column
        /// starts at the previous Y value. Example: values [10, 15, 12] give column 1 a bar from 10
        /// to 15 and column 2 a bar from 15 to 12.
        /// </summary>
        public override double GetSymbolOrigin(ISeries ser, double origin, int i, int len)
        {
            var wf = ser as IWaterfall;
            var vals = wf.GetYValues();
            var positions = wf.IntermediateTotalPositions;

            if (i == 0) // The first column simply sets 'y'
                return origin;

            if (wf.ShowIntermediateTotal && wf.IsIntermediateTotal(i)) // then MIDDLE column is a new total. Sum doesn't change
                return origin;

            if (i == len - 1 && wf.ShowTotal) // Last column is the final total
                return origin;

            return vals[i - 1]; //rise or fall column
        }

        public override _Style GetSymbolStyle(ISeries ser, int i, int len)
        {
            var wf = ser as IWaterfall;
            var vals = wf.GetYValues();

            _Style symStyle = null;
            // Checked in priority order: start, intermediate total, final total, then rising or
            // falling. This check does not test ShowIntermediateTotal.
            if (i == 0 && wf.Start.HasValue)
                symStyle = ((IStyleProvider)wf).GetStyle("Start");
            else if (wf.IsIntermediateTotal(i))
                symStyle = ((IStyleProvider)wf).GetStyle("IntermediateTotal");
            else if (i == len - 1 && wf.ShowTotal)
                symStyle = ((IStyleProvider)wf).GetStyle("Total");
            else 
            {
                // With no previous value, the first column is compared with the Y axis origin.
                if(i == 0)
                {
                    double origin = Chart.AxisY.Origin;

                    symStyle = vals[0] < origin ? ((IStyleProvider)wf).GetStyle("Falling") : ((IStyleProvider)wf).GetStyle("Rising");
                }
                else
                {
                    // An equal value counts as rising.
                    if (vals[i] < vals[i - 1])
                        symStyle = ((IStyleProvider)wf).GetStyle("Falling");
                    else
                        symStyle = ((IStyleProvider)wf).GetStyle("Rising");
                }
            }

            return symStyle;
        }

        public override void PlotSeries(IRenderEngine engine, ISeries series)
        {
            // Runs first so that the hit tester holds one rectangle area per drawn column.
            base.PlotSeries(engine, series);
            var wf = series as IWaterfall;

            var areas = this.HitTester.GetArea(0);
            if (areas == null)
                return;

            var yVals = wf.GetYValues();
            var areaNum = areas.Count;
            var rotated = this.Chart.IsRotated();
            var origin = this.Chart.AxisY.Origin;
            // The first connector leaves column 0, whose direction comes from comparing it with
            // the axis origin.
            var falling = yVals[0] < origin;

            if (wf.ConnectorLines)
            {
                var connectorStyle = ((IStyleProvider)wf).GetStyle("ConnectorLine");
                IHitArea preArea = areas[0];

                if (connectorStyle != null)
                {
                    engine.SetStroke(connectorStyle.Stroke);
                    engine.SetStrokePattern(connectorStyle.StrokePattern);
                    engine.SetStrokeThickness(connectorStyle.StrokeThickness);
                    engine.SetFill(connectorStyle.Fill);
                }


                // Intermediate totals are skipped unless they are the last area, so preArea stays
                // on the last connected column. falling then holds the direction of the column
                // just connected.
                for (int j = 1; j < areaNum; j++)
                {
                    if (wf.IsIntermediateTotal(j) && j != (areaNum - 1))
                        continue;

                    DrawConnectorLine(engine, rotated, (preArea as RectArea).Rect, (areas[j] as RectArea).Rect, falling);

                    preArea = areas[j];
                    falling = yVals[j] < yVals[j - 1];
                }
            }
        }

        /// <summary>
        /// Unrotated, draws a horizontal line from the previous column's left edge to the current
        /// column's right edge. It runs along the previous column's bottom edge when falling and
        /// its top edge when rising. Rotated, draws a vertical line on the previous column's left
        /// or right edge, from its bottom down to the current column's top.
        /// </summary>
        void DrawConnectorLine(IRenderEngine engine, Boolean rotated, _Rect preArea, _Rect currArea, Boolean falling)
        {
            double x0 = 0, y0 = 0, x3 = 0, y3 = 0;

            if (rotated)
            {
                if (falling)
                {
                    x0 = preArea.Left;
                    y0 = preArea.Top + preArea.Height;
                    x3 = preArea.Left;
                    y3 = currArea.Top;
                }
                else
                {
                    x0 = preArea.Left + preArea.Width;
                    y0 = preArea.Top + preArea.Height;
                    x3 = preArea.Left + preArea.Width;
                    y3 = currArea.Top;
                }
            }
            else
            {
                if (falling)
                {
                    x0 = preArea.Left;
                    y0 = preArea.Top + preArea.Height;
                    x3 = currArea.Left + currArea.Width;
                    y3 = preArea.Top + preArea.Height;
                }
                else
                {
                    x0 = preArea.Left;
                    y0 = preArea.Top;
                    x3 = currArea.Left + currArea.Width;
                    y3 = preArea.Top;
                }
            }


            engine.DrawLine(x0, y0, x3, y3);
        }
    }
}
