using AudioNote.Util;

namespace AudioNote.Model
{
	/// <summary>
	/// All fields are outputs; an hour of results takes FramesPerHour * BytesPerFrame bytes.
	/// </summary>
	public struct MFCCInfo
	{
		public int FramesPerHour;	// int [out] number of frames per hour of speech .. i.e. number of MFCC values to calculate to represent an hour of audio
		public int BytesPerFrame; // int [out] number of bytes in each frame
		public int EncodingScheme; // int [out] one of ANT_MFCC_ES_Windows etc .. used to determine how the result was encoded
	}
}
