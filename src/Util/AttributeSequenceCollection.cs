using System;
using System.Collections.Generic;

using AudioNote.Util.Undo;

namespace AudioNote.Util
{
	/// <summary>
	/// The attributes of a rich text store: one <see cref="AttributeSequence{T}"/> per attribute type, all as long
	/// as the text. A sequence is created when an attribute of its type is first set.
	/// </summary>
	internal class AttributeSequenceCollection : IChainedEventSource
	{
		/// <summary>
		/// Keyed by attribute type; each value is an AttributeSequence&lt;T&gt; for that key's
		/// type.
		/// </summary>
		Dictionary<Type, IAttributeSequence> m_sequences;
		int m_length;
		/// <summary>
		/// Depth of nested SuspendUndo calls, replayed on sequences created later.
		/// </summary>
		int m_suspendUndoCount;

		/// <summary>
		/// Raised with the <see cref="AttributeChangeEventArgs"/> and <see cref="UndoableChangeEventArgs"/> of the
		/// sequences.
		/// </summary>
		public event EventHandler<ChainedEventArgs> ChainedEvent;

		public AttributeSequenceCollection()
		{
			m_sequences = new Dictionary<Type, IAttributeSequence>();
		}

		/// <summary>
		/// Gets the length of the text the attributes cover.
		/// </summary>
		public int Length
		{
			get { return m_length; }
		}

		/// <summary>
		/// Gets the ranges of equal value of the attributes of type <typeparamref name="T"/>.
		/// </summary>
		public IEnumerable<KeyValuePair<Range, T>> GetAttributeRanges<T>()
		{
			// Reading an attribute type that was never set still creates its sequence.
			return GetSequence<T>().AttributeRanges;
		}

		/// <summary>
		/// Gets the value of the attribute of type <typeparamref name="T"/> at <paramref name="pos"/>.
		/// </summary>
		public T GetAttributeAtPos<T>(int pos)
		{
			return GetSequence<T>().GetAttributeAtPos(pos);
		}

		/// <summary>
		/// Sets the attribute of type <typeparamref name="T"/> over <paramref name="range"/>.
		/// </summary>
		public void SetAttributeForRange<T>(Range range, T value)
		{
			GetSequence<T>().SetAttributeForRange(range, value);
		}

		/// <summary>
		/// Sets every sequence to the given length, cutting or extending at the end.
		/// </summary>
		public void SetLength(int newLength)
		{
			m_length = newLength;
			foreach (IAttributeSequence sequence in m_sequences.Values)
			{
				sequence.SetLength(newLength);
			}
		}

		/// <summary>
		/// Makes room for <paramref name="count"/> characters inserted at <paramref name="pos"/>.
		/// </summary>
		public void AdjustForInsertion(int pos, int count)
		{
			m_length += count;
			foreach (IAttributeSequence sequence in m_sequences.Values)
			{
				sequence.AdjustForInsertion(pos, count);
			}
		}

		/// <summary>
		/// Removes the attributes of <paramref name="count"/> characters removed at <paramref name="pos"/>.
		/// </summary>
		public void AdjustForRemoval(int pos, int count)
		{
			// Clamped to the text, e.g. length 10, pos 8, count 5 removes 2; a pos at or past the
			// end removes 0.
			count = Math.Max(0, Math.Min(count, m_length - pos));
			m_length -= count;
			foreach (IAttributeSequence sequence in m_sequences.Values)
			{
				sequence.AdjustForRemoval(pos, count);
			}
		}

		/// <summary>
		/// Copies the attributes of <paramref name="other"/> over the text starting at <paramref name="pos"/>.
		/// </summary>
		public void ReplaceAttributes(int pos, AttributeSequenceCollection other)
		{
			foreach (KeyValuePair<Type, IAttributeSequence> entry in other.m_sequences)
			{
				// Types present only here are left as they are; types present only in other are
				// created here first.
				GetSequence(entry.Key).ReplaceAttributes(pos, entry.Value);
			}
		}

		/// <summary>
		/// Stops attribute changes from being reported as undoable until <see cref="ResumeUndo"/>. Calls nest.
		/// </summary>
		public void SuspendUndo()
		{
			m_suspendUndoCount++;
			foreach (IAttributeSequence sequence in m_sequences.Values)
			{
				sequence.SuspendUndo();
			}
		}

		public void ResumeUndo()
		{
			// Extra ResumeUndo calls are ignored, so the count never goes negative.
			if (m_suspendUndoCount > 0)
			{
				m_suspendUndoCount--;
				foreach (IAttributeSequence sequence in m_sequences.Values)
				{
					sequence.ResumeUndo();
				}
			}
		}

		AttributeSequence<T> GetSequence<T>()
		{
			return (AttributeSequence<T>)GetSequence(typeof(T));
		}

		IAttributeSequence GetSequence(Type type)
		{
			IAttributeSequence sequence;
			if (!m_sequences.TryGetValue(type, out sequence))
			{
				// Built by reflection because ReplaceAttributes only knows the type at run time.
				sequence = (IAttributeSequence)Activator.CreateInstance(typeof(AttributeSequence<>).MakeGenericType(type));
				// A new sequence must match the current length and suspend depth, or its first
				// SuspendUndo/ResumeUndo pairs would be unbalanced.
				sequence.SetLength(m_length);
				for (int i = 0; i < m_suspendUndoCount; i++)
				{
					sequence.SuspendUndo();
				}

				sequence.AttributesChanged += Sequence_AttributesChanged;
				sequence.UndoableChange += Sequence_UndoableChange;
				m_sequences[type] = sequence;
			}

			return sequence;
		}

		void Sequence_AttributesChanged(object sender, AttributeChangeEventArgs e)
		{
			// The sender passed on is the sequence, not this collection.
			OnChainedEvent(new ChainedEventArgs(sender, e));
		}

		void Sequence_UndoableChange(object sender, UndoableChangeEventArgs e)
		{
			OnChainedEvent(new ChainedEventArgs(sender, e));
		}

		void OnChainedEvent(ChainedEventArgs e)
		{
			if (ChainedEvent != null)
			{
				ChainedEvent(this, e);
			}
		}
	}
}
