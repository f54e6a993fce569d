/*
 * Gives the app one platform helper object, created once as a MobilePlatformUtils instance and
 * reached through SharedInstance. Platform-specific work is left abstract: alerts, camera and
 * photo checks, free storage and progressive operations. Text helpers for log export, elapsed time
 * and section labels are implemented here, using Log.SharedInstance, BuildInfo and LocStrings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android;
using Android.Content;
using Android.Media;
using AudioNote.Forms;
using Android.Util;
using Android.OS;
using Android.Graphics;
using Java.IO;
using AudioNote.Droid;

using File = System.IO.File;
using Android.Content.PM;
using Android.Runtime;
using Android.App;
using Java.Security;
using System.Diagnostics.CodeAnalysis;
using Android.Widget;
using System.IO;

using URI = System.Uri;
using AudioNote.Platform.Droid.Util;
using AudioNote.Properties;

namespace AudioNote.Util
{
    internal abstract class MobilePlatformUtilsBase
    {
        /// <summary>
        /// The instance is created eagerly when the type is first used, so every SharedInstance
        /// call returns this same object.
        /// </summary>
        private static MobilePlatformUtilsBase m_sharedInstance = new MobilePlatformUtils();

        /// <summary>
        /// Return the shared instance
        /// </summary>
        /// <value>The shared instance.</value>
        public static MobilePlatformUtilsBase SharedInstance
        {
            get
            {
                return m_sharedInstance;
            }
        }

        /// <summary>
        /// The values are 0, 1 and 2 in the order Negative, Neutral, Positive, and ShowAlert's
        /// result uses them.
        /// </summary>
        public enum AlertButtonIndexes
        {
            Negative = 0,
            Neutral,
            Positive
        }

        public abstract Task<AlertButtonIndexes> ShowAlert(IWindow window, string title, string message, string negativeBtnText, string positiveBtnText = null, string neutralBtnText = null);

        public abstract bool IsCameraAvailable();

        public abstract bool IsPhotosLibraryAvailable();

        public string BuildLogDataString()
        {
            StringBuilder sb = new StringBuilder();

            LinkedList<string> logFilePathsInReverseOrder = new LinkedList<string>();
            // Probes indexes 0, 1, 2 and so on until the first path with no file, so any files
            // after a missing index are never read.
            for (int i = 0; i < Int32.MaxValue; i++)
            {
                string logFilePath = Log.SharedInstance.GetLogFilePath(i);
                if (!File.Exists(logFilePath))
                {
                    break;
                }
                // AddFirst reverses the probe order: with files 0, 1 and 2 present, the output
                // holds file 2, then 1, then 0.
                logFilePathsInReverseOrder.AddFirst(logFilePath);
            }

            sb.AppendLine("Revision: " + BuildInfo.Revision);

            foreach (string logFilePath in logFilePathsInReverseOrder)
            {
                try
                {
                    sb.Append(File.ReadAllText(logFilePath));
                }
                catch (Exception ex)
                {
                    // A read failure does not abort the export; a marker line naming the file and
                    // the error takes that file's place.
                    sb.AppendLine();
                    sb.AppendLine("<could not read log file " + logFilePath + ": " + ex.Message + ">");
                }
            }

            return sb.ToString();
        }

        public string FormatTimeForDisplay(int seconds)
        {
            TimeSpan t = TimeSpan.FromSeconds( seconds );

            // Hours are unpadded, and minutes and seconds have two digits, so 3725 seconds gives
            // 1:02:05.
            string answer = string.Format("{0:D}:{1:D2}:{2:D2}",
                            t.Hours,
                            t.Minutes,
                            t.Seconds);

            return answer;
        }

        public string FormatSectionNumberForDisplay(int section)
        {
            // The number goes through the localized format string, so the surrounding wording
            // comes from the resources.
            return string.Format(LocStrings.SectionNumberFormatString, section);
        }
        public abstract ulong GetUserStorageAvailable();

        public abstract void RunProgressiveOperation(IWindow window, IProgressiveOperation operation, Action<OperationCompletedEventArgs> completionHandler);
    }

}
