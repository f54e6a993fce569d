// Stand-in for the maker's licence (activation) server. It listens on this machine only and answers
// every activation request with a refusal (NoActiveLicenceFound), so no licence is ever granted.
// The port is the first argument, else the LICENCE_SERVER_PORT environment variable, else 8765.
// Point the app at it with SELLETOR_ACTIVATION_SERVER=http://127.0.0.1:<port>/
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Selletor.Licensing.Common;

namespace LicenceServer
{
	static class Program
	{
		static void Main(string[] args)
		{
			string port = args.Length > 0 ? args[0] : (Environment.GetEnvironmentVariable("LICENCE_SERVER_PORT") ?? "8765");
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("Licence server stand-in listening on http://127.0.0.1:" + port + "/");

			while (true)
			{
				var context = listener.GetContext();
				using (var reader = new StreamReader(context.Request.InputStream))
				{
					Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + reader.ReadToEnd());
				}

				var response = new ActivationRequestResponse
				{
					Success = false,
					ErrorCode = (byte)LicenceErrorCode.NoActiveLicenceFound,
				};
				byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(response));
				context.Response.ContentType = "application/json";
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		}
	}
}
