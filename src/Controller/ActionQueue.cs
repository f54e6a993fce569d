using System;
using System.Collections.Generic;

namespace AudioNote.Controller
{
	/// <summary>
	/// Actions kept until something they need is ready (e.g. a screen linked to its service), then
	/// run in the order they were added.
	/// </summary>
	internal class ActionQueue
	{
		readonly Queue<Action> m_actions = new Queue<Action>();

		/// <summary>
		/// Adds an action to run at the next <see cref="ExecuteActions"/>.
		/// </summary>
		public void Enqueue(Action action)
		{
			if (action != null)
			{
				m_actions.Enqueue(action);
			}
		}

		/// <summary>
		/// Runs and removes the queued actions.
		/// </summary>
		public void ExecuteActions()
		{
			// Each action is dequeued before it runs. One that enqueues another has it run in this
			// same pass, and one that throws is already removed, leaving the rest queued.
			while (m_actions.Count > 0)
			{
				m_actions.Dequeue()();
			}
		}
	}
}
