using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

using AudioNote.Util.Prefs;

namespace AudioNote.Model
{
	/// <summary>
	/// A colour key (colour template): the colours a user marks chunks and sections with, each with its meaning.
	/// </summary>
	internal class ColourKey : IPreferencesItem, ICloneable
	{
		/// <summary>
		/// Which list of colours.
		/// </summary>
		public enum ColourType
		{
			Chunk,
			Section
		}

		/// <summary>
		/// What <see cref="CompareTo"/> compares. <see cref="Exact"/>: the names and every list in the same order;
		/// <see cref="Entries"/>: the same entries in each list in any order; <see cref="Name"/>: the names,
		/// ignoring case.
		/// </summary>
		[Flags]
		public enum CompareFlags
		{
			/// <summary>
			/// Each flag is its own bit, so flags can be combined. CompareTo requires every flag
			/// that is set to hold; with no flag set, any non-null key matches.
			/// </summary>
			Exact = 1,
			Entries = 2,
			Name = 4
		}

		/// <summary>
		/// These attribute and element names are the stored XML format. Renaming one means existing
		/// preferences no longer read back.
		/// </summary>
		const string ATTR_NAME_NAME = "name";
		const string ATTR_NAME_PREDEFINED = "predefined";
		const string ATTR_NAME_USER_EDITABLE = "editable";
		const string ELEMENT_NAME_CHUNK_COLOURS = "ChunkColours";
		const string ELEMENT_NAME_SECTION_COLOURS = "SectionColours";
		const string ELEMENT_NAME_TEXT_COLOURS = "TextColours";

		/// <summary>
		/// The chunk colours of the preset template.
		/// </summary>
		static readonly ColourKeyEntry[] s_presetChunkColours = new ColourKeyEntry[]
		{
			new ColourKeyEntry(Color.FromArgb(0x3F, 0x7F, 0xE0), "Important"),
			new ColourKeyEntry(Color.FromArgb(0x4C, 0xB0, 0x50), "Review"),
			new ColourKeyEntry(Color.FromArgb(0xF0, 0x8C, 0x1E), "Action"),
			new ColourKeyEntry(Color.FromArgb(0xA0, 0x50, 0xC0), "Question")
		};

		/// <summary>
		/// The section background colours of the preset template.
		/// </summary>
		static readonly ColourKeyEntry[] s_presetSectionColours = new ColourKeyEntry[]
		{
			new ColourKeyEntry(Color.FromArgb(0xFF, 0xF3, 0xB0), "Key section"),
			new ColourKeyEntry(Color.FromArgb(0xD6, 0xEA, 0xFF), "Example")
		};

		string m_name;
		bool m_preDefined;
		bool m_userEditable;
		PreferencesList<ColourKeyEntry> m_chunkColours;
		PreferencesList<ColourKeyEntry> m_sectionBGColours;
		PreferencesList<ColourKeyEntry> m_textColours;

		/// <summary>
		/// Raised when the name or any list of colours changes.
		/// </summary>
		public event EventHandler ColourKeyChanged;

		/// <summary>
		/// Raised with <see cref="ColourKeyChanged"/>, for the preferences.
		/// </summary>
		public event EventHandler Changed;

		/// <summary>
		/// Initialises an unnamed, user-editable key with no colours.
		/// </summary>
		public ColourKey()
		{
			// Name is never null, because the constructor and the setter both turn null into
			// empty. GetHashCode relies on that when it trims the name.
			m_name = string.Empty;
			m_userEditable = true;
			m_chunkColours = new PreferencesList<ColourKeyEntry>();
			m_sectionBGColours = new PreferencesList<ColourKeyEntry>();
			m_textColours = new PreferencesList<ColourKeyEntry>();

			// Any change inside a list is passed on as ColourKeyChanged and Changed.
			m_chunkColours.Changed += List_Changed;
			m_sectionBGColours.Changed += List_Changed;
			m_textColours.Changed += List_Changed;
		}

		#region Properties

		public string Name
		{
			get { return m_name; }
			set
			{
				// Null is stored as empty. The check below is ordinal and case-sensitive, so a
				// change of case alone still raises the events, although CompareNames calls such
				// names equal.
				value = value ?? string.Empty;
				if (m_name != value)
				{
					m_name = value;
					OnColourKeyChanged(new EventArgs());
				}
			}
		}

		/// <summary>
		/// Gets the name the key is shown by in lists.
		/// </summary>
		public string DisplayName
		{
			get { return m_name; }
		}

