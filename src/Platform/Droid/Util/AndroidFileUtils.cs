using System.Threading.Tasks;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Provider;
using AndroidX.Core.Content;

using AudioNote.Util;
using Java.IO;
using Path = System.IO.Path;

namespace AudioNote.Platform.Droid.Util
{
    /// <summary>
    /// Paths, file names and content URIs for temporary files, sharing, and the public picture
    /// gallery.
    /// </summary>
    internal static class AndroidFileUtils
    {
        private static string m_sharedPicturesDirPath;
        private static string m_rootStorageDirectoryPath;

        static AndroidFileUtils()
        {
            // The app-specific external files directory; it needs no storage permission and is
            // removed with the app.
            m_rootStorageDirectoryPath = Android.App.Application.Context.GetExternalFilesDir(null).AbsolutePath;
            // Created once, on first use of the class; CreateDirectory does nothing if the
            // directory already exists.
            System.IO.Directory.CreateDirectory(TempDirectoryPath);
            System.IO.Directory.CreateDirectory(TempImagesDirectoryPath);
        }

        public static string RootStorageDirectoryPath
        {
            get { return m_rootStorageDirectoryPath; }
        }
        
        public static string TempDirectoryPath
        {
            get { return Path.Combine(m_rootStorageDirectoryPath, "Temp"); }
        }

        public static string TempImagesDirectoryPath
        {
            get { return Path.Combine(TempDirectoryPath, "Images"); }
        }
        
        public static Uri GetContentUri(File file, Context context)
        {
            string authority = context.Resources.GetString(Resource.String.FILE_PROVIDER_AUTHORITY);
            // The authority must match the FileProvider declared for the app, and the file must
            // lie under one of its configured paths.
            return FileProvider.GetUriForFile(context, authority, file);
        }

        public static string GenerateTempFilename(string extension, Context context)
        {
            // "jpg" and ".jpg" both give a single dot, for example "<app_name> <guid>.jpg"; the
            // GUID keeps names unique.
            string dot = extension.StartsWith(".") ? "" : ".";
            return $"{context.Resources.GetString(Resource.String.app_name)} {System.Guid.NewGuid()}{dot}{extension}";
        }

        public static Uri GenerateTempImageUri(Context context)
        {
            return GenerateFileUri(context, ".jpg", TempImagesDirectoryPath);
        }
        
        public static async Task CopyFileAsync(Uri source, Uri destination, Context context)
        {
            using (System.IO.Stream inStream = context.ContentResolver.OpenInputStream(source))
            {
                using (System.IO.Stream outStream = context.ContentResolver.OpenOutputStream(destination))
                {
                    // The copy runs on a pool thread; the streams are disposed only after it
                    // completes.
                    await Task.Run(() => inStream.CopyTo(outStream));
				}
			}
		}
        
        public static async Task AddImageToPublicImageGallery(Uri uri, Context context)
        {
            using (Uri? publicUri = GeneratePublicImageUri(context))
            {
                await CopyFileAsync(uri, publicUri, context);

                // Up to API 28 the media scanner is told about the file; from API 29 the
                // MediaStore entry is published instead.
                if ((int) Build.VERSION.SdkInt <= (int)BuildVersionCodes.P)
                {
                    // Legacy behaviour for added files to be messaged as file changed to media provider
                    Intent mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
                    // m_sharedPicturesDirPath was set by GeneratePublicImageUri earlier in this
                    // call, and the URI's last segment is the generated file name.
                    mediaScanIntent.SetData(Uri.FromFile(new File(m_sharedPicturesDirPath, publicUri.LastPathSegment)));
                    context.SendBroadcast(mediaScanIntent);
                }
                else
                {
                    // New behaviour for API 29+
                    using (ContentValues values = new ContentValues())
                    {
                        // Clearing IsPending, after the copy has finished, makes the entry visible
                        // to other apps.
                        values.Put(MediaStore.MediaColumns.IsPending, 0);
                        context.ContentResolver.Update(publicUri, values, null, null);
                    }
                }
            }
        }

