using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using AudioNote.IO;
using AudioNote.Util.Logging;
using System.Threading;
using System.Net.Http;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Net;

namespace AudioNote.Util
{
	/// <summary>
	/// Class to give access to platform-specific provider
	/// </summary>
	abstract class PlatformUtilsBase
	{
		#region Public types

		/// <summary>
		/// The cloud services fo which there are paths to be returned.
		/// </summary>
		public enum CloudService
		{
			/// <summary>
			/// None.
			/// </summary>
			None,
			/// <summary>
			/// Dropbox.
			/// </summary>
			Dropbox
		}

		#endregion

		#region Data members

		static PlatformUtilsBase sharedInstance;

		/// <summary>
		/// One Random serves every temp name and is seeded once, when the type is initialized.
		/// </summary>
		static Random tempNameRNG;

		#endregion

		#region Public properties

		/// <summary>
		/// Gets the name of the platform.
		/// </summary>
		/// <value>The name of the platform.</value>
		public static string PlatformName
		{
			get
			{
				return "Android";
			}
		}

		/// <summary>
		/// Gets the shared instance.
		/// </summary>
		/// <value>The shared instance.</value>
		public static PlatformUtilsBase SharedInstance
		{
			get
			{
				return sharedInstance;
			}
		}

		/// <summary>
		/// Gets the UI scale factor.
		/// </summary>
		/// <value>The UI scale.</value>
		public abstract float UIScale { get; }

		/// <summary>
		/// Gets the temp dir.
		/// </summary>
		/// <value>The temp dir.</value>
		public abstract string TempDir { get; }

		/// <summary>
		/// Gets the documents dir.
		/// </summary>
		/// <value>The documents dir.</value>
		public abstract string DocumentsDir { get; }

		/// <summary>
		/// Gets the local data dir.
		/// </summary>
		/// <value>The local data dir.</value>
		public abstract string LocalDataDir { get; }

		/// <summary>
		/// Gets the roaming data dir base.
		/// </summary>
		/// <value>The roaming data dir base.</value>
		public abstract string RoamingDataDirBase { get; }

		/// <summary>
		/// Gets the private app data dir.
		/// </summary>
		/// <value>The private app data dir.</value>
		public abstract string PrivateAppDataDir { get; }

		/// <summary>
		/// Gets the private temp dir (Android specific)
		/// </summary>
		/// <value>The private temp dir.</value>
		public abstract string PrivateTempDir { get; }

		/// <summary>
		/// Gets the working dir for the audio subsystem.
		/// </summary>
		/// <value>The audio working dir.</value>
		public virtual string AudioWorkingDir
		{
			get
			{
				// Lives under PrivateTempDir, not TempDir.
				return System.IO.Path.Combine (PrivateTempDir, "Audio");
			}
		}

		/// <summary>
		/// Gets a value indicating is the current user is a network user
		/// </summary>
		/// <value><c>true</c> if is network user; otherwise, <c>false</c>.</value>
		public abstract bool IsNetworkUser { get; }

		/// <summary>
		/// Gets the shared HTTP client.
		/// </summary>
		/// <value>The shared HTTP client.</value>
		public static HttpClient SharedHttpClient { get; private set; }

		#endregion


		#region Constructors and Destructor

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="AudioNote.Util.PlatformUtilsBase"/> class.
		/// </summary>
		protected PlatformUtilsBase()
		{
		}

		static PlatformUtilsBase()
		{
			// The RNG and the HTTP client are assigned before the shared instance is built, so
			// they are already set if the derived constructor uses them.
			tempNameRNG = new Random();

			SharedHttpClient = new HttpClient();
			// A request that runs past 60 seconds is cancelled. IsUrlReachableAsync receives that
			// as an OperationCanceledException and returns false.
			SharedHttpClient.Timeout = TimeSpan.FromSeconds(60);

			sharedInstance = new Platform.Droid.Util.PlatformUtils();
		}

		#endregion


		#region Public methods

		/// <summary>
		/// Creates a temporary dir
		/// </summary>
		/// <returns>The temp dir.</returns>
		/// <param name="baseDir">Base dir.</param>
		/// <param name="prefixString">Prefix string.</param>
		public abstract string CreateTempDir(string baseDir, string prefixString);

		/// <summary>
		/// Gets the application dir
		/// </summary>
		/// <returns>The application dir.</returns>
		public abstract string GetApplicationDir();

