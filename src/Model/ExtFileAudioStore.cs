/*
 * Describes audio kept in an external file referenced by path. It stores a Windows and a Unix form
 * of both the full and the relative path, plus size and modification time. The unprefixed FullPath
 * and RelativePath are the Unix ones, and name, format, equality and hashing all derive from
 * FullPath. SetFile reloads the metadata from disk, the six-argument constructor takes it as
 * given, and GetBrokenLinks finds stores whose file is gone.
 */
using System;
using System.Collections.Generic;
using System.IO;

using AudioNote.Util;


namespace AudioNote.Model
{
    class ExtFileAudioStore : AudioStore
    {
        private string winFullPath = null;
        private string winRelPath = null;
        private string unixFullPath = null;
        private string unixRelPath = null;

        private DateTime modifiedTime;
        private long fileSize = 0L;

        private AudioFormat format;
        private AudioFormat savedFormat;




        public override AudioFormat Format
        {
            get
            {
                return format;
            }
        }

        public override AudioFormat SavedFormat
        {
            get { return savedFormat; }
            set { savedFormat = value; }
        }

        /// <summary>
        /// Same storage as UnixFullPath; Name, BaseFileName, SourceFilePath, Equals and GetHashCode
        /// all read it.
        /// </summary>
        public string FullPath
        {
            get { return unixFullPath; }
            set { unixFullPath = value; }
        }

        /// <summary>
        /// Same storage as UnixRelPath.
        /// </summary>
        public string RelativePath
        {
            get { return unixRelPath; }
            set { unixRelPath = value; }
        }

        public string WinFullPath
        {
            get
            {
                return winFullPath;
            }
            set
            {
                winFullPath = value;
            }
        }

        public string WinRelPath
        {
            get
            {
                return winRelPath;
            }
            set
            {
                winRelPath = value;
            }
        }

        public string UnixFullPath
        {
            get
            {
                return unixFullPath;
            }
            set
            {
                unixFullPath = value;
            }
        }

        public string UnixRelPath
        {
            get
            {
                return unixRelPath;
            }
            set
            {
                unixRelPath = value;
            }
        }


        public DateTime ModifiedTime
        {
            get
            {
                return modifiedTime;
            }
            set
            {
                modifiedTime = value;
            }
        }

        public long Size
        {
            get
            {
                return fileSize;
            }
            set
            {
                fileSize = value;
            }
        }

        public override string Name
        {
            get
            {
                return System.IO.Path.GetFileName(FullPath);
            }
        }

        public override string BaseFileName
        {
            get
            {
                return System.IO.Path.GetFileNameWithoutExtension(FullPath);
            }
        }



        public override string SourceFilePath 
        { 
            get 
            { 
                return FullPath; 
            } 
        }







        /// <summary>
        /// Only ExtFileAudioStore items are checked and any other store is skipped. A file whose
        /// existence check throws is treated as missing.
        /// </summary>
        public static IList<ExtFileAudioStore> GetBrokenLinks(IEnumerable<AudioStore> audioStores)
        {
            List<ExtFileAudioStore> brokenLinks = new List<ExtFileAudioStore>();

            foreach (AudioStore audio in audioStores)
            {
                ExtFileAudioStore extFile = audio as ExtFileAudioStore;

                if (extFile != null)
                {
                    bool fileExists = false;

                    try
                    {
                        fileExists = File.Exists(extFile.FullPath);
                    }
                    catch { }

                    if (!fileExists)
                    {
                        brokenLinks.Add(extFile);
                    }
                }
            }

            return brokenLinks;
        }





        public ExtFileAudioStore(string fullPath)
        {
            SetFile(fullPath);
        }

        /// <summary>
        /// Takes the stored values as given without touching the disk; the format comes from the
        /// extension of the Unix full path.
        /// </summary>
        public ExtFileAudioStore(string winFullPath, string winRelPath, string unixFullPath, string unixRelPath, DateTime modifiedTime, long fileSize)
        {
            this.winFullPath = winFullPath;
            this.winRelPath = winRelPath;
            this.unixFullPath = unixFullPath;
            this.unixRelPath = unixRelPath;

            this.modifiedTime = modifiedTime;
            this.fileSize = fileSize;

            this.format = AudioStore.FormatFromExtension(Path.GetExtension(FullPath));
        }






        /// <summary>
        /// Points the store at a file and reloads its size and local last-write time; a missing or
        /// unreadable file leaves MinValue and 0.
        /// </summary>
        public void SetFile(string fullPath)
        {
            // The Windows paths belong to the previous file, so they are cleared only when the
            // path differs; setting the same path keeps them.
            if (this.FullPath != fullPath)
            {
                this.winFullPath = null;
                this.winRelPath = null;
            }

            this.FullPath = fullPath;
            bool success = false;

            if (File.Exists(fullPath))
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(fullPath);
                    this.modifiedTime = fileInfo.LastWriteTime;
                    this.fileSize = fileInfo.Length;
                    success = true;
                }
                catch { }
            }

            if (!success)
            {
                // Something's wrong with our file reference!
                this.modifiedTime = DateTime.MinValue;
                this.fileSize = 0L;
            }

            // The format is recomputed from the extension even when the file is missing.
            this.format = AudioStore.FormatFromExtension(Path.GetExtension(fullPath));
        }








        /// <summary>
        /// Hashing and equality both use FullPath with ordinal, case-sensitive string comparison,
        /// so two stores for the same path are equal whatever their other fields hold.
        /// </summary>
        public override int GetHashCode()
        {
            return this.FullPath.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is ExtFileAudioStore)
            {
                ExtFileAudioStore other = (ExtFileAudioStore)obj;
                return this.FullPath.Equals(other.FullPath);
            }
            return false;
        }

    }
}
