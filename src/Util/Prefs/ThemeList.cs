using System.Xml;

namespace AudioNote.Util.Prefs
{
	/// <summary>
	/// The themes that come with the app; the root element names the default and the classic theme.
	/// </summary>
	internal class ThemeList : PreferencesList<Theme>
	{
		private const string ATTR_NAME_DEFAULT = "default";
		private const string ATTR_NAME_CLASSIC = "classic";

		/// <summary>The theme new preferences use</summary>
		public Theme DefaultTheme { get; private set; }

		/// <summary>The theme of the versions that had no themes</summary>
		public Theme ClassicTheme { get; private set; }

		public override void ReadXml(XmlElement rootElement)
		{
			base.ReadXml(rootElement);
			// If the default attribute is missing or names no theme, the first theme is the
			// default; an empty list gives null.
			DefaultTheme = FindByName(rootElement.GetAttribute(ATTR_NAME_DEFAULT)) ?? (Count > 0 ? this[0] : null);
			// The classic theme has no fallback: it stays null when unnamed or not found.
			ClassicTheme = FindByName(rootElement.GetAttribute(ATTR_NAME_CLASSIC));
		}

		public override void WriteXml(XmlElement rootElement)
		{
			base.WriteXml(rootElement);
			if (DefaultTheme != null)
			{
				rootElement.SetAttribute(ATTR_NAME_DEFAULT, DefaultTheme.Name);
			}
			if (ClassicTheme != null)
			{
				rootElement.SetAttribute(ATTR_NAME_CLASSIC, ClassicTheme.Name);
			}
		}

		private Theme FindByName(string name)
		{
			foreach (Theme theme in this)
			{
				// When names repeat, the first theme with the name wins.
				if (theme.Name == name)
				{
					return theme;
				}
			}
			return null;
		}
	}
}
