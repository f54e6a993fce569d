/*
 * Supplies Android locations and helpers for the shared platform layer. The constructor builds the
 * private, roaming, local, documents and temp directory paths and creates any that are missing. It
 * also posts or runs delegates on the main looper, normalises full paths to begin with a single
 * separator, and deletes files outright when asked to recycle them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Runtime.ExceptionServices;
using Android.App;
using Android.OS;
using AudioNote.Controller;
using AudioNote.Model;
using AudioNote.View;
using AudioNote.Util;
using AndroidRectF = Android.Graphics.RectF;
using AudioNote.Platform.Droid.View;
using AudioNote.Util.Logging;

namespace AudioNote.Platform.Droid.Util
{
    partial class PlatformUtils : PlatformUtilsBase
    {
        string m_privateAppDataDir;
        string m_roamingDataDirBase;
        string m_localDataDir;
        string m_documentsDir;

        public override float UIScale => AndroidUtils.DpPxScale;
        public override string TempDir => Application.Context.CacheDir.AbsolutePath;
        public override string DocumentsDir => m_documentsDir;
        public override string LocalDataDir => m_localDataDir;
        public override string RoamingDataDirBase => m_roamingDataDirBase;
        public override string PrivateTempDir => AndroidFileUtils.TempDirectoryPath;
        public override bool IsNetworkUser => false;
        public override string PrivateAppDataDir => m_privateAppDataDir;

        public PlatformUtils()
        {
            // Only the private data directory lives under the app's internal FilesDir; roaming,
            // local and documents all sit under AndroidFileUtils.RootStorageDirectoryPath.
            m_privateAppDataDir = Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, "Private");
            m_roamingDataDirBase = Path.Combine(AndroidFileUtils.RootStorageDirectoryPath, "Roaming");
            m_localDataDir = Path.Combine(AndroidFileUtils.RootStorageDirectoryPath, "Local");
            m_documentsDir = Path.Combine(AndroidFileUtils.RootStorageDirectoryPath, "Projects");

            // Create the documents folder if it doesn't exist
            if (!Directory.Exists(DocumentsDir))
            {
                // Directory.CreateDirectory also creates missing parent folders, so the order of
                // these checks does not matter.
                Directory.CreateDirectory(DocumentsDir);
            }

            // Create the local data folder if it doesn't exist
            if (!Directory.Exists(LocalDataDir))
            {
                Directory.CreateDirectory(LocalDataDir);
            }

            // Create the roaming data folder if it doesn't exist
            if (!Directory.Exists(RoamingDataDirBase))
            {
                Directory.CreateDirectory(RoamingDataDirBase);
            }

            // Create the private temp folder if it doesn't exist
            if (!Directory.Exists(PrivateTempDir))
            {
                Directory.CreateDirectory(PrivateTempDir);
            }

            // Create the private internal app-specific files dir if it doesn't exist
            if (!Directory.Exists(PrivateAppDataDir))
            {
                Directory.CreateDirectory(PrivateAppDataDir);
            }
        }

        public override void InvokeLater(Action<object> action, object data)
        {
            using (var handler = new Handler(Looper.MainLooper))
            {
                // Always queued, even when already on the main thread, so the action runs later
                // and this method returns at once.
                handler.Post(() => {
                    action(data);
                });
            }
        }

        public override bool InvokeOnMainThreadArrayArgs(Delegate invokeDelegate, out object result, object[] args)
        {
            // Already on the main thread, the delegate runs directly; posting and then waiting
            // here would block the very thread that has to run the posted work.
            if (Looper.MyLooper() == Looper.MainLooper)
            {
                result = invokeDelegate.DynamicInvoke(args);
            }
            else
            {
                object localResult = null;
                Exception localException = null;
                object lockObj = new object();
                bool workFinsihed = false;

                // The caller holds lockObj before posting, so the posted block cannot take it
                // until Monitor.Wait releases it; the loop then waits until workFinsihed is set,
                // which guards against wake-ups before the work is done.
                lock (lockObj)
                {
                    using (var handler = new Handler(Looper.MainLooper))
                    {
                        handler.Post(() =>
                        {
                            lock (lockObj)
                            {
                                try
                                {
                                    localResult = invokeDelegate.DynamicInvoke(args);
                                }
                                catch (Exception ex)
                                {
                                    localException = ex;
                                }
                                workFinsihed = true;

                                Monitor.Pulse(lockObj);
                            }
                        });
                    }
                    while (!workFinsihed)
                    {
                        Monitor.Wait(lockObj);
                    }
                    result = localResult;
                    if (localException != null)
                    {
                        // Rethrown on the calling thread with its original stack trace kept;
                        // result has already been assigned, so the out parameter is set either
                        // way.
                        ExceptionDispatchInfo.Capture(localException).Throw();
                    }
                }
            }
            return true;
        }

        public override string GetFullPath(string path)
        {
            string fullPath = System.IO.Path.GetFullPath(path);
            // Leading separators are collapsed to one; for example a resolved "//data/x" becomes
            // "data/x" and then "/data/x".
            fullPath = fullPath.TrimStart(System.IO.Path.DirectorySeparatorChar);
            fullPath = $"{Path.DirectorySeparatorChar}{fullPath}";
            return fullPath;
        }

        public override bool RecycleFiles(IEnumerable<string> files)
        {
            foreach (var filePath in files)
            {
                // Files are deleted permanently; a missing file raises no error, but any other
                // failure throws and leaves the remaining files untouched.
                File.Delete(filePath);
            }

            return true;
        }

        protected override void FlushFileStreamBuffers(FileStream fileStream)
        {
            // Writes buffered data through to the file without any extra platform-specific step.
            fileStream.Flush();
        }
    }
}
