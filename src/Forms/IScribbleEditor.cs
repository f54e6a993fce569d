/*
 * Scribble editor contract that exposes its drawing view, its pen toolbar and that toolbar's
 * visibility, and its pin text editor.
 */
using AudioNote.Controls;

namespace AudioNote.Forms
{
	internal interface IScribbleEditor
	{
		IScribbleView ScribbleView { get; }
		IScribblePenToolbar InstrumentToolbar { get; }
		bool InstrumentToolbarVisible { get; set; }

		IFloatingEditText PinTextEditor { get; }
	}
}
