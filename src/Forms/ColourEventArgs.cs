using System;
using AudioNote.Model;

namespace AudioNote.Forms
{
	/// <summary>
	/// Event args for an event passing a colour
	/// </summary>
	internal class ColourEventArgs : EventArgs
	{
		/// <summary>
		/// Colour
		/// </summary>
		public OptionalColour Colour { get; private set; }

		/// <summary>
		/// Set once here; handlers read the colour but cannot replace it.
		/// </summary>
		public ColourEventArgs(OptionalColour colour)
		{
			Colour = colour;
		}
	}
}
