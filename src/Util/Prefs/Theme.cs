/*
 * Holds one theme's colours, flags and font as preferences that PreferencesGroup saves and loads
 * under the element name on each property. Two themes count as equal when every setting but Name
 * matches, with colours compared by ARGB value, so themes with different names can be equal.
 */
using System.Drawing;

namespace AudioNote.Util.Prefs
{
	/// <summary>
	/// A named set of display colours and font.
	/// </summary>
	internal class Theme : PreferencesGroup
	{
		/// <summary>
		/// Saved with the theme but left out of Equals and GetHashCode.
		/// </summary>
		[ElementName("Name")]
		public string Name { get; set; }

		[ElementName("ChunkColour")]
		public Color ChunkColour { get; set; }

		[ElementName("TextColour")]
		public Color TextColour { get; set; }

		[ElementName("AudioCursorColour")]
		public Color AudioCursorColour { get; set; }

		[ElementName("BackgroundColour")]
		public Color BackgroundColour { get; set; }

		[ElementName("GradientChunks")]
		public bool GradientChunks { get; set; }

		[ElementName("LineBetweenSections")]
		public bool LineBetweenSections { get; set; }

		[ElementName("SectionShadeDifference")]
		public int SectionShadeDifference { get; set; }

		[ElementName("Font")]
		public XPFontBase Font { get; set; }

		[ElementName("OverrideOSTheme")]
		public bool OverrideOSTheme { get; set; }

		[ElementName("ForegroundOSThemeColour")]
		public Color ForegroundOSThemeColour { get; set; }

		[ElementName("BackgroundOSThemeColour")]
		public Color BackgroundOSThemeColour { get; set; }

		/// <summary>
		/// Two themes are equal when their colours and font are (whatever their names).
		/// </summary>
		public override bool Equals(object obj)
		{
			Theme other = obj as Theme;
			// ToArgb compares colours by value alone, so a named colour and an unnamed one with
			// the same ARGB count as equal. Font goes through object.Equals, so two null fonts
			// match.
			return other != null
				&& ChunkColour.ToArgb() == other.ChunkColour.ToArgb()
				&& TextColour.ToArgb() == other.TextColour.ToArgb()
				&& AudioCursorColour.ToArgb() == other.AudioCursorColour.ToArgb()
				&& BackgroundColour.ToArgb() == other.BackgroundColour.ToArgb()
				&& GradientChunks == other.GradientChunks
				&& LineBetweenSections == other.LineBetweenSections
				&& SectionShadeDifference == other.SectionShadeDifference
				&& object.Equals(Font, other.Font)
				&& OverrideOSTheme == other.OverrideOSTheme
				&& ForegroundOSThemeColour.ToArgb() == other.ForegroundOSThemeColour.ToArgb()
				&& BackgroundOSThemeColour.ToArgb() == other.BackgroundOSThemeColour.ToArgb();
		}

		public override int GetHashCode()
		{
			// Uses three of the colours that Equals compares by ARGB, so equal themes get equal
			// hashes. For example, chunk and background both 0xFF000000 cancel to 0, and text
			// 0xFFFFFFFF then gives -1.
			return ChunkColour.ToArgb() ^ BackgroundColour.ToArgb() ^ TextColour.ToArgb();
		}
	}
}
