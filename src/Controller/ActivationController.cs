using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using AudioNote.Util;
using Selletor.Licensing.Client.Common;
using Selletor.Licensing.Common;

namespace AudioNote.Controller
{
	/// <summary>
	/// Helper class for activating a licence using SelletorActivationClient.
	/// </summary>
	class ActivationController
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="ActivationController"/> class.
		/// </summary>
		public ActivationController()
		{
			httpClient = new HttpClient();
			httpClient.Timeout = System.TimeSpan.FromSeconds(30);

			LicenceStore = null;
			// The public key is read before the licence file is loaded, because the licence is
			// validated against it.
			using (var stream = GetPublicKeyStream())
			{
				using (var reader = new StreamReader(stream))
				{
					PublicKeyXml = reader.ReadToEnd();
				}
			}
			// Try to load the SLF file. If it's not present that's ok.
			// If it fails to validate - we don't want it anyway so just ignore it.
			try
			{
				// LicenceStore stays null when the file is absent or fails to load. Only failures
				// other than a missing file are logged.
				LicenceStore = new LicenceStore(LicenceFilePath, PublicKeyXml);
			}
			catch (FileNotFoundException) { }
			catch (System.Exception ex)
			{
				Log.SharedInstance.LogException(Log.Severity.WARNING, ex);
			}
		}
		/// <summary>
		/// The HttpClient being used to make the licencing request.
		/// </summary>
		HttpClient httpClient;
		/// <summary>
		/// The path to which the licence will be stored on the system.
		/// </summary>
		public string LicenceFilePath => Path.Combine(PlatformUtilsBase.SharedInstance.LocalDataDir, "Licence.slf");
		/// <summary>
		/// The licence stored on the system.
		/// </summary>
		public LicenceStore LicenceStore { get; private set; }
		/// <summary>
		/// The public key used to validate the licence.
		/// </summary>
		string PublicKeyXml { get; }
		/// <summary>
		/// Gets an input stream for the XML licence public key from the app's raw resources.
		/// </summary>
		/// <returns>The public key input stream.</returns>
		System.IO.Stream GetPublicKeyStream()
		{
			return Android.App.Application.Context.Resources.OpenRawResource(Resource.Raw.licencekey);
		}
		/// <summary>
		/// Attempts to activate a licence using the activation service.
		/// </summary>
		public async Task<LicenceErrorCode> Activate(string email, string pin)
		{
			// Cleared first, so a failed activation leaves no licence in memory. The file is
			// written only after the response's licence validates.
			LicenceStore = null;
			var client = new SelletorActivationClient(httpClient, 1);
			try
			{
				var response = await client.Activate(email, pin);
				if (response.Success)
				{
					// Just to be sure the SLF XML response is valid
					var store = new LicenceStore(response.Licence, PublicKeyXml);
					if (store.CoreValid)
					{
						store.Save(LicenceFilePath);
						// The licence is kept only if the copy read back from disk also validates.
						// Otherwise SignatureVerificationFailed is returned, though the file was
						// already written.
						var store2 = new LicenceStore(LicenceFilePath, PublicKeyXml);
						if (store2.CoreValid)
						{
							LicenceStore = store2;
							return LicenceErrorCode.NoError;
						}
					}
					return LicenceErrorCode.SignatureVerificationFailed;
				}
				// The service's error code is cast straight to LicenceErrorCode, so both must use
				// the same numbering.
				return (LicenceErrorCode)response.ErrorCode;
			}
			catch (WebException ex)
			{
				Log.SharedInstance.LogException(Log.Severity.WARNING, ex);
				return GetErrorForWebException(ex);
			}
			catch (HttpRequestException ex)
			{
				Log.SharedInstance.LogException(Log.Severity.WARNING, ex);
				// DNS failures are told apart from other connection problems.
				return ex.HttpRequestError == HttpRequestError.NameResolutionError ? LicenceErrorCode.DNSLookupError : LicenceErrorCode.ConnectionIssue;
			}
			catch (TaskCanceledException ex)
			{
				Log.SharedInstance.LogException(Log.Severity.WARNING, ex);
				// The 30-second HttpClient timeout surfaces as TaskCanceledException, which maps
				// to TimeoutError.
				return LicenceErrorCode.TimeoutError;
			}
			catch (System.Exception ex)
			{
				Log.SharedInstance.LogException(Log.Severity.WARNING, ex);
				return LicenceErrorCode.Unknown;
			}
		}
		/// <summary>
		/// Maps web exception statuses to licence error codes.
		/// </summary>
		/// <param name="ex">The web exception to extract the status code from.</param>
		/// <returns>The licence error code.</returns>
		LicenceErrorCode GetErrorForWebException(WebException ex)
		{
			switch (ex.Status)
			{
				// Only the four listed statuses are distinguished; every other status counts as a
				// connection issue.
				case WebExceptionStatus.Success:
					return LicenceErrorCode.NoError;
				case WebExceptionStatus.NameResolutionFailure:
					return LicenceErrorCode.DNSLookupError;
				case WebExceptionStatus.Timeout:
					return LicenceErrorCode.TimeoutError;
				default:
					return LicenceErrorCode.ConnectionIssue;
			}
		}
	}
}
