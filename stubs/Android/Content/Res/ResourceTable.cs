// Stand-in for the Android resource table (the packaged resources.arsc): maps the designer's ids to names, values and files in the resource folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Content.Res
{
	/// <summary>
	/// Resource ids, names and values at run time. Ids come from the generated
	/// _Microsoft.Android.Resource.Designer.ResourceConstant (the app's, generated at build from src/Resources/)
	/// and from Android.Resource (the platform's). Files and values are read from the resource folder: the
	/// folder named by the environment variable ANDROID_RES_DIR, else the copy of src/Resources that the build
	/// places next to the assembly as "Resources/".
	/// </summary>
	public static class ResourceTable
	{
		private static readonly object s_lock = new object();
		private static Dictionary<int, KeyValuePair<string, string>> s_names;
		private static Dictionary<string, int> s_ids;
		private static Dictionary<string, XElement> s_values;

		public static string ResDir
		{
			get
			{
				string dir = System.Environment.GetEnvironmentVariable("ANDROID_RES_DIR");
				return string.IsNullOrEmpty(dir) ? Path.Combine(AppContext.BaseDirectory, "Resources") : dir;
			}
		}

		private static void Load()
		{
			lock (s_lock)
			{
				if (s_names != null)
					return;
				Dictionary<int, KeyValuePair<string, string>> names = new Dictionary<int, KeyValuePair<string, string>>();
				Dictionary<string, int> ids = new Dictionary<string, int>();
				foreach (Type kind in typeof(_Microsoft.Android.Resource.Designer.ResourceConstant).GetNestedTypes().Concat(typeof(Android.Resource).GetNestedTypes()))
				{
					bool platform = kind.DeclaringType == typeof(Android.Resource);
					foreach (FieldInfo field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral))
					{
						int id = (int)field.GetRawConstantValue();
						string name = (platform ? "android:" : "") + field.Name;
						names[id] = new KeyValuePair<string, string>(kind.Name, name);
						ids[kind.Name + "/" + name] = id;
					}
				}
				Dictionary<string, XElement> values = new Dictionary<string, XElement>();
				string valuesDir = Path.Combine(ResDir, "values");
				if (Directory.Exists(valuesDir))
				{
					foreach (string file in Directory.GetFiles(valuesDir, "*.xml"))
					{
						foreach (XElement e in XDocument.Load(file).Root.Elements())
						{
							string n = (string)e.Attribute("name");
							if (n != null)
								values[KindOf(e.Name.LocalName) + "/" + Clean(n)] = e;
						}
					}
				}
				s_ids = ids;
				s_values = values;
				s_names = names;
			}
		}

		private static string Clean(string name)
		{
			return new string(name.Select(c => char.IsLetterOrDigit(c) || c == '_' ? c : '_').ToArray());
		}

		/// <summary>The designer's kind (nested class name) for an XML resource type name ("string", "dimen", "layout"...).</summary>
		public static string KindOf(string xmlType)
		{
			switch (xmlType)
			{
				case "dimen": return "Dimension";
				case "string-array": case "integer-array": case "array": return "Array";
				default: return xmlType.Length == 0 ? xmlType : char.ToUpperInvariant(xmlType[0]) + xmlType.Substring(1);
			}
		}

		/// <summary>The kind and name of an id, e.g. ("Layout", "main_layout").</summary>
		public static KeyValuePair<string, string> GetName(int id)
		{
			Load();
			if (!s_names.TryGetValue(id, out KeyValuePair<string, string> name))
				throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
			return name;
		}

		public static bool TryGetName(int id, out string kind, out string name)
		{
			Load();
			bool found = s_names.TryGetValue(id, out KeyValuePair<string, string> pair);
			kind = pair.Key;
			name = pair.Value;
			return found;
		}

		/// <summary>The id of a resource reference such as "@string/app_name", "@+id/title" or "@android:id/text1"; 0 if none.</summary>
		public static int GetIdentifier(string reference)
		{
			if (string.IsNullOrEmpty(reference) || reference[0] != '@')
				return 0;
			string r = reference.Substring(1).TrimStart('+');
			bool platform = r.StartsWith("android:", StringComparison.Ordinal);
			if (platform)
				r = r.Substring("android:".Length);
			int slash = r.IndexOf('/');
			if (slash < 0)
				return 0;
			string name = r.Substring(slash + 1);
			return GetIdentifier(platform ? PlatformName(name) : Clean(name), r.Substring(0, slash), platform);
		}

		/// <summary>Xamarin's name for a platform resource: "simple_list_item_1" is SimpleListItem1, "TextAppearance.Small" TextAppearanceSmall.</summary>
		private static string PlatformName(string name)
		{
			return string.Concat(name.Split('_', '.').Where(p => p.Length > 0).Select(p => char.ToUpperInvariant(p[0]) + p.Substring(1)));
		}

		public static int GetIdentifier(string name, string xmlType, bool platform = false)
		{
			Load();
			return s_ids.TryGetValue(KindOf(xmlType) + "/" + (platform ? "android:" : "") + Clean(name), out int id) ? id : 0;
		}

		/// <summary>The file of a layout, menu, raw or drawable resource.</summary>
		public static string GetFilePath(int id)
		{
			KeyValuePair<string, string> name = GetName(id);
			string dir = Path.Combine(ResDir, name.Key.ToLowerInvariant());
			string file = Directory.Exists(dir) ? Directory.GetFiles(dir).FirstOrDefault(f => Clean(FileBase(f)) == name.Value) : null;
			if (file == null)
				throw new Resources.NotFoundException("File res/" + name.Key.ToLowerInvariant() + "/" + name.Value + " for resource ID #0x" + id.ToString("x"));
			return file;
		}

		private static string FileBase(string path)
		{
			string n = Path.GetFileName(path);
			int dot = n.IndexOf('.');
			return dot > 0 ? n.Substring(0, dot) : n;
		}

		/// <summary>The &lt;resources&gt; element that defines a value resource (string, color, dimen, style, array).</summary>
		public static XElement GetValueElement(int id)
		{
			KeyValuePair<string, string> name = GetName(id);
			Load();
			if (!s_values.TryGetValue(name.Key + "/" + name.Value, out XElement e))
				throw new Resources.NotFoundException("Value for resource ID #0x" + id.ToString("x"));
			return e;
		}

		/// <summary>Resolves a value: follows "@kind/name" references, unescapes strings.</summary>
		public static string ResolveText(string value)
		{
			for (int depth = 0; depth < 8 && value != null && value.StartsWith("@", StringComparison.Ordinal); depth++)
			{
				int id = GetIdentifier(value);
				if (id == 0)
					break;
				value = GetValueElement(id).Value;
			}
			if (value == null)
				return null;
			if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
				value = value.Substring(1, value.Length - 2);
			return value.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\t", "\t");
		}

		/// <summary>A colour value "#RGB", "#ARGB", "#RRGGBB" or "#AARRGGBB" as ARGB.</summary>
		public static int ParseColor(string text)
		{
			text = ResolveText(text).Trim().TrimStart('#');
			if (text.Length == 3 || text.Length == 4)
				text = string.Concat(text.Select(c => new string(c, 2)));
			uint v = uint.Parse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			if (text.Length == 6)
				v |= 0xff000000;
			return unchecked((int)v);
		}

		/// <summary>A dimension "12dp", "14sp", "3px" or "2.5" in pixels.</summary>
		public static float ParseDimension(string text, float density)
		{
			text = ResolveText(text).Trim();
			string unit = new string(text.Reverse().TakeWhile(char.IsLetter).Reverse().ToArray());
			float number = float.Parse(text.Substring(0, text.Length - unit.Length), CultureInfo.InvariantCulture);
			return unit == "dp" || unit == "dip" || unit == "sp" ? number * density : number;
		}
	}
}
