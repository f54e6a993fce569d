// Assign an XML element name or attribute name to a field/property in a class.
using System;

namespace AudioNote.Util.Prefs {
	[System.Reflection.Obfuscation(Feature = "all", Exclude = true)]
    class ElementNameAttribute : Attribute
    {
		private string elementName;
		private bool allowCopy;

		public string ElementName {
			get { return elementName; }
			set { elementName = value; }
		}

		public bool AllowCopy {
			get { return allowCopy; }
			set { allowCopy = value; }
		}

		public ElementNameAttribute(string elementName)
		{
			this.elementName = elementName;
			// Copying stays allowed unless AllowCopy is set to false as a named argument.
			allowCopy = true;
		}
	}
}
