using Android.Content;
using Android.OS;
using AudioNote.Util;
using System;

namespace AudioNote.Platform.Droid.Services
{
    //
    // A helper class for a binding context to add onto its service of concerns'
    // binding link to execute method calls on the service globally in a one-way manner.
    //
    internal class ActionRunnerServiceConnection<T> : GenericServiceConnection<T>
		where T : class, IBinder
	{
        private TinyQueue<Action> m_queuedActions;

        public ActionRunnerServiceConnection(Action<T> onConnected = null, Action onDisconnected = null)
            : base(onConnected, onDisconnected)
        {
            m_queuedActions = new TinyQueue<Action>();
        }

        /// <summary>
        /// Runs the action at once while bound. Otherwise it waits in the queue for the next
        /// OnServiceConnected. A disconnect does not clear the queue, so waiting actions run on a
        /// later connection.
        /// </summary>
        public void RunActionWhenConnected(Action action)
        {
            if (IsBound)
            {
                action();
                return;
            }
            m_queuedActions.Enqueue(action);
        }

        //
		// We add the execution of queued actions here after the base handling
		// so that we do not preempt any set up code that may be scheduled for execution
		// there. Set up code will always take precedence to queued commands in case of
		// a context bind/unbind in the middle of execution, the set up code can ensure
		// the service is running in the right configuration before the delayed commands are run.
		//
		public override void OnServiceConnected(ComponentName name, IBinder binder)
        {
            base.OnServiceConnected(name, binder);

            // Drains the queue in FIFO order. If an action throws, the actions after it stay
            // queued.
            while (m_queuedActions.Count > 0)
            {
                Action action = m_queuedActions.Dequeue();
                action();
            }
        }
    }
}
