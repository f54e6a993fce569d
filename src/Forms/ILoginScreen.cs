/*
 * Callbacks a login screen receives on success or on expired access.
 */
namespace AudioNote.Forms
{
	internal interface ILoginScreen
	{
		void LoginSucceeded();
		void ShowAccessExpiredHelp();
	}
}
