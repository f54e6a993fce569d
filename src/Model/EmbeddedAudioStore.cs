/*
 * Manages audio held in working copies inside the platform's audio working directory, with one
 * temp file per store. Every constructed store registers its temp path in a static, lock-guarded
 * table whose entries hold only a weak reference to the owner. This lets the factories hand back a
 * still-live store for a path, and lets cleanup tell files in use from orphans. Source files come
 * in through FromSourceFile, which makes an empty temp store and returns a copy operation that
 * fills it when started. TouchAllTempFiles refreshes write times so live files stay newer than the
 * age cutoff CleanupOldTempFiles applies.
 */
using System;
using System.Collections.Generic;
using System.IO;


using AudioNote.Properties;
using AudioNote.Util;


namespace AudioNote.Model
{
    class EmbeddedAudioStore : AudioStore, IDisposable
    {
        /// <summary>
        /// Age limit used by the parameterless CleanupOldTempFiles: an unregistered working file
        /// not written for this many days is deleted.
        /// </summary>
        public const int TEMP_FILE_MAX_AGE_DAYS = 7;


        /// <summary>
        /// Keyed by full temp path, and every access is inside lock(allInstances). An entry can
        /// outlive its store because the value holds only a weak reference; DeleteTempFiles(bool)
        /// is what takes such entries out.
        /// </summary>
        private static Dictionary<string, TempFileInfo> allInstances = new Dictionary<string, TempFileInfo>();
        /// <summary>
        /// UTC time of the last TouchAllTempFiles pass; MinValue makes the first unforced call run.
        /// </summary>
        private static DateTime lastTouchDateTime = DateTime.MinValue;


        private TempFileInfo tempFileInfo;
        private bool disposed = false;


        private string name = null;
        private AudioFormat format;
        private AudioFormat savedFormat;
        private Guid guid;
        private EmbeddedAudioStore backupAudioStore;
        private string srcFilePath = null;



        public string TempFilePath  { get { return tempFileInfo.FullPath; } }
        /// <summary>
        /// DeleteTempFiles reads both flags: SuppressDelete keeps the file, and otherwise Recycle
        /// sends it to RecycleFiles instead of File.Delete.
        /// </summary>
        public bool RecycleTempFile { get { return tempFileInfo.Recycle; }  set { tempFileInfo.Recycle = value; } }
        public bool SuppressDelete  { get { return tempFileInfo.SuppressDelete; }  set { tempFileInfo.SuppressDelete = value; } }

        public override AudioFormat Format  { get { return format; } }
        public override AudioFormat SavedFormat  { get { return savedFormat; } set { savedFormat = value; } }
        public override string Name  { get { return name; } }
        public override string BaseFileName  { get { return System.IO.Path.GetFileNameWithoutExtension(name); } }

        public Guid GUID  { get { return guid; } }

        public EmbeddedAudioStore BackupAudioStore { get { return backupAudioStore; } set { backupAudioStore = value; } }

        public override string SourceFilePath { get { return srcFilePath; } }





        /// <summary>
        /// Asks the platform for a fresh temp file name in the audio working directory, using the
        /// extension that matches format.
        /// </summary>
        public static string GetTemporaryFileName(AudioFormat format)
        {
            PlatformUtilsBase platformUtils = PlatformUtilsBase.SharedInstance;
            string tempDir = platformUtils.AudioWorkingDir;
            string fileExt = AudioStore.ExtensionFromFormat(format);
            string path = platformUtils.GetTempFileName(tempDir, null, fileExt);
            return path;
        }


        /// <summary>
        /// Factory method
        /// </summary>
        public static EmbeddedAudioStore CreateEmptyTempFile(string name, AudioFormat format)
        {
            return EmbeddedAudioStore.FromTemporaryFile(name, EmbeddedAudioStore.GetTemporaryFileName(format), format, Guid.NewGuid());
        }

        /// <summary>
        /// Factory method
        /// </summary>
        public static EmbeddedAudioStore FromTemporaryFile(string name, string tempFilePath, AudioFormat format)
        {
            return FromTemporaryFile(name, tempFilePath, format, Guid.NewGuid());
        }

        /// <summary>
        /// Factory method
        /// </summary>
        public static EmbeddedAudioStore FromTemporaryFile(string name, string tempFilePath, AudioFormat format, Guid guid)
        {
            // If a live store already owns tempFilePath, that store is returned as is and name,
            // format and guid are ignored. A dead or missing entry leads to a new store, whose
            // constructor replaces the table entry.
            EmbeddedAudioStore existingStore = null;

            lock (allInstances)
            {
                TempFileInfo tempFileInfo;

                if (allInstances.TryGetValue(tempFilePath, out tempFileInfo))
                {
                    // Target is null once the owner has been collected, so the cast yields null
                    // for dead entries too.
                    existingStore = tempFileInfo.Owner.Target as EmbeddedAudioStore;
                }
            }

            if (existingStore != null)
            {
                return existingStore;
            }
            else
            {
                return new EmbeddedAudioStore(name, tempFilePath, format, guid);
            }
        }