		/// <summary>
		/// Gets the application common dir.
		/// </summary>
		/// <returns>The application common dir.</returns>
		public abstract string GetApplicationCommonDir();

		/// <summary>
		/// Gets the tutorial file path.
		/// </summary>
		/// <returns>The full path to file Tutorial.ran.</returns>
		public abstract string GetTutorialFilePath();

		/// <summary>
		/// Gets the guided tour RAN file path.
		/// </summary>
		/// <returns>The full path to file GuidedTour.ran.</returns>
		public abstract string GetGuidedTourRANFilePath();

		/// <summary>
		/// Gets the demo files source dir.
		/// </summary>
		/// <returns>The demo files source dir.</returns>
		public abstract string GetDemoFilesSrcDir();

		/// <summary>
		/// Invokes the specified action on the main thread.
		/// This method will return immediately.
		/// </summary>
		/// <param name="action">Action.</param>
		/// <param name="data">Data.</param>
		public abstract void InvokeLater(Action<object> action, object data);

		/// <summary>
		/// Invokes the action on main thread; this version takes an action to invoke
		/// with any number of arguments of any number of types.
		/// The action and the arguments are passed through to the main thread invocation.
		/// When the action returns a value this value is stored in result.  Calling
		/// this method will not return until the action comletes execution; the method
		/// it self returns a bool which indicated whether the action was successfully
		/// marshalled to the main thread.
		/// </summary>
		/// <param name="invokeDelegate">Any action to perform.</param>
		/// <param name="result">A value returned by the action (optional).</param>
		/// <param name="args">Arguments to be passed to the action.</param>
		public abstract bool InvokeOnMainThreadArrayArgs(Delegate invokeDelegate, out object result, object[] args);

		/// <summary>
		/// Beeps this instance.
		/// </summary>
		public abstract void Beep();

		/// <summary>
		/// Gets the full path.
		/// </summary>
		/// <returns>The full path.</returns>
		/// <param name="path">Path.</param>
		public abstract string GetFullPath(string path);

		/// <summary>
		/// Requests the user attention.
		/// </summary>
		public abstract void RequestUserAttention();

		/// <summary>
		/// Reads the password.
		/// </summary>
		/// <returns>The password.</returns>
		/// <param name="prompt">Prompt.</param>
		public abstract string ReadPassword(string prompt);

		/// <summary>
		/// Recycles the files.
		/// </summary>
		/// <returns><c>true</c> if recycled, else <c>false</c>.</returns>
		/// <param name="files">Files.</param>
		public abstract bool RecycleFiles(IEnumerable<string> files);

		/// <summary>
		/// Exits the application.
		/// </summary>
		public abstract void ExitApplication();

		/// <summary>
		/// Gets the user usage logger
		/// </summary>
		/// <value>The usage logger.</value>
		public abstract IUsageLogger UsageLogger { get; }

		/// <summary>
		/// Opens the URL.
		/// </summary>
		/// <param name="url">URL.</param>
		public abstract void OpenURL(Uri url);

		/// <summary>
		/// Opens the file.
		/// </summary>
		/// <param name="filePath">File path.</param>
		public abstract void OpenFile(string filePath);

		///<summary>
		///Flush the stream's output buffer.  Unlike Stream::Flush(), this will not return until
		///the data has actually been succesfully written to disk.
		///</summary>
		///<param name="stream">The stream to flush.</param>
		public void FlushFileBuffers(System.IO.Stream stream)
		{
			//Unwrap any streams that might have created buffering stream wrappers
			System.IO.Stream unwrappedStream = stream;
			// Peels off the known wrapper streams until none match. For example, a GZipStream over
			// a CounterStream over a FileStream ends at the FileStream.
			while (true)
			{
				if (unwrappedStream is TransactionStream)
				{
					unwrappedStream = (unwrappedStream as TransactionStream).BaseStream;
				}
				else if (unwrappedStream is CounterStream)
				{
					unwrappedStream = (unwrappedStream as CounterStream).BaseStream;
				}
				else if (unwrappedStream is DeflateStream)
				{
					unwrappedStream = (unwrappedStream as DeflateStream).BaseStream;
				}
				else if (unwrappedStream is GZipStream)
				{
					unwrappedStream = (unwrappedStream as GZipStream).BaseStream;
				}
				else
				{
					break;
				}
			}

			// If the innermost stream is not a FileStream, nothing is flushed and no error is
			// raised.
			if (unwrappedStream is System.IO.FileStream)
			{
				FlushFileStreamBuffers((System.IO.FileStream)unwrappedStream);
			}
		}

