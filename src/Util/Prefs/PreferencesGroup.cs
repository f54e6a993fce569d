using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace AudioNote.Util.Prefs
{
	/// <summary>
	/// A group of preferences. Each property marked with <see cref="ElementNameAttribute"/> is saved as an XML element
	/// of that name: a nested preferences item or font writes its own content into the element, any other value is
	/// the element's text. A read-only property holds a nested item that is read and copied in place.
	/// </summary>
	internal abstract class PreferencesGroup : ObservableObject, IPreferencesItem
	{
		/// <summary>
		/// Occurs when a preference in the group changes.
		/// </summary>
		public event EventHandler Changed;

		/// <summary>
		/// Initializes the group: creates its nested items.
		/// </summary>
		protected PreferencesGroup()
		{
			// This runs from the base constructor, before any derived constructor body, so
			// overrides must not depend on state that body sets.
			Initialize();
		}

		/// <summary>
		/// The name of the root element when the group is saved as a file.
		/// </summary>
		protected virtual string RootElementName
		{
			get { return GetType().Name; }
		}

		/// <summary>
		/// Creates the group's nested items (called from the constructor).
		/// </summary>
		protected virtual void Initialize()
		{
		}

		/// <summary>
		/// Sets every preference to its default value.
		/// </summary>
		protected virtual void DoReset()
		{
		}

		/// <summary>
		/// Saves the preferences to an XML file.
		/// </summary>
		public void Save(string path)
		{
			XmlDocument doc = new XmlDocument();
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
			XmlElement root = doc.CreateElement(RootElementName);
			doc.AppendChild(root);
			WriteXml(root);
			doc.Save(path);
		}

		/// <summary>
		/// Loads the preferences from an XML file; those the file lacks get their default values.
		/// </summary>
		public void Load(string path)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			// The file is parsed before resetting, so a file that fails to load leaves the current
			// values untouched.
			DoReset();
			ReadXml(doc.DocumentElement);
		}

		/// <inheritdoc/>
		public virtual void WriteXml(XmlElement rootElement)
		{
			XmlDocument doc = rootElement.OwnerDocument;
			foreach (KeyValuePair<PropertyInfo, ElementNameAttribute> pref in GetPreferenceProperties())
			{
				object value = pref.Key.GetValue(this, null);
				// A null value writes no element, so on load the property keeps its default.
				if (value == null)
				{
					continue;
				}

				XmlElement element = doc.CreateElement(pref.Value.ElementName);
				rootElement.AppendChild(element);

				if (value is IPreferencesItem)
				{
					((IPreferencesItem)value).WriteXml(element);
				}
				else if (value is XPFontBase)
				{
					((XPFontBase)value).WriteXml(element);
				}
				else
				{
					element.InnerText = FormatValue(value);
				}
			}
		}

		/// <inheritdoc/>
		public virtual void ReadXml(XmlElement rootElement)
		{
			foreach (KeyValuePair<PropertyInfo, ElementNameAttribute> pref in GetPreferenceProperties())
			{
				PropertyInfo property = pref.Key;
				XmlElement element = rootElement[pref.Value.ElementName];
				if (element == null)
				{
					continue;
				}

				// A read-only property must hold a non-null nested item, which reads the element
				// into itself.
				if (!property.CanWrite)
				{
					((IPreferencesItem)property.GetValue(this, null)).ReadXml(element);
				}
				else
				{
					try
					{
						property.SetValue(this, ParseValue(property.PropertyType, element), null);
					}
					catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException)
					{
						Log.SharedInstance.LogException(Log.Severity.WARNING, ex, "Reading preference " + pref.Value.ElementName);
					}
				}
			}
		}

		/// <inheritdoc/>
		public virtual void CopyFrom(IPreferencesItem otherObject)
		{
			foreach (KeyValuePair<PropertyInfo, ElementNameAttribute> pref in GetPreferenceProperties())
			{
				if (!pref.Value.AllowCopy)
				{
					continue;
				}

				PropertyInfo property = pref.Key;
				// The other item must be of this group's type or a subclass for the reflected
				// getter to accept it.
				object value = property.GetValue(otherObject, null);
				if (!property.CanWrite)
				{
					((IPreferencesItem)property.GetValue(this, null)).CopyFrom((IPreferencesItem)value);
				}
				else
				{
					// The value is assigned as it is, not cloned.
					property.SetValue(this, value, null);
				}
			}
		}

		/// <inheritdoc/>
		protected override void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			// Every property change also raises Changed.
			OnChanged(new EventArgs());
		}

		/// <summary>
		/// Raises the <see cref="Changed"/> event.
		/// </summary>
		protected virtual void OnChanged(EventArgs e)
		{
			if (Changed != null)
			{
				Changed(this, e);
			}
		}

		private IEnumerable<KeyValuePair<PropertyInfo, ElementNameAttribute>> GetPreferenceProperties()
		{
			foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				ElementNameAttribute attr = property.GetCustomAttribute<ElementNameAttribute>(true);
				if (attr != null)
				{
					yield return new KeyValuePair<PropertyInfo, ElementNameAttribute>(property, attr);
				}
			}
		}

		private static string FormatValue(object value)
		{
			if (value is Color)
			{
				// For example, opaque red gives "#FFFF0000".
				return "#" + ((Color)value).ToArgb().ToString("X8", CultureInfo.InvariantCulture);
			}
			if (value is AudioSettings)
			{
				return ((AudioSettings)value).Id;
			}
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		private static object ParseValue(Type type, XmlElement element)
		{
			string text = element.InnerText.Trim();

			if (type == typeof(Color))
			{
				if (!text.StartsWith("#", StringComparison.Ordinal))
				{
					throw new FormatException(text);
				}
				// Hex parsing wraps into the sign bit, so "FFFF0000" gives -65536, the same int
				// ToArgb wrote.
				return Color.FromArgb(int.Parse(text.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
			}
			if (type == typeof(XPFontBase))
			{
				return XPFontBase.Create(element);
			}
			if (typeof(IPreferencesItem).IsAssignableFrom(type))
			{
				// The type needs a parameterless constructor, which may be non-public.
				IPreferencesItem item = (IPreferencesItem)Activator.CreateInstance(type, true);
				item.ReadXml(element);
				return item;
			}
			if (type == typeof(AudioSettings))
			{
				return AudioSettings.GetSettings(text);
			}
			if (type.IsEnum)
			{
				// FormatValue writes the enum name, and this parse is case-sensitive.
				return Enum.Parse(type, text);
			}
			return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}
	}
}
