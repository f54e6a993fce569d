/*
 * Android implementations of platform checks and UI helpers. Camera and photo-picker availability
 * come from package manager intent queries, which go through a helper that picks the overload for
 * the running API level. Free space is measured on the app's local data directory. Alerts resolve
 * a task with the pressed button, and progress dialogs follow a long-running operation. The dialog
 * methods expect the window to be an Android activity, and they post every dialog update and
 * completion callback to the main looper.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AudioNote.Forms;
using AudioNote.Platform.Droid.Forms;
using AudioNote.Util;

namespace AudioNote.Platform.Droid.Util
{
    internal class MobilePlatformUtils : MobilePlatformUtilsBase
    {
        public MobilePlatformUtils()
        {
        }


        public override bool IsCameraAvailable()
        {
            var pm = Android.App.Application.Context.PackageManager;
            // Requires a rear or front camera and at least one activity that resolves an
            // image-capture intent as a default handler, so the hardware alone is not enough.
            if (pm.HasSystemFeature(PackageManager.FeatureCamera)
                || pm.HasSystemFeature(PackageManager.FeatureCameraFront))
            {
                var intent = new Intent(MediaStore.ActionImageCapture);
                var list = QueryIntentActivities(pm, intent, PackageInfoFlags.MatchDefaultOnly);
                return list != null && (list.Count > 0);
            }

            return false;
        }

        public override bool IsPhotosLibraryAvailable()
        {
            Intent intent = new Intent(Intent.ActionPick);
            intent.SetType("image/*");
            PackageManager pacman = Android.App.Application.Context.PackageManager;
            // True when any installed activity answers a pick intent for image MIME types.
            var list  = QueryIntentActivities(pacman, intent, PackageInfoFlags.Activities);
            
            
            if (list.Count > 0)
                return true;

            return false;
        }

        public override ulong GetUserStorageAvailable()
        {
            StatFs fs = new StatFs(PlatformUtilsBase.SharedInstance.LocalDataDir);
            // Free bytes on the file system holding the local data directory, as available blocks
            // times block size: 1,000 blocks of 4,096 bytes gives 4,096,000.
            return (ulong)(fs.AvailableBlocksLong * fs.BlockSizeLong);
        }

        public override Task<AlertButtonIndexes> ShowAlert(IWindow window, string title, string message,
            string negativeBtnText, string positiveBtnText = null, string neutralBtnText = null)
        {
            // Support Fragment Window only
            if (window == null)
            {
                // With no window there is nowhere to show the dialog, so the call is logged and
                // answered at once as if the negative button were pressed.
                Log.SharedInstance.LogException(Log.Severity.WARNING, new ArgumentNullException(nameof(window)));
                return Task.FromResult(AlertButtonIndexes.Negative);
            }

            TaskCompletionSource<AlertButtonIndexes> tcs = new TaskCompletionSource<AlertButtonIndexes>();
            AlertMessageFragment alert = AlertMessageFragment.NewInstance(title, message, negativeBtnText,
                positiveBtnText, neutralBtnText);

            // Find the button indexes
            int positiveBtnIndex = 0; // 0 is always negative
            int neutralBtnIndex = 0; // 0 is invalid and easily tested
            if (positiveBtnText != null)
            {
                positiveBtnIndex = 1;
            }
            if (neutralBtnText != null)
            {
                // Neutral comes after positive when both exist. With both texts, positive is 1 and
                // neutral is 2. With only a neutral text, neutral is 1. An absent button keeps
                // index 0, which the negative check claims first, so that button can never be
                // matched.
                neutralBtnIndex = 1 + positiveBtnIndex;
            }
            
            // Set the event based upon the button index
            EventHandler<DialogClickEventArgs> onButtonPressed = null;
            onButtonPressed = (sender, e) =>
            {
                AlertMessageFragment alert = (AlertMessageFragment)sender;
                // Unsubscribing first means a second press cannot reach SetResult again, which
                // would throw because the task is already complete.
                alert.ButtonPressed -= onButtonPressed;
                alert.Dismiss();
                 
                if (e.Which == 0)
                {
                    tcs.SetResult(AlertButtonIndexes.Negative);
                    return;
                }

                if (e.Which == neutralBtnIndex)
                {
                    tcs.SetResult(AlertButtonIndexes.Neutral);
                    return;
                }

                if (e.Which == positiveBtnIndex)
                {
                    tcs.SetResult(AlertButtonIndexes.Positive);
                    return;
                }
            };

            alert.ButtonPressed += onButtonPressed;

            // Show in current dialogs
            AppCompatActivity aca = (AppCompatActivity) window;
            // The window must be an AppCompatActivity or this cast fails; the title is also used
            // as the fragment tag.
            alert.Show(aca.SupportFragmentManager, title);

            return tcs.Task;
        }


        public override void RunProgressiveOperation(IWindow window, IProgressiveOperation operation, Action<OperationCompletedEventArgs> completionHandler)
        {
            EventHandler onProgressUpdated = null;
            EventHandler onCancelled = null;
            ProgressDialog pd = null;

            // Create and show the progress dialog
            if (window != null)
            {
                Android.App.Activity activity = (Android.App.Activity) window;
                string title = activity.Resources.GetString(Resource.String.generic_working);
                // Block the window with a progress dialog
                pd = ProgressDialog.Show(activity, title, operation.ProgressText);
                pd.Max = 100;

                // Call the update code on the main UI thread upon event
                onProgressUpdated = (sender, e) =>
                {
                    // Progress events may arrive on any thread, so the dialog is updated through
                    // the main looper. A progress of 0.42 becomes 42 out of the dialog's maximum
                    // of 100.
                    Handler uiThreadHandler = new Handler(Looper.MainLooper);
                    uiThreadHandler.Post(() =>
                    {
                        IProgressiveOperation currentOp = (IProgressiveOperation) sender;
                        pd.Progress = (int) (currentOp.Progress * 100);
                        pd.SetMessage(currentOp.ProgressText);
                    });
                };
                operation.ProgressUpdated += onProgressUpdated;

                // Handle cancel event from dialog
                onCancelled = (sender, e) =>
                {
                    Handler uiThreadHandler = new Handler(Looper.MainLooper);
                    uiThreadHandler.Post(() =>
                    {
                        pd.CancelEvent -= onCancelled;
                    });
                    // Cancel is requested at once on the calling thread, while removing the
                    // handler waits for the UI thread.
                    operation.Cancel();
                };
                pd.CancelEvent += onCancelled;
            }
            
            // Updating function to remove all event listeners when completed
            EventHandler<OperationCompletedEventArgs> onFinished = null;
            onFinished = (sender, e) =>
            {
                IProgressiveOperation currentOp = (IProgressiveOperation) sender;

                // Remove event handlers
                currentOp.ProgressUpdated -= onProgressUpdated;
                // Detaches both operation handlers so that, once finished, the operation keeps no
                // reference to this dialog's closures.
                currentOp.Finished -= onFinished;

                // Run the UI thread updater
                if (pd != null)
                {
                    Handler uiThreadHandler = new Handler(Looper.MainLooper);
                    uiThreadHandler.Post(() =>
                    {
                        pd.Dismiss();
                    });
                }
                
                // Both posts go to the main looper in order, so the dialog is dismissed before the
                // completion handler runs with the finish arguments.
                if (completionHandler != null)
                {
                    Handler uiThreadHandler = new Handler(Looper.MainLooper);
                    uiThreadHandler.Post(() =>
                    {
                        completionHandler.Invoke(e);
                    });
                }
            };

            // Set finished handler and run the process
            operation.Finished += onFinished;    
            // Finished is subscribed before Start, so a completion raised during Start is still
            // caught.
            operation.Start();

        }

        private static IList<ResolveInfo> QueryIntentActivities(PackageManager pacman, Intent intent,
            PackageInfoFlags flags)
        {
            IList<ResolveInfo> list;

            // Before API 33 the flags go to the int-based overload. From API 33 on, they are
            // wrapped with ResolveInfoFlags.Of for the newer overload.
            if ((int) Build.VERSION.SdkInt < (int)BuildVersionCodes.Tiramisu)
            {
                list = pacman.QueryIntentActivities(intent, flags);
            }
            else
            {
                list = pacman.QueryIntentActivities(intent, PackageManager.ResolveInfoFlags.Of((long) flags));
            }

            return list;
        }
    }
}
