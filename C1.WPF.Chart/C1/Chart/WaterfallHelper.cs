/*
 * Turns a waterfall series' y data into the bar values it draws, and keeps its labels and legend
 * entries in step. GetValues with dim 0 builds running totals and inserts intermediate totals, an
 * optional start bar and a closing total. It also records in _intermediateTotalPos which slots are
 * intermediate totals. UpdateXItems must apply the same insertions to the x labels so both lists
 * stay aligned. GetYValues and IsIntermediateTotal read the state left by the last dim 0 call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace C1.Chart
{
    class WaterfallHelper
    {
        private IWaterfall _waterfall;
        private double[] _yValues;

        /// <summary>
        /// Runs parallel to the expanded value list: true marks an inserted intermediate total,
        /// false marks a start or total bar, and boxed doubles mark ordinary data points.
        /// </summary>
        private List<object> _intermediateTotalPos = new List<object>();

        public WaterfallHelper(IWaterfall waterfall)
        {
            _waterfall = waterfall;
        }

        public double[] GetValues(double[] original, int dim)
        {
            if (original == null)
            {
                return original;
            }

            // Only the y dimension (0) is transformed. Other dimensions pass through unchanged and
            // leave the stored state untouched.
            if (dim == 0)
            {
                _intermediateTotalPos.Clear();
                // Relative data becomes cumulative; for example, [10, -4, 6] gives [10, 6, 12].
                if (_waterfall.RelativeData)
                {
                    double topValue = 0;
                    double tmp = 0;
                    double[] accumulateValues = new double[original.Length];
                    for (int i = 0; i < accumulateValues.Length; i++)
                    {
                        tmp = original[i];
                        accumulateValues[i] = topValue + tmp;
                        topValue = accumulateValues[i];
                    }

                    _yValues = accumulateValues;
                }
                else
                {
                    _yValues = original;
                }

                var yValueList = _yValues.ToList();

                foreach (var value in yValueList)
                {
                    _intermediateTotalPos.Add(value);
                }

                if (yValueList.Count > 0)
                {
                    var intermediateTotalPositions = _waterfall.IntermediateTotalPositions;
                    var count = intermediateTotalPositions == null ? -1 : intermediateTotalPositions.Count;
                    if (_waterfall.ShowIntermediateTotal && count > 0)
                    {
                        // Positions are inserted from last to first. For ascending positions, this
                        // keeps each earlier index pointing at its slot in the unmodified list.
                        for (var i = count - 1; i >= 0; i--)
                        {
                            int index = intermediateTotalPositions[i];
                            // The inserted bar repeats the running total just before the position.
                            // For [10, 6, 12] and position 2 it copies 6, giving [10, 6, 6, 12].
                            // Position 0 copies the first value, and positions past the end copy
                            // the last.
                            var val = index == 0 ? yValueList[index] : yValueList[Math.Min(index, yValueList.Count) - 1];
                            if (yValueList.Count > index)
                            {
                                yValueList.Insert(index, val);
                                _intermediateTotalPos.Insert(index, true);
                            }
                            else
                            {
                                //index is out of yValueList limitation, so just add it
                                yValueList.Add(val);
                                _intermediateTotalPos.Add(true);
                            }
                        }
                    }

                    // The start bar is prepended after the intermediate totals, so the given
                    // positions count from the data and not from the start bar.
                    if (_waterfall.Start != null)
                    {
                        yValueList.Insert(0, (double)_waterfall.Start);
                        _intermediateTotalPos.Insert(0, false);
                    }

                    if (_waterfall.ShowTotal)
                    {
                        // The closing total repeats the final value, which with relative data is
                        // the sum of all changes.
                        yValueList.Add(yValueList[yValueList.Count - 1]);
                        _intermediateTotalPos.Add(false);
                    }
                }

                _yValues = yValueList.ToArray();
                return _yValues;
            }

            return original;
        }

        public void UpdateXItems(List<Object> items)
        {
            var intermediateTotalPositions = _waterfall.IntermediateTotalPositions;
            var count = intermediateTotalPositions == null ? -1 : intermediateTotalPositions.Count;
            if (_waterfall.ShowIntermediateTotal && count > 0)
            {
                // Labels may be a comma-separated string or a sequence of strings. labelsIndex
                // walks them backwards in step with the positions, and a missing label becomes an
                // empty string.
                var labels = _waterfall.IntermediateTotalLabels;
                if (labels != null)
                {
                    int index;
                    int labelsIndex = count - 1;
                    var arrLabels = new List<string>();

                    if (labels is string)
                    {
                        arrLabels = labels.ToString().Split(',').ToList();
                    }
                    else if (labels is IEnumerable<string>)
                    {
                        foreach (var item in (IEnumerable<string>)labels)
                        {
                            arrLabels.Add(item);
                        }
                    }

                    for (int i = count - 1; i >= 0; i--)
                    {
                        index = _waterfall.IntermediateTotalPositions[i];
                        string label = labelsIndex < arrLabels.Count ? arrLabels[labelsIndex] : string.Empty;
                        if (items.Count > index)
                        {
                            items.Insert(index, label);
                        }
                        else
                        {
                            //index is out of items limitation, so just add it
                            items.Add(label);
                        }

                        labelsIndex--;
                    }
                }
            }

            // Start and total labels are added in the same order as in GetValues, so each label
            // sits over its bar.
            if (_waterfall.Start != null)
            {
                items.Insert(0, _waterfall.StartLabel);
            }

            if (_waterfall.ShowTotal)
            {
                items.Add(_waterfall.TotalLabel);
            }
        }

        public double[] GetYValues()
        {
            return _yValues;
        }

        public bool IsIntermediateTotal(int index)
        {
            // The index refers to the expanded list built by GetValues. Only entries stored as
            // bool can report true, and only intermediate totals are stored as true.
            var obj = _intermediateTotalPos[index];
            if (obj.GetType() == typeof(bool))
            {
                return bool.Parse(obj.ToString());
            }

            return false;
        }

        public int GetLegendItemsCount()
        {
            // The legend shows rising and falling entries, plus a total entry when the closing
            // total is drawn.
            return _waterfall.ShowTotal ? 3 : 2;
        }

        public string GetLegendItemName(int index)
        {
            string retVal = string.Empty;
            if (_waterfall.Name != null)
            {
                string[] names = _waterfall.Name.Split(',');
                // Name is read as comma-separated legend names in index order; an index with no
                // matching name gives an empty string.
                if (names != null && names.Length >= index + 1)
                {
                    retVal = names[index].Trim();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Maps a legend index to a style: a negative index gives null, 0 gives Rising, 1 gives
        /// Falling and any higher index gives Total, matching the entries counted by
        /// GetLegendItemsCount.
        /// </summary>
        public _Style GetLegendStyles(int index)
        {
            if (index < 0)
            {
                return null;
            }

            IStyleProvider provider = (IStyleProvider)_waterfall;
            //original style
            _Style retVal = provider.GetStyle(null);
            if (index == 0)
            {
                return provider.GetStyle("Rising");
            }
            else if (index == 1)
            {
                return provider.GetStyle("Falling");
            }
            else
                return provider.GetStyle("Total");
        }
    }
}
