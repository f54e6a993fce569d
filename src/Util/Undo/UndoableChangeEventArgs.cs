using System;

namespace AudioNote.Util.Undo
{
	/// <summary>
	/// Reports an undoable change made by an <see cref="IUndoable"/>.
	/// </summary>
	internal class UndoableChangeEventArgs : EventArgs
	{
		/// <summary>
		/// Gets the step that undoes and redoes the change.
		/// </summary>
		public UndoStep Step { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="AudioNote.Util.Undo.UndoableChangeEventArgs"/> class.
		/// </summary>
		/// <param name="step">The undo step.</param>
		public UndoableChangeEventArgs(UndoStep step)
		{
			// A null step is accepted here; UndoHistory drops null steps.
			Step = step;
		}
	}
}
