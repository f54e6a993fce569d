/*
 * Supplies the Android versions of the shared platform utilities for folders, temporary
 * directories, alerts and opening things outside the app. Every application folder resolves to the
 * app's private files folder, so the tutorial, guided tour and demo files are looked up there.
 * URLs and files are passed as view intents to whichever app handles them.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using AudioNote.Util;
using AudioNote.Util.Logging;

namespace AudioNote.Platform.Droid.Util
{
    /// <summary>
    /// The members of <see cref="PlatformUtilsBase"/> that name desktop features: on Android the app's folder stands
    /// for the application folders, and files and web pages are opened by the apps that view them.
    /// </summary>
    partial class PlatformUtils
    {
        public override IUsageLogger UsageLogger => null;

        public override string CreateTempDir(string baseDir, string prefixString)
        {
            // The folder's name comes from GenerateTempName with no suffix, and CreateDirectory
            // does not fail if the folder already exists.
            string path = Path.Combine(baseDir, GenerateTempName(prefixString, string.Empty));
            Directory.CreateDirectory(path);
            return path;
        }

        public override string GetApplicationDir()
        {
            return Application.Context.FilesDir.AbsolutePath;
        }

        public override string GetApplicationCommonDir()
        {
            return GetApplicationDir();
        }

        public override string GetTutorialFilePath()
        {
            return Path.Combine(GetApplicationDir(), "Tutorial.ran");
        }

        public override string GetGuidedTourRANFilePath()
        {
            return Path.Combine(GetApplicationDir(), "GuidedTour.ran");
        }

        public override string GetDemoFilesSrcDir()
        {
            return Path.Combine(GetApplicationDir(), "Demo Files");
        }

        public override void Beep()
        {
        }

        public override void RequestUserAttention()
        {
        }

        public override string ReadPassword(string prompt)
        {
            throw new NotSupportedException();
        }

        public override void ExitApplication()
        {
            // Ends the whole process with exit code 0, not just the current activity.
            Environment.Exit(0);
        }

        public override void OpenURL(Uri url)
        {
            Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url.ToString()));
            // The application context is not an activity, so Android needs NewTask to start
            // another app's activity from it.
            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }

        public override void OpenFile(string filePath)
        {
            Context context = Application.Context;
            Intent intent = new Intent(Intent.ActionView, AndroidFileUtils.GetContentUri(new Java.IO.File(filePath), context));
            // GrantReadUriPermission lets the viewing app read the content URI for this intent
            // only.
            intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.GrantReadUriPermission);
            context.StartActivity(intent);
        }
    }
}
