/*
 * Action that, whenever its text changes, copies Text into the attached view if that view is a
 * TextView, then lets the base class handle the change; other view types keep their own text.
 */
using System;
using Android.Views;
using Android.Widget;

namespace AudioNote.Platform.Droid.Forms
{
	using View = Android.Views.View;

	class TextViewAction : ViewAction
	{
		public TextViewAction ()
			: base()
		{
		}

		public TextViewAction (View nativeView)
			: base(nativeView)
		{
		}

		protected override void OnTextChanged (EventArgs e)
		{
			var textView = NativeView as TextView;
			if (textView != null)
			{
				textView.Text = Text;
			}
			base.OnTextChanged (e);
		}
	}
}
