// Stand-in for AndroidX's androidx.recyclerview (Xamarin binding): a RecyclerView asks its adapter for a view holder per item and binds each.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
	/// <summary>Its children are one item view per adapter position, made by OnCreateViewHolder and bound by OnBindViewHolder; rebuilt when the adapter's data changes (holders of the same view type are reused).</summary>
	public class RecyclerView : ViewGroup
	{
		private Adapter m_adapter;
		private LayoutManager m_layout;
		private readonly List<ViewHolder> m_holders = new List<ViewHolder>();
		private readonly List<ItemDecoration> m_decorations = new List<ItemDecoration>();

		public RecyclerView(Context context) : this(context, null)
		{
		}

		public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			string manager = attrs?.GetAttributeValue(null, "layoutManager");
			if (manager != null)
			{
				int span = attrs.GetAttributeIntValue(null, "spanCount", 1);
				bool horizontal = attrs.GetAttributeValue(AttributeSet.AndroidNs, "orientation") == "horizontal";
				// Only GridLayoutManager or LinearLayoutManager is made, and reverseLayout and a
				// grid's orientation are never read; AndroidX builds whatever class the
				// layoutManager attribute names and passes it the attributes.
				m_layout = manager.EndsWith("GridLayoutManager", StringComparison.Ordinal) ? new GridLayoutManager(context, span)
					: new LinearLayoutManager(context, horizontal ? LinearLayoutManager.Horizontal : LinearLayoutManager.Vertical, false);
			}
		}

		public RecyclerView(Context context, IAttributeSet attrs, int defStyle) : this(context, attrs)
		{
		}

		protected RecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public bool HasFixedSize { get; private set; }

		public void SetHasFixedSize(bool hasFixedSize) => HasFixedSize = hasFixedSize;

		public Adapter GetAdapter() => m_adapter;

		public void SetAdapter(Adapter adapter)
		{
			m_adapter?.Detach(this);
			m_adapter = adapter;
			m_adapter?.Attach(this);
			m_holders.Clear();
			RemoveAllViews();
			// The items are built here at once, while AndroidX only requests a layout and makes
			// the item views in the layout pass.
			Populate();
		}

		public LayoutManager GetLayoutManager() => m_layout;

		public void SetLayoutManager(LayoutManager layout) => m_layout = layout;

		public void AddItemDecoration(ItemDecoration decor) => m_decorations.Add(decor);

		public int ItemDecorationCount => m_decorations.Count;

		internal void Populate()
		{
			int count = m_adapter?.ItemCount ?? 0;
			List<ViewHolder> old = new List<ViewHolder>(m_holders);
			RemoveAllViews();
			m_holders.Clear();
			// A holder is made and bound for every item, not only the ones on screen as in
			// AndroidX. A holder is reused only when the item at the same index kept its view
			// type.
			for (int i = 0; i < count; i++)
			{
				int type = m_adapter.GetItemViewType(i);
				ViewHolder holder = i < old.Count && old[i].ItemViewType == type ? old[i] : m_adapter.OnCreateViewHolder(this, type);
				holder.ItemViewType = type;
				holder.Position = i;
				m_holders.Add(holder);
				AddView(holder.ItemView);
				m_adapter.OnBindViewHolder(holder, i, new List<Java.Lang.Object>());
				// The offsets are thrown away, so decorations never inset items here, unlike in
				// AndroidX.
				Rect offsets = new Rect();
				foreach (ItemDecoration d in m_decorations)
					d.GetItemOffsets(offsets, holder.ItemView, this, new State());
			}
		}

		internal void Rebind(int start, int count)
		{
			for (int i = start; i < start + count && i < m_holders.Count; i++)
				m_adapter.OnBindViewHolder(m_holders[i], i, new List<Java.Lang.Object>());
		}

		internal override bool StacksVertically => !(m_layout is LinearLayoutManager l && l.Orientation == LinearLayoutManager.Horizontal);

		internal override bool StacksHorizontally => !StacksVertically;

		public int GetChildAdapterPosition(View child)
		{
			for (int i = 0; i < m_holders.Count; i++)
			{
				if (m_holders[i].ItemView == child)
					return i;
			}
			return -1;
		}

		public ViewHolder FindViewHolderForAdapterPosition(int position) => position >= 0 && position < m_holders.Count ? m_holders[position] : null;

		public ViewHolder GetChildViewHolder(View child)
		{
			int p = GetChildAdapterPosition(child);
			return p < 0 ? null : m_holders[p];
		}

		public void ScrollToPosition(int position)
		{
			View v = FindViewHolderForAdapterPosition(position)?.ItemView;
			if (v != null)
				ScrollTo(StacksHorizontally ? v.Left : 0, StacksVertically ? v.Top : 0);
		}

		/// <summary>
		/// Jumps without animation, unlike AndroidX, which scrolls smoothly.
		/// </summary>
		public void SmoothScrollToPosition(int position) => ScrollToPosition(position);

		public abstract class Adapter : Java.Lang.Object
		{
			private readonly List<RecyclerView> m_views = new List<RecyclerView>();

			protected Adapter()
			{
			}

			protected Adapter(IntPtr javaReference, JniHandleOwnership transfer)
			{
			}

			public abstract int ItemCount { get; }

			public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

			public abstract void OnBindViewHolder(ViewHolder holder, int position);

			public virtual void OnBindViewHolder(ViewHolder holder, int position, IList<Java.Lang.Object> payloads)
			{
				OnBindViewHolder(holder, position);
			}

			public virtual int GetItemViewType(int position) => 0;

			public virtual long GetItemId(int position) => -1;

			public bool HasStableIds { get; set; }

			internal void Attach(RecyclerView view) => m_views.Add(view);

			internal void Detach(RecyclerView view) => m_views.Remove(view);

			public void NotifyDataSetChanged()
			{
				foreach (RecyclerView v in m_views.ToArray())
					v.Populate();
			}

			public void NotifyItemChanged(int position) => NotifyItemRangeChanged(position, 1);

			public void NotifyItemRangeChanged(int positionStart, int itemCount)
			{
				foreach (RecyclerView v in m_views.ToArray())
					v.Rebind(positionStart, itemCount);
			}

			/// <summary>
			/// The payload is dropped, so OnBindViewHolder always gets an empty payload list;
			/// AndroidX passes the payload on.
			/// </summary>
			public void NotifyItemRangeChanged(int positionStart, int itemCount, Java.Lang.Object payload) => NotifyItemRangeChanged(positionStart, itemCount);

			/// <summary>
			/// Each insert, removal or move rebuilds every item, where AndroidX updates only the
			/// affected range.
			/// </summary>
			public void NotifyItemInserted(int position) => NotifyDataSetChanged();

			public void NotifyItemRemoved(int position) => NotifyDataSetChanged();

			public void NotifyItemMoved(int fromPosition, int toPosition) => NotifyDataSetChanged();

			public void NotifyItemRangeInserted(int positionStart, int itemCount) => NotifyDataSetChanged();

			public void NotifyItemRangeRemoved(int positionStart, int itemCount) => NotifyDataSetChanged();
		}

		public abstract class ViewHolder : Java.Lang.Object
		{
			protected ViewHolder(View itemView)
			{
				ItemView = itemView ?? throw new ArgumentNullException(nameof(itemView));
			}

			protected ViewHolder(IntPtr javaReference, JniHandleOwnership transfer)
			{
			}

			public View ItemView { get; }

			internal int Position { get; set; } = -1;

			public int ItemViewType { get; internal set; }

			public int AdapterPosition => Position;

			public int LayoutPosition => Position;

			public int BindingAdapterPosition => Position;

			public int AbsoluteAdapterPosition => Position;
		}

		public abstract class LayoutManager : Java.Lang.Object
		{
		}

		public abstract class ItemDecoration : Java.Lang.Object
		{
			public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state)
			{
			}

			public virtual void OnDraw(Canvas c, RecyclerView parent, State state)
			{
			}
		}

		public class State : Java.Lang.Object
		{
		}
	}

	public class LinearLayoutManager : RecyclerView.LayoutManager
	{
		public const int Horizontal = 0;
		public const int Vertical = 1;

		public LinearLayoutManager(Context context) : this(context, Vertical, false)
		{
		}

		public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
		{
			Orientation = orientation;
			ReverseLayout = reverseLayout;
		}

		public int Orientation { get; set; }

		public bool ReverseLayout { get; set; }
	}

	public class GridLayoutManager : LinearLayoutManager
	{
		public GridLayoutManager(Context context, int spanCount) : base(context)
		{
			SpanCount = spanCount;
		}

		public GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout)
		{
			SpanCount = spanCount;
		}

		public int SpanCount { get; set; }
	}
}
