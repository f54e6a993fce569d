using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using AudioNote.Properties;

namespace AudioNote.Util
{
	/// <summary>
	/// Miscellaneous helper functions.
	/// </summary>
	internal static class MiscUtils
	{
		/// <summary>
		/// Determines whether two lists hold equal items in the same order.
		/// </summary>
		/// <returns><c>true</c> if the lists are equal; otherwise, <c>false</c>.</returns>
		/// <param name="a">The first list.</param>
		/// <param name="b">The second list.</param>
		public static bool ListsEqual<T>(IList<T> a, IList<T> b)
		{
			if (a == null || b == null)
				return a == b;

			if (a.Count != b.Count)
				return false;

			EqualityComparer<T> comparer = EqualityComparer<T>.Default;
			for (int i = 0; i < a.Count; i++)
			{
				if (!comparer.Equals(a[i], b[i]))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Makes a valid file name from a string by replacing the characters a file name can't hold with '_'.
		/// </summary>
		/// <returns>The file name.</returns>
		/// <param name="name">The string.</param>
		public static string GetValidFileName(string name)
		{
			char[] invalidChars = Path.GetInvalidFileNameChars();
			StringBuilder sb = new StringBuilder(name.Length);

			foreach (char c in name)
				sb.Append(Array.IndexOf(invalidChars, c) >= 0 ? '_' : c);

			return sb.ToString();
		}

		/// <summary>
		/// Determines whether two paths name the same file.
		/// </summary>
		/// <returns><c>true</c> if the paths name the same file; otherwise, <c>false</c>.</returns>
		/// <param name="path1">The first path.</param>
		/// <param name="path2">The second path.</param>
		public static bool CompareFileNames(string path1, string path2)
		{
			return String.Equals(Path.GetFullPath(path1), Path.GetFullPath(path2), StringComparison.Ordinal);
		}

		/// <summary>
		/// Formats a data size for display, e.g. "512 bytes", "1.5 MB".
		/// </summary>
		/// <returns>The formatted size.</returns>
		/// <param name="bytes">The size in bytes.</param>
		public static string FormatDataSize(long bytes)
		{
			const double kilo = 1024.0;

			if (bytes < kilo)
				return String.Format("{0} {1}", bytes, Resources.UnitBytes);
			if (bytes < kilo * kilo)
				return String.Format("{0:0.#} {1}", bytes / kilo, Resources.UnitKilobytes);
			if (bytes < kilo * kilo * kilo)
				return String.Format("{0:0.#} {1}", bytes / (kilo * kilo), Resources.UnitMegabytes);

			return String.Format("{0:0.##} {1}", bytes / (kilo * kilo * kilo), Resources.UnitGigabytes);
		}
	}
}
