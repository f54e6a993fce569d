/*
 * Holds a player's adjustable playback settings: speed, gain, auto-volume gain, low-cut frequency
 * and voice effect. Each setter clamps its input and raises a tagged property-changed notification
 * carrying the old and new values, but only when the clamped value differs. The on/off effect
 * switches live in the preferences object taken from Preferences.SharedInstance, whose changes are
 * forwarded through Prefs_PropertyChanged. DocumentPlayer listens to both this object and those
 * preferences, and restarts playback while playing when an effect switch or VoiceEffect changes.
 */
using System;
using AudioNote.Util.Logging;
using System.Collections.Generic;
using AudioNote.Util;
using System.IO;

namespace AudioNote.IO
{
    internal class PlaybackEffects : ObservableObject, IUsageData
    {
		public const float MIN_SPEED = 0.5f;
		public const float MAX_SPEED = 2.4f;
		public const float MIN_GAIN = 0.03125f;            // ~ -30dB
        public const float MAX_GAIN = 32.0f; // +30dB
        public const float MIN_AUTOVOLUME_GAIN = 0.03125f; // ~ -30dB
        public const float MAX_AUTOVOLUME_GAIN = 5.6f; // ~ +15db
        public const int   MAX_CUT_OFF = 300; //10x reported value
        public const int   MIN_CUT_OFF = 0;

        /// <summary>
        /// Supplies every Enable* switch read by UpdateOutputProcessingModels, SilencesRequired and
        /// GetUsageData; it is assigned once in the constructor.
        /// </summary>
        Model.PlaybackEffectsPrefs m_prefs;

		private float speed;
		private float gain;
        private float autoVolumeGain;
        private int lowCutHz;
        private AudioProcessNativeMethods.VoiceEffect voiceEffect;
        private bool enableMono;

		/// <summary>
		/// Identifies the class's properties by a constant, so
		/// methods taking PropertyChangedEventArgs as an arg can easily
		/// ascertain which property has been changed by the function
		/// raising the event (and the object this belongs to)
		/// </summary>
		public enum Tags { Speed, Gain, AutoVolumeGain, VoiceEffect, LowCutHz };

		[Tag(Tags.Speed)]
        public float Speed
		{
			get
			{
				return speed;
			}
			set
			{
				// Clamps before comparing. Setting 3.0 stores 2.4 and setting 0.2 stores 0.5, and
				// a value that clamps to the current speed raises no event.
				value = Math.Max(MIN_SPEED, Math.Min(value, MAX_SPEED));
				if (speed != value)
				{
					float oldSpeed = speed;
					speed = value;
					// The Tags value lets listeners such as
					// DocumentPlayer.PlaybackEffects_PropertyChanged tell which property changed
					// without comparing names.
					NotifyPropertyChanged(Tags.Speed, oldSpeed, speed);
				}
			}
		}

		[Tag(Tags.Gain)]
        public float Gain
		{
			get
			{
				return gain;
			}
			set
			{
				value = Math.Max(MIN_GAIN, Math.Min(value, MAX_GAIN));
				if (gain != value)
				{
					float oldGain = gain;
					gain = value;
					NotifyPropertyChanged(Tags.Gain, oldGain, gain);
				}
			}
		}

		[Tag(Tags.AutoVolumeGain)]
        public float AutoVolumeGain
		{
			get
			{
				return autoVolumeGain;
			}
			set
			{
				// The upper bound here is lower than MAX_GAIN, so 10.0 is stored as 5.6 while Gain
				// would accept it.
				value = Math.Max(MIN_AUTOVOLUME_GAIN, Math.Min(value, MAX_AUTOVOLUME_GAIN));
				if (autoVolumeGain != value)
				{
                    float oldAutoVolumeGain = this.autoVolumeGain;
					this.autoVolumeGain = value;
					NotifyPropertyChanged(Tags.AutoVolumeGain, oldAutoVolumeGain, this.autoVolumeGain);
				}
			}
		}

		[Tag(Tags.VoiceEffect)]
        public AudioProcessNativeMethods.VoiceEffect VoiceEffect
        {
			get
			{
                return voiceEffect;
			}

            set
            {
                if (this.voiceEffect != value)
                {
                    AudioProcessNativeMethods.VoiceEffect oldVoiceEffect = this.voiceEffect;
                    this.voiceEffect = value;

                    NotifyPropertyChanged(Tags.VoiceEffect, oldVoiceEffect, this.voiceEffect);
                }
            }
        }

