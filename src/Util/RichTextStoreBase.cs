using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace AudioNote.Util
{
	/// <summary>
	/// Text with attributes (notes of a section). Subclasses hold the text; this base keeps the attributes as long
	/// as the text, applies the typing attributes to new text and reports every change.
	/// </summary>
	internal abstract class RichTextStoreBase : IChainedEventSource, ICloneable
	{
		AttributeSequenceCollection m_attributes;
		Dictionary<Type, object> m_overrideTypingAttributes;
		object m_owner;

		/// <summary>
		/// Raised after the text or its formatting has changed.
		/// </summary>
		public event EventHandler<RichTextChangedEventArgs> RichTextChanged;

		/// <summary>
		/// Raised with every text change, attribute change and undoable change, the store being the sender.
		/// </summary>
		public event EventHandler<ChainedEventArgs> ChainedEvent;

		protected RichTextStoreBase()
		{
			m_attributes = new AttributeSequenceCollection();
			// Attribute changes are re-raised with the store as sender, so listeners of the store
			// also hear them.
			m_attributes.ChainedEvent += Attributes_ChainedEvent;
			m_overrideTypingAttributes = new Dictionary<Type, object>();
		}

		/// <summary>
		/// Creates an empty store owned by <paramref name="owner"/>.
		/// </summary>
		public static RichTextStoreBase Create(object owner)
		{
			// Create always builds a SimpleRichTextStore.
			RichTextStoreBase store = new SimpleRichTextStore();
			store.SetOwner(owner);
			return store;
		}

		#region Properties

		/// <summary>
		/// Gets the object (section) the store belongs to.
		/// </summary>
		public object Owner
		{
			get { return m_owner; }
		}

		/// <summary>
		/// Gets the attributes of the text.
		/// </summary>
		public AttributeSequenceCollection Attributes
		{
			get { return m_attributes; }
		}

		/// <summary>
		/// Gets the attributes, by type, that new text is given whatever precedes it.
		/// </summary>
		public IDictionary<Type, object> OverrideTypingAttributes
		{
			get { return m_overrideTypingAttributes; }
		}

		public abstract string Rtf { get; set; }

		public abstract string PlainText { get; set; }

		public abstract int TextLength { get; }

		public abstract string UnderlyingText { get; }

		public abstract bool IsEmpty { get; }

		#endregion

		#region Methods

		public void SetOwner(object owner)
		{
			m_owner = owner;
		}

		/// <summary>
		/// Appends <paramref name="text"/> at the end of the text.
		/// </summary>
		public void AppendPlainText(string text)
		{
			// An empty range at the end replaces nothing, so the text is inserted after the last
			// character.
			ReplaceText(text, new Range(TextLength, 0));
		}

		/// <summary>
		/// Determines whether <paramref name="position"/> is at the start of the text or right after a line break.
		/// </summary>
		public bool IsAtStartOfParagraph(int position)
		{
			// Any position at or before 0 counts as the start of a paragraph.
			if (position <= 0)
			{
				return true;
			}

			// Positions past the end give false. Only "\n" counts as a line break.
			return position <= TextLength && GetSubstring(new Range(position - 1, 1)) == "\n";
		}

		public abstract void ReplaceText(string text, Range? replaceRange = null, XPFontBase font = null, XPFontStyle? style = null, Color? colour = null);

		public abstract object Clone();

		public abstract void CombineSectionText(RichTextStoreBase otherStore);

		public abstract void FinishEdit();

		public abstract Range GetParagraphRange(int position);

		public abstract string GetSubstring(Range range);

		public abstract void LoadFromStream(Stream inputStream);

		public abstract void PushText(int startIndex, RichTextStoreBase destStore);

		public abstract void SaveToStream(Stream outputStream);

		public abstract void SetText(string plainText, string rtf);

		#endregion

		#region Events

		/// <summary>
		/// Brings the attributes in line with a text change, gives the new text the typing attributes, then raises
		/// <see cref="RichTextChanged"/> and <see cref="ChainedEvent"/>. The attribute changes that follow from the
		/// text change are not undo steps of their own.
		/// </summary>
		protected virtual void OnRichTextChanged(RichTextChangedEventArgs e)
		{
			if (!e.IsFormattingChange)
			{
				Range newRange = e.AffectedRange;
				// Undo is suspended so these adjustments are not undo steps of their own; the
				// finally block resumes it even if an adjustment throws.
				m_attributes.SuspendUndo();
				try
				{
					// Removal comes before insertion because both act at the same start: replacing
					// 5 characters at 10 with 8 first drops 5 attribute positions at 10, then
					// opens 8 there.
					m_attributes.AdjustForRemoval(newRange.Start, e.OldRange.Length);
					m_attributes.AdjustForInsertion(newRange.Start, newRange.Length);

					// Override attributes go only on inserted text; a pure deletion has no new
					// range to format.
					if (newRange.Length > 0)
					{
						foreach (KeyValuePair<Type, object> attribute in m_overrideTypingAttributes)
						{
							SetOverrideAttribute(attribute.Key, newRange, attribute.Value);
						}
					}
				}
				finally
				{
					m_attributes.ResumeUndo();
				}
			}

			// Raised after the attributes are adjusted, so handlers see attributes that match the
			// text.
			if (RichTextChanged != null)
			{
				RichTextChanged(this, e);
			}

			OnChainedEvent(new ChainedEventArgs(this, e));
		}

		protected virtual void OnChainedEvent(ChainedEventArgs e)
		{
			if (ChainedEvent != null)
			{
				ChainedEvent(this, e);
			}
		}

		#endregion

		void SetOverrideAttribute(Type type, Range range, object value)
		{
			// The attribute type is known only at run time, so the generic method is closed by
			// reflection; exceptions it throws arrive wrapped in TargetInvocationException.
			typeof(AttributeSequenceCollection).GetMethod("SetAttributeForRange").MakeGenericMethod(type)
				.Invoke(m_attributes, new object[] { range, value });
		}

		void Attributes_ChainedEvent(object sender, ChainedEventArgs e)
		{
			// The inner arguments are re-wrapped so the store, not the attribute collection, is
			// the source.
			OnChainedEvent(new ChainedEventArgs(this, e.Args));
		}
	}
}
