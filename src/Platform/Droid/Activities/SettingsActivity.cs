/*
 * Builds the settings screen from the Params layout and keeps its controls in step with the shared
 * Preferences object. Each switch or row writes its new value into Preferences.SharedInstance or
 * one of its nested groups (ZenrezaRec, PlaybackEffectsPrefs), and three PropertyChanged handlers
 * write stored values back into the controls. InitialiseLayout subscribes those handlers before
 * calling ForceUpdateAll on each group, and OnDestroy removes them and saves the preferences.
 * Buttons open other activities or URIs. The glance-mode chunk colour is chosen in a separate
 * activity started for a result, and OnActivityResult stores the colour that comes back.
 */
#nullable enable

using System;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using AudioNote.Util;
using AudioNote.Platform.Droid.Model;
using AudioNote.Platform.Droid.Util;

namespace AudioNote.Platform.Droid.Activities
{
    [Activity(Label = "@string/settingsTitle", ParentActivity = typeof(MainActivity))]
    internal class SettingsActivity : AbstractActivity
    {
        /// <summary>
        /// Request code given to StartActivityForResult and matched in OnActivityResult, so only
        /// the glance-mode colour picker's result updates that preference.
        /// </summary>
        const int GlanceModeChunkColourResultID = 1;

        #region member variables

        Button m_upgradeButton;
        Button m_introSlideShowButton;
        Button m_helpSlideShowButton;
        Button m_errorLogButton;
        Button m_aboutZenrezaRecBtn;
        Button m_aboutAudNoteBtn;
        Switch m_photoLibrarySwitch;
        RelativeLayout m_recQualityRow;
        TextView m_recQualityTextView;
        TextView m_versionTextView;

        // Playback
        Switch m_noiseCancelSwitch;
        Switch m_autoVolumeSwich;

        // Recording
        Button m_editColourTemplatesButton;
        Switch m_showThumbnailSwitch;
        Switch m_continuousColouringSwitch;
        Button m_glanceModeChunkColourButton;

        Button m_userGuideButton;

        #endregion

        #region overridden methods

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            InitialiseLayout();
        }

        protected override void OnDestroy()
        {
            // Only these five buttons are detached here, while the Preferences handlers below are
            // always removed.
            m_errorLogButton.Click -= ErrorLog_Click;
            m_introSlideShowButton.Click -= IntroSlideShow_Click;
            m_helpSlideShowButton.Click -= HelpSlideShow_Click;
            m_aboutZenrezaRecBtn.Click -= AboutZenrezaRec_Click;
            m_aboutAudNoteBtn.Click -= AboutAudNote_Click;

            // Preferences.SharedInstance outlives this activity, so leaving these handlers
            // attached would keep it reachable and let later changes write into this screen's
            // destroyed views.
            Preferences.SharedInstance.PropertyChanged -= Preferences_PropertyChanged;
            Preferences.SharedInstance.ZenrezaRec.PropertyChanged -= ZenrezaRecPreferences_PropertyChanged;
            Preferences.SharedInstance.PlaybackEffectsPrefs.PropertyChanged -= PlaybackEffectsSettings_PropertyChanged;
            // Persists every change made on this screen; it runs after the handlers are detached.
            Preferences.SharedInstance.Save();

            base.OnDestroy();
        }

        #endregion

        #region private methods

