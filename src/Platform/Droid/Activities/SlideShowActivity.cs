/*
 * Base for slide show screens. Subclasses supply layout resource IDs, and each ID becomes one
 * fragment page in a ViewPager2 whose tab bullets a tab controller keeps in step. Taps reach the
 * activity as a fragment result under the key "slide-show-result", with the clicked tag stored
 * under "view-clicked". The listener maps that tag to closing the screen, opening the user guide,
 * or moving to the next page.
 */
using Android.Content.PM;
using Android.OS;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager2.Adapter;
using AndroidX.ViewPager2.Widget;
using AudioNote.Platform.Droid.Controls;
using AudioNote.Platform.Droid.Forms;
using Google.Android.Material.Tabs;
using System;
using System.Collections.Generic;


namespace AudioNote.Platform.Droid.Activities
{
    abstract class SlideShowActivity : AbstractActivity
    {
        /// <summary>
        /// Kept after OnCreate so that taps on a slide background can advance the page.
        /// </summary>
        private ViewPager2TabController tabController;

        /// <summary>
        /// Called once in OnCreate; the list's order and length give the page order and page count.
        /// </summary>
        protected abstract IList<int> GetSlideResourceIDs();

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.SlideShowActivityLayout);

            ViewPager2 viewPager = FindViewById<ViewPager2>(Resource.Id.intro_VP2_slides);
            viewPager.Adapter = new SlideShowAdapter(this, GetSlideResourceIDs());

            TabLayout tabLayout = FindViewById<TabLayout>(Resource.Id.intro_TAB_bullets);
            tabController = new ViewPager2TabController(viewPager, tabLayout);

            // Registered with this activity as the lifecycle owner, so AndroidX delivers results
            // only while the activity is at least started.
            SupportFragmentManager.SetFragmentResultListener("slide-show-result", this, new ResultListener(this));
        }

        protected void OnSlideShowResult(String btnTag)
        {
            // A tag that matches no branch, including null, is ignored.
            if (btnTag == "btn-ok")
            {
                Finish();
            }
            else if (btnTag == "btn-user-guide")
            {
                WebActivity.StartWebActivity(this, Resources.GetString(Resource.String.UserGuideActivity_TitleString),
                    Resources.GetString(Resource.String.URL_UserGuideHTMLPath));
            }
            else if (btnTag == "slide-bg")
            {
                tabController.NextPage();
            }
        }
        private class ResultListener : Java.Lang.Object, IFragmentResultListener
        {
            /// <summary>
            /// A weak reference keeps the Java-side listener from holding the activity alive; if
            /// the activity has been collected, the result is dropped.
            /// </summary>
            WeakReference<SlideShowActivity> weakOwner;

            public ResultListener(SlideShowActivity owner)
            {
                weakOwner = new WeakReference<SlideShowActivity>(owner);
            }

            public void OnFragmentResult(string requestKey, Bundle results)
            {
                if (weakOwner.TryGetTarget(out SlideShowActivity owner))
                {
                    String btnTag = results.GetString("view-clicked");
                    owner.OnSlideShowResult(btnTag);
                }
            }
        }

        private class SlideShowAdapter : FragmentStateAdapter
        {
            private IList<int> slideResourceIDs;

            public override int ItemCount => slideResourceIDs.Count;

            public SlideShowAdapter(FragmentActivity activity, IList<int> slideResourceIDs) : base(activity)
            {
                // Copied into a read-only list, so later changes to the subclass's list cannot
                // change the page count the pager already reports.
                this.slideResourceIDs = new List<int>(slideResourceIDs).AsReadOnly();
            }

            public override AndroidX.Fragment.App.Fragment CreateFragment(int index)
            {
                // Index runs from 0 to ItemCount - 1; each call builds a new fragment for that
                // slide's layout.
                return new SlideShowSlideFragment(slideResourceIDs[index]);
            }
        }
    }
}
