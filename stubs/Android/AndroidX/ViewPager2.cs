// Stand-in for AndroidX's androidx.viewpager2, androidx.swiperefreshlayout and androidx.coordinatorlayout (Xamarin binding): a pager that asks its adapter for every page and tells callbacks which page is selected; pull-to-refresh; a coordinating frame.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;

namespace AndroidX.ViewPager2.Widget
{
	/// <summary>Holds one page per adapter item (as a RecyclerView does); the current item is the page shown.</summary>
	public sealed class ViewPager2 : ViewGroup
	{
		private readonly RecyclerView.Widget.RecyclerView m_pages;
		private readonly List<OnPageChangeCallback> m_callbacks = new List<OnPageChangeCallback>();
		private int m_current;
		private RecyclerView.Widget.RecyclerView.Adapter m_adapter;
		private bool m_pagesPending;

		public ViewPager2(Context context) : this(context, null)
		{
		}

		public ViewPager2(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			m_pages = new RecyclerView.Widget.RecyclerView(context);
			m_pages.SetLayoutManager(new LinearLayoutManager(context, LinearLayoutManager.Horizontal, false));
			AddView(m_pages, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
		}

		public RecyclerView.Widget.RecyclerView.Adapter Adapter
		{
			get => m_adapter;
			set
			{
				m_adapter = value;
				m_pagesPending = true;
				m_pages.SetAdapter(null);
				m_current = 0;
				RequestLayout();
				if (value != null && value.ItemCount > 0)
					Selected(0);
			}
		}

		/// <summary>As ViewPager2's RecyclerView does, the pages (and their fragments) are made in the layout pass, so an activity that sets the adapter in OnCreate finishes OnCreate first.</summary>
		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			if (m_pagesPending)
			{
				m_pagesPending = false;
				m_pages.SetAdapter(m_adapter);
				m_pages.ScrollToPosition(m_current);
			}
			base.OnLayout(changed, l, t, r, b);
		}

		public int CurrentItem
		{
			get => m_current;
			set => SetCurrentItem(value, true);
		}

		public int OffscreenPageLimit { get; set; } = -1;

		public bool UserInputEnabled { get; set; } = true;

		public int Orientation { get; set; }

		public void SetCurrentItem(int item, bool smoothScroll)
		{
			int count = Adapter?.ItemCount ?? 0;
			if (count == 0)
				return;
			item = Math.Max(0, Math.Min(count - 1, item));
			if (item == m_current)
				return;
			m_current = item;
			Selected(item);
		}

		private void Selected(int item)
		{
			m_pages.ScrollToPosition(item);
			foreach (OnPageChangeCallback c in m_callbacks.ToArray())
				c.OnPageSelected(item);
		}

		public void RegisterOnPageChangeCallback(OnPageChangeCallback callback) => m_callbacks.Add(callback);

		public void UnregisterOnPageChangeCallback(OnPageChangeCallback callback) => m_callbacks.Remove(callback);

		/// <summary>The view of the page at a position.</summary>
		public View GetPage(int position) => m_pages.FindViewHolderForAdapterPosition(position)?.ItemView;

		public abstract class OnPageChangeCallback : Java.Lang.Object
		{
			public virtual void OnPageSelected(int position)
			{
			}

			public virtual void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
			{
			}

			public virtual void OnPageScrollStateChanged(int state)
			{
			}
		}
	}
}

namespace AndroidX.ViewPager2.Adapter
{
	/// <summary>Pages that are fragments: each page is a container into which the fragment for its position is added.</summary>
	public abstract class FragmentStateAdapter : RecyclerView.Widget.RecyclerView.Adapter
	{
		private readonly FragmentManager m_fragments;

		protected FragmentStateAdapter(FragmentActivity fragmentActivity)
		{
			m_fragments = fragmentActivity.SupportFragmentManager;
		}

		protected FragmentStateAdapter(Fragment.App.Fragment fragment)
		{
			m_fragments = fragment.ChildFragmentManager;
		}

		protected FragmentStateAdapter(IntPtr javaReference, JniHandleOwnership transfer)
		{
		}

		public abstract Fragment.App.Fragment CreateFragment(int position);

		public override RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			FrameLayout container = new FrameLayout(parent.Context) { Id = View.GenerateViewId() };
			container.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			return new FragmentViewHolder(container);
		}

		public override void OnBindViewHolder(RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
		{
			FragmentViewHolder h = (FragmentViewHolder)holder;
			if (h.Fragment != null)
				return;
			h.Fragment = CreateFragment(position);
			m_fragments.AddToContainer(h.Fragment, (ViewGroup)h.ItemView);
		}

		private sealed class FragmentViewHolder : RecyclerView.Widget.RecyclerView.ViewHolder
		{
			public FragmentViewHolder(View itemView) : base(itemView)
			{
			}

			public Fragment.App.Fragment Fragment;
		}
	}
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
	public class SwipeRefreshLayout : ViewGroup
	{
		public SwipeRefreshLayout(Context context) : base(context)
		{
		}

		public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public bool Refreshing { get; set; }

		public int[] ColorSchemeResources { get; private set; }

		public event EventHandler Refresh;

		public void SetColorSchemeResources(params int[] colorResIds)
		{
			ColorSchemeResources = colorResIds;
		}

		/// <summary>The user pulls down: the spinner shows and Refresh is raised.</summary>
		public void PullToRefresh()
		{
			Refreshing = true;
			Refresh?.Invoke(this, EventArgs.Empty);
		}
	}
}

namespace AndroidX.CoordinatorLayout.Widget
{
	/// <summary>A frame whose children may have behaviours (a bottom sheet...).</summary>
	public class CoordinatorLayout : FrameLayout
	{
		public CoordinatorLayout(Context context) : base(context)
		{
		}

		public CoordinatorLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}
}
