namespace AudioNote.Util
{
	/// <summary>
	/// The final states an operation can result in.
	/// </summary>
	internal enum OperationFinalStates
	{
		/// <value>
		/// Operation succeeded.
		/// </value>
		Succeeded,
		/// <value>
		/// Operation failed.
		/// </value>
		Failed,
		/// <value>
		/// Operation was cancelled.
		/// </value>
		Cancelled
	}
}
