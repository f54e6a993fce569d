/*
 * Tells input devices from output devices; InputDevice is the default value.
 */
namespace AudioNote.IO
{
	internal enum ZenrezaDeviceType
	{
		InputDevice,
		OutputDevice
	}
}
