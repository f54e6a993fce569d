/*
 * Contracts for a sequence of attribute values that covers a given length, where each stored range
 * carries one value. The untyped interface works with object values. The generic one redeclares
 * the queries and setters with T and hides the object versions through new. Sub-sequences can be
 * copied out by range or by start and count, and written back or inserted. Changes raise
 * AttributesChanged and undoable-change events, and the interface offers separate suspend and
 * resume calls for change tracking and for undo.
 */
using System;
using System.Collections.Generic;

using AudioNote.Util.Undo;

namespace AudioNote.Util
{
	internal interface IAttributeSequence : ICloneable, IUndoable
	{
		/// <summary>
		/// Attribute change notification.
		/// </summary>
		event EventHandler<AttributeChangeEventArgs> AttributesChanged;

		IEnumerable<KeyValuePair<Range, object>> AttributeRanges { get; }
		Type AttributeType { get; }
		int Length { get; }

		void SetLength(int newLength);
		void AdjustForInsertion(Range range);
		void AdjustForInsertion(int pos, int count);
		void AdjustForRemoval(Range range);
		void AdjustForRemoval(int pos, int count);

		IAttributeSequence GetSubSequence(Range range);
		IAttributeSequence GetSubSequence(int start, int count);
		void ReplaceAttributes(int pos, IAttributeSequence subSequence);
		void ReplaceAttributes(Range range, IAttributeSequence subSequence);
		void InsertSubSequence(int pos, IAttributeSequence subSequence);

		/// <summary>
		/// Besides the value, this returns through effectiveRange the stored range that contains
		/// pos.
		/// </summary>
		object GetAttributeAtPos(int pos, out Range effectiveRange);
		object GetAttributeAtPos(int pos);
		void SetAttributeForRange(int start, int length, object value);
		void SetAttributeForRange(Range range, object value);

		void Clear();

		void SuspendChangeTracking();
		void ResumeChangeTracking();

		void SuspendUndo();
		void ResumeUndo();

		/// <summary>
		/// Returns true if this sequence contains any attributes.
		/// </summary>
		bool HasAttributes();
	}

	/// <summary>
	/// A caller holding this typed interface gets the T members, and a caller holding the base
	/// reference gets the object members. A class implementing both must supply both sets, with one
	/// set typically implemented explicitly.
	/// </summary>
	internal interface IAttributeSequence<T> : IAttributeSequence
	{
		new IEnumerable<KeyValuePair<Range, T>> AttributeRanges { get; }
		new IAttributeSequence<T> GetSubSequence(Range range);
		new IAttributeSequence<T> GetSubSequence(int start, int count);
		void ReplaceAttributes(int pos, IAttributeSequence<T> subSequence);
		void ReplaceAttributes(Range range, IAttributeSequence<T> subSequence);
		void InsertSubSequence(int pos, IAttributeSequence<T> subSequence);

		T GetAttributeAtPos(int pos, out Range effectiveRange);
		T GetAttributeAtPos(int pos);
		void SetAttributeForRange(int start, int length, T value);
		void SetAttributeForRange(Range range, T value);
	}
}
