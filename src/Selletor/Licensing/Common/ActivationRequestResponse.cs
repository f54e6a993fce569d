using System;

namespace Selletor.Licensing.Common
{
	/// <summary>
	/// Data structure returned from the server after an activation request
	/// </summary>
	public class ActivationRequestResponse
	{
		/// <summary>
		/// The standard date format for activation dates (YYYYMMDD)
		/// </summary>
		public const String DateFormat = "yyyyMMdd";

		#region Properties

		public bool Success { get; set; }

		public byte ErrorCode { get; set; }

		public Licence Licence { get; set; }

		#endregion

		#region Constructor(s)

		/// <summary>
		/// Parameterless constructor so that JSON deserializers can create the object.
		/// </summary>
		public ActivationRequestResponse()
		{
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Build a successful response, with a licence
		/// </summary>
		/// <param name="machineHash"></param>
		/// <param name="expiry"></param>
		/// <returns></returns>
		public static ActivationRequestResponse BuildSuccesResponse(String machineHash, DateTime expiry, LicenceTypes licenceType, byte[] rsaParamBlob)
		{
			// ErrorCode stays 0 on a successful response.
			ActivationRequestResponse resp = new ActivationRequestResponse();
			resp.Success = true;
			// rsaParamBlob must be a CSP blob that contains the private key. Sign imports it and
			// signs machine hash, expiry and type.
			resp.Licence = new Licence(new SignedLicence().Sign(machineHash, expiry, licenceType, rsaParamBlob));
			return resp;
		}
		#endregion
	}
}
