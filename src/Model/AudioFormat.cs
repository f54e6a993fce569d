namespace AudioNote.Model
{
	/// <summary>
	/// Audio formats (shared between audio recording and playback formats).
	/// </summary>
	internal enum AudioFormat : byte
	{
		/// <summary>Unknown audio format. Not a valid format option (should throw an exception if this is set).</summary>
		UNKNOWN = 255,
		/// <summary>WAV uncompressed audio format.</summary>
		/// <remarks>WAV, uncompressed audio.</remarks>
		WAV = 0,
		/// <summary>WMA audio format (lossless and lossy).</summary>
		WMA = 1,
		/// <summary>MP3 audio format (legacy Zenreza Recorder format).</summary>
		/// <remarks>Windows only.</remarks>
		MP3 = 2,
		/// <summary>M4A (AAC) audio format.</summary>
		/// <remarks>Windows only.</remarks>
		M4A = 3,
		/// <summary>MP4 (only <em>audio</em> elements, no video).</summary>
		MP4 = 4,
		/// <summary>ACC audio format (legacy format).</summary>
		AAC = 5,
		/// <summary>MOV</summary>
		/// <remarks>Windows only.</remarks>
		MOV = 6,
		/// <summary>Ogg Vorbis (not available on iOS).</summary>
		/// <remarks>Not available on iOS.</remarks>
		OGG = 7,
		/// <summary>Opus (not available on iOS).</summary>
		/// <remarks>Not available on iOS.</remarks>
		OPUS = 8,
		/// <summary>WMV video format.</summary>
		/// <remarks>Windows only.</remarks>
		WMV = 10,
		/// <summary>Transcribe not-a-format (not supported by the library, just a SonoformatAgnoic type).</summary>
		TRSC = 11,
		/// <summary>AMR speech audio format (not offered as a choice).</summary>
		AMR = 9,
		/// <summary>Speex speech audio format (not offered as a choice).</summary>
		SPX = 12,
		/// <summary>mu-law WAV audio format.</summary>
		MuLaw = 13,
	}
}
