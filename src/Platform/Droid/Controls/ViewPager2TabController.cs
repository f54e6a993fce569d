/*
 * Keeps a TabLayout's tab count and selection in step with a ViewPager2, and raises PageChanged
 * each time the pager selects a page. Tapping a tab moves the pager, and each page change re-syncs
 * the tabs, so each control drives the other. Dispose drops both references, after which page
 * changes do nothing.
 */
#nullable enable
namespace AudioNote.Platform.Droid.Controls
{
    using System;

    using AndroidX.ViewPager2.Widget;
    using Google.Android.Material.Tabs;

    internal class ViewPager2TabController : IDisposable
    {
        private ViewPager2? viewPager;
        private TabLayout? tabLayout;

        public event EventHandler? PageChanged;

        public ViewPager2TabController(ViewPager2 viewPager, TabLayout tabLayout)
        {
            this.viewPager = viewPager;
            this.tabLayout = tabLayout;

            // Both handlers reach the controller through a weak reference, so the pager and tab
            // layout registrations do not keep it alive.
            var weakOwner = new WeakReference<ViewPager2TabController>(this);
            this.viewPager.RegisterOnPageChangeCallback((page) =>
            {
                if (weakOwner.TryGetTarget(out var owner))
                {
                    owner.HandlePageChanged(page);
                }
            });
            this.tabLayout.TabSelected += (sender, e) =>
            {
                if (weakOwner.TryGetTarget(out var owner) && owner.viewPager != null)
                {
                    // Setting CurrentItem fires the page callback, which reselects the same tab
                    // through UpdateTabLayout.
                    owner.viewPager.CurrentItem = (sender as TabLayout)!.SelectedTabPosition;
                }
            };

            UpdateTabLayout();
        }

        /// <summary>
        /// Does nothing on the last page; otherwise it scrolls to the next page with animation.
        /// </summary>
        public void NextPage()
        {
            var nextPageIndex = this.viewPager!.CurrentItem + 1;
            if (nextPageIndex < this.viewPager.Adapter!.ItemCount)
            {
                this.viewPager.SetCurrentItem(nextPageIndex, true);
            }
        }

        public void Dispose()
        {
            this.viewPager = null;
            this.tabLayout = null;
        }

        protected void OnPageChanged(EventArgs e)
        {
            this.PageChanged?.Invoke(this, e);
        }

        private void UpdateTabLayout()
        {
            // Tabs are appended or removed from the end until the count matches the adapter's page
            // count. For example, 3 pages and 5 tabs removes the tabs at indices 4 and 3. The tab
            // at the pager's current index is then selected.
            var pageCount = this.viewPager!.Adapter!.ItemCount;

            while (this.tabLayout!.TabCount < pageCount)
            {
                this.tabLayout.AddTab(this.tabLayout.NewTab());
            }

            while (this.tabLayout.TabCount > pageCount)
            {
                this.tabLayout.RemoveTabAt(this.tabLayout.TabCount - 1);
            }

            this.tabLayout.SelectTab(this.tabLayout.GetTabAt(this.viewPager!.CurrentItem));
        }

        private void HandlePageChanged(int page)
        {
            // After Dispose, both fields are null, so callbacks that still arrive stop here.
            if (this.viewPager == null || this.tabLayout == null)
            {
                return;
            }

            UpdateTabLayout();
            OnPageChanged(new EventArgs());
        }
    }
}
