using System;

using AudioNote.Model;

namespace AudioNote.Util.Undo
{
	/// <summary>
	/// Object that reports changes which can be undone.
	/// </summary>
	internal interface IUndoable
	{
		/// <summary>
		/// Event triggered when an undoable change has been made.
		/// </summary>
		event EventHandler<UndoableChangeEventArgs> UndoableChange;
	}

	/// <summary>
	/// Undoable object (not a singular "event").
	/// </summary>
	/// <remarks>
	/// This has to be a regular interface (as opposed to <see cref="IUndoable"/>) because it has to be able to track when we want to 
	/// "begin" and "end" undo on particular <see cref="IUndoable"/> objects.
	/// </remarks>
	internal interface IUndoableRoot : IUndoable
	{
		/// <summary>
		/// Event triggered when a new undo step should be started.
		/// </summary>
		event EventHandler ShouldBeginUndoStep;
		/// <summary>
		/// Event triggered when a new undo step should be completed.
		/// </summary>
		event EventHandler<EndUndoStepEventArgs> ShouldEndUndoStep;
		/// <summary>
		/// Event triggered when the undo undo history needs to be frozen.
		/// </summary>
		event EventHandler ShouldSuspendUndo;
		/// <summary>
		/// Event triggered when the undo history liberation commands are executed.
		/// </summary>
		event EventHandler ShouldResumeUndo;

		/// <summary>
		/// Create an undo step for this model, which may represent multiple changes in several views.
		/// </summary>
		/// <remarks>
		/// This is the front end for the the singular event-thrown undo steps.
		/// </remarks>
		void BeginUpdate();
		/// <summary>
		/// Completes an undo step for this model.
		/// </summary>
		void EndUpdate();
	}
}
