using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Threading.Tasks;

using Android.App;
using AudioNote.Controller;
using AudioNote.Platform.Droid.Util.SimpleHttpServer;
using AudioNote.Util;
using Xunit;

namespace AudioNote.Tests
{
	public class TransferServerTests
	{
		[Fact]
		public async Task Server_ServesRecordingsFolderToDigestAuthenticatedClient()
		{
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			string root = Path.Combine(dir, "Projects");
			Directory.CreateDirectory(root);
			File.WriteAllText(Path.Combine(dir, "secret.txt"), "outside");
			byte[] data = new byte[200000];
			new Random(1).NextBytes(data);
			File.WriteAllBytes(Path.Combine(root, "Lecture 1.ran"), data);

			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			string url = "http://127.0.0.1:" + port + "/";

			HttpFileTransferServerBase server = new HttpFileTransferServerBase(new NsdHttpServer("Test phone", port), "K7P3", root);
			ProgressEventArgs lastProgress = null;
			server.RequestProgressChanged += (sender, e) => lastProgress = e;
			server.Start();
			try
			{
				Assert.Contains("nsd registered: name: Test phone, type: _http._tcp., port: " + port, Device.Events);
				using (HttpClient anonymous = new HttpClient())
				{
					HttpResponseMessage refused = await anonymous.GetAsync(url);
					Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
					Assert.Contains("qop=\"auth\"", refused.Headers.WwwAuthenticate.Single(h => h.Scheme == "Digest").Parameter);
				}

				HttpClientHandler handler = new HttpClientHandler { Credentials = new NetworkCredential("anyone", "K7P3") };
				using (HttpClient client = new HttpClient(handler))
				{
					string listing = await client.GetStringAsync(url);
					Assert.Contains("href=\"/Lecture%201.ran\"", listing);

					Assert.Equal(data, await client.GetByteArrayAsync(url + "Lecture%201.ran"));
					Assert.Equal(100f, lastProgress.Progress);
					Assert.Equal("Lecture 1.ran", lastProgress.UserState);

					HttpRequestMessage rangeRequest = new HttpRequestMessage(HttpMethod.Get, url + "Lecture%201.ran");
					rangeRequest.Headers.Range = new RangeHeaderValue(1000, 1999);
					HttpResponseMessage partial = await client.SendAsync(rangeRequest);
					Assert.Equal(HttpStatusCode.PartialContent, partial.StatusCode);
					Assert.Equal(data.Skip(1000).Take(1000), await partial.Content.ReadAsByteArrayAsync());

					Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync(url + "..%2Fsecret.txt")).StatusCode);
				}
			}
			finally
			{
				server.Stop();
				Directory.Delete(dir, true);
			}
		}
	}
}
