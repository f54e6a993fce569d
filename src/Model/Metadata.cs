using System;
using System.Collections.Generic;

using AudioNote.IO;
using AudioNote.Util;

namespace AudioNote.Model
{
	/// <summary>
	/// The details of a recording: its title, module, lecturer and date, its colour key, and the playback settings
	/// saved with it.
	/// </summary>
	internal class Metadata : ObservableObject
	{
		/// <summary>
		/// Identifies the properties in <see cref="PropertyChangedEventArgs"/>.
		/// </summary>
		public enum Tags
		{
			Title,
			DateTime,
			Module,
			Lecturer,
			ColourKey,
			AudioGain,
			AutoVolumeGain,
			PlaybackSpeed,
			EnabledPlaybackEffects,
			VoiceEffect,
			TranscriptionExportHistory
		}

		string m_title;
		DateTime m_dateTime;
		string m_module;
		string m_lecturer;
		ColourKey m_colourKey;
		float m_audioGain;
		float m_autoVolumeGain;
		float m_playbackSpeed;
		PlaybackFlags m_enabledPlaybackEffects;
		int m_voiceEffect;
		List<TranscriptionExport> m_transcriptionExportHistory;
		ExtRecords m_extData;
		PaneLayout m_paneLayout;

		/// <summary>
		/// Initialises empty metadata dated now.
		/// </summary>
		public Metadata()
		{
			m_extData = new ExtRecords();
			m_paneLayout = new PaneLayout();
			// Clear goes through the setters, so building the object raises PropertyChanged once
			// for each field that changes. m_extData and m_paneLayout must exist before this call,
			// because Clear clears them.
			Clear();
		}

		/// <summary>
		/// Initialises a copy of <paramref name="other"/>.
		/// </summary>
		public Metadata(Metadata other) : this()
		{
			// this() has already cleared and dated the object. CopyFrom then overwrites every
			// field, including the date.
			CopyFrom(other);
		}

		#region Properties

		[Tag(Tags.Title)]
		public string Title
		{
			get { return m_title; }
			set
			{
				if (m_title != value)
				{
					string old = m_title;
					m_title = value;
					NotifyPropertyChanged(Tags.Title, old, value);
				}
			}
		}

		[Tag(Tags.DateTime)]
		public DateTime DateTime
		{
			get { return m_dateTime; }
			set
			{
				if (m_dateTime != value)
				{
					DateTime old = m_dateTime;
					m_dateTime = value;
					NotifyPropertyChanged(Tags.DateTime, old, value);
				}
			}
		}

		[Tag(Tags.Module)]
		public string Module
		{
			get { return m_module; }
			set
			{
				if (m_module != value)
				{
					string old = m_module;
					m_module = value;
					NotifyPropertyChanged(Tags.Module, old, value);
				}
			}
		}

		[Tag(Tags.Lecturer)]
		public string Lecturer
		{
			get { return m_lecturer; }
			set
			{
				if (m_lecturer != value)
				{
					string old = m_lecturer;
					m_lecturer = value;
					NotifyPropertyChanged(Tags.Lecturer, old, value);
				}
			}
		}

		/// <summary>
		/// Gets or sets the colour key of the recording. Replacing it raises PropertyChanged with
		/// <see cref="Tags.ColourKey"/>.
		/// </summary>
		[Tag(Tags.ColourKey)]
		public ColourKey ColourKey
		{
			get { return m_colourKey; }
			set
			{
				if (m_colourKey != value)
				{
					ColourKey old = m_colourKey;
					m_colourKey = value;
					NotifyPropertyChanged(Tags.ColourKey, old, value);
				}
			}
		}

		[Tag(Tags.AudioGain)]
		public float AudioGain
		{
			get { return m_audioGain; }
			set
			{
				if (m_audioGain != value)
				{
					float old = m_audioGain;
					m_audioGain = value;
					NotifyPropertyChanged(Tags.AudioGain, old, value);
				}
			}
		}

		[Tag(Tags.AutoVolumeGain)]
		public float AutoVolumeGain
		{
			get { return m_autoVolumeGain; }
			set
			{
				if (m_autoVolumeGain != value)
				{
					float old = m_autoVolumeGain;
					m_autoVolumeGain = value;
					NotifyPropertyChanged(Tags.AutoVolumeGain, old, value);
				}
			}
		}

		[Tag(Tags.PlaybackSpeed)]
		public float PlaybackSpeed
		{
			get { return m_playbackSpeed; }
			set
			{
				if (m_playbackSpeed != value)
				{
					float old = m_playbackSpeed;
					m_playbackSpeed = value;
					NotifyPropertyChanged(Tags.PlaybackSpeed, old, value);
				}
			}
		}

		[Tag(Tags.EnabledPlaybackEffects)]
		public PlaybackFlags EnabledPlaybackEffects
		{
			get { return m_enabledPlaybackEffects; }
			set
			{
				if (m_enabledPlaybackEffects != value)
				{
					PlaybackFlags old = m_enabledPlaybackEffects;
					m_enabledPlaybackEffects = value;
					NotifyPropertyChanged(Tags.EnabledPlaybackEffects, old, value);
				}
			}
		}

