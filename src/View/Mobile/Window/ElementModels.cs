/*
 * Keeps the display properties of each kind of audio view element (group, section, chunk, cursor,
 * time limit shade, section number label) in fields and copies them onto the element's native
 * view. Each model's CreateNativeView asks Window for the matching kind of view. Every property
 * setter stores its value and then calls ApplyProperties. ApplyProperties writes all of that
 * model's fields to View when View is of the model's own view interface, and does nothing
 * otherwise. Values set while there is no such view stay in the fields until ApplyProperties next
 * runs.
 */
using System.Drawing;

namespace AudioNote.View.Mobile.Window
{
	/// <summary>
	/// An element grouping others (the audio view's root, its sections and its section numbers).
	/// </summary>
	internal class GroupElementModel : ViewElementModel, IGroupElement
	{
		/// <summary>
		/// Held here as well as on the view, so the value is not lost while no view is attached.
		/// </summary>
		Color m_backgroundColour;

		public Color BackgroundColour
		{
			get { return m_backgroundColour; }
			set
			{
				m_backgroundColour = value;
				ApplyProperties();
			}
		}

		public override IAudioViewChildViewBase CreateNativeView()
		{
			return Window.CreateGroupView();
		}

		protected override void ApplyProperties()
		{
			// The as cast gives null when View is unset or of another kind; then nothing is
			// written and the fields keep their values.
			IAudioViewGroupView view = View as IAudioViewGroupView;
			if (view != null)
			{
				view.BackgroundColour = m_backgroundColour;
			}
		}
	}

	/// <summary>
	/// A section: holds its chunks.
	/// </summary>
	internal class SectionElementModel : ViewElementModel, ISectionElement
	{
		Color m_backgroundColour;
		Color m_borderColour;
		float m_borderWidth;

		public Color BackgroundColour
		{
			get { return m_backgroundColour; }
			set
			{
				m_backgroundColour = value;
				ApplyProperties();
			}
		}

		public Color BorderColour
		{
			get { return m_borderColour; }
			set
			{
				m_borderColour = value;
				ApplyProperties();
			}
		}

		public float BorderWidth
		{
			get { return m_borderWidth; }
			set
			{
				m_borderWidth = value;
				ApplyProperties();
			}
		}

		public override IAudioViewChildViewBase CreateNativeView()
		{
			return Window.CreateSectionView();
		}

		protected override void ApplyProperties()
		{
			IAudioViewSectionView view = View as IAudioViewSectionView;
			if (view != null)
			{
				view.BackgroundColour = m_backgroundColour;
				view.BorderColour = m_borderColour;
				view.BorderWidth = m_borderWidth;
			}
		}
	}

	/// <summary>
	/// A chunk, filled with one colour or a gradient.
	/// </summary>
	internal class ChunkElementModel : ViewElementModel, IChunkElement
	{
		Color m_borderColour;
		Color m_fillColour;
		/// <summary>
		/// Used only while m_gradientEnabled is true; a later solid-colour SetColours leaves them
		/// as they were, but they are no longer sent to the view.
		/// </summary>
		Color m_gradientLightColour;
		Color m_gradientDarkColour;
		bool m_gradientEnabled;
		/// <summary>
		/// Starts at 1, so a chunk whose Opacity was never set gets 1 written to its view.
		/// </summary>
		float m_opacity = 1.0f;

		/// <summary>
		/// Read-only: border and fill change only through SetColours, which sets them together and
		/// applies them in one call.
		/// </summary>
		public Color BorderColour
		{
			get { return m_borderColour; }
		}

		public Color FillColour
		{
			get { return m_fillColour; }
		}

		public bool GradientEnabled
		{
			get { return m_gradientEnabled; }
		}

		public float Opacity
		{
			get { return m_opacity; }
			set
			{
				m_opacity = value;
				ApplyProperties();
			}
		}

		public void SetColours(Color borderColour, Color fillColour)
		{
			m_borderColour = borderColour;
			m_fillColour = fillColour;
			// Switching to a solid fill turns the gradient off. For example, after
			// SetColours(border, light, dark) and then SetColours(border, fill), ApplyProperties
			// calls the two-colour overload on the view.
			m_gradientEnabled = false;
			ApplyProperties();
		}

