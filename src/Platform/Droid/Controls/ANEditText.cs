/*
 * Extends an Android EditText so it can serve the shared text-view controller interfaces. It adds
 * a read-only flag backed by the view's Enabled state, which raises a change event, and a
 * text-change event that carries the edit position and the length change. It can also refuse
 * drag-and-drop, and it drops focus when Back is released, before the input method handles the
 * key.
 */
using System;

using Android.Content;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.OS;
using Java.Lang;

using AudioNote.Controller;
using AudioNote.Platform.Droid.Util;
using AudioNote.Util;

namespace AudioNote.Platform.Droid.Controls
{
	/*
	 * AudioNote-specific extensions to EditText.
	 * 
	 * Implements TextDidChange event to have the same semantics as iOS
	 * Implements ReadOnly property to have the same semantics as iOS
	 * Implements IgnoreDrops property works on heavily overridden Drag/Drop system. 
	 */
	class ANEditText : EditText, ITextViewController, IReadOnlyTextViewController
	{
	    public event EventHandler<RichTextChangedEventArgs> TextDidChange;
		public event EventHandler ReadOnlyChanged;

		/// <summary>
		/// Read-only is stored as the inverse of Enabled, so disabling the view by other means also
		/// reads as read-only.
		/// </summary>
		public bool ReadOnly
		{
			get
			{
				return !Enabled;
			}
			set
			{
				// A value equal to Enabled means the requested state differs from the current one.
				// For example, with Enabled true, setting ReadOnly to true disables the view and
				// raises ReadOnlyChanged once; setting the same value again changes nothing and
				// raises no event.
				if (value == Enabled)
				{
					Enabled = !value;
					Clickable = !value;

					OnReadOnlyChanged ();
				}
			}
		}

		bool m_ignoreDrops;
		public bool IgnoreDrops
		{
			get
			{
				return m_ignoreDrops;
			}
			set
			{
				m_ignoreDrops = value;
			}
		}
        public ANEditText (Context context)
            : base(context)
        {
            Initialize ();
        }

        public ANEditText (Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize ();
        }

        public ANEditText (Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Initialize ();
        }

        public ANEditText (IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
            : base(handle, transfer)
        {
            Initialize ();
        }

        public override bool OnKeyPreIme(Keycode keyCode, KeyEvent e)
        {
            // Only the key-up of Back clears focus, and the key is still passed to the base
            // handler so normal Back handling goes on.
            if(keyCode == Keycode.Back && e.Action == KeyEventActions.Up) {
                this.ClearFocus();
            }

            return base.OnKeyPreIme(keyCode, e);
        }

		public override bool OnDragEvent(DragEvent e)
		{
			// Returning false declines the drag, so the field accepts no drop while the flag is
			// set.
			if (IgnoreDrops)
				return false;
			return base.OnDragEvent(e);
		}
		protected override void OnTextChanged(ICharSequence text, int start, int lengthBefore, int lengthAfter)
		{
			base.OnTextChanged(text, start, lengthBefore, lengthAfter);

			// The event is raised after the base call, so handlers read the already updated text.
			// The third argument is the net length change: replacing 3 characters with 5 gives 2.
			if (TextDidChange != null)
			{
				this.TextDidChange(this, new AudioNote.Util.RichTextChangedEventArgs(start, lengthAfter, lengthAfter - lengthBefore, false));
			}
		}

		void Initialize()
		{
		}

		void OnReadOnlyChanged ()
		{
			if (ReadOnlyChanged != null) {
				ReadOnlyChanged (this, new EventArgs ());
			}
		}

		#region IReadOnlyTextViewController implementation

		/// <summary>
		/// The explicit interface member maps the controller's plain string Text onto the view's
		/// text.
		/// </summary>
		string IReadOnlyTextViewController.Text {
			get {
				return this.Text;
			}
			set {
				this.Text = value;
			}
		}

		#endregion
	}
}
