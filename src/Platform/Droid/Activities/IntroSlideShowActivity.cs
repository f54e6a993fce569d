/*
 * Shows a three-slide introduction through the shared slide show behaviour; the array order below
 * sets the page order and the number of tab bullets.
 */
using Android.App;
using System.Collections.Generic;

namespace AudioNote.Platform.Droid.Activities
{
    [Activity(ParentActivity = typeof(MainActivity))]
    class IntroSlideShowActivity : SlideShowActivity
    {
        protected override IList<int> GetSlideResourceIDs()
        {
            return new int[] { Resource.Layout.SlidesIntro1Layout, Resource.Layout.SlidesIntro2Layout, Resource.Layout.SlidesIntro3Layout };
        }
    }
}
