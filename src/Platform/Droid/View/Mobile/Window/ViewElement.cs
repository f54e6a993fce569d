/*
 * Base class for the window's native child views: a RelativeLayout positioned through its layout
 * parameters. Bounds are in dp and map to the layout margins and size in pixels. Every applied
 * change raises BoundsChanged with the old and new requested bounds, which SectionElement uses to
 * re-file chunks. It also adds, removes and replaces child views for models. A model's native view
 * is created on first need, and a view is detached from any other parent before it is added.
 */
using System;
using System.Drawing;

using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AudioNote.Platform.Droid.Util;
using AudioNote.View;
using AudioNote.View.Mobile.Window;

using CColor = System.Drawing.Color;

namespace AudioNote.Platform.Droid.View.Mobile.Window
{
	internal abstract class ViewElement : RelativeLayout, IAudioViewChildViewBase, IAudioViewRemoveable
	{
		private bool m_visible;
		private RectangleF m_bounds;
		private CColor m_bgColour;

        public event EventHandler<BoundsChangedEventArgs> BoundsChanged;

		public ViewElement(Context context) : base(context)
		{
			Initialize();
		}

		public ViewElement(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		public ViewElement (Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize();
		}

		private void Initialize()
		{
			// A view built without layout parameters gets 0×0 RelativeLayout parameters, so Bounds
			// has margins to write.
			var layoutParams = (RelativeLayout.LayoutParams)LayoutParameters;

			if (layoutParams == null)
				LayoutParameters = new LayoutParams(0, 0);

			m_visible = true;
			m_bounds = new RectangleF ();
			m_bgColour = CColor.Transparent;
		}

		#region IAudioViewChildViewBase implementation

		public IViewElement Model { get; set; }

		public virtual bool Visible
		{
			// The getter reads the real visibility, while the setter compares against the cached
			// flag. Hiding uses Gone so the view takes no layout space.
			get { return Visibility == ViewStates.Visible; }
			set
			{
				if (value == m_visible)
					return;

				m_visible = value;
				Visibility = value ? ViewStates.Visible : ViewStates.Gone;
			}
		}

		public virtual RectangleF Bounds
		{
			// Reads from the RelativeLayout parameters when present, otherwise from the view's
			// position and size, converting pixels to dp.
			get
			{
                if (LayoutParameters is RelativeLayout.LayoutParams layoutParams)
				{
					return new RectangleF (
						AndroidUtils.ConvertPxToDp(layoutParams.LeftMargin),
						AndroidUtils.ConvertPxToDp(layoutParams.TopMargin),
						AndroidUtils.ConvertPxToDp(layoutParams.Width),
						AndroidUtils.ConvertPxToDp(layoutParams.Height));
				}

				return new RectangleF (
					AndroidUtils.ConvertPxToDp(GetX()),
					AndroidUtils.ConvertPxToDp(GetY()),
					AndroidUtils.ConvertPxToDp(Width),
					AndroidUtils.ConvertPxToDp(Height));
			}
			set
			{
				// Compares against the last requested value rather than the read-back one, so
				// repeating a request does no layout and raises no event.
				if (value == m_bounds)
					return;

				var oldBounds = m_bounds;
				m_bounds = value;
				var layoutParams = LayoutParameters as RelativeLayout.LayoutParams;

				if (layoutParams == null)
				{
					// Other parameter types have no margins here, so only the size is applied.
					LayoutParameters.Width = AndroidUtils.ConvertDpToPxInt (value.Width);
					LayoutParameters.Height = AndroidUtils.ConvertDpToPxInt (value.Height);
				}
				else
				{
					layoutParams.Width = AndroidUtils.ConvertDpToPxInt (value.Width);
					layoutParams.Height = AndroidUtils.ConvertDpToPxInt (value.Height);
					layoutParams.LeftMargin = AndroidUtils.ConvertDpToPxInt (value.X);
					layoutParams.TopMargin = AndroidUtils.ConvertDpToPxInt (value.Y);
				}

				RequestLayout();
				OnBoundsChanged(oldBounds, m_bounds);
			}
		}

		/// <summary>
		/// The exact dp value last set, which can differ from Bounds after rounding to whole
		/// pixels.
		/// </summary>
		public RectangleF RequestedBounds
		{
			get { return m_bounds; }
		}

		public virtual CColor BackgroundColour
		{
			get { return m_bgColour; }
			set
			{
				if (m_bgColour != value)
				{
					m_bgColour = value;
					SetBackgroundColor(new global::Android.Graphics.Color(value.ToArgb()));
				}
			}
		}

		#endregion

		#region IAudioViewSectionView implementation

		/// <summary>
		/// Creates a native view for a model that has none, moves a view parented elsewhere, and
		/// adds the view unless this layout already holds it.
		/// </summary>
		public virtual void AddChild (IViewElement item)
		{
			var model = item as ViewElementModel;

			if (model != null && model.View == null)
			{
				var newView = model.CreateNativeView();
				model.View = newView;
			}

			var subview = item.View as ViewElement;

			if (subview != null)
			{
				if (subview.Parent != null && subview.Parent != this)
					subview.RemoveFromSuperview();

				if (subview.Parent == null)
					AddView(subview);
			}
		}

		public virtual void RemoveChild (IViewElement item)
		{
			// Views that can detach themselves do so. Clearing model.View afterwards means a later
			// AddChild creates a fresh native view.
			if (item.View is IAudioViewRemoveable)
				((IAudioViewRemoveable)item.View).RemoveFromSuperview();
			else if (item.View is ViewElement)
				RemoveView ((ViewElement)item.View);

			var model = item as ViewElementModel;

			if (model != null)
				model.View = null;
		}

		public virtual void ReplaceChild (IViewElement oldItem, IViewElement newItem)
		{
			// The position is taken before removal so that the new view takes the old one's place;
			// both views must be ViewElement for the casts.
			int index = IndexOfChild ((ViewElement)oldItem.View);
			RemoveChild (oldItem);

			var model = newItem as ViewElementModel;
			if (model != null && model.View == null)
			{
				var newView = model.CreateNativeView();
				model.View = newView;
			}

			AddView ((ViewElement)newItem.View, index);
		}

		#endregion

		#region IAudioViewRemoveable implementation

		public virtual void RemoveFromSuperview ()
		{
			var parent = Parent as ViewGroup;
			if (parent != null)
				parent.RemoveView (this);
		}

		#endregion

		private void OnBoundsChanged(RectangleF oldBounds, RectangleF newBounds)
		{
            // The event is raised only when something is subscribed.
            if (BoundsChanged != null)
				BoundsChanged(this, new BoundsChangedEventArgs (oldBounds, newBounds));
		}
	}
}
