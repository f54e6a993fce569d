// Stand-in for Android's android.widget layouts (Xamarin.Android binding): LinearLayout, RelativeLayout, FrameLayout, TableLayout, HorizontalScrollView.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public enum Orientation
	{
		Horizontal = 0,
		Vertical = 1
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context)
		{
		}

		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			if (attrs?.GetAttributeValue(AttributeSet.AndroidNs, "orientation") == "vertical")
				Orientation = Orientation.Vertical;
		}

		/// <summary>
		/// defStyleAttr is ignored, so no style attributes are applied, unlike Android.
		/// </summary>
		public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
		{
		}

		protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public Orientation Orientation { get; set; }

		internal override bool StacksVertically => Orientation == Orientation.Vertical;

		internal override bool StacksHorizontally => Orientation == Orientation.Horizontal;
	}

	public class RelativeLayout : ViewGroup, ILayoutParamsFactory
	{
		public RelativeLayout(Context context) : base(context)
		{
		}

		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
		{
		}

		protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public GravityFlags Gravity { get; set; }

		ViewGroup.LayoutParams ILayoutParamsFactory.GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}

			public LayoutParams(ViewGroup.LayoutParams source) : base(source)
			{
			}

			public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
			{
			}
		}
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context)
		{
		}

		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
		{
		}

		protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;

		/// <summary>A child added with another group's layout params gets FrameLayout's, keeping size and margins.</summary>
		protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p);

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}

			public LayoutParams(ViewGroup.LayoutParams source) : base(source)
			{
			}
		}
	}

	public class TableLayout : LinearLayout
	{
		public TableLayout(Context context) : base(context)
		{
			Orientation = Orientation.Vertical;
		}

		public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Orientation = Orientation.Vertical;
		}
	}

	public class HorizontalScrollView : FrameLayout
	{
		public HorizontalScrollView(Context context) : base(context)
		{
		}

		public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public HorizontalScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
		{
		}

		protected HorizontalScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public bool SmoothScrollingEnabled { get; set; } = true;

		/// <summary>
		/// This jumps straight to the offset with no animation, whatever SmoothScrollingEnabled
		/// holds. Android animates when smooth scrolling is enabled.
		/// </summary>
		public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);
	}
}
