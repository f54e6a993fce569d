using System;
using System.Globalization;
using System.Threading;
using AudioNote.Util;
using AudioNote.Util.SimpleHttpServer;

namespace AudioNote.Controller
{
	/// <summary>
	/// Lets a computer on the local network download the recordings: an HTTP server that lists and
	/// sends the files under a folder, guarded by HTTP Digest authentication with the passcode the
	/// transfer screen shows as the password (any user name is accepted).
	/// </summary>
	internal class HttpFileTransferServerBase
	{
		/// <summary>
		/// The environment variable that sets the port the server listens on.
		/// </summary>
		public const string PortVariable = "TRANSFER_SERVER_PORT";

		/// <summary>
		/// The port the server listens on when <see cref="PortVariable"/> isn't set.
		/// </summary>
		public const int DefaultPort = 8080;

		/// <summary>
		/// The realm appears in the client's login prompt and is hashed into every digest response,
		/// so changing it invalidates cached credentials.
		/// </summary>
		private const string Realm = "Selletor Recorder";

		private SimpleHttpServer m_httpServer;
		private int m_requestsInFlight;

		/// <summary>
		/// Raised when an authenticated request begins while none is in flight (on a server thread).
		/// </summary>
		public event EventHandler RequestBegan;

		/// <summary>
		/// Raised when the last authenticated request in flight has ended (on a server thread).
		/// </summary>
		public event EventHandler RequestEnded;

		/// <summary>
		/// Raised while a file is sent: the percentage sent, and the file name as the user state.
		/// </summary>
		public event EventHandler<ProgressEventArgs> RequestProgressChanged;

		/// <summary>
		/// The port to listen on: the <see cref="PortVariable"/> setting, else <see cref="DefaultPort"/>.
		/// </summary>
		public static int Port
		{
			get
			{
				int port;
				// NumberStyles.None accepts digits only, no sign or whitespace. An unset, empty or
				// unparsable variable falls back to DefaultPort.
				if (int.TryParse(Environment.GetEnvironmentVariable(PortVariable), NumberStyles.None, CultureInfo.InvariantCulture, out port))
					return port;
				return DefaultPort;
			}
		}

		/// <summary>
		/// Ctor.
		/// </summary>
		/// <param name="httpServer">The HTTP server to serve with (its listener prefixes set, or set by it when it starts)</param>
		/// <param name="passcode">The password</param>
		/// <param name="documentRoot">The folder whose files are served</param>
		public HttpFileTransferServerBase(SimpleHttpServer httpServer, string passcode, string documentRoot)
		{
			DigestAuthProtocol authProtocol = new DigestAuthProtocol();
			authProtocol.Realm = Realm;
			// Only the password is fixed; the user name is left null.
			authProtocol.Username = null;
			authProtocol.Password = passcode;

			FileSystemRequestHandler requestHandler = new FileSystemRequestHandler("/", documentRoot);
			// Requests run concurrently on server threads, so an interlocked counter is used.
			// RequestBegan fires only on 0 to 1 and RequestEnded only on 1 to 0, e.g. three
			// overlapping downloads raise each event once.
			requestHandler.RequestBegan += (sender, e) => { if (Interlocked.Increment(ref m_requestsInFlight) == 1) RequestBegan?.Invoke(this, e); };
			requestHandler.RequestEnded += (sender, e) => { if (Interlocked.Decrement(ref m_requestsInFlight) == 0) RequestEnded?.Invoke(this, e); };
			// Re-raised with this server as the sender.
			requestHandler.RequestProgressChanged += (sender, e) => RequestProgressChanged?.Invoke(this, e);

			m_httpServer = httpServer;
			m_httpServer.AuthProtocol = authProtocol;
			m_httpServer.RequestHandlers.Add(requestHandler);
		}

		/// <summary>
		/// Starts serving.
		/// </summary>
		public void Start()
		{
			m_httpServer.Start();
		}

		/// <summary>
		/// Stops serving; it can be started again.
		/// </summary>
		public void Stop()
		{
			m_httpServer.Stop();
		}
	}
}
