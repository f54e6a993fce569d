using System;

using AudioNote.Util;
using AudioNote.Model;

namespace AudioNote.IO
{
	/// <summary>
	/// Audio formats.
	/// </summary>
	/// <remarks>Type stored as <see langword="unsigned char"/> by the native libraries.</remarks>
	internal enum AudioLibFormat
	{
		/// <summary>
		/// Unknown is 255, the top byte value; a zero default is WAV, not Unknown.
		/// </summary>
		Unknown	= 255,
		WAV	= 0,
		WMA	= 1,
		MP3	= 2,
		M4A	= 3,
		MP4	= 4,
		AAC	= 5,
		MOV	= 6,
		OGG	= 7,
		OPUS	= 8,
		QT  = 9,
		WMV	= 10,
		AIFF = 11,
		MP4V = 12,
	}
}