		/// <summary>
		/// Returns a browser-ready URL to the selected cloud service folder.
		/// </summary>
		/// <returns>The cloud service folder.</returns>
		/// <param name="cloudService">Cloud service the application is partnered with.</param>
		public virtual string GetCloudServiceFolder(CloudService cloudService)
		{
			// The base version returns null for every service.
			return null;
		}

		/// <summary>
		/// Value indicating the URL of the HomeTab web view.
		/// </summary>
		/// <value>The home tab URL.</value>
		public virtual string HomeTabUrl
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Value indicating the dir, on a mobile platform, for the downloaded content for the
		/// HomeTab web view.
		/// </summary>
		/// <value>The home tab contents dir.</value>
		public virtual string HomeTabContentsDir
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Determines whether the URL can be reached and returns the expected content.
		/// </summary>
		/// <returns><c>true</c> if the URL is reachable; otherwise, <c>false</c>.</returns>
		/// <param name="url">URL.</param>
		public async Task<bool> IsUrlReachableAsync(string url)
		{
			// A null or empty url returns false without sending a request. Exceptions other than
			// the three caught below propagate to the caller.
			if (!String.IsNullOrEmpty(url))
			{
				try
				{
					HttpResponseMessage response = await SharedHttpClient.GetAsync(url);
					// Any status other than 200 returns false without reading the body.
					if (response.StatusCode == HttpStatusCode.OK)
					{
						string result = await response.Content.ReadAsStringAsync();

						// Reachable means the body contains this exact meta tag. A 200 page
						// without it still returns false.
						return Regex.IsMatch(result, "<meta data-source=\"selletor\">");
					}
				}
				catch (HttpRequestException)
				{
				}
				catch (OperationCanceledException)
				{
				}
				catch (UriFormatException)
				{
				}
			}

			return false;
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// Flushes the file stream buffers to disk.
		/// </summary>
		/// <param name="fileStream">File stream.</param>
		protected abstract void FlushFileStreamBuffers(System.IO.FileStream fileStream);

		#endregion

		#region Static methods

		/// <summary>
		/// Generates the name of the temp file.
		/// </summary>
		/// <returns>The temp file name.</returns>
		/// <param name="prefixString">Prefix string.</param>
		/// <param name="suffixString">Suffix string.</param>
		protected static string GenerateTempName(string prefixString, string suffixString)
		{
			// A null prefix or suffix gets the default. An empty string is kept as is and gives no
			// prefix or suffix.
			if (prefixString == null)
			{
				prefixString = "ant";
			}

			if (suffixString == null)
			{
				suffixString = ".tmp";
			}

			// Build the name as a sequence of random bytes converted to 'Base64' and made
			// suitable for inclusion in a filename.
			byte[] bytes = new byte[8];
			PlatformUtilsBase.tempNameRNG.NextBytes(bytes);

			// Add entropy based on the current time
			int ticks = Environment.TickCount;
			byte[] tickBytes = BitConverter.GetBytes(ticks);
			// The 4 bytes of Environment.TickCount overwrite the first 4 of the 8 random bytes, so
			// only the last 4 stay random.
			Array.Copy(tickBytes, bytes, tickBytes.Length);

			// 8 bytes encode to 12 Base64 characters ending in one '='; trimming leaves 11. '/'
			// becomes '_' so the name holds no path separator, while '+' is kept. With the
			// defaults the name is "ant" + 11 characters + ".tmp", 18 characters in all.
			String name = Convert.ToBase64String(bytes).TrimEnd('=');
			name = name.Replace('/', '_');

			name = prefixString + name + suffixString;

			return name;
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Gets a temp file name.
		/// </summary>
		/// <returns>The temp file name.</returns>
		public string GetTempFileName()
		{
			return this.GetTempFileName(this.TempDir, null, null);
		}

		/// <summary>
		/// Gets a temp file name.
		/// </summary>
		/// <returns>The temp file name.</returns>
		/// <param name="prefixString">Prefix string.</param>
		public string GetTempFileName(string prefixString)
		{
			return this.GetTempFileName(this.TempDir, prefixString, null);
		}

		/// <summary>
		/// Gets a temp file name.
		/// </summary>
		/// <returns>The temp file name.</returns>
		/// <param name="prefixString">Prefix string.</param>
		/// <param name="suffixString">Suffix string.</param>
		public string GetTempFileName(string prefixString, string suffixString)
		{
			return this.GetTempFileName(this.TempDir, prefixString, suffixString);
		}

		/// <summary>
		/// Gets the name of the temp file.
		/// </summary>
		/// <returns>The temp file name.</returns>
		/// <param name="tempPath">Temp path.</param>
		/// <param name="prefixString">Prefix string.</param>
		/// <param name="suffixString">Suffix string.</param>
		public virtual string GetTempFileName(string tempPath, string prefixString, string suffixString)
		{
			// Attempt to create the directory (in case there is no temp dir)
			System.IO.Directory.CreateDirectory(tempPath);

			Exception exception = null;
			const int maxCreateFileTries = 20;

			for (int attempt = 0; attempt < maxCreateFileTries; attempt++)
			{
				string name = GenerateTempName(prefixString, suffixString);
				string path = System.IO.Path.Combine(tempPath, name);

				try
				{
					// CreateNew throws IOException if the name is already taken, which leads to
					// another attempt with a fresh name. The file is created empty and closed, so
					// the returned path points to an existing zero-length file that reserves the
					// name.
					System.IO.FileStream file = new System.IO.FileStream(path, System.IO.FileMode.CreateNew, System.IO.FileAccess.Write, System.IO.FileShare.None);
					file.Dispose();
					return path;
				}
				catch (System.IO.IOException ex)
				{
					// Any IOException is retried, not just a name clash. After 20 failures the
					// last one is thrown.
					exception = ex;
				}
			}

			throw exception;
		}

		/// <summary>
		/// Moves a file to a temp file name.
		/// </summary>
		/// <returns>The temp file name to.</returns>
		/// <param name="oldFilePath">Old file path.</param>
		/// <param name="tempPath">Temp path.</param>
		/// <param name="prefixString">Prefix string.</param>
		/// <param name="suffixString">Suffix string.</param>
		public virtual string MoveToTempFileName(string oldFilePath, string tempPath, string prefixString, string suffixString)
		{
			// Attempt to create the directory (in case there is no temp dir)
			System.IO.Directory.CreateDirectory(tempPath);

			Exception exception = null;
			const int maxCreateFileTries = 20;

			for (int attempt = 0; attempt < maxCreateFileTries; attempt++)
			{
				string name = GenerateTempName(prefixString, suffixString);
				string path = System.IO.Path.Combine(tempPath, name);

				try
				{
					// File.Move throws IOException when the destination exists. It also throws
					// when the source is missing, since FileNotFoundException is an IOException,
					// so a missing source is retried 20 times before the last exception is thrown.
					System.IO.File.Move(oldFilePath, path);
					return path;
				}
				catch (System.IO.IOException ex)
				{
					exception = ex;
				}
			}

			throw exception;
		}

		/// <summary>
		/// Creates a dir using this.TempDir as the base
		/// </summary>
		/// <returns>The temp dir.</returns>
		public string CreateTempDir()
		{
			// "ant" matches the default prefix used by GenerateTempName.
			return this.CreateTempDir(this.TempDir, "ant");
		}

		/// <summary>
		/// Creates a dir using this.TempDir as the base
		/// </summary>
		/// <returns>The temp dir.</returns>
		/// <param name="prefixString">Prefix string.</param>
		public string CreateTempDir(string prefixString)
		{
			return this.CreateTempDir(this.TempDir, prefixString);
		}

		/// <summary>
		/// Determines whether the specified folder is writable or not.
		/// </summary>
		/// <returns><c>true</c> if the specified folder is writable; otherwise, <c>false</c>.</returns>
		/// <param name="folder">Folder.</param>
		public virtual bool IsDirectoryWritable(string folder)
		{
			// The base version reports every folder as writable without checking it.
			return true;
		}

		/// <summary>
		/// Indicates whether a file should be added to the Win 7 recent docs list.
		/// </summary>
		/// <returns><c>true</c>, if file should be added to recent docs list, <c>false</c> otherwise.</returns>
		/// <param name="filePath">Path to file to be added.</param>
		public virtual bool ShouldAddToRecentDocs(string filePath)
		{
			return true;
		}

		/// <summary>
		/// Indicates whether windows is later than windows 7.
		/// </summary>
		/// <returns><c>true</c>, if windows is later than windows 7, <c>false</c> otherwise.</returns>
		public virtual bool IsLaterThanWindows7()
		{
			return false;
		}

		/// <summary>
		/// Invokes the specified action on the main thread.
		/// This method will return immediately.
		/// </summary>
		/// <param name="action">Action.</param>
		public void InvokeLater(Action action)
		{
			// The object parameter is ignored, and null is passed as data.
			this.InvokeLater(obj => {action();}, null);
		}

		/// <summary>
		/// Invokes the action on main thread; this version takes an action to invoke
		/// with any number of arguments of any number of types.
		/// The action and the arguments are passed through to the main thread invocation.
		/// Calling this method will not return until the action comletes execution; the method
		/// it self returns a bool which indicated whether the action was successfully
		/// marshalled to the main thread.
		/// </summary>
		/// <param name="invokeDelegate">Any action to perform.</param>
		/// <param name="args">Arguments to be passed to the action.</param>
		public bool InvokeOnMainThreadArrayArgs(Delegate invokeDelegate, object[] args)
		{
			object result;

			// The action's return value is discarded.
			return this.InvokeOnMainThreadArrayArgs(invokeDelegate, out result, args);
		}

		/// <summary>
		/// Invokes the action on main thread; this version takes an action to invoke
		/// with any number of arguments of any number of types.
		/// The action and the arguments are passed through to the main thread invocation.
		/// Calling this method will not return until the action comletes execution; the method
		/// it self returns a bool which indicated whether the action was successfully
		/// marshalled to the main thread.
		/// </summary>
		/// <param name="invokeDelegate">Any action to perform.</param>
		/// <param name="args">Arguments to be passed to the action.</param>
		public bool InvokeOnMainThread(Delegate invokeDelegate, params object[] args)
		{
			return this.InvokeOnMainThreadArrayArgs(invokeDelegate, args);
		}

		/// <summary>
		/// Invokes the action on main thread (simple version).
		/// Calling this method will not return until the action comletes execution.
		/// This method returns a bool which indicated whether the action was successfully
		/// marshalled to the main thread.
		/// </summary>
		/// <param name="action">Any action to perform.</param>
		public bool InvokeOnMainThread(Action action)
		{
			// An empty array, not null, is passed for an action that takes no parameters.
			return this.InvokeOnMainThreadArrayArgs(action, new object[] {});
		}

		/// <summary>
		/// Gets the UNI x path from windows path
		/// </summary>
		/// <returns>The UNI x path from windows path.</returns>
		/// <param name="winPath">Windows path.</param>
		public string GetUNIXPathFromWindowsPath(string winPath)
		{
			// Only the empty string is short-circuited. A null path reaches Regex.Replace, which
			// throws ArgumentNullException.
			if (winPath == String.Empty)
			{
				return String.Empty;
			}

			// Only a leading drive letter and its colon are removed, then backslashes become
			// slashes. "C:\Users\a.txt" gives "/Users/a.txt", and "\\srv\x" gives "//srv/x".
			string unixPath = winPath;

			// Remove the drive letter
			unixPath = System.Text.RegularExpressions.Regex.Replace(unixPath, @"^[a-zA-Z]:", String.Empty);

			// Convert backslashes
			unixPath = unixPath.Replace('\\', '/');

			return unixPath;
		}

		/// <summary>
		/// Gets the windows path from UNI x path
		/// </summary>
		/// <returns>The windows path from UNI x path.</returns>
		/// <param name="unixPath">Unix path.</param>
		public string GetWindowsPathFromUNIXPath(string unixPath)
		{
			if (unixPath == String.Empty)
			{
				return String.Empty;
			}

			// Backslashes and colons become '_' before slashes are converted, so they never turn
			// into separators. "/a:b/c\d" gives "C:\a_b\c_d".
			string winPath = unixPath;

			// Remove characters that are invalid in Windows paths
			winPath = System.Text.RegularExpressions.Regex.Replace(winPath, @"[\x00-\x1f<>\|:\*\?\\]", "_");

			// Convert slashes
			winPath = winPath.Replace('/', '\\');

			// Add the drive letter if needed
			if (unixPath.StartsWith("/", StringComparison.Ordinal))
			{
				// Only absolute paths get a drive letter, and it is always C. A relative "a/b"
				// gives "a\b".
				winPath = "C:" + winPath;
			}

			return winPath;
		}

		#endregion
	}
}
