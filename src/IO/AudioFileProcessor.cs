/*
 * Converts or scans audio files through a native processing library, one file at a time on a
 * single native handle, and turns its chunk results, progress and bookmarks into events and index
 * marks. EnqueueFile creates and configures the handle when idle and opens the file at once; while
 * busy it only appends to a queue. A polling timer then calls FetchResults, which passes chunk
 * results to the base class, reports progress and, once the library reports it has stopped, closes
 * the file and dequeues the next one or releases the handle. Abort calls wait on a stop callback
 * from the native side. Static helpers open their own short-lived handles to read duration and
 * compatibility flags.
 */
using System;
using System.Globalization;
using System.Text;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using Microsoft.CSharp.RuntimeBinder;

using AudioNote.Model;
using AudioNote.Util;
using AudioNote.Properties;

namespace AudioNote.IO
{
	/// <summary>
	/// Class that converts audio files to the AntMedia native format. May be used for standalone
	/// conversion or converion of recorded sections.
	/// </summary>
	internal class AudioFileProcessor : AudioProcessorBase, IDisposable
	{
		#region "File extension definition"
		/// <summary>
		/// Extension of the JSON bookmark file that ReadSpeechmaticsIndexMarks looks for beside the
		/// source audio file, sharing its directory and base name.
		/// </summary>
		public const string FILE_EXT_SPEECHMATICS_BOOKMARK  = ".json";
		#endregion

		private const int CHUNK_SIZE = 5369;
		private const float DEFAULT_IMPORT_SENSITIVITY = 1.0f;
		/// <summary>
		/// Growth factor applied on every timer tick; the int cast truncates, so from the 100 ms
		/// start the interval runs 100, 103, 106, 109 and so on.
		/// </summary>
		private const float FETCH_RESULTS_BACKOFF = 1.03f;
		private const int FETCH_RESULTS_INTERVAL = 100;
		/// <summary>
		/// Upper bound on how long AbortCurrent blocks waiting for the native stop callback before
		/// it fetches results anyway.
		/// </summary>
		private const int WAIT_TIMEOUT_SECS = 10;   //10seconds

		#region "Private Members"
		/// <summary>
		/// First-in first-out list of stores waiting behind the one being processed; it is filled
		/// only while Processing is true and is cleared on every error and on AbortAll.
		/// </summary>
		private LinkedList<AudioStore> fileQueue;

		//processing-related ANT API members
		private bool _processing;
		private AudioStore currentAudioFile;
		/// <summary>
		/// Filled by the native duration call after Start and used as the denominator of the
		/// progress percentage.
		/// </summary>
		private int currentFileLength;   // in ms
		private TimerBase fetchResultsTimer;
		/// <summary>
		/// Set by an abort so that FetchResults discards pending results and CloseAudioStore skips
		/// marking a conversion complete; reset once the file has ended.
		/// </summary>
		private bool fileAborted;
		/// <summary>
		/// One delegate instance, created in the constructor and stored here, is handed to every
		/// native handle, so it stays reachable for as long as this object lives.
		/// </summary>
		private ProcessingStoppedDelegate processingFinishedCallback;
		/// <summary>
		/// Manual-reset event signalled by the native stop callback; BeginProcessingFile resets it
		/// for each file so AbortCurrent waits only on the current file.
		/// </summary>
		private ManualResetEvent processingFinishedEvent;
		private bool enableFastConversion;
		#endregion

		#region "Public Event Handlers"
		public event EventHandler FileStarted;
		public event EventHandler FileFinished;
		public event EventHandler<ProgressEventArgs> FileProgress;
		public event EventHandler ProcessingChanged;
		#endregion

		#region "Public Properties and Enums"
		public int QueueSize { get {return fileQueue.Count;} }

		public string CurrentAudioFileName
		{
			get
			{
				// Returns null when idle even if a store is still referenced, so callers never see
				// a stale name.
				return (Processing && currentAudioFile != null) ? currentAudioFile.Name : null;
			}
		}

		public bool Processing
		{
			get{return _processing;}
			set
			{
				// Raises ProcessingChanged only on a real transition, so setting the same value
				// twice produces no event.
				if (_processing != value)
				{
					_processing = value;
					OnProcessingChanged(new EventArgs());
				}
			}
		}

		public bool EnableFastConversion
		{
			get {return enableFastConversion;}
			set {enableFastConversion = value;}
		}

		/// <summary>
		/// Describes properties of an audio file used for determining if its processing or conversion is required or not.
		/// </summary>
		[Flags]
		public enum FileCompatInfo
		{
			/// <summary>
			/// Flag values combine; for example a truncated file that also needs conversion reads
			/// as Truncated | ConversionRequired, which is 0x0A.
			/// </summary>
			HighRatePCM = 0x01,
			Truncated = 0x02,
			VBRMP3 = 0x04,
			ConversionRequired = 0x08
		}

