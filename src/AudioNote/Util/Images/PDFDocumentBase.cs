using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace AudioNote.Util
{
	/// <summary>
	/// A PDF document whose pages are used as slides (the platform-neutral part; the platform renders the pages).
	/// </summary>
	internal abstract class PDFDocumentBase
	{
		/// <summary>
		/// Gets the number of pages.
		/// </summary>
		public abstract int PageCount { get; }

		/// <summary>
		/// Gets the hash of the document's data, which identifies the document.
		/// </summary>
		public abstract byte[] DocumentHash { get; protected set; }

		/// <summary>
		/// Gets the size of a page in points.
		/// </summary>
		public abstract Size GetPageSizeInPoints(int pageIndex);

		/// <summary>
		/// Creates a document holding only the given pages.
		/// </summary>
		public abstract PDFDocumentBase ExtractPages(IEnumerable<int> pages);

		/// <summary>
		/// Writes the document's PDF data to <paramref name="destStream"/>.
		/// </summary>
		public abstract void WritePDFData(Stream destStream);
	}
}
