/*
 * Holds a fixed table of four mono recording presets, which the static constructor builds once and
 * exposes as a read-only list, a lookup by id and a default entry. Each preset carries its
 * position, an id, a bitrate, a 44100 sample rate and one channel. It can also report a localized
 * description and an estimated size per hour.
 */
using System;
using System.Collections.Generic;
using System.Text;

using AudioNote.Properties;

namespace AudioNote.Util
{
	internal class AudioSettings
	{
		static private List<AudioSettings> presets;
		static private IList<AudioSettings> presetsReadOnly;

		static AudioSettings()
		{
			int hqSampleRate = 44100;

			AudioSettings[] _presets = {
										   new AudioSettings(0, "ExtraLP", 8000, hqSampleRate, 1),
										   new AudioSettings(1,"LP", 16000, hqSampleRate, 1),
										   new AudioSettings(2,"Standard", 32000, hqSampleRate, 1),
										   new AudioSettings(3,"HQ", 48000, hqSampleRate, 1)
									   };

			presets = new List<AudioSettings>(_presets);
			presetsReadOnly = presets.AsReadOnly();
		}

		public static AudioSettings DefaultSettings
		{
			get
			{
				return AudioSettings.GetSettings("Standard");
			}
		}
	
		public static IList<AudioSettings> Presets
		{
			get { return presetsReadOnly; }
		}
		
		/// <summary>
		/// Scans the presets in order, comparing ids with case-sensitive ordinal string equality.
		/// An unknown or null id yields null, so DefaultSettings relies on the "Standard" entry
		/// staying in the table.
		/// </summary>
		public static AudioSettings GetSettings(string id)
		{
			// Hardcode search
			foreach (AudioSettings s in presets)
			{
				if (s.Id == id)
				{
					return s;
				}
			}

			return null;
		}

		private int index;
		private string id;
		private int bitrate;
		private int sampleRate;
		private int channels;

		public int Index
		{
			get { return this.index; }
		}

		
		public string Id
		{
			get { return this.id; }
		}
		
		public string Description
		{
			get
			{
				// Looks up a resource named "AudioSettings" followed by the id, for example
				// "AudioSettingsHQ"; ResourceManager returns null when no such entry exists.
				return AudioNote.Properties.Resources.ResourceManager.GetString("AudioSettings" + id);
			}
		}

		public int Bitrate
		{
			get { return this.bitrate; }
		}
		
		public int SampleRate
		{
			get { return this.sampleRate; }
		}

		public int Channels
		{
			get { return this.channels; }
		}

		/// <summary>
		/// Scales the bitrate linearly: the Standard preset's 32000 gives 32000 × 0.00045 = 14.4.
		/// </summary>
		public double MegabytesPerHour
		{
			get { return this.bitrate * 0.00045; }
		}

		protected AudioSettings(int index, string id, int bitrate, int sampleRate, int channels)
		{
			this.index = index;
			this.id = id;
			this.bitrate = bitrate;
			this.sampleRate = sampleRate;
			this.channels = channels;	
		}
	}
}
