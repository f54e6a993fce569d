/*
 * Carries an exception as event data so handlers receive the error.
 */
using System;

namespace AudioNote.Util
{
	internal class ExceptionEventArgs : EventArgs
	{
		public Exception Exception
		{
			get; private set;
		}

		public ExceptionEventArgs(Exception ex) : base()
		{
			this.Exception = ex;
		}
	}
}
