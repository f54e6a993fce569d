/*
 * Adds a JSON POST to HttpClient: the value is serialized with Newtonsoft.Json and sent as UTF-8
 * application/json.
 */
using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace GalleNix.Client.Common

{
	static class HttpClientExtensions
	{
		public static async Task<HttpResponseMessage> PostAsJsonAsync<T>(this HttpClient client, Uri requestUri, T value)
		{
			var serializedString = JsonConvert.SerializeObject(value);
			var content = new StringContent(serializedString, Encoding.UTF8, "application/json");
			// Returned whatever the status code is.
			HttpResponseMessage response = await client.PostAsync(requestUri, content);
			return response;
		}
	}
}
