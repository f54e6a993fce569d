using System;
using System.Drawing;

namespace AudioNote.View
{
	/// <summary>
	/// Event arguments containing new and old bounds to pass as part of an HView event
	/// </summary>
	internal class BoundsChangedEventArgs : EventArgs
	{
		public RectangleF OldBounds { get; private set; }
		public RectangleF NewBounds { get; private set; }

		/// <summary>
		/// RectangleF is a value type, so these are copies unaffected by later bounds changes.
		/// </summary>
		public BoundsChangedEventArgs(RectangleF oldBounds, RectangleF newBounds)
		{
			OldBounds = oldBounds;
			NewBounds = newBounds;
		}
	}
}
