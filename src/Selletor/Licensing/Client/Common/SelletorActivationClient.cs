/*
 * Requests a licence for this device by posting the product ID, the device's base-32 machine hash,
 * and the user's email and PIN as JSON, then reads the reply as an ActivationRequestResponse.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using Selletor.Licensing.Common.DTO;
using Selletor.Licensing.Common;
using GalleNix.Client.Common;

namespace Selletor.Licensing.Client.Common
{
	class SelletorActivationClient
	{
		private const string ActivationServerURI = "https://auth.licensing-server.example/";

		HttpClient httpClient;
		public int ProductID { get; private set; }

		public SelletorActivationClient(HttpClient httpClient, int productID)
		{
			this.httpClient = httpClient;
			this.ProductID = productID;
		}

		public async Task<ActivationRequestResponse> Activate(String email, String pin)
		{
			// When the SELLETOR_ACTIVATION_SERVER environment variable is set, it replaces the
			// built-in base URI. Under Uri resolution, a base that lacks a trailing '/' loses its
			// last path segment.
			Uri baseUri = new Uri(Environment.GetEnvironmentVariable("SELLETOR_ACTIVATION_SERVER") ?? ActivationServerURI);
			Uri requestUri = new Uri(baseUri, "api/activationservice/activatecompanionproduct");

			var metrics = Selletor.Licensing.Client.Common.LibClientMetrics.Create();
			var machineHash = metrics.GetMachineHashString();
			ActivateCompanionProductRequest dto = new ActivateCompanionProductRequest(this.ProductID, machineHash, email, pin);
			return await (await this.httpClient.PostAsJsonAsync(requestUri, dto)).Content.ReadAsAsync<ActivationRequestResponse>();
		}
	}
}
