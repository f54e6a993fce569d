/*
 * Builds the window that hosts the audio view: a RelativeLayout holding a horizontal scroll view
 * that wraps an AudioViewContainer. Three scroll buttons (to end, right to cursor, left to cursor)
 * and any section number elements sit over it. The window repositions those buttons from a size
 * the container sets, and re-raises its own size changes as SizeChangeEventArgs, which the
 * container uses to keep its scroll position. The other types are the element views the container
 * creates: a bordered element that builds a layered background, a plain group, a chunk with a
 * solid or gradient fill, and a cursor with a single-colour background. Their setters skip
 * rebuilding when nothing has changed.
 */
using System;
using System.Drawing;

using static Android.Graphics.Drawables.DrawableContainer;

using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

using AudioNote.Util;
using AudioNote.View.Mobile;
using AudioNote.View.Mobile.Window;

using Color = Android.Graphics.Color;
using Size = System.Drawing.Size;
using Android.Runtime;

namespace AudioNote.Platform.Droid.View.Mobile.Window
{
	internal class AudioViewWindow : RelativeLayout
	{
		public event EventHandler<SizeChangeEventArgs> SizeChanged;

		private ANHorizontalScrollView m_scrollView;
		private AudioViewContainer m_audioViewContainer;

		private GroupElement m_scrollToEndContainer;
		private GroupElement m_scrollRightContainer;
		private GroupElement m_scrollLeftContainer;

		/// <summary>
		/// The button side length in dp. It stays 0, giving zero-sized buttons, until the container
		/// sets it from the viewport height.
		/// </summary>
		private float m_scrollButtonSize;

		public AudioViewWindow(Context context)
			: base(context)
		{
			this.Initialize();
		}

		public AudioViewWindow(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
			this.Initialize();
		}

		public AudioViewWindow(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
			this.Initialize();
		}

		/// <summary>
		/// True while the user is dragging the hosted scroll view.
		/// </summary>
		public bool AudioViewDragging => m_scrollView.UserDragging;

		public IAudioViewWindow AudioViewContainer => m_audioViewContainer;

		public float ScrollToEndButtonSize
		{
			get => m_scrollButtonSize;
			set
			{
				if (value == m_scrollButtonSize)
				{
					return;
				}

				m_scrollButtonSize = value;
				this.PositionScrollButtonContainers();
			}
		}

		private AudioView AudioView => m_audioViewContainer.AudioView;

		public bool ScrollToEndButtonVisible
		{
			get => m_scrollToEndContainer.Visible;
			set => m_scrollToEndContainer.Visible = value;
		}

		public bool ScrollRightToCursorButtonVisible
		{
			get => m_scrollRightContainer.Visible;
			set => m_scrollRightContainer.Visible = value;
		}

		public bool ScrollLeftToCursorButtonVisible
		{
			get => m_scrollLeftContainer.Visible;
			set => m_scrollLeftContainer.Visible = value;
		}

		/// <summary>
		/// The element gets right and bottom borders only, 1/UIScale dp wide. AddView puts it on
		/// top of the z-order, so the three buttons are then brought back above it.
		/// </summary>
		public SectionNumberElement CreateSectionNumberElement()
		{
			var sectionNumberElement = new SectionNumberElement(this.Context);

			float borderWidth = 1f / PlatformUtilsBase.SharedInstance.UIScale;
			sectionNumberElement.SetBorderWidths(0, 0, borderWidth, borderWidth);

			this.AddView(sectionNumberElement);
			m_scrollToEndContainer.BringToFront();
			m_scrollLeftContainer.BringToFront();
			m_scrollRightContainer.BringToFront();

			return sectionNumberElement;
		}

		/// <summary>
		/// The buttons are repositioned before listeners are told, because their right-aligned
		/// bounds depend on the new width.
		/// </summary>
		protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			base.OnSizeChanged(w, h, oldw, oldh);

			this.PositionScrollButtonContainers();
			this.OnSizeChanged(new SizeChangeEventArgs(w, h, oldw, oldh));
		}

		protected void OnSizeChanged(SizeChangeEventArgs e)
		{
			this.SizeChanged?.Invoke(this, e);
		}

		private void ScrollToEndContainer_Touch(object sender, global::Android.Views.View.TouchEventArgs e)
		{
			this.AudioView.ScrollToFollowRecordPosition();
		}

		/// <summary>
		/// The left and right cursor buttons do the same thing, an animated scroll of the cursor
		/// into view, and differ only in where they sit.
		/// </summary>
		private void ScrollLeftContainer_Touch(object sender, global::Android.Views.View.TouchEventArgs e)
		{
			this.AudioView.ScrollCursorIntoView(true);
		}

