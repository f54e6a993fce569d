using System.Collections.Generic;
using System.IO;
using AudioNote.Util;
using AudioNote.Properties;

namespace AudioNote.IO
{
	/// <summary>
	/// Imports specified PDFs - passed in as either a stream or an existing PDFDocumentBase instance
	/// </summary>
	internal class PDFImporter : ProgressiveOperationBase
	{
		// Fields

		private bool m_cancelled;
		private Stream m_pdfStream;
		private PDFDocumentCache m_pdfCache;
		private PDFDocumentBase m_pdfDocument;

		// Public methods

		/// <summary>
		/// Inits a new instance of PDFImporter
		/// </summary>
		/// <param name="pdfStreamTakeOwnership">Stream to load serialized PDF from; which is taken ownership of</param>
		public PDFImporter(Stream pdfStreamTakeOwnership)
		{
			// CreatePDFDocument disposes this stream after parsing, so the caller must not use it
			// afterwards.
			m_pdfStream = pdfStreamTakeOwnership;
		}

		/// <summary>
		/// Inits a new instance of PDFImporter with a cache
		/// </summary>
		/// <param name="pdfStreamTakeOwnership">Stream to load serialized PDF from; which is taken ownership of</param>
		/// <param name="cache">Cache instance</param>
		public PDFImporter(Stream pdfStreamTakeOwnership, PDFDocumentCache cache)
		{
			m_pdfStream = pdfStreamTakeOwnership;
			m_pdfCache = cache;
		}

		/// <summary>
		/// Inits a new instance of PDFImporter from an existing PDF document object
		/// </summary>
		/// <param name="pdfDocument">PDF document to load slides from</param>
		public PDFImporter(PDFDocumentBase pdfDocument)
		{
			// With a ready document, DoImport skips parsing and the cache, and slide progress
			// starts from the current Progress.
			m_pdfDocument = pdfDocument;
		}

		/// <summary>
		/// Starts the import operation
		/// </summary>
		public override void Start()
		{
			ThreadBase operationThread = ThreadBase.Create(ThreadMain);
			operationThread.Start();
		}

		/// <summary>
		/// Requests cancellation of this import in progress
		/// </summary>
		public override void Cancel()
		{
			// Cancel only sets a flag. DoImport checks it after each page, so parsing itself is
			// not interrupted, and the flag is never reset.
			m_cancelled = true;
		}

		/// <summary>
		/// 
		/// Starts the operation (doesn't return until the operation has completed)
		/// </summary>
        /// <param name="result">Set to operation result</param>
		/// <returns>Returns true if operation completed; false if it was cancelled</returns>
		public override bool StartSync(out object result)
		{
            // Runs on the caller's thread, and exceptions propagate to the caller. The result is
            // null if cancelled during slide loading.
            result = DoImport();
			return ! m_cancelled;
		}

		// Private methods

		/// <summary>
		/// Import thread main
		/// </summary>
		private void ThreadMain()
		{
            object result;
			try
			{
				// A failure raises only ErrorOccurred; neither Cancelled nor Complete follows.
				result = DoImport();
			}
			catch (System.Exception ex)
			{
				OnErrorOccurred(new Util.ExceptionEventArgs(ex));
				return;
			}
			
			if (m_cancelled)
			{
				OnCancelled(new System.EventArgs());
			}
			else
			{
				OnComplete(new OperationCompletedEventArgs(result));
			}
		}

		/// <summary>
		/// Imports a specified PDF from a stream, or internal PDF doc instance
		/// </summary>
		/// <returns>PDF Import result</returns>
		private PDFImportResult DoImport()
		{
			if (null == m_pdfDocument)
			{
				// Create the PDF and images from it
				ProgressText = LocStrings.ProgressTextImportingPDF;
				m_pdfDocument = CreatePDFDocument();
				// Parsing counts for the first 20% of progress, and the pages share the rest.
				Progress = 0.2f;
			}

			ProgressText = LocStrings.ProgressTextLoadingSlides;
			var slides = new List<ImageSetBase>();
			int pageCount = m_pdfDocument.PageCount;
			// For example, Progress 0.2 with 8 pages gives 0.1 per page, reaching 1.0 at the last
			// page. With zero pages the quotient is infinite or NaN, but the loop never uses it.
			float progressIncrement = (1f - Progress) / pageCount;
			for (int p = 0; p < pageCount; p++)
			{
				ImageSetBase imageSet = ImageSetBase.Create(m_pdfDocument, p);
				slides.Add(imageSet);
				Progress += progressIncrement;
				// The check follows adding a page, so at least one page is created before a
				// cancelled import returns null.
				if (m_cancelled)
				{
					return null;
				}
			}

			return new PDFImportResult(m_pdfDocument, slides);
		}

		/// <summary>
		/// Creates a PDF document from the PDF import stream
		/// </summary>
		/// <returns></returns>
		private PDFDocumentBase CreatePDFDocument()
		{
			PDFDocumentBase pdfDocument = null;
			using (m_pdfStream)
			{
				pdfDocument = PDFDocumentBase.Create(m_pdfStream);
			}
			if (null != m_pdfCache)
			{
				PDFDocumentBase cachedDoc = m_pdfCache.GetAndAddIfRequired(pdfDocument);
				// If the cache hands back another instance, the freshly parsed one is disposed and
				// the cached one is used instead.
				if (cachedDoc != pdfDocument)
				{
					pdfDocument.Dispose();
					pdfDocument = cachedDoc;
				}
			}
			return pdfDocument;
		}

		/// <summary>
		/// PDF import result
		/// </summary>
		public class PDFImportResult
		{
			/// <summary>The PDF Document Object</summary>
			public PDFDocumentBase PDFDocument {get;}
			/// <summary>List of slides</summary>
			public List<ImageSetBase> Slides {get;}

			/// <summary>
			/// Initialises a new instance of the PDFImportResult class
			/// </summary>
			/// <param name="pdfDocument">PDF document object</param>
			/// <param name="slides">List of slides</param>
			public PDFImportResult(PDFDocumentBase pdfDocument, List<ImageSetBase> slides)
			{
				PDFDocument = pdfDocument;
				Slides = slides;
			}
		}
	}
}
