using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;

namespace AudioNote.Util
{
	/// <summary>
	/// A PDF document whose pages can be shown as slides and saved in a document file.
	/// The platform part (rendering) is in the platform's PDFDocument.
	/// </summary>
	internal abstract class PDFDocumentBase : IDisposable
	{
		/// <summary>
		/// Creates the platform's PDF document from the PDF data in a stream.
		/// </summary>
		public static PDFDocumentBase Create(Stream stream)
		{
			// The platform class is looked up when it is needed, so that this part builds without the platform's.
			Type platformType = typeof(PDFDocumentBase).Assembly.GetType("AudioNote.Platform.Droid.Util.PDFDocument");
			// The platform type must have a public constructor that takes a Stream, or
			// CreateInstance throws.
			if (platformType == null)
			{
				throw new PDFException("PDF documents are not supported on this platform");
			}
			// Exceptions thrown by the platform constructor come out of CreateInstance wrapped in
			// a TargetInvocationException.
			return (PDFDocumentBase)Activator.CreateInstance(platformType, stream);
		}

		/// <summary>
		/// Gets the number of pages.
		/// </summary>
		public abstract int PageCount { get; }

		/// <summary>
		/// Gets the hash of the PDF data, which identifies the document.
		/// </summary>
		public abstract byte[] DocumentHash { get; protected set; }

		/// <summary>
		/// True if the document must be saved whole rather than as the pages that are used.
		/// </summary>
		public bool AvoidCompactingDocument { get; set; }

		/// <summary>
		/// Creates a document that holds only the given pages, in the given order.
		/// </summary>
		public abstract PDFDocumentBase ExtractPages(IEnumerable<int> pages);

		/// <summary>
		/// Writes the PDF data to a stream.
		/// </summary>
		public abstract void WritePDFData(Stream destStream);

		/// <summary>
		/// Gets the size of a page in points.
		/// </summary>
		public abstract Size GetPageSizeInPoints(int pageIndex);

		/// <summary>
		/// Computes the hash of the data in a stream, from its current position to its end.
		/// </summary>
		public static byte[] HashStream(Stream stream)
		{
			using (SHA256 sha = SHA256.Create())
			{
				// Hashing reads from the current position to the end and leaves the stream there.
				// Callers that need the whole data must rewind first. The result is 32 bytes.
				return sha.ComputeHash(stream);
			}
		}

		/// <summary>
		/// Frees the resources used by the document.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// Subclasses free their resources by overriding Dispose(bool); this method stays
			// non-virtual so the order of the two calls holds.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Frees the resources used by the document.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
