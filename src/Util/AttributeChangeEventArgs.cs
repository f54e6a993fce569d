using System;

namespace AudioNote.Util
{
	internal class AttributeChangeEventArgs : EventArgs
	{
		public IAttributeSequence Sequence
		{
			get; private set;
		}

		public Range OldRange
		{
			get; private set;
		}

		/// <summary>
		/// positive = range "grows"
		/// negative = range "shrinks"
		/// zero = no change in length, e.g. just changing some attributes.
		/// </summary>
		public int LengthChange
		{ 
			get; private set;
		}

		/// <summary>
		/// Keeps OldRange.Start, so only the length moves, e.g. old (5, 10) with LengthChange -3
		/// gives (5, 7).
		/// </summary>
		public Range NewRange
		{
			get
			{
				return new Range(OldRange.Start, OldRange.Length + LengthChange);
			}
		}

		public AttributeChangeEventArgs(IAttributeSequence sequence, Range oldRange, int lengthChange)
		{
			Sequence = sequence;
			OldRange = oldRange;
			LengthChange = lengthChange;
		}
	}
}
