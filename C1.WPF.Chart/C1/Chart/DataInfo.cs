using System;
using System.Collections.Generic;
using System.Linq;

#if !SILVERLIGHT
#endif

namespace C1.Chart
{
#if !SL
    [SmartAssembly.Attributes.DoNotObfuscateTypeAttribute]
#endif
    internal class DataInfo
    {
        public void Analyse(IList<ISeries> seriesList, bool isRotated, Stacking stacking, List<double> xvals, bool logx, bool logy)
        {
            minY = double.NaN;
            maxY = double.NaN;
            minX = double.NaN;
            maxX = double.NaN;
            minXp = double.NaN;
            minYp = double.NaN;
            dx = 0;

            Dictionary<double, double> sp = new Dictionary<double, double>(); // for stacked
            Dictionary<double, double> sn = new Dictionary<double, double>();
            Dictionary<double, double> sa = new Dictionary<double, double>();

            Dictionary<int, Dictionary<double, double>> stackG_sp = new Dictionary<int, Dictionary<double, double>>(); // for grouped stacked
            Dictionary<int, Dictionary<double, double>> stackG_sn = new Dictionary<int, Dictionary<double, double>>();
            Dictionary<int, Dictionary<double, double>> stackG_sa = new Dictionary<int, Dictionary<double, double>>();

            dataTypeX = null;
            dataTypeY = null;
            _xvals = xvals;

            // calc X variable
            _dxData.Clear();

            // count points
            npts = 0;
            for (int iser = 0; iser < seriesList.Count; iser++)
            {
                double[] vals = seriesList[iser].GetValues(0);
                if (vals != null)
                    npts += vals.Length;
            }

            if (xvals != null)
            {
                int nv = xvals.Count;
                for (int v = 0; v < nv; v++)
                {
                    double d = xvals[v];

                    // min/max on values
                    if (double.IsNaN(minX) || minX > d)
                    {
                        minX = d;
                    }
                    if (double.IsNaN(maxX) || maxX < d)
                    {
                        maxX = d;
                    }
                    if (d > 0)
                    {
                        if (double.IsNaN(minXp) || minXp > d)
                        {
                            minXp = d;
                        }
                    }
                    // deltax
                    if (v > 0)
                    {
                        double dxv = Math.Abs(d - xvals[v - 1]);
                        if (!double.IsNaN(dxv) && (dxv < dx || dx == 0))
                        {
                            dx = dxv;
                        }
                    }
                }
            }
            double min = double.NaN, max = double.NaN;

            for (int iser = 0; iser < seriesList.Count; iser++)
            {
                ISeries ise = seriesList[iser];
                bool samePlotArea = ise.ChartType.HasValue && !(ise.ChartType.Value == ise.Chart.ChartType);
                SeriesVisibility seriesVisibility = ise.Visibility;
                if (seriesVisibility == SeriesVisibility.Hidden || seriesVisibility == SeriesVisibility.Legend)
                {
                    continue;
                }
                
                // try find X values, index
                double[] xcoord = null;
                if (isRotated)
                {
                    if (ise.AxisX == null)
                    {
                        xcoord = ise.GetValues(1); //x-axis coords
                    }
                }
                else
                {
                    if (ise.AxisX == null)
                    {
                        xcoord = ise.GetValues(1); //x-axis coords
                    }
                }
                if (xcoord != null)
                {
                    if (dataTypeX == null && xcoord.Length > 0)
                    {
                        dataTypeX = ise.GetDataType(1);
                    }

                    double dxMax = 0;
                    for (int i = 0; i < xcoord.Length; i++)
                    {
                        double dataupx = xcoord[i];
                        if(DataUtils.IsValid(dataupx))
                        {
                            // min/max on values
                            if (double.IsNaN(minX) || minX > dataupx)
                            {
                                minX = dataupx;
                            }
                            if (double.IsNaN(maxX) || maxX < dataupx)
                            {
                                maxX = dataupx;
                            }
                            // deltax
                            if (i > 0)
                            {
                                double dxv = Math.Abs(dataupx - xcoord[i - 1]);
                                if (!double.IsNaN(dxv) && (dxv < dxMax || dxMax == 0))
                                {
                                    dxMax = dxv;
                                }
                            }
                        }
                    }
                    _dxData[iser] = dxMax;
                }
                
                // try find Y values
                double[] yvals = null;
                bool yAxisDefined = false;
                if (isRotated)
                {
                    yAxisDefined = ise.AxisX != null;
                    yvals = ise.GetValues(0);
                }
                else
                {
                    yAxisDefined = ise.AxisY != null;
                    yvals = ise.GetValues(0);
                }
                if (yvals != null)
                {
                    if(xcoord == null)
                    {
                        if (ise is IBoxWhisker)
                        {
                            if (double.IsNaN(minX) || minX > 0) minX = 0;
                            if (double.IsNaN(maxX) || maxX < ((IBoxWhisker)ise).GetXItemCount() - 1) maxX = ((IBoxWhisker)ise).GetXItemCount() - 1;
                        }
                        else if (xvals == null)
                        {
                            if (double.IsNaN(minX) || minX > 0) minX = 0;
                            if (double.IsNaN(maxX) || maxX < yvals.Length - 1) maxX = yvals.Length - 1;
                        }
                    }

                    if (dataTypeY == null && !yAxisDefined)
                    {
                        dataTypeY = ise.GetDataType(0);
                    }

                    if (double.IsNaN(min))
                    {
                        min = 0;
                    }
                    else if(xcoord == null && xvals == null)
                    {
                        min = Math.Min(min, 0);
                    }
                    if (double.IsNaN(max))
                    {
                        max = yvals.Length - 1;
                    }
                    else if (xcoord == null && xvals == null)
                    {
                        max = Math.Max(max, yvals.Length - 1);
                    }

                    if(!yAxisDefined)
                    {
                        // min/max on series values
                        for (int i = 0; i < yvals.Length; i++)
                        {
                            double datup = yvals[i];
                            double dataupx = xcoord != null && xcoord.Length > i ? xcoord[i] : xvals != null && xvals.Count > i ? xvals[i] : i;
                            if (DataUtils.IsValid(datup))
                            {
                                if (double.IsNaN(minY) || minY > datup)
                                {
                                    minY = datup;
                                }
                                if (double.IsNaN(maxY) || maxY < datup)
                                {
                                    maxY = datup;
                                }
                                if (datup > 0)
                                {
                                    if (double.IsNaN(minYp) || minYp > datup)
                                    {
                                        minYp = datup;
                                    }
                                }

                                if (!samePlotArea && stacking != Stacking.None)
                                {
                                    if (!((ise.Chart.ChartType == ChartType.Bar || ise.Chart.ChartType == ChartType.Column) && _groupData != null ) || !(_groupLength > 1)) 
                                    {
                                        //regular stacking
                                        if (datup > 0)
                                        {
                                            if (!sp.ContainsKey(dataupx))
                                            {
                                                sp[dataupx] = datup;
                                            }
                                            else
                                            {
                                                sp[dataupx] += datup;
                                            }
                                        }
                                        else
                                        {
                                            if (!sn.ContainsKey(dataupx))
                                            {
                                                sn[dataupx] = datup;
                                            }
                                            else
                                            {
                                                sn[dataupx] += datup;
                                            }
                                        }

                                        if (!sa.ContainsKey(dataupx))
                                        {
                                            sa[dataupx] = Math.Abs(datup);
                                        }
                                        else
                                        {
                                            sa[dataupx] += Math.Abs(datup);
                                        }
                                }
                                    else
                                {
                                        //grouped stacking
                                        int groupIndex = 0;
                                        _groupData.TryGetValue(iser, out groupIndex);
                                        if (datup > 0)
                                        {
                                            if (!stackG_sp.Keys.Contains(groupIndex))
                                            {
                                                stackG_sp[groupIndex] = new Dictionary<double, double>();
                                            }
                                            Dictionary<double, double> stack_sp = stackG_sp[groupIndex];
                                            if (!stack_sp.ContainsKey(dataupx))
                                            {
                                                stack_sp[dataupx] = datup;
                                            }
                                            else
                                            {
                                                stack_sp[dataupx] += datup;
                                            }
                                        }
                                        else
                                        {
                                            if (!stackG_sn.Keys.Contains(groupIndex))
                                            {
                                                stackG_sn[groupIndex] = new Dictionary<double, double>();
                                            }
                                            Dictionary<double, double> stack_sn = stackG_sn[groupIndex];
                                            if (!stack_sn.ContainsKey(dataupx))
                                            {
                                                stack_sn[dataupx] = datup;
                                            }
                                            else
                                            {
                                                stack_sn[dataupx] += datup;
                                            }
                                        }

                                        if (!stackG_sa.Keys.Contains(groupIndex))
                                        {
                                            stackG_sa[groupIndex] = new Dictionary<double, double>();
                                        }
                                        Dictionary<double, double> stack_sa = stackG_sa[groupIndex];
                                        if (!stack_sa.ContainsKey(dataupx))
                                        {
                                            stack_sa[dataupx] = Math.Abs(datup);
                                        }
                                        else
                                        {
                                            stack_sa[dataupx] += Math.Abs(datup);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                
                // dataRect can tell the chart range
                var drect = ise.GetDataRect(new _Rect(minX, minY, maxX - minX, maxY - minY));
                if (drect != null)
                {
                    _Rect rect = (_Rect)drect;
                    if (double.IsNaN(minX) || minX > rect.Left)
                    {
                        minX = rect.Left;
                    }
                    if (double.IsNaN(maxX) || maxX < rect.Right)
                    {
                        maxX = rect.Right;
                    }
                    if (double.IsNaN(minY) || minY > rect.Top)
                    {
                        minY = rect.Top;
                    }
                    if (double.IsNaN(maxY) || maxY < rect.Bottom)
                    {
                        maxY = rect.Bottom;
                    }
                }
            }


            if (double.IsNaN(minX))
                minX = min;
            if (double.IsNaN(maxX))
                maxX = max;
            
            if (stacking == Stacking.Stacked)
            {
                if (!(seriesList != null && seriesList.Count > 0 && (seriesList[0].Chart.ChartType == ChartType.Bar || seriesList[0].Chart.ChartType == ChartType.Column) && _groupData != null) || !(_groupLength > 1))
                {
                    foreach (var d in sp.Keys)
                    {
                        if (sp[d] > maxY)
                        {
                            maxY = sp[d];
                        }
                    }
                    foreach (var d in sn.Keys)
                    {
                        if (sn[d] < minY)
                        {
                            minY = sn[d];
                        }
                    }
                }
                else
                {
                    foreach (var d in stackG_sp.Values)
                    {
                        foreach (var k in d.Keys)
                        {
                            if (d[k] > maxY)
                            {
                                maxY = d[k];
                            }
                        }
                    }
                    
                    foreach (var d in stackG_sn.Values)
                    {
                        foreach (var k in d.Keys)
                        {
                            if (d[k] < minY)
                            {
                                minY = d[k];
                            }
                        }
                    }
                }
            }
            else if(stacking == Stacking.Stacked100pc)
            {
                minY = 0;
                maxY = 0;


                if (!(GroupLength > 1 && seriesList != null && seriesList.Count > 0 && (seriesList[0].Chart.ChartType == ChartType.Bar || seriesList[0].Chart.ChartType == ChartType.Column) && _groupData != null) || !(_groupLength > 1))
                {
                    foreach (double d in sa.Keys)
                    {
                        double sd = sa[d];
                        if (double.IsInfinity(sd) || sd == 0) continue;
                        double sp0, sn0;
                        if (!sp.TryGetValue(d, out sp0)) sp0 = double.NaN;
                        if (!sn.TryGetValue(d, out sn0)) sn0 = double.NaN;
                        if (!double.IsNaN(sp0))
                        {
                            maxY = sp0 / sd > maxY ? sp0 / sd : maxY;
                            sp0 = Math.Min(sp0 / sd, maxY);
                        }
                        if (!double.IsNaN(sn0))
                        {
                            minY = sn0 / sd < minY ? sn0 / sd : minY;
                            sn0 = Math.Max(sn0 / sd, minY);
                        }

                    }
                    stackAbs = sa;
                }
                else
                {
                    foreach (KeyValuePair<int, Dictionary<double, double>> kv in stackG_sa)
                    {
                        Dictionary<double, double> d = kv.Value;
                        int key = kv.Key;

                        foreach (double dKey in d.Keys)
                        {
                            double sd = d[dKey];
                            Dictionary<double, double> stack_sp = stackG_sp.Count > 0 && stackG_sp.Keys.Contains(key) ? stackG_sp[key] : null; 
                            Dictionary<double, double> stack_sn = stackG_sn.Count > 0 && stackG_sn.Keys.Contains(key) ? stackG_sn[key] : null; 
                            if (double.IsInfinity(sd) || sd == 0) continue;
                            double sp0 = double.NaN; 
                            double sn0 = double.NaN;
                            if (stack_sp != null) stack_sp.TryGetValue(dKey, out sp0);
                            if (stack_sn != null) stack_sn.TryGetValue(dKey, out sn0);
                            if (!double.IsNaN(sp0))
                            {
                                maxY = sp0 / sd > maxY ? sp0 / sd : maxY;
                                sp0 = Math.Min(sp0 / sd, maxY);
                            }
                            if (!double.IsNaN(sn0))
                            {
                                minY = sn0 / sd < minY ? sn0 / sd : minY;
                                sn0 = Math.Max(sn0 / sd, minY);
                            }
                        }
                    }
                    

                    stackGroupAbs = stackG_sa;
                }
            }
            if (logx)
            {
                if (isRotated)
                    minY = double.IsNaN(minYp) ? 1 : minYp;
                else
                    minX = double.IsNaN(minXp) ? 1 : minXp;
            }
            if (logy)
            {
                if (isRotated)
                    minX = double.IsNaN(minXp) ? 1 : minXp;
                else
                    minY = double.IsNaN(minYp) ? 1 : minYp;
            }
        }

        private void GetGroupLength()
        {
            if (_groupData == null)
                return;

            int countCategoric = _groupData.Where(p => p.Value < 0).Select(p => p.Value).Count();
            int countLinear = _groupData.Where(p => p.Value >= 0).Select(p => p.Value).Distinct().Count();
            _groupLength = countLinear + (countCategoric > 0 ? 1 : 0);
        }

        //Composes GroupData and calculates GroupLength
        internal void InitGroupData(IList<ISeries> series)
        {
            _groupData = new Dictionary<int, int>();
            _groupLength = 0;

            for (int i = 0; i < series.Count; i++)
            {
                int stackingGroup = series[i].StackingGroup;
                _groupData.Add(i, stackingGroup);
            }
            GetGroupLength();
        }
        // seriesIndex & group
        internal Dictionary<int, int> GroupData
        {
            get { return _groupData; }
        }
        internal int GroupLength
        {
            get { return _groupLength; }
        }

        public double getMinY()
        {
            return minY;
        }

        public double getMaxY()
        {
            return maxY;
        }

        public double getMinX()
        {
            return minX;
        }

        public double getMaxX()
        {
            return maxX;
        }

        public double getMinXp()
        {
            return minXp;
        }

        public double getMinYp()
        {
            return minYp;
        }

        public double getDeltaX()
        {
            return dx;
        }

        public double getDeltaX(int iser)
        {
            _dxData.TryGetValue(iser, out dx);
            return dx;
        }

        public DataType? GetDataTypeX()
        {
            return dataTypeX;
        }

        public DataType? GetDataTypeY()
        {
            return dataTypeY;
        }

        public double getStackedAbsSum(double key)
        {
            double absSumValue = double.NaN;
            stackAbs.TryGetValue(key, out absSumValue);
            return !double.IsNaN(absSumValue) ? absSumValue : 0;
        }

        public double getStackedAbsSum(int groupIndex, double key)
        {
            Dictionary<double, double> groupParticipants = null;
            stackGroupAbs.TryGetValue(groupIndex, out groupParticipants);
            if (groupParticipants == null)
            {
                return 0;
            }
            double absSumValue = double.NaN;
            groupParticipants.TryGetValue(key, out absSumValue);
            return !double.IsNaN(absSumValue) ? absSumValue : 0;
        }

        public List<double> getXVals()
        {
            return _xvals;
        }

        public int NPts
        {
            get { return npts; }
        }
        
        private double minY;
        private double maxY;
        private double minX;
        private double maxX;
        private double minXp;
        private double minYp;

        private DataType? dataTypeX;
        private DataType? dataTypeY;

        private List<double> _xvals;

        // for stacked 100pc
        private Dictionary<double, double> stackAbs = new Dictionary<double, double>();
        private Dictionary<int, Dictionary<double, double>> stackGroupAbs = new Dictionary<int, Dictionary<double, double>>();

        private double dx;

        private int npts = 0;

        private Dictionary<int, int> _groupData = null;
        private int _groupLength = 0;

        private Dictionary<int, double> _dxData = new Dictionary<int, double>();
    }
}
