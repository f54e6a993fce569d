/*
 * Copies a PDF stream into a temporary cache file, checks its header, and reads the page count and
 * a hash before the object is usable. Each page query or render then opens a fresh file descriptor
 * and PdfRenderer on that cached file. It closes both again before returning. All of this runs
 * under one lock shared by every instance. Dispose deletes the cached file.
 */
using System;
using System.IO;

using Uri = Android.Net.Uri;
using PdfRenderer = Android.Graphics.Pdf.PdfRenderer;
using Android.Graphics;

using IOFile = System.IO.File;
using AndroidFile = Java.IO.File;
using File = System.IO.File;
using Size = Android.Util.Size;
using AudioNote.View;
using AudioNote.Util;

namespace AudioNote.Platform.Droid.Util
{
    internal class PDFDocument : PDFDocumentBase
    {
        /// <summary>
        /// Static, so it is shared by every PDFDocument in the process; PerformRendererAction holds
        /// it while a renderer is open, so at most one renderer from this class exists at a time.
        /// </summary>
        static object m_rendererLock = new object();

        /// <summary>
        /// Makes sure the temp-file deletion in Dispose is attempted at most once, even if Dispose
        /// runs again.
        /// </summary>
        bool m_disposed;
        // we use this approach because we cannot simply copy the pdf data
        // from the package into the cache and use the regular PDF renderer APIs
        // because it won't be supported until Android 5.0
        // see http://stackoverflow.com/questions/22209824/pdfrenderer-on-monodroid
        Uri m_uri;
        /// <summary>
        /// Local path of the cached copy, taken from m_uri; validation, hashing and WritePDFData
        /// all read this file, and Dispose deletes it.
        /// </summary>
        string m_filePath;
        /// <summary>
        /// Set once in Init by opening a renderer and not refreshed afterwards.
        /// </summary>
        int m_pageCount;

        public override int PageCount => m_pageCount;
        public override byte[] DocumentHash { get; protected set; }

        public PDFDocument(Stream stream)
        {
            Init(stream);
        }

        public PDFDocument(Uri uri)
        {
            // The content stream is disposed as soon as Init has copied it, so the source is not
            // read again after construction.
            using (var stream = AndroidUtils.AppContext.ContentResolver.OpenInputStream(uri))
            {
                Init(stream);
            }
        }

        public override PDFDocumentBase ExtractPages(System.Collections.Generic.IEnumerable<int> pages)
        {
            return this;
        }

        public override void WritePDFData(Stream destStream)
        {
            // Copies the cached file, so the output is exactly the bytes written in Init and
            // hashed into DocumentHash.
            using (FileStream sourceStream = new FileStream(m_filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.Read)) {
                sourceStream.CopyTo(destStream);
            }
        }

        public Bitmap GetPageAsBitmap(int pageIndex, Size requestedSize)
        {
            // Opens the renderer twice, once here to get the size and once to render, taking the
            // lock each time; the bitmap is allocated at the fitted size with the aspect ratio
            // kept.
            System.Drawing.Size sizeInPoints = GetPageSizeInPoints(pageIndex);
            System.Drawing.Size drawSize = GraphicsUtils.FitSize(sizeInPoints, AndroidUtils.Convert(requestedSize),
                preserveAspectRatio: true);

            Bitmap bitmap = Bitmap.CreateBitmap(drawSize.Width, drawSize.Height, Bitmap.Config.Argb8888);
            // With a null clip and transform, PdfRenderer scales the whole page to fill the
            // bitmap, which already has the page's aspect ratio.
            PerformPageAction(pageIndex, (PdfRenderer.Page page) =>
            {
                // Hardware rendering doesn't work - page never renders
                page.Render(bitmap, null, null, Android.Graphics.Pdf.PdfRenderMode.ForDisplay);
            });
            return bitmap;
        }

