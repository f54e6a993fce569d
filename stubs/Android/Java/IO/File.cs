// Stand-in for Java's java.io.File (Xamarin.Android binding): a path on the host's file system.
using System;

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path)
		{
			Path = path;
		}

		public File(File parent, string child)
		{
			Path = System.IO.Path.Combine(parent.Path, child);
		}

		public File(string parent, string child)
		{
			Path = System.IO.Path.Combine(parent, child);
		}

		public string Path { get; }

		public string AbsolutePath => System.IO.Path.GetFullPath(Path);

		public string Name => System.IO.Path.GetFileName(Path);

		public bool Exists()
		{
			return System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);
		}

		public bool Mkdirs()
		{
			// This always returns true; Java's mkdirs returns false when nothing was created.
			System.IO.Directory.CreateDirectory(Path);
			return true;
		}

		public override string ToString()
		{
			return Path;
		}
	}
}
