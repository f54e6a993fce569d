/*
 * Tests an HTTP file server that shares the recordings folder with clients who authenticate by
 * HTTP Digest, using a short passcode as the password. The first test goes through the app's
 * shared server cache: it puts the port in an environment variable before the cache creates the
 * server, starts it, and checks the service announcement, the challenge, the listing, a full
 * download with its progress, a byte range and a refused path outside the folder. The other tests
 * use TestServer, which starts a server directly on a free port over a fresh temporary folder and
 * builds digest headers by hand. That lets them probe nonce counting, malformed headers, range
 * edge cases and the began/ended events.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Net.Nsd;
using AudioNote.Controller;
using AudioNote.Platform.Droid.Controller;
using AudioNote.Platform.Droid;
using AudioNote.Platform.Droid.Util.SimpleHttpServer;
using AudioNote.Util;
using Xunit;

namespace AudioNote.Tests
{
	public class TransferServerTests
	{
		[Fact]
		public async Task TransferServer_ServesRecordingsFolderToDigestAuthenticatedClient()
		{
			// The file goes into the platform's documents folder, which the cache's server lists;
			// the random name keeps runs apart, and the finally block deletes it.
			string root = PlatformUtilsBase.SharedInstance.DocumentsDir;
			string name = "Lecture " + Guid.NewGuid().ToString("N").Substring(0, 8) + ".ran";
			string filePath = Path.Combine(root, name);
			byte[] data = new byte[200000];
			// Seeded, so the bytes are the same on every run; the full and ranged downloads are
			// both compared against this array.
			new Random(1).NextBytes(data);
			File.WriteAllBytes(filePath, data);

			int port = FreePort();
			// The port reaches the server only through this variable, so it is set before
			// CreateServer.
			Environment.SetEnvironmentVariable(HttpFileTransferServerBase.PortVariable, port.ToString());
			string url = "http://127.0.0.1:" + port + "/";

			HttpFileTransferServerCache cache = HttpFileTransferServerCache.Instance;
			// The argument matches the passcode length asserted just below.
			cache.CreateServer(4);
			ProgressEventArgs lastProgress = null;
			// Only the last progress event is kept; after the full download it must report 100
			// with the file name as user state.
			cache.Server.RequestProgressChanged += (sender, e) => lastProgress = e;
			cache.Server.Start();
			try
			{
				Assert.Equal(4, cache.Passcode.Length);
				NsdManager nsd = (NsdManager)Application.Context.GetSystemService(Context.NsdService);
				// The server announces itself by network service discovery as an HTTP service
				// under the device's friendly name, on the same port.
				Assert.Contains(nsd.RegisteredServices, s => s.ServiceName == AndroidUtils.DeviceFriendlyName && s.ServiceType == "_http._tcp." && s.Port == port);
				using (HttpClient anonymous = new HttpClient())
				{
					HttpResponseMessage refused = await anonymous.GetAsync(url);
					Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
					Assert.Contains("qop=\"auth\"", refused.Headers.WwwAuthenticate.Single(h => h.Scheme == "Digest").Parameter);
				}

				// The handler answers the Digest challenge itself with these credentials; the
				// passcode is the password.
				HttpClientHandler handler = new HttpClientHandler { Credentials = new NetworkCredential("anyone", cache.Passcode) };
				using (HttpClient client = new HttpClient(handler))
				{
					string listing = await client.GetStringAsync(url);
					// Links are root-relative and escaped, so a space in the name appears as %20.
					Assert.Contains("href=\"/" + Uri.EscapeDataString(name) + "\"", listing);

					Assert.Equal(data, await client.GetByteArrayAsync(url + Uri.EscapeDataString(name)));
					Assert.Equal(100f, lastProgress.Progress);
					Assert.Equal(name, lastProgress.UserState);

					HttpRequestMessage rangeRequest = new HttpRequestMessage(HttpMethod.Get, url + Uri.EscapeDataString(name));
					// Both ends are inclusive: 1000 to 1999 is 1000 bytes, hence
					// Skip(1000).Take(1000).
					rangeRequest.Headers.Range = new RangeHeaderValue(1000, 1999);
					HttpResponseMessage partial = await client.SendAsync(rangeRequest);
					Assert.Equal(HttpStatusCode.PartialContent, partial.StatusCode);
					Assert.Equal(data.Skip(1000).Take(1000), await partial.Content.ReadAsByteArrayAsync());

					// The escaped slash keeps "..%2Fsecret.txt" a single path segment, so the
					// client cannot collapse it before sending; the server must refuse it with
					// 403.
					Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync(url + "..%2Fsecret.txt")).StatusCode);
				}
			}
			finally
			{
				cache.DestroyServer();
				File.Delete(filePath);
			}
		}

		[Fact]
		public async Task Digest_WrongPasscodeReplayedCountAndWornOutNonceAreRefused()
		{
			using (TestServer server = new TestServer("K7P3"))
			using (HttpClient client = new HttpClient())
			{
				string nonce = await server.GetNonce(client);

				HttpResponseMessage wrong = await client.SendAsync(server.DigestRequest("/", "ABCD", nonce, 1));
				Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);

				// Counts are sent as eight hex digits; the loop below starts at 3, so a skipped
				// count is accepted as long as counts rise.
				Assert.Equal(HttpStatusCode.OK, (await client.SendAsync(server.DigestRequest("/", "K7P3", nonce, 1))).StatusCode);
				// The same nonce count again is a replay.
				Assert.Equal(HttpStatusCode.Unauthorized, (await client.SendAsync(server.DigestRequest("/", "K7P3", nonce, 1))).StatusCode);

				// A nonce serves fewer than ten requests; then the client is told it is stale.
				for (int nc = 3; nc < 10; nc++)
					Assert.Equal(HttpStatusCode.OK, (await client.SendAsync(server.DigestRequest("/", "K7P3", nonce, nc))).StatusCode);
				// Count 10 is refused with stale="true", which tells a client to retry with a
				// fresh nonce instead of asking for a new password.
				HttpResponseMessage stale = await client.SendAsync(server.DigestRequest("/", "K7P3", nonce, 10));
				Assert.Equal(HttpStatusCode.Unauthorized, stale.StatusCode);
				Assert.Contains("stale=\"true\"", stale.Headers.WwwAuthenticate.Single().Parameter);
				// A worn-out nonce stays refused for every later count.
				Assert.Equal(HttpStatusCode.Unauthorized, (await client.SendAsync(server.DigestRequest("/", "K7P3", nonce, 11))).StatusCode);
			}
		}

		[Fact]
		public async Task Digest_MalformedOrIncompleteAuthorizationIsABadRequest()
		{
			using (TestServer server = new TestServer("K7P3"))
			using (HttpClient client = new HttpClient())
			{
				HttpRequestMessage malformed = new HttpRequestMessage(HttpMethod.Get, server.Url);
				malformed.Headers.TryAddWithoutValidation("Authorization", "Digest username=\"a");
				// A header cut off inside a quoted value gets 400, not a new 401 challenge.
				Assert.Equal(HttpStatusCode.BadRequest, (await client.SendAsync(malformed)).StatusCode);

				HttpRequestMessage incomplete = new HttpRequestMessage(HttpMethod.Get, server.Url);
				// Well formed but without nonce, uri or response, which is also 400.
				incomplete.Headers.TryAddWithoutValidation("Authorization", "Digest username=\"a\", realm=\"Selletor Recorder\"");
				Assert.Equal(HttpStatusCode.BadRequest, (await client.SendAsync(incomplete)).StatusCode);
			}
		}

		[Fact]
		public async Task Files_SuffixRangeUnsatisfiableRangeAndMissingFile()
		{
			using (TestServer server = new TestServer("K7P3"))
			using (HttpClient client = new HttpClient(new HttpClientHandler { Credentials = new NetworkCredential("anyone", "K7P3") }))
			{
				byte[] data = Encoding.ASCII.GetBytes("0123456789");
				File.WriteAllBytes(Path.Combine(server.Root, "a.ran"), data);

				HttpRequestMessage suffix = new HttpRequestMessage(HttpMethod.Get, server.Url + "a.ran");
				// A suffix range, "bytes=-3": the last three bytes of ten, which are 7 to 9.
				suffix.Headers.Range = new RangeHeaderValue(null, 3);
				HttpResponseMessage last = await client.SendAsync(suffix);
				Assert.Equal(HttpStatusCode.PartialContent, last.StatusCode);
				Assert.Equal("bytes 7-9/10", last.Content.Headers.ContentRange.ToString());
				Assert.Equal("789", await last.Content.ReadAsStringAsync());

				HttpRequestMessage past = new HttpRequestMessage(HttpMethod.Get, server.Url + "a.ran");
				past.Headers.Range = new RangeHeaderValue(10, null);
				HttpResponseMessage unsatisfiable = await client.SendAsync(past);
				Assert.Equal(HttpStatusCode.RequestedRangeNotSatisfiable, unsatisfiable.StatusCode);
				Assert.Equal("bytes */10", unsatisfiable.Content.Headers.ContentRange.ToString());

				Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync(server.Url + "b.ran")).StatusCode);
			}
		}

		[Fact]
		public async Task ListingDuringADownload_OneRequestBeganAndEndedForBoth()
		{
			using (TestServer server = new TestServer("K7P3"))
			using (HttpClient client = new HttpClient(new HttpClientHandler { Credentials = new NetworkCredential("anyone", "K7P3") }))
			{
				File.WriteAllBytes(Path.Combine(server.Root, "a.ran"), new byte[200000]);
				// The handlers are called by the server, not by the test, so the queue is a
				// concurrent one.
				var events = new System.Collections.Concurrent.ConcurrentQueue<string>();
				server.Server.RequestBegan += (sender, e) => events.Enqueue("began");
				server.Server.RequestEnded += (sender, e) => events.Enqueue("ended");
				bool listed = false;
				server.Server.RequestProgressChanged += (sender, e) =>
				{
					if (!listed)
					{
						listed = true;
						// Wait blocks the download's progress callback, so the listing has to be
						// answered while the download is still under way; only one began/ended
						// pair may follow.
						client.GetStringAsync(server.Url).Wait();
					}
				};

				await client.GetByteArrayAsync(server.Url + "a.ran");
				Assert.Equal(new[] { "began", "ended" }, events);
			}
		}

		private static int FreePort()
		{
			// Port 0 lets the system choose a free port; the listener is stopped so the server can
			// bind that port.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		/// <summary>
		/// A transfer server on a free port serving a new temporary folder, with the digest sums a client makes.
		/// </summary>
		private sealed class TestServer : IDisposable
		{
			private readonly HttpFileTransferServerBase m_server;

			public HttpFileTransferServerBase Server => m_server;

			public string Root { get; }

			public string Url { get; }

			public TestServer(string passcode)
			{
				Root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
				Directory.CreateDirectory(Root);
				int port = FreePort();
				Url = "http://127.0.0.1:" + port + "/";
				// The server is started here, so every test gets a running server; Dispose stops
				// it before the folder is deleted.
				m_server = new HttpFileTransferServerBase(new NsdHttpServer("Test phone", port), passcode, Root);
				m_server.Start();
			}

			/// <summary>Asks without credentials and returns the nonce of the challenge.</summary>
			public async Task<string> GetNonce(HttpClient client)
			{
				HttpResponseMessage challenge = await client.GetAsync(Url);
				Assert.Equal(HttpStatusCode.Unauthorized, challenge.StatusCode);
				// Single fails if the challenge offers more than one scheme; the regex takes the
				// quoted nonce.
				return Regex.Match(challenge.Headers.WwwAuthenticate.Single().Parameter, "nonce=\"([^\"]*)\"").Groups[1].Value;
			}

			/// <summary>A GET with an RFC 2617 digest (qop=auth) made with the password and nonce count.</summary>
			public HttpRequestMessage DigestRequest(string uri, string password, string nonce, int nc)
			{
				// The realm enters HA1, so it must match the realm of the server's challenge.
				const string realm = "Selletor Recorder";
				// For example, 10 becomes "0000000a".
				string ncValue = nc.ToString("x8");
				string cnonce = "0a4f113b";
				string ha1 = MD5Hex("anyone:" + realm + ":" + password);
				string ha2 = MD5Hex("GET:" + uri);
				// RFC 2617 with qop=auth: response = MD5(HA1:nonce:nc:cnonce:auth:HA2), where HA1
				// = MD5(user:realm:password) and HA2 = MD5(method:uri).
				string response = MD5Hex(ha1 + ":" + nonce + ":" + ncValue + ":" + cnonce + ":auth:" + ha2);
				// Trimming the trailing slash avoids a double slash: "/" gives the root URL again.
				HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, Url.TrimEnd('/') + uri);
				request.Headers.TryAddWithoutValidation("Authorization", string.Format(
					"Digest username=\"anyone\", realm=\"{0}\", nonce=\"{1}\", uri=\"{2}\", qop=auth, nc={3}, cnonce=\"{4}\", response=\"{5}\"",
					realm, nonce, uri, ncValue, cnonce, response));
				return request;
			}

			private static string MD5Hex(string s)
			{
				// Digest sums are compared as lowercase hex.
				return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();
			}

			public void Dispose()
			{
				m_server.Stop();
				Directory.Delete(Root, true);
			}
		}
	}
}