        public override System.Drawing.Size GetPageSizeInPoints(int pageIndex)
        {
            // The lambda runs synchronously inside PerformPageAction, so these are filled in
            // before the return below.
            int width = 0;
            int height = 0;
            PerformPageAction(pageIndex, (PdfRenderer.Page page) =>
            {
                width = page.Width;
                height = page.Height;
            });
            return new System.Drawing.Size(width, height);
        }

        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                try
                {
                    // Runs whether or not disposing is true; a failed delete is only logged, so
                    // base.Dispose still runs.
                    File.Delete(m_filePath);
                }
                catch (Exception e)
                {
                    Log.SharedInstance.LogException(Log.Severity.WARNING, e);
                }

                m_disposed = true;
            }
            base.Dispose(disposing);
        }

        void Init(Stream instream)
        {
            // ANDROID-NOTE Per Android documentation for PdfRenderer:
            //> "For a single process only one instance can be constructed at a time."
            // We open multiple instances of PdfRenderer, but it seems to work OK.
            // Still, out of caution, we want to avoid accidental PDF doc compaction.
            // @see http://developer.android.com/reference/android/graphics/pdf/PdfDocument.html
            AvoidCompactingDocument = true;

            // Order matters: the stream is cached first so that ValidatePDF, the renderer and the
            // hash all read the same file, and m_filePath must be set before ValidatePDF uses it.
            m_uri = CacheToTempFile(instream);
            m_filePath = m_uri.Path;

            if (!ValidatePDF())
            {
                throw new ArgumentException("Not a PDF stream!");
            }

            // Reached only after the header check, so a renderer is never opened on data that
            // lacks the PDF header.
            PopulatePageCount();
            UpdateDocumentHash();
        }

        void UpdateDocumentHash()
        {
            using (FileStream fileStream = new FileStream(m_filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // Hashes the cached copy, so the hash covers the same bytes that WritePDFData
                // writes out.
                DocumentHash = HashStream(fileStream);
            }
        }

        static Uri CacheToTempFile(Stream instream)
        {
            string pdfTempPath = PlatformUtilsBase.SharedInstance.GetTempFileName();

            // FileMode.Create overwrites any existing file at that name, and FileShare.None keeps
            // other opens out until the copy finishes.
            using (FileStream tempFileStream = new FileStream(pdfTempPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                instream.CopyTo(tempFileStream);
            }

            var javaFile = new AndroidFile(pdfTempPath);
            // A file Uri, so that ContentResolver.OpenFileDescriptor in PerformRendererAction can
            // open the cached file.
            var uri = Uri.FromFile(javaFile);

            return uri;
        }

        void PopulatePageCount()
        {
            PerformRendererAction((PdfRenderer renderer) =>
            {
                m_pageCount = renderer.PageCount;
            });
        }

        void PerformRendererAction(Action<PdfRenderer> action)
        {
            // A null action returns without opening anything.
            if (action == null)
            {
                return;
            }

            lock (m_rendererLock)
            {
                var resolver = AndroidUtils.AppContext.ContentResolver;
                // No renderer is kept between calls; the descriptor and renderer are created and
                // released while the lock is held.
                using (var pfd = resolver.OpenFileDescriptor(m_uri, "r"))
                using (var renderer = new PdfRenderer(pfd))
                {
                    action(renderer);
                    renderer.Close();
                }
            }
        }

        void PerformPageAction(int pageIndex, System.Action<PdfRenderer.Page> action)
        {
            if (action == null)
            {
                return;
            }
            
            // The page is opened and closed inside the renderer action, so it never outlives its
            // renderer or the lock; OpenPage throws for an index outside 0 to PageCount - 1.
            PerformRendererAction((PdfRenderer renderer) => {
                using (var page = renderer.OpenPage(pageIndex))
                {
                    action(page);
                    page.Close();
                }
            });
        }

        bool ValidatePDF()
        {
            using (FileStream stream = new FileStream(m_filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
            {
                int len = 5;
                byte[] header = new byte[len];
                // Files shorter than the header length are rejected here.
                if (stream.Read(header, 0, len) != len)
                {
                    return false;
                }

                byte[] desiredHeader = new byte[] { 0x25, 0x50, 0x44, 0x46, 0x2D }; // "%PDF-"

                // Compares byte by byte; any mismatch rejects the file.
                for (int i = 0; i < len; i++)
                {
                    if (desiredHeader[i] != header[i])
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
