// Stand-in for Android's android.util.AttributeSet (Xamarin.Android binding: IAttributeSet): the attributes of a layout XML element.
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Android.Content.Res;

namespace Android.Util
{
	public interface IAttributeSet
	{
		int AttributeCount { get; }

		string GetAttributeName(int index);

		string GetAttributeValue(int index);

		string GetAttributeValue(string namespaceUri, string name);

		bool GetAttributeBooleanValue(string namespaceUri, string attribute, bool defaultValue);

		int GetAttributeIntValue(string namespaceUri, string attribute, int defaultValue);

		int GetAttributeResourceValue(string namespaceUri, string attribute, int defaultValue);
	}

	/// <summary>The attributes of one element of a layout file.</summary>
	public sealed class AttributeSet : Java.Lang.Object, IAttributeSet
	{
		public const string AndroidNs = "http://schemas.android.com/apk/res/android";
		public const string AppNs = "http://schemas.android.com/apk/res-auto";

		private readonly XAttribute[] m_attributes;

		public AttributeSet(XElement element)
		{
			Element = element;
			m_attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToArray();
		}

		public XElement Element { get; }

		public int AttributeCount => m_attributes.Length;

		public string GetAttributeName(int index) => m_attributes[index].Name.LocalName;

		public string GetAttributeValue(int index) => m_attributes[index].Value;

		/// <summary>The attribute's value; a null namespace matches any namespace.</summary>
		public string GetAttributeValue(string namespaceUri, string name)
		{
			XAttribute a = m_attributes.FirstOrDefault(x => x.Name.LocalName == name && (namespaceUri == null || x.Name.NamespaceName == namespaceUri || x.Name.NamespaceName == ""));
			return a?.Value;
		}

		public bool GetAttributeBooleanValue(string namespaceUri, string attribute, bool defaultValue)
		{
			string v = GetAttributeValue(namespaceUri, attribute);
			// Only the exact string true gives true; Android's AttributeSet also accepts TRUE and
			// 1.
			return v == null ? defaultValue : v == "true";
		}

		public int GetAttributeIntValue(string namespaceUri, string attribute, int defaultValue)
		{
			string v = GetAttributeValue(namespaceUri, attribute);
			// Decimal only: a value such as 0x10 or #ff gives the default, where Android parses it
			// as hex.
			return v != null && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
		}

		public int GetAttributeResourceValue(string namespaceUri, string attribute, int defaultValue)
		{
			string v = GetAttributeValue(namespaceUri, attribute);
			int id = v == null ? 0 : ResourceTable.GetIdentifier(v);
			return id != 0 ? id : defaultValue;
		}

		/// <summary>An android: dimension attribute in pixels ("match_parent" -1, "wrap_content" -2).</summary>
		internal static int Dimension(IAttributeSet attrs, string name, int defaultValue)
		{
			string v = attrs.GetAttributeValue(AndroidNs, name);
			if (v == null)
				return defaultValue;
			if (v == "match_parent" || v == "fill_parent")
				return -1;
			if (v == "wrap_content")
				return -2;
			try
			{
				return (int)Math.Round(ResourceTable.ParseDimension(v, Android.App.Device.DisplayMetrics.Density));
			}
			catch (FormatException)
			{
				return defaultValue;
			}
		}
	}

	public enum ComplexUnitType
	{
		Px = 0,
		Dip = 1,
		Sp = 2,
		Pt = 3,
		In = 4,
		Mm = 5
	}

	/// <summary>A width and height.</summary>
	public class Size : Java.Lang.Object
	{
		public Size(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public int Width { get; }

		public int Height { get; }

		public override string ToString() => Width + "x" + Height;
	}
}
