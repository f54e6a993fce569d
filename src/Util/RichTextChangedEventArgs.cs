using System;

namespace AudioNote.Util
{
	/// <summary>
	/// Describes a change of a rich text store: the range that now holds the changed text and by how much the text
	/// grew or shrank.
	/// </summary>
	internal class RichTextChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Initialises the arguments for a change that left <paramref name="affectedRange"/> holding the new text.
		/// </summary>
		public RichTextChangedEventArgs(Range affectedRange, int lengthChange, bool isFormattingChange)
		{
			AffectedRange = affectedRange;
			// Negative when the text shrank, zero for a formatting change or a same-length
			// replacement.
			LengthChange = lengthChange;
			IsFormattingChange = isFormattingChange;
		}

		/// <summary>
		/// Initialises the arguments for a change that left <paramref name="length"/> characters of new text at
		/// <paramref name="start"/>.
		/// </summary>
		public RichTextChangedEventArgs(int start, int length, int lengthChange, bool isFormattingChange)
			: this(new Range(start, length), lengthChange, isFormattingChange)
		{
		}

		/// <summary>
		/// Gets the range that holds the new text.
		/// </summary>
		public Range AffectedRange { get; private set; }

		/// <summary>
		/// Gets the range the replaced text occupied before the change.
		/// </summary>
		public Range OldRange
		{
			// The old text began at the same start; its length is the new length less the change.
			// Replacing 5 characters at 10 with 8 gives AffectedRange (10, 8), LengthChange 3 and
			// OldRange (10, 5).
			get { return new Range(AffectedRange.Start, AffectedRange.Length - LengthChange); }
		}

		/// <summary>
		/// Gets the change in the length of the text: positive if it grew.
		/// </summary>
		public int LengthChange { get; private set; }

		/// <summary>
		/// Gets whether only the formatting changed, not the text.
		/// </summary>
		public bool IsFormattingChange { get; private set; }
	}

	/// <summary>
	/// Raised when the user has finished editing a rich text store.
	/// </summary>
	internal class TextEditFinishedEventArgs : EventArgs
	{
	}
}
