using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

#if SILVERLIGHT
using Sys = System.Windows;
#else
using Sys = System.Threading;
#endif


namespace C1.Chart
{
    /// <summary>
    /// Replaces keywords in text with the values of a hit test result.
    /// </summary>
    internal class Keywords
    {
        private HitTestInfo _ht;
        private Dictionary<string, object> _words = new Dictionary<string, object>();

        public Keywords(HitTestInfo ht)
        {
            _ht = ht;
            if (ht.Series != null)
            {
                this["seriesName"] = ht.Series.Name;
                this["x"] = ht.X;
                this["value"] = this["y"] = ht.Y;
            }
            else
            {
                this["value"] = ht.Y;
            }
            if (ht.PointIndex >= 0)
                this["pointIndex"] = ht.PointIndex;
        }

        internal object this[string name]
        {
            get
            {
                return _words[name];
            }
            set
            {
                _words[name] = value;
            }
        }

        private string GetVar(string name, string fmt)
        {
            string s = "";
            object val = null;
            IMultiPieChart multipie;

            switch (name)
            {
                case "x":
                    val = string.IsNullOrEmpty(fmt) ? _ht._xfmt : _ht.X;
                    break;
                case "y":
                case "value":
                    val = string.IsNullOrEmpty(fmt) ? _ht._yfmt : _ht.Y;
                    break;
                case "seriesName":
                    if (_ht.Series != null)
                        val = _ht.Series.Name;
                    break;
                case "pointIndex":
                    if (_ht.PointIndex >= 0)
                        val = _ht.PointIndex;
                    break;
                case "name":
                    var pieChart = _ht.Chart as IPieChart;
                    if (pieChart != null)
                    {
                        string[] names = pieChart.GetNames();
                        if (names != null && _ht.PointIndex >= 0 && _ht.PointIndex < names.Length)
                            val = names[_ht.PointIndex];
                    }
                    else
                        val = string.IsNullOrEmpty(fmt) ? _ht._xfmt : _ht.X;
                    break;
                case "p":
                    // percentage for the pie
                    multipie = RenderUtils.AsMultiPie(_ht.Chart);
                    if (multipie != null && multipie.NGroups > 1)
                    {
                        double[] values_mp = multipie.GetValues(_ht.GroupIndex);
                        double sum_mp = DataUtils.GetAbsSum(values_mp);
                        if (_ht.PointIndex < values_mp.Length && sum_mp != 0)
                        {
                            val = 100 * values_mp[_ht.PointIndex] / sum_mp;
                        }
                    }
                    else if (_ht.Chart is ISunburst)
                    {
                        TreeItem item = (_ht.Chart as ISunburst).GetTreeItem(_ht.PointIndex);
                        if (item != null)
                        {
                            double sum = (_ht.Chart as IPieChart).GetSum();
                            if (sum != 0)
                            {
                                val = 100 * item.Value / sum;
                            }
                        }
                    }
                    else if (_ht.Chart is IPieChart)
                    {
                        double[] values = (_ht.Chart as IPieChart).GetValues();
                        double sum = (_ht.Chart as IPieChart).GetSum();
                        if (_ht.PointIndex < values.Length && sum != 0)
                        {
                            val = 100 * values[_ht.PointIndex] / sum;
                        }
                    }
                    break;

                case "P":
                    // percentage to the parent (only for SunBurst)
                    if (_ht.Chart is ISunburst)
                    {
                        TreeItem item = (_ht.Chart as ISunburst).GetTreeItem(_ht.PointIndex);
                        if (item != null)
                        {
                            if (item.ParentItem == null)
                            {
                                double sum = (_ht.Chart as IPieChart).GetSum();
                                if (sum != 0)
                                {
                                    val = 100 * item.Value / sum;
                                }
                            }
                            else
                            {
                                double sum = item.ParentItem.Items.Sum(i => i.Value);
                                if (sum != 0)
                                {
                                    val = 100 * item.Value / sum;
                                }
                            }
                        }
                    }
                    break;

                case "item":
                    val = _ht.Item;
                    break;
            }
            if (val == null)
                _words.TryGetValue(name, out val);
            if (val == null)
            {
                object item = _ht.Item;
                if (item != null)
                    val = DataUtils.GetValue(item, name);
            }
            if (val != null)
            {
                s = string.IsNullOrEmpty(fmt) ? val.ToString() : string.Format("{0:" + fmt + "}", val);
            }
            return s;
        }

        internal string Replace(string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;

            // variables in {} (do not support the case like { {x} })
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"\{(.*?)(:(.*?))?\}");
            string res = regex.Replace(s, (m) =>
            {
                string name = m.Groups[1].Value;
                string fmt = m.Groups[3].Value;
                return GetVar(name, fmt);
            });
            return res;
        }
    }
}