		private enum FileType
		{
			ANT_UNKNOWN = 0,
			ANT_WMA = 1,
			ANT_WAV = 2,
			ANT_MP3 = 3
		}
		#endregion

		#region "Constructor"
		public AudioFileProcessor()
		{
			fileQueue = new LinkedList<AudioStore>();
			_processing = false;
			hAntProcess = IntPtr.Zero;

			// The timer is created once and reused for every file; BeginProcessingFile enables it
			// and EndProcessingFile disables it.
			fetchResultsTimer = TimerBase.CreateTimer();
			fetchResultsTimer.Tick += fetchResultsTimer_Tick;

			fileAborted = false;

			processingFinishedCallback = ProcessingFinishedCallback;
			processingFinishedEvent = new ManualResetEvent(false);

			enableFastConversion = false;
		}
		#endregion

		#region "Static Methods"
		/// <summary>
		/// Resolves the store to a readable path, the full path for an external file or the
		/// temporary path for an embedded one, and delegates to the path overload; any other store
		/// type throws.
		/// </summary>
		public static TimeUnit GetFileDuration(AudioStore audioStore)
		{
			string filePath;
			if (audioStore is ExtFileAudioStore)
			{
				ExtFileAudioStore extFileAudioStore = (ExtFileAudioStore)audioStore;
				filePath = extFileAudioStore.FullPath;
			}
			else if (audioStore is EmbeddedAudioStore)
			{
				EmbeddedAudioStore embeddedAudioStore = (EmbeddedAudioStore)audioStore;
				filePath = embeddedAudioStore.TempFilePath;
			}
			else
			{
				throw new NotImplementedException();
			}

			return GetFileDuration(filePath, audioStore.Format);
		}
		public static TimeUnit GetFileDuration(string audioFilePath, AudioFormat audioFormat)
		{
			// Uses its own local handle, separate from the instance handle, so it can run while a
			// queued conversion is in progress.
			IntPtr hAntProcess = IntPtr.Zero;
			bool fileOpenSuccessful = false;
			string fileName = Path.GetFileName(audioFilePath);

			CheckResult(AudioProcessNativeMethods.Create(ref hAntProcess));
			CheckResult(AudioProcessNativeMethods.Init(hAntProcess));
			CheckResult(AudioProcessNativeMethods.SetCopyMode(hAntProcess, false));

			try
			{
				//check file size
				FileInfo fi = new FileInfo(audioFilePath);
				// A zero-byte file is rejected before the native open so the user gets a specific
				// message instead of a generic open failure.
				if (fi.Length == 0)
				{
					throw new AudioFileDurationException(
						string.Format(CultureInfo.CurrentCulture, Resources.ErrZeroLengthAudioFile, fileName));
				}

				AudioLibError ret = AudioProcessNativeMethods.OpenInputFile(hAntProcess, audioFilePath, audioFormat);
				if (ret != AudioLibError.ANT_SUCCESS)
				{
					throw new AudioFileDurationException(
						string.Format(CultureInfo.CurrentCulture, Resources.ErrOpeningAudioFileToReadDuration, fileName));
				}
				fileOpenSuccessful = true;

				int durMillisecs = 0;
				ret = AudioProcessNativeMethods.GetFileDuration(hAntProcess, ref durMillisecs);
				if (ret != AudioLibError.ANT_SUCCESS)
				{
					throw new AudioFileDurationException(
						string.Format(CultureInfo.CurrentCulture, Resources.ErrReadingAudioFileDuration, fileName));
				}

				TimeUnit duration = TimeUnit.FromMilliseconds(durMillisecs);

				return duration;
			}
			finally
			{
				// The input is closed only if it was opened, and the handle is destroyed on every
				// path that reaches the try, including all three thrown errors.
				if (fileOpenSuccessful)
				{
					//no need to check return vale
					AudioProcessNativeMethods.CloseInputFile(hAntProcess);
				}

				//no need to check return vale
				AudioProcessNativeMethods.Destroy(hAntProcess);
			}
		}

