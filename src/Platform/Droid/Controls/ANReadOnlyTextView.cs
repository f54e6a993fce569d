using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

using AudioNote.Controller;

namespace AudioNote.Platform.Droid.Controls
{
	/// <summary>
	/// A text view whose text a controller sets (through <see cref="IReadOnlyTextViewController"/>) and the user can't edit.
	/// </summary>
	class ANReadOnlyTextView : TextView, IReadOnlyTextViewController
	{
		public ANReadOnlyTextView(Context context)
			: base(context)
		{
		}

		public ANReadOnlyTextView(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
		}

		protected ANReadOnlyTextView(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}
	}
}
