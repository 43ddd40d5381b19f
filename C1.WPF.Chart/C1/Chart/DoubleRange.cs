namespace C1.Chart
{
    /// <summary>
    /// Represents a range with double value.
    /// </summary>
    public class DoubleRange : IRange
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DoubleRange"/> class.
        /// </summary>
        /// <param name="name">The name of the range.</param>
        /// <param name="min">The minimum value of the range.</param>
        /// <param name="max">The maximum value of the range.</param>
        public DoubleRange(string name, double min, double max)
        {
            // No ordering is enforced: a min greater than max is stored as given.
            Name = name;
            Min = min;
            Max = max;
        }

        #region IRange members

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
    }
}
