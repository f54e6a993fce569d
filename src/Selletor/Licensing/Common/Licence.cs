using System.Linq;

namespace Selletor.Licensing.Common
{
	/// <summary>
	/// A licence object that can be generated offline, validated,
	/// and converted to an activation string everyone in the world
	/// can easily remember
	/// </summary>
	public class Licence
	{
		#region Properties

		/// <summary>
		/// The signed part of the licence
		/// </summary>
		public SignedLicence SignedLicenceCore { get; set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Create a new licence from an already signed core
		/// </summary>
		/// <param name="signed"></param>
		public Licence(SignedLicence signed)
		{
			// No null check here. LicenceStore validation dereferences this core.
			this.SignedLicenceCore = signed;
		}

		#endregion
	}
}
