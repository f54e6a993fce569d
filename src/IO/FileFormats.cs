using System;
using System.IO;
using AudioNote.Model;
using AudioNote.Util;
#if ANDROID
using Android.Util;
#endif

namespace AudioNote.IO
{
	/// <summary>
	/// Thrown when a feature found in the file that is unsupported by AudioNote is encountered during an export.
	/// </summary>
	class UnsupportedFeatureException : FileFormatException
	{
		public UnsupportedFeatureException(String message) : base(message)
		{
		}
	}

	/// <summary>
	/// Thrown when a format is specified for an operation but disabled in its
	/// AudioFormat object.  Contains a reference to the format that was
	/// specified.
	/// </summary>
	class FormatDisabledException : AudioException
	{
		public AudioFormat Format { get; private set; }

		public FormatDisabledException(AudioFormat format)
		{
			this.Format = format;
		}
	}
}