		private void ScrollRightContainer_Touch(object sender, global::Android.Views.View.TouchEventArgs e)
		{
			this.AudioView.ScrollCursorIntoView(true);
		}

		/// <summary>
		/// The scroll-to-end and scroll-right buttons share one square at the top-right corner, and
		/// the scroll-left button sits at the top-left. Child 1 is the arrow because
		/// BuildScrollButton adds the background first. Example: a window 400dp wide with a 48dp
		/// size gives bounds at X 352. The arrow then gets a 24dp width and a 24dp margin on the
		/// side named in its layout params.
		/// </summary>
		private void PositionScrollButtonContainers()
		{
			var width = AndroidUtils.ConvertPxToDp(this.Width);
			var bounds = new RectangleF(width - m_scrollButtonSize, 0, m_scrollButtonSize, m_scrollButtonSize);
			m_scrollToEndContainer.Bounds = bounds;
			var endArrow = m_scrollToEndContainer.GetChildAt(1);
			var endLP = (RelativeLayout.LayoutParams)endArrow.LayoutParameters;
			endLP.LeftMargin = AndroidUtils.ConvertDpToPxInt(m_scrollButtonSize / 2);
			endLP.Width = AndroidUtils.ConvertDpToPxInt(m_scrollButtonSize / 2);
			endArrow.LayoutParameters = endLP;

			m_scrollRightContainer.Bounds = bounds;
			var scrollRightArrow = m_scrollRightContainer.GetChildAt(1);
			var scrollRightLP = (RelativeLayout.LayoutParams)scrollRightArrow.LayoutParameters;
			scrollRightLP.LeftMargin = AndroidUtils.ConvertDpToPxInt(m_scrollButtonSize / 2);
			scrollRightLP.Width = AndroidUtils.ConvertDpToPxInt(m_scrollButtonSize / 2);
			scrollRightArrow.LayoutParameters = scrollRightLP;

			m_scrollLeftContainer.Bounds = new RectangleF(0, 0, m_scrollButtonSize, m_scrollButtonSize);
			var scrollLeftArrow = m_scrollLeftContainer.GetChildAt(1);
			var scrollLeftLP = (RelativeLayout.LayoutParams)scrollLeftArrow.LayoutParameters;
			scrollLeftLP.RightMargin = AndroidUtils.ConvertDpToPxInt(m_scrollButtonSize / 2);
			scrollLeftLP.Width = AndroidUtils.ConvertDpToPxInt(m_scrollButtonSize / 2);
			scrollLeftArrow.LayoutParameters = scrollLeftLP;
		}

		/// <summary>
		/// The background gradient fills the container while the arrow fits its own width. A
		/// rotation of 180 flips both images for the left-pointing button. The order in which the
		/// children are added matters, because positioning looks the arrow up as child 1.
		/// </summary>
		private GroupElement BuildScrollButton(float rotation = 0f)
		{
			var containerView = new GroupElement(this.Context);
			var backgroundImageView = new ImageView(this.Context);
			backgroundImageView.SetScaleType(ImageView.ScaleType.CenterCrop);
			backgroundImageView.SetImageDrawable(this.Context.Resources.GetDrawable(Resource.Drawable.back_gradient_2, null));
			backgroundImageView.Rotation = rotation;
			backgroundImageView.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			containerView.AddView(backgroundImageView);

			var arrowImageView = new ImageView(this.Context);
			arrowImageView.SetScaleType(ImageView.ScaleType.CenterInside);
			arrowImageView.SetImageResource(Resource.Drawable.arrow);
			arrowImageView.SetColorFilter(this.Context.Resources.GetColor(
				AudioNote.Platform.Droid.Resource.Color.idealForgroundColor, null),
				PorterDuff.Mode.SrcAtop);
			arrowImageView.Rotation = rotation;
			var arrowLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
			arrowImageView.LayoutParameters = arrowLayoutParams;
			containerView.AddView(arrowImageView);

			return containerView;
		}

		private void Initialize()
		{
			// Replaces the layout params with a RelativeLayout type only when they are not already
			// one.
			if (!(this.LayoutParameters is LayoutParams))
			{
				this.LayoutParameters = new LayoutParams(0, 0);
			}

			m_scrollToEndContainer = this.BuildScrollButton();
			m_scrollToEndContainer.Touch += this.ScrollToEndContainer_Touch;
			m_scrollRightContainer = this.BuildScrollButton();
			m_scrollRightContainer.Touch += this.ScrollRightContainer_Touch;
			m_scrollLeftContainer = this.BuildScrollButton(180f);
			m_scrollLeftContainer.Touch += this.ScrollLeftContainer_Touch;

			m_scrollView = new ANHorizontalScrollView(this.Context);
			m_scrollView.LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);

