using System;

namespace AudioNote.Util
{
	internal interface IProgressiveOperation
	{
		#region Properties

		/// <summary>
		/// Invoked when any progress update is invoked (Progress or ProgressText).
		/// </summary>
		event EventHandler ProgressUpdated;
		/// <summary>
		/// Invoked when the operation is complete.
		/// </summary>
		event EventHandler<OperationCompletedEventArgs> Complete;
		/// <summary>
		/// Invoked when there is an error in the operation.
		/// </summary>
		event EventHandler<ExceptionEventArgs> ErrorOccurred;
		/// <summary>
		/// Invoked when the operation is cancelled.
		/// </summary>
		event EventHandler Cancelled;
		/// <summary>
		/// Invoked when the operation is finished.
		/// </summary>
		event EventHandler<OperationCompletedEventArgs> Finished;

		/// <summary>
		/// The progress to display in a progress bar (optional).
		/// </summary>
		float Progress { get; }

		/// <summary>
		/// Progress text to display on status bars etc.
		/// </summary>
		string ProgressText { get; }

		/// <summary>
		/// Check before calling Cancel.
		/// </summary>
		bool CanCancel { get; }

		#endregion

		/// <summary>
		/// Start reports its outcome only through the events; StartSync returns it as a bool.
		/// </summary>
		void Start();
		bool StartSync();
		/// <summary>
		/// result receives the output object of the synchronous run.
		/// </summary>
		bool StartSync(out object result);
		void Cancel();
	}
}
