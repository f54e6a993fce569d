using System;

namespace Selletor.Licensing.Client.Common
{
	/// <summary>
	/// Base class for technology-specific client-side capabilities
	/// like what to check for in order to uniquely idetify a machine
	/// </summary>
	abstract class LibClientMetrics
	{
		/// <summary>
		/// Returns a String/text representation of
		/// the machine's identify
		/// </summary>
		/// <returns></returns>
		public abstract String GetMachineInfo();

		/// <summary>
		/// Serialize some combination of this machine/client's
		/// data to a byte array that can be sent back to the server
		/// for an activation request
		/// </summary>
		/// <returns></returns>
		public abstract byte[] GetMachineHash();

		/// <summary>
		/// Get a base-32 representation of the client/machine's hash
		/// </summary>
		/// <returns></returns>
		public abstract String GetMachineHashString();

		/// <summary>
		/// Always returns the mobile implementation, which reads or creates the per-install ID
		/// file.
		/// </summary>
		public static LibClientMetrics Create()
		{
			return new LibClientMetricsMobile();
		}

		protected bool RunningInMono()
		{
			// Mono defines the type Mono.Runtime. On other runtimes GetType returns null here.
			return (Type.GetType("Mono.Runtime") != null);
		}
	}
}
