/*
 * Carries a modal result and whether cancelling is allowed to handlers; handlers can change only
 * Cancel, which starts false.
 */
using System;

namespace AudioNote.Forms
{
	/// <summary>
	/// Event arguments for ModalForm Closing event.
	/// </summary>
	internal class ModalFormEventArgs : EventArgs
	{
		public ModalResult Result { get; private set; }
		public bool CanCancel { get; private set; }
		public bool Cancel { get; set; }

		public ModalFormEventArgs(ModalResult result, bool canCancel)
		{
			Result = result;
			CanCancel = canCancel;
			Cancel = false;
		}
	}
}
