/*
 * Computes and draws error bars for one series exposed through IErrorBar. GetErrorValues turns the
 * series' first value array into plus or minus end values according to ErrorAmount. GetErrorValue
 * caches those arrays per direction until ClearCache runs, so ClearCache is needed whenever the
 * values or error settings change. DrawErrorBar gets the bar origin from GetStartPoint, converts
 * each end value through the series axis (or the chart's axis when the series has none), and
 * strokes the bar and an optional cap. GetDataRect widens a rectangle's value range so the bar
 * ends fit inside it.
 */
using System;
using System.Linq;
using System.Text;

namespace C1.Chart
{
    internal class ErrorBarHelper
    {
        /// <summary>
        /// Source of the values, error settings, axes, style and chart used by every method here.
        /// </summary>
        private IErrorBar _errorBar;

        /// <summary>
        /// Plus end values filled lazily by GetErrorValue and reset by ClearCache; null means not
        /// computed yet, or that nothing could be computed, in which case the next call tries
        /// again.
        /// </summary>
        private double[] _plusValues = null;

        private double[] _minusValues = null;

        /// <summary>
        /// Full cap length in device units; DrawErrorBar extends half of it to each side of the bar
        /// end.
        /// </summary>
        private const double CAP_WIDTH = 8;

        public ErrorBarHelper(IErrorBar errorBar)
        {
            _errorBar = errorBar;
        }

        /// <summary>
        /// Returns the end value of point index for one direction, building the whole array once
        /// through GetErrorValues and reusing it afterwards. Any type other than Plus is treated as
        /// Minus. Returns NaN when no array could be built; index must lie within the series' value
        /// array.
        /// </summary>
        public double GetErrorValue(ErrorValueType valueType, int index)
        {
            if (valueType == ErrorValueType.Plus)
            {
                if (_plusValues == null)
                {
                    _plusValues = GetErrorValues(valueType);
                }

                return _plusValues != null ? _plusValues[index] : double.NaN;
            }
            else
            {
                if (_minusValues == null)
                {
                    _minusValues = GetErrorValues(valueType);
                }

                return _minusValues != null ? _minusValues[index] : double.NaN;
            }
        }

        /// <summary>
        /// Mean of the valid entries of the first value array, used as the common origin of
        /// standard deviation bars; NaN when that array is null or empty.
        /// </summary>
        private double GetMean()
        {
            double[] values = _errorBar.GetValues(0);
            if (values != null
                && values.Length > 0)
            {
                return values.Where(v => DataUtils.IsValid(v)).Average();
            }

            return double.NaN;
        }

        /// <summary>
        /// Returns the standard deviation of the input series based on its mean and length.
        /// </summary>
        private double CalculateStandardDeviation(double[] values)
        {
            // Entries rejected by DataUtils.IsValid are left out of both the mean and the sum of
            // squares. The divisor is count - 1: for 2, 4, 6 the mean is 4, the squared gaps sum
            // to 8, 8 / 2 = 4, result 2. With one valid value this is 0 / 0, which gives NaN; with
            // none, Average throws.
            double mean = values.Where(v => DataUtils.IsValid(v)).Average();
            var valueList = values.Where(v => DataUtils.IsValid(v)).ToList();
            return
                Math.Sqrt(valueList
                    .Select(v => Math.Pow(v - mean, 2.0))
                    .Sum() / (valueList.Count - 1));
        }

        /// <summary>
        /// Returns the standard error of the input series based on its standard deviation divided by the square root of its length.
        /// </summary>
        private double CalculateStandardError(double[] values)
        {
            // The square root uses the full array length, invalid entries included, while the
            // deviation counts only valid ones. Example: deviation 2 over 4 entries gives 2 / 2 =
            // 1.
            return CalculateStandardDeviation(values) / Math.Sqrt(values.Length);
        }

        /// <summary>
        /// For an unrotated chart the end value goes through the Y axis and x is kept; when rotated
        /// it goes through the X axis and y is kept. Returns null for an invalid end value so the
        /// caller draws nothing for that side.
        /// </summary>
        public _Point? GetErrorValuePoint(ErrorValueType valueType, bool isRotated, int index, double x, double y)
        {
            double errorValue = GetErrorValue(valueType, index);
            if (DataUtils.IsValid(errorValue))
            {
                if (!isRotated)
                {
                    var axisY = GetAxisY();
                    return new _Point(x, axisY.Convert(errorValue));
                }
                else
                {
                    var axisX = GetAxisX();
                    return new _Point(axisX.Convert(errorValue), y);
                }
            }

            return null;
        }

