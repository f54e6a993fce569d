using System;
using System.Drawing;

namespace AudioNote.View.Mobile.Window
{
	/// <summary>
	/// A tap on a window, at a point of its content (in points).
	/// </summary>
	internal class XPTapEventArgs : EventArgs
	{
		public XPTapEventArgs(PointF location)
		{
			Location = location;
		}

		/// <summary>
		/// Gets the point tapped, in content coordinates.
		/// </summary>
		public PointF Location { get; private set; }
	}
}
