/*
 * Stores one attribute value per position as a run-length list of (start, value) pairs sorted by
 * start, the first at 0, each run reaching the next start or the length. Lookups binary-search the
 * starts for the run holding a position; edits splice that list, comparing values at the splice
 * edges so equal neighbours stay merged there. Each edit raises AttributesChanged and, with before
 * and after subsequences, an UndoableChange carrying an AttributeChangeUndoStep. Compound edits
 * suspend both around their inner calls so callers get one event and one undo step.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using AudioNote.Util.Undo;

namespace AudioNote.Util
{
	internal class AttributeSequence<T> : IAttributeSequence<T>, ICloneable, IUndoable
	{
		/// <summary>
		/// Raised after the runs are updated, with the range before the edit and the signed length
		/// change.
		/// </summary>
		public event EventHandler<AttributeChangeEventArgs> AttributesChanged;
		/// <summary>
		/// Raised per edit while undo is enabled, with the before and after subsequences.
		/// </summary>
		public event EventHandler<UndoableChangeEventArgs> UndoableChange;
		public event EventHandler<ChainedEventArgs> ChainedEvent;
		
		// Internal representation is a runlength coded sequence

		List<KeyValuePair<int,T>> values;
		/// <summary>
		/// Number of positions covered; the last run ends here rather than at a key.
		/// </summary>
		int length;
		
		// Mutation controller variables

		int suspendChangeTrackingCount;
		/// <summary>
		/// Both counters nest: tracking and undo are enabled only at zero, so every suspend needs a
		/// matching resume.
		/// </summary>
		int suspendUndoCount;
		
		public Type AttributeType
		{
			get { return typeof(T); }
		}
		
		public int Length
		{
			get { return length; }
		}
		
		IEnumerable<KeyValuePair<Range,object>> IAttributeSequence.AttributeRanges
		{
			get
			{
				foreach(var rangeValue in AttributeRanges)
					yield return new KeyValuePair<Range,object>(rangeValue.Key, rangeValue.Value);
			}
		}

		public IEnumerable<KeyValuePair<Range,T>> AttributeRanges
		{
			get
			{
				int numValues = values.Count;

				for(int i = 0; i < numValues; ++i)
				{
					int pos = values[i].Key;
					int posEnd;
					
					// Each run ends where the next starts and the last at the length; starts 0 and
					// 5 with length 10 give (0,5) and (5,5).
					if(i == numValues - 1)
						posEnd = length;
					else
						posEnd = values[i + 1].Key;
					
					yield return new KeyValuePair<Range,T>(new Range(pos, posEnd - pos), values[i].Value);
				}
			}
		}
		
		//
		// Constructors
		//
		
		public AttributeSequence()
		{
			values = new List<KeyValuePair<int,T>>();
			length = 0;
			// A default run at 0 keeps the list non-empty with its first key at 0, which lookups
			// rely on.
			values.Add(new KeyValuePair<int,T>(0, default(T)));
			
			suspendChangeTrackingCount = 0;
			suspendUndoCount = 0;
		}
		
		//
		// Getting attribute values
		//
		
		public T GetAttributeAtPos(int pos, out Range effectiveRange)
		{
			// Negative positions give the default value and an empty range rather than indexing
			// the list.
			if(pos < 0)
			{
				effectiveRange = new Range(pos, 0);
				return default(T);
			}
			
			int index = GetNearestAttributeChangeIndex(pos);
			
			if(index < 0)
				index = ~index;
		
			effectiveRange.Start = values[index].Key;
			
			if(index >= values.Count - 1)
				effectiveRange.Length = length - effectiveRange.Start;
			else
				effectiveRange.Length = values[index + 1].Key - effectiveRange.Start;
				
			return values[index].Value;
		}
		
		object IAttributeSequence.GetAttributeAtPos(int pos, out Range effectiveRange)
		{
			return GetAttributeAtPos(pos, out effectiveRange);
		}

		public T GetAttributeAtPos(int pos)
		{
			Range r;
			return GetAttributeAtPos(pos, out r);
		}

		object IAttributeSequence.GetAttributeAtPos(int pos)
		{
			return GetAttributeAtPos(pos);
		}
		
		//
		// Modifying attribute values
		//
		
		public void SetAttributeForRange(int start, int length, T value)
		{
			SetAttributeForRange(new Range(start, length), value);
		}
		
		void IAttributeSequence.SetAttributeForRange(int start, int length, object value)
		{
			SetAttributeForRange(start, length, (T)value);
		}
		
		public void SetAttributeForRange(Range range, T value)
		{
			// The range is cut at the length and empty ranges are ignored, so setting never grows
			// the sequence.
			if(range.End > length)
				range.End = length;
				
			if(range.Length <= 0)
				return;
				
			AttributeSequence<T> undoSeq = null;
			
			// Old values are copied before the list changes, as the undo side.
			if(UndoEnabled)
				undoSeq = GetSubSequence(range);
				
			// Work out the index where the first modification occurs, and its
			// new value at the given range start position
			
			int beginIndex = GetNearestAttributeChangeIndex(range.Start);
			int beginAttribPos = values[beginIndex].Key;
			T startValue = values[beginIndex].Value;

			// A run starting exactly at range.Start is removed, so the value to compare with is
			// the one before it, or default at 0; otherwise the containing run stays, truncated by
			// the entry inserted after it.
			if(beginAttribPos == range.Start)
			{
				if(beginIndex > 0)
					startValue = values[beginIndex - 1].Value;
				else
					startValue = default(T);
			}
			else
				beginIndex++;

			// Work out the index where the last modification occurs, and its
			// current value at the given range end position

			int endIndex = GetNearestAttributeChangeIndex(range.End);
			// endValue is the value in force at range.End, read before removal so it can resume
			// there.
			int endAttribPos = values[endIndex].Key;
			T endValue = values[endIndex].Value;
			
			// Remove the values that are covered by the given range
			
			if(endIndex >= beginIndex)
				values.RemoveRange(beginIndex, endIndex - beginIndex + 1);
				
			// Write in the new attributes to the beginning
			
			int spliceIx = beginIndex;
			
			// A start entry is written only when the value differs from the one before, so equal
			// runs merge; at 0 it is always written to keep the first key 0.
			if(range.Start == 0 || !AreAttributesEqual(startValue, value))
			{
				values.Insert(spliceIx, new KeyValuePair<int,T>(range.Start, value));
				spliceIx++;
			}
			
			// Restore the original attributes at the range end if necessary

			if(!AreAttributesEqual(endValue, value))
			{
				// The old value resumes at range.End unless the range reaches the end. Example:
				// starts 0 A and 5 B, length 10, setting (2,4) to C gives 0 A, 2 C, 6 B.
				if(range.End < length)
					values.Insert(spliceIx, new KeyValuePair<int,T>(range.End, endValue));
			}
			
			if(ChangeTrackingEnabled)
			{
				AttributeChangeEventArgs args = new AttributeChangeEventArgs(this, range, 0);
				OnAttributesChanged(args);
			}
				
			if(UndoEnabled)
			{
				// The after side is a fresh sequence of the range's length holding only the new
				// value.
				AttributeSequence<T> doSeq = new AttributeSequence<T>();
				
				doSeq.SuspendChangeTracking();
				doSeq.SuspendUndo();
				
				try
				{
					doSeq.SetLength(range.Length);
					doSeq.SetAttributeForRange(0, range.Length, value);
				}
				finally
				{
					doSeq.ResumeUndo();
					doSeq.ResumeChangeTracking();
				}

				AttributeChangeUndoStep undoStep = new AttributeChangeUndoStep(this, range.Start, undoSeq, doSeq);
				OnUndoableChange(new UndoableChangeEventArgs(undoStep));
			}
		}
		
		void IAttributeSequence.SetAttributeForRange(Range range, object value)
		{
			SetAttributeForRange(range, (T)value);
		}
		
		//
		// Changing the length of the sequence
		//
		
		public void SetLength(int newLength)
		{
			if(newLength < 0)
				throw new ArgumentOutOfRangeException("newLength");
				
			if(length < newLength)
				AdjustForInsertion(length, newLength - length);
			else if(length > newLength)
				AdjustForRemoval(newLength, length - newLength);
		}
		
		//
		// Increasing the length of the sequence
		//
		
		public void AdjustForInsertion(Range range)
		{
			AdjustForInsertion(range.Start, range.Length);
		}
		
		public void AdjustForInsertion(int pos, int count)
		{
			if(pos < 0)
				throw new ArgumentOutOfRangeException("pos");
				
			if(count < 0)
				throw new ArgumentOutOfRangeException("count");
				
			if(count == 0)
				return;
				
			// An insertion past the end moves to the end and grows to cover the gap: length 10,
			// pos 12, count 3 become pos 10, count 5.
			if(pos > length)
			{
				count += pos - length;
				pos = length;
			}

			length += count;
			
			// Shift all subsequent ranges, so that the ranges follow the same distribution
			// as originally, with an additional chunk of text with initially empty attributes
			
			int index = GetNearestAttributeChangeIndex(pos);
			int attribPos = values[index].Key;
			
			// Shifting starts after the run holding pos, but includes a run starting exactly at
			// pos, so inserted positions take the preceding run's value; at 0 the first entry
			// stays put to keep key 0 and the inserted positions take its value. Example: starts 0
			// A and 5 B, inserting 2 at 5 moves B to 7 and 5..6 read A.
			if(attribPos != pos || pos == 0)
				index++;

			for(int i = index; i < values.Count; i++)
			{
				KeyValuePair<int,T> pair;
				
				pair = values[i];
				values[i] = new KeyValuePair<int,T>(pair.Key + count, pair.Value);
			}	
			
			if(ChangeTrackingEnabled)
			{
				AttributeChangeEventArgs args = new AttributeChangeEventArgs(this, new Range(pos,0), count);
				OnAttributesChanged(args);
			}

			if(UndoEnabled)
			{
				// Undo's after side is the inserted span, read after the shift.
				AttributeSequence<T> oldAttribs = new AttributeSequence<T>();
				AttributeSequence<T> newAttribs = GetSubSequence(new Range(pos, count));

				AttributeChangeUndoStep undoStep = new AttributeChangeUndoStep(this, pos, oldAttribs, newAttribs);
				OnUndoableChange(new UndoableChangeEventArgs(undoStep));
			}
		}
		
		//
		// Decreasing the length of the sequence
		//
		
		public void AdjustForRemoval(Range range)
		{
			AdjustForRemoval(range.Start, range.Length);
		}
		
		public void AdjustForRemoval(int pos, int count)
		{
			if(pos < 0)
				throw new ArgumentOutOfRangeException("pos");
				
			// pos and the end are clamped to the length and count recomputed, so a removal past
			// the end shrinks and one wholly beyond does nothing.
			int end = pos + count;

			if(end > length)
				end = length;
				
			if(pos > length)
				pos = length;
				
			count = end - pos;
			
			if(count == 0)
				return;
				
			AttributeSequence<T> oldAttribs = null;
			
			if(UndoEnabled)
				oldAttribs = GetSubSequence(pos, count);

			// Work out the index where the first modification occurs, and its
			// attribute value at the given position
			
			int beginIndex = GetNearestAttributeChangeIndex(pos);
			int beginAttribPos = values[beginIndex].Key;

			// Work out the index where the last modification occurs, and its
			// attribute value at the position one point beyond the end of the
			// given range
			
			int endIndex = GetNearestAttributeChangeIndex(pos + count);
			// endValue is the value just after the removed span, which those positions keep once
			// they close up.
			T endValue = values[endIndex].Value;
			
			T beginValue;
			int spliceIx;

			// If a run starts at pos, splicing begins with it and the value before pos comes from
			// the previous run, or default at 0; otherwise the containing run keeps its head.
			if(beginAttribPos == pos)
			{
				// attributes boundaries line up for the given range
				// begin the deletion from the same point
				
				spliceIx = beginIndex;
				
				if(beginIndex == 0)
					beginValue = default(T);
				else
					beginValue = values[beginIndex - 1].Value;
			}
			else
			{
				beginValue = values[beginIndex].Value;
				spliceIx = beginIndex + 1;
			}
			
			// Runs after the one holding the span's end lie beyond it and just move back by count.
			int postSpliceIx = endIndex + 1;
				
			// Shift all subsequent ranges, so that the ranges follow the same distribution
			// as originally, but accounting for the difference in length
			
			for(int i = postSpliceIx; i < values.Count; i++)
			{
				KeyValuePair<int,T> pair;
				
				pair = values[i];
				pair = new KeyValuePair<int,T>(pair.Key - count, pair.Value);
				values[i] = pair;
			}	
			
			// Remove all of the ranges that are eliminated, as segments of
			// text with attributes are removed.
			
			if(spliceIx <= endIndex)
				values.RemoveRange(spliceIx, endIndex - spliceIx + 1);

			// If required, restore the range at the correct position
			
			if(pos == 0 || (!AreAttributesEqual(beginValue, endValue) && pos != length - count))
			{
				// An entry at pos with endValue is restored when pos is 0, keeping key 0, or when
				// the value before differs and the removal did not reach the end. Example: starts
				// 0 A, 2 C, 6 B, length 10, removing 4 at 3 gives 0 A, 2 C, 3 B and length 6.
				KeyValuePair<int,T> pair = new KeyValuePair<int,T>(pos, endValue);
				values.Insert(spliceIx, pair);
			}
			
			// Updated only after the splice, since the end test above uses the old length.
			length -= count;
			
			if(ChangeTrackingEnabled)
			{
				Range changedRange = new Range(pos, count);
				AttributeChangeEventArgs args = new AttributeChangeEventArgs(this, changedRange, -count);
				OnAttributesChanged(args);
			}
						
			if(UndoEnabled)
			{
				// Undo records the removed values as before and an empty sequence as after.
				AttributeChangeUndoStep undoStep = new AttributeChangeUndoStep(this, pos, oldAttribs, new AttributeSequence<T>());
				OnUndoableChange(new UndoableChangeEventArgs(undoStep));
			}
		}
		
		//
		// Obtaining sub-sequences
		//
		
		public AttributeSequence<T> GetSubSequence(Range range)
		{
			return GetSubSequence(range.Start, range.Length);
		}

		IAttributeSequence IAttributeSequence.GetSubSequence(Range range)
		{
			return GetSubSequence(range);
		}
		
		IAttributeSequence<T> IAttributeSequence<T>.GetSubSequence(Range range)
		{
			return GetSubSequence(range);
		}

		public AttributeSequence<T> GetSubSequence(int start, int count)
		{
			if(start < 0)
				throw new ArgumentOutOfRangeException("start");
			
			if(count < 0)
				throw new ArgumentOutOfRangeException("count");
				
			AttributeSequence<T> result = new AttributeSequence<T>();
			
			if(count == 0)
				return result;
				
			// Copy the attribute ranges that intersect the given range, then
			// adjust to produce a range that starts are zero
						
			int beginIndex = GetNearestAttributeChangeIndex(start);
			// Copies runs from the one holding start to the one holding the span's last position.
			int endIndex = GetNearestAttributeChangeIndex(Math.Max(start, start + count - 1));
			int endAttribPos = values[endIndex].Key;

			result.values.Clear();
			
			for(int i = beginIndex; i <= endIndex; i++)
			{
				KeyValuePair<int,T> pair;
				
				pair = values[i];
				// Keys shift by -start and clamp at 0, so the first copied run starts at 0 even if
				// it began earlier. Example: starts 0 A, 2 C, 6 B, taking 4 from 3 gives 0 C, 3 B,
				// length 4.
				pair = new KeyValuePair<int,T>(Math.Max(0, pair.Key - start), pair.Value);
				result.values.Add(pair);
			}

			result.length = count;
			
			return result;
		}
		
		IAttributeSequence IAttributeSequence.GetSubSequence(int start, int count)
		{
			return GetSubSequence(start, count);
		}
		
		IAttributeSequence<T> IAttributeSequence<T>.GetSubSequence(int start, int count)
		{
			return GetSubSequence(start, count);
		}
		
		//
		// Bulk modification of the contents of the sequence
		//
		
		public void ReplaceAttributes(int pos, AttributeSequence<T> subSequence)
		{
			if(pos < 0)
				throw new ArgumentOutOfRangeException("pos");
				
			if(subSequence.Length == 0)
				return;
			
			Range range = new Range(pos, subSequence.Length);
			
			// range is the target clamped to the length, used for undo and the event, while the
			// overwrite itself may run past the end.
			if(range.End > length)
				range.End = length;
				
			AttributeSequence<T> undoSeq = null;
			
			if(UndoEnabled)
				undoSeq = GetSubSequence(range);

			// Work out the index where the first modification occurs, and its
			// current/distal value at the given position
			
			int beginIndex = GetNearestAttributeChangeIndex(pos);
			int beginAttribPos = values[beginIndex].Key;
			// Run holding the position just past the span; its value is read before removal to
			// resume there.
			int endIndex = GetNearestAttributeChangeIndex(pos + subSequence.Length);
			T startValue;
			bool startSplice = false;

			if(beginAttribPos == pos)
			{
				// Attribute boundaries line up for the given range
				// Begin the replacement from the same point

				if(beginIndex == 0)
				{
					startValue = default(T);
					// At 0 the first source entry must be kept even if it equals default, or key 0
					// would vanish.
					startSplice = true;
				}
				else
					startValue = values[beginIndex - 1].Value;
			}
			else
			{
				startValue = values[beginIndex].Value;
				beginIndex++;
			}
			
			// Retrieve the attribute value at the end of the range,
			// before we remove anything.
			
			T endValue = values[endIndex].Value;
			
			List<KeyValuePair<int,T>> insertValues = new List<KeyValuePair<int,T>>();
			
			T prevAttrib = startValue;
			
			for(int i = 0; i < subSequence.values.Count; ++i)
			{
				var keyValue = subSequence.values[i];
				
				// Source runs move to pos and are kept only where the value changes, so equal
				// neighbours merge.
				if(i == 0  && startSplice || !AreAttributesEqual(keyValue.Value, prevAttrib))
				{
					keyValue = new KeyValuePair<int,T>(keyValue.Key + pos, keyValue.Value);
					insertValues.Add(keyValue);
				}
					
				prevAttrib = keyValue.Value;
			}
			
			if(!AreAttributesEqual(prevAttrib, endValue))
			{
				int endPos = pos + subSequence.Length;
				
				if(endPos < length)
				{
					// The following range needs to be re-added if the replacement only has the effect of
					// shortening the beginning and not the ending of the replaced range
					KeyValuePair<int,T> keyValue = new KeyValuePair<int,T>(pos + subSequence.Length, endValue);
					insertValues.Add(keyValue);
				}
			}
			
			// Removes runs from beginIndex through the one holding the span's end; a count below
			// one removes nothing.
			int removeCount = endIndex - beginIndex + 1;
			
			if(removeCount > 0)
				values.RemoveRange(beginIndex, removeCount);
			
			values.InsertRange(beginIndex, insertValues);

			length = Math.Max(length, pos + subSequence.Length);

			if(ChangeTrackingEnabled)
			{
				// The length change is how far the source reached beyond the clamped range.
				AttributeChangeEventArgs args = new AttributeChangeEventArgs(this, range, subSequence.Length - range.Length);
				OnAttributesChanged(args);
			}
			
			if(UndoEnabled)
			{
				AttributeSequence<T> newSeq = (AttributeSequence<T>)subSequence.Clone();
				AttributeChangeUndoStep undoStep = new AttributeChangeUndoStep(this, pos, undoSeq, newSeq);
				OnUndoableChange(new UndoableChangeEventArgs(undoStep));
			}
		}
		
		void IAttributeSequence.ReplaceAttributes(int pos, IAttributeSequence subSequence)
		{
			ReplaceAttributes(pos, (AttributeSequence<T>)subSequence);
		}
		
		void IAttributeSequence<T>.ReplaceAttributes(int pos, IAttributeSequence<T> subSequence)
		{
			ReplaceAttributes(pos, (AttributeSequence<T>)subSequence);
		}

		public void ReplaceAttributes(Range range, AttributeSequence<T> subSequence)
		{
			// Makes range the source's length by opening or closing space at range's end, then
			// overwrites from range.Start. Example: range (2,3) with a 5-long source inserts 2 at
			// 5 and overwrites 2..6; a 2-long source removes 1 at 4.
			int lengthDelta = subSequence.Length - range.Length;
			AttributeSequence<T> oldAttribs = null;
			
			if(UndoEnabled)
				oldAttribs = GetSubSequence(range);
			
			// Inner calls run with tracking and undo suspended so only the event and step below
			// fire; finally keeps the counters balanced on throw.
			SuspendChangeTracking();
			SuspendUndo();

			try
			{
				if(lengthDelta > 0)
					AdjustForInsertion(range.End, lengthDelta);
				else if(lengthDelta < 0)
					AdjustForRemoval(range.End + lengthDelta, -lengthDelta);

				ReplaceAttributes(range.Start, subSequence);
			}
			finally
			{
				ResumeChangeTracking();
				ResumeUndo();
			}
			
			// Checked after resuming, so an outer suspension still silences this event.
			if(ChangeTrackingEnabled)
			{
				AttributeChangeEventArgs args = new AttributeChangeEventArgs(this, range, lengthDelta);
				OnAttributesChanged(args);
			}

			if(UndoEnabled)
			{
				AttributeSequence<T> newSeq = (AttributeSequence<T>)subSequence.Clone();
				AttributeChangeUndoStep undoStep = new AttributeChangeUndoStep(this, range.Start, oldAttribs, newSeq);
				OnUndoableChange(new UndoableChangeEventArgs(undoStep));
			}
		}
		
		void IAttributeSequence.ReplaceAttributes(Range range, IAttributeSequence subSequence)
		{
			ReplaceAttributes(range, (AttributeSequence<T>)subSequence);
		}
		
		void IAttributeSequence<T>.ReplaceAttributes(Range range, IAttributeSequence<T> subSequence)
		{
			ReplaceAttributes(range, (AttributeSequence<T>)subSequence);
		}
		
		//
		// Value-preserving insertion of attribute sequences
		//		
		
		public void InsertSubSequence(int pos, AttributeSequence<T> subSequence)
		{
			if(pos < 0)
				throw new ArgumentOutOfRangeException("pos");
				
			// Opens a gap of the source's length at pos, then writes the source into it, under one
			// suspension.
			SuspendChangeTracking();
			SuspendUndo();

			try
			{
				AdjustForInsertion(pos, subSequence.Length);
				ReplaceAttributes(pos, subSequence);
			}
			finally
			{
				ResumeChangeTracking();
				ResumeUndo();
			}
			
			if(ChangeTrackingEnabled)
			{
				Range range = new Range(pos, 0);
				AttributeChangeEventArgs args = new AttributeChangeEventArgs(this, range, subSequence.Length);
				OnAttributesChanged(args);
			}
			
			if(UndoEnabled)
			{
				AttributeSequence<T> oldSeq = new AttributeSequence<T>();
				AttributeSequence<T> newSeq = (AttributeSequence<T>)subSequence.Clone();
				AttributeChangeUndoStep undoStep = new AttributeChangeUndoStep(this, pos, oldSeq, newSeq);
				OnUndoableChange(new UndoableChangeEventArgs(undoStep));
			}
		}
		
		void IAttributeSequence.InsertSubSequence(int pos, IAttributeSequence subSequence)
		{
			InsertSubSequence(pos, (AttributeSequence<T>)subSequence);
		}
		
		void IAttributeSequence<T>.InsertSubSequence(int pos, IAttributeSequence<T> subSequence)
		{
			InsertSubSequence(pos, (AttributeSequence<T>)subSequence);
		}
		
		//
		// Full clear
		//
		
		public void Clear()
		{
			AttributeSequence<T> oldAttribs = null;
			
			// Undo keeps a clone of the whole sequence; the reset then leaves one default run at
			// 0.
			if(UndoEnabled)
				oldAttribs = (AttributeSequence<T>)this.Clone();
			
			Range range = new Range(0, Length);
			
			values.Clear();
			values.Add(new KeyValuePair<int, T>(0, default(T)));
			length = 0;
			
			if(ChangeTrackingEnabled)
			{
				AttributeChangeEventArgs args = new AttributeChangeEventArgs(this, range, -range.Length);
				OnAttributesChanged(args);
			}
		
			if(UndoEnabled)
			{
				AttributeSequence<T> newAttribs = new AttributeSequence<T>();
				AttributeChangeUndoStep undoStep = new AttributeChangeUndoStep(this, 0, oldAttribs, newAttribs);
				OnUndoableChange(new UndoableChangeEventArgs(undoStep));
			}
		}
		
		//
		// Cloning
		//

		public object Clone()
		{
			AttributeSequence<T> clone = new AttributeSequence<T>();
			
			clone.values.Clear();
			// Pairs are copied into a new list, so splices in either sequence leave the other
			// alone; reference-type values are shared.
			clone.values.AddRange(values);
			clone.length = length;
			
			return clone;
		}
		
		//
		// Change tracker/Undo mutation control
		//
		
		public void SuspendChangeTracking()
		{
			suspendChangeTrackingCount++;
		}
		
		public void SuspendUndo()
		{
			suspendUndoCount++;
		}
		
		public void ResumeChangeTracking()
		{
			// Never below zero, so an unmatched resume leaves the count at zero.
			suspendChangeTrackingCount = Math.Max(0, suspendChangeTrackingCount - 1);
		}
		
		public void ResumeUndo()
		{
			suspendUndoCount = Math.Max(0, suspendUndoCount - 1);
		}
		
		//
		// Miscellaneous
		//
		
		public bool HasAttributes()
		{
			// True if any run holds a non-default value; a fresh or cleared sequence has only the
			// default run.
			T defaultValue = default(T);

			foreach(var keyValue in AttributeRanges)
			{
				if(!AreAttributesEqual(defaultValue, keyValue.Value))
					return true;
			}
			
			return false;
		}

		//
		// Protected properties
		//
		
		protected bool ChangeTrackingEnabled
		{
			get
			{
				return suspendChangeTrackingCount <= 0;
			}
		}
		
		protected bool UndoEnabled
		{
			get
			{
				return suspendUndoCount <= 0;
			}
		}

		//
		// Protected methods (events)
		//
		
		protected virtual void OnAttributesChanged(AttributeChangeEventArgs e)
		{
			if(AttributesChanged != null)
				AttributesChanged(this, e);
		}

		protected virtual void OnUndoableChange(UndoableChangeEventArgs e)
		{
			if(UndoableChange != null)
				UndoableChange(this, e);
		}

		//
		// Private
		//
		
		private bool AreAttributesEqual(T a, T b)
		{
			// object.Equals treats two nulls as equal and otherwise calls the value's Equals.
			return object.Equals(a, b);
		}
		
		private int GetNearestAttributeChangeIndex(int pos)
		{
			// The delegate orders keys against pos, so an exact match returns the run starting
			// there.
			int index = BinarySearch.Search(delegate(int i) {
				
				if(pos < values[i].Key)
					return -1;
				else if(pos > values[i].Key)
					return 1;
				else
					return 0;
					
			}, 0, values.Count - 1);
			 
			// A negative result is mapped by ~index - 1 to the entry before the reported insertion
			// point: the last run starting below pos.
			if(index < 0)
				index = ~index - 1;
				
			return index;
		}
	}

}
