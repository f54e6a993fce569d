using System;

namespace AudioNote.Util
{
	/// <summary>
	/// Operation competed event arguments.
	/// </summary>
	class OperationCompletedEventArgs : EventArgs
	{
		#region Properties

		/// <summary>
		/// Gets the final state.
		/// </summary>
		/// <value>The final state.</value>
		public OperationFinalStates FinalState { get; private set; }

		/// <summary>
		/// Gets or sets the result.
		/// </summary>
		/// <value>The result.</value>
		public object Result { get; set; }

		/// <summary>
		/// Gets the error.
		/// </summary>
		/// <value>The error.</value>
		public Exception Error { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this instance succeeded.
		/// </summary>
		/// <value><c>true</c> if this instance succeeded; otherwise, <c>false</c>.</value>
		public bool Succeeded
		{
			get
			{
				// Failed and Cancelled both count as not succeeded. A Succeeded state is reported
				// even when Result is null.
				return FinalState == OperationFinalStates.Succeeded;
			}
		}

		#endregion


		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AudioNote.Util.OperationCompletedEventArgs"/> class.
		/// </summary>
		/// <param name="result">Result.</param>
		public OperationCompletedEventArgs(object result) :
			this(OperationFinalStates.Succeeded, result, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AudioNote.Util.OperationCompletedEventArgs"/> class.
		/// </summary>
		/// <param name="finalState">Final state.</param>
		/// <param name="result">Result.</param>
		/// <param name="error">Error.</param>
		public OperationCompletedEventArgs(OperationFinalStates finalState, object result, Exception error)
		{
			FinalState = finalState;
			// Result stays publicly settable after construction, unlike FinalState and Error.
			Result = result;
			Error = error;
		}

		#endregion


		#region Static methods

		/// <summary>
		/// Creates the with error state.
		/// </summary>
		/// <returns>The with error state.</returns>
		/// <param name="ex">Ex.</param>
		public static OperationCompletedEventArgs CreateWithErrorState(Exception ex)
		{
			// Failed carries the exception and a null Result. A null ex gives a failure with no
			// Error.
			return new OperationCompletedEventArgs(OperationFinalStates.Failed, null, ex);
		}

		/// <summary>
		/// Creates the with cancelled state.
		/// </summary>
		/// <returns>The with cancelled state.</returns>
		public static OperationCompletedEventArgs CreateWithCancelledState()
		{
			// Cancelled carries neither a result nor an error.
			return new OperationCompletedEventArgs(OperationFinalStates.Cancelled, null, null);
		}

		/// <summary>
		/// Creates the with success state.
		/// </summary>
		/// <returns>The with success state.</returns>
		/// <param name="result">Result.</param>
		public static OperationCompletedEventArgs CreateWithSuccessState(object result)
		{
			// Same as the single-argument constructor.
			return new OperationCompletedEventArgs(OperationFinalStates.Succeeded, result, null);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current <see cref="AudioNote.Util.OperationCompletedEventArgs"/>.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents the current <see cref="AudioNote.Util.OperationCompletedEventArgs"/>.</returns>
		public override string ToString()
		{
			return String.Format("[OperationCompletedEventArgs: FinalState={0}, Result={1}, Error={2}]", FinalState, Result, Error, Succeeded);
		}

		#endregion
	}
}
