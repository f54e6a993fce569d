using AudioNote.Util;

namespace AudioNote.IO
{
	/// <summary>
	/// Ordered from least to most work before a file can be used, with Unsupported last.
	/// </summary>
	internal enum AntMediaSupport
	{
		Supported, // supported natively by the platform
		Copy, // need to perform a standard copy to use this file
		Conversion, // requires conversion to WAV file
		Unsupported // unsupported file
	}
}