        /// <summary>
        /// Factory method
        /// </summary>
        public static IProgressiveOperation FromSourceFile(string srcFilePath)
        {
            AudioFormat format = AudioStore.FormatFromExtension(Path.GetExtension(srcFilePath));
            return FromSourceFile(srcFilePath, format);
        }

        /// <summary>
        /// Factory method
        /// </summary>
        public static IProgressiveOperation FromSourceFile(string srcFilePath, AudioFormat format)
        {
            string name = Path.GetFileName(srcFilePath);
            // The temp store exists before any copying and holds no data until the returned
            // operation is started.
            EmbeddedAudioStore store = CreateEmptyTempFile(name, format);
            // The operation's constructor records srcFilePath on the store, where SourceFilePath
            // exposes it.
            return new CreateWorkingCopyOp(srcFilePath, store);
        }





        public static void TouchAllTempFiles(bool force)
        {
            DateTime utcNow = DateTime.UtcNow;
            // Unless forced, a pass runs at most once a day. With a last touch 23 hours ago the
            // call returns at once; with one 24 hours ago it touches every live store's file.
            DateTime nextTouchDateTime = lastTouchDateTime.AddDays(1);

            if (force || utcNow >= nextTouchDateTime)
            {
                lock (allInstances)
                {
                    foreach (KeyValuePair<string, TempFileInfo> item in allInstances)
                    {
                        EmbeddedAudioStore store = item.Value.Owner.Target as EmbeddedAudioStore;

                        if (store != null)
                        {
                            try
                            {
                                // Refreshing the write time keeps in-use files younger than the
                                // cutoff checked by CleanupOldTempFiles. A failure on one file is
                                // ignored so the rest are still touched.
                                System.IO.File.SetLastWriteTimeUtc(store.TempFilePath, utcNow);
                            }
                            catch { }
                        }
                    }

                    // Updated after every pass, forced ones included, so the one-day wait restarts
                    // from here.
                    lastTouchDateTime = utcNow;
                }
            }
        }

        public static void DeleteAllTempFiles()
        {
            // Takes every entry out of the table and deletes or recycles each file, whether or not
            // its store is still alive.
            DeleteTempFiles(true);
        }

        public static void DeleteUnreferencedTempFiles()
        {
            // Collecting first clears weak references to stores that nothing else holds, so
            // DeleteTempFiles(false) treats their entries as unreferenced.
            GC.Collect();
            DeleteTempFiles(false);
        }
        
        public static void CleanupOldTempFiles()
        {
            CleanupOldTempFiles(TEMP_FILE_MAX_AGE_DAYS);
        }

        public static void CleanupOldTempFiles(int maxAgeInDays)
        {
            string tempDir = PlatformUtilsBase.SharedInstance.AudioWorkingDir;
            // With the default of 7 days, a file last written 8 days ago is older than the cutoff
            // and is deleted, while one written 6 days ago is kept.
            DateTime cutoffDate = DateTime.UtcNow.Subtract(TimeSpan.FromDays(maxAgeInDays));

            lock (allInstances)
            {
                try
                {
                    if (Directory.Exists(tempDir))
                    {
                        // Only the top level of the working directory is scanned, and files are
                        // matched to table keys by exact path string.
                        string[] files = Directory.GetFiles(tempDir);

                        foreach (string file in files)
                        {
                            // Leave any files being used by existing objects
                            // alone, regardless of the cutoff
                            if (allInstances.ContainsKey(file))
                            {
                                continue;
                            }

                            bool deleteFile;

                            // Delete all existing files regardless of age if
                            // maxAgeInDays <= 0.
                            if (maxAgeInDays <= 0)
                            {
                                deleteFile = true;
                            }
                            else
                            {
                                // To detect that we're not using the file
                                // anymore, we'll just check the write-time
                                // stamp for the time it was last written to.
                                FileInfo fileInfo = new FileInfo(file);
                                deleteFile = fileInfo.LastWriteTimeUtc < cutoffDate;
                            }

                            if (deleteFile)
                            {
                                try
                                {
                                    // A file that cannot be deleted is skipped. The outer catch
                                    // also ends the scan silently if listing the directory fails.
                                    File.Delete(file);
                                }
                                catch { }
                            }
                        }
                    }
                }
                catch { }
            }
        }





