/*
 * Shows a section's number as a bordered label with a centred small TextView, together with a
 * proxy that the view layer uses in its place. The element measures its text to size itself. It
 * shifts its bounds by the border widths so that it overlaps the left and top border. The proxy
 * forwards colours, text, visibility and sizing to the element. It keeps bounds in container
 * coordinates and subtracts the container's visible left edge from X before passing them on; its
 * child-management calls do nothing.
 */
using System.Drawing;

using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using AudioNote.Platform.Droid.Util;
using AudioNote.View.Mobile.Window;

using SizeF = System.Drawing.SizeF;

namespace AudioNote.Platform.Droid.View.Mobile.Window
{
	internal class SectionNumberElement : BorderedViewElement, IAudioViewSectionNumberView
	{
		private TextView textView;
		/// <summary>
		/// Padding in dp added to the measured text size by GetPreferredSize.
		/// </summary>
		private const float xPadding = 7;
		private const float yPadding = 3;

		public SectionNumberElement(Context context) : base(context)
		{
			Initialize();
		}

		public SectionNumberElement(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		public SectionNumberElement (Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize();
		}

		private void Initialize()
		{
			textView = new TextView(Context);
			// Fills the parent so that the centre gravity centres the text across the whole label.
			textView.LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
			textView.Gravity = GravityFlags.Center;
			textView.SetTextAppearance(global::Android.Resource.Style.TextAppearanceSmall);
			// Overrides the size from the text appearance with 12sp.
			textView.SetTextSize(ComplexUnitType.Sp, 12.0f);
			AddView(textView);
		}

		public Color FillColour
		{
			get { return BackgroundColour; }
			set { BackgroundColour = value; }
		}

		public Color TextColour
		{
			// Converts between System.Drawing and Android colours through their ARGB integer.
			get { return Color.FromArgb(textView.CurrentTextColor); }
			set { textView.SetTextColor(new global::Android.Graphics.Color(value.ToArgb())); }
		}

		public string Text
		{
			get { return textView.Text; }
			set { textView.Text = value; }
		}

		/// <summary>
		/// The getter and setter apply opposite offsets. With a left border of 2, setting X to 10
		/// stores 11.5, and reading it back gives 10 again, apart from any rounding from the pixel
		/// layout parameters.
		/// </summary>
		public override RectangleF Bounds
		{
			get
			{
				var bounds = base.Bounds;
				// this view always hugs the left and top border
				bounds.X -= (BorderLeftWidth - 0.5f); // the 0.5 is to account for border
				bounds.Y -= (BorderTopWidth - 0.5f);
				return bounds;
			}
			set
			{
				value.X += (BorderLeftWidth - 0.5f);
				value.Y += (BorderTopWidth - 0.5f);
				base.Bounds = value;
			}
		}

		public SizeF GetPreferredSize()
		{
            // Width and line height are measured in pixels and converted to dp before padding, so
            // the result is in the same units as Bounds.
            var width = textView.Paint.MeasureText(Text);
			int height = textView.LineHeight;

			return new SizeF (AndroidUtils.ConvertPxToDp(width) + xPadding,
				AndroidUtils.ConvertPxToDp(height) + yPadding);
		}

		public void SizeToFit()
		{
			// Keeps the current location and replaces only the size.
			Bounds = new RectangleF (Bounds.Location, GetPreferredSize ());
		}
	}

	#region Proxy

	internal class SectionNumberProxy : IAudioViewSectionNumberView, IAudioViewRemoveable
	{
		private readonly SectionNumberElement m_sectionNumberElement;
		private readonly AudioViewContainer m_containerView;
		/// <summary>
		/// Bounds as last requested, in container coordinates, before the visible-area shift.
		/// </summary>
		private RectangleF m_desiredBounds;

		public SectionNumberProxy(SectionNumberElement realView, AudioViewContainer container)
		{
			m_containerView = container;
			m_sectionNumberElement = realView;
			m_desiredBounds = new RectangleF ();
		}

		#region IAudioViewChildViewBase implementation

		public Color BorderColour
		{
			get { return m_sectionNumberElement.BorderColour; }
			set { m_sectionNumberElement.BorderColour = value; }
		}

		public Color FillColour
		{
			get { return m_sectionNumberElement.FillColour; }
			set { m_sectionNumberElement.FillColour = value; }
		}

		public Color TextColour
		{
			get { return m_sectionNumberElement.TextColour; }
			set { m_sectionNumberElement.TextColour = value; }
		}

		public string Text
		{
			get { return m_sectionNumberElement.Text; }
			set { m_sectionNumberElement.Text = value; }
		}
			
		public bool Visible
		{
			get { return m_sectionNumberElement.Visible; }
			set { m_sectionNumberElement.Visible = value; }
		}

		/// <summary>
		/// The getter returns the unshifted value, so callers read back what they set. The element
		/// sits at X minus VisibleArea.Left as it was at the time of setting: for example, 500 with
		/// the area starting at 300 places it at 200.
		/// </summary>
		public RectangleF Bounds
		{
			get { return m_desiredBounds; }
			set
			{
				m_desiredBounds = value;
				value.X -= m_containerView.VisibleArea.Left;
				m_sectionNumberElement.Bounds = value;
			}
		}

		public IViewElement Model
		{
			get { return m_sectionNumberElement.Model; }
			set { m_sectionNumberElement.Model = value; }
		}

		#endregion

		#region IAudioViewSectionNumberView implementation

		public SizeF GetPreferredSize()
		{
			return m_sectionNumberElement.GetPreferredSize();
		}

		/// <summary>
		/// Acts on the element directly rather than through Bounds, so m_desiredBounds is left as
		/// it was.
		/// </summary>
		public void SizeToFit()
		{
			m_sectionNumberElement.SizeToFit ();
		}

		#endregion

		#region IAudioViewSectionView implementation

		public void AddChild(IViewElement item)
		{
			// do nothing - this is a button
		}

		public void RemoveChild(IViewElement item)
		{
			// do nothing - this is a button
		}

		public void ReplaceChild(IViewElement oldItem, IViewElement newItem)
		{
			// do nothing - this is a button
		}

		public void RemoveAllChildren()
		{
			// do nothing - this is a button
		}

		#endregion

		#region IAudioViewRemoveable implementation

		/// <summary>
		/// Detaches the wrapped element from its parent ViewGroup if it has one; an element with no
		/// parent is left alone.
		/// </summary>
		public void RemoveFromSuperview ()
		{
			var parent = m_sectionNumberElement.Parent as ViewGroup;
			if (parent != null)
				parent.RemoveView (m_sectionNumberElement);
		}

		#endregion
	}

	#endregion
}
