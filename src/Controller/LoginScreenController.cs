using System;
using AudioNote.Forms;
using AudioNote.Properties;
using Selletor.Licensing.Common;

namespace AudioNote.Controller
{
	/// <summary>
	/// Manages interaction with a <see cref="ILoginScreen"/>.
	/// </summary>
	class LoginScreenController
	{
		/// <summary>
		/// A weak reference to the login screen being controlled.
		/// </summary>
		WeakReference m_weakOwner;

		/// <summary>
		/// True while a login attempt is in progress.
		/// </summary>
		bool m_loginInProgress;

		/// <summary>
		/// Gets the controller for the email text view.
		/// </summary>
		public ANTextViewController EmailTextView { get; }

		/// <summary>
		/// Gets the controller for the pin text view.
		/// </summary>
		public ANTextViewController PinTextView { get; }

		/// <summary>
		/// Gets the <see cref="AbstractAction"/> encapsulating the login button.
		/// </summary>
		public AbstractAction LoginButton { get; }

		/// <summary>
		/// Gets the <see cref="AbstractAction"/> encapsulating the access expired help button.
		/// </summary>
		public AbstractAction AccessExpiredButton { get; }

		/// <summary>
		/// Initialises a new instance of the <see cref="LoginScreenController"/> class.
		/// </summary>
		/// <param name="owner">The login screen to control.</param>
		public LoginScreenController(ILoginScreen owner)
		{
			// Held weakly so the controller does not keep the screen alive. Each handler checks
			// Target, so it does nothing once the screen has been collected.
			m_weakOwner = new WeakReference(owner);

			EmailTextView = new ANTextViewController();
			PinTextView = new ANTextViewController();

			LoginButton = new AbstractAction();
			LoginButton.ActionPerformed += LoginButton_ActionPerformed;
			LoginButton.Text = LocStrings.LoginButtonIdleTitle;

			AccessExpiredButton = new AbstractAction();
			AccessExpiredButton.ActionPerformed += AccessExpiredHelpButton_ActionPerformed;
			AccessExpiredButton.Text = LocStrings.AccessExpiredHelpButtonTitle;

			// Assume that if the core licence is invalid the access expired page is relevant
			var activation = new ActivationController();
			var licencestore = activation.LicenceStore;
			// With no licence store the button stays hidden. It only shows when a store exists and
			// its core licence is invalid.
			AccessExpiredButton.Visible = (licencestore != null && !licencestore.CoreValid);
		}

		/// <summary>
		/// Handles a click of the access expired help button.
		/// </summary>
		void AccessExpiredHelpButton_ActionPerformed(object sender, UserActionEventArgs e)
		{
			if (m_weakOwner.Target is ILoginScreen owner)
			{
				owner.ShowAccessExpiredHelp();
			}
		}

		/// <summary>
		/// Handles a click of the login button.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The emitted event args.</param>
		async void LoginButton_ActionPerformed(object sender, UserActionEventArgs e)
		{
			// If a login is currently in progress, do nothing.
			//
			// This double checked locking is redundant anyway since the button will be disabled while
			// logging in but it doesn't hurt.
			if (m_loginInProgress)
				return;
			// Set before the first await, so a second click while Activate is pending returns
			// early instead of starting another activation.
			m_loginInProgress = true;

			try
			{
				LoginButton.Text = LocStrings.LoginButtonWorkingTitle;

				// Get the email and pin from the text views.
				string email = EmailTextView.Text.Trim();
				string pin = PinTextView.Text.Trim();

				// Check that the email and pin are not null or empty.
				if (email == "" || pin == "")
				{
					AppControllerBase.SharedInstance.NotifyUser(LocStrings.LoginInvalidDetailsTitle, LocStrings.LoginInvalidDetailsText, false, AppControllerBase.NotificationPriorities.Default);
					return;
				}
				// Attempt activation.
				var activation = new ActivationController();
				var error = await activation.Activate(email, pin);
				// If activation was successful close the login screen.
				if (error == LicenceErrorCode.NoError)
				{
					// If the screen was collected during the await, a successful activation is not
					// reported to any screen.
					if (m_weakOwner.Target is ILoginScreen owner)
					{
						owner.LoginSucceeded();
					}
				}
				// If activation failed, determine the cause.
				else
				{
					// Write error to log.
					Util.Log.SharedInstance.LogAction("Login Failed: " + error.ToString());
					// Show a notification to the user.
					DisplayErrorNotification(error);
				}
			}
			catch (Exception ex)
			{
				// An async void handler has no caller that could catch this, so exceptions are
				// logged here and the user gets no notification.
				Util.Log.SharedInstance.LogException(Util.Log.Severity.WARNING, ex);
			}
			finally
			{
				// Runs on every path, including early return and exceptions, so the button title
				// and in-progress flag are always reset.
				LoginButton.Text = LocStrings.LoginButtonIdleTitle;
				m_loginInProgress = false;
			}
		}

		/// <summary>
		/// Display the appropriate error notification based on the code passed in.
		/// </summary>
		void DisplayErrorNotification(LicenceErrorCode error)
		{
			var title = LocStrings.LoginFailedNotificationTitle;
			var text = LocStrings.LoginFailedNotificationText;
			// Codes not listed below keep the generic login-failed title and text.
			switch (error)
			{
				case LicenceErrorCode.ActivationLimitReached:
					title = LocStrings.LoginFailedMaxActivationsNotificationTitle;
					text = LocStrings.LoginFailedMaxActivationsNotificationText;
					break;
				case LicenceErrorCode.NoActiveLicenceFound:
					title = LocStrings.LoginFailedNoLicenceNotificationTitle;
					text = LocStrings.LoginFailedNoLicenceNotificationText;
					break;
				case LicenceErrorCode.DNSLookupError:
				case LicenceErrorCode.ConnectionIssue:
				case LicenceErrorCode.TimeoutError:
					title = LocStrings.LoginFailedConnectionIssueNotificationTitle;
					text = LocStrings.LoginFailedConnectionIssueNotificationText;
					break;
			}
			AppControllerBase.SharedInstance.NotifyUser(title, text, false, AppControllerBase.NotificationPriorities.Default);
		}
	}
}
