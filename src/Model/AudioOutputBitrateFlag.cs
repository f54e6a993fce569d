/*
 * Named integer values with explicit numbers; UNKNOWN is zero and so is the default.
 */
namespace AudioNote.Model
{
	using AudioNote.IO;

	internal enum AudioOutputBitrateFlag
	{
		UNKNOWN = 0,
		PCM = 1,
		ADPCM = 2,
		ALAW = 6,
		MULAW = 7,
		IMA_ADPCM = 17,
		DEFAULT_WMA_BITRATE	= 49000
	}
}
