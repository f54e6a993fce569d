using System.Collections.Generic;
using AudioNote.Model;
using AudioNote.Util;

namespace AudioNote.IO
{
	/// <summary>
	/// Holds information about PDF pages referenced from a Document, and their source PDF
	/// </summary>
	internal class PDFPageRefInfo
	{
		/// <summary>
		/// Gets the source PDF document (i.e. initially loaded PDF document)
		/// </summary>
		public PDFDocumentBase SourcePDFDocument { get; private set; }

		/// <summary>
		/// Gets the page indexes referenced
		/// </summary>
		public IList<int> ReferencedPageIndexes { get; private set; }

		/// <summary>
		/// Gets the compacted PDF document (if any)
		/// </summary>
		/// <remarks>This will be set if compacting invlved elimination of unused pages, or re-ordering.</remarks>
		public PDFDocumentBase CompactedPDFDocument { get; private set; }

		/// <summary>
		/// Gets and sets a flag indicating whether compaction should be avoided (for testing only)
		/// </summary>
		public bool AvoidCompactedDocument { get; set; }

		/// <summary>
		/// Gets the PDF document that should be saved in this object's container
		/// </summary>
		public PDFDocumentBase SavePDFDocument
		{
			get
			{
				// The source is saved when compaction is disabled or no compacted document exists.
				return AvoidCompactedDocument || (CompactedPDFDocument == null) ? SourcePDFDocument : CompactedPDFDocument;
			}
		}

		public PDFPageRefInfo(PDFDocumentBase srcPDFDocument, IEnumerable<int> refPageIndexes, PDFDocumentBase compactedPDFDocument)
		{
			SourcePDFDocument = srcPDFDocument;
			// The indexes are copied into a read-only list, so later changes to the caller's
			// sequence do not show here.
			ReferencedPageIndexes = new List<int>(refPageIndexes).AsReadOnly();
			CompactedPDFDocument = compactedPDFDocument;
			AvoidCompactedDocument = false;
		}

		/// <summary>
		/// Gets with list of all referenced PDF pages in a document
		/// </summary>
		/// <param name="document">Document to find referenced pages in</param>
		/// <returns>PDFPageRefInfo items for a PDFs that are referenced</returns>
		public static List<PDFPageRefInfo> GetPDFPageRefs(Document document)
		{
			var refBuilder = new Dictionary<PDFDocumentBase, Set<int>>();

			foreach (Section s in document.Sections)
			{
				if (s.HasImage)
				{
					ImageSetBase imgSet = s.ImageSet;
					if (ImageSetBase.PlatformFormat.PDFDoc.Equals(imgSet.UnsupportedFormat))
					{
						// references PDF page

						PDFDocumentBase srcPDFDoc = imgSet.PDFSourceDocument;
						Set<int> refPageIndexSet;
						if (! refBuilder.TryGetValue(imgSet.PDFSourceDocument, out refPageIndexSet))
						{
							refBuilder[srcPDFDoc] = refPageIndexSet = new Set<int>();
						}
						refPageIndexSet.Add(imgSet.PDFPageIndex);

					}
				}
			}

			// Build the list of items
			var pdfPageRefs = new List<PDFPageRefInfo>();
			foreach (var kvp in refBuilder)
			{
				PDFDocumentBase srcPDFDocument = kvp.Key;
				int[] refIndexArray = kvp.Value.ToArray();
				// Sorting ascending makes a page's position in ReferencedPageIndexes its order in
				// a compacted document. For example, pages 7, 2, 5 sort to 2, 5, 7, so page 5 maps
				// to 1.
				System.Array.Sort(refIndexArray);
				// No compacted document is built here, so SavePDFDocument is the source and
				// MapPageIndex returns indexes unchanged.
				pdfPageRefs.Add(new PDFPageRefInfo(srcPDFDocument, refIndexArray, null));
			}

			return pdfPageRefs;
		}

		/// <summary>
		/// Maps a page index into the destination PDF document
		/// </summary>
		/// <param name="srcPageIndex">Page index to look up</param>
		/// <returns>Page index into destination document</returns>
		public int MapPageIndex(int srcPageIndex)
		{
			// When a compacted document is saved, a page that is not referenced maps to -1.
			return (SavePDFDocument == SourcePDFDocument) ? srcPageIndex : ReferencedPageIndexes.IndexOf(srcPageIndex);
		}
	}
}
