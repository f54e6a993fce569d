/*
 * Defines audio exceptions that carry an AudioLibError code next to the usual message and inner
 * exception. Every constructor except the one taking an explicit code sets ANT_ERR_UNKNOWN, so the
 * three subclasses, which pass only a message, always report ANT_ERR_UNKNOWN.
 */
using System;

namespace AudioNote.IO
{

	internal class AudioException : Exception
	{
		private AudioLibError errorCode;

		public AudioLibError ErrorCode
		{
			get { return errorCode; }
		}

		public AudioException()
		{
			errorCode = AudioLibError.ANT_ERR_UNKNOWN;
		}

		public AudioException(String message)
			: this(message, AudioLibError.ANT_ERR_UNKNOWN)
		{
		}

		/// <summary>
		/// This is the only way to store a caller-chosen code; the message-only constructor chains
		/// here with ANT_ERR_UNKNOWN.
		/// </summary>
		public AudioException(String message, AudioLibError errorCode)
			: base(message)
		{
			this.errorCode = errorCode;
		}

		public AudioException(String message, Exception innerException)
			: base(message, innerException)
		{
			errorCode = AudioLibError.ANT_ERR_UNKNOWN;
		}
	}

	internal class NoAudioInputsException : AudioException
	{
		public NoAudioInputsException(String message) : base(message)
		{
		}
	}

	internal class AudioFileDurationException : AudioException
	{
		public AudioFileDurationException(String message) : base(message)
		{
		}
	}

	internal class AudioFocusDeniedException : AudioException
	{
		public AudioFocusDeniedException(String message) : base(message)
		{
		}
	}
}
