/*
 * Groups (category, value) pairs by category and builds one BoxData for each category, passing
 * along the owner's quartile calculation and outlier settings. The boxes are built once, in the
 * constructor, and nothing here rebuilds them. Callers then read the box list, the box count, a
 * box by flat index, or every box's values joined in box order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using C1.Util;

namespace C1.Chart
{
    internal class BoxWhiskerHelper
    {
        IBoxWhisker _boxWhisker = null;
        List<Tuple<object, double>> _sourceData = null;
        List<BoxData> _data = new List<BoxData>();

        public BoxWhiskerHelper(IBoxWhisker boxWhisker, List<Tuple<object, double>> sourceData) 
        {
            _boxWhisker = boxWhisker;
            _sourceData = sourceData;
            ParseData();
        }

        private void ParseData() 
        {
            // GroupBy uses the category's default equality and keeps groups in order of first
            // appearance, so boxes follow the order in which categories first occur, and each
            // box's values keep their source order.
            var groupItems = _sourceData.GroupBy(i => i.Item1)
                .Select(g => new { Categroy = g.Key, Values = g.Select(i => i.Item2).ToList() });

            foreach (var item in groupItems)
            {
                _data.Add(new BoxData(item.Categroy, item.Values, _boxWhisker.QuartileCalculation, _boxWhisker.ShowOutliers));
            }
        }

        public List<BoxData> GetBoxData() { return _data; }

        public List<object> UpdateXItems(List<object> items)
        {
            if (items != null && items.Count > 0)
            {
                // Drops duplicates but keeps first-occurrence order, e.g. [A, B, A] becomes [A,
                // B]; null or empty input is returned as it is.
                var list = items.GroupBy(i => i).Select(g => g.Key).ToList();
                return list;
            }
            return items;
        }

        public int GetXItemCount() 
        {
            return _data.Count;
        }

        public object GetItem(int i)
        {
            // Integer division maps each run of nine flat indices to one box: 0–8 give box 0 and
            // 9–17 give box 1. Because division truncates toward zero, -8 to -1 also give box 0,
            // and any result outside the list returns null.
            int NewCatID = i / 9;
            if (NewCatID >= 0 && NewCatID < _data.Count)
            {
                return _data[NewCatID];
            }
            return null;
        }

        public double[] GetValues() 
        {
            // Joins each box's Values in box order into one array.
            return _data.SelectMany(i => i.Values).ToArray();
        }
    }
}
