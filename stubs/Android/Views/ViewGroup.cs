// Stand-in for Android's android.view.ViewGroup and its LayoutParams (Xamarin.Android binding): a view holding child views.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	/// <summary>
	/// Keeps its children in order and passes attach state, touches, drag events and searches down
	/// the tree; unlike Android's ViewGroup, whose OnLayout is abstract, it lays its children out
	/// by itself, without a measure pass.
	/// </summary>
	public abstract class ViewGroup : View, IViewParent
	{
		private readonly List<View> m_children = new List<View>();

		protected ViewGroup(Context context) : base(context)
		{
		}

		protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
		{
		}

		protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		IViewParent IViewParent.Parent => Parent;

		public int ChildCount => m_children.Count;

		public Android.Animation.LayoutTransition LayoutTransition { get; set; }

		public bool ClipChildren { get; set; } = true;

		public View GetChildAt(int index)
		{
			return index >= 0 && index < m_children.Count ? m_children[index] : null;
		}

		public int IndexOfChild(View child)
		{
			return m_children.IndexOf(child);
		}

		public virtual void AddView(View child)
		{
			AddView(child, -1, child.LayoutParameters);
		}

		public virtual void AddView(View child, int index)
		{
			AddView(child, index, child.LayoutParameters);
		}

		public virtual void AddView(View child, LayoutParams @params)
		{
			AddView(child, -1, @params);
		}

		public virtual void AddView(View child, int width, int height)
		{
			AddView(child, -1, new LayoutParams(width, height));
		}

		public virtual void AddView(View child, int index, LayoutParams @params)
		{
			if (child.Parent != null)
				throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			LayoutParams lp = @params ?? child.LayoutParameters ?? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
			child.LayoutParameters = CheckLayoutParams(lp) ? lp : GenerateLayoutParams(lp);
			if (index < 0 || index > m_children.Count)
				m_children.Add(child);
			else
				m_children.Insert(index, child);
			child.Parent = this;
			if (IsAttachedToWindow)
			{
				child.DispatchAttached(true);
				RequestLayout();
			}
		}

		/// <summary>Whether a child's layout params are of the kind this group lays out by; others are converted by GenerateLayoutParams when the child is added.</summary>
		protected virtual bool CheckLayoutParams(LayoutParams p)
		{
			// Always true here, unlike Android, which returns whether the params are non-null.
			return true;
		}

		protected virtual LayoutParams GenerateLayoutParams(LayoutParams p)
		{
			return p;
		}

		public virtual void RemoveView(View view)
		{
			if (m_children.Remove(view))
				Detach(view);
		}

		public virtual void RemoveViewAt(int index)
		{
			RemoveView(m_children[index]);
		}

		public virtual void RemoveAllViews()
		{
			foreach (View v in m_children.ToArray())
				RemoveView(v);
		}

		private void Detach(View view)
		{
			view.Parent = null;
			if (view.IsAttachedToWindow)
				view.DispatchAttached(false);
			RequestLayout();
		}

		internal void MoveToFront(View child)
		{
			if (m_children.Remove(child))
				m_children.Add(child);
		}

		/// <summary>
		/// Does nothing here, unlike Android, which records the request and passes it up to the
		/// parent.
		/// </summary>
		public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
		{
		}

		public virtual bool OnInterceptTouchEvent(MotionEvent ev)
		{
			return false;
		}

		/// <summary>Gives the event to the top-most visible child under it (in child coordinates), else handles it itself.</summary>
		public override bool DispatchTouchEvent(MotionEvent e)
		{
			if (!OnInterceptTouchEvent(e))
			{
				for (int i = m_children.Count - 1; i >= 0; i--)
				{
					View child = m_children[i];
					float x = e.GetX() + ScrollX - child.Left, y = e.GetY() + ScrollY - child.Top;
					if (child.Visibility != ViewStates.Visible || x < 0 || y < 0 || x >= child.Width || y >= child.Height)
						continue;
					if (child.DispatchTouchEvent(e.Offset(-child.Left + ScrollX, -child.Top + ScrollY)))
						return true;
				}
			}
			return base.DispatchTouchEvent(e);
		}

		internal override void DispatchDragEventToTree(DragEvent e)
		{
			base.DispatchDragEventToTree(e);
			foreach (View child in m_children.ToArray())
				child.DispatchDragEventToTree(e);
		}

		internal override View FindViewTraversal(Predicate<View> match)
		{
			if (match(this))
				return this;
			foreach (View child in m_children)
			{
				View found = child.FindViewTraversal(match);
				if (found != null)
					return found;
			}
			return null;
		}

		internal override void DispatchAttached(bool attached)
		{
			base.DispatchAttached(attached);
			foreach (View child in m_children.ToArray())
				child.DispatchAttached(attached);
		}

		/// <summary>A plain layout: each child gets its fixed size, or the group's size for match_parent/wrap_content, stacked as the subclass arranges, moved by its margins.</summary>
		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			int offset = 0;
			foreach (View child in m_children)
			{
				if (child.Visibility == ViewStates.Gone)
				{
					child.Layout(0, 0, 0, 0);
					continue;
				}
				LayoutParams lp = child.LayoutParameters ?? new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
				// A match_parent or wrap_content width is the whole group width, and a
				// wrap_content height comes from WrapHeight, not from measuring the child.
				int w = lp.Width >= 0 ? lp.Width : r - l;
				int h = lp.Height >= 0 ? lp.Height : lp.Height == LayoutParams.MatchParent ? b - t : Math.Min(b - t, WrapHeight(child));
				MarginLayoutParams m = lp as MarginLayoutParams;
				int x = (StacksHorizontally ? offset : 0) + (m?.LeftMargin ?? 0);
				int y = (StacksVertically ? offset : 0) + (m?.TopMargin ?? 0);
				child.Layout(x, y, x + w, y + h);
				offset += StacksHorizontally ? w + (m == null ? 0 : m.LeftMargin + m.RightMargin) : StacksVertically ? h + (m == null ? 0 : m.TopMargin + m.BottomMargin) : 0;
			}
		}

		/// <summary>The height a wrap_content child gets: a leaf is one 48dp row; a group holds its visible children, stacked or overlaid.</summary>
		private static int WrapHeight(View child)
		{
			if (!(child is ViewGroup group))
				return (int)(48 * Android.App.Device.DisplayMetrics.Density);
			int total = 0;
			foreach (View c in group.m_children)
			{
				if (c.Visibility == ViewStates.Gone)
					continue;
				int h = c.LayoutParameters != null && c.LayoutParameters.Height >= 0 ? c.LayoutParameters.Height : WrapHeight(c);
				total = group.StacksVertically ? total + h : Math.Max(total, h);
			}
			return total;
		}

		internal virtual bool StacksVertically => false;

		internal virtual bool StacksHorizontally => false;

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int FillParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public LayoutParams(LayoutParams source)
			{
				Width = source.Width;
				Height = source.Height;
			}

			public LayoutParams(Context c, IAttributeSet attrs)
			{
				Width = AttributeSet.Dimension(attrs, "layout_width", WrapContent);
				Height = AttributeSet.Dimension(attrs, "layout_height", WrapContent);
			}

			public int Width { get; set; }

			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height)
			{
			}

			public MarginLayoutParams(LayoutParams source) : base(source)
			{
				if (source is MarginLayoutParams m)
					SetMargins(m.LeftMargin, m.TopMargin, m.RightMargin, m.BottomMargin);
			}

			public MarginLayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
			{
				int margin = AttributeSet.Dimension(attrs, "layout_margin", 0);
				LeftMargin = AttributeSet.Dimension(attrs, "layout_marginLeft", AttributeSet.Dimension(attrs, "layout_marginStart", margin));
				RightMargin = AttributeSet.Dimension(attrs, "layout_marginRight", AttributeSet.Dimension(attrs, "layout_marginEnd", margin));
				TopMargin = AttributeSet.Dimension(attrs, "layout_marginTop", margin);
				BottomMargin = AttributeSet.Dimension(attrs, "layout_marginBottom", margin);
			}

			public int LeftMargin { get; set; }

			public int TopMargin { get; set; }

			public int RightMargin { get; set; }

			public int BottomMargin { get; set; }

			public void SetMargins(int left, int top, int right, int bottom)
			{
				LeftMargin = left;
				TopMargin = top;
				RightMargin = right;
				BottomMargin = bottom;
			}
		}
	}
}
