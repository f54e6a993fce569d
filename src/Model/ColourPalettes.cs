/*
 * Holds the fixed colour choices offered for the scribble pen, the scribble highlighter and the
 * colour template picker. Each class builds its own array in its constructor and exposes it only
 * as a read-only list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace AudioNote.Model
{
	/// <summary>
	/// The colours offered for the scribble pen.
	/// </summary>
	internal class ScribblePenColourPalette
	{
		public ScribblePenColourPalette()
		{
			// Every colour here is fully opaque; Color.Black is followed by five colours made from
			// three components each.
			Colours = Array.AsReadOnly(new Color[]
			{
				Color.Black, Color.FromArgb(0x1E, 0x5A, 0xC8), Color.FromArgb(0xD3, 0x2F, 0x2F),
				Color.FromArgb(0x38, 0x8E, 0x3C), Color.FromArgb(0x7B, 0x1F, 0xA2), Color.FromArgb(0xF5, 0x7C, 0x00)
			});
		}

		/// <summary>
		/// The list is read-only, so adding, removing or replacing a colour throws
		/// NotSupportedException.
		/// </summary>
		public IList<Color> Colours { get; private set; }
	}

	/// <summary>
	/// The colours offered for the scribble highlighter (translucent).
	/// </summary>
	internal class ScribbleHighlighterColourPalette
	{
		public ScribbleHighlighterColourPalette()
		{
			// Every colour has alpha 0x80, which is 128 of 255 and about half opacity, so strokes
			// underneath stay visible.
			Colours = Array.AsReadOnly(new Color[]
			{
				Color.FromArgb(0x80, 0xFF, 0xEB, 0x3B), Color.FromArgb(0x80, 0x76, 0xFF, 0x03),
				Color.FromArgb(0x80, 0xFF, 0x40, 0x81), Color.FromArgb(0x80, 0x40, 0xC4, 0xFF),
				Color.FromArgb(0x80, 0xFF, 0x9E, 0x40)
			});
		}

		public IList<Color> Colours { get; private set; }
	}

	/// <summary>
	/// The colours offered when adding a colour to a colour template.
	/// </summary>
	internal class ColourPickerPalette
	{
		public ColourPickerPalette()
		{
			// The first four colours match the preset chunk colours in ColourKey, and the ninth
			// and tenth match its preset section colours.
			Colours = Array.AsReadOnly(new Color[]
			{
				Color.FromArgb(0x3F, 0x7F, 0xE0), Color.FromArgb(0x4C, 0xB0, 0x50), Color.FromArgb(0xF0, 0x8C, 0x1E),
				Color.FromArgb(0xA0, 0x50, 0xC0), Color.FromArgb(0xE5, 0x39, 0x35), Color.FromArgb(0x00, 0x96, 0x88),
				Color.FromArgb(0x79, 0x55, 0x48), Color.FromArgb(0x60, 0x7D, 0x8B), Color.FromArgb(0xFF, 0xF3, 0xB0),
				Color.FromArgb(0xD6, 0xEA, 0xFF), Color.FromArgb(0xDC, 0xF5, 0xDC), Color.FromArgb(0xFC, 0xE4, 0xEC)
			});
		}

		public IList<Color> Colours { get; private set; }
	}
}
