using System;
using C1.WPF.Chart;

namespace C1.WPF.Chart
{
    /// <summary>
    /// Provides data for series events.
    /// </summary>
    public class SeriesEventArgs : EventArgs
    {
        /// <summary>
        /// This is set only in the constructor and has no setter, so handlers cannot replace the
        /// series.
        /// </summary>
        private Series _series;

        internal SeriesEventArgs(Series series)
        {
            _series = series;
        }

        /// <summary>
        /// Gets the series.
        /// </summary>
        public Series Series
        {
            get 
            {
                return _series;
            }
        }
    }
}
