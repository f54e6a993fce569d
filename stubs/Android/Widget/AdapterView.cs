// Stand-in for Android's android.widget adapter views (Xamarin.Android binding): IAdapter, BaseAdapter(<T>), AdapterView, AbsListView, ListView, GridView; the list asks its adapter for every row.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Database;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public enum ChoiceMode
	{
		None = 0,
		Single = 1,
		Multiple = 2,
		MultipleModal = 3
	}

	public interface IAdapter
	{
		int Count { get; }

		Java.Lang.Object GetItem(int position);

		long GetItemId(int position);

		View GetView(int position, View convertView, ViewGroup parent);

		int GetItemViewType(int position);

		int ViewTypeCount { get; }

		bool HasStableIds { get; }

		bool IsEmpty { get; }

		void RegisterDataSetObserver(DataSetObserver observer);

		void UnregisterDataSetObserver(DataSetObserver observer);
	}

	public interface IListAdapter : IAdapter
	{
		bool AreAllItemsEnabled();

		bool IsEnabled(int position);
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
	{
		private readonly List<DataSetObserver> m_observers = new List<DataSetObserver>();

		protected BaseAdapter()
		{
		}

		/// <summary>
		/// Both arguments are ignored in this stub, whereas the Xamarin binding hands the Java
		/// reference and its ownership on to Java.Lang.Object.
		/// </summary>
		protected BaseAdapter(IntPtr javaReference, JniHandleOwnership transfer)
		{
		}

		public abstract int Count { get; }

		public abstract Java.Lang.Object GetItem(int position);

		public abstract long GetItemId(int position);

		public abstract View GetView(int position, View convertView, ViewGroup parent);

		public virtual int GetItemViewType(int position) => 0;

		public virtual int ViewTypeCount => 1;

		public virtual bool HasStableIds => false;

		public virtual bool IsEmpty => Count == 0;

		public virtual bool AreAllItemsEnabled() => true;

		public virtual bool IsEnabled(int position) => true;

		public void RegisterDataSetObserver(DataSetObserver observer) => m_observers.Add(observer);

		public void UnregisterDataSetObserver(DataSetObserver observer) => m_observers.Remove(observer);

		public void NotifyDataSetChanged()
		{
			foreach (DataSetObserver o in m_observers.ToArray())
				o.OnChanged();
		}

		public void NotifyDataSetInvalidated()
		{
			foreach (DataSetObserver o in m_observers.ToArray())
				o.OnInvalidated();
		}
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }

		public override Java.Lang.Object GetItem(int position)
		{
			return this[position] as Java.Lang.Object;
		}
	}

	public abstract class AdapterView : ViewGroup
	{
		protected AdapterView(Context context) : base(context)
		{
		}

		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public event EventHandler<ItemClickEventArgs> ItemClick;

		public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

		/// <summary>A tap on a row: raises ItemClick; true if anything handled it.</summary>
		public virtual bool PerformItemClick(View view, int position, long id)
		{
			if (ItemClick == null)
				return false;
			ItemClick(this, new ItemClickEventArgs(this, view, position, id));
			return true;
		}

		public bool PerformItemLongClick(View view, int position, long id)
		{
			if (ItemLongClick == null)
				return false;
			ItemLongClickEventArgs e = new ItemLongClickEventArgs(true, this, view, position, id);
			ItemLongClick(this, e);
			return e.Handled;
		}

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
			{
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public AdapterView Parent { get; }

			public View View { get; }

			public int Position { get; }

			public long Id { get; }
		}

		public class ItemLongClickEventArgs : EventArgs
		{
			public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id)
			{
				Handled = handled;
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public bool Handled { get; set; }

			public AdapterView Parent { get; }

			public View View { get; }

			public int Position { get; }

			public long Id { get; }
		}
	}

	public abstract class AdapterView<T> : AdapterView where T : IAdapter
	{
		protected AdapterView(Context context) : base(context)
		{
		}

		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public abstract T Adapter { get; set; }
	}

	/// <summary>
	/// A list: its children are the header views, one row per adapter item (made by the adapter's GetView, given the
	/// previous row at that position to reuse) and the footer views, rebuilt whenever the adapter's data changes.
	/// </summary>
	public abstract class AbsListView : AdapterView<IListAdapter>
	{
		private IListAdapter m_adapter;
		private readonly Observer m_observer;
		private readonly List<View> m_headers = new List<View>();
		private readonly List<View> m_footers = new List<View>();
		private readonly List<View> m_rows = new List<View>();
		private readonly HashSet<int> m_checked = new HashSet<int>();

		protected AbsListView(Context context) : this(context, null)
		{
		}

		protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			m_observer = new Observer(this);
		}

		private sealed class Observer : DataSetObserver
		{
			private readonly AbsListView m_list;

			public Observer(AbsListView list)
			{
				m_list = list;
			}

			public override void OnChanged() => m_list.Populate();

			public override void OnInvalidated() => m_list.Populate();
		}

		public override IListAdapter Adapter
		{
			get => m_adapter;
			set
			{
				m_adapter?.UnregisterDataSetObserver(m_observer);
				m_adapter = value;
				m_adapter?.RegisterDataSetObserver(m_observer);
				m_checked.Clear();
				Populate();
			}
		}

		public ChoiceMode ChoiceMode { get; set; }

		/// <summary>Items, headers and footers.</summary>
		public int Count => m_headers.Count + (m_adapter?.Count ?? 0) + m_footers.Count;

		public int HeaderViewsCount => m_headers.Count;

		public int FooterViewsCount => m_footers.Count;

		public int FirstVisiblePosition { get; private set; }

		/// <summary>
		/// Every row is built, so every row counts as visible here, and this is always the last
		/// header, item or footer. Android gives the last row actually on screen.
		/// </summary>
		public int LastVisiblePosition => Count - 1;

		public int CheckedItemCount => m_checked.Count;

		/// <summary>
		/// This gives the single checked position in any choice mode. Android gives it only in
		/// single choice mode and returns -1 otherwise.
		/// </summary>
		public int CheckedItemPosition => m_checked.Count == 1 ? m_checked.First() : -1;

		public bool IsItemChecked(int position) => m_checked.Contains(position);

		public void SetItemChecked(int position, bool value)
		{
			if (ChoiceMode == ChoiceMode.None)
				return;
			if (value && ChoiceMode == ChoiceMode.Single)
				m_checked.Clear();
			if (value)
				m_checked.Add(position);
			else
				m_checked.Remove(position);
			View row = GetChildAt(position);
			if (row != null)
				row.Activated = value;
		}

		public void ClearChoices() => m_checked.Clear();

		public void AddHeaderView(View v)
		{
			m_headers.Add(v);
			Populate();
		}

		/// <summary>
		/// The data and isSelectable arguments are dropped. GetItemAtPosition therefore gives null
		/// for the header, and IsPositionEnabled treats the header as enabled. Android returns the
		/// data and honours isSelectable.
		/// </summary>
		public void AddHeaderView(View v, Java.Lang.Object data, bool isSelectable) => AddHeaderView(v);

		public bool RemoveHeaderView(View v)
		{
			bool removed = m_headers.Remove(v);
			Populate();
			return removed;
		}

		public void AddFooterView(View v)
		{
			m_footers.Add(v);
			Populate();
		}

		public void AddFooterView(View v, Java.Lang.Object data, bool isSelectable) => AddFooterView(v);

		public bool RemoveFooterView(View v)
		{
			bool removed = m_footers.Remove(v);
			Populate();
			return removed;
		}

		/// <summary>Rebuilds the children: headers, a row per item, footers.</summary>
		private void Populate()
		{
			List<View> old = new List<View>(m_rows);
			base.RemoveAllViews();
			m_rows.Clear();
			foreach (View h in m_headers)
				base.AddView(h, -1, h.LayoutParameters);
			int count = m_adapter?.Count ?? 0;
			// Android's ListView makes only the rows that fit on screen, but this builds a row for
			// every item.
			for (int i = 0; i < count; i++)
			{
				// The old row at the same index is offered for reuse whatever its view type.
				// Android only passes a convertView recycled from a row of the same type.
				View convert = i < old.Count && m_adapter.GetItemViewType(i) >= 0 ? old[i] : null;
				if (convert != null && convert.Parent != null)
					convert = null;
				View row = m_adapter.GetView(i, convert, this);
				if (row.Parent != null)
					((ViewGroup)row.Parent).RemoveView(row);
				m_rows.Add(row);
				base.AddView(row, -1, row.LayoutParameters ?? new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
				row.Activated = m_checked.Contains(i + m_headers.Count);
			}
			foreach (View f in m_footers)
				base.AddView(f, -1, f.LayoutParameters);
			if (IsAttachedToWindow)
				RequestLayout();
		}

		internal override bool StacksVertically => true;

		/// <summary>The position (headers counted) of the row holding the view, or -1.</summary>
		public int GetPositionForView(View view)
		{
			for (View v = view; v != null; v = v.Parent as View)
			{
				if (v.Parent == this)
					return IndexOfChild(v);
			}
			return -1;
		}

		/// <summary>The position of the row at a point (in the list's coordinates), or -1.</summary>
		public int PointToPosition(int x, int y)
		{
			for (int i = 0; i < ChildCount; i++)
			{
				View c = GetChildAt(i);
				if (x >= c.Left && x < c.Right && y + ScrollY >= c.Top && y + ScrollY < c.Bottom)
					return i;
			}
			return -1;
		}

		/// <summary>A tap on a row: checks it in a choice mode, then raises ItemClick with the item's position and id.</summary>
		public override bool PerformItemClick(View view, int position, long id)
		{
			// In MultipleModal mode this toggles the row even when no action mode is running.
			// Android toggles it only while its action mode is active.
			if (ChoiceMode == ChoiceMode.Multiple || ChoiceMode == ChoiceMode.MultipleModal)
				SetItemChecked(position, !IsItemChecked(position));
			else if (ChoiceMode == ChoiceMode.Single)
				SetItemChecked(position, true);
			return base.PerformItemClick(view, position, id);
		}

		/// <summary>Whether the row at a position (headers counted) takes touches, as the list's touch handling asks: headers and footers do, an item as its adapter's IsEnabled says.</summary>
		public bool IsPositionEnabled(int position)
		{
			int item = position - m_headers.Count;
			return m_adapter == null || item < 0 || item >= m_adapter.Count || m_adapter.IsEnabled(item);
		}

		/// <summary>The id the adapter gives the item at a list position (headers counted).</summary>
		public long GetItemIdAtPosition(int position)
		{
			int item = position - m_headers.Count;
			return m_adapter != null && item >= 0 && item < m_adapter.Count ? m_adapter.GetItemId(item) : -1;
		}

		public Java.Lang.Object GetItemAtPosition(int position)
		{
			int item = position - m_headers.Count;
			return m_adapter != null && item >= 0 && item < m_adapter.Count ? m_adapter.GetItem(item) : null;
		}

		public void SmoothScrollBy(int distance, int duration)
		{
			// This scrolls at once and ignores duration, whereas Android animates the scroll.
			ScrollBy(0, distance);
		}

		public void SmoothScrollToPosition(int position)
		{
			SmoothScrollToPositionFromTop(position, 0);
		}

		public void SmoothScrollToPositionFromTop(int position, int offset)
		{
			View c = GetChildAt(position);
			if (c != null)
				ScrollTo(0, c.Top - offset);
			FirstVisiblePosition = Math.Max(0, position);
		}

		public void SmoothScrollToPositionFromTop(int position, int offset, int duration)
		{
			SmoothScrollToPositionFromTop(position, offset);
		}

		public void SetSelection(int position)
		{
			SmoothScrollToPositionFromTop(position, 0);
		}

		public class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}

			public LayoutParams(ViewGroup.LayoutParams source) : base(source)
			{
			}
		}
	}

	public class ListView : AbsListView
	{
		public ListView(Context context) : base(context)
		{
		}

		public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			switch (attrs?.GetAttributeValue(AttributeSet.AndroidNs, "choiceMode"))
			{
				case "singleChoice": ChoiceMode = ChoiceMode.Single; break;
				case "multipleChoice": ChoiceMode = ChoiceMode.Multiple; break;
				case "multipleChoiceModal": ChoiceMode = ChoiceMode.MultipleModal; break;
			}
		}

		public ListView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
		{
		}

		protected ListView(IntPtr javaReference, JniHandleOwnership transfer) : base(null)
		{
		}

		public int DividerHeight { get; set; }

		public Android.Graphics.Drawables.Drawable Divider { get; set; }

		public bool ItemsCanFocus { get; set; }
	}
}

namespace Android.Database
{
	public abstract class DataSetObserver : Java.Lang.Object
	{
		public virtual void OnChanged()
		{
		}

		public virtual void OnInvalidated()
		{
		}
	}
}
