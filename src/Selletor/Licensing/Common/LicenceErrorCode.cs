namespace Selletor.Licensing.Common
{
	/// <summary>
	/// Outcome of an activation request or of a licence check; the server sends it as a byte.
	/// </summary>
	public enum LicenceErrorCode : byte
	{
		/// <summary>
		/// Members take bytes 0 upward in declaration order, so reordering them changes what each
		/// server byte means.
		/// </summary>
		NoError,
		SignatureVerificationFailed,
		Unknown,
		DNSLookupError,
		TimeoutError,
		ConnectionIssue,
		ActivationLimitReached,
		NoActiveLicenceFound,
	}
}
