using System.Xml;

namespace AudioNote.Util
{
	/// <summary>
	/// A font that can be saved in the preferences. The platform's XPFont holds the font itself.
	/// </summary>
	internal abstract class XPFontBase
	{
		/// <summary>
		/// Creates the platform font saved in an XML element.
		/// </summary>
		public static XPFontBase Create(XmlElement rootElement)
		{
			// Always builds the Android XPFont.
			return new Platform.Droid.Util.XPFont(rootElement);
		}

		/// <summary>
		/// Writes the font into an XML element.
		/// </summary>
		public abstract void WriteXml(XmlElement rootElement);

		/// <summary>
		/// Two fonts are equal when they are saved the same way.
		/// </summary>
		public override bool Equals(object obj)
		{
			XPFontBase other = obj as XPFontBase;
			// Fonts of different concrete types are never equal, even when they write the same
			// XML.
			return other != null && other.GetType() == GetType() && GetXml(other) == GetXml(this);
		}

		public override int GetHashCode()
		{
			// The hash comes from the same XML string as Equals, so equal fonts hash alike.
			return GetXml(this).GetHashCode();
		}

		private static string GetXml(XPFontBase font)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement element = doc.CreateElement("Font");
			font.WriteXml(element);
			// The compared string is the element's InnerXml. The element name "Font" and the
			// scratch document play no part.
			return element.InnerXml;
		}
	}
}