		public void SetColours(Color borderColour, Color gradientLightColour, Color gradientDarkColour)
		{
			m_borderColour = borderColour;
			m_gradientLightColour = gradientLightColour;
			m_gradientDarkColour = gradientDarkColour;
			m_gradientEnabled = true;
			ApplyProperties();
		}

		public override IAudioViewChildViewBase CreateNativeView()
		{
			return Window.CreateChunkView();
		}

		protected override void ApplyProperties()
		{
			IAudioViewChunkView view = View as IAudioViewChunkView;
			if (view != null)
			{
				// The flag picks which view overload gets the colours; opacity is written in both
				// cases.
				if (m_gradientEnabled)
				{
					view.SetColours(m_borderColour, m_gradientLightColour, m_gradientDarkColour);
				}
				else
				{
					view.SetColours(m_borderColour, m_fillColour);
				}
				view.Opacity = m_opacity;
			}
		}
	}

	/// <summary>
	/// The cursor.
	/// </summary>
	internal class CursorElementModel : ViewElementModel, ICursorElement
	{
		Color m_colour;

		public Color Colour
		{
			get { return m_colour; }
			set
			{
				m_colour = value;
				ApplyProperties();
			}
		}

		public override IAudioViewChildViewBase CreateNativeView()
		{
			return Window.CreateCursorView();
		}

		protected override void ApplyProperties()
		{
			IAudioViewCursorView view = View as IAudioViewCursorView;
			if (view != null)
			{
				view.Colour = m_colour;
			}
		}
	}

	/// <summary>
	/// The shade past the time limit.
	/// </summary>
	internal class TimeLimitElementModel : ViewElementModel, ITimeLimitElement
	{
		Color m_colour;

		public Color Colour
		{
			get { return m_colour; }
			set
			{
				m_colour = value;
				ApplyProperties();
			}
		}

		public override IAudioViewChildViewBase CreateNativeView()
		{
			return Window.CreateTimeLimitView();
		}

		protected override void ApplyProperties()
		{
			IAudioViewTimeLimitView view = View as IAudioViewTimeLimitView;
			if (view != null)
			{
				view.Colour = m_colour;
			}
		}
	}

	/// <summary>
	/// The number label of a section.
	/// </summary>
	internal class SectionNumberElementModel : ViewElementModel, ISectionNumberElement
	{
		string m_text;
		Color m_fillColour;
		Color m_borderColour;
		Color m_textColour;

		public string Text
		{
			get { return m_text; }
			set
			{
				m_text = value;
				ApplyProperties();
			}
		}

		public Color FillColour
		{
			get { return m_fillColour; }
			set
			{
				m_fillColour = value;
				ApplyProperties();
			}
		}

		public Color BorderColour
		{
			get { return m_borderColour; }
			set
			{
				m_borderColour = value;
				ApplyProperties();
			}
		}

		public Color TextColour
		{
			get { return m_textColour; }
			set
			{
				m_textColour = value;
				ApplyProperties();
			}
		}

		/// <summary>
		/// Gets the size the label needs for its text (empty while it has no view to measure it).
		/// </summary>
		public SizeF GetPreferredSize()
		{
			IAudioViewSectionNumberView view = View as IAudioViewSectionNumberView;
			// Measuring needs the native view; with no view of this kind attached, callers get
			// zero width and height.
			return view != null ? view.GetPreferredSize() : SizeF.Empty;
		}

		public override IAudioViewChildViewBase CreateNativeView()
		{
			return Window.CreateSectionNumberView();
		}

		protected override void ApplyProperties()
		{
			// Any one setter writes all four values, so setting Text alone also resends the three
			// colours.
			IAudioViewSectionNumberView view = View as IAudioViewSectionNumberView;
			if (view != null)
			{
				view.Text = m_text;
				view.FillColour = m_fillColour;
				view.BorderColour = m_borderColour;
				view.TextColour = m_textColour;
			}
		}
	}
}