        [Tag(Tags.LowCutHz)]
        public int LowCutHz
        {
			get
			{
				return lowCutHz;
			}
			set
			{
				// Setting -50 stores 0 and setting 500 stores 300.
				value = Math.Max(MIN_CUT_OFF, Math.Min(value, MAX_CUT_OFF));
				if (lowCutHz != value)
				{
					int oldLowCutHz = this.lowCutHz;
					this.lowCutHz = value;

					NotifyPropertyChanged(Tags.LowCutHz, oldLowCutHz, this.lowCutHz);
				}
			}
        }

        /// <summary>
        /// True when any of noise cancellation, gain normalisation or click suppression is on.
        /// </summary>
        public bool UpdateOutputProcessingModels
        {
            get
            {
                if (m_prefs.EnableNoiseCancellation ||
                   m_prefs.EnableGainNormalisation ||
                   m_prefs.EnableClickSuppression)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// This is the same set of switches as above plus brighten. DocumentPlayer.QueueUpSegments
        /// computes and passes the document's silences to the player only when this is true.
        /// </summary>
        public bool SilencesRequired
        {
            get
            {
                if (m_prefs.EnableNoiseCancellation ||
                    m_prefs.EnableGainNormalisation ||
                    m_prefs.EnableClickSuppression ||
                    m_prefs.EnableBrighten)
                {
                    return true;
                }

                return false;
            }
        }

        public Model.PlaybackEffectsPrefs Preferences
        {
            get
            {
                return m_prefs;
            }
        }

		/// <summary>
		/// The defaults are unity speed and gains, a 200 low cut inside the 0 to 300 range, and no
		/// voice effect.
		/// </summary>
		public PlaybackEffects()
		{
			speed = 1.0f;
			gain = 1.0f;
            this.autoVolumeGain = 1.0f;
            this.lowCutHz = 200;
            this.voiceEffect = AudioProcessNativeMethods.VoiceEffect.None;
            this.enableMono = false;

            m_prefs = AudioNote.Util.Preferences.SharedInstance.PlaybackEffectsPrefs;
			// Preference changes made anywhere reach this object's listeners through this
			// subscription.
			m_prefs.PropertyChanged += Prefs_PropertyChanged;
		}

		/// <summary>
		/// Shallow value copy!
		/// </summary>
		/// <param name="otherInstance"></param>
		public void CopyFrom(PlaybackEffects otherInstance)
		{
			// This assigns through the public setters, so each value is clamped again and raises
			// its own notification if it differs.
			Speed = otherInstance.Speed;
			Gain = otherInstance.Gain;
			LowCutHz = otherInstance.LowCutHz;
			VoiceEffect = otherInstance.VoiceEffect;
			Preferences.CopyFrom(otherInstance.Preferences);
		}

		/// <summary>
		/// VoiceEffect is stored as its enum name string; the other values are stored boxed. The
		/// key "EnableThinner" reads the EnableThin preference.
		/// </summary>
		public Dictionary<string, object> GetUsageData()
		{
			Dictionary<string, object> data = new Dictionary<string, object>
			{
				{"Speed", Speed},
				{"Gain", Gain},
				{"LowCutHz", LowCutHz},
				{"EnableNoiseCancellation", Preferences.EnableNoiseCancellation},
				{"EnableGainNormalisation", Preferences.EnableGainNormalisation},
				{"EnableClickSuppression", Preferences.EnableClickSuppression},
				{"EnableBrighten", Preferences.EnableBrighten},
				{"EnableLowCut", Preferences.EnableLowCut},
				{"VoiceEffect", VoiceEffect.ToString()},
				{"EnableMono", Preferences.EnableMono},
				{"AutoVolumeGain", AutoVolumeGain},
				{"EnableHighCut", Preferences.EnableHighCut},
				{"EnableThinner", Preferences.EnableThin}
			};
			return data;
		}

		void Prefs_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Wraps the preferences object and its original args, so a listener can still see
			// which preference raised the change.
			OnChainedEvent(new ChainedEventArgs(sender, e));
		}

	}
}
