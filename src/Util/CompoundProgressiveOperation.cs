/*
 * Runs a chain of child operations one after another and reports them as a single progressive
 * operation. Start calls Init, then StartNextOperation asks GetNextOperation for a child and the
 * slice of overall progress it covers, attaches handlers and starts it. When the child completes,
 * the handler moves to the main thread, records the result and asks for the next child. A null
 * child ends the chain through Finish and CleanUp(true), while an exception, child error or child
 * cancellation ends it through CleanUp(false) and the matching event.
 */
using System;

namespace AudioNote.Util
{
	abstract class CompoundProgressiveOperation : ProgressiveOperationBase
	{
		/// <summary>
		/// When non-null, this text replaces the child's progress text; changing it republishes
		/// progress at once.
		/// </summary>
		public string OverrideProgressText
		{
			get { return this.overrideProgressText; }
			set 
			{ 
				if (this.overrideProgressText != value)
				{
					this.overrideProgressText = value;
					this.UpdateProgress();
				}
			}
		}

		public CompoundProgressiveOperation()
		{
			this.currentOp = null;
			this.opProgressMin = this.opProgressMax = 0;
			this.overrideProgressText = null;
		}

		public override void Start()
		{
			try
			{
				// An exception from Init goes down the error path, so no child is requested or
				// started.
				this.Init();
			}
			catch (Exception ex)
			{
				this.HandleError(ex);
				return;
			}
			this.StartNextOperation();
		}
			
		/// <summary>
		/// Only forwards to the current child, and the chain ends when that child raises Cancelled.
		/// With no current child, nothing happens.
		/// </summary>
		public override void Cancel()
		{
			if (this.CurrentOperation != null)
				this.CurrentOperation.Cancel();
		}

		protected virtual IProgressiveOperation CurrentOperation
		{
			get { return this.currentOp; }
			private set 
			{
				// Handlers move from the old child to the new one, so events raised later by a
				// replaced child no longer reach this object.
				if (this.currentOp != value)
				{
					if (this.currentOp != null)
					{
						this.RemoveEventHandlers(this.currentOp);
					}
					this.currentOp = value;
					if (this.currentOp != null)
					{
						this.AddEventHandlers(currentOp);
					}
				}
			}
		}

		/// <summary>
		/// Result of the most recently completed child, null until one completes; subclasses can
		/// read it while choosing the next child.
		/// </summary>
		protected object PreviousResult
		{
			get { return this.prevResult; }
		}

		protected virtual void Init()
		{}

		protected virtual object Finish()
		{
			// By default, the chain's result is the last child's result.
			return this.prevResult;
		}

		protected virtual void CleanUp(bool success)
		{
		}
		
		protected virtual void CurOperationComplete(OperationCompletedEventArgs e)
		{}

		/// <summary>
		/// Return null to end the chain; the out values give the range of overall progress that the
		/// returned child's progress maps onto.
		/// </summary>
		protected abstract IProgressiveOperation GetNextOperation(out float progressMin, out float progressMax);

		private void AddEventHandlers(IProgressiveOperation operation)
		{
			operation.ProgressUpdated += new EventHandler(operation_ProgressUpdated);
			operation.Cancelled += new EventHandler(operation_Cancelled);
			operation.Complete += new EventHandler<OperationCompletedEventArgs>(operation_Complete);
			operation.ErrorOccurred += new EventHandler<ExceptionEventArgs>(operation_ErrorOccurred);
		}
		
		private void RemoveEventHandlers(IProgressiveOperation operation)
		{
			operation.ProgressUpdated -= new EventHandler(operation_ProgressUpdated);
			operation.Cancelled -= new EventHandler(operation_Cancelled);
			operation.Complete -= new EventHandler<OperationCompletedEventArgs>(operation_Complete);
			operation.ErrorOccurred -= new EventHandler<ExceptionEventArgs>(operation_ErrorOccurred);
		}
		