		/// <summary>
		/// Returns one flag set per input path, in input order, using one native handle for the
		/// whole batch. Only HighRatePCM, Truncated and ConversionRequired are ever set here.
		/// </summary>
		public static FileCompatInfo[] GetFileCompatInfo(IEnumerable<string> audioFilePaths)
		{
			List<FileCompatInfo> compatInfoList = new List<FileCompatInfo>();
			IntPtr hAntProcess = IntPtr.Zero;
			CheckResult(AudioProcessNativeMethods.Create(ref hAntProcess));
			CheckResult(AudioProcessNativeMethods.Init(hAntProcess));
			CheckResult(AudioProcessNativeMethods.SetCopyMode(hAntProcess, false));

			try
			{
				foreach (string filePath in audioFilePaths)
				{
					// Starts with no flags; a path whose extension maps to no known format gets
					// only ConversionRequired.
					FileCompatInfo fileCompatInfo = (FileCompatInfo)0;
					string fileExtension = Path.GetExtension(filePath);
					AudioFormat format = AudioStore.FormatFromExtension(fileExtension);

					if (format != AudioFormat.UNKNOWN)
					{
						// GetFileStatus returns 0 when the native query fails, which leaves both
						// attribute flags clear rather than throwing.
						int fileTypeDetailedInfo = GetFileStatus(hAntProcess, filePath, format);
						
						//If the 1st bit of the attribute byte is 1, the file is PCM with high sample rate
						if ((fileTypeDetailedInfo & 0x01) == 0x01)
						{
							fileCompatInfo |= FileCompatInfo.HighRatePCM;
						}

						//If the 2nd bit of the attribute byte is 1, the file is truncated with no footer
						if ((fileTypeDetailedInfo & 0x02) == 0x02)
						{
							fileCompatInfo |= FileCompatInfo.Truncated;
						}
					}

					//Check if the file can be directly processed by the library or
					//requires conversion
					if (format == AudioFormat.UNKNOWN)
					{
						fileCompatInfo |= FileCompatInfo.ConversionRequired;
					}
					else
					{
						AntMediaSupport antMediaSupport = AudioProcessNativeMethods.CheckFileSupport(hAntProcess, filePath, format);

						if (antMediaSupport != AntMediaSupport.Supported)
						{
							fileCompatInfo |= FileCompatInfo.ConversionRequired;
						}
					}

					compatInfoList.Add(fileCompatInfo);
				}
			}
			finally
			{
				CheckResult(AudioProcessNativeMethods.Destroy(hAntProcess));
			}

			return compatInfoList.ToArray();
		}

		#endregion

		#region "Public Methods"
		/// <summary>
		/// Aborting first drains the queue and stops native work, so the store and handle released
		/// afterwards are no longer in use; the handle check covers the case where nothing was left
		/// open.
		/// </summary>
		public void Dispose()
		{
			AbortAll();
			CloseAudioStore();
			fetchResultsTimer.Dispose();

			if (hAntProcess != IntPtr.Zero)
			{
				AudioProcessNativeMethods.Destroy(hAntProcess);
				hAntProcess = IntPtr.Zero;
			}

			processingFinishedEvent.Close();
		}

		/// <summary>
		/// Add a file to the end of the work queue.
		/// </summary>
		/// <param name="audioStore"></param>
		public void EnqueueFile(AudioStore audioStore)
		{
			// While busy the store just waits in the queue; FetchResults starts it when the
			// current file finishes.
			if (Processing)
			{
				fileQueue.AddLast(audioStore);
			}
			else
			{
				// When idle a fresh handle is created, configured and given the stop callback
				// before BeginProcessingFile, because OpenAudioStore uses hAntProcess directly.
				CheckResult(AudioProcessNativeMethods.Create(ref hAntProcess));
				CheckResult(AudioProcessNativeMethods.Init(hAntProcess));
				CheckResult(AudioProcessNativeMethods.SetCopyMode(hAntProcess, false));
				CheckResult(AudioProcessNativeMethods.SetStoppedDelegate(hAntProcess, processingFinishedCallback));

				BeginProcessingFile(audioStore);
			}
		}

		/// <summary>
		/// Abort processing of the current file.
		/// </summary>
		public void AbortCurrent()
		{
			if (Processing)
			{
				// Set before the native abort so the FetchResults call below discards results and
				// the closing step does not report the conversion as complete.
				fileAborted = true;
				CheckResult(AudioProcessNativeMethods.Abort(hAntProcess));
				processingFinishedEvent.WaitOne(TimeSpan.FromSeconds(WAIT_TIMEOUT_SECS), false);
				// Runs one fetch synchronously so the aborted file is ended and the next queued
				// file, if any, is started without waiting for a timer tick.
				FetchResults();
			}
		}

		/// <summary>
		/// Abort processing of all files in the work queue.
		/// </summary>
		public void AbortAll()
		{
			if (Processing)
			{
				// Clearing first means the FetchResults inside AbortCurrent finds an empty queue
				// and releases the handle instead of starting another file.
				fileQueue.Clear();
				AbortCurrent();
			}
		}
		#endregion

		#region "Public Event Handler Invocation Methods"
		protected void OnFileStarted(EventArgs e)
		{
			if (FileStarted != null)
			{
				FileStarted(this, e);
			}
		}

		protected void OnFileFinished(EventArgs e)
		{
			if (FileFinished != null)
			{
				FileFinished(this, e);
			}
		}

