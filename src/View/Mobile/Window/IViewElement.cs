using System.Drawing;
using AudioNote.Util;

namespace AudioNote.View.Mobile.Window
{
	/// <summary>
	/// An element of the audio view's layout (a platform-neutral model of a view): its bounds, visibility and child
	/// elements. While it has a native <see cref="View"/> it keeps that view in step with itself.
	/// </summary>
	internal interface IViewElement
	{
		/// <summary>
		/// Gets or sets the bounds, relative to the parent element, in points.
		/// </summary>
		RectangleF Bounds { get; set; }

		bool Visible { get; set; }

		/// <summary>
		/// Gets the child elements; an element added here gets a native view in this element's view.
		/// </summary>
		IListEx<IViewElement> ChildElements { get; }

		/// <summary>
		/// Gets or sets the native view showing this element (null while it has none).
		/// </summary>
		IAudioViewChildViewBase View { get; set; }

		/// <summary>
		/// Gets or sets the window whose views show this element and its children.
		/// </summary>
		IAudioViewWindow Window { get; set; }
	}

	/// <summary>
	/// An element that groups others.
	/// </summary>
	internal interface IGroupElement : IViewElement
	{
		Color BackgroundColour { get; set; }
	}

	/// <summary>
	/// A section of the audio view: holds the section's chunk elements.
	/// </summary>
	internal interface ISectionElement : IViewElement
	{
		Color BackgroundColour { get; set; }
		Color BorderColour { get; set; }
		float BorderWidth { get; set; }
	}

	/// <summary>
	/// A chunk of the audio view.
	/// </summary>
	internal interface IChunkElement : IViewElement
	{
		void SetColours(Color borderColour, Color fillColour);
		void SetColours(Color borderColour, Color gradientLightColour, Color gradientDarkColour);
		float Opacity { get; set; }
	}

	/// <summary>
	/// The cursor (time indicator) of the audio view.
	/// </summary>
	internal interface ICursorElement : IViewElement
	{
		Color Colour { get; set; }
	}

	/// <summary>
	/// The shade over the part of the audio view past the time limit.
	/// </summary>
	internal interface ITimeLimitElement : IViewElement
	{
		Color Colour { get; set; }
	}

	/// <summary>
	/// The number label of a section.
	/// </summary>
	internal interface ISectionNumberElement : IViewElement
	{
		string Text { get; set; }
		Color FillColour { get; set; }
		Color BorderColour { get; set; }
		Color TextColour { get; set; }

		SizeF GetPreferredSize();
	}
}
