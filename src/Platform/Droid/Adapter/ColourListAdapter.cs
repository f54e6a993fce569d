/*
 * A list adapter built on HeadedColourListAdapter. It always passes false as the base's second
 * constructor argument and forwards dividersEnabled, which defaults to true.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AudioNote.Model;
using AudioNote.Platform.Droid.Util;
using AudioNote.Platform.Droid.View;
using AudioNote.Platform.Droid.ViewHolders;
using Java.Lang;
using Math = System.Math;

namespace AudioNote.Platform.Droid.Adapter
{
	internal class ColourListAdapter : HeadedColourListAdapter
	{
		#region Constructors

		public ColourListAdapter(LayoutInflater inflater, bool dividersEnabled = true)
			: base(inflater, false, dividersEnabled)
		{ }

		#endregion
	}
}
