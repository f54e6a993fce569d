using System.Linq;

namespace AudioNote.Controller
{
	/// <summary>
	/// Indicates what was used to trigger a menu command.
	/// </summary>
	internal enum EventTrigger
	{
		/// <summary>
		/// Unknown.
		/// </summary>
		Unknown,
		/// <summary>
		/// Trigger from a mouse or gesture event.
		/// </summary>
		Mouse,
		/// <summary>
		/// Trigger from menu.
		/// </summary>
		Menu,
		/// <summary>
		/// Trigger from Ctrl shortcut.
		/// </summary>
		CtrlShortcut,
		/// <summary>
		/// Trigger from a global shortcut eg: ctrl + i.
		/// </summary>
		GlobalShortcut,
		/// <summary>
		/// Trigger from keyboard (press enter).
		/// </summary>
		Keyboard,
		/// <summary>
		/// Home tab (mobiles only).
		/// </summary>
		HomeTab,
		/// <summary>
		/// Programmatic request to execute the command.
		/// </summary>
		Programmatic
	}
}
