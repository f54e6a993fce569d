/*
 * Wraps a native audio processing library in static P/Invoke declarations plus a few managed
 * helpers. Most members take an opaque IntPtr handle that RealCreate fills through Create. Init
 * then passes that handle the platform temp and local data directories, and Destroy releases it.
 * Wrappers that accept the managed AudioFormat convert it with AudioUtils.ConvertFormat before
 * calling the matching import. The file-open wrappers first consult copyModeForHandle, so a handle
 * in copy mode skips the enabled-format check. SetCopyMode and Destroy keep that shared dictionary
 * in step with the native calls, and CheckResult turns a returned AudioLibError into an
 * AudioException.
 */
using System;
using System.Collections.Generic;

using System.Runtime.InteropServices;
using AudioNote.Model;
using AudioNote.Util;
using AudioNote.IO;

namespace AudioNote.IO
{
	/// <summary>
	/// Static holder for the native entry points; it has no instance state, and its only shared
	/// state is copyModeForHandle.
	/// </summary>
	internal static class AudioProcessNativeMethods
    {
		
		/// <summary>
		/// Library name used by every DllImport here; the runtime resolves it on the first call
		/// into any import, so a missing library surfaces as DllNotFoundException at that call
		/// rather than at type load.
		/// </summary>
		public const string AUDIO_PROCESS_LIB = "ZenrezaAudioLib.so";

		public const int REC_DEVICE_DEFAULT = -1;
		public const int REC_DEVICE_LOOPBACK = 0;

		/// <summary>
		/// Copy mode for each handle as last accepted by the native SetCopyMode. Entries are added
		/// only by SetCopyMode and removed only by a successful Destroy. A handle with no entry
		/// reads as false in CheckFormatEnabledState. Every access shown locks the dictionary
		/// itself.
		/// </summary>
		private static Dictionary<IntPtr, bool> copyModeForHandle = new Dictionary<IntPtr, bool>();
		private static Set<AudioFormat> disabledFormats = new Set<AudioFormat>();

		static AudioProcessNativeMethods()
		{
        }

