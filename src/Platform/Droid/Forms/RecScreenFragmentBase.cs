/*
 * Fragment base class that raises a ViewCreated event once the fragment's view exists, so owners
 * can reach the view without subclassing it. Subclasses can also raise the event themselves
 * through OnViewCreatedEvent.
 */
using AndroidX.Fragment.App;
using Android.Views;
using Android.OS;
using System;

namespace AudioNote.Platform.Droid.Forms
{
    using View = Android.Views.View;

    abstract class RecScreenFragmentBase : Fragment
    {
        public event EventHandler ViewCreated;

        protected RecScreenFragmentBase() : base()
        {

        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Raised after the base call, once the view is fully created.
            OnViewCreatedEvent (new EventArgs ());
        }

        protected void OnViewCreatedEvent (EventArgs e)
        {
            if (ViewCreated != null) {
                ViewCreated (this, e);
            }
        }
    }
}
