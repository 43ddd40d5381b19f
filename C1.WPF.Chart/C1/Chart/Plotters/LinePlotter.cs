using C1.C1Chart;
using C1.WPF.Chart;
using System;
using System.Collections.Generic;
using System.Linq;

#if !UWP
using System.Windows;
#else
using C1.Xaml;
using Windows.UI.Xaml;
#endif

namespace C1.Chart.Plotters
{

    [SmartAssembly.Attributes.DoNotObfuscateTypeAttribute()]
    internal class LinePlotter : BasePlotter
    {
        public LinePlotter(IChart chart, DataInfo info)
            : base(chart, info)
        {
        }

        public _Rect AdjustSplineLimits(_Rect plotRect)
        {
            if (_chart.IsRotated())
            {
                if (double.IsNaN(_chart.AxisX.LogBase))
                {
                    double l = plotRect.Left, r = plotRect.Right;
                    double w = 0.1 * (r - l);
                    l -= w;
                    r += w;
                    plotRect.X = l; plotRect.Width = r - l;
                }
            }
            else
            {
                if (double.IsNaN(_chart.AxisY.LogBase))
                {
                    double t = plotRect.Top, b = plotRect.Bottom;
                    double h = 0.1 * (b - t);
                    t -= h;
                    b += h;
                    plotRect.Y = t; plotRect.Height = b - t;
                }
            }
            return plotRect;
        }

        public override _Rect AdjustLimits(_Rect plotRect)
        {
            if ((Flags & PlotterFlags.Splines) != 0)
                plotRect = AdjustSplineLimits(plotRect);
            return base.AdjustLimits(plotRect);
        }