			m_audioViewContainer = new AudioViewContainer(LayoutParams.MatchParent, LayoutParams.MatchParent, this);
			m_scrollView.AddView(m_audioViewContainer);

			// The scroll view is added first so that the buttons added after it draw on top of the
			// content.
			this.AddView(m_scrollView);
			this.AddView(m_scrollToEndContainer);
			this.AddView(m_scrollLeftContainer);
			this.AddView(m_scrollRightContainer);
		}
	}

	/// <summary>
	/// Sizes are in pixels, as RelativeLayout.OnSizeChanged gives them. The old sizes are 0 on the
	/// first layout pass, which Window_SizeChanged relies on.
	/// </summary>
	internal class SizeChangeEventArgs : EventArgs
	{
		public SizeChangeEventArgs(int width, int height, int oldWidth, int oldHeight)
		{
			this.Width = width;
			this.Height = height;
			this.OldWidth = oldWidth;
			this.OldHeight = oldHeight;
		}

		public int Width { get; }

		public int Height { get; }

		public int OldWidth { get; }

		public int OldHeight { get; }
	}

	internal abstract class BorderedViewElement : ViewElement
	{
		private System.Drawing.Color backgroundColour;
		private System.Drawing.Color borderColour;

		public BorderedViewElement(Context context)
			: base(context)
		{
			this.Initialize();
		}

		public BorderedViewElement(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
			this.Initialize();
		}

		public BorderedViewElement(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
			this.Initialize();
		}

		/// <summary>
		/// The background is rebuilt only when the colour actually changes. BorderColour and
		/// SetBorderWidths behave the same way.
		/// </summary>
		public override System.Drawing.Color BackgroundColour
		{
			get => backgroundColour;
			set
			{
				if (backgroundColour != value)
				{
					backgroundColour = value;
					this.ApplyStyle();
				}
			}
		}

		public System.Drawing.Color BorderColour
		{
			get => borderColour;
			set
			{
				if (borderColour != value)
				{
					borderColour = value;
					this.ApplyStyle();
				}
			}
		}

		public float BorderTopWidth { get; private set; }

		public float BorderRightWidth { get; private set; }

		public float BorderBottomWidth { get; private set; }

		public float BorderLeftWidth { get; private set; }

		/// <summary>
		/// Widths are in dp and are converted to pixels only when the background is built.
		/// </summary>
		public void SetBorderWidths(float left, float top, float right, float bottom)
		{
			if (left != this.BorderLeftWidth || top != this.BorderTopWidth || right != this.BorderRightWidth || bottom != this.BorderBottomWidth)
			{
				this.BorderLeftWidth = left;
				this.BorderTopWidth = top;
				this.BorderRightWidth = right;
				this.BorderBottomWidth = bottom;
				this.ApplyStyle();
			}
		}

		private void Initialize()
		{
		}

		/// <summary>
		/// When any border is non-zero, the border colour fills the bottom layer and the background
		/// colour is inset above it by each border width. Borders of 0, 0, 1, 1 therefore show 1dp
		/// border lines along the right and bottom. With no borders, the plain colour is used.
		/// </summary>
		private void ApplyStyle()
		{
			var backgroundColour = new Color(this.backgroundColour.ToArgb());
			var borderColour = new Color(this.borderColour.ToArgb());

			using (var colourDrawable = new ColorDrawable(backgroundColour))
			{
				if (this.BorderLeftWidth != 0f || this.BorderTopWidth != 0 || this.BorderRightWidth != 0 || this.BorderBottomWidth != 0)
				{
					using (var borderDrawable = new ColorDrawable(borderColour))
					{
						var layers = new Drawable[] { borderDrawable, colourDrawable };

						using (var layerDrawable = new LayerDrawable(layers))
						{
							layerDrawable.SetLayerInset(1,
									   AndroidUtils.ConvertDpToPxInt(this.BorderLeftWidth),
									   AndroidUtils.ConvertDpToPxInt(this.BorderTopWidth),
									   AndroidUtils.ConvertDpToPxInt(this.BorderRightWidth),
									   AndroidUtils.ConvertDpToPxInt(this.BorderBottomWidth));

							this.Background = layerDrawable;
						}
					}
				}
				else
				{
					this.Background = colourDrawable;
				}
			}
		}
	}

	internal class GroupElement : ViewElement, IAudioViewGroupView
	{
		public GroupElement(Context context)
			: base(context)
		{
			this.Initialize();
		}

		public GroupElement(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
			this.Initialize();
		}

		public GroupElement(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
			this.Initialize();
		}

		private void Initialize()
		{
			// Not Implemented
		}
	}

	internal class ChunkElement : ViewElement, IAudioViewChunkView
	{
		public ChunkElement(Context context) : base(context)
		{
			this.Initialize();
		}

		public ChunkElement(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			this.Initialize();
		}

		public ChunkElement(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			this.Initialize();
		}

		public System.Drawing.Color BorderColour
		{
			get;private set;
		}

		public System.Drawing.Color FillColour
		{
			get; private set;
		}

		public bool GradientEnabled
		{
			get; private set;
		}

		public System.Drawing.Color GradientLightColour
		{
			get; private set;
		}

		public System.Drawing.Color GradientDarkColour
		{
			get; private set;
		}

		/// <summary>
		/// Opacity maps straight onto the view's Alpha.
		/// </summary>
		public float Opacity
		{
			get => this.Alpha;
			set => this.Alpha = value;
		}

		/// <summary>
		/// Re-sending the same solid colours does nothing, but switching from gradient mode always
		/// rebuilds. The stored gradient colours are kept but are no longer used.
		/// </summary>
		public void SetColours(System.Drawing.Color borderColour, System.Drawing.Color fillColour)
		{
			if (borderColour == this.BorderColour && fillColour == this.FillColour && !this.GradientEnabled)
			{
				return;
			}

			this.BorderColour = borderColour;
			this.FillColour = fillColour;
			this.GradientEnabled = false;

			using (var chunkDrawable = this.BuildChunkDrawable(borderColour, fillColour))
			{
				this.Background = chunkDrawable;
			}
		}

		/// <summary>
		/// This is the gradient counterpart of the solid setter above. It skips the rebuild only
		/// when gradient mode is already on with the same colours.
		/// </summary>
		public void SetColours(System.Drawing.Color borderColour, System.Drawing.Color gradientLightColour, System.Drawing.Color gradientDarkColour)
		{
			if (borderColour == this.BorderColour && gradientLightColour == this.GradientLightColour && gradientDarkColour == this.GradientDarkColour && this.GradientEnabled)
			{
				return;
			}

			this.BorderColour = borderColour;
			this.GradientLightColour = gradientLightColour;
			this.GradientDarkColour = gradientDarkColour;
			this.GradientEnabled = true;

			using (var chunkDrawable = this.BuildChunkDrawable(borderColour, gradientLightColour, gradientDarkColour))
			{
				this.Background = chunkDrawable;
			}
		}

		private void Initialize()
		{
			// Not Implemented
		}

		private Drawable BuildChunkDrawable(System.Drawing.Color borderColour, System.Drawing.Color fillColour)
		{
			// The stroke is 1dp, rounded to whole pixels.
			var strokeWidth = AndroidUtils.ConvertDpToPxInt(1f);

			var fillDrawable = new GradientDrawable();
			fillDrawable.SetColor(new Color(fillColour.ToArgb())); // sets fill colour
			fillDrawable.SetStroke(strokeWidth, new Color(borderColour.ToArgb())); // sets border colour

			return fillDrawable;
		}

		private Drawable BuildChunkDrawable(System.Drawing.Color borderColour, System.Drawing.Color gradientLightColour, System.Drawing.Color gradientDarkColour)
		{
			var strokeWidth = AndroidUtils.ConvertDpToPxInt(1f);
			var colours = new[] { gradientLightColour.ToArgb(), gradientDarkColour.ToArgb() };

			// The light colour is at the top and the dark colour at the bottom.
			var fillDrawable = new GradientDrawable(GradientDrawable.Orientation.TopBottom, colours);
			fillDrawable.SetStroke(strokeWidth, new Color(borderColour.ToArgb())); // sets border colour

			return fillDrawable;
		}
	}

	internal class CursorElement : ViewElement, IAudioViewCursorView
	{
		private System.Drawing.Color m_cursorColour;

		public CursorElement(Context context) : base(context)
		{
			this.Initialize();
		}

		public CursorElement(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			this.Initialize();
		}

		public CursorElement(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			this.Initialize();
		}

		/// <summary>
		/// An existing ColorDrawable is recoloured in place, and a new one is made only when the
		/// background is some other kind or missing.
		/// </summary>
		public System.Drawing.Color Colour
		{
			get => m_cursorColour;
			set
			{
				if (m_cursorColour != value)
				{
					m_cursorColour = value;
					var drawable = this.Background as ColorDrawable;
					var colour = new Color(value.ToArgb());
					if (drawable == null)
					{
						this.Background = new ColorDrawable(colour);
					}
					else
					{
						drawable.Color = colour;
					}
				}
			}
		}

		private void Initialize()
		{
			// Starting at Transparent means a first assignment of Transparent changes nothing and
			// creates no background.
			m_cursorColour = System.Drawing.Color.Transparent;
		}
	}
}
