using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace AudioNote.Util.SimpleHttpServer
{
	/// <summary>
	/// A small HTTP server over <see cref="HttpListener"/>. Each request is first checked by the
	/// <see cref="AuthProtocol"/> (when one is set), then offered to the <see cref="RequestHandlers"/>
	/// in turn until one of them handles it. Requests are handled on the thread pool.
	/// </summary>
	internal class SimpleHttpServer
	{
		private HttpListener m_listener;
		/// <summary>
		/// Volatile because Stop clears it from another thread. Listen runs only while this holds
		/// its own thread, so after Stop and Start the old thread exits.
		/// </summary>
		private volatile Thread m_listenerThread;
		private List<RequestHandlerBase> m_requestHandlers;

		/// <summary>
		/// Flags whether the server is listening for requests.
		/// </summary>
		public bool IsRunning
		{
			get { return m_listener.IsListening; }
		}

		/// <summary>
		/// The URI prefixes the server listens on, e.g. "http://*:8080/".
		/// </summary>
		public HttpListenerPrefixCollection ListenerPrefixes
		{
			get { return m_listener.Prefixes; }
		}

		/// <summary>
		/// The protocol that authenticates every request; null to serve without authentication.
		/// </summary>
		public AuthProtocolBase AuthProtocol { get; set; }

		/// <summary>
		/// The request handlers, in the order they are offered a request.
		/// </summary>
		public IList<RequestHandlerBase> RequestHandlers
		{
			get { return m_requestHandlers; }
		}

		/// <summary>
		/// Ctor.
		/// </summary>
		public SimpleHttpServer()
		{
			m_listener = new HttpListener();
			m_requestHandlers = new List<RequestHandlerBase>();
		}

		/// <summary>
		/// Starts listening on the <see cref="ListenerPrefixes"/>.
		/// </summary>
		public virtual void Start()
		{
			m_listener.Start();
			// The listener is started first so that GetContext on the new thread does not throw at
			// once.
			m_listenerThread = new Thread(Listen);
			m_listenerThread.IsBackground = true;
			m_listenerThread.Start();
		}

		/// <summary>
		/// Stops listening; it can be started again.
		/// </summary>
		public virtual void Stop()
		{
			m_listenerThread = null;
			m_listener.Stop();
		}

		/// <summary>
		/// Accepts requests until the server is stopped (or started again on another thread).
		/// </summary>
		private void Listen()
		{
			while (m_listenerThread == Thread.CurrentThread)
			{
				HttpListenerContext context;
				try
				{
					// This blocks. Stop makes it throw; the loop then checks the thread field
					// again and ends.
					context = m_listener.GetContext();
				}
				catch (Exception e) when (e is HttpListenerException || e is InvalidOperationException)
				{
					// Stopped.
					continue;
				}
				// Requests run concurrently on the thread pool, so handlers must allow parallel
				// calls. A slow transfer does not hold up accepting.
				ThreadPool.QueueUserWorkItem(state => HandleContext(context));
			}
		}

		/// <summary>
		/// Authenticates a request and passes it to the first request handler that handles it.
		/// </summary>
		/// <param name="context">Context of the request</param>
		private void HandleContext(HttpListenerContext context)
		{
			try
			{
				HttpStatusCode status = HttpStatusCode.OK;
				if (AuthProtocol != null)
					status = AuthProtocol.AuthenticateUser(context);

				if (status == HttpStatusCode.OK)
				{
					// If no handler claims the request, it gets 404.
					status = HttpStatusCode.NotFound;
					foreach (RequestHandlerBase handler in m_requestHandlers)
					{
						if (handler.HandleRequest(context))
						{
							status = HttpStatusCode.OK;
							break;
						}
					}
				}

				// The status is set only on failure, so a status a handler set itself, such as
				// 206, is kept.
				if (status != HttpStatusCode.OK)
					context.Response.StatusCode = (int)status;
				context.Response.Close();
			}
			catch (Exception e)
			{
				// An I/O error means the client went away.
				if (!(e is HttpListenerException || e is IOException))
					Log.SharedInstance.LogException(Log.Severity.WARNING, e);
				// Abort drops the connection rather than finishing a partly written response.
				context.Response.Abort();
			}
		}
	}
}
