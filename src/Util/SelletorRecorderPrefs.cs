/*
 * Holds five app preferences, each bound to an element name and a tag by attributes. Every setter
 * stores a value only when it differs and then calls NotifyPropertyChanged with the tag, the old
 * value and the new one. Reset restores four of them and leaves the glance mode colour alone.
 */
using AudioNote.Model;
using AudioNote.Util.Prefs;

namespace AudioNote.Util
{
	/// <summary>
	/// The preferences of the Selletor Recorder app itself.
	/// </summary>
	internal class SelletorRecorderPrefs : PreferencesGroup
	{
		/// <summary>
		/// Identifies the preferences of the group.
		/// </summary>
		public enum Tags
		{
			/// <summary>
			/// These values are the tags that the Tag attributes attach and that each setter passes
			/// to NotifyPropertyChanged.
			/// </summary>
			AddPhotosToLibrary,
			ShowTextPaneImageThumbnail,
			MuteSystemAndAppsWhileRecording,
			GlanceModeChunkColour,
			HelpNotificationDismissed
		}

		private bool m_addPhotosToLibrary;
		private bool m_showTextPaneImageThumbnail;
		private bool m_muteSystemAndAppsWhileRecording;
		private ColourKeyEntry m_glanceModeChunkColour;
		private bool m_helpNotificationDismissed;

		[ElementName("AddPhotosToLibrary")]
		[Tag(Tags.AddPhotosToLibrary)]
		public bool AddPhotosToLibrary
		{
			get { return m_addPhotosToLibrary; }
			set
			{
				if (m_addPhotosToLibrary != value)
				{
					m_addPhotosToLibrary = value;
					// The old value is sent as !value because the check above proves the field
					// held the opposite; setting true over false reports (false, true).
					NotifyPropertyChanged(Tags.AddPhotosToLibrary, !value, value);
				}
			}
		}

		[ElementName("ShowTextPaneImageThumbnail")]
		[Tag(Tags.ShowTextPaneImageThumbnail)]
		public bool ShowTextPaneImageThumbnail
		{
			get { return m_showTextPaneImageThumbnail; }
			set
			{
				if (m_showTextPaneImageThumbnail != value)
				{
					m_showTextPaneImageThumbnail = value;
					NotifyPropertyChanged(Tags.ShowTextPaneImageThumbnail, !value, value);
				}
			}
		}

		[ElementName("MuteSystemAndAppsWhileRecording")]
		[Tag(Tags.MuteSystemAndAppsWhileRecording)]
		public bool MuteSystemAndAppsWhileRecording
		{
			get { return m_muteSystemAndAppsWhileRecording; }
			set
			{
				if (m_muteSystemAndAppsWhileRecording != value)
				{
					m_muteSystemAndAppsWhileRecording = value;
					NotifyPropertyChanged(Tags.MuteSystemAndAppsWhileRecording, !value, value);
				}
			}
		}

		[ElementName("GlanceModeChunkColour")]
		[Tag(Tags.GlanceModeChunkColour)]
		public ColourKeyEntry GlanceModeChunkColour
		{
			get { return m_glanceModeChunkColour; }
			set
			{
				// object.Equals is true when both sides are null and otherwise calls the stored
				// value's Equals, so a null on either side needs no extra check.
				if (!object.Equals(m_glanceModeChunkColour, value))
				{
					// Unlike a bool, the old colour can't be worked out from the new one, so it is
					// kept before being overwritten.
					ColourKeyEntry old = m_glanceModeChunkColour;
					m_glanceModeChunkColour = value;
					NotifyPropertyChanged(Tags.GlanceModeChunkColour, old, value);
				}
			}
		}

		[ElementName("HelpNotificationDismissed")]
		[Tag(Tags.HelpNotificationDismissed)]
		public bool HelpNotificationDismissed
		{
			get { return m_helpNotificationDismissed; }
			set
			{
				if (m_helpNotificationDismissed != value)
				{
					m_helpNotificationDismissed = value;
					NotifyPropertyChanged(Tags.HelpNotificationDismissed, !value, value);
				}
			}
		}

		/// <summary>
		/// Sets the preferences to their defaults (the glance mode colour is set by <see cref="Preferences"/>).
		/// </summary>
		public void Reset()
		{
			// Reset goes through the setters, so only preferences whose value actually changes
			// raise a notification.
			AddPhotosToLibrary = false;
			ShowTextPaneImageThumbnail = true;
			MuteSystemAndAppsWhileRecording = false;
			HelpNotificationDismissed = false;
		}
	}
}
