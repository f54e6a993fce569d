using Newtonsoft.Json;

using AudioNote.IO;
using AudioNote.Util;
using AudioNote.Util.Extensions;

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