        public override void PlotSeries(IRenderEngine engine, ISeries series)
        {
            var xAxis = GetAxisX(series);
            var yAxis = GetAxisY(series);
            Func<double, double, double> convertX = GetConvertFuncX(xAxis, yAxis);
            Func<double, double, double> convertY = GetConvertFuncY(xAxis, yAxis);

            var all = GetSeries();
            int si = all.IndexOf(series);

            _Rect pr = GetClipRect(xAxis, yAxis);

            // get values
            double[] ys = series.GetValues(0);
            double[] xs = series.GetValues(1);

            // series may not contain y values (null or empty) - then we skip it
            if (ys == null)
                return;

            //transform values
            ys = TransformValues(ys, AxisType.Y, series);
            xs = TransformValues(xs, AxisType.X, series);

            // get styles
            _Style st = GetStyle(series);
            _Style symStyle = ((IStyleProvider)series).GetStyle("Symbol");
            _Style altStyle = ((IStyleProvider)series).GetStyle("AltStyle");

            bool isSelected = IsSelected(series);

            int selIndex = Chart.SelectedSeries == series ? Chart.SelectedIndex : -1;
            _Style selSt = isSelected ? st : GetSelectedSymStyle(series);
            if (selSt != null && selSt.Fill == null)
                selSt.Fill = _chart.GetColor(si);

            int cnt = ys.Length;
            bool manual = true;

            if (xs == null)
            {
                manual = false;
                xs = new double[cnt];
            }
            else
            {
                cnt = System.Math.Min(cnt, xs.Length);
            }

            if (cnt == 0)
                return;

            double symSize = series.SymbolSize;

            bool hasSymbols = (Flags & PlotterFlags.Symbols) != 0;
            bool hasLines = (Flags & PlotterFlags.Lines) != 0;

            // calculate line/fill style
            object stroke = st.Stroke, fill = st.Fill;
            if (stroke == null && fill == null)
            {
                stroke = fill = _chart.GetColor(si);
            }
            else if (fill == null & isSelected)
            {
                fill = _chart.GetColor(si);
                fill = this.AddTransparency(fill);
            }
            // calculate symbols style
            object symStroke = symStyle.Stroke;
            if (symStroke == null)
                symStroke = stroke;

            object symFill = symStyle.Fill;
            if (symFill == null)
                symFill = fill;

            engine.SetStroke(stroke);
            engine.SetStrokeThickness(st.StrokeThickness);
            engine.SetStrokePattern(st.StrokePattern);

            List<double> processedXs = new List<double>();
            List<double> processedYs = new List<double>();
            List<bool> negatives = altStyle != null && hasSymbols ? new List<bool>() : null;
            List<int> nullValueIndexes = new List<int>();

            bool rotated = this.Chart.IsRotated();
            bool isRadarChart = this.Chart is IRadarChart;

            var stk = this.Chart.Stacking;
            bool needStack = stk != Stacking.None;
            bool need100pc = stk == Stacking.Stacked100pc;

            if (IsCustomChartType(series))
            {
                needStack = need100pc = false;
            }

            bool interpolateNulls = this.GetOption<bool>("InterpolateNulls");
            bool hasInvalid = false;
            bool customSymbols = series.HasCustomSymbol;
            for (int i = 0; i < cnt; i++)
            {
                double xVal = manual ? xs[i] : i;
                double yVal = ys[i];
                // NaNs are allowed (used to 'break' the line and define different line segments)
                if (DataUtils.IsValid(xVal, yVal))
                {
                    if (needStack)
                    {
                        if (need100pc)
                        {
                            var abs = _dataInfo.getStackedAbsSum(xVal);
                            yVal = (abs != 0) ? yVal / abs : 0;
                        }
                        if (yVal >= 0)
                        {
                            double sv = 0;
                            if (stackPos.TryGetValue(xVal, out sv))
                            {
                                stackPos[xVal] = sv + yVal;
                            }
                            else
                                stackPos[xVal] = yVal;
                            yVal = stackPos[xVal];
                        }
                        else
                        {
                            double sv = 0;
                            if (stackNeg.TryGetValue(xVal, out sv))
                            {
                                stackNeg[xVal] = sv + yVal;
                            }
                            else
                                stackNeg[xVal] = yVal;
                            yVal = stackNeg[xVal];
                        }
                    }

                    DataPoint dp;

                    if (rotated)
                    {
                        dp = new DataPoint(si, i, yVal, xVal);
                        var x1 = convertX(yVal, xVal);
                        yVal = convertY(yVal, xVal);
                        xVal = x1;
                    }
                    else
                    {
                        dp = new DataPoint(si, i, xVal, yVal);
                        var x0 = xVal;
                        xVal = convertX(x0, yVal);
                        yVal = convertY(x0, yVal);
                    }

                    if (DataUtils.IsValid(xVal, yVal))
                    {
                        processedXs.Add(xVal);
                        processedYs.Add(yVal);
                        if (negatives != null)
                            negatives.Add(ys[i] < 0);

                        bool shouldDrawSymbol = true;
                        if (Flags == PlotterFlags.Symbols)
                        {
                            double customSize = GetSymbolSize(series, i);
                            if (!double.IsNaN(customSize))
                            {
                                symSize = customSize;
                                shouldDrawSymbol = symSize > 0;
                            }
                            else
                                shouldDrawSymbol = false;
                        }

                        if (shouldDrawSymbol)
                        {
                            var area = new CircleArea(new _Point(xVal, yVal), 0.5 * symSize);
                            area.Tag = dp;
                            HitTester.Add(area, si);
                        }
                    }
                    else
                    {
                        hasInvalid = true;
                        if (!interpolateNulls)
                        {
                            processedXs.Add(double.NaN);
                            processedYs.Add(double.NaN);
                            if (negatives != null)
                                negatives.Add(false);
                        }
                        else
                            nullValueIndexes.Add(processedXs.Count - 1);
                    }
                }
                else
                {
                    // just add NaNs to the end of the list
                    hasInvalid = true;
                    if (!interpolateNulls)
                    {
                        processedXs.Add(double.NaN);
                        processedYs.Add(double.NaN);
                        if (negatives != null)
                            negatives.Add(false);
                    }
                    else
                        nullValueIndexes.Add(processedXs.Count - 1);
                }
            }
            // draw lines
            if (hasLines)
            {
                if (!IsAnimating)
                    engine.SetClipRect(new _Rect(pr.Left - 1, pr.Top - 1, pr.Width + 2, pr.Height + 2));

                if (hasInvalid && !interpolateNulls)
                {
                    // draw nulls path
                    List<double> processedXs1 = new List<double>();
                    List<double> processedYs1 = new List<double>();
                    for (int i = 0; i < cnt; i++)
                    {
                        if (double.IsNaN(processedXs[i]))
                        {
                            if (processedXs1.Count > 1)
                            {
                                DrawLines(engine, processedXs1.ToArray(), processedYs1.ToArray());
                                var area = new LinesArea(processedXs1, processedYs1);
                                HitTester.Add(area, si);
                            }
                            processedXs1.Clear();
                            processedYs1.Clear();
                            continue;
                        }

                        processedXs1.Add(processedXs[i]);
                        processedYs1.Add(processedYs[i]);
                    }
                    if (processedXs1.Count > 1)
                    {
                        if (isRadarChart)
                        {
                            processedXs.Add(processedXs[0]);
                            processedYs.Add(processedYs[0]);
                        }
                        DrawLines(engine, processedXs1, processedYs1);
                        var area = new LinesArea(processedXs1, processedYs1);
                        HitTester.Add(area, si);
                    }
                }
                else
                {
                    if (isRadarChart)
                    {
                        processedXs.Add(processedXs[0]);
                        processedYs.Add(processedYs[0]);
                    }
                    DrawLines(engine, processedXs, processedYs);
                    var area = new LinesArea(processedXs, processedYs);
                    HitTester.Add(area, si);
                }
                engine.SetClipRect(null);
            }

            engine.SetStrokePattern(null);

            // draw symbols
            bool drawSymbols = hasSymbols && symSize > 0;
            if (customSymbols || drawSymbols)
            {
                engine.SetFill(symFill);
                if (fill == stroke && symStroke == null)
                    engine.SetStroke(0);
                else
                    engine.SetStroke(symStroke);
                engine.SetStrokeThickness(symStyle.StrokeThickness);

                cnt = System.Math.Min(processedXs.Count, processedYs.Count);

                pr.X -= 0.001;
                pr.Width += 0.002;
                pr.Y -= 0.001;
                pr.Height += 0.002;

                bool anim = IsAnimating;
                bool restoreFill = drawSymbols && (series.SymbolMarker == SymbolMarker.Circle ||
                    series.SymbolMarker == SymbolMarker.OpenTri ||
                    series.SymbolMarker == SymbolMarker.OpenInvertedTri ||
                    series.SymbolMarker == SymbolMarker.Square ||
                    series.SymbolMarker == SymbolMarker.OpenDiamond);

                for (int i = 0; i < cnt; i++)
                {
                    double x = processedXs[i];
                    double y = processedYs[i];

                    int symIndex = i;
                    for (int j = 0; j < nullValueIndexes.Count; j++)
                    {
                        if (i > nullValueIndexes[j])
                            symIndex++;
                    }

                    engine.SetFill(symFill);
                    engine.SetStroke(fill == stroke && symStroke == null ? 0 : symStroke);
                    engine.SetStrokeThickness(symStyle.StrokeThickness);
                    engine.SetStrokePattern(symStyle.StrokePattern);

                    if (anim || IsValid(x, y, pr))
                    {
                        if (drawSymbols)
                        {
                            bool sel = selSt != null && (selIndex == symIndex || isSelected);
                            bool neg = negatives != null && negatives[i];
                            if (sel)
                            {
                                engine.SetFill(selSt.Fill);
                                selSt.SetStroke(engine);
                            }
                            else if (neg)
                            {
                                engine.SetFill(altStyle.Fill);
                                altStyle.SetStroke(engine);
                            }

                            if (customSymbols)
                                DrawCustomSymbol(engine, series, symIndex, x, y, GetSymbolSize(series, symIndex), series.SymbolMarker);
                            else
                            {
                                if (restoreFill)
                                    engine.SetFill(null);
                                DrawSymbol(engine, x, y, GetSymbolSize(series, symIndex), series.SymbolMarker);
                            }
                        }
                        else
                        {
                            series.OnSymbolRendering(engine, symIndex, x, y);
                            series.OnSymbolRendered(engine, symIndex, x, y);
                        }
                    }
                }
            }
        }

