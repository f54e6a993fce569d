using System;

namespace AudioNote.IO
{
	/// <summary>
	/// Modes of recording that may be used.
	/// </summary>
	[Flags]
	internal enum RecordModes
	{
		/// <summary>Active audio input will be recorded.</summary>
		Input = (1 << 0),
		/// <summary>Active audio output will be recorded.</summary>
		Loopback = (1 << 1),
		/// <summary>Active audio input and output will be mixed and recorded (only a single stream will result). Ignored on iOS.</summary>
		InputAndLoopback = Input | Loopback
	}
	/// <summary>
	/// Not a flags enum; PLAYING is zero, so a default value reads as playing.
	/// </summary>
	internal enum PlaybackState
	{
		PLAYING,
		PAUSED,
		STOPPED
	}
}
