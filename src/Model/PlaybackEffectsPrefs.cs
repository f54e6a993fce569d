/*
 * Holds eight on/off switches for playback effects as a preferences group, each exposed as a bool
 * property tagged with a member of Tags. Every setter goes through SetFlag, which writes the field
 * and raises NotifyPropertyChanged with the tag only when the value actually changes. Create
 * builds an instance and then runs Reset, so the defaults are applied through the same setters and
 * notifications as any later change.
 */
using AudioNote.Util;
using AudioNote.Util.Prefs;

namespace AudioNote.Model
{
	/// <summary>
	/// Which playback effects are switched on.
	/// </summary>
	internal class PlaybackEffectsPrefs : PreferencesGroup
	{
		/// <summary>
		/// Identifies the effects.
		/// </summary>
		public enum Tags
		{
			/// <summary>
			/// One member per property; SetFlag passes the member to NotifyPropertyChanged so
			/// listeners can tell which switch changed.
			/// </summary>
			EnableNoiseCancellation,
			EnableClickSuppression,
			EnableGainNormalisation,
			EnableBrighten,
			EnableThin,
			EnableLowCut,
			EnableHighCut,
			EnableMono
		}

		private bool m_enableNoiseCancellation;
		private bool m_enableClickSuppression;
		private bool m_enableGainNormalisation;
		private bool m_enableBrighten;
		private bool m_enableThin;
		private bool m_enableLowCut;
		private bool m_enableHighCut;
		private bool m_enableMono;

		/// <summary>
		/// Creates the preferences with the default effects switched on.
		/// </summary>
		public static PlaybackEffectsPrefs Create()
		{
			// The fields start false, so during this Reset only the three switches set to true
			// differ from their current values and raise a notification.
			PlaybackEffectsPrefs prefs = new PlaybackEffectsPrefs();
			prefs.Reset();
			return prefs;
		}

		[ElementName("EnableNoiseCancellation")]
		[Tag(Tags.EnableNoiseCancellation)]
		public bool EnableNoiseCancellation
		{
			get { return m_enableNoiseCancellation; }
			set { SetFlag(ref m_enableNoiseCancellation, value, Tags.EnableNoiseCancellation); }
		}

		[ElementName("EnableClickSuppression")]
		[Tag(Tags.EnableClickSuppression)]
		public bool EnableClickSuppression
		{
			get { return m_enableClickSuppression; }
			set { SetFlag(ref m_enableClickSuppression, value, Tags.EnableClickSuppression); }
		}

		[ElementName("EnableGainNormalisation")]
		[Tag(Tags.EnableGainNormalisation)]
		public bool EnableGainNormalisation
		{
			get { return m_enableGainNormalisation; }
			set { SetFlag(ref m_enableGainNormalisation, value, Tags.EnableGainNormalisation); }
		}

		[ElementName("EnableBrighten")]
		[Tag(Tags.EnableBrighten)]
		public bool EnableBrighten
		{
			get { return m_enableBrighten; }
			set { SetFlag(ref m_enableBrighten, value, Tags.EnableBrighten); }
		}

		[ElementName("EnableThin")]
		[Tag(Tags.EnableThin)]
		public bool EnableThin
		{
			get { return m_enableThin; }
			set { SetFlag(ref m_enableThin, value, Tags.EnableThin); }
		}

		[ElementName("EnableLowCut")]
		[Tag(Tags.EnableLowCut)]
		public bool EnableLowCut
		{
			get { return m_enableLowCut; }
			set { SetFlag(ref m_enableLowCut, value, Tags.EnableLowCut); }
		}

		[ElementName("EnableHighCut")]
		[Tag(Tags.EnableHighCut)]
		public bool EnableHighCut
		{
			get { return m_enableHighCut; }
			set { SetFlag(ref m_enableHighCut, value, Tags.EnableHighCut); }
		}

		[ElementName("EnableMono")]
		[Tag(Tags.EnableMono)]
		public bool EnableMono
		{
			get { return m_enableMono; }
			set { SetFlag(ref m_enableMono, value, Tags.EnableMono); }
		}

		/// <summary>
		/// Switches on the default effects (noise cancellation, gain normalisation and low cut) and off the others.
		/// </summary>
		public void Reset()
		{
			// Goes through the setters, so a call notifies only for switches whose value differs:
			// with Mono on and the rest at their defaults, only EnableMono fires, with old value
			// true and new value false.
			EnableNoiseCancellation = true;
			EnableClickSuppression = false;
			EnableGainNormalisation = true;
			EnableBrighten = false;
			EnableThin = false;
			EnableLowCut = true;
			EnableHighCut = false;
			EnableMono = false;
		}

		private void SetFlag(ref bool field, bool value, Tags tag)
		{
			// Skipping equal values keeps repeated sets from notifying. Because the values are
			// bools, the previous value is always the negation of the new one, which is why !value
			// is passed as the old value.
			if (field != value)
			{
				field = value;
				NotifyPropertyChanged(tag, !value, value);
			}
		}
	}
}
