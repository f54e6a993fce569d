using System;
using System.Runtime.InteropServices;
using System.Text;

namespace AudioNote.Util
{
	/// <summary>
	/// Marshals a string to and from the native audio library's <c>wchar_t*</c> strings: a zero-terminated
	/// string of 4-byte UTF-32 characters on Android and Linux (2-byte UTF-16 on Windows).
	/// </summary>
	internal class WCharStrMarshaler : ICustomMarshaler
	{
		static WCharStrMarshaler s_instance = new WCharStrMarshaler();

		/// <summary>
		/// Byte width of one wchar_t unit: 2 on Windows, 4 elsewhere.
		/// </summary>
		static int CharSize
		{
			get { return OperatingSystem.IsWindows() ? 2 : 4; }
		}

		static Encoding CharEncoding
		{
			// Elsewhere this is UTF-32 in the machine's own byte order (big-endian only on
			// big-endian hosts) with no byte order mark, so the bytes match a native wchar_t
			// array.
			get { return OperatingSystem.IsWindows() ? Encoding.Unicode : new UTF32Encoding(!BitConverter.IsLittleEndian, false); }
		}

		/// <summary>
		/// Gets the marshaler (called by the runtime for <c>MarshalType = "AudioNote.Util.WCharStrMarshaler"</c>).
		/// </summary>
		public static ICustomMarshaler GetInstance(string cookie)
		{
			// The cookie is ignored. Every call shares one instance, which holds no state.
			return s_instance;
		}

		/// <summary>
		/// Copies the string into a new zero-terminated native <c>wchar_t</c> buffer.
		/// </summary>
		public IntPtr MarshalManagedToNative(object managedObj)
		{
			string str = managedObj as string;
			if (str == null)
			{
				return IntPtr.Zero;
			}

			byte[] bytes = CharEncoding.GetBytes(str);
			// Room for the text plus one zero terminator unit. For "ab" on Linux this is 8 bytes
			// of text plus 4, so 12 bytes.
			IntPtr native = Marshal.AllocHGlobal(bytes.Length + CharSize);
			Marshal.Copy(bytes, 0, native, bytes.Length);
			// The terminator is CharSize zero bytes, written one byte at a time.
			for (int i = 0; i < CharSize; i++)
			{
				Marshal.WriteByte(native, bytes.Length + i, 0);
			}
			return native;
		}

		/// <summary>
		/// Reads a zero-terminated native <c>wchar_t</c> string.
		/// </summary>
		public object MarshalNativeToManaged(IntPtr pNativeData)
		{
			if (pNativeData == IntPtr.Zero)
			{
				return null;
			}

			int length = 0;
			// Scans whole units up to the zero terminator, so the buffer must be zero-terminated.
			// length counts bytes, not characters, so it can be copied and decoded directly.
			while ((CharSize == 4 ? Marshal.ReadInt32(pNativeData, length) : Marshal.ReadInt16(pNativeData, length)) != 0)
			{
				length += CharSize;
			}
			byte[] bytes = new byte[length];
			Marshal.Copy(pNativeData, bytes, 0, length);
			return CharEncoding.GetString(bytes);
		}

		/// <summary>
		/// Frees a buffer made by <see cref="MarshalManagedToNative"/>.
		/// </summary>
		public void CleanUpNativeData(IntPtr pNativeData)
		{
			// A null pointer comes from a null string and is skipped. Any other pointer must come
			// from AllocHGlobal.
			if (pNativeData != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(pNativeData);
			}
		}

		/// <summary>
		/// Managed strings are not cleaned up natively.
		/// </summary>
		public void CleanUpManagedData(object managedObj)
		{
		}

		/// <summary>
		/// The native size is not fixed.
		/// </summary>
		public int GetNativeDataSize()
		{
			return -1;
		}
	}
}
