/*
 * Identifies this app installation by a random GUID kept in a file named IGF in the app's private
 * data directory. The constructor creates that file on first use and then always reads 16 bytes
 * back from it. Those bytes serve as the machine hash, either raw or base-32 encoded; the encoded
 * form is what licences store and compare as MachineHash.
 */
using System;
using AudioNote.Util;
using System.IO;
using Selletor.Licensing.Common;

namespace Selletor.Licensing.Client.Common
{
	class LibClientMetricsMobile : LibClientMetrics
	{
		const int			GuidLengthBytes     = 16;

		byte[]				InstanceGuid		{ get; set; }
		string				InstanceGuidFilePath { get {return Path.Combine(PlatformUtilsBase.SharedInstance.PrivateAppDataDir, "IGF"); }}

		public LibClientMetricsMobile ()
		{
			// Create instance guid file if not exists
			if (!File.Exists(this.InstanceGuidFilePath))
			{
				using (FileStream fs = new FileStream(this.InstanceGuidFilePath, FileMode.Create))
				using (BinaryWriter bw = new BinaryWriter(fs)){
					var igd = Guid.NewGuid ();
					bw.Write (igd.ToByteArray ());
				}
			}

			using (FileStream fs = new FileStream(this.InstanceGuidFilePath, FileMode.Open))
			using (BinaryReader br = new BinaryReader(fs))
			{
				// ReadBytes returns fewer than 16 bytes if the file is shorter than that.
				this.InstanceGuid  = br.ReadBytes (GuidLengthBytes);
			}
		}

		#region implemented abstract members of LibClientMetrics

		public override string GetMachineInfo ()
		{
			return "Instance Hash: " + new Guid (this.GetMachineHash ());
		}

		public override byte[] GetMachineHash ()
		{
			return InstanceGuid;
		}

		public override string GetMachineHashString ()
		{
			return new LibBase32 ().Encode (InstanceGuid);
		}

		#endregion
	}
}
