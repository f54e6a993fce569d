namespace Selletor.Licensing.Common
{
	/// <summary>
	/// Kind of licence granted by the activation server (its values are the server's; the client only
	/// carries the byte).
	/// </summary>
	public enum LicenceTypes : byte
	{
	}
}