		protected void OnFileProgress(ProgressEventArgs e)
		{
			if (FileProgress != null)
			{
				FileProgress(this, e);
			}
		}

		protected void OnProcessingChanged(EventArgs e)
		{
			if (ProcessingChanged != null)
			{
				ProcessingChanged(this, e);
			}
		}
		#endregion

		#region "Private Static Methods"
		private static void CheckResult(AudioLibError errorCode)
		{
			AudioProcessNativeMethods.CheckResult(errorCode);
		}

		private static int[] GetIndexMarks(IntPtr hAntProcess, string filePath, AudioFormat format)
		{
			int[] tempIndexMarks;
			GetFileStatusAndIndexMarks(hAntProcess, filePath, format, out tempIndexMarks);
			return tempIndexMarks;
		}

		/// <summary>
		/// The marks array is handed to the native call as a buffer of the given capacity; count
		/// comes back as the number written and the array is trimmed to it. On failure the function
		/// returns 0 and leaves the marks untrimmed at full capacity.
		/// </summary>
		private static int GetFileStatusAndIndexMarks(IntPtr hAntProcess, string filePath, AudioFormat format, out int[] indexMarks)
		{
			int count = 99;
			int attributeByte = 0;
			indexMarks = new int[count];
			AudioLibError retVal = AudioProcessNativeMethods.GetIndexMarks(hAntProcess, filePath, format, indexMarks, ref count, ref attributeByte);

			if (retVal != AudioLibError.ANT_SUCCESS)
			{
				return 0;
			}
			Array.Resize(ref indexMarks, count);

			return attributeByte;
		}

		private static int GetFileStatus(IntPtr hAntProcess, string filePath, AudioFormat format)
		{
			int[] indexMarks;
			return GetFileStatusAndIndexMarks(hAntProcess, filePath, format, out indexMarks);
		}
		#endregion

		#region "Private Methods"
		private void OpenAudioStore(AudioStore audioStore)
		{
			string inFilePath;
			// A null output path means only the input is opened and scanned; a path means the
			// input is also converted into that file.
			string outFilePath = null;   //leave it null for standalone transcoding
			AudioStore convertingAudioStore = null;
			AudioStore inAudioStore = audioStore;


			//If AudioStore is a ConvertingAudioStore which is not complete, set outfile path
			if (inAudioStore is ConvertingAudioStore)
			{
				ConvertingAudioStore testConvertingAudioStore = (ConvertingAudioStore)inAudioStore;
				if (!testConvertingAudioStore.ConversionComplete)
				{
					convertingAudioStore = testConvertingAudioStore;
					inAudioStore = testConvertingAudioStore.InputAudioStore;
				}
			}

			AudioFormat inAudioFormat = inAudioStore.Format;

			if (inAudioStore is ExtFileAudioStore)
			{
				ExtFileAudioStore extFileAudioStore = (ExtFileAudioStore)inAudioStore;
				inFilePath = extFileAudioStore.FullPath;
			}
			else if (inAudioStore is EmbeddedAudioStore)
			{
				EmbeddedAudioStore embeddedAudioStore = (EmbeddedAudioStore)inAudioStore;
				inFilePath = embeddedAudioStore.TempFilePath;
			}
			else
			{
				throw new NotSupportedException();
			}

			if (convertingAudioStore is ExtFileAudioStore)
			{
				ExtFileAudioStore extFileAudioStore = (ExtFileAudioStore)convertingAudioStore;
				outFilePath = extFileAudioStore.FullPath;
			}
			else if (convertingAudioStore is EmbeddedAudioStore)
			{
				EmbeddedAudioStore embeddedAudioStore = (EmbeddedAudioStore)convertingAudioStore;
				outFilePath = embeddedAudioStore.TempFilePath;
			}
			else if (convertingAudioStore != null)
			{
				throw new NotSupportedException();
			}

			// External bookmark files are consulted only if the store has no marks yet; the first
			// reader that returns a non-null array wins, in the order .bkmrk, .inx, JSON.
			if (audioStore.IndexMarks == null && audioStore.SourceFilePath != null && !IgnoreIndexMarks)
			{
				// Partial support of External Bookmarks
				//	- use AE External Bookmark file first, if it exists
				//	- else, use Philips External Bookmark file, if it exists
				//  - else use speechmatics bookmark file
				audioStore.IndexMarks = ReadAEIndexMarks(audioStore);
				if (audioStore.IndexMarks == null) audioStore.IndexMarks = ReadPhilipsIndexMarks(audioStore);
				if (audioStore.IndexMarks == null) audioStore.IndexMarks = ReadSpeechmaticsIndexMarks(audioStore);
			}

			// If no external marks were found the library reads them from the input file itself; a
			// failure yields an empty array, which is non-null, so later opens of the same store
			// do not query again.
			if (audioStore.IndexMarks == null && !IgnoreIndexMarks)
			{
				int[] tempIndexMarks;
				try
				{
					tempIndexMarks = GetIndexMarks(hAntProcess, inFilePath, inAudioFormat);
				}
				catch (AudioException ex)
				{
					Log.SharedInstance.LogException(Log.Severity.WARNING, ex, "Getting index marks");
					tempIndexMarks = new int[0];
				}
				IndexMark[] indexMarks = new IndexMark[tempIndexMarks.Length];

				for (int i = 0; i < indexMarks.Length; i++)
				{
					indexMarks[i] = new IndexMark(TimeUnit.FromMilliseconds(tempIndexMarks[i]), null);
				}

				audioStore.IndexMarks = indexMarks;
			}

			// If File.Exists throws, the flag stays true and the native open below reports the
			// problem instead.
			bool fileExists = true;
			try
			{
				fileExists = File.Exists(inFilePath);
			}
			catch
			{
				//just skip the exception
			}

			//check if file does not exist
			if (!fileExists)
			{
				throw new FileNotFoundException(
					string.Format(Resources.ErrFileNotFound, inFilePath),
					inFilePath);
			}

			try
			{
				// A native open failure is rewrapped with the file path so error handlers can name
				// the file.
				CheckResult(AudioProcessNativeMethods.OpenInputFile(hAntProcess, inFilePath, inAudioFormat));
			}
			catch (AudioException ex)
			{
				string errMsg = string.Format(Resources.ErrOpeningAudioFile, inFilePath);
				throw new AudioFileException(errMsg, inFilePath, ex);
			}

			if (outFilePath != null)
			{
				try
				{
					// Failing to set the fast conversion option is only logged; conversion
					// proceeds with the library's own setting.
					CheckResult(AudioProcessNativeMethods.EnableFastConversion(hAntProcess, enableFastConversion));
				}
				catch (Exception ex)
				{
					Log.SharedInstance.LogException(Log.Severity.WARNING, ex, "Setting fast transcode option");
				}

				try
				{
					CheckResult(AudioProcessNativeMethods.OpenOutputFile(hAntProcess, outFilePath, convertingAudioStore.Format, 0, 0, 0));
				}
				catch (Exception ex)
				{
					Log.SharedInstance.LogException(Log.Severity.WARNING, ex, "Opening output audio file for import/conversion");
					// The input opened above is closed before rethrowing, since currentAudioFile
					// is not yet set and CloseAudioStore would skip it.
					AudioProcessNativeMethods.CloseInputFile(hAntProcess);
					throw;
				}
			}

			// Set only after every open has succeeded, so CloseAudioStore acts only on fully
			// opened stores.
			currentAudioFile = audioStore;
		}

