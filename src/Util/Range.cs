using System;

namespace AudioNote.Util
{
	/// <summary>
	/// A range of positions (e.g. characters in a text), given by its start and length.
	/// </summary>
	internal struct Range : IEquatable<Range>
	{
		/// <summary>
		/// The first position in the range.
		/// </summary>
		public int Start;

		/// <summary>
		/// The number of positions in the range.
		/// </summary>
		public int Length;

		/// <summary>
		/// Gets or sets the position just after the range; setting it keeps the start and changes the length.
		/// </summary>
		public int End
		{
			get { return Start + Length; }
			// Nothing checks the value: setting End below Start gives a negative Length.
			set { Length = value - Start; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AudioNote.Util.Range"/> struct.
		/// </summary>
		/// <param name="start">Start.</param>
		/// <param name="length">Length.</param>
		public Range(int start, int length)
		{
			Start = start;
			Length = length;
		}

		/// <summary>
		/// Creates a range from its start and end positions.
		/// </summary>
		/// <returns>The range.</returns>
		/// <param name="start">Start.</param>
		/// <param name="end">End (exclusive).</param>
		public static Range FromStartEnd(int start, int end)
		{
			// For example, FromStartEnd(3, 7) gives Start 3 and Length 4.
			return new Range(start, end - start);
		}

		/// <summary>
		/// Determines whether the range contains the given position.
		/// </summary>
		/// <returns><c>true</c> if <paramref name="pos"/> lies in the range; otherwise, <c>false</c>.</returns>
		/// <param name="pos">Position.</param>
		public bool Contains(int pos)
		{
			// End is exclusive: [3, 7) contains 3 to 6 but not 7, and an empty range contains
			// nothing.
			return pos >= Start && pos < End;
		}

		public bool Equals(Range other)
		{
			return Start == other.Start && Length == other.Length;
		}

		public override bool Equals(object obj)
		{
			return obj is Range && Equals((Range)obj);
		}

		public override int GetHashCode()
		{
			// Combines both fields that Equals compares, so equal ranges hash alike.
			return HashCode.Combine(Start, Length);
		}

		public static bool operator ==(Range a, Range b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(Range a, Range b)
		{
			return !a.Equals(b);
		}

		public override string ToString()
		{
			// Half-open notation: a range with Start 3 and Length 4 prints as "[3, 7)".
			return String.Format("[{0}, {1})", Start, End);
		}
	}
}
