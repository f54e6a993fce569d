using System;
using System.Collections.Generic;

using AudioNote.Model;

namespace AudioNote.Util.Undo
{
	/// <summary>
	/// Records the undoable changes of an <see cref="IUndoable"/> so they can be undone and redone.
	/// </summary>
	/// <remarks>
	/// If the object is an <see cref="IUndoableRoot"/>, the changes reported between its ShouldBeginUndoStep and
	/// the matching ShouldEndUndoStep (these may nest) make up one step, and changes reported while it has
	/// suspended undo are not recorded. Changes reported while a step is being undone or redone are not recorded.
	/// </remarks>
	internal class UndoHistory
	{
		#region Data members

		IUndoable m_root;
		List<UndoStep> m_steps;
		/// <summary>The number of steps in m_steps that are applied (the rest can be redone).</summary>
		int m_position;
		/// <summary>The value of m_position when the object was last marked unmodified (-1: never reachable).</summary>
		int m_unmodifiedPosition;
		/// <summary>
		/// Null while no step is open. m_openStepDepth counts nested begins; only the outermost
		/// begin creates the step.
		/// </summary>
		CompoundUndoStep m_openStep;
		int m_openStepDepth;
		/// <summary>
		/// Nested suspends are counted, so recording resumes only after as many resumes.
		/// </summary>
		int m_suspendCount;
		/// <summary>
		/// Set while a step is undone or redone, so the changes it makes are reported but not
		/// recorded.
		/// </summary>
		bool m_applyingStep;

		#endregion

		#region Events

		/// <summary>
		/// Raised when a step is added, undone or redone, or the history is marked unmodified.
		/// </summary>
		public event EventHandler StateChanged;

		#endregion

		#region Properties

		/// <summary>
		/// Gets a value indicating whether there is a step to undo.
		/// </summary>
		public bool CanUndo
		{
			get { return m_position > 0; }
		}

		/// <summary>
		/// Gets a value indicating whether there is an undone step to redo.
		/// </summary>
		public bool CanRedo
		{
			get { return m_position < m_steps.Count; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AudioNote.Util.Undo.UndoHistory"/> class, recording the changes
		/// of <paramref name="root"/>.
		/// </summary>
		/// <param name="root">The object whose changes are recorded.</param>
		public UndoHistory(IUndoable root)
		{
			m_root = root;
			m_steps = new List<UndoStep>();
			// Zero steps applied means the fresh state counts as unmodified.
			m_unmodifiedPosition = 0;

			m_root.UndoableChange += Root_UndoableChange;

			IUndoableRoot undoableRoot = root as IUndoableRoot;
			if (undoableRoot != null)
			{
				undoableRoot.ShouldBeginUndoStep += Root_ShouldBeginUndoStep;
				undoableRoot.ShouldEndUndoStep += Root_ShouldEndUndoStep;
				undoableRoot.ShouldSuspendUndo += Root_ShouldSuspendUndo;
				undoableRoot.ShouldResumeUndo += Root_ShouldResumeUndo;
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Adds a step: to the step in progress if the root has begun one, otherwise as a step of its own.
		/// Ignored while undo is suspended or a step is being undone or redone.
		/// </summary>
		/// <param name="step">Step.</param>
		public void AddStep(UndoStep step)
		{
			if (m_applyingStep || m_suspendCount > 0 || step == null)
				return;

			// While a step is open, changes are gathered into it and committed only when the
			// outermost step ends.
			if (m_openStep != null)
				m_openStep.Steps.Add(step);
			else
				Commit(step);
		}

		/// <summary>
		/// Undoes the last applied step.
		/// </summary>
		public void Undo()
		{
			if (!CanUndo)
				return;

			// The finally clears the flag even if Undo throws. m_position then stays put, so the
			// step can be tried again.
			m_applyingStep = true;
			try
			{
				m_steps[m_position - 1].Undo();
			}
			finally
			{
				m_applyingStep = false;
			}

			m_position--;
			OnStateChanged(new EventArgs());
		}

		/// <summary>
		/// Redoes the last undone step.
		/// </summary>
		public void Redo()
		{
			if (!CanRedo)
				return;

			m_applyingStep = true;
			try
			{
				m_steps[m_position].Redo();
			}
			finally
			{
				m_applyingStep = false;
			}

			m_position++;
			OnStateChanged(new EventArgs());
		}

		/// <summary>
		/// Marks the current state as the unmodified one (e.g. just opened or saved).
		/// </summary>
		public void MarkUnmodified()
		{
			m_unmodifiedPosition = m_position;
			OnStateChanged(new EventArgs());
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// Raises the <see cref="StateChanged"/> event.
		/// </summary>
		/// <param name="e">EventArgs.</param>
		protected virtual void OnStateChanged(EventArgs e)
		{
			if (StateChanged != null)
				StateChanged(this, e);
		}

		#endregion

		#region Private methods

		void Commit(UndoStep step)
		{
			// A new step replaces the steps that were undone
			if (m_position < m_steps.Count)
			{
				m_steps.RemoveRange(m_position, m_steps.Count - m_position);
				// The unmodified state was among the discarded steps, so it can never be reached
				// again.
				if (m_unmodifiedPosition > m_position)
					m_unmodifiedPosition = -1;
			}

			m_steps.Add(step);
			m_position++;
			OnStateChanged(new EventArgs());
		}

		void Root_UndoableChange(object sender, UndoableChangeEventArgs e)
		{
			AddStep(e.Step);
		}

		void Root_ShouldBeginUndoStep(object sender, EventArgs e)
		{
			if (m_openStepDepth == 0)
				m_openStep = new CompoundUndoStep();
			m_openStepDepth++;
		}

		void Root_ShouldEndUndoStep(object sender, EndUndoStepEventArgs e)
		{
			// An end with no matching begin is ignored.
			if (m_openStepDepth == 0)
				return;

			// The outermost step ends last, so its name wins
			if (!String.IsNullOrEmpty(e.StepName))
				m_openStep.Description = e.StepName;

			m_openStepDepth--;
			if (m_openStepDepth == 0)
			{
				CompoundUndoStep step = m_openStep;
				m_openStep = null;

				// A begin and end with no changes between them adds no step.
				if (step.Steps.Count > 0)
					Commit(step);
			}
		}

		void Root_ShouldSuspendUndo(object sender, EventArgs e)
		{
			m_suspendCount++;
		}

		void Root_ShouldResumeUndo(object sender, EventArgs e)
		{
			// Clamped so that an extra resume cannot make a later suspend ineffective.
			m_suspendCount = Math.Max(0, m_suspendCount - 1);
		}

		#endregion

		#region Nested classes

		/// <summary>
		/// The steps recorded between the root's begin and end of an undo step.
		/// </summary>
		class CompoundUndoStep : UndoStep
		{
			public List<UndoStep> Steps { get; private set; }

			public CompoundUndoStep()
			{
				Steps = new List<UndoStep>();
			}

			public override void Undo()
			{
				// Reverse order, so each step is undone on the state its change left.
				for (int i = Steps.Count - 1; i >= 0; i--)
					Steps[i].Undo();
			}

			public override void Redo()
			{
				foreach (UndoStep step in Steps)
					step.Redo();
			}
		}

		#endregion
	}
}