		#region Direct import functions

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_Abort")]
		public static extern AudioLibError Abort(IntPtr handle);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_CheckFormatSupport")]
		public static extern int CheckFormatSupport(IntPtr handle, AudioLibFormat format, AntSupportChecks supportCheck);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_CloseInputFile")]
		public static extern AudioLibError CloseInputFile(IntPtr handle);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_CloseOutputFile")]
		public static extern AudioLibError CloseOutputFile(IntPtr handle);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_CloseOutputFile_2")]
		public static extern AudioLibError CloseOutputFile_2(IntPtr handle);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "ConnectQuickTime")]
		public static extern AudioLibError ConnectQuickTime();

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "DisconnectQuickTime")]
		public static extern AudioLibError DisconnectQuickTime();

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_EnableAGC")]
		public static extern AudioLibError EnableAGC(IntPtr h, bool enabled);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_EnableRecordingRawStreams")]
		public static extern AudioLibError EnableRawStreams(IntPtr h, bool enabled);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_EnableBrighten")]
		public static extern AudioLibError EnableBrighten(IntPtr h);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_EnableCancel")]
		public static extern AudioLibError EnableCancel(IntPtr h);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_EnableChunking")]
		public static extern AudioLibError EnableChunking(IntPtr h, int chunksize);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_SetChunkingSensitivity")]
		public static extern AudioLibError SetChunkingSensitivity(IntPtr h, float sensitivity);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_EnableFastConversion")]
		public static extern AudioLibError EnableFastConversion(IntPtr h, bool enabled);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_EnablePeak")]
		public static extern AudioLibError EnablePeak(IntPtr h);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_EnableGainNormalization")]
		public static extern AudioLibError EnableGainNormalization(IntPtr h);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_EnablePlayback")]
		public static extern AudioLibError EnablePlayback(IntPtr h);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_EnableSuppression")]
		public static extern AudioLibError EnableSuppression(IntPtr h);

		/// <summary>
		/// Path strings in these imports are marshalled by WCharStrMarshaler; CharSet.Unicode only
		/// governs string parameters that carry no MarshalAs attribute.
		/// </summary>
		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_FixWAVFile",
			CharSet = CharSet.Unicode)]
		public static extern AudioLibError FixWAVFile(IntPtr h,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AudioNote.Util.WCharStrMarshaler")] string pwszUrl);

		/// <summary>
		/// Both times are ref ints, so the caller's current values are passed in and whatever the
		/// native side writes replaces them.
		/// </summary>
		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_GetActualTimes")]
		public static extern AudioLibError GetActualTimes(IntPtr handle, ref int start, ref int end);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_GetCurrentLevel")]
		public static extern AudioLibError GetCurrentLevel(IntPtr handle, ref int level);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_GetFileDuration")]
		public static extern AudioLibError GetFileDuration(IntPtr handle, ref int duration);

		/// <summary>
		/// The int[] goes across with no length of its own, so any capacity the native side relies
		/// on has to come through the other arguments; numMarks and status are in/out by ref.
		/// </summary>
		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_GetIndexMarks",
			CharSet = CharSet.Unicode)]
		public static extern AudioLibError GetIndexMarks(IntPtr handle,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AudioNote.Util.WCharStrMarshaler")] string pwszUrl,
			AudioLibFormat type, int[] indexMarksArray, ref int numMarks, ref int status);

		/// <summary>
		/// Returns a plain int, not an AudioLibError, so CheckResult does not apply to it; it is
		/// the only shown source of a size for the byte array used by GetProcessOutputSaveArray.
		/// </summary>
		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_GetProcessOutputSaveArraySize")]
		public static extern int GetProcessOutputSaveArraySize(IntPtr handle);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_GetProcessOutputSaveArray")]
		public static extern AudioLibError GetProcessOutputSaveArray(IntPtr handle, byte[] outArr);

		/// <summary>
		/// Counterpart of GetProcessOutputSaveArray; the byte[] is passed without a count, so its
		/// contents alone must carry whatever the native side reads.
		/// </summary>
		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_SetProcessOutputSaveArray")]
		public static extern AudioLibError SetProcessOutputSaveArray(IntPtr handle, byte[] inArr);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_GetPeak")]
		public static extern AudioLibError GetPeak(IntPtr handle, ref int level);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_GetPlayPos")]
		public static extern AudioLibError GetPlayPos(IntPtr h, ref int pos, ref int fileID);

		/// <summary>
		/// Returns the feature value directly instead of an error code, so a failure cannot be
		/// detected through CheckResult here; GetStatus below likewise returns a raw int.
		/// </summary>
		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_GetRecordingFeatures")]
		public static extern AudioLibRecFeatures GetRecordingFeatures(IntPtr h);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_GetStatus")]
		public static extern int GetStatus(IntPtr handle);

		/// <summary>
		/// Private; reached only from Init, after RealInit has returned a non-negative code.
		/// </summary>
		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_SetLocalDataDir",
			CharSet = CharSet.Unicode)]
		static extern AudioLibError SetLocalDataDir(IntPtr handle,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AudioNote.Util.WCharStrMarshaler")] string localDataDirectoryPath);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_IsMP3FileVBR",
			CharSet = CharSet.Unicode)]
		public static extern AudioLibError IsMP3FileVBR(IntPtr handle,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AudioNote.Util.WCharStrMarshaler")] string fileURL,
			ref int isVBR);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_OpenInputFile",
			CharSet = CharSet.Unicode)]
		public static extern AudioLibError OpenInputFile(IntPtr handle,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AudioNote.Util.WCharStrMarshaler")] string inputFileName,
			AudioLibFormat type);

		/// <summary>
		/// The byte range is passed as two 64-bit unsigned values, so negative offsets cannot be
		/// expressed here.
		/// </summary>
		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_OpenInputFileWithRange",
			CharSet = CharSet.Unicode)]
		public static extern AudioLibError OpenInputFileWithRange(IntPtr handle,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AudioNote.Util.WCharStrMarshaler")] string inputFilename,
			ulong startByte, ulong endByte,
			AudioLibFormat type);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_OpenOutputFile",
			CharSet = CharSet.Unicode)]
		public static extern AudioLibError OpenOutputFile(IntPtr handle,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AudioNote.Util.WCharStrMarshaler")] string outputFileName,
			AudioLibFormat type, int sampleRate, int numChan, int bitRate);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_OpenOutputFile_2",
			CharSet = CharSet.Unicode)]
		public static extern AudioLibError OpenOutputFile_2(IntPtr handle,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AudioNote.Util.WCharStrMarshaler")] string outputFileName,
			AudioLibFormat type, int sampleRate, int numChan, int bitRate);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_OpenOutputFileWithOffset",
			CharSet = CharSet.Unicode)]
		public static extern AudioLibError OpenOutputFileWithOffset(IntPtr handle,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AudioNote.Util.WCharStrMarshaler")] string outputFilename,
			ulong startByte,
			AudioLibFormat type, int samplerate, int numChan, int bitRate);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_PausePlayback")]
		public static extern AudioLibError PausePlayback(IntPtr handle);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_PauseRecording")]
		public static extern AudioLibError PauseRecording(IntPtr handle);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_ProcessingFinished")]
		public static extern AudioLibError ProcessingFinished(IntPtr handle,
			ref AudioLibState state);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_ResetProcessingFlags")]
		public static extern AudioLibError ResetProcessingFlags(IntPtr handle);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_ResumePlayback")]
		public static extern AudioLibError ResumePlayback(IntPtr handle);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_ResumeRecording")]
		public static extern AudioLibError ResumeRecording(IntPtr handle);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_SetGain")]
		public static extern AudioLibError SetGain(IntPtr handle, float gain);

		/// <summary>
		/// Unlike the path parameters, the MIME type uses default string marshalling, which
		/// CharSet.Unicode makes a UTF-16 pointer; the image length is passed separately because a
		/// byte[] carries no count.
		/// </summary>
		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_SetImageData",
			CharSet = CharSet.Unicode)]
		public static extern AudioLibError SetImageData(IntPtr h, string lpcszMimeType, byte[] pImg, int cNumImgBytes);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_SetInputInterval")]
		public static extern AudioLibError SetInputInterval(IntPtr h, int start, int end);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_SetMetaData",
			CharSet = CharSet.Unicode)]
		public static extern AudioLibError SetMetaData(IntPtr h,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AudioNote.Util.WCharStrMarshaler")] string pwszAlbum,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AudioNote.Util.WCharStrMarshaler")] string pwszArtist,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AudioNote.Util.WCharStrMarshaler")] string pwszTitle);

		/// <summary>
		/// Start and end times travel as two parallel arrays with one shared count, so both arrays
		/// need at least numSilences entries.
		/// </summary>
		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_SetSilences")]
		public static extern AudioLibError SetSilences(IntPtr h,
			int[] silenceStartTimes, int[] silenceEndTimes, int numSilences);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_SetSpeed")]
		public static extern AudioLibError SetSpeed(IntPtr handle, float speed);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_SetHighPassFilter")]
		public static extern AudioLibError SetHighPassFilter(IntPtr handle, int passBand);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_EnableHighCut")]
		public static extern AudioLibError EnableHighCut(IntPtr handle);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_EnableThin")]
		public static extern AudioLibError EnableThin(IntPtr handle);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_EnableMono")]
		public static extern AudioLibError EnableMono(IntPtr handle);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_SetVoice")]
		public static extern AudioLibError SetVoice(IntPtr handle, int voiceEnum);

		/// <summary>
		/// Two output arrays, each paired with a ref size that is sent in and can be rewritten by
		/// the native call.
		/// </summary>
		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_FetchChunkResults")]
		public static extern AudioLibError FetchChunkResults(IntPtr handle,
			int[] mainEventTimes, ref int sizeMain,
			int[] detailedEventTimes, ref int sizeDetailed);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_EnableComputeMfcc")]
		public static extern AudioLibError EnableComputeMfcc(IntPtr h);

		/// <summary>
		/// MFCCInfo is filled by reference here, while AlignFromMfcc below takes two such structs
		/// by value.
		/// </summary>
		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_GetMfccInfo")]
		public static extern AudioLibError GetMfccInfo(IntPtr h, ref MFCCInfo mfccInfo);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_FetchMfcc")]
		public static extern AudioLibError FetchMfcc(IntPtr h, byte[] mfccArray, ref int numBytes);

		/// <summary>
		/// Declared void, so this call reports no error code that CheckResult could check.
		/// </summary>
		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_SetKnownAlignment")]
		public static extern void SetKnownAlignment(IntPtr h, int offsetMS, int timeInRemoteAudioMS);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_AlignFromMfcc")]
		public static extern AudioLibError AlignFromMfcc(IntPtr h,
			MFCCInfo Linfo, int LnumBytes, byte[] LmfccArray,
			MFCCInfo Rinfo, int RnumBytes, byte[] RmfccArray);

		/// <summary>
		/// Returns progress as a raw int rather than an AudioLibError.
		/// </summary>
		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_GetAlignmentProgress")]
		public static extern int GetAlignmentProgress(IntPtr h);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_GetAlignmentResults")]
		public static extern AudioLibError GetAlignmentResults(IntPtr h,
			ref int numValues,
			int[] offsetMS,
			int[] timeInRemoteAudioMS);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_Start")]
		public static extern AudioLibError Start(IntPtr handle);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_Stop")]
		public static extern AudioLibError Stop(IntPtr handle);

		/// <summary>
		/// Returns the count directly; the bool asks the native side to rebuild its device list
		/// first.
		/// </summary>
		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_GetRecordingDeviceCount")]
		public static extern int GetRecordingDeviceCount(IntPtr h, ZenrezaDeviceType dType, bool rebuildList);

        /// <summary>
        /// deviceID is an out parameter, so the caller need not initialise it before the call.
        /// </summary>
        [DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_GetRecordingDeviceID")]
        public static extern AudioLibError GetRecordingDeviceID(IntPtr handle, int listIndex, ZenrezaDeviceType dType, out int deviceID);

        [DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_EnableVideo")]
        public static extern AudioLibError EnableVideo(IntPtr h, int width, int height, AudioLibFormat type);
        [DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_AddVideoFrame")]
        public static extern AudioLibError AddVideoFrame(IntPtr h, byte[] buffer, int buffLen, int displayDur);

        /// <summary>
        /// The native side keeps the delegate pointer, so the caller must hold a reference to the
        /// delegate for as long as logging may occur, or the garbage collector can reclaim it while
        /// native code still calls it.
        /// </summary>
        [DllImport(AUDIO_PROCESS_LIB, EntryPoint = "SetLogDelegate")]
        public static extern AudioLibError SetLibraryLogDelegate(LibraryLogMessageDelegate logDelegate);

        #endregion
        #region Immport With Bells And Whistles

        /// <summary>
        /// Private; callers go through Init, which also sets the local data directory.
        /// </summary>
        [DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_Init", CharSet = CharSet.Unicode)]
		static extern AudioLibError RealInit(IntPtr handle,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AudioNote.Util.WCharStrMarshaler")] string tempDirectoryPath);

		/// <summary>
		/// Private; the public CheckFileSupport accepts AudioFormat and converts it before calling
		/// this.
		/// </summary>
		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_CheckFileSupport", CharSet = CharSet.Unicode)]
		static extern AntMediaSupport RealCheckFileSupport(IntPtr handle,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AudioNote.Util.WCharStrMarshaler")] string inputFilePath,
			AudioLibFormat type);

		/// <summary>
		/// Left public, so Create is the only layer in front of it.
		/// </summary>
		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_Create")]
		public static extern AudioLibError RealCreate(ref System.IntPtr handle);

		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_Destroy")]
		static extern AudioLibError RealDestroy(System.IntPtr handle);

		/// <summary>
		/// Private, so copy-mode changes pass through SetCopyMode, which records them in
		/// copyModeForHandle.
		/// </summary>
		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_SetCopyMode")]
		static extern AudioLibError RealSetCopyMode(IntPtr handle, bool copyOnly);

        [DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_SetRecordingDevices")]
        static extern AudioLibError RealSetRecordingDevices(IntPtr h, int[] deviceIDs, int numDevices);

        /// <summary>
        /// Output name goes into a caller-supplied StringBuilder whose capacity is passed as
        /// maxLen.
        /// </summary>
        [DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_GetRecordingDeviceName", CharSet = CharSet.Unicode)]
		static extern AudioLibError RealGetRecordingDeviceName(IntPtr h, int listIndex, ZenrezaDeviceType dType, System.Text.StringBuilder devName, int maxLen);

		/// <summary>
		/// Form used by SetRecordingDevices below, which supplies the device count from the array
		/// length.
		/// </summary>
		[DllImport(AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_SetRecordingDevices")]
		static extern AudioLibError RealSetRecordingDevices(IntPtr handle, int[] deviceIDs, ZenrezaDeviceType dType, int numDevices);

		/// <summary>
		/// As with the log delegate, the managed delegate passed here must stay referenced while
		/// the native side may still invoke it.
		/// </summary>
		[DllImport (AUDIO_PROCESS_LIB, EntryPoint = "AudioProcess_SetStoppedDelegate")]
		static extern AudioLibError RealSetStoppedDelegate (IntPtr handle, ProcessingStoppedDelegate stoppedDelegate);
        #endregion        

        /// <summary>
        /// Explicit values pin the integer for each effect, so reordering the members does not
        /// change what they convert to.
        /// </summary>
        public enum VoiceEffect
        {
            None = 0,
            Monster = 1,
            Manly = 2,
            Helium = 3,
            Chipmunk = 4,
            Robot = 5,
            Echo = 6
        }

        /// <summary>
        /// Returns silently on AUDIO_LIB_NO_ERROR and throws for every other code. The exception
        /// message embeds the code's enum name, and the AudioException carries the code itself for
        /// callers that inspect it.
        /// </summary>
        public static void CheckResult(AudioLibError errorCode)
		{
			if(errorCode != AudioLibError.AUDIO_LIB_NO_ERROR)
			{
				string msg = String.Format("The audio system encountered a problem ({0})",
					errorCode);
				throw new AudioException(msg, errorCode);
			}
		}

		/// <summary>
		/// Converts the managed format and forwards; no enabled-format check is made here, unlike
		/// the file-open wrappers.
		/// </summary>
		public static AntMediaSupport CheckFileSupport(IntPtr handle,
			string inputFilePath, AudioFormat type)
		{
			return RealCheckFileSupport(handle, inputFilePath,
				AudioUtils.ConvertFormat(type));
		}

		/// <summary>
		/// Same name as the import above; the converted format argument selects the extern
		/// overload, so this is a conversion step, not recursion.
		/// </summary>
		public static int CheckFormatSupport(IntPtr handle,
			AudioFormat format, AntSupportChecks supportCheck)
		{
			return CheckFormatSupport(handle, AudioUtils.ConvertFormat(format), supportCheck);
		}

        /// <summary>
        /// Fills handle through the native create call. A DllNotFoundException from loading the
        /// library propagates to the caller unchanged.
        /// </summary>
        public static AudioLibError Create (ref System.IntPtr handle)
        {            
            try
            {
                return RealCreate(ref handle);
            }catch(DllNotFoundException)
            {                
                throw;
            }            
        }

		/// <summary>
		/// The cached copy mode is dropped only when native destroy succeeds. On failure the entry
		/// stays, so a later CheckFormatEnabledState for that handle still sees it.
		/// </summary>
		public static AudioLibError Destroy(System.IntPtr handle)
		{
			AudioLibError err = RealDestroy (handle);
			if (err == AudioLibError.AUDIO_LIB_NO_ERROR) {
				lock (copyModeForHandle) {
					copyModeForHandle.Remove (handle);
				}
			}

			return err;
		}

		/// <summary>
		/// Converts the format and calls the import overload; the array and ref counts pass
		/// straight through.
		/// </summary>
		public static AudioLibError GetIndexMarks(IntPtr handle,
			string pwszUrl, AudioFormat type,
			int[] indexMarksArray, ref int numMarks, ref int status)
		{
			return GetIndexMarks(handle, pwszUrl,
				AudioUtils.ConvertFormat(type),
				indexMarksArray, ref numMarks, ref status);
		}
			
		/// <summary>
		/// Initialises the handle with PlatformUtilsBase's temp directory, then sets its local data
		/// directory. The second step runs only when the init code cast to int is non-negative, and
		/// its result then replaces the init result. Example: a negative init code is returned as
		/// is and SetLocalDataDir is never called.
		/// </summary>
		public static AudioLibError Init(IntPtr handle)
		{
			AudioLibError err = RealInit(handle, PlatformUtilsBase.SharedInstance.TempDir);
			if ((int)err >= 0) {
				err = SetLocalDataDir (handle, PlatformUtilsBase.SharedInstance.LocalDataDir);
			}
			return err;
		}

		public static AudioLibError OpenInputFile(IntPtr handle,
			string inputFilename, AudioFormat format)
		{
			// Can throw FormatDisabledException before any native call, so on a disabled format
			// the handle's native state is untouched.
			CheckFormatEnabledState (handle, format);
			return OpenInputFile(handle, inputFilename,
				AudioUtils.ConvertFormat(format));
		}
			
		public static AudioLibError OpenInputFileWithRange(IntPtr handle,
			string inputFilename,
			ulong startByte, ulong endByte,
			AudioFormat format)
		{
			// Same gate as OpenInputFile; the byte range is forwarded unchanged.
			CheckFormatEnabledState (handle, format);
			return OpenInputFileWithRange(handle, inputFilename,
				startByte, endByte, AudioUtils.ConvertFormat(format));
		}
        public static AudioLibError OpenOutputFile (IntPtr handle,
			string outputFilename, AudioFormat format,
			int sampleRate, int numChan, int bitRate)
        {
			// Output opens are gated the same way as input opens, so a disabled format can be
			// neither read nor written outside copy mode.
			CheckFormatEnabledState (handle, format);
			return OpenOutputFile(handle, outputFilename,
				AudioUtils.ConvertFormat(format),
				sampleRate, numChan, bitRate);
        }

		public static AudioLibError OpenOutputFile_2(IntPtr handle,
			string outputFilename, AudioFormat format,
			int sampleRate, int numChan, int bitRate)
		{
			// Same check and conversion as OpenOutputFile, but it calls the separate _2 native
			// entry point.
			CheckFormatEnabledState (handle, format);
			return OpenOutputFile_2(handle, outputFilename,
				AudioUtils.ConvertFormat(format),
				sampleRate, numChan, bitRate);
		}
			
		public static AudioLibError OpenOutputFileWithOffset(IntPtr handle,
			string outputFilename,
			ulong startByte, AudioFormat format,
			int sampleRate, int numChan, int bitRate)
		{
			// Same gate; startByte is forwarded as an unsigned 64-bit offset.
			CheckFormatEnabledState (handle, format);
			return OpenOutputFileWithOffset(handle, outputFilename, startByte,
				AudioUtils.ConvertFormat(format), sampleRate, numChan, bitRate);
		}

		/// <summary>
		/// The native call runs inside the lock, so concurrent SetCopyMode calls and a concurrent
		/// CheckFormatEnabledState see the dictionary and native state change together. The cached
		/// value is updated only on success, so a failed call leaves the previous mode in effect
		/// for the format check.
		/// </summary>
		public static AudioLibError SetCopyMode(IntPtr handle, bool copyOnly)
		{
			lock (copyModeForHandle) {
				AudioLibError e = RealSetCopyMode (handle, copyOnly);
				if (e == AudioLibError.AUDIO_LIB_NO_ERROR) {
					copyModeForHandle [handle] = copyOnly;
				}
				return e;
			}
		}

		public static AudioLibError SetStoppedDelegate(IntPtr handle, ProcessingStoppedDelegate stoppedDelegate)
		{
			// Passes the delegate straight through; see RealSetStoppedDelegate for its lifetime
			// requirement.
			return RealSetStoppedDelegate (handle, stoppedDelegate);
		}

		public static AudioLibError SetRecordingDevices(IntPtr handle,
			int[] deviceIDs, ZenrezaDeviceType dType)
		{
			// The count comes from deviceIDs.Length, so a null array throws NullReferenceException
			// here before the native call.
			return RealSetRecordingDevices(handle, deviceIDs, dType, deviceIDs.Length);
		}

		/// <summary>
		/// Reads into a 100-character buffer and passes that capacity as maxLen, so longer names
		/// are limited by the native side. devName is assigned even when err reports a failure. The
		/// second argument lands in the native listIndex position.
		/// </summary>
		public static AudioLibError GetRecordingDeviceName (IntPtr h, int deviceId, ZenrezaDeviceType dType, out string devName)
		{
			System.Text.StringBuilder tempDevName = new System.Text.StringBuilder (100);
			AudioLibError err = RealGetRecordingDeviceName (h, deviceId, dType, tempDevName, tempDevName.Capacity);
			devName = tempDevName.ToString ();
			return err;
		}

		/// <summary>
		/// Converts both native pointers from ANSI strings and forwards them with the severity,
		/// line and error code to the shared Log instance; a zero pointer becomes a null string.
		/// </summary>
		public static void LibraryLogDelegate (Util.Log.Severity serverity, IntPtr pFilename, int line, int errorCode, IntPtr pMessage)
		{
			string filename = Marshal.PtrToStringAnsi (pFilename);
			string message = Marshal.PtrToStringAnsi (pMessage);
			AudioNote.Util.Log.SharedInstance.LogErrorCode (serverity, filename, line, errorCode, message);
		}

		/// <summary>
		/// Throws FormatDisabledException when the format is disabled, unless the handle is
		/// recorded in copy mode.
		/// </summary>
		private static void CheckFormatEnabledState(IntPtr handle, AudioFormat format)
		{
			bool copyMode;
			// Only the dictionary read is locked; IsFormatEnabled runs after the lock is released.
			lock (copyModeForHandle) {
				// A handle never passed to SetCopyMode, or already destroyed, is treated as not in
				// copy mode, so the format check applies.
				if (!copyModeForHandle.TryGetValue (handle, out copyMode)) {
					copyMode = false;
				}
			}

			// Copy mode bypasses the enabled-format test entirely, so even a disabled format can
			// be opened.
			if (copyMode) {
				return;
			}
			if (AudioUtils.IsFormatEnabled (format) == false) {
				throw new FormatDisabledException (format);
			}

		}
    }
}
