using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace AudioNote.Util.SimpleHttpServer
{
	/// <summary>
	/// Base class for HTTP request handlers that serve files: a URL under the path prefix is mapped to
	/// a file system path; a file is sent whole or in the byte range asked for by a Range header, a
	/// directory as an HTML listing of its entries.
	/// </summary>
	internal abstract class FileSystemRequestHandlerBase : RequestHandlerBase
	{
		private const int BufferSize = 64 * 1024;

		private string pathPrefix;

		/// <summary>
		/// Raised when the handler takes on a request.
		/// </summary>
		public event EventHandler RequestBegan;

		/// <summary>
		/// Raised when the handler has finished a request.
		/// </summary>
		public event EventHandler RequestEnded;

		/// <summary>
		/// Raised while a file is sent: the percentage sent, and the file name as the user state.
		/// </summary>
		public event EventHandler<ProgressEventArgs> RequestProgressChanged;

		/// <summary>
		/// Ctor.
		/// </summary>
		/// <param name="pathPrefix">URL path under which the files are served, e.g. "/"</param>
		protected FileSystemRequestHandlerBase(string pathPrefix)
		{
			this.pathPrefix = pathPrefix;
		}

		/// <summary>
		/// Maps a URL to a filesystem path.
		/// </summary>
		/// <param name="relativeURLPath">Relative URL path (unescaped)</param>
		/// <returns>The filesystem path</returns>
		protected abstract string MapURLToFileSystemPath(string relativeURLPath);

		/// <summary>
		/// Determines whether a file system path is accessible.
		/// </summary>
		/// <param name="fileSystemPath">Path to check</param>
		/// <returns>True if the path is accessible; false if not</returns>
		protected abstract bool IsFileSystemPathAccessible(string fileSystemPath);

		/// <summary>
		/// Determines whether a path is a directory or the path of something inside it.
		/// </summary>
		/// <param name="directoryPath">The directory</param>
		/// <param name="path">The path to check</param>
		/// <returns>True if the path is the directory or lies under it</returns>
		protected bool IsFileSystemSubpath(string directoryPath, string path)
		{
			// Both paths are made absolute and lose any trailing separator, so "/a/b/" equals
			// "/a/b". The separator appended below keeps "/a/bc" from counting as under "/a/b".
			// The comparison is ordinal, so case matters.
			string fullDirectoryPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(directoryPath));
			string fullPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
			return fullPath == fullDirectoryPath ||
				fullPath.StartsWith(fullDirectoryPath + Path.DirectorySeparatorChar, StringComparison.Ordinal);
		}

		/// <summary>
		/// Returns true for every URL under the prefix, including ones answered with 403 or 404, so
		/// later handlers never see them.
		/// </summary>
		public override bool HandleRequest(HttpListenerContext context)
		{
			string urlPath = context.Request.Url.AbsolutePath;
			// The prefix is matched against the escaped path, so it must be given in escaped form.
			if (!urlPath.StartsWith(pathPrefix, StringComparison.Ordinal))
				return false;

			// Only the part after the prefix is unescaped, so "%2F" in it becomes a real separator
			// before mapping.
			string fileSystemPath = MapURLToFileSystemPath(Uri.UnescapeDataString(urlPath.Substring(pathPrefix.Length)));

			// The finally makes sure RequestEnded follows every RequestBegan, even when sending
			// throws.
			RequestBegan?.Invoke(this, EventArgs.Empty);
			try
			{
				// Access is checked before existence, so an inaccessible path answers 403 whether
				// or not it exists.
				if (!IsFileSystemPathAccessible(fileSystemPath))
					HandleError(context, HttpStatusCode.Forbidden);
				else if (Directory.Exists(fileSystemPath))
					SendDirectoryListing(context, urlPath, fileSystemPath);
				else if (File.Exists(fileSystemPath))
					SendFile(context, fileSystemPath);
				else
					HandleError(context, HttpStatusCode.NotFound);
			}
			finally
			{
				RequestEnded?.Invoke(this, EventArgs.Empty);
			}
			return true;
		}

		/// <summary>
		/// Sends an HTML page listing the entries of a directory, each linked.
		/// </summary>
		/// <param name="context">Context of the request</param>
		/// <param name="urlPath">URL path of the directory (escaped)</param>
		/// <param name="directoryPath">The directory</param>
		private void SendDirectoryListing(HttpListenerContext context, string urlPath, string directoryPath)
		{
			// Entry links are built by appending to urlPath. Without the slash, "/music" plus
			// "a.mp3" would give "/musica.mp3".
			if (!urlPath.EndsWith("/"))
				urlPath += "/";

			HttpListenerResponse response = context.Response;
			response.ContentType = "text/html; charset=utf-8";
			DisableCaching(context);

			string title = EscapeHTMLText(Uri.UnescapeDataString(urlPath));
			string[] directories = Directory.GetDirectories(directoryPath);
			string[] files = Directory.GetFiles(directoryPath);
			// Ordinal order puts uppercase before lowercase, e.g. "B" before "a".
			Array.Sort(directories, StringComparer.Ordinal);
			Array.Sort(files, StringComparer.Ordinal);

			// No byte order mark, to match the charset in the Content-Type. Disposing the writer
			// closes the response stream.
			using (StreamWriter w = new StreamWriter(response.OutputStream, new UTF8Encoding(false)))
			{
				w.WriteLine("<html>");
				w.WriteLine(string.Format("<head><title>{0}</title></head>", title));
				w.WriteLine("<body>");
				w.WriteLine(string.Format("<h1>{0}</h1>", title));
				w.WriteLine("<ul>");
				foreach (string directory in directories)
					WriteListingEntry(w, urlPath, Path.GetFileName(directory), "/");
				foreach (string file in files)
					WriteListingEntry(w, urlPath, Path.GetFileName(file), "");
				w.WriteLine("</ul>");
				w.WriteLine("</body>");
				w.WriteLine("</html>");
			}
		}

		private void WriteListingEntry(StreamWriter w, string urlPath, string name, string suffix)
		{
			// The name is URL-escaped first, then the whole href is HTML-escaped for the
			// attribute. A "/" suffix marks a directory.
			string href = urlPath + Uri.EscapeDataString(name) + suffix;
			w.WriteLine(string.Format("<li><a href=\"{0}\">{1}</a></li>", EscapeHTMLText(href), EscapeHTMLText(name + suffix)));
		}

		/// <summary>
		/// Sends a file, or the byte range of it asked for, reporting the progress.
		/// </summary>
		/// <param name="context">Context of the request</param>
		/// <param name="filePath">The file</param>
		private void SendFile(HttpListenerContext context, string filePath)
		{
			HttpListenerResponse response = context.Response;
			using (FileStream stream = File.OpenRead(filePath))
			{
				ByteRange range;
				HttpStatusCode status = GetByteRange(context.Request.Headers["Range"], stream.Length, out range);
				if (status == HttpStatusCode.RequestedRangeNotSatisfiable)
				{
					response.Headers["Content-Range"] = "bytes */" + stream.Length.ToString(CultureInfo.InvariantCulture);
					HandleError(context, status);
					return;
				}

				response.StatusCode = (int)status;
				response.ContentType = "application/octet-stream";
				response.Headers["Accept-Ranges"] = "bytes";
				if (status == HttpStatusCode.PartialContent)
				{
					response.Headers["Content-Range"] = string.Format(CultureInfo.InvariantCulture,
						"bytes {0}-{1}/{2}", range.Start, range.End, stream.Length);
				}
				// For a whole file this is the file length. For a range it is End - Start + 1.
				response.ContentLength64 = range.Length;

				string fileName = Path.GetFileName(filePath);
				byte[] buffer = new byte[BufferSize];
				long sent = 0;
				stream.Position = range.Start;
				while (sent < range.Length)
				{
					// Never reads past range.End. The cast is safe because the value is at most
					// the buffer length.
					int read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, range.Length - sent));
					// A file that ends before the range does stops the loop instead of spinning.
					if (read <= 0)
						break;
					response.OutputStream.Write(buffer, 0, read);
					sent += read;
					// For example, 65536 of 262144 bytes sent gives 25.
					RequestProgressChanged?.Invoke(this, new ProgressEventArgs(sent * 100f / range.Length, fileName));
				}
			}
		}

		/// <summary>
		/// Reads a Range header. One range is supported ("bytes=first-last", "bytes=first-" or
		/// "bytes=-suffixLength"); a header that isn't one of these is ignored, as RFC 7233 allows.
		/// </summary>
		/// <param name="rangeHeader">Value of the Range header; can be null</param>
		/// <param name="fileLength">Length of the file</param>
		/// <param name="range">[out] The range to send: the whole file unless the status is PartialContent</param>
		/// <returns>OK for the whole file, PartialContent for a range, RequestedRangeNotSatisfiable
		/// for a range outside the file</returns>
		private HttpStatusCode GetByteRange(string rangeHeader, long fileLength, out ByteRange range)
		{
			// Every header that is ignored falls back to this whole-file range with OK.
			range = new ByteRange(0, fileLength);
			if (rangeHeader == null || !rangeHeader.StartsWith("bytes=", StringComparison.OrdinalIgnoreCase))
				return HttpStatusCode.OK;

			// A list of ranges such as "0-1,5-9" splits into more than two parts and is ignored.
			string[] bounds = rangeHeader.Substring("bytes=".Length).Trim().Split('-');
			long first, last;
			if (bounds.Length != 2)
				return HttpStatusCode.OK;
			if (bounds[0].Length == 0)
			{
				// NumberStyles.None rejects signs, spaces and separators. For "bytes=-500" on 1000
				// bytes, first is 500 and last is 999. A suffix longer than the file starts at 0.
				// "-0" gives first == fileLength, which answers 416.
				if (!long.TryParse(bounds[1], NumberStyles.None, CultureInfo.InvariantCulture, out last))
					return HttpStatusCode.OK;
				first = Math.Max(fileLength - last, 0);
				last = fileLength - 1;
			}
			else
			{
				if (!long.TryParse(bounds[0], NumberStyles.None, CultureInfo.InvariantCulture, out first))
					return HttpStatusCode.OK;
				if (bounds[1].Length == 0)
					last = fileLength - 1;
				else if (!long.TryParse(bounds[1], NumberStyles.None, CultureInfo.InvariantCulture, out last) || last < first)
					return HttpStatusCode.OK;
			}

			// For an empty file, every range is unsatisfiable.
			if (first >= fileLength)
				return HttpStatusCode.RequestedRangeNotSatisfiable;
			// An end past the file is clamped: "bytes=0-9999" on 1000 bytes sends 0-999.
			range = ByteRange.FromStartEnd(first, Math.Min(last, fileLength - 1));
			return HttpStatusCode.PartialContent;
		}
	}
}