        void InitialiseLayout()
        {
            SetContentView(Resource.Layout.Params);

            m_versionTextView = FindViewById<TextView>(Resource.Id.versionText_textView);
            // Any failure here, such as a null Version or one with fewer than three components,
            // hides the label and logs a warning instead of ending the screen.
            try
            {
                Assembly thisAssembly = Assembly.GetAssembly(GetType());
                var versionName = thisAssembly.GetName().Version.ToString(3);
                m_versionTextView.Text = string.Format(Resources.GetString(Resource.String.settingsScreenVersionInfoFormat), versionName);
            }
            catch (Exception ex)
            {
                m_versionTextView.Visibility = ViewStates.Invisible;
                Log.SharedInstance.LogException(Log.Severity.WARNING, ex);
            }

            m_introSlideShowButton = FindViewById<Button>(Resource.Id.introSlideShowButton);
            m_introSlideShowButton.Click += IntroSlideShow_Click;

            m_helpSlideShowButton = FindViewById<Button>(Resource.Id.helpSlideShowButton);
            m_helpSlideShowButton.Click += HelpSlideShow_Click;

            m_errorLogButton = FindViewById<Button>(Resource.Id.errorLogButton);
            m_errorLogButton.Click += ErrorLog_Click;

            m_aboutZenrezaRecBtn = FindViewById<Button>(Resource.Id.aboutZenrezaRecButton);
            m_aboutZenrezaRecBtn.Click += AboutZenrezaRec_Click;

            m_aboutAudNoteBtn = FindViewById<Button>(Resource.Id.aboutAudNoteButton);
            m_aboutAudNoteBtn.Click += AboutAudNote_Click;

            m_photoLibrarySwitch = FindViewById<Switch>(Resource.Id.photoLibrarySwitch);
            // Click fires on user taps but not when Checked is set from the PropertyChanged
            // handlers, so refreshing a switch from preferences does not write the value back.
            m_photoLibrarySwitch.Click += PhotoLibrarySwitch_Click;

            m_recQualityRow = FindViewById<RelativeLayout>(Resource.Id.recordingQualityRow);
            // The text view is looked up inside the row, and the whole row is the touch target.
            m_recQualityTextView = m_recQualityRow.FindViewById<TextView>(Resource.Id.recordingQualityTextView);
            m_recQualityRow.Click += RecQuality_Click;

            // Playback section.
            m_noiseCancelSwitch = FindViewById<Switch>(Resource.Id.noiseCancellationSwitch);
            m_noiseCancelSwitch.Click += m_noiseCancelSwitch_Click;
            m_autoVolumeSwich = FindViewById<Switch>(Resource.Id.autoVolumeSwitch);
            m_autoVolumeSwich.Click += m_autoVolumeSwich_Click;

            // Recording section.
            m_editColourTemplatesButton = FindViewById<Button>(Resource.Id.editColourTemplatesButton);
            m_editColourTemplatesButton.Click += m_editColourTemplatesButton_Click;
            m_showThumbnailSwitch = FindViewById<Switch>(Resource.Id.showThumbnailSwitch);
            m_showThumbnailSwitch.Click += m_showThumbnailSwitch_Click;
            m_continuousColouringSwitch = FindViewById<Switch>(Resource.Id.continuousColouringSwitch);
            m_continuousColouringSwitch.Click += m_continuousColouringSwitch_Click;
            m_glanceModeChunkColourButton = FindViewById<Button>(Resource.Id.glanceModeChunkColourButton);
            m_glanceModeChunkColourButton.Click += m_glanceModeChunkColourButton_Click;

            m_userGuideButton = FindViewById<Button>(Resource.Id.userGuideButton);
            m_userGuideButton.Click += UserGuideButton_Click;

            // Nothing else in this class sets the switches or the recording-quality text, so the
            // subscriptions must be in place before the ForceUpdateAll calls for the controls to
            // get their first values.
            Preferences.SharedInstance.PropertyChanged += Preferences_PropertyChanged;
            Preferences.SharedInstance.ZenrezaRec.PropertyChanged += ZenrezaRecPreferences_PropertyChanged;
            Preferences.SharedInstance.PlaybackEffectsPrefs.PropertyChanged += PlaybackEffectsSettings_PropertyChanged;

            Preferences.SharedInstance.ForceUpdateAll();
            Preferences.SharedInstance.ZenrezaRec.ForceUpdateAll();
            Preferences.SharedInstance.PlaybackEffectsPrefs.ForceUpdateAll();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent? data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // A cancelled or otherwise non-Ok result returns here and leaves the stored colour
            // unchanged.
            if (resultCode != Result.Ok)
            {
                return;
            }

            if (requestCode == GlanceModeChunkColourResultID)
            {
                HandleGlanceModeChunkColourResult(data);
            }
        }

        void PhotoLibrarySwitch_Click(object? sender, EventArgs e)
        {
            // A Switch has already toggled when Click fires, so Checked is the new value.
            Preferences.SharedInstance.ZenrezaRec.AddPhotosToLibrary = m_photoLibrarySwitch.Checked;
        }

