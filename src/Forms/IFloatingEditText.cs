/*
 * Floating text field with settable text and visibility that signals when editing finishes.
 */
using System;

namespace AudioNote.Forms
{
	internal interface IFloatingEditText
	{
		event EventHandler FinishedEditing;

		string Text { get; set; }
		bool Visible { get; set; }
	}
}
