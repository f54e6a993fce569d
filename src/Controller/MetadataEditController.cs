/*
 * Lets a view edit the metadata of a saved document file and writes the changes back. The
 * constructor loads the file, keeps its metadata as a baseline, fills the view and subscribes to
 * its save and dismiss events. On save, unchanged metadata just closes the view. Otherwise the
 * file is reloaded, checked against the baseline, rewritten with the new metadata and reported to
 * the file manager, with a rename when the title changed. Dismissal unsubscribes both handlers and
 * drops the view.
 */
using System;
using System.IO;
using AudioNote.Controller.FileManager;
using AudioNote.Forms;
using AudioNote.IO;
using AudioNote.Model;
using AudioNote.Util;

namespace AudioNote.Controller {
    internal class MetadataEditController {
        /// <summary>
        /// Load failures are shown to the user and rethrown, so the caller gets no controller. A
        /// failure to read the file size only leaves the size as null.
        /// </summary>
        public MetadataEditController(string filePath,
                IMetadataEditViewController viewController) {
            if (viewController == null) {
                throw new ArgumentNullException("viewController");
            }

            this.m_viewController = viewController;

            try {
                if (!AppControllerBase.SharedInstance.CheckFileExists(filePath, null)) {
                    throw new FileNotFoundException();
                }

                this.filePath = filePath;

                // load document from disk and keep a clone of its metadata
                using (DocumentFileBase docFile = DocumentIO.OpenDocumentFile(filePath)) {
                    Document doc = LoadDocument(docFile);
                    // Baseline compared with the metadata on disk before writing, and with the
                    // view's metadata on save.
                    this.originalMetadata = new Metadata(doc.Metadata);
                }
            }
            catch (Exception ex) {
                ShowError(ex);
                throw;
            }

            try {
                FileInfo fi = new FileInfo(filePath);
                // FileInfo.Length throws if the file cannot be read; the catch then reports no
                // size.
                this.m_viewController.FileSize = fi.Length;
            }
            catch {
                this.m_viewController.FileSize = default(long?);
            }
            this.m_viewController.FilePath = filePath;
            this.m_viewController.Metadata.CopyFrom(originalMetadata);
            this.m_viewController.ShouldSaveMetadata +=
                new EventHandler<ModalFormEventArgs>(
                    viewController_ShouldSaveMetadata);
            this.m_viewController.Dismissed +=
                new EventHandler<ModalFormEventArgs>(
                    viewController_Dismissed);
        }

        /// <summary>
        /// Reloads the file and throws FileChangedException if its metadata no longer equals the
        /// baseline. The write runs any returned operation synchronously. The file is closed and
        /// disposed in finally even if the write fails, and the file manager is updated only after
        /// a successful write.
        /// </summary>
        private void UpdateMetadata(Metadata newMetadata) {
            if (!File.Exists(filePath)) {
                throw new FileNotFoundException();
            }

            DocumentFileBase docFile = DocumentIO.OpenDocumentFile(filePath);

            try {
                Document d = LoadDocument(docFile);

                if (!this.originalMetadata.Equals(d.Metadata, true)) {
                    throw new FileChangedException();
                }

                d.Metadata.CopyFrom(newMetadata);

                IProgressiveOperation bewdOp = docFile.BeginWriteDocument(d, true);
                if (bewdOp != null) {
                    bewdOp.StartSync();
                }
                docFile.EndWriteDocument();
            }
            finally {
                docFile.Close();
                docFile.Dispose();
            }

            DocumentFileManager docFileMgr = AppControllerBase.SharedInstance.DocFileMgr;
            // Only a title change can change the generated name. If the new name equals the old
            // path, the entry is just updated in place.
            if (originalMetadata.Title != newMetadata.Title) {
                // update filename if title changed
                string ext = Path.GetExtension(filePath);

                string newFilePath = docFileMgr.GenerateFileName(filePath,
                    docFileMgr.SavedDocsDir, newMetadata, ext);

                if (newFilePath == filePath) {
                    docFileMgr.AddOrUpdateFile(filePath);
                }
                else {
                    docFileMgr.RenameFile(filePath, newFilePath);
                }
            }
            else {
                docFileMgr.AddOrUpdateFile(filePath);
            }
        }

        /// <summary>
        /// Reading may return a progressive operation; it is run to completion before
        /// EndReadDocument fills the new document.
        /// </summary>
        private static Document LoadDocument(DocumentFileBase docFile) {
            Document result = new Document();

            IProgressiveOperation bord = docFile.BeginReadDocument();
            if (bord != null) {
                bord.StartSync();
            }
            docFile.EndReadDocument(result);

            return result;
        }

        /// <summary>
        /// async void, so the caller continues at the first await. The view is told
        /// FinishedCancelled only after the user dismisses the prompt, including when called from
        /// the failing constructor.
        /// </summary>
        private async void ShowError(Exception ex) {
            string message;

            if (ex is FileChangedException) {
                message = Properties.LocStrings.AlertMessageRecMetadataChanged;
            }
            else if (ex is FileNotFoundException) {
                message = Properties.LocStrings.AlertMessageRecNotFound;
            }
            else {
                message = Properties.LocStrings.AlertMessageErrSavingChanges;
            }

            await AppControllerBase.SharedInstance.PromptUser(
                Properties.LocStrings.AlertTitleCannotSaveChanges, message);

            m_viewController.FinishedCancelled();
        }

        /// <summary>
        /// Only an OK result is handled. A failed save leaves closeOnSave false, but ShowError
        /// still cancels the view after its prompt; only errors other than FileChangedException are
        /// logged.
        /// </summary>
        private void viewController_ShouldSaveMetadata(object sender,
                ModalFormEventArgs e) {
            Metadata newMetadata = m_viewController.Metadata;

            if (e.Result == ModalResult.OK) {
                bool closeOnSave;

                // use the custom equals method to compare all fields
                if (newMetadata.Equals(this.originalMetadata, true)) {
                    closeOnSave = true;
                }
                else {
                    try {
                        UpdateMetadata(newMetadata);
                        closeOnSave = true;
                    }
                    catch (FileChangedException ex) {
                        closeOnSave = false;
                        ShowError(ex);
                    }
                    catch (Exception ex) {
                        closeOnSave = false;
                        ShowError(ex);
                        Util.Log.SharedInstance.LogException(
                            Util.Log.Severity.WARNING, ex);
                    }
                }

                if (closeOnSave) {
                    m_viewController.FinishedClosed();
                }
            }
        }

        /// <summary>
        /// Both handlers are removed and the view reference cleared, so the view holds no link back
        /// to this controller.
        /// </summary>
        private void viewController_Dismissed(object sender,
                ModalFormEventArgs e) {
            m_viewController.ShouldSaveMetadata -=
                new EventHandler<ModalFormEventArgs>(
                    viewController_ShouldSaveMetadata);
            m_viewController.Dismissed -=
                new EventHandler<ModalFormEventArgs>(
                    viewController_Dismissed);
            m_viewController = null;
        }

        /// <summary>
        /// Signals that the metadata on disk differs from the baseline taken at load time.
        /// </summary>
        private class FileChangedException : Exception {
            public FileChangedException() : base() {
            }
        }

        private string filePath;
        private IMetadataEditViewController m_viewController;
        private Metadata originalMetadata;
    }
}