        /// <summary>
        /// Stretches currentRect's value range over the data and over the bar ends enabled by
        /// Direction, keeping Left and Width. Returns currentRect unchanged when no value is valid.
        /// Example: values 2..8 with a fixed error of 1 in both directions give ends 1..9, so the
        /// rect starts at 1 with height 8.
        /// </summary>
        public _Rect? GetDataRect(_Rect currentRect)
        {
            double[] values = _errorBar.GetValues(0);
            if (values == null
                || values.Length == 0
                || !values.Where(v => DataUtils.IsValid(v)).Any())

            {
                return currentRect;
            }

            double minY = values.Where(v => DataUtils.IsValid(v)).Min();
            double maxY = values.Where(v => DataUtils.IsValid(v)).Max();
            if (_errorBar.Direction == ErrorBarDirection.Both
                || _errorBar.Direction == ErrorBarDirection.Plus)
            {
                double[] plusError = GetErrorValues(ErrorValueType.Plus);
                if (plusError != null
                    && plusError.Length > 0)
                {
                    // These arrays are built afresh by GetErrorValues rather than read from the
                    // cache; Min and Max use valid entries only.
                    double plusMinY = plusError.Where(v => DataUtils.IsValid(v)).Min();
                    double plusMaxY = plusError.Where(v => DataUtils.IsValid(v)).Max();
                    if (plusMinY < minY)
                    {
                        minY = plusMinY;
                    }

                    if (plusMaxY > maxY)
                    {
                        maxY = plusMaxY;
                    }
                }
            }

            if (_errorBar.Direction == ErrorBarDirection.Both
                || _errorBar.Direction == ErrorBarDirection.Minus)
            {
                double[] minusError = GetErrorValues(ErrorValueType.Minus);
                if (minusError != null
                    && minusError.Length > 0)
                {
                    double minusMinY = minusError.Where(v => DataUtils.IsValid(v)).Min();
                    double minusMaxY = minusError.Where(v => DataUtils.IsValid(v)).Max();
                    if (minusMinY < minY)
                    {
                        minY = minusMinY;
                    }

                    if (minusMaxY > maxY)
                    {
                        maxY = minusMaxY;
                    }
                }
            }

            return new _Rect(currentRect.Left, minY, currentRect.Width, maxY - minY);
        }

        /// <summary>
        /// For standard deviation bars every bar starts at the series mean on the value axis (Y, or
        /// X when rotated). For every other amount the bar starts at the data point itself.
        /// </summary>
        public _Point GetStartPoint(bool isRotated, double x, double y)
        {
            if (_errorBar.ErrorAmount == ErrorAmount.StandardDeviation)
            {
                var mean = GetMean();
                if (!isRotated)
                {
                    var axisY = GetAxisY();
                    return new _Point(x, axisY.Convert(mean));
                }
                else
                {
                    var axisX = GetAxisX();
                    return new _Point(axisX.Convert(mean), y);
                }
            }
            else
            {
                return new _Point(x, y);
            }
        }

        /// <summary>
        /// Prefers the series' own X axis and falls back to the chart's.
        /// </summary>
        private IAxis GetAxisX()
        {
            return _errorBar.AxisX != null ? _errorBar.AxisX : _errorBar.Chart.AxisX;
        }

        /// <summary>
        /// Prefers the series' own Y axis and falls back to the chart's.
        /// </summary>
        private IAxis GetAxisY()
        {
            return _errorBar.AxisY != null ? _errorBar.AxisY : _errorBar.Chart.AxisY;
        }

