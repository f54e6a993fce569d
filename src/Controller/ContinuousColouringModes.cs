/*
 * Lists the continuous colouring modes; None is the default zero value.
 */
using Newtonsoft.Json;

using AudioNote.IO;
using AudioNote.Util;

namespace AudioNote.Controller
{
	internal enum ContinuousColouringModes
	{
		None,
		DesktopV3,
		MobileApp,
		MobileAppImmediate
	}
}
