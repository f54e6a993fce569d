/*
 * Reads an HTTP body as a string and deserializes it as JSON into T, ignoring the response status.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace GalleNix.Client.Common

{
	static class HttpContentExtensions
	{
		public static async Task<T> ReadAsAsync<T>(this HttpContent content)
		{
			var responseString = await content.ReadAsStringAsync();
			return JsonConvert.DeserializeObject<T>(responseString);
		}
	}
}