        public static Intent CreateShareIntent(string filePath, Context context)
        {
            Intent intent = new Intent(Intent.ActionSend);
            intent.SetType("application/octet-stream");
            // The read grant reaches the receiving app through the ClipData as well as through
            // EXTRA_STREAM.
            intent.SetFlags(ActivityFlags.GrantReadUriPermission);

            using (File file = new File(filePath))
            {
                using (Uri uri = GetContentUri(file, context))
                {
                    ClipData.Item item = new ClipData.Item(uri);
                    intent.ClipData = new ClipData("Selletor Link recording", new string[] { "application/octet-stream" }, item);

                    intent.PutExtra(Intent.ExtraStream, uri);
                }
            }

            return intent;
        }
        
        
        private static string GetAppName()
        {
            return Android.App.Application.Context.Resources.GetString(Resource.String.app_name);
        }

		/// <summary>
		/// Public image storage before API version 29. Do not use after API 29
		/// </summary>
		[System.Obsolete("This method is retained to support API levels < 26")]
		private static void CreateLegacyPublicPicturesDirectory()
        {
            string appName = GetAppName();
            Java.IO.File picturesLocation = Environment.GetExternalStoragePublicDirectory(Environment.DirectoryPictures);
            m_sharedPicturesDirPath = Path.Combine(picturesLocation.Path, appName);
            global::System.IO.Directory.CreateDirectory(m_sharedPicturesDirPath);
        }

        private static Uri GeneratePublicImageUriQ(Context context)
        {
            string filename = GenerateTempFilename(".jpg", context);
            using (var newFileValues = new ContentValues())
            {
                newFileValues.Put(MediaStore.MediaColumns.DisplayName, filename);
                newFileValues.Put(MediaStore.MediaColumns.MimeType, "image/jpeg");
                // The relative path is Pictures/<app name> inside shared storage.
                string RelativeLocation = Path.Combine(Environment.DirectoryPictures, GetAppName());
                newFileValues.Put(MediaStore.MediaColumns.RelativePath, RelativeLocation);
                // Stays hidden from other apps until AddImageToPublicImageGallery clears the flag
                // after copying.
                newFileValues.Put(MediaStore.MediaColumns.IsPending, 1);
                return context.ContentResolver.Insert(MediaStore.Images.Media.ExternalContentUri, newFileValues);
            }
        }

        /// <summary>
        /// Only builds the URI; no file is created on disk.
        /// </summary>
        private static Uri GenerateFileUri(Context context, string extension, string path)
        {
            string filename = GenerateTempFilename(extension, context);
            File file = new File(path, filename); 
            return GetContentUri(file, context);
        }

        /// <summary>
        /// Generates a URL to a temporary file that can be shared to others
        /// 
        /// We are not using the Xamarin Essentials File extension here because it Shares via content provider with
        /// the files being stored in the Application Cache with a content provider URI
        /// that did not work for WhatsApp and Messenger. It would show as expired on upload.
        /// Their application gained permission to the file but only for the sender application based on the 
        /// Intent/URI and so it would not open. Yeah ... not very intuitive.
        /// 
        /// We are going to share them via a Pictures directory path that is picked up by Android Accounts and passed
        /// on correctly. This will reduce further hassle with alternate dependencies transferring the URI and just 
        /// seems to be nicer all around.
        /// </summary>
        /// <returns>URL for Android to use in the share intent</returns>
        private static Uri GeneratePublicImageUri(Context context)
        {
            if ((int) Build.VERSION.SdkInt <= (int)BuildVersionCodes.P)
            {
                // The legacy directory is created once per process, on first need.
                if (string.IsNullOrEmpty(m_sharedPicturesDirPath))
                {
                    // Create directory
                    CreateLegacyPublicPicturesDirectory();
                }

                // Use content provider calls because FileProvider doesn't have access to the external directories
                return GenerateFileUri(context, ".jpg", m_sharedPicturesDirPath);
            }
            else
            {
                // Use MediaStore to store the file using content content provider, generate it's URI and then update
                // the file original file with that URI
                return GeneratePublicImageUriQ(context);
            }
        }
    }
}
