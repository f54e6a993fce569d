// Stand-in for Android's android.content.res.Resources, Configuration and android.util.DisplayMetrics (Xamarin.Android binding): values read from the resource folder.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Content.Res
{
	public class Configuration : Java.Lang.Object
	{
		public int ScreenWidthDp { get; set; }

		public int ScreenHeightDp { get; set; }
	}

	/// <summary>The app's resources: strings, colours, dimensions, drawables and raw files from the resource folder (see <see cref="ResourceTable"/>).</summary>
	public class Resources : Java.Lang.Object
	{
		internal static readonly Resources System = new Resources();

		public DisplayMetrics DisplayMetrics => Android.App.Device.DisplayMetrics;

		public Configuration Configuration
		{
			get
			{
				DisplayMetrics m = DisplayMetrics;
				return new Configuration
				{
					ScreenWidthDp = (int)(m.WidthPixels / m.Density),
					ScreenHeightDp = (int)(m.HeightPixels / m.Density)
				};
			}
		}

		public string GetString(int id)
		{
			return ResourceTable.ResolveText(ResourceTable.GetValueElement(id).Value);
		}

		/// <summary>Formats with the Java format string's %s, %d, %1$s... specifiers.</summary>
		public string GetString(int id, params Java.Lang.Object[] formatArgs)
		{
			return FormatJava(GetString(id), formatArgs.Select(a => (object)a?.ToString()).ToArray());
		}

		internal static string FormatJava(string format, object[] args)
		{
			int next = 0;
			return Regex.Replace(format, @"%(?:(\d+)\$)?[-#+ 0,(]*\d*(?:\.\d+)?([sdfx%])", m =>
			{
				if (m.Groups[2].Value == "%")
					return "%";
				int index = m.Groups[1].Success ? int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) - 1 : next++;
				// A specifier with no matching argument stays in the text as written, whereas
				// Java's formatter throws MissingFormatArgumentException; flags, width and
				// precision are matched but dropped.
				return index < args.Length ? Convert.ToString(args[index], CultureInfo.InvariantCulture) : m.Value;
			});
		}

		public Java.Lang.ICharSequence GetTextFormatted(int id) => new Java.Lang.String(GetString(id));

		public Color GetColor(int id)
		{
			return new Color(ResourceTable.ParseColor(ResourceTable.GetValueElement(id).Value));
		}

		/// <summary>
		/// The theme is ignored, whereas Android resolves theme attributes through it, so the
		/// result always equals GetColor(id).
		/// </summary>
		public Color GetColor(int id, Theme theme) => GetColor(id);

		public ColorStateList GetColorStateList(int id) => ColorStateList.ValueOf(GetColor(id));

		public float GetDimension(int id)
		{
			return ResourceTable.ParseDimension(ResourceTable.GetValueElement(id).Value, DisplayMetrics.Density);
		}

		public int GetDimensionPixelSize(int id) => (int)Math.Round(GetDimension(id));

		/// <summary>A drawable resource: a colour drawable for a colour, else a placeholder drawable with the file's name.</summary>
		public Drawable GetDrawable(int id)
		{
			if (ResourceTable.TryGetName(id, out string kind, out string name) && kind == "Color")
				return new ColorDrawable(GetColor(id));
			return new ResourceDrawable(id, name);
		}

		public Drawable GetDrawable(int id, Theme theme) => GetDrawable(id);

		public Stream OpenRawResource(int id)
		{
			return File.OpenRead(ResourceTable.GetFilePath(id));
		}

		public string GetResourceEntryName(int id) => ResourceTable.GetName(id).Value;

		public class Theme : Java.Lang.Object
		{
		}

		public class NotFoundException : global::System.Exception
		{
			public NotFoundException(string message) : base(message)
			{
			}
		}
	}

	/// <summary>A colour for each state; the stand-in has one colour.</summary>
	public class ColorStateList : Java.Lang.Object
	{
		public ColorStateList(int[][] states, int[] colors)
		{
			// The states argument is ignored and may be empty; an empty colors array gives a
			// default colour of 0.
			DefaultColor = colors.Length > 0 ? colors[0] : 0;
		}

		public int DefaultColor { get; }

		public static ColorStateList ValueOf(Color color) => new ColorStateList(new int[0][], new[] { color.ToArgb() });
	}
}

namespace Android.Util
{
	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; }

		public int HeightPixels { get; set; }

		public float Density { get; set; }

		public int DensityDpi { get; set; }

		public float ScaledDensity { get; set; }

		public float Xdpi => DensityDpi;

		public float Ydpi => DensityDpi;
	}
}
