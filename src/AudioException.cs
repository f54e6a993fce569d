using System;

namespace PriviVel.IO
{
	internal enum AudioLibError
	{
		ANT_OK = 0,
		ANT_ERR_MALLOC = -1,
		ANT_ERR_INVALID_FILENAME = -2,
		ANT_ERR_FILE_DELETE_FAILED = -3,
		ANT_ERR_AUDIO_STREAM_OPEN = -4,
		ANT_ERR_UNSUPPORTED_FORMAT = -5,
		ANT_ERR_NO_AUDIO_DATA_FOUND = -6,
		ANT_ERR_PREEMPTED = -7,
		ANT_ERR_UNKNOWN
	};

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