		[Tag(Tags.VoiceEffect)]
		public int VoiceEffect
		{
			get { return m_voiceEffect; }
			set
			{
				if (m_voiceEffect != value)
				{
					int old = m_voiceEffect;
					m_voiceEffect = value;
					NotifyPropertyChanged(Tags.VoiceEffect, old, value);
				}
			}
		}

		[Tag(Tags.TranscriptionExportHistory)]
		public List<TranscriptionExport> TranscriptionExportHistory
		{
			get { return m_transcriptionExportHistory; }
			set
			{
				// The check compares references. Changing the current list in place raises no
				// notification.
				if (m_transcriptionExportHistory != value)
				{
					List<TranscriptionExport> old = m_transcriptionExportHistory;
					m_transcriptionExportHistory = value;
					NotifyPropertyChanged(Tags.TranscriptionExportHistory, old, value);
				}
			}
		}

		/// <summary>
		/// Gets the extension records read with the metadata that this version does not decode.
		/// </summary>
		public ExtRecords ExtendedData
		{
			get { return m_extData; }
		}

		/// <summary>
		/// Gets the widths of the panes saved with the recording.
		/// </summary>
		public PaneLayout PaneLayout
		{
			get { return m_paneLayout; }
		}

		public bool HasTitle
		{
			// Both a null and an empty title count as no title.
			get { return !string.IsNullOrEmpty(m_title); }
		}

		public bool HasModule
		{
			get { return !string.IsNullOrEmpty(m_module); }
		}

		public bool HasLecturer
		{
			get { return !string.IsNullOrEmpty(m_lecturer); }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Resets every field: no title, module or lecturer, dated now, an empty colour key, unity gain and speed.
		/// </summary>
		public void Clear()
		{
			Title = string.Empty;
			Module = string.Empty;
			Lecturer = string.Empty;
			DateTime = DateTime.Now;
			ColourKey = new ColourKey();
			AudioGain = 1;
			AutoVolumeGain = 1;
			PlaybackSpeed = 1;
			EnabledPlaybackEffects = PlaybackFlags.None;
			VoiceEffect = 0;
			TranscriptionExportHistory = new List<TranscriptionExport>();
			m_extData.Clear();
			m_paneLayout.Clear();
		}

		/// <summary>
		/// Copies every field of <paramref name="other"/> into this object.
		/// </summary>
		public void CopyFrom(Metadata other)
		{
			Title = other.Title;
			Module = other.Module;
			Lecturer = other.Lecturer;
			DateTime = other.DateTime;
			// The colour key is assigned by reference, so both objects hold the same ColourKey
			// instance.
			ColourKey = other.ColourKey;
			AudioGain = other.AudioGain;
			AutoVolumeGain = other.AutoVolumeGain;
			PlaybackSpeed = other.PlaybackSpeed;
			EnabledPlaybackEffects = other.EnabledPlaybackEffects;
			VoiceEffect = other.VoiceEffect;
			// Copying into a new list keeps the two objects from sharing one history list. The
			// TranscriptionExport items themselves are shared.
			TranscriptionExportHistory = new List<TranscriptionExport>(other.TranscriptionExportHistory);
			m_extData.CopyFrom(other.ExtendedData);
			m_paneLayout.CopyFrom(other.PaneLayout);
		}

		/// <summary>
		/// Compares the title, module, lecturer and date and, if <paramref name="all"/> is set, also the colour key
		/// and the playback settings.
		/// </summary>
		public bool Equals(Metadata other, bool all)
		{
			if (other == null)
			{
				return false;
			}

			// The transcription export history, extension records and pane layout are never
			// compared, even when all is set.
			bool same = Title == other.Title && Module == other.Module && Lecturer == other.Lecturer &&
				DateTime == other.DateTime;

			if (same && all)
			{
				// Gains and speed are compared as exact floats, so 1.0 and 0.99999 differ.
				same = AudioGain == other.AudioGain && AutoVolumeGain == other.AutoVolumeGain &&
					PlaybackSpeed == other.PlaybackSpeed && EnabledPlaybackEffects == other.EnabledPlaybackEffects &&
					VoiceEffect == other.VoiceEffect;

				// Different ColourKey references are compared by content with Exact. A null on
				// only one side counts as unequal, and two nulls count as equal.
				if (same && ColourKey != other.ColourKey)
				{
					same = ColourKey != null && other.ColourKey != null &&
						ColourKey.CompareTo(other.ColourKey, ColourKey.CompareFlags.Exact);
				}
			}

			return same;
		}

		/// <summary>
		/// Determines whether the metadata holds extension records (see <see cref="ExtRecords.HasExtendedData"/>).
		/// </summary>
		public bool HasExtendedData(bool includeAll)
		{
			return m_extData.HasExtendedData(includeAll);
		}

		#endregion
	}
}