        /// <summary>
        /// Builds one end value per input entry, with NaN wherever the input is invalid. factory is
        /// -1 for Minus and +1 otherwise, so one formula serves both directions. Returns null when
        /// there are no values, when ErrorAmount matches no branch, or for Custom when the
        /// requested side's custom value is invalid.
        /// </summary>
        public double[] GetErrorValues(ErrorValueType valueType)
        {
            double[] errorValues = null;
            int factory = valueType == ErrorValueType.Minus ? -1 : 1;
            double[] values = _errorBar.GetValues(0);
            if (values != null
                && values.Length > 0)
            {
                if (_errorBar.ErrorAmount == ErrorAmount.StandardDeviation)
                {
                    // Standard deviation ends are the same for every valid point: mean plus or
                    // minus one deviation. Example: values 2, 4, 6 give 6 for Plus and 2 for
                    // Minus.
                    var mean = values.Where(v => DataUtils.IsValid(v)).Average();
                    var stdDev = CalculateStandardDeviation(values);
                    errorValues = new double[values.Length];
                    for (int i = 0; i < values.Length; i++)
                    {
                        if (DataUtils.IsValid(values[i]))
                        {
                            errorValues[i] = mean + stdDev * factory;
                        }
                        else
                        {
                            errorValues[i] = double.NaN;
                        }
                    }
                }
                else if (_errorBar.ErrorAmount == ErrorAmount.StandardError)
                {
                    var stdErr = CalculateStandardError(values);
                    // Each valid value is shifted by the standard error, e.g. value 10 with error
                    // 0.5 gives 10.5 and 9.5.
                    errorValues = values.Select(v => DataUtils.IsValid(v) ? v + (stdErr * factory) : double.NaN).ToArray();
                }
                else if (_errorBar.ErrorAmount == ErrorAmount.FixedValue)
                {
                    errorValues = values.Select(v => DataUtils.IsValid(v) ? v + (_errorBar.ErrorValue * factory) : double.NaN).ToArray();
                }
                else if (_errorBar.ErrorAmount == ErrorAmount.Percentage)
                {
                    // ErrorValue acts as a fraction of each value: 0.1 applied to 50 gives 55 for
                    // Plus and 45 for Minus.
                    errorValues = values.Select(v => DataUtils.IsValid(v) ? v + (v * _errorBar.ErrorValue * factory) : double.NaN).ToArray();
                }
                else if (_errorBar.ErrorAmount == ErrorAmount.Custom)
                {
                    // Custom uses separate amounts per side. Plus adds CustomPlusErrorValue and
                    // Minus subtracts CustomMinusErrorValue, so both amounts are given as positive
                    // distances from the value.
                    if (valueType == ErrorValueType.Plus
                        && DataUtils.IsValid(_errorBar.CustomPlusErrorValue))
                    {
                        errorValues = values.Select(v => DataUtils.IsValid(v) ? v + _errorBar.CustomPlusErrorValue : double.NaN).ToArray();
                    }

                    if (valueType == ErrorValueType.Minus
                        && DataUtils.IsValid(_errorBar.CustomMinusErrorValue))
                    {
                        errorValues = values.Select(v => DataUtils.IsValid(v) ? v - _errorBar.CustomMinusErrorValue : double.NaN).ToArray();
                    }
                }
            }

            return errorValues;
        }

        /// <summary>
        /// Draws point i at device position (x, y), once for each direction enabled by Direction.
        /// With Both, the plus and minus halves share one start point.
        /// </summary>
        public void DrawErrorBar(IRenderEngine engine, int i, double x, double y)
        {
            bool isRotated = _errorBar.Chart.IsRotated();
            _Point startPoint = GetStartPoint(isRotated, x, y);
            if (_errorBar.Direction == ErrorBarDirection.Both)
            {
                DrawErrorBar(engine, ErrorValueType.Plus, startPoint, isRotated, i, x, y);
                DrawErrorBar(engine, ErrorValueType.Minus, startPoint, isRotated, i, x, y);
            }
            else if (_errorBar.Direction == ErrorBarDirection.Plus)
            {
                DrawErrorBar(engine, ErrorValueType.Plus, startPoint, isRotated, i, x, y);
            }
            else if (_errorBar.Direction == ErrorBarDirection.Minus)
            {
                DrawErrorBar(engine, ErrorValueType.Minus, startPoint, isRotated, i, x, y);
            }
        }

        /// <summary>
        /// Draws nothing when the end value is invalid. The ErrorBar style, when present, sets the
        /// stroke before the bar is drawn. A Cap end adds a CAP_WIDTH line centred on the end and
        /// perpendicular to the bar: horizontal when unrotated, vertical when rotated.
        /// </summary>
        private void DrawErrorBar(IRenderEngine engine, ErrorValueType valueType, _Point startPoint, bool isRotated, int i, double x, double y)
        {
            var point = GetErrorValuePoint(valueType, isRotated, i, x, y);
            if (point != null)
            {
                var style = ((IStyleProvider)_errorBar).GetStyle("ErrorBar");
                if (style != null)
                {
                    engine.SetStroke(style.Stroke);
                    engine.SetStrokeThickness(style.StrokeThickness);
                }

                _Point pt = point.Value;
                engine.DrawLine(startPoint.X, startPoint.Y, pt.X, pt.Y);
                if (_errorBar.EndStyle == ErrorBarEndStyle.Cap)
                {
                    double capWidth = CAP_WIDTH / 2;
                    if (!isRotated)
                    {
                        engine.DrawLine(pt.X - capWidth, pt.Y, pt.X + capWidth, pt.Y);
                    }
                    else
                    {
                        engine.DrawLine(pt.X, pt.Y - capWidth, pt.X, pt.Y + capWidth);
                    }
                }
            }
        }

        /// <summary>
        /// Drops both cached arrays so the next GetErrorValue call rebuilds them.
        /// </summary>
        public void ClearCache()
        {
            _plusValues = null;
            _minusValues = null;
        }
    }
}