		private void StartNextOperation()
		{
			// Runs while the previous child is still current, so its final progress is republished
			// before it is replaced.
			this.UpdateProgress();
			
			IProgressiveOperation nextOp;
			try
			{
				nextOp = GetNextOperation(out this.opProgressMin, out this.opProgressMax);
			}
			catch (Exception ex)
			{
				this.HandleError(ex);
				return;
			}
			
			this.CurrentOperation = nextOp;

			if (this.CurrentOperation == null)
			// Null operation signifies no more operations to conduct
			{
				this.HandleCompletion();
				return;
			}
			
			this.CurrentOperation.Start();
			// Refreshes again so the new child's starting progress and text show immediately.
			this.UpdateProgress();
		}
		
		private void UpdateProgress()
		{
			if (this.CurrentOperation == null)
			{
				this.Progress = 0;
				this.ProgressText = this.OverrideProgressText;
			}
			else
			{
				// Child progress is mapped into [min, max]: with min 0.5, max 0.75 and child
				// progress 0.4, overall progress is 0.5 + 0.4 × 0.25 = 0.6. An empty or reversed
				// range pins progress at min.
				if (this.opProgressMax <= this.opProgressMin)
				{
					this.Progress = this.opProgressMin;
				}
				else
				{
					this.Progress = (this.CurrentOperation.Progress * (this.opProgressMax - this.opProgressMin)) + 
						this.opProgressMin;
				}

				if (this.OverrideProgressText == null)
				{
					this.ProgressText = this.CurrentOperation.ProgressText;
				}
				else
				{
					this.ProgressText = this.OverrideProgressText;
				}
			}
		}
		
		private void HandleError(Exception ex)
		{
			// Cleared first so the child's handlers are detached before CleanUp and ErrorOccurred
			// run.
			this.CurrentOperation = null;
			
			this.CleanUp(false);
			this.OnErrorOccurred(new ExceptionEventArgs(ex));
		}
			
		private void HandleCompletion()
		{
			this.CurrentOperation = null;

			object result = null;

			try
			{
				// An exception from Finish takes the error path instead, so CleanUp(true) and
				// Complete are skipped.
				result = this.Finish();
			}
			catch (Exception ex)
			{
				this.HandleError(ex);
				return;
			}

			this.CleanUp(true);
			this.OnComplete(new OperationCompletedEventArgs(result));
		}
			
		private void HandleCancel()
		{
			this.CurrentOperation = null;
			this.CleanUp(false);
			this.OnCancelled(new EventArgs());
		}
			
		private void operation_ProgressUpdated(object sender, EventArgs e)
		{
			this.UpdateProgress();
		}
			
		private void operation_Cancelled(object sender, EventArgs e)
		{
			this.HandleCancel();
		}
			
		private void operation_Complete(object sender, OperationCompletedEventArgs e)
		{
			// Completion is marshalled to the main thread before the next child starts. Progress,
			// cancel and error events are handled on whichever thread raised them.
			PlatformUtilsBase.SharedInstance.InvokeOnMainThread(
				new EventHandler<OperationCompletedEventArgs>(operation_Complete_MainThread), new object[] { sender, e });			
		}
		
		private void operation_Complete_MainThread(object sender, OperationCompletedEventArgs e)
		{
			// CurOperationComplete sees the new result in e before PreviousResult is overwritten
			// with it.
			this.CurOperationComplete(e);
			this.prevResult = e.Result;

			this.StartNextOperation();
		}

		private void operation_ErrorOccurred(object sender, ExceptionEventArgs e)
		{
			this.HandleError(e.Exception);
		}

		private IProgressiveOperation currentOp;
		/// <summary>
		/// Set through GetNextOperation's out parameters; both are zero until the first child is
		/// requested.
		/// </summary>
		private float opProgressMin;
		private float opProgressMax;
		private object prevResult;
		private string overrideProgressText;

	}
}
