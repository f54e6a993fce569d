namespace AudioNote.Util.Undo
{
	/// <summary>
	/// A change that can be undone and redone.
	/// </summary>
	internal abstract class UndoStep
	{
		/// <summary>
		/// Gets or sets the description of the change shown to the user (may be null).
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="AudioNote.Util.Undo.UndoStep"/> class.
		/// </summary>
		protected UndoStep()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AudioNote.Util.Undo.UndoStep"/> class.
		/// </summary>
		/// <param name="description">Description of the change.</param>
		protected UndoStep(string description)
		{
			// The description may be set later. UndoHistory gives a compound step the name passed
			// when the step ends.
			Description = description;
		}

		/// <summary>
		/// Reverts the change.
		/// </summary>
		public abstract void Undo();

		/// <summary>
		/// Makes the change again after it has been undone.
		/// </summary>
		public abstract void Redo();
	}
}
