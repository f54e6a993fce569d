/*
 * Android font type whose XML constructor and WriteXml do nothing; GetDefaultFont returns a new
 * plain instance.
 */
using AudioNote.Util;
using System.Xml;

namespace AudioNote.Platform.Droid.Util
{
    class XPFont : XPFontBase
    {
		public XPFont() : base() { }

		public XPFont(XmlElement rootElement) { }

		public static XPFont GetDefaultFont()
		{
			return new XPFont();
		}

		public override void WriteXml(XmlElement rootElement)
		{
		}
	}
}
