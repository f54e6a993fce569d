/*
 * Preference item that writes itself to and reads itself from an XML element, copies another item,
 * and signals changes.
 */
using System;
using System.Xml;

namespace AudioNote.Util.Prefs
{
	internal interface IPreferencesItem
	{
		event EventHandler Changed;

		void WriteXml(XmlElement rootElement);
		void ReadXml(XmlElement rootElement);
		void CopyFrom(IPreferencesItem otherObject);
	}
}
