/*
 * Shows a four-slide help slide show through the shared slide show behaviour and keeps the screen
 * in portrait; Up navigation leads back to the main activity.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using System.Collections.Generic;

namespace AudioNote.Platform.Droid.Activities
{
    [Activity(ParentActivity = typeof(MainActivity))]
    class HelpSlideShowActivity : SlideShowActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            RequestedOrientation = ScreenOrientation.Portrait;
        }

        protected override IList<int> GetSlideResourceIDs()
        {
            // The array order sets the page order and the number of tab bullets.
            return new int[] { Resource.Layout.SlidesHelp1Layout, Resource.Layout.SlidesHelp2Layout, Resource.Layout.SlidesHelp3Layout, Resource.Layout.SlidesHelp4Layout };
        }
    }
}
