/*
 * Declares a parameterless exception type for the local storage namespace.
 */
using System;

namespace AudioNote.LocalStorage
{
	internal class OutOfStorageException : Exception
	{
		public OutOfStorageException()
		{
		}
	}
}
