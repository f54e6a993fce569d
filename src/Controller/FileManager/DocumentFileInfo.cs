/*
 * Describes one document file for listing: its path, whether its contents could be read, its own
 * Metadata instance and its last write time, with display helpers for title and date. Properties
 * are set only in the constructor; ChangeFilePath and Clone build new instances instead of
 * changing this one.
 */
using System;
using AudioNote.Model;
using AudioNote.Properties;

namespace AudioNote.Controller.FileManager
{
    class DocumentFileInfo
    {
        public string FilePath
        {
            get;
            private set;
        }

        public bool FileIsReadable
        {
            get;
            private set;
        }

        public Metadata Metadata
        {
            get;
            private set;
        }

        public string DisplayName
        {
            get
            {
                // A document without a title is listed under the localised untitled name.
                if (this.Metadata.HasTitle)
                    return this.Metadata.Title;
                else
                    return LocStrings.FileNameUntitled;
            }
        }

        public string DisplayDate
        {
            get
            {
                // The "g" format gives the short date and short time in the current culture.
                return this.Metadata.DateTime.ToString("g");
            }
        }

        public DateTime LastWriteTimeUTC
        {
            get;
            private set;
        }

        public DocumentFileInfo(string filePath, bool fileIsReadable, Metadata metadata, DateTime lastWriteTimeUTC)
        {
            this.FilePath = filePath;
            this.FileIsReadable = fileIsReadable;
            // A Metadata owned by this instance is filled through CopyFrom instead of keeping a
            // reference to the caller's object.
            this.Metadata = new Metadata();
            this.Metadata.CopyFrom(metadata);
            this.LastWriteTimeUTC = lastWriteTimeUTC;
        }


        public DocumentFileInfo ChangeFilePath(string newFilePath)
        {
            return new DocumentFileInfo(newFilePath, this.FileIsReadable, this.Metadata, this.LastWriteTimeUTC);
        }


        public Object Clone()
        {
            return new DocumentFileInfo(this.FilePath, this.FileIsReadable, this.Metadata, this.LastWriteTimeUTC);
        }

        public override bool Equals(Object? obj)
        {
            DocumentFileInfo? fileInfo = obj as DocumentFileInfo;
            if (fileInfo == null)
                return false;
            // Equality ignores LastWriteTimeUTC, so two entries for the same path, readability and
            // metadata compare equal even when their write times differ.
            return (this.FilePath.Equals(fileInfo.FilePath) && this.FileIsReadable == fileInfo.FileIsReadable && this.Metadata.Equals(fileInfo.Metadata, false));
        }

        public override int GetHashCode()
        {
            // Hashes the same three properties that Equals compares.
            int hashCode = this.FilePath.GetHashCode();
            hashCode ^= this.FileIsReadable.GetHashCode();
            hashCode ^= this.Metadata.GetHashCode();
            return hashCode;
        }
    }
}
