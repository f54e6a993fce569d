// Stand-in for Android's android.graphics.Point (Xamarin.Android binding): an integer point, as AndroidUtils.GetWindowSize returns it.
using System;

namespace Android.Graphics
{
	public class Point : Java.Lang.Object
	{
		public Point(int x, int y)
		{
			X = x;
			Y = y;
		}

		public int X { get; set; }

		public int Y { get; set; }
	}
}
