// Stand-in for Android's android.widget layouts (Xamarin.Android binding): LinearLayout, RelativeLayout, FrameLayout, TableLayout, TableRow, ScrollView, HorizontalScrollView.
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

	public class LinearLayout : ViewGroup, ILayoutParamsFactory
	{
		public LinearLayout(Context context) : base(context)
		{
		}

		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			if (attrs?.GetAttributeValue(AttributeSet.AndroidNs, "orientation") == "vertical")
				Orientation = Orientation.Vertical;
		}

		public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
		{
		}

		protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public Orientation Orientation { get; set; }

		public float WeightSum { get; set; }

		internal override bool StacksVertically => Orientation == Orientation.Vertical;

		internal override bool StacksHorizontally => Orientation == Orientation.Horizontal;

		ViewGroup.LayoutParams ILayoutParamsFactory.GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}

			public LayoutParams(int width, int height, float weight) : base(width, height)
			{
				Weight = weight;
			}

			public LayoutParams(ViewGroup.LayoutParams source) : base(source)
			{
			}

			public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
			{
				string w = attrs.GetAttributeValue(AttributeSet.AndroidNs, "layout_weight");
				if (w != null)
					Weight = float.Parse(w, System.Globalization.CultureInfo.InvariantCulture);
			}

			public float Weight { get; set; }

			public GravityFlags Gravity { get; set; }
		}
	}

	public enum LayoutRules
	{
		LeftOf = 0,
		RightOf = 1,
		Above = 2,
		Below = 3,
		AlignBaseline = 4,
		AlignLeft = 5,
		AlignTop = 6,
		AlignRight = 7,
		AlignBottom = 8,
		AlignParentLeft = 9,
		AlignParentTop = 10,
		AlignParentRight = 11,
		AlignParentBottom = 12,
		CenterInParent = 13,
		CenterHorizontal = 14,
		CenterVertical = 15,
		StartOf = 16,
		EndOf = 17,
		AlignStart = 18,
		AlignEnd = 19,
		AlignParentStart = 20,
		AlignParentEnd = 21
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
			private readonly int[] m_rules = new int[22];

			public LayoutParams(int width, int height) : base(width, height)
			{
			}

			public LayoutParams(ViewGroup.LayoutParams source) : base(source)
			{
			}

			public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
			{
			}

			public void AddRule(LayoutRules verb)
			{
				m_rules[(int)verb] = -1;
			}

			public void AddRule(LayoutRules verb, int subject)
			{
				m_rules[(int)verb] = subject;
			}

			public void RemoveRule(LayoutRules verb)
			{
				m_rules[(int)verb] = 0;
			}

			public int GetRule(LayoutRules verb) => m_rules[(int)verb];

			public int[] GetRules() => (int[])m_rules.Clone();
		}
	}

	public class FrameLayout : ViewGroup, ILayoutParamsFactory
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

		ViewGroup.LayoutParams ILayoutParamsFactory.GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}

			public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height)
			{
				Gravity = gravity;
			}

			public LayoutParams(ViewGroup.LayoutParams source) : base(source)
			{
			}

			public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
			{
			}

			public GravityFlags Gravity { get; set; }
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

	public class TableRow : LinearLayout
	{
		public TableRow(Context context) : base(context)
		{
		}

		public TableRow(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context)
		{
		}

		public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public ScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
		{
		}

		protected ScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);

		public bool FullScroll(FocusSearchDirection direction)
		{
			ScrollTo(ScrollX, direction == FocusSearchDirection.Up ? 0 : Math.Max(0, (GetChildAt(0)?.Height ?? 0) - Height));
			return true;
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

		public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);

		public bool FullScroll(FocusSearchDirection direction)
		{
			ScrollTo(direction == FocusSearchDirection.Left ? 0 : Math.Max(0, (GetChildAt(0)?.Width ?? 0) - Width), ScrollY);
			return true;
		}
	}
}

namespace Android.Views
{
	public enum FocusSearchDirection
	{
		Backward = 1,
		Forward = 2,
		Left = 17,
		Up = 33,
		Right = 66,
		Down = 130
	}
}
