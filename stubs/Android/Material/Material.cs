// Stand-in for Google's Material components (Xamarin binding Google.Android.Material): TabLayout with its tabs and BottomSheetBehavior's states.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Google.Android.Material.Tabs
{
	public class TabLayout : global::Android.Widget.HorizontalScrollView
	{
		private readonly List<Tab> m_tabs = new List<Tab>();
		private int m_selected = -1;

		public TabLayout(Context context) : base(context)
		{
		}

		public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public int TabCount => m_tabs.Count;

		public int SelectedTabPosition => m_selected;

		public event EventHandler<TabSelectedEventArgs> TabSelected;

		public Tab NewTab() => new Tab(this);

		public void AddTab(Tab tab)
		{
			tab.Position = m_tabs.Count;
			m_tabs.Add(tab);
			if (m_selected < 0)
				SelectTab(tab);
		}

		/// <summary>
		/// Unlike the Material TabLayout, which selects the tab before a removed selected tab and
		/// tells its listeners, this stub only clamps the stored index and raises no event.
		/// </summary>
		public void RemoveTabAt(int position)
		{
			m_tabs.RemoveAt(position);
			for (int i = 0; i < m_tabs.Count; i++)
				m_tabs[i].Position = i;
			if (m_selected >= m_tabs.Count)
				m_selected = m_tabs.Count - 1;
		}

		public void RemoveAllTabs()
		{
			m_tabs.Clear();
			m_selected = -1;
		}

		public Tab GetTabAt(int index) => index >= 0 && index < m_tabs.Count ? m_tabs[index] : null;

		/// <summary>Selects the tab (a tap on it does this): raises TabSelected when the selection changes.</summary>
		public void SelectTab(Tab tab)
		{
			int position = tab == null ? -1 : m_tabs.IndexOf(tab);
			if (position == m_selected)
				return;
			m_selected = position;
			if (tab != null)
				TabSelected?.Invoke(this, new TabSelectedEventArgs(tab));
		}

		public class Tab : Java.Lang.Object
		{
			private readonly TabLayout m_parent;

			internal Tab(TabLayout parent)
			{
				m_parent = parent;
			}

			public int Position { get; internal set; } = -1;

			public string Text { get; private set; }

			public bool IsSelected => m_parent.SelectedTabPosition == Position;

			public Tab SetText(string text)
			{
				Text = text;
				return this;
			}

			public void Select() => m_parent.SelectTab(this);
		}

		public class TabSelectedEventArgs : EventArgs
		{
			public TabSelectedEventArgs(Tab tab)
			{
				Tab = tab;
			}

			public Tab Tab { get; }
		}
	}
}

namespace Google.Android.Material.BottomSheet
{
	/// <summary>The state of a bottom sheet view (one behaviour per view); hidden hides the view.</summary>
	public class BottomSheetBehavior : Java.Lang.Object
	{
		public const int StateDragging = 1;
		public const int StateSettling = 2;
		public const int StateExpanded = 3;
		public const int StateCollapsed = 4;
		public const int StateHidden = 5;

		private static readonly ConditionalWeakTable<View, BottomSheetBehavior> s_behaviours = new ConditionalWeakTable<View, BottomSheetBehavior>();
		private readonly View m_view;
		private int m_state = StateCollapsed;

		private BottomSheetBehavior(View view)
		{
			m_view = view;
		}

		public static BottomSheetBehavior From(View view)
		{
			return s_behaviours.GetValue(view, v => new BottomSheetBehavior(v));
		}

		public int State
		{
			get => m_state;
			// Material throws when Dragging or Settling is set from outside and moves the sheet
			// over an animation; this stub takes any value at once.
			set
			{
				m_state = value;
				m_view.Visibility = value == StateHidden ? ViewStates.Gone : ViewStates.Visible;
			}
		}

		public bool Hideable { get; set; } = true;

		public int PeekHeight { get; set; }
	}
}
