using System;
using System.IO;
using Newtonsoft.Json;
using Selletor.Licensing.Common;

namespace Selletor.Licensing.Client.Common
{
	/// <summary>
	/// Describes an offline licence
	/// </summary>
	class LicenceStore
	{
		/// <summary>
		/// The actual licence object itself
		/// </summary>
		public Licence Licence { get; private set; }

		/// <summary>
		/// True if the licence passes validation
		/// </summary>
		public bool CoreValid { get; private set; }

		/// <summary>
		/// The public key used to validate this licence
		/// </summary>
		public String PublicKeyXml { get; private set; }

		/// <summary>
		/// Create a new licence store object
		/// </summary>
		/// <param name="licenceFile"></param>
		public LicenceStore(string licenceFile, string publicKeyXml)
		{
			// Opened read-only. A missing file throws FileNotFoundException.
			using (FileStream fstream = new FileStream(licenceFile, FileMode.Open, FileAccess.Read))
			{
				this.Licence = LoadLicence(fstream);
			}

			this.PublicKeyXml = publicKeyXml;

			// Runs after the licence is loaded, because validation reads its signed core.
			// CoreValid is computed only here and is not rechecked if the date passes expiry
			// later.
			this.CoreValid = ValidateLicence(publicKeyXml);
		}

		/// <summary>
		/// Create a new licence from a file stream
		/// </summary>
		/// <param name="fstream"></param>
		public LicenceStore(Stream fstream, string publicKeyXml)
		{
			// Disposing the StreamReader in LoadLicence also closes this stream.
			this.Licence = LoadLicence (fstream);

			this.PublicKeyXml = publicKeyXml;

			this.CoreValid = ValidateLicence(publicKeyXml);
		}

		/// <summary>
		/// Create a new licence from an existing Licence object
		/// </summary>
		/// <param name="licence"></param>
		public LicenceStore(Licence licence, string publicKeyXml)
		{
			// Explicit check, because the other constructors always obtain a licence from the
			// stream.
			if (licence == null)
				throw new ArgumentNullException("licence");

			this.Licence = licence;

			this.PublicKeyXml = publicKeyXml;

			this.CoreValid = ValidateLicence(publicKeyXml);
		}

		/// <summary>
		/// Save this licence to a file
		/// </summary>
		/// <param name="licenceFile"></param>
		public void Save(string licenceFile)
		{
			using (FileStream fstream = new FileStream(licenceFile, FileMode.Create, FileAccess.Write))
			{
				this.Save(fstream);
			}
		}

		/// <summary>
		/// Save this licence as JSON to a stream
		/// </summary>
		/// <param name="stream"></param>
		public void Save(Stream stream)
		{
			JsonSerializer serializer = new JsonSerializer();
			// Disposing the StreamWriter also closes the stream, so the stream cannot be written
			// again after Save.
			using (StreamWriter sw = new StreamWriter(stream))
			{
				 serializer.Serialize(sw, this.Licence);
			}
		}

		/// <summary>
		/// Populate these properties from a stream
		/// </summary>
		/// <param name="stream"></param>
		private Licence LoadLicence(Stream stream)
		{
			JsonSerializer serializer = new JsonSerializer();
			using (var sr = new StreamReader(stream))
			{
				return (Licence)serializer.Deserialize(sr, typeof(Licence));
			}
		}

		private bool ValidateLicence(String publicKeyXml)
		{
			var core = this.Licence.SignedLicenceCore;
			// The signature covers only machine hash, expiry date and licence type.
			var sig = core.ValidateSignature(publicKeyXml);

			var metrics = LibClientMetrics.Create();
			String monoHash = metrics.GetMachineHashString ();

			// The licence holds only on the installation whose base-32 ID was signed into it. The
			// comparison is ordinal and case-sensitive.
			sig = sig && monoHash.Equals(core.MachineHash);
			// Compared against the local date, so the licence stays valid through its whole expiry
			// day and fails from the next day on.
			sig = sig && (core.ParseExpiryDate() >= DateTime.Now.Date);

			return sig;
		}
	}
}
