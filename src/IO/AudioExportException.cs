using System;
using AudioNote.Properties;

namespace AudioNote.IO
{
	/// <summary>
	/// Exception thrown by the audio exporter classes
	/// </summary>
	internal class AudioExportException : Exception
	{
		/// <summary>Initialises a new instance of the AudioExportException class</summary>
		public AudioExportException() : base()
		{
		}

		/// <summary>Initialises a new instance of the AudioExportException class with a message</summary>
		/// <param name="message">The exception message</param>
		public AudioExportException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Exception thrown when an unsupported audio format is requested
	/// </summary>
	internal class InvalidFormatException : AudioExportException
	{
		/// <summary>Initialises a new instance of the InvalidFormatException class</summary>
		public InvalidFormatException()
			: base(Resources.ErrUnsupportedAudioFormat)
		{
		}
	}

	/// <summary>
	/// Exception thrown when an audio format is incompatible with the desired audio format
	/// </summary>
	internal class IncompatibleFormatsException : AudioExportException
	{
		/// <summary>Initialises a new instance of the IncompatibleFormatsException class</summary>
		public IncompatibleFormatsException()
			: base(Resources.ErrIncompatibleAudioFormats)
		{
		}
	}

	/// <summary>
	/// Exception thrown when audio copy fails
	/// </summary>
	internal class AudioCopyException : AudioExportException
	{
		/// <summary>Initialises a new instance of the AudioCopyException class</summary>
		public AudioCopyException()
			: base(Resources.ErrCopyingAudio)
		{
		}
	}
}