        public void SetSourceFilePath(string newValue)
        {
            srcFilePath = newValue;
        }
        
        #region IDisposable implementation



        public void Dispose()
        {
            if (!disposed)
            {
                // Deletes or recycles this store's file according to its SuppressDelete and
                // Recycle flags.
                DeleteTempFiles(new TempFileInfo[] { tempFileInfo });
                disposed = true;
            }
        }

        #endregion





        protected static void DeleteTempFiles(bool deleteAll)
        {
            LinkedList<TempFileInfo> toDelete = new LinkedList<TempFileInfo>();

            lock (allInstances)
            {
                // The keys are copied first because entries are removed inside the loop, which
                // enumerating the dictionary directly would not allow.
                List<string> unwantedTempFilePaths = new List<string>(allInstances.Keys);

                foreach (string tempFilePath in unwantedTempFilePaths)
                {
                    TempFileInfo tempFileInfo;

                    allInstances.TryGetValue(tempFilePath, out tempFileInfo);

                    EmbeddedAudioStore store = tempFileInfo.Owner.Target as EmbeddedAudioStore;

                    // With deleteAll false, only entries whose store has been collected are taken
                    // out.
                    if (store == null || deleteAll)
                    {
                        toDelete.AddLast(tempFileInfo);
                        allInstances.Remove(tempFilePath);
                    }
                }
            }

            // The file work runs after the lock is released, and the selected entries are already
            // gone from the table.
            DeleteTempFiles(toDelete);
        }

        protected static void DeleteTempFiles(IEnumerable<TempFileInfo> tempFiles)
        {
            // Files to recycle are gathered and passed to the platform in one call; the others are
            // deleted one by one, with errors ignored.
            LinkedList<string> recycleList = new LinkedList<string>();

            foreach (TempFileInfo tempFile in tempFiles)
            {
                if (!tempFile.SuppressDelete)
                {
                    if (tempFile.Recycle)
                    {
                        recycleList.AddLast(tempFile.FullPath);
                    }
                    else
                    {
                        try
                        {
                            File.Delete(tempFile.FullPath);
                        }
                        catch { }
                    }
                }
            }

            if (recycleList.Count > 0)
            {
                PlatformUtilsBase.SharedInstance.RecycleFiles(recycleList);
            }
        }






        /// <summary>
        /// Registers the new store under its temp path, replacing any existing entry for the same
        /// path.
        /// </summary>
        protected EmbeddedAudioStore(string name, string tempFilePath, AudioFormat format, Guid guid)
        {
            this.name = name;
            this.tempFileInfo = new TempFileInfo(this, tempFilePath);
            this.format = format;
            this.guid = guid;

            lock (allInstances)
            {
                allInstances[tempFilePath] = tempFileInfo;
            }
        }





        /// <summary>
        /// Per-file bookkeeping kept in the static table. The owner is held weakly, so registering
        /// a store does not keep it alive.
        /// </summary>
        protected class TempFileInfo
        {
            public TempFileInfo(EmbeddedAudioStore embeddedStore, string tempFilePath)
            {
                this.Owner = new WeakReference(embeddedStore);
                this.FullPath = tempFilePath;
                this.Recycle = false;
                this.SuppressDelete = false;
            }


            public WeakReference Owner { get; private set; }

            public string FullPath { get; private set; }

            public bool Recycle { get; set; }

            public bool SuppressDelete { get; set; }
        }

        /// <summary>
        /// Copy operation that fills a store's temp file from the source file when Start is called.
        /// </summary>
        class CreateWorkingCopyOp : CopyOperation
        {
            string srcFilePath;
            EmbeddedAudioStore embeddedStore;

            public CreateWorkingCopyOp(string srcFilePath, EmbeddedAudioStore embeddedStore) : base(embeddedStore)
            {
                this.srcFilePath = srcFilePath;
                this.embeddedStore = embeddedStore;

                embeddedStore.SetSourceFilePath(srcFilePath);
            }

            public override void Start()
            {
                // The progress text names the source file without its extension and is set before
                // the base copy begins.
                ProgressText = string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ProgCopyingFile, System.IO.Path.GetFileNameWithoutExtension(srcFilePath));

                base.Start();
            }

            protected override System.IO.Stream OpenInputStream()
            {
                return new FileStream(srcFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            }

            protected override System.IO.Stream OpenOutputStream()
            {
                // FileMode.Truncate opens an existing file and empties it, so the temp file must
                // already exist when the copy starts, or opening throws.
                return new FileStream(embeddedStore.TempFilePath, FileMode.Truncate, FileAccess.Write, FileShare.Read);
            }
        }
    }
}