        void AboutZenrezaRec_Click(object? sender, EventArgs e)
        {
            var zenrezaRecUri = Resources.GetString(Resource.String.selletorRecUri);
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(zenrezaRecUri));
            StartActivity(intent);
        }

        void AboutAudNote_Click(object? sender, EventArgs e)
        {
            var audNoteUri = Resources.GetString(Resource.String.selletorUri);
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(audNoteUri));
            StartActivity(intent);
        }

        void ErrorLog_Click(object? sender, EventArgs e)
        {
            StartActivity(typeof(ErrorLogActivity));
        }

        void IntroSlideShow_Click(object? sender, EventArgs e)
        {
            StartActivity(typeof(IntroSlideShowActivity));
        }

        void HelpSlideShow_Click(object? sender, EventArgs e)
        {
            StartActivity(typeof(HelpSlideShowActivity));
        }

        void Preferences_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Tags are matched with Equals, and only these two tags update a control. Any other
            // tag from this object is ignored.
            if (Preferences.Tags.RecordSettings.Equals(e.Tag))
            {
                m_recQualityTextView.Text = Preferences.SharedInstance.RecordSettings.Description;
            }
            else if (Preferences.Tags.EnableContinuousColouring.Equals(e.Tag))
            {
                m_continuousColouringSwitch.Checked = Preferences.SharedInstance.EnableContinuousColouring;
            }
        }

        void ZenrezaRecPreferences_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // This group's tags come from SelletorRecorderPrefs, but the values are read through
            // Preferences.SharedInstance.ZenrezaRec.
            if (SelletorRecorderPrefs.Tags.AddPhotosToLibrary.Equals(e.Tag))
            {
                m_photoLibrarySwitch.Checked = Preferences.SharedInstance.ZenrezaRec.AddPhotosToLibrary;
            }
            else if (SelletorRecorderPrefs.Tags.ShowTextPaneImageThumbnail.Equals(e.Tag))
            {
                m_showThumbnailSwitch.Checked = Preferences.SharedInstance.ZenrezaRec.ShowTextPaneImageThumbnail;
            }
        }

        void PlaybackEffectsSettings_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (AudioNote.Model.PlaybackEffectsPrefs.Tags.EnableNoiseCancellation.Equals(e.Tag))
            {
                m_noiseCancelSwitch.Checked = Preferences.SharedInstance.PlaybackEffectsPrefs.EnableNoiseCancellation;
            }
            else if (AudioNote.Model.PlaybackEffectsPrefs.Tags.EnableGainNormalisation.Equals(e.Tag))
            {
                m_autoVolumeSwich.Checked = Preferences.SharedInstance.PlaybackEffectsPrefs.EnableGainNormalisation;
            }
        }

        void RecQuality_Click(object? sender, EventArgs e)
        {
            StartActivity(typeof(RecordingQualityActivity));
        }

        // Playback section.
        void m_autoVolumeSwich_Click(object? sender, EventArgs e)
        {
            Preferences.SharedInstance.PlaybackEffectsPrefs.EnableGainNormalisation = m_autoVolumeSwich.Checked;
        }

        void m_noiseCancelSwitch_Click(object? sender, EventArgs e)
        {
            Preferences.SharedInstance.PlaybackEffectsPrefs.EnableNoiseCancellation = m_noiseCancelSwitch.Checked;
        }

        // Recording section.
        void m_editColourTemplatesButton_Click(object? sender, EventArgs e)
        {
            StartActivity(typeof(ColourTemplatesActivity));
        }

        void m_showThumbnailSwitch_Click(object? sender, EventArgs e)
        {
            Preferences.SharedInstance.ZenrezaRec.ShowTextPaneImageThumbnail = m_showThumbnailSwitch.Checked;
        }

        void m_continuousColouringSwitch_Click(object? sender, EventArgs e)
        {
            Preferences.SharedInstance.EnableContinuousColouring = m_continuousColouringSwitch.Checked;
        }

        void m_glanceModeChunkColourButton_Click(object? sender, EventArgs e)
        {
            Intent intent = new Intent(this, typeof(GlanceModeColourActivity));
            // The picker receives the default colour template and the current chunk colour. It
            // returns its choice under the same CurrentChunkColour key that
            // HandleGlanceModeChunkColourResult reads.
            intent.PutExtra(
                GlanceModeColourActivity.BundleKeys.CurrentTemplate_ColourKeyParcelable, 
                new ColourKeyParcelable(Preferences.SharedInstance.ColourTemplates.DefaultTemplate));
            intent.PutExtra(
                GlanceModeColourActivity.BundleKeys.CurrentChunkColour_ColourKeyEntryParcelable,
                new ColourKeyEntryParcelable(Preferences.SharedInstance.ZenrezaRec.GlanceModeChunkColour));
            StartActivityForResult(intent, GlanceModeChunkColourResultID);
        }

        void HandleGlanceModeChunkColourResult(Intent? data)
        {
            // Both null-forgiving operators assume the Ok result carries an intent holding this
            // extra. If either is missing, the access throws.
            var colourKeyEntryParcelable = data!.GetParcelableExtra<ColourKeyEntryParcelable>(GlanceModeColourActivity.BundleKeys.CurrentChunkColour_ColourKeyEntryParcelable)!;
            Preferences.SharedInstance.ZenrezaRec.GlanceModeChunkColour = colourKeyEntryParcelable.ColourKeyEntry;
        }

        void UserGuideButton_Click(object? sender, EventArgs e)
        {
            // Both the page title and the user-guide URL come from string resources and are passed
            // to WebActivity.
            WebActivity.StartWebActivity(this, Resources.GetString(Resource.String.userGuideTitle), Resources.GetString(Resource.String.userGuideUrl));
        }

        #endregion
    }
}
