/*
 * Runs the login screen. OnCreate inflates the layout and creates a login controller with this
 * activity as its callback target. It then links the controller's email and PIN text views and its
 * two button actions to the on-screen widgets through wrapper objects. The controller calls back
 * to open the main activity or the access help page. Pressing Done in the PIN field hides the
 * keyboard and fires the same linked action as the login button.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AudioNote.Controller;
using AudioNote.Forms;
using AudioNote.Platform.Droid.Controls;
using AudioNote.Platform.Droid.Forms;
using System;

namespace AudioNote.Platform.Droid.Activities
{
    using View = Android.Views.View;

    [Activity(Label = "@string/appName")]
    class LoginActivity : AbstractActivity, ILoginScreen
    {
        /// <summary>
        /// Created in OnCreate with this activity passed as the ILoginScreen it calls back into, so
        /// callbacks can only arrive after OnCreate has set up the views.
        /// </summary>
        private LoginScreenController m_controller;

        private TextViewAction m_loginButtonAction;
        /// <summary>
        /// Keep these wrappers in fields so they stay referenced for the activity's lifetime.
        /// </summary>
        private TextViewAction m_accessExpiredButtonAction;

        private Button m_accessExpiredButton;
        private Button m_loginButton;
        private ANEditText m_emailEditText;
        private ANEditText m_pinEditText;

        public void LoginSucceeded()
        {
            // Finishing removes the login screen from the back stack, so Back from the main
            // activity does not return here.
            StartActivity(typeof(MainActivity));
            Finish();
        }

        public void ShowAccessExpiredHelp()
        {
            // StartWebActivity records this activity as the Up target, so Up from the help page
            // comes back to the login screen.
            WebActivity.StartWebActivity(this, Resources.GetString(Resource.String.AccessHelpActivity_TitleString), Resources.GetString(Resource.String.URL_LoginHelpHTMLPath));
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.LoginActivityLayout);

            m_accessExpiredButton = FindViewById<Button>(Resource.Id.AccessExpired_Button);
            m_loginButton = FindViewById<Button>(Resource.Id.Login_Button);
            // This handler only hides the keyboard; the button is separately linked to the
            // controller's login action through m_loginButtonAction below.
            m_loginButton.Click += LoginButton_Click;

            m_emailEditText = FindViewById<ANEditText>(Resource.Id.Email_EditText);
            m_pinEditText = FindViewById<ANEditText>(Resource.Id.Pin_EditText);
            m_pinEditText.EditorAction += PinEditText_EditorAction;

            m_controller = new LoginScreenController(this);
            // Links the controller's email and PIN text views to the on-screen fields.
            m_controller.EmailTextView.LinkedTextView = m_emailEditText;
            m_controller.PinTextView.LinkedTextView = m_pinEditText;

            m_loginButtonAction = new TextViewAction(m_loginButton);
            m_loginButtonAction.LinkedAction = m_controller.LoginButton;

            m_accessExpiredButtonAction = new TextViewAction(m_accessExpiredButton);
            m_accessExpiredButtonAction.AffectsLayoutWhenInvisible = false;
            m_accessExpiredButtonAction.LinkedAction = m_controller.AccessExpiredButton;
        }

        private void LoginButton_Click(object sender, EventArgs e)
        {
            // Hide keyboard.
            // From: https://stackoverflow.com/questions/22189788/how-can-i-hide-the-soft-keyboard-from-my-android-app-in-xamarin
            Button loginButton = (Button)sender;
            HideKeyboard(loginButton);
        }

        private void HideKeyboard(View loginButton)
        {
            var inputMn = (Android.Views.InputMethods.InputMethodManager)GetSystemService(InputMethodService);
            // Any view attached to the window supplies a usable token, which is why the PIN field
            // can be passed here as well; flag 0 requests no special hide behaviour.
            inputMn.HideSoftInputFromWindow(loginButton.WindowToken, 0);
        }

        private void PinEditText_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            // Only the Done key submits; other editor actions are left alone.
            if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
            {
                HideKeyboard((ANEditText)sender);
                // Goes through the login button's linked action, so submitting from the keyboard
                // follows the same path as tapping the button.
                m_loginButtonAction.PerformAction();
            }
        }
    }
}
