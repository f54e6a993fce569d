/*
 * Shows one slide of a slide show from a layout resource and turns clicks into fragment results
 * for the parent fragment manager. A tagged button sends its own tag, and a click on the slide
 * itself sends the slide background tag. The layout ID is kept in the saved state, so a recreated
 * fragment, built through the parameterless constructor, inflates the same layout. Click handlers
 * are attached in OnViewCreated and removed in OnDestroyView.
 */
using AndroidX.Fragment.App;
using Android.Views;
using Android.OS;
using System;

namespace AudioNote.Platform.Droid.Forms
{
    using View = Android.Views.View;

    class SlideShowSlideFragment : Fragment
    {
        /// <summary>
        /// Tags that slide layouts set on their buttons; the same strings are the values sent in
        /// the result.
        /// </summary>
        public const string VIEW_TAG_OK = "btn-ok";
        public const string VIEW_TAG_USER_GUIDE = "btn-user-guide";
        public const string VIEW_TAG_SLIDE_BG = "slide-bg";
        /// <summary>
        /// Listeners register for this request key and read the clicked tag from the bundle under
        /// BUNDLE_KEY_VIEW_CLICKED.
        /// </summary>
        public const string REQ_KEY_SLIDESHOW_RESULT = "slide-show-result";
        public const string BUNDLE_KEY_VIEW_CLICKED = "view-clicked";

        const string BUNDLE_KEY_RESOURCE_ID = "resourceID";
        private int layoutResourceID;

        /// <summary>
        /// Only views carrying these tags get button handlers.
        /// </summary>
        static readonly string[] ALL_BTN_TAGS = new string [] { 
            VIEW_TAG_OK,
            VIEW_TAG_USER_GUIDE,
        };

        public SlideShowSlideFragment()
            : base()
        {
        }

        public SlideShowSlideFragment(int layoutResourceID)
            : this()
        {
            this.layoutResourceID = layoutResourceID;
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            // Without this, a fragment rebuilt by the system would have a layout ID of zero.
            outState.PutInt(BUNDLE_KEY_RESOURCE_ID, layoutResourceID);
            base.OnSaveInstanceState(outState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (savedInstanceState != null)
            {
                // Restores the ID before inflation; on first creation the value from the
                // constructor is used.
                layoutResourceID = savedInstanceState.GetInt(BUNDLE_KEY_RESOURCE_ID);
            }

            View view = inflater.Inflate(layoutResourceID, container, false);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            AddButtonEventHandlers(view);

            // Make everything clickable to advance to the next slide (except buttons and links.)
            // Link are clicked and then the slide show is dismissed.
            view.Click += slide_Click;
        }


        public override void OnDestroyView()
        {
            // Runs before the base call, while View is still set, and searches that same view
            // again to detach the button handlers.
            this.View.Click -= slide_Click;
            RemoveButtonEventHandlers();
            base.OnDestroyView();
        }

        void AddButtonEventHandlers(View rootView)
        {
            foreach (string tag in ALL_BTN_TAGS)
            {
                View btn = rootView.FindViewWithTag(tag);
                // A layout may omit any of the buttons, and missing ones are skipped.
                if (btn != null)
                {
                    btn.Click += btn_Click;
                }
            }
        }

        void RemoveButtonEventHandlers()
        {
            foreach (string tag in ALL_BTN_TAGS)
            {
                View btn = this.View.FindViewWithTag(tag);
                if (btn != null)
                {
                    btn.Click -= btn_Click;
                }
            }
        }

        void PostViewClicked(string tag)
        {
            var bundle = new Bundle();
            bundle.PutString(BUNDLE_KEY_VIEW_CLICKED, tag);
            // Setting a result under the shared request key passes the bundle to the listener
            // registered for that key.
            ParentFragmentManager?.SetFragmentResult(REQ_KEY_SLIDESHOW_RESULT, bundle);
        }

        void btn_Click(object sender, EventArgs e)
        {
            // The clicked view's tag, one of ALL_BTN_TAGS, becomes the result value.
            string tag = (sender as View)?.Tag.ToString();
            PostViewClicked(tag);
        }

        void slide_Click(object sender, EventArgs e)
        {
            PostViewClicked(VIEW_TAG_SLIDE_BG);
        }
    }
}
