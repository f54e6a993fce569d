using System.Net;

namespace AudioNote.Util.SimpleHttpServer
{
	/// <summary>
	/// Base class that any class providing HTTP authentication must extend.
	/// </summary>
	internal abstract class AuthProtocolBase
	{
		/// <summary>
		/// Implementations report the outcome as an HTTP status code rather than a bool.
		/// </summary>
		public abstract HttpStatusCode AuthenticateUser(HttpListenerContext context);

		public AuthProtocolBase()
		{
		}
	}
}