        protected virtual double GetSymbolSize(ISeries series, int i)
        {
            return series.SymbolSize;
        }

        protected void DrawSymbol(IRenderEngine engine, double x, double y, double sz, SymbolMarker marker)
        {
            RenderUtils.DrawSymbol(engine, x, y, sz, marker);
        }

        void DrawCustomSymbol(IRenderEngine engine, ISeries series, int i, double x, double y, double sz, SymbolMarker marker)
        {
            if (series.OnSymbolRendering(engine, i, x, y))
                DrawSymbol(engine, x, y, sz, marker);
            series.OnSymbolRendered(engine, i, x, y);
        }

        bool IsValid(double x, double y, _Rect prect)
        {
            return DataUtils.IsValid(x) && DataUtils.IsValid(y) &&
                prect.Left <= x && prect.Right >= x &&
                prect.Top <= y && prect.Bottom >= y;
        }

        void DrawLines(IRenderEngine engine, IList<double> xs, IList<double> ys)
        {
            int cnt = xs.Count;
            int cnt2 = ys.Count;
            if (cnt != cnt2 || cnt < 2)
                return;

            if ((Flags & PlotterFlags.Splines) != 0)
            {
                var spline = new Spline(xs.ToArray(), ys.ToArray());
                var result = spline.Calculate(Chart.GetPlotRect());
                engine.DrawLines(result.Xs, result.Ys);
            }
            #region Step
            else if ((Flags & PlotterFlags.Step) != 0)
            {
                // create a new data points collection based on the original one by
                // inserting additional elements horizontally or vertically
                // in between each pair of two adjacent original data points.
                var stepXs = new List<double>();
                var stepYs = new List<double>();

                for (int i = 0; i < cnt; i++)
                {
                    stepXs.Add(xs.ElementAt(i));
                    stepYs.Add(ys.ElementAt(i));

                    if (i < cnt - 1)
                    {
                        if (_chart.IsRotated())
                        {
                            stepXs.Add(xs.ElementAt(i));
                            stepYs.Add(ys.ElementAt(i + 1));
                        }
                        else
                        {
                            stepXs.Add(xs.ElementAt(i + 1));
                            stepYs.Add(ys.ElementAt(i));
                        }
                    }
                }

                engine.DrawLines(stepXs.ToArray(), stepYs.ToArray());
            }
            #endregion
            else
            {
                engine.DrawLines(xs.ToArray(), ys.ToArray());
            }
        }
    }
}
