/*
 * Runs a caller-supplied function on a thread-pool task and reports how it ended through one of
 * three events from the base operation class. The function receives this runner, so it can update
 * ProgressText while it works. Cancel only signals a token. The token is checked before the task
 * starts and again after the function returns, so a function already running still finishes, but
 * its result is then thrown away and Cancelled is raised instead of Complete.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AudioNote;
using AudioNote.Util;

namespace AudioNote.IO
{
    /// <summary>
    /// Simple Operation object that can run a func
    /// </summary>
    internal class ProgressiveOperationActionRunner : ProgressiveOperationBase
    {
        private CancellationTokenSource m_cancelTokenSource;
        private Func<ProgressiveOperationActionRunner, Object> m_func;

        /// <summary>Progress text</summary>
        public new string ProgressText
        {
            // The public getter and setter forward to the base property, so code holding the
            // runner can set the text.
            get { return base.ProgressText; }
            set { base.ProgressText = value; }
        }

        /// <summary>
        /// Inits a new instance of the ProgressiveOperationActionRunner
        /// </summary>
        /// <param name="func">The function to run in operation (return value passed to completion event)</param>
        public ProgressiveOperationActionRunner(Func<ProgressiveOperationActionRunner, Object> func)
            : base()
        {
            m_cancelTokenSource = new CancellationTokenSource();
            m_func = func;
        }

        public override void Start()
        {
            // ThrowIfCancellationRequested uses the same token passed to Run, so a late Cancel
            // makes the task end as Canceled rather than Faulted.
            System.Threading.Tasks.Task
                .Run(() => { var result = m_func(this); m_cancelTokenSource.Token.ThrowIfCancellationRequested(); return result; }, m_cancelTokenSource.Token)
                .ContinueWith((task) =>
                    {
                        if (task.IsFaulted)
                        {
                            // task.Exception is an AggregateException that wraps whatever the
                            // function threw.
                            OnErrorOccurred(new ExceptionEventArgs(task.Exception));
                        }
                        else if (task.IsCanceled)
                        {
                            OnCancelled(new EventArgs());
                        }
                        else
                        {
                            OnComplete(new OperationCompletedEventArgs(task.Result));
                        }
                    });
        }

        public override void Cancel()
        {
            m_cancelTokenSource.Cancel();
        }
    }
}
