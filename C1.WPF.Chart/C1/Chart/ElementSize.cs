namespace C1.Chart
{
    /// <summary>
    /// Represents an element min/max/preffered size.
    /// </summary>
    public class ElementSize
    {
        /// <summary>
        /// Gets or sets type of size.
        /// </summary>
        public ElementSizeType SizeType { get; set; }

        /// <summary>
        /// Gets or sets value in screen units.
        /// </summary>
        public double Value { get; set; }

		/// <summary>
		/// Compares two sizes.
		/// </summary>
		/// <param name="size1">First size</param>
		/// <param name="size2">Second size</param>
		/// <returns>Whether sizes are equal</returns>
		public static bool operator ==(ElementSize size1, ElementSize size2)
		{
			// The same reference, including both null, counts as equal, so two null sizes are
			// never dereferenced.
			if (ReferenceEquals(size1, size2)) return true;
			// Exactly one null operand means unequal; past this line both operands are non-null.
			if (ReferenceEquals(size1, null) || ReferenceEquals(size2, null)) return false;
			return size1.SizeType == size2.SizeType && size1.Value == size2.Value;
		}

		/// <summary>
		/// Compares two sizes.
		/// </summary>
		/// <param name="size1">First size</param>
		/// <param name="size2">Second size</param>
		/// <returns>Whether sizes are not equal</returns>
		public static bool operator !=(ElementSize size1, ElementSize size2)
		{
			return !(size1 == size2);
		}

		/// <summary>
		/// Compares this size with another object.
		/// </summary>
		/// <param name="obj">Another object</param>
		/// <returns>Whether objects are equal</returns>
		public override bool Equals(object obj)
		{
			// A null obj fails the type test, so Equals(null) returns false.
			if (!(obj is ElementSize)) return false;
			ElementSize size = (ElementSize)obj;
			// Equals delegates to the operator, so it and == share one rule: same SizeType and
			// same Value.
			return this == size;
		}

		/// <summary>
		/// Gets hash code for this object.
		/// </summary>
		/// <returns>Object's hash code</returns>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
