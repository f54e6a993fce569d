using System.Xml;

namespace AudioNote.Util
{
	/// <summary>
	/// A font setting that a platform turns into its own font and saves in the preferences.
	/// </summary>
	internal abstract class XPFontBase
	{
		/// <summary>
		/// Writes the font setting into <paramref name="rootElement"/>.
		/// </summary>
		public abstract void WriteXml(XmlElement rootElement);
	}
}
