namespace AudioNote.Util.Undo
{
	/// <summary>
	/// Undoes and redoes a change to the attributes of an <see cref="IAttributeSequence"/> at a position:
	/// the attributes there were <c>oldAttributes</c> and became <c>newAttributes</c> (their lengths may differ).
	/// </summary>
	internal class AttributeChangeUndoStep : UndoStep
	{
		IAttributeSequence m_sequence;
		int m_position;
		IAttributeSequence m_oldAttributes;
		IAttributeSequence m_newAttributes;

		/// <summary>
		/// Initializes a new instance of the <see cref="AudioNote.Util.Undo.AttributeChangeUndoStep"/> class.
		/// </summary>
		/// <param name="sequence">The sequence that changed.</param>
		/// <param name="position">Position of the change.</param>
		/// <param name="oldAttributes">The attributes before the change.</param>
		/// <param name="newAttributes">The attributes after the change.</param>
		public AttributeChangeUndoStep(IAttributeSequence sequence, int position, IAttributeSequence oldAttributes, IAttributeSequence newAttributes)
		{
			m_sequence = sequence;
			m_position = position;
			m_oldAttributes = oldAttributes;
			m_newAttributes = newAttributes;
		}

		public override void Undo()
		{
			// Replaces the span the new attributes now cover. For example, 5 new attributes at
			// position 10 replace 10..15 with the old ones.
			m_sequence.ReplaceAttributes(new Range(m_position, m_newAttributes.Length), m_oldAttributes);
		}

		public override void Redo()
		{
			// This mirrors Undo. Steps must run in history order, or the positions no longer match
			// the sequence.
			m_sequence.ReplaceAttributes(new Range(m_position, m_oldAttributes.Length), m_newAttributes);
		}
	}
}
