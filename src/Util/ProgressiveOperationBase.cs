using System;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace AudioNote.Util
{
	/// <summary>
	/// Base of the operations that report their progress while they run (see <see cref="IProgressiveOperation"/>).
	/// A subclass runs its work in <see cref="Start"/> (usually on another thread) and ends it with
	/// <see cref="OnComplete"/>, <see cref="OnErrorOccurred"/> or <see cref="OnCancelled"/>, each of which is
	/// followed by <see cref="Finished"/>.
	/// </summary>
	internal abstract class ProgressiveOperationBase : IProgressiveOperation
	{
		#region Data members

		float m_progress;
		string m_progressText;

		#endregion

		#region Events

		public event EventHandler ProgressUpdated;
		public event EventHandler<OperationCompletedEventArgs> Complete;
		public event EventHandler<ExceptionEventArgs> ErrorOccurred;
		public event EventHandler Cancelled;
		public event EventHandler<OperationCompletedEventArgs> Finished;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the progress, from 0 to 1. Setting it raises <see cref="ProgressUpdated"/>.
		/// </summary>
		public float Progress
		{
			get
			{
				return m_progress;
			}
			protected set
			{
				if (m_progress != value)
				{
					m_progress = value;
					OnProgressUpdated(new EventArgs());
				}
			}
		}

		/// <summary>
		/// Gets or sets the progress text. Setting it raises <see cref="ProgressUpdated"/>.
		/// </summary>
		public string ProgressText
		{
			get
			{
				return m_progressText;
			}
			protected set
			{
				if (m_progressText != value)
				{
					m_progressText = value;
					OnProgressUpdated(new EventArgs());
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the operation can be cancelled.
		/// </summary>
		public virtual bool CanCancel
		{
			get { return true; }
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Starts the operation; it reports its end through the events.
		/// </summary>
		public abstract void Start();

		/// <summary>
		/// Requests the operation to stop.
		/// </summary>
		public abstract void Cancel();

		/// <summary>
		/// Runs the operation and returns when it has ended.
		/// </summary>
		/// <returns><c>true</c> if it completed, <c>false</c> if it was cancelled.</returns>
		public bool StartSync()
		{
			object result;
			return StartSync(out result);
		}

		/// <summary>
		/// Runs the operation and returns when it has ended: this starts it and waits for <see cref="Finished"/>.
		/// An error of the operation is thrown.
		/// </summary>
		/// <returns><c>true</c> if it completed, <c>false</c> if it was cancelled.</returns>
		/// <param name="result">The result of the operation.</param>
		public virtual bool StartSync(out object result)
		{
			OperationCompletedEventArgs finalArgs = null;

			using (ManualResetEventSlim finished = new ManualResetEventSlim(false))
			{
				EventHandler<OperationCompletedEventArgs> onFinished = delegate(object sender, OperationCompletedEventArgs e)
				{
					finalArgs = e;
					finished.Set();
				};

				Finished += onFinished;
				try
				{
					Start();
					finished.Wait();
				}
				finally
				{
					Finished -= onFinished;
				}
			}

			if (finalArgs.FinalState == OperationFinalStates.Failed)
				ExceptionDispatchInfo.Capture(finalArgs.Error).Throw();

			result = finalArgs.Result;
			return finalArgs.Succeeded;
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// Raises the <see cref="ProgressUpdated"/> event.
		/// </summary>
		/// <param name="e">EventArgs.</param>
		protected virtual void OnProgressUpdated(EventArgs e)
		{
			if (ProgressUpdated != null)
				ProgressUpdated(this, e);
		}

		/// <summary>
		/// Raises the <see cref="Complete"/> event, then <see cref="Finished"/>.
		/// </summary>
		/// <param name="e">OperationCompletedEventArgs holding the result.</param>
		protected virtual void OnComplete(OperationCompletedEventArgs e)
		{
			if (Complete != null)
				Complete(this, e);

			OnFinished(e);
		}

		/// <summary>
		/// Raises the <see cref="ErrorOccurred"/> event, then <see cref="Finished"/>.
		/// </summary>
		/// <param name="e">ExceptionEventArgs.</param>
		protected virtual void OnErrorOccurred(ExceptionEventArgs e)
		{
			if (ErrorOccurred != null)
				ErrorOccurred(this, e);

			OnFinished(OperationCompletedEventArgs.CreateWithErrorState(e.Exception));
		}

		/// <summary>
		/// Raises the <see cref="Cancelled"/> event, then <see cref="Finished"/>.
		/// </summary>
		/// <param name="e">EventArgs.</param>
		protected virtual void OnCancelled(EventArgs e)
		{
			if (Cancelled != null)
				Cancelled(this, e);

			OnFinished(OperationCompletedEventArgs.CreateWithCancelledState());
		}

		/// <summary>
		/// Raises the <see cref="Finished"/> event.
		/// </summary>
		/// <param name="e">OperationCompletedEventArgs.</param>
		protected virtual void OnFinished(OperationCompletedEventArgs e)
		{
			if (Finished != null)
				Finished(this, e);
		}

		#endregion
	}
}
