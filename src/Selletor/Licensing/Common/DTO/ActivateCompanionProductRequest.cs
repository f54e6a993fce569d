/*
 * JSON body for a companion-product activation request; Newtonsoft.Json writes the public fields
 * under their own names.
 */
using System;

namespace Selletor.Licensing.Common.DTO
{
	public class ActivateCompanionProductRequest
	{
		public int ProductID;
		public String MachineHash;
		public String Email;
		public String PIN;

		public ActivateCompanionProductRequest(int productID, string machineHash, string email, string pin)
		{
			this.ProductID = productID;
			this.MachineHash = machineHash;
			this.Email = email;
			this.PIN = pin;
		}
	}
}
