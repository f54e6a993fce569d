using System;

namespace AudioNote.IO
{
	/// <summary>
	/// A device the audio library can record from: an input (microphone, line in) or, for loopback
	/// recording, an output.
	/// </summary>
	internal class RecordingDevice
	{
		/// <summary>
		/// One shared instance with an empty name and the library's default device id.
		/// </summary>
		static readonly RecordingDevice s_unspecifiedInputDevice =
			new RecordingDevice(String.Empty, AudioProcessNativeMethods.REC_DEVICE_DEFAULT, ZenrezaDeviceType.InputDevice);

		/// <summary>
		/// The system's default input, used where the library cannot list its devices.
		/// </summary>
		public static RecordingDevice UnspecifiedInputDevice
		{
			get { return s_unspecifiedInputDevice; }
		}

		/// <summary>
		/// The device's name, as the library gives it.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// The library's id of the device.
		/// </summary>
		public int Id { get; private set; }

		/// <summary>
		/// Whether the device is an input or an output.
		/// </summary>
		public ZenrezaDeviceType DeviceType { get; private set; }

		public RecordingDevice(string name, int id, ZenrezaDeviceType deviceType)
		{
			Name = name;
			Id = id;
			DeviceType = deviceType;
		}

		/// <summary>
		/// Two devices are the same device when their id and type are the same.
		/// </summary>
		public override bool Equals(object obj)
		{
			RecordingDevice other = obj as RecordingDevice;
			return other != null && other.Id == Id && other.DeviceType == DeviceType;
		}

		public override int GetHashCode()
		{
			// Uses the same fields as Equals, so equal devices hash the same.
			return HashCode.Combine(Id, DeviceType);
		}
	}
}
