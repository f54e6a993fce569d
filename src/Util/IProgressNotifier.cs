/*
 * Source of ProgressChanged notifications that carry ProgressEventArgs.
 */
using System;
using AudioNote.IO;

namespace AudioNote.Util
{
	internal interface IProgressNotifier
	{
		event EventHandler<ProgressEventArgs> ProgressChanged;
	}
}
