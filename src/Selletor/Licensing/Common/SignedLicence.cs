/*
 * Holds the licence fields that get signed: the machine hash, the expiry date as yyyyMMdd text,
 * and the licence type byte. Sign and ValidateSignature build the same payload by concatenating
 * these three values as strings and encoding the result as UTF-8. They then sign or verify that
 * payload with RSA and SHA-256. Changing either concatenation invalidates every existing
 * signature.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.Globalization;

namespace Selletor.Licensing.Common
{
	public class SignedLicence
	{
		/// <summary>
		/// The standard date format for activation dates (YYYYMMDD)
		/// </summary>
		public const String DateFormat = "yyyyMMdd";

		#region Properties

		/// <summary>
		/// JsonProperty lets Newtonsoft.Json fill these private setters when a stored licence is
		/// read back.
		/// </summary>
		[JsonProperty]
		public String MachineHash { get; private set; }

		[JsonProperty]
		public String ExpiryDate { get; private set; }

		[JsonProperty]
		public byte LicenceType { get; private set; }

		[JsonProperty]
		public byte[] Signature { get; private set; }

		#endregion

		#region Public Methods

		/// <summary>
		/// Sign this license
		/// </summary>
		/// <param name="machineHash"></param>
		/// <param name="expiry"></param>
		public SignedLicence Sign(String machineHash, DateTime expiry, LicenceTypes licenceType, byte[] rsaParamBlob)
		{
			// The invariant culture gives eight ASCII digits whatever the device's culture, and
			// ParseExpiryDate reverses this.
			this.ExpiryDate = expiry.ToString(SignedLicence.DateFormat, CultureInfo.InvariantCulture);
			this.MachineHash = machineHash;
			this.LicenceType = (byte)licenceType;

			var param = new CspParameters()
			{
				Flags = CspProviderFlags.NoFlags
			};

			using (var me = new RSACryptoServiceProvider(param))
			{
				me.ImportCspBlob(rsaParamBlob);

				// For example, hash "ABC" with type 3 gives "ABC", then the eight date digits,
				// then "3", with no separators.
				byte[] Data = System.Text.Encoding.UTF8.GetBytes(this.MachineHash + this.ExpiryDate + this.LicenceType.ToString());
				// Signing needs the private key, so the imported blob must contain it.
				this.Signature = me.SignData(Data, CryptoConfig.MapNameToOID("SHA256"));
			}

			return this;
		}

		/// <summary>
		/// Validate this licence
		/// </summary>
		/// <param name="publicKey"></param>
		/// <returns></returns>
		public bool ValidateSignature(byte[] publicKey)
		{
			using (RSACryptoServiceProvider me = new RSACryptoServiceProvider())
			{
				me.ImportCspBlob(publicKey);

				return this.ValidateSignature(me);
			}
		}

		/// <summary>
		/// Validate this licence
		/// </summary>
		/// <param name="publicKeyXml"></param>
		/// <returns></returns>
		public bool ValidateSignature(String publicKeyXml)
		{
			using (RSACryptoServiceProvider me = new RSACryptoServiceProvider())
			{
				me.FromXmlString(publicKeyXml);

				return this.ValidateSignature(me);
			}
		}

		public DateTime ParseExpiryDate()
		{
			// Throws FormatException unless the stored text matches yyyyMMdd exactly.
			return DateTime.ParseExact(ExpiryDate, DateFormat, CultureInfo.InvariantCulture);
		}

		#endregion

		#region Private Methods

		private bool ValidateSignature(RSACryptoServiceProvider rsaProvider)
		{
			byte[] Data = System.Text.Encoding.UTF8.GetBytes(this.MachineHash + this.ExpiryDate + this.LicenceType.ToString());

			// A signature that does not match yields false here rather than an exception.
			bool valid = rsaProvider.VerifyData(Data, CryptoConfig.MapNameToOID("SHA256"), this.Signature);

			return valid;
		}

		#endregion
	}
}
