using System;
using System.Drawing;

namespace AudioNote.View.Mobile.Window
{
	/// <summary>
	/// A window that shows scrolled content, such as the audio view's window: its client area and the
	/// part of it that is visible.
	/// </summary>
	internal interface IWindow : AudioNote.Forms.IWindow
	{
		/// <summary>
		/// Raised when <see cref="ClientRectangle"/> changes.
		/// </summary>
		event EventHandler ClientRectangleChanged;

		/// <summary>
		/// Raised when <see cref="VisibleArea"/> changes (scrolling or resizing).
		/// </summary>
		event EventHandler VisibleAreaChanged;

		/// <summary>
		/// Gets the rectangle of the window's client area.
		/// </summary>
		RectangleF ClientRectangle { get; }

		/// <summary>
		/// Gets the size of the window's content.
		/// </summary>
		SizeF ClientSize { get; }

		/// <summary>
		/// Gets the part of the content that is visible, in content coordinates.
		/// </summary>
		RectangleF VisibleArea { get; }
	}
}
