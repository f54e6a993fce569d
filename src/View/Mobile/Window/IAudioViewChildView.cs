using System.Linq;

namespace AudioNote.View.Mobile.Window
{
	/// <summary>
	/// Common base of every audio view subview. Children are added, removed and replaced as
	/// IViewElement models, not as views.
	/// </summary>
	internal interface IAudioViewChildViewBase
	{
		IViewElement Model { get; set; }
		bool Visible { get; set; }

		//The Bounds property in addition to the X, Y, Width and Height properties have been added for the Mobiles to make it
		//easier to create view classes that can be used on all 3 platforms. Using a single Bounds property allows us to change
		//the underling implementation from System.Drawing.RectangleF to RectangleD (or any other class) without having to touch
		//the View class implementations.
		System.Drawing.RectangleF Bounds { get; set; }

		/// <summary>
		/// Visible and Bounds are kept apart, so hiding a subview does not change its bounds.
		/// </summary>
		void AddChild(IViewElement item);
		void RemoveChild(IViewElement item);
		void ReplaceChild(IViewElement oldItem, IViewElement newItem);
	}

	/// <summary>
	/// Chunk view subview interface.
	/// </summary>
	internal interface IAudioViewChunkView : IAudioViewChildViewBase
	{
		/// <summary>
		/// Colours are read-only here; change them through SetColours.
		/// </summary>
		System.Drawing.Color BorderColour { get; }
		System.Drawing.Color FillColour { get; }
		/// <summary>
		/// True when the gradient colours apply; the gradient overload of SetColours sets them, the
		/// other sets a plain fill.
		/// </summary>
		bool GradientEnabled { get; }
		System.Drawing.Color GradientLightColour { get; }
		System.Drawing.Color GradientDarkColour { get; }
		void SetColours(System.Drawing.Color borderColour, System.Drawing.Color fillColour);
		void SetColours(System.Drawing.Color borderColour, System.Drawing.Color gradientLightColour, System.Drawing.Color gradientDarkColour);
		/// <summary>
		/// Opacity is set apart from the colours, so fading leaves them unchanged.
		/// </summary>
		float Opacity { get; set; }
	}

	/// <summary>
	/// Cursor (time indicator) subview interface.
	/// </summary>
	internal interface IAudioViewCursorView : IAudioViewChildViewBase
	{
		System.Drawing.Color Colour { get; set; }
	}

	/// <summary>
	/// Group subview interface.
	/// </summary>
	internal interface IAudioViewGroupView : IAudioViewChildViewBase
	{
		System.Drawing.Color BackgroundColour { get; set; }
	}

	/// <summary>
	/// Section number subview interface.
	/// </summary>
	internal interface IAudioViewSectionNumberView : IAudioViewChildViewBase
	{
		System.Drawing.Color BorderColour { get; set; }
		System.Drawing.Color FillColour { get; set; }
		System.Drawing.Color TextColour { get; set; }
		string Text { get; set; }

		/// <summary>
		/// GetPreferredSize only measures; use SizeToFit to apply a size.
		/// </summary>
		System.Drawing.SizeF GetPreferredSize();
		void SizeToFit();
	}

	/// <summary>
	/// Section subview interface.
	/// </summary>
	internal interface IAudioViewSectionView : IAudioViewChildViewBase
	{
		System.Drawing.Color BackgroundColour { get; set; }
		System.Drawing.Color BorderColour { get; set; }
		float BorderWidth { get; set; }
    }

	internal interface IAudioViewTimeLimitView : IAudioViewChildViewBase
	{
		System.Drawing.Color Colour { get; set; }
	}
}
