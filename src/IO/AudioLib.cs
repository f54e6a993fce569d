/*
 * Declares the types used at the boundary with a native audio library. They cover playback state
 * values, bit flags for recording features, integer error codes, and two cdecl callback delegates
 * through which the library reports log messages and processing stops. Error codes use zero for
 * success and a distinct negative value for each failure, and several alias names share zero. The
 * delegates receive raw pointers, so file names and messages arrive as IntPtr and must be
 * converted with Marshal before they can be used as strings.
 */
using System;
using System.Runtime.InteropServices;

using AudioNote.Model;
using AudioNote.Util;

namespace AudioNote.IO
{
	/// <summary>
	/// The values are implicit: Stopped is 0, Processing is 1 and Playing is 2. Because Stopped is
	/// the empty flag set, HasFlag(Stopped) returns true for every value, so test for it with ==
	/// instead.
	/// </summary>
	[Flags]
	internal enum AudioLibState
	{
		Stopped,
		Processing,
		Playing
	}

	/// <summary>
	/// Describes a recording feature offered in a particular API.
	/// </summary>
	[Flags]
	internal enum AudioLibRecFeatures : uint
	{
		/// <summary>
		/// Each feature takes one bit, so sets combine with |. For example, Volume | Loopback is 5,
		/// and HasFlag(Loopback) is true for it.
		/// </summary>
		None			= 0,
		Volume			= (1 << 0),
		MultiDevices		= (1 << 1),
		Loopback		= (1 << 2),
		RawStreams		= (1 << 3)
	}

	/// <summary>
	/// Error return values.
	/// </summary>
	/// <remarks>
	/// <para>Enums are used for their better readability, as they are subsequently cast to <see langword="int"/> anyway.</para>
	/// </remarks>
	[System.Reflection.Obfuscation(Feature = "all", Exclude = true)]
	enum AudioLibError
	{
		/// <summary>
		/// Zero means success and every failure is negative, so a cast int result below zero always
		/// signals an error.
		/// </summary>
		ANT_ERR_OK					= 0,
		/// <summary>
		/// These aliases all equal zero, so ToString on a success value may print any one of these
		/// names.
		/// </summary>
		AUDIO_LIB_NO_ERROR = ANT_ERR_OK, OK = ANT_ERR_OK, ANT_SUCCESS = ANT_ERR_OK, NoError = ANT_ERR_OK, NO_ERROR = ANT_ERR_OK,
		ANT_ERR_UNKNOWN				= -1,
		ANT_ERR_INVALID_HANDLE			= -2,
		ANT_ERR_MAX_HANDLES_EXCEEDED		= -3,
		ANT_ERR_LOADING_MF				= -4,
		ANT_ERR_LOADING_QT				= -5,
		ANT_ERR_CREATING_WAV			= -6,
		ANT_ERR_INVALID_PTR				= -7,
		ANT_ERR_OPENING_FILE				= -8,
		/// <summary>
		/// No name has the value -9, so a native result of -9 casts to an unnamed value and
		/// Enum.IsDefined returns false for it.
		/// </summary>
		ANT_ERR_UNSUPPORTED_FORMAT		= -10,
		ANT_ERR_DEPRECATED				= -11,
		ANT_ERR_UNSUPPORTED_FEATURE		= -12,
		ANT_ERR_INTERNAL_CA				= -13,
		ANT_ERR_THREAD_CREATION_FAILED	= -14,
		ANT_ERR_OUTPUT_DEVICE_ERROR		= -15,
		ANT_ERR_WRITING_FILE				= -16,
		ANT_ERR_INVALID_RANGE			= -17,
		ANT_ERR_SEEK_FAILED				= -18,
		ANT_ERR_READING_FILE				= -19,
		ANT_ERR_INPUT_FORMAT_CHANGED		= -20,
		ANT_ERR_LOADING_WM				= -21,
		ANT_ERR_UNKNOWN_INIT			= -22,
		ANT_ERR_FILE_OPEN				= -23,
		ANT_ERR_CREATING_MP3			= -24,
		ANT_ERR_FILE_CLOSED				= -25,
		ANT_ERR_EOS						= -26,
		ANT_ERR_LOADING_FFMPEG			= -27,
		ANT_ERR_OPERATION_RUNNING		= -28,
		ANT_ERR_INITIALISING_CA			= -29,
		ANT_ERR_INPUT_DEVICE_ERROR		= -30,
		ANT_ERR_LOADING_WASAPI			= -31,
		ANT_ERR_INCONSISTENT_TIMESTAMPS	= -32,
		ANT_ERR_CLOSING_FILE			= -33,
		ANT_ERR_UNSUPPORTED_ENCODING_PROFILE	= -34,
		ANT_ERR_ARRAY_SIZE_INSUFFICIENT	= -35,
		ANT_ERR_FATAL_ENCODING_ERR		= -36,
		ANT_ERR_EVENT_CREATION_FAILED	= -37,
		ANT_ERR_OBJECT_CREATION_FAILED	= -38,
		ANT_ERR_UNABLE_TO_INIT_VIDEO_STREAM		= -39,
		ANT_ERR_WRITING_VIDEO_FRAME				= -40,
		ANT_ERR_MUTEX_LOCKED					= -41,
		ANT_ERR_UNABLE_TO_WRITE_METADATA		= -42,