		/// <summary>
		/// Closes the input, and for a converting store also the output, then notifies completion
		/// unless the file was aborted.
		/// </summary>
		private void CloseAudioStore()
		{
			if (currentAudioFile != null)
			{
				AudioProcessNativeMethods.CloseInputFile(hAntProcess);

				if (currentAudioFile is ConvertingAudioStore)
				{
					AudioProcessNativeMethods.CloseOutputFile(hAntProcess);
					if (!fileAborted)
					{
						((ConvertingAudioStore)currentAudioFile).NotifyConversionComplete();
					}
				}

				currentAudioFile = null;
			}
		}

		/// <summary>
		/// Errors here are not thrown to the caller: each failure path clears the queue, destroys
		/// the handle, drops Processing and raises ErrorOccurred instead.
		/// </summary>
		private void BeginProcessingFile(AudioStore audioStore)
		{
			processingFinishedEvent.Reset();

			try
			{
				OpenAudioStore(audioStore);
			}
			catch (Exception ex)
			{
				fileQueue.Clear();
				AudioProcessNativeMethods.Destroy(hAntProcess);
				hAntProcess = IntPtr.Zero;
				Processing = false;

				OnErrorOccurred(new ExceptionEventArgs(ex));
				return;
			}


			try
			{
				// Chunking and MFCC options are set before Start, so they apply to this run of the
				// file.
				CheckResult(AudioProcessNativeMethods.EnableChunking(hAntProcess, CHUNK_SIZE));
				CheckResult(AudioProcessNativeMethods.SetChunkingSensitivity(hAntProcess, DEFAULT_IMPORT_SENSITIVITY));

				if (Model.MFCC.Enabled)
				{
					CheckResult(AudioProcessNativeMethods.EnableComputeMfcc(hAntProcess));
				}

				CheckResult(AudioProcessNativeMethods.Start(hAntProcess));

				// Duration is read after Start and stored for the progress calculation in
				// FetchResults.
				CheckResult(AudioProcessNativeMethods.GetFileDuration(hAntProcess, ref currentFileLength));

				if (Model.MFCC.Enabled)
                {
					audioStore.MFCC = GetMFCC(audioStore.RecordDateTime);
                }
			}
			catch (AudioException ex)
			{
				fileQueue.Clear();
				// Unlike an open failure, the store is open at this point and has to be closed
				// before the handle is destroyed.
				CloseAudioStore();
				AudioProcessNativeMethods.Destroy(hAntProcess);
				hAntProcess = IntPtr.Zero;
				Processing = false;

				OnErrorOccurred(new ExceptionEventArgs(
					new AudioException(
						string.Format(CultureInfo.CurrentCulture, Resources.ErrProcAudioFile, audioStore.Name), ex)));
				return;
			}

			// Processing becomes true only after native work has started, so the FileStarted
			// handlers and the timer see a running file.
			BeginProcessing(currentAudioFile);
			Processing = true;

			OnFileStarted(new EventArgs());

			// The interval is reset for each file, undoing the backoff that grew during the
			// previous one.
			fetchResultsTimer.Interval = FETCH_RESULTS_INTERVAL;
			fetchResultsTimer.Enabled = true;
		}

