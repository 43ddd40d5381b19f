using System;

namespace C1.Chart
{
    /// <summary>
    /// Represents a range with <see cref="DateTime"/> value.
    /// </summary>
    public class TimeRange : IRange
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeRange"/> class.
        /// </summary>
        /// <param name="name">The name of the range.</param>
        /// <param name="min">The minimum value of the range.</param>
        /// <param name="max">The maximum value of the range.</param>
        public TimeRange(string name, DateTime min, DateTime max)
        {
            // Going through TimeMin and TimeMax stores the dates in Min and Max as OLE Automation
            // date numbers.
            Name = name;
            TimeMin = min;
            TimeMax = max;
        }

        #region IRange member

        /// <summary>
        /// Gets or sets the name of the range.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the minimum value of the range.
        /// </summary>
        public double Min { get; set; }

        /// <summary>
        /// Gets or sets the maximum value of the range.
        /// </summary>
        public double Max { get; set; }

        #endregion

        /// <summary>
        /// Gets or sets <see cref="DateTime"/> value of the minimum value of the range.
        /// </summary>
        public DateTime TimeMin
        {
            // The value is derived from Min on every read, so setting Min directly also changes
            // TimeMin, and TimeMax follows Max the same way.
            get { return DataUtils.FromOADate(Min); }
            set { Min = DataUtils.ToOADate(value); }
        }

        /// <summary>
        /// Gets or sets <see cref="DateTime"/> value of the maximum value of the range.
        /// </summary>
        public DateTime TimeMax
        {
            get { return DataUtils.FromOADate(Max); }
            set { Max = DataUtils.ToOADate(value); }
        }
    }
}