		ANT_ERR_STREAM_INIT_FAILED				= -43,
		ANT_ERR_STREAM_START_FAILED				= -44,

		ANT_ERR_UNINITIALISED					= -45,
		ANT_ERR_INCOMPATIBLE_COPY				= -46,
		ANT_ERR_RETRIEVING_INTERFACE			= -47,
		ANT_ERR_INVALID_ITEM					= -48,
		ANT_ERR_DEVICE_UNAVAILABLE				= -49,
		ANT_ERR_NO_NOISE_MODEL					= -50,
		ANT_ERR_INCOMPATIBLE_NOISE_MODEL		= -51,
		ANT_ERR_CREATING_NOISE_CANCEL			= -52,
		ANT_ERR_CREATING_MP3_PROCESS			= -53,
		ANT_ERR_OPERATION_NOT_RUNING			= -54,

		ANT_ERR_MFCC_MORE_VALUES_THAN_REQUESTED	= -55,
		ANT_ERR_MFCC_NO_RESULTS					= -56,
		ANT_ERR_MFCC_FETCH_NOT_STARTED			= -57,
		ANT_ERR_MFCC_FETCH_STOPPED				= -58,
		ANT_ERR_MFCC_BUFFER_FULL				= -59,
		ANT_ERR_MFCC_FILE_TOO_SHORT				= -60,
		ANT_ERR_MFCC_INFO_EMPTY					= -61,
		ANT_ERR_MFCC_CALC_ERR					= -62,
		ANT_ERR_MFCC_CANNOT_MATCH				= -63,
		ANT_ERR_NO_MATCHES						= -64,
		ANT_ERR_CREATING_AUDIO_ALIGNER			= -65,

		ANT_ERR_STARTING_PROCESS_DATA			= -66,
		ANT_ERR_CREATING_PEAK_ANALYSER			= -67,
		ANT_ERR_INTERRUPTED_WAIT				= -68,
		ANT_ERR_INTERRUPTED_WAIT_RETRY			= -69,

		ANT_ERR_CLOSED_INTERRUPTED_LOSSY		= -70,
		ANT_ERR_RETRIEVING_METADATA				= -71,
		ANT_ERR_SILENCES_NOT_SET				= -72,

		ANT_ERR_CREATING_PROCESS_OUTPUT			= -73,
		ANT_ERR_NO_SILENCE_INFO					= -74,

		ANT_ERR_NO_MODEL						= -75,
		ANT_ERR_NO_FILE							= -76,
		ANT_ERR_INVALID_TEMP_DIR_PATH			= -77,
		ANT_ERR_INVALID_LOCAL_DATA_DIR_PATH		= -78,
	}

	/// <summary>
	/// An instance of this delegate handed to native code must stay referenced from managed code
	/// for as long as native code may call it. Otherwise the garbage collector can reclaim it.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void LibraryLogMessageDelegate(Log.Severity severity, IntPtr pFilename, int line,
		int errorCode, IntPtr pMessage);

	/// <summary>
	/// The sender arrives as a raw native handle under the same cdecl convention.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void ProcessingStoppedDelegate(IntPtr hSender);
}
