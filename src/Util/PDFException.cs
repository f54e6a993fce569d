using System;

namespace AudioNote.Util
{
	/// <summary>
	/// Thrown when a PDF document can't be read or processed.
	/// </summary>
	internal class PDFException : Exception
	{
		public PDFException(string message) : base(message)
		{
		}
	}
}
