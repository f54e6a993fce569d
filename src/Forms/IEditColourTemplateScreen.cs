/*
 * Window contract for editing one colour template entry against a given palette, with list and
 * button refreshes.
 */
using System.Collections.Generic;

using AudioNote.Model;

namespace AudioNote.Forms
{
	internal interface IEditColourTemplateScreen : IWindow
	{
		void StartEditor(ColourKey.ColourType colourType, ColourKeyEntry entry,
			IList<System.Drawing.Color> colourPalette);

		void NotifyDataSetChanged();
		void UpdateButtonStates();
	}
}
