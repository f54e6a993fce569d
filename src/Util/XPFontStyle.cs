using System;

namespace AudioNote.Util
{
	/// <summary>
	/// Font styles.
	/// </summary>
	[Flags]
	internal enum XPFontStyle
	{
		/// <summary>
		/// Regular font.
		/// </summary>
		Regular = 0,
		/// <summary>
		/// Bits combine with |; for example Bold | Italic is 1 + 2 = 3.
		/// </summary>
		Bold = (1 << 0),
		Italic = (1 << 1),
		Underline = (1 << 2),
		Strikethrough = (1 << 3)
	}
}
