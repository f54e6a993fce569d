/*
 * Locates, names, renames and deletes saved document files and keeps a FileIndex of them in step
 * with the saved documents folder. Saved documents live in the platform documents folder, new
 * recordings in an UnsavedDocuments folder under local data. A file counts as a document only when
 * its extension matches a search format; its details come from opening it through DocumentIO, with
 * a placeholder entry when that fails. RenameFile and DeleteFile change the index along with the
 * disk, and AddOrUpdateFile re-reads a single file only when its write time has changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using AudioNote.IO;
using AudioNote.Model;
using AudioNote.Util;

namespace AudioNote.Controller.FileManager
{
    class DocumentFileManager
    {
        /// <summary>
        /// Formats whose extensions mark a file as a document; the constructor sets only
        /// mRANFileFormat.Format.
        /// </summary>
        private IFileFormat[] searchFormats;

        public string SavedDocsDir
        {
            get;
            private set;
        }

        public string UnsavedDocsDir
        {
            get;
            private set;
        }


        public FileIndex FileIndex
        {
            get;
            private set;
        }

        public DocumentFileManager()
        {
            searchFormats = new IFileFormat[] { mRANFileFormat.Format };
            this.SavedDocsDir = PlatformUtilsBase.SharedInstance.DocumentsDir;
            this.UnsavedDocsDir = Path.Combine(PlatformUtilsBase.SharedInstance.LocalDataDir, "UnsavedDocuments");
            this.FileIndex = new FileIndex();
        }
        
        public string GenerateFileName(Metadata metadata, string extension)
        {
            // Both short overloads pass no current path, so any existing file with the candidate
            // name forces a numbered name.
            return this.GenerateFileName(null, this.SavedDocsDir, metadata, extension);
        }

        public string GenerateFileName(string baseDir, Metadata metadata, string extension)
        {
            return this.GenerateFileName(null, baseDir, metadata, extension);
        }

        /// <summary>
        /// Builds a name from the title, or from the untitled label plus date and time, then
        /// appends " 1", " 2" and so on until the path is free; for example, if "Notes.ext" exists
        /// and "Notes 1.ext" does not, the result is baseDir/"Notes 1.ext".
        /// </summary>
        public string GenerateFileName(string? currentPath, string baseDir, Metadata metadata, string extension)
        {
            string fileName;
            if (metadata.HasTitle)
                fileName = metadata.Title;
            else
            {
                fileName = string.Format("{0} - {1:d} {2:t}", AudioNote.Properties.LocStrings.FileNameUntitled, metadata.DateTime, metadata.DateTime);
                // The short date and time patterns can contain '/' and ':', which are swapped for
                // '-' and '.' so they do not end up in the file name.
                fileName = fileName.Replace('/', '-').Replace(':', '.');
            }

            StringBuilder sb = new StringBuilder();
            string filePath;
            int index = -1;

            string validFileName = MiscUtils.GetValidFileName(fileName);
            // Backslashes are also replaced, after GetValidFileName has run.
            validFileName = validFileName.Replace('\\', '-');

            do
            {
                index++;

                sb.Clear();
                sb.Append(validFileName);
                if (index > 0)
                {
                    sb.Append(" ");
                    sb.Append(index.ToString());
                }
                sb.Append(extension);
                filePath = Path.Combine(baseDir, sb.ToString());

                // When a candidate names the file's own current path, that path is kept and the
                // search stops, so renaming a file to the name it already has does not add a
                // number.
                if (currentPath != null && MiscUtils.CompareFileNames(filePath, currentPath))
                {
                    filePath = currentPath;
                    break;
                }
            } while (File.Exists(filePath));

            return filePath;
        }

        public string GetNewFilePath(string extension)
        {
            // Every call returns the same "NewRecording" name in UnsavedDocsDir;
            // Path.ChangeExtension adds the dot if the extension lacks one.
            string fileName = Path.ChangeExtension("NewRecording", extension);
            string filePath = Path.Combine(this.UnsavedDocsDir, fileName);
            return filePath;
        }


        public void RefreshFileIndex()
        {
            // As a mass update, individual add and clear events are held back and one MassUpdate
            // event is raised when EndUpdate runs in the finally block.
            this.FileIndex.BeginUpdate(true);
            try
            {
                // The listing comes before Clear, so if reading the directory throws, the old
                // entries stay in the index.
                string[] filePaths = Directory.GetFiles(this.SavedDocsDir);
                this.FileIndex.Clear();
                foreach (string filePath in filePaths)
                {
                    if (IsDocumentFile(filePath))
                    {
                        DocumentFileInfo fileInfo = ReadDocumentFileInfo(filePath);
                        this.FileIndex.Add(fileInfo);
                    }
                }
            }
            finally
            {
                this.FileIndex.EndUpdate();
            }
        }

        public void AddOrUpdateFile(string filePath)
        {
            DateTime? newWtUTC;
            // A write time that cannot be read leaves null, which always forces the entry to be
            // rebuilt.
            try
            {
                newWtUTC = File.GetLastWriteTimeUtc(filePath);
            }
            catch
            {
                newWtUTC = null;
            }

            DocumentFileInfo? existingFileInfo = this.FileIndex.GetFileInfo(filePath);
            bool updateIndex;
            // An entry already in the index is re-read only when the file's write time differs
            // from the one recorded.
            if (newWtUTC != null && existingFileInfo != null)
                updateIndex = !existingFileInfo.LastWriteTimeUTC.Equals(newWtUTC.Value);
            else
                updateIndex = true;

            if (updateIndex)
            {
                // Removing first and re-adding only when the file still exists means a file
                // deleted from disk is simply dropped from the index.
                this.FileIndex.Remove(filePath);
                if (File.Exists(filePath) && IsDocumentFile(filePath))
                    this.FileIndex.Add(ReadDocumentFileInfo(filePath));
            }
        }

        public void RenameFile(string srcFilePath, string destFilePath)
        {
            // Java Bug:
            // using File.Move(...) to rename the file sometimes doesn't work, the solution instead is to
            // copy to the file then delete the old file, these next few lines of code do that.
            // (Unusually, this behaviour doesn't seem to happen when at run-time in debug mode)
            try
            {
                File.Move(srcFilePath, destFilePath);
            }
            catch (Exception) when (!File.Exists(destFilePath))
            {
                byte[] bytes = File.ReadAllBytes(srcFilePath);
                File.WriteAllBytes(destFilePath, bytes);
                File.Delete(srcFilePath);
            }

            // The index follows the rename: the old path is removed and the new one added only
            // when its extension marks it as a document.
            this.FileIndex.Remove(srcFilePath);
            if (IsDocumentFile(destFilePath))
                this.FileIndex.Add(ReadDocumentFileInfo(destFilePath));
        }

        public void DeleteFile(string srcFilePath)
        {
            // The file is deleted before the index is updated, so if the delete throws the index
            // keeps the entry.
            File.Delete(srcFilePath);
            this.FileIndex.Remove(srcFilePath);
        }

        private bool IsDocumentFile(string filePath)
        {
            // Extensions are compared case-insensitively.
            string ext = Path.GetExtension(filePath).ToLowerInvariant();
            foreach (IFileFormat fileFormat in this.searchFormats)
            {
                if (fileFormat.Extension.ToLowerInvariant() == ext)
                    return true;
            }

            return false;
        }


        private DocumentFileInfo ReadDocumentFileInfo(string filePath)
        {
            DocumentFileInfo fileInfo;
            try
            {
                DateTime fileModifiedTime = File.GetLastWriteTimeUtc(filePath);
                // The file is opened read-only, and both the stream and the document file are
                // disposed even when reading the metadata throws.
                using(FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                using (DocumentFileBase docFile = DocumentIO.OpenDocumentFile(filePath, fs))
                {
                    Metadata docMetadata = docFile.ReadDocumentInfo();
                    fileInfo = new DocumentFileInfo(filePath, true, docMetadata, fileModifiedTime);
                }
            }
            catch (Exception ex)
            {
                // Any failure to read the file still yields an entry, marked unreadable, so the
                // file appears in the list instead of vanishing.
                Log.SharedInstance.LogException(Log.Severity.WARNING, ex, "Getting file info");

                // Falls back to the current UTC time if the file's own write time cannot be read
                // below.
                DateTime fileModifiedTime = DateTime.UtcNow;
                Metadata docMetadata = new Metadata();
                // The placeholder title is the file name without its extension.
                docMetadata.Title = Path.GetFileNameWithoutExtension(filePath);
                try
                {
                    fileModifiedTime = File.GetLastWriteTimeUtc(filePath);
                    // The placeholder date is the file's creation time in local time; if either
                    // call throws, the defaults already set are kept.
                    docMetadata.DateTime = File.GetCreationTime(filePath);
                }
                catch
                {
                }
                fileInfo = new DocumentFileInfo(filePath, false, docMetadata, fileModifiedTime);
            }
            return fileInfo;
        }
    }
}
