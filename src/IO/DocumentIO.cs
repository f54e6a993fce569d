using System.IO;

namespace AudioNote.IO
{
	/// <summary>
	/// Opens document files in the format their content shows.
	/// </summary>
	internal static class DocumentIO
	{
		/// <summary>
		/// Order counts: the first format whose check passes wins, and the first entry is also the
		/// fallback.
		/// </summary>
		private static IFileFormat[] formats = new IFileFormat[] { mRANFileFormat.Format, RANFileFormat.MixedFormat };

		/// <summary>
		/// Opens a document file for reading and writing.
		/// </summary>
		public static DocumentFileBase OpenDocumentFile(string filePath)
		{
			// OpenOrCreate turns a missing path into an empty file. FileShare.Read lets others
			// read it, but not write, while it is open.
			FileStream stream = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
			try
			{
				return OpenDocumentFile(filePath, stream);
			}
			catch
			{
				// The caller never gets the stream when opening fails, so it is closed here.
				stream.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Opens a document file on a stream: in the format whose magic the stream starts with, or else
		/// in the app's own format (whose reader then reports a file of another format).
		/// </summary>
		public static DocumentFileBase OpenDocumentFile(string filePath, Stream stream)
		{
			IFileFormat format = null;
			foreach (IFileFormat candidate in formats)
			{
				// No format checks an empty stream, so it opens in the first format.
				if (stream.Length > 0 && candidate.CheckFileFormat(stream))
				{
					format = candidate;
					break;
				}
			}
			if (format == null)
			{
				format = formats[0];
			}

			// The format checks may have moved the position, and the reader expects to start at 0.
			stream.Seek(0, SeekOrigin.Begin);
			return format.OpenDocumentFile(filePath, stream);
		}
	}
}
