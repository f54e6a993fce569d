/*
 * Two recording states: STOPPED, which is the default zero value, and RECORDING.
 */
using AudioNote.Util;
using AudioNote.Model;

namespace AudioNote.IO
{
	internal enum RecordingState
	{
		STOPPED,
		RECORDING
	}
}
