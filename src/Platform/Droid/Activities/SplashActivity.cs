/*
 * Picks the first real screen from the licence state. It opens MainActivity when a new
 * ActivationController has a licence store reporting CoreValid, and opens LoginActivity otherwise,
 * including when LicenceStore is null. NoHistory keeps this activity off the back stack.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.Media.Audiofx;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using AudioNote.Controller;
using Selletor.Licensing.Client.Common;

namespace AudioNote.Platform.Droid.Activities
{
    /// <summary>
    /// Activity that starts when the app loads and switches to the appropriate
    /// start activity.
    /// </summary>
    [Activity(
        Label = "@string/appName",
        MainLauncher = true,
        NoHistory = true,
        ResizeableActivity = false,
        Theme = "@style/SplashTheme")]
    internal class SplashActivity : AbstractActivity
    {
        protected override void OnCreate(Bundle? bundle)
        {
            base.OnCreate(bundle);

            ActivationController licenceController = new ActivationController();

            // Start the appropriate activity.
            if (licenceController.LicenceStore != null && licenceController.LicenceStore.CoreValid)
                StartActivity(typeof(MainActivity));
            else
                StartActivity(typeof(LoginActivity));
        }
    }
}
