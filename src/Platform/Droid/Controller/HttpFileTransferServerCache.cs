using System.Security.Cryptography;
using AudioNote.Controller;
using AudioNote.Platform.Droid.Util.SimpleHttpServer;
using AudioNote.Util;

namespace AudioNote.Platform.Droid.Controller
{
	/// <summary>
	/// Holds the transfer screen's file server across configuration changes: the server serves the
	/// recordings folder on the <see cref="HttpFileTransferServerBase.Port"/>, is advertised over DNS-SD
	/// under the device's name, and asks for a passcode made when it is created.
	/// </summary>
	internal class HttpFileTransferServerCache
	{
		// No look-alike characters (0/O, 1/I).
		private const string PasscodeChars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

		private static readonly HttpFileTransferServerCache s_instance = new HttpFileTransferServerCache();

		/// <summary>
		/// Gets the shared instance.
		/// </summary>
		public static HttpFileTransferServerCache Instance
		{
			get { return s_instance; }
		}

		/// <summary>
		/// The server; null until <see cref="CreateServer"/> and after <see cref="DestroyServer"/>.
		/// </summary>
		public HttpFileTransferServerBase Server { get; private set; }

		/// <summary>
		/// The passcode of the server, one character for each passcode box on the screen.
		/// </summary>
		public string Passcode { get; private set; }

		/// <summary>
		/// Creates the server (not started) with a new random passcode.
		/// </summary>
		/// <param name="passcodeLength">Number of characters in the passcode</param>
		public void CreateServer(int passcodeLength)
		{
			char[] passcode = new char[passcodeLength];
			for (int i = 0; i < passcodeLength; i++)
				passcode[i] = PasscodeChars[RandomNumberGenerator.GetInt32(PasscodeChars.Length)];
			Passcode = new string(passcode);

			NsdHttpServer httpServer = new NsdHttpServer(AndroidUtils.DeviceFriendlyName, HttpFileTransferServerBase.Port);
			Server = new HttpFileTransferServerBase(httpServer, Passcode, PlatformUtilsBase.SharedInstance.DocumentsDir);
		}

		/// <summary>
		/// Stops and drops the server.
		/// </summary>
		public void DestroyServer()
		{
			if (Server != null)
			{
				Server.Stop();
				Server = null;
			}
		}
	}
}