		private void EndProcessingFile()
		{
			int outCount = 0;
			int duration = 0;
			// Base-class end processing runs only when the library reports actual times; the timer
			// is stopped and the store closed either way.
			if (AudioProcessNativeMethods.GetActualTimes(hAntProcess, ref outCount, ref duration) ==
				AudioLibError.ANT_SUCCESS)
			{
				EndProcessing(duration, false);
			}

			fetchResultsTimer.Enabled = false;
			CloseAudioStore();
		}

		private void StartNextFile()
		{
			if (fileQueue.Count > 0)
			{
				// The base AddSection event, carrying null, is raised before each following file
				// is dequeued; the first file of a batch gets no such event.
				OnAddSection(new AddSectionEventArgs(null));
				AudioStore nextAudioStore = fileQueue.First.Value;
				fileQueue.RemoveFirst();
				BeginProcessingFile(nextAudioStore);
			}
			else
			{
				ReleaseAntProcess();
			}
		}

		private void ReleaseAntProcess()
		{
			AudioProcessNativeMethods.Destroy(hAntProcess);
			hAntProcess = IntPtr.Zero;
			Processing = false;
		}

		/// <summary>
		/// Binary layout: a four-byte ASCII signature and a uint count, then per mark a uint
		/// sequence number that must equal its position plus one, a skipped uint, a uint position
		/// in ms, a uint title length and that many UTF-8 bytes.
		/// </summary>
		private IndexMark[] ReadAEIndexMarks(AudioStore audioStore)
		{
			if (audioStore.SourceFilePath == null)
			{
				return null;
			}
			string sourceAudioFilePath = audioStore.SourceFilePath;
			string sourcePath = Path.GetDirectoryName(sourceAudioFilePath);
			string sourceFilename = Path.GetFileNameWithoutExtension(sourceAudioFilePath);
			string bkmrkFilePath = Path.Combine(sourcePath, sourceFilename + ".bkmrk");

			if (!File.Exists(bkmrkFilePath))
			{
				return null;
			}

			IndexMark[] indexMarks = null;
			FileStream fs = null;
			BinaryReader br = null;

			try
			{
				fs = new FileStream(bkmrkFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
				br = new BinaryReader(fs);

				string signature = Encoding.ASCII.GetString(br.ReadBytes(4));
				if (signature != "AEBM")
				{
					throw new FileFormatException("The bookmark file signature is invalid.");
				}

				uint indexMarkCount = br.ReadUInt32();
				indexMarks = new IndexMark[indexMarkCount];
				for (uint i = 0; i < indexMarkCount; i++)
				{
					uint indexMarkSubs = br.ReadUInt32();
					if (indexMarkSubs != i + 1)
					{
						throw new FileFormatException("The bookmark name is invalid.");
					}

					br.ReadUInt32();	// bkmPosition is always zero -> don't store it
					uint bkmPositionInMillisecs = br.ReadUInt32();

					uint noOfBytesInTitle = br.ReadUInt32();
					string title = Encoding.UTF8.GetString(br.ReadBytes((int)noOfBytesInTitle));
					title = title.Trim('\0');
					
					// Positions above int.MaxValue are clamped, so a stored 3000000000 becomes
					// 2147483647 ms.
					int timeMs = (bkmPositionInMillisecs <= int.MaxValue ?
						(int)bkmPositionInMillisecs : int.MaxValue);
					indexMarks[i] = new IndexMark(TimeUnit.FromMilliseconds(timeMs), title);
				}

				// Marks are sorted by their own comparison, so the file may list them in any
				// order.
				Array.Sort(indexMarks);

				return indexMarks;
			}
			catch (Exception ex)
			{
				// Any read or format error is logged and turned into null, which lets
				// OpenAudioStore try the next bookmark source.
				Log.SharedInstance.LogException(Log.Severity.WARNING, ex);
				return null;
			}
			finally
			{
				if (fs != null) fs.Dispose();
			}
		}
		private IndexMark[] ReadSpeechmaticsIndexMarks(AudioStore audioStore)
		{
			if (audioStore.SourceFilePath == null)
			{
				return null;
			}
			string sourceAudioFilePath = audioStore.SourceFilePath;
			string sourcePath = Path.GetDirectoryName(sourceAudioFilePath);
			string sourceFilename = Path.GetFileNameWithoutExtension(sourceAudioFilePath);
			string speechmaticsAsrFilePath = Path.Combine(sourcePath, sourceFilename + FILE_EXT_SPEECHMATICS_BOOKMARK);

			if (!File.Exists(speechmaticsAsrFilePath))
			{
				return null;
			}
			// The flag is set as soon as the JSON file exists, before the content is parsed.
			AlwaysSplitChunksAtIndexMarks = true;
			List<IndexMark> indexMarks = new List<IndexMark>();

			try
			{
				dynamic json = Newtonsoft.Json.JsonConvert.DeserializeObject( File.ReadAllText( speechmaticsAsrFilePath ) );

				if (json.speakers is Newtonsoft.Json.Linq.JArray)
				{
					// Each speaker entry contributes one mark at its time in seconds; the words
					// are then grouped under these marks.
					foreach (dynamic speaker in json.speakers)
					{

						double asrTimeinSecs = Convert.ToDouble( ((Newtonsoft.Json.Linq.JValue)speaker.time).Value, CultureInfo.InvariantCulture );

						indexMarks.Add( new IndexMark( TimeUnit.FromSecondsDouble( asrTimeinSecs ), null ) );
					}
				}

				if (indexMarks.Count != 0)
				{

					// The first mark is moved to zero so words before the first speaker time still
					// land in the first mark.
					indexMarks[0].Time = TimeUnit.FromMilliseconds(0);

					//convert word-level timing to sentence level marks
					StringBuilder currentText = new StringBuilder();

					int start_index = 0;
					double next_mark_time = (indexMarks.Count > start_index + 1) ? indexMarks[start_index + 1].Time.Seconds : double.MaxValue;

					// Words join the current mark until one is timed at or after the next mark.
					// For marks at 0 and 5.0 s with words Hello at 0.5, a comma at 0.9, world at
					// 1.2 and Next at 5.1, the first mark gets Hello, world and the second gets
					// Next. Each late word advances only one mark.
					foreach (dynamic jsonword in json.words)
					{
                        if (Convert.ToDouble(((Newtonsoft.Json.Linq.JValue)jsonword.time).Value, CultureInfo.InvariantCulture) < next_mark_time)
						{
							string word = Convert.ToString( ((Newtonsoft.Json.Linq.JValue)jsonword.name).Value );
							// A single punctuation character is appended without a leading space
							// so it attaches to the previous word.
							if (word.Length != 1 || !Char.IsPunctuation(word, 0))
							{
								currentText.Append(" ");
							}
							currentText.Append(word);
						}
						else
						{
							indexMarks[start_index].Text = currentText.ToString().Trim();
							start_index += 1;
							next_mark_time = (indexMarks.Count > start_index + 1) ? indexMarks[start_index + 1].Time.Seconds : double.MaxValue;

							string word = Convert.ToString( ((Newtonsoft.Json.Linq.JValue)jsonword.name).Value );
							currentText.Clear();
							currentText.Append(word);
						}
					}

					indexMarks[start_index].Text = currentText.ToString().Trim();
				}
			}
			catch (Exception ex)
			{
				// A parse error is only logged; marks collected before it are still returned.
				Log.SharedInstance.LogException(Log.Severity.ERROR, ex, $"Deserializing JSON \"{speechmaticsAsrFilePath}\"" );
			}
			if (indexMarks!=null && indexMarks.Count > 0)
				return indexMarks.ToArray();
			else
				return null;
		}




		/// <summary>
		/// Binary layout: a 16-byte ASCII signature, then 4-byte big-endian positions in ms until
		/// the end of the file.
		/// </summary>
		private IndexMark[] ReadPhilipsIndexMarks(AudioStore audioStore)
		{
			if (audioStore.SourceFilePath == null)
			{
				return null;
			}
			string sourceAudioFilePath = audioStore.SourceFilePath;
			string sourcePath = Path.GetDirectoryName(sourceAudioFilePath);
			string sourceFilename = Path.GetFileNameWithoutExtension(sourceAudioFilePath);
			string bkmrkFilePath = Path.Combine(sourcePath, sourceFilename + ".inx");

			if (!File.Exists(bkmrkFilePath))
			{
				return null;
			}

			List<IndexMark> indexMarkList = new List<IndexMark>();
			using (FileStream fs = new FileStream(bkmrkFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				BinaryReader br = null;

				try
				{
					br = new BinaryReader(fs);

					// Checking if the signature is correct
					string signature = Encoding.ASCII.GetString(br.ReadBytes(16));
					if (signature != "ZARAM INDEX FILE")
					{
						throw new FileFormatException("The bookmark file signature is invalid.");
					}

					// Checking the file size
					while (fs.Position != fs.Length)
					{
						// Starting from byte offset 16, index marks are stored in 4 byte unit            
						// Read 4 byte
						byte[] indexInByte = br.ReadBytes(4);

						// Reverse the byte order to restore the int value
						if (BitConverter.IsLittleEndian)
						{
							// The stored bytes are big-endian, so on little-endian hosts they are
							// reversed before conversion; 00 00 03 E8 becomes 1000 ms.
							Array.Reverse(indexInByte);
						}

						Int32 bkmPositionInMillisecs = BitConverter.ToInt32(indexInByte, 0);
						// Zero and negative positions are dropped.
						if (bkmPositionInMillisecs > 0)
						{
							indexMarkList.Add(new IndexMark(TimeUnit.FromMilliseconds(bkmPositionInMillisecs), null));
						}
					}
				}
				catch (Exception ex)
				{
					// A trailing group shorter than four bytes makes the conversion throw, so such
					// a file yields null as a whole.
					Log.SharedInstance.LogException(Log.Severity.WARNING, ex);
					return null;
				}
			}

			if (indexMarkList != null && indexMarkList.Count > 0)
			{
				indexMarkList.Sort();
				return indexMarkList.ToArray();
			}
			return null;
		}

		#endregion

		#region "Private Event Handlers"
		/// <summary>
		/// Runs when the native side reports that processing stopped; AbortCurrent waits on the
		/// event it signals.
		/// </summary>
		private void ProcessingFinishedCallback(IntPtr hSender)
		{
			processingFinishedEvent.Set();
		}

		private void FetchResults()
		{
			// Both arrays are buffers passed with their capacity; the counts come back as the
			// number filled and the arrays are trimmed to them.
			int[] chunkIndex = new int[1000], chunkRms = new int[1000];
			AudioLibState status = AudioLibState.Stopped;
			CheckResult(AudioProcessNativeMethods.ProcessingFinished(hAntProcess, ref status));
			// Status is read before fetching, so the call that sees the stop still collects the
			// final chunks before the file is ended.
			bool finished = (status & AudioLibState.Processing) == 0;

			int chunkIndexCount = chunkIndex.Length, chunkRmsCount = chunkRms.Length;
			AudioLibError ret = AudioProcessNativeMethods.FetchChunkResults(
				hAntProcess, chunkIndex, ref chunkIndexCount, chunkRms, ref chunkRmsCount);
			Array.Resize(ref chunkIndex, chunkIndexCount);
			Array.Resize(ref chunkRms, chunkRmsCount);

			FetchMFCCData();

			// If fetching chunks fails while the file is still being processed, list the file as not compatible.
			if (!finished && ret != AudioLibError.ANT_SUCCESS)
			{
				string message = String.Format(CultureInfo.CurrentCulture, Resources.ErrNoSpeech, CurrentAudioFileName);
				fileAborted = true;
				fileQueue.Clear();
				AudioProcessNativeMethods.Abort(hAntProcess);
				EndProcessingFile();
				ReleaseAntProcess();
				fileAborted = false;
				OnErrorOccurred(new ExceptionEventArgs(new AudioException(message)));
				return;
			}

			if (fileAborted)
			{
				ClearResultsQueue();
			}
			else
			{
				AddResults(chunkIndex);

				// Progress is the largest chunk index as a percentage of currentFileLength; an end
				// of 30000 with a length of 120000 reports 25.
				int end = 0;
				foreach (int chunkIdx in chunkIndex)
				{
					end = Math.Max(chunkIdx, end);
				}
				if (end > 0)
				{
					float progress = (end / (float)currentFileLength) * 100.0f;
					OnFileProgress(new ProgressEventArgs(progress));
				}
			}

			if (finished)
			{
				EndProcessingFile();
				fileAborted = false;
				OnFileFinished(new EventArgs());

				// Dequeues and opens the next file, or releases the handle when the queue is
				// empty.
				StartNextFile();
			}
		}

		private void fetchResultsTimer_Tick(object sender, EventArgs e)
		{
			// The interval grows before each fetch, so polling slows down the longer one file
			// runs.
			fetchResultsTimer.Interval = (int)(fetchResultsTimer.Interval * FETCH_RESULTS_BACKOFF);
			FetchResults();
		}
		#endregion
	}
}