		/// <summary>
		/// Gets or sets whether the key is one of the templates that come with the app.
		/// </summary>
		public bool PreDefined
		{
			get { return m_preDefined; }
			// Unlike Name and the lists, this flag and UserEditable raise no change event.
			set { m_preDefined = value; }
		}

		/// <summary>
		/// Gets or sets whether the user may edit the key.
		/// </summary>
		public bool UserEditable
		{
			get { return m_userEditable; }
			set { m_userEditable = value; }
		}

		public PreferencesList<ColourKeyEntry> ChunkColours
		{
			get { return m_chunkColours; }
		}

		public PreferencesList<ColourKeyEntry> SectionBGColours
		{
			get { return m_sectionBGColours; }
		}

		public PreferencesList<ColourKeyEntry> TextColours
		{
			get { return m_textColours; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Gets the list of colours of the given type.
		/// </summary>
		public PreferencesList<ColourKeyEntry> GetColourList(ColourType type)
		{
			// Text colours have no ColourType and can't be reached here; any other value throws.
			switch (type)
			{
				case ColourType.Chunk:
					return m_chunkColours;
				case ColourType.Section:
					return m_sectionBGColours;
				default:
					throw new ArgumentOutOfRangeException("type");
			}
		}

		/// <summary>
		/// Replaces the chunk and section colours with the preset ones.
		/// </summary>
		public void LoadPresetColours()
		{
			// The presets are cloned so that edits to this key's entries never change the shared
			// static arrays. Text colours are left as they were.
			m_chunkColours.Clear();
			m_chunkColours.AddRange(CloneEntries(s_presetChunkColours));
			m_sectionBGColours.Clear();
			m_sectionBGColours.AddRange(CloneEntries(s_presetSectionColours));
		}

		/// <summary>
		/// Compares this key with <paramref name="key"/> as <paramref name="flags"/> say; every flag given must
		/// hold.
		/// </summary>
		public bool CompareTo(ColourKey key, CompareFlags flags)
		{
			if (key == null)
			{
				return false;
			}

			// Exact still compares names ignoring case and surrounding spaces; only the list
			// comparison depends on order.
			if ((flags & CompareFlags.Exact) != 0)
			{
				if (!CompareNames(m_name, key.m_name) || !ListsEqual(m_chunkColours, key.m_chunkColours) ||
					!ListsEqual(m_sectionBGColours, key.m_sectionBGColours) || !ListsEqual(m_textColours, key.m_textColours))
				{
					return false;
				}
			}

			if ((flags & CompareFlags.Name) != 0 && !CompareNames(m_name, key.m_name))
			{
				return false;
			}

			if ((flags & CompareFlags.Entries) != 0)
			{
				if (!SameEntries(m_chunkColours, key.m_chunkColours) || !SameEntries(m_sectionBGColours, key.m_sectionBGColours) ||
					!SameEntries(m_textColours, key.m_textColours))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Compares two template names, ignoring case and surrounding spaces.
		/// </summary>
		public static bool CompareNames(string name1, string name2)
		{
			// Null counts as empty, so null, "" and "  " all match. The comparison uses the
			// current culture, so the result can differ between cultures.
			return string.Compare((name1 ?? string.Empty).Trim(), (name2 ?? string.Empty).Trim(),
				StringComparison.CurrentCultureIgnoreCase) == 0;
		}

		public object Clone()
		{
			ColourKey clone = new ColourKey();
			clone.CopyFrom(this);
			return clone;
		}

		public void CopyFrom(IPreferencesItem otherObject)
		{
			ColourKey other = otherObject as ColourKey;
			// Copying from another type, or from this same key, does nothing.
			if (other == null || other == this)
			{
				return;
			}

			m_preDefined = other.m_preDefined;
			m_userEditable = other.m_userEditable;
			// Name goes through its setter so that a rename raises the events; the two flags above
			// were copied without one.
			Name = other.m_name;
			m_chunkColours.CopyFrom(other.m_chunkColours);
			m_sectionBGColours.CopyFrom(other.m_sectionBGColours);
			m_textColours.CopyFrom(other.m_textColours);
		}

		/// <summary>
		/// Writes the key into <paramref name="rootElement"/>: the name and flags as attributes, each list of colours
		/// as a child element.
		/// </summary>
		public void WriteXml(XmlElement rootElement)
		{
			rootElement.SetAttribute(ATTR_NAME_NAME, m_name);
			rootElement.SetAttribute(ATTR_NAME_PREDEFINED, XmlConvert.ToString(m_preDefined));
			rootElement.SetAttribute(ATTR_NAME_USER_EDITABLE, XmlConvert.ToString(m_userEditable));

			XmlDocument doc = rootElement.OwnerDocument;
			// The list elements are appended, not replaced, so rootElement should not have them
			// yet. ReadXml reads only the first element of each name.
			foreach (var part in GetXmlParts())
			{
				XmlElement listElement = doc.CreateElement(part.Key);
				rootElement.AppendChild(listElement);
				part.Value.WriteXml(listElement);
			}
		}

		public void ReadXml(XmlElement rootElement)
		{
			Name = rootElement.GetAttribute(ATTR_NAME_NAME);
			// Missing flags read as not predefined and editable, the same as a new key.
			m_preDefined = ReadBool(rootElement, ATTR_NAME_PREDEFINED, false);
			m_userEditable = ReadBool(rootElement, ATTR_NAME_USER_EDITABLE, true);

			foreach (var part in GetXmlParts())
			{
				XmlElement listElement = rootElement[part.Key];
				if (listElement != null)
				{
					part.Value.ReadXml(listElement);
				}
				else
				{
					// A missing list element empties that list, so a read replaces all of the
					// key's colours instead of merging.
					part.Value.Clear();
				}
			}
		}

		/// <summary>
		/// Two keys are equal when they compare equal with <see cref="CompareFlags.Exact"/>.
		/// </summary>
		public override bool Equals(object obj)
		{
			return CompareTo(obj as ColourKey, CompareFlags.Exact);
		}

		public override int GetHashCode()
		{
			// Only the trimmed, upper-cased name is hashed, so names differing just in case or
			// surrounding spaces hash alike. List contents don't affect the hash.
			return m_name.Trim().ToUpperInvariant().GetHashCode();
		}

		protected virtual void OnColourKeyChanged(EventArgs e)
		{
			if (ColourKeyChanged != null)
			{
				ColourKeyChanged(this, e);
			}

			if (Changed != null)
			{
				Changed(this, e);
			}
		}

		#endregion

		#region Private

		KeyValuePair<string, PreferencesList<ColourKeyEntry>>[] GetXmlParts()
		{
			// This order is the order the list elements are written in. The same names are what
			// ReadXml looks up.
			return new KeyValuePair<string, PreferencesList<ColourKeyEntry>>[]
			{
				new KeyValuePair<string, PreferencesList<ColourKeyEntry>>(ELEMENT_NAME_CHUNK_COLOURS, m_chunkColours),
				new KeyValuePair<string, PreferencesList<ColourKeyEntry>>(ELEMENT_NAME_SECTION_COLOURS, m_sectionBGColours),
				new KeyValuePair<string, PreferencesList<ColourKeyEntry>>(ELEMENT_NAME_TEXT_COLOURS, m_textColours)
			};
		}

		static bool ReadBool(XmlElement element, string attribute, bool defaultValue)
		{
			string value = element.GetAttribute(attribute);
			// A missing or empty attribute gives the default. Any text XmlConvert can't read as a
			// boolean throws FormatException.
			return value.Length == 0 ? defaultValue : XmlConvert.ToBoolean(value);
		}

		static IEnumerable<ColourKeyEntry> CloneEntries(IEnumerable<ColourKeyEntry> entries)
		{
			List<ColourKeyEntry> result = new List<ColourKeyEntry>();
			foreach (ColourKeyEntry entry in entries)
			{
				result.Add((ColourKeyEntry)entry.Clone());
			}

			return result;
		}

		static bool ListsEqual(IList<ColourKeyEntry> a, IList<ColourKeyEntry> b)
		{
			// The comparison depends on order: [A, B] and [B, A] differ.
			if (a.Count != b.Count)
			{
				return false;
			}

			for (int i = 0; i < a.Count; i++)
			{
				if (!a[i].Equals(b[i]))
				{
					return false;
				}
			}

			return true;
		}

		static bool SameEntries(IList<ColourKeyEntry> a, IList<ColourKeyEntry> b)
		{
			if (a.Count != b.Count)
			{
				return false;
			}

			// Each match removes one copy, so duplicates must occur equally often: [A, A, B]
			// against [A, B, B] fails.
			List<ColourKeyEntry> remaining = new List<ColourKeyEntry>(b);
			foreach (ColourKeyEntry entry in a)
			{
				if (!remaining.Remove(entry))
				{
					return false;
				}
			}

			return true;
		}

		void List_Changed(object sender, EventArgs e)
		{
			OnColourKeyChanged(e);
		}

		#endregion
	}
}
