using System;
using System.Drawing;
using System.Globalization;
using System.Xml;

using AudioNote.Util.Prefs;

namespace AudioNote.Model
{
	/// <summary>
	/// One colour of a <see cref="ColourKey"/> with the meaning the user gave it.
	/// </summary>
	internal class ColourKeyEntry : IPreferencesItem, ICloneable
	{
		const string ATTR_NAME_COLOUR = "colour";
		const string ATTR_NAME_LABEL = "label";

		Color m_colour;
		string m_label;

		/// <summary>
		/// Raised when the colour or label changes.
		/// </summary>
		public event EventHandler Changed;

		/// <summary>
		/// Initialises an entry with no colour and no label.
		/// </summary>
		public ColourKeyEntry() : this(Color.Empty, string.Empty)
		{
		}

		/// <summary>
		/// Initialises an entry with the given colour and label.
		/// </summary>
		public ColourKeyEntry(Color colour, string label)
		{
			m_colour = colour;
			m_label = label ?? string.Empty;
		}

		public Color Colour
		{
			get { return m_colour; }
			set
			{
				// Color's != also compares the colour name, so setting Color.Red over an unnamed
				// FromArgb colour with the same value still raises Changed.
				if (m_colour != value)
				{
					m_colour = value;
					OnChanged();
				}
			}
		}

		public string Label
		{
			get { return m_label; }
			set
			{
				value = value ?? string.Empty;
				if (m_label != value)
				{
					m_label = value;
					OnChanged();
				}
			}
		}

		public object Clone()
		{
			return new ColourKeyEntry(m_colour, m_label);
		}

		public void CopyFrom(IPreferencesItem otherObject)
		{
			ColourKeyEntry other = otherObject as ColourKeyEntry;
			if (other != null)
			{
				Colour = other.Colour;
				Label = other.Label;
			}
		}

		/// <summary>
		/// Writes the colour (as #AARRGGBB) and the label as attributes of <paramref name="rootElement"/>.
		/// </summary>
		public void WriteXml(XmlElement rootElement)
		{
			// Opaque red is written as "#FFFF0000".
			rootElement.SetAttribute(ATTR_NAME_COLOUR, "#" + m_colour.ToArgb().ToString("X8", CultureInfo.InvariantCulture));
			rootElement.SetAttribute(ATTR_NAME_LABEL, m_label);
		}

		public void ReadXml(XmlElement rootElement)
		{
			string colour = rootElement.GetAttribute(ATTR_NAME_COLOUR).TrimStart('#');
			int argb;
			// An unreadable or missing colour leaves the current colour. The label is always
			// replaced, with empty when it is missing.
			if (int.TryParse(colour, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out argb))
			{
				// Six hex digits or fewer are read as RGB and made opaque: "FF0000" becomes
				// 0xFFFF0000. Eight digits keep their alpha.
				if (colour.Length <= 6)
				{
					argb = unchecked(argb | (int)0xFF000000);
				}

				Colour = Color.FromArgb(argb);
			}

			Label = rootElement.GetAttribute(ATTR_NAME_LABEL);
		}

		/// <summary>
		/// Two entries are equal when they have the same colour value and label.
		/// </summary>
		public override bool Equals(object obj)
		{
			ColourKeyEntry other = obj as ColourKeyEntry;
			// This compares ARGB values, so a named colour equals an unnamed one of the same
			// value; GetHashCode uses the same inputs.
			return other != null && other.m_colour.ToArgb() == m_colour.ToArgb() && other.m_label == m_label;
		}

		public override int GetHashCode()
		{
			return m_colour.ToArgb() ^ m_label.GetHashCode();
		}

		protected virtual void OnChanged()
		{
			if (Changed != null)
			{
				Changed(this, new EventArgs());
			}
		}
	}
}
