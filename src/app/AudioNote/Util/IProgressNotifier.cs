using System;

namespace AudioNote.Util
{
	internal interface IProgressNotifier
	{
		event EventHandler<ProgressEventArgs> ProgressChanged;
	}
}
