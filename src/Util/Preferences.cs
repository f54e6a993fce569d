/*
 * Holds the application's user preferences as one shared object that the PreferencesGroup base
 * reads from and writes to an XML file in the user data directory. Each setting is a property
 * whose setter clamps ranged values, ignores unchanged ones, and reports a real change through
 * NotifyPropertyChanged with its Tags member and the old and new values. Load reads the file and
 * then derives a theme name, upgrades colour templates and applies one-time upgrades. With no file
 * it calls DoReset, which rebuilds themes and colour templates from bundled raw resources and
 * copies theme values into the settings.
 */
using Android.Content;
using Android.Runtime;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using AudioNote.Util.Prefs;
using AudioNote.Model;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace AudioNote.Util
{
	/// <summary>
	/// Settings object with two parallel colour and font sets. The Default* set is what Load and
	/// the resets fill from a chosen theme, and the Custom* set holds a user-defined theme.
	/// Sub-objects such as colour templates, playback effects and recorder settings are created in
	/// Initialize and exposed through read-only properties, so callers change their contents but
	/// never replace them.
	/// </summary>
	class Preferences : PreferencesGroup
	{
        /// <summary>
        /// Identifies preference fields in the application.
        /// </summary>
        [Preserve(AllMembers = true)]
		public enum Tags
		{
			/// <summary>
			/// Each member is tied to one property through its Tag attribute, and that property's
			/// setter passes it to NotifyPropertyChanged. The Preserve attribute keeps every member
			/// from being stripped by the Xamarin linker, even though some members are only reached
			/// through reflection-driven attributes.
			/// </summary>
			DefChunkColour,
			DefSectionColour,
			SectionShadeDiff,
			LineBetweenSections,
			GradientChunks,
			DefaultFont,
			DefaultTextColour,
            AudioCursorColour,
			AudioRowHeight,
			AudioChunkHeight,
			AudioUncompScale,
			AudioCompScale,
			SectionPadding,
			RecordingsFolder,
			RecordSettings,
			AlwaysEmbedAudio,
			SaveRecoveryFiles,
			SaveRecoveryInterval,
			EnableUpdates,
			UpdateCheckInterval,
			CopiedDemoFiles,
			SingleInstance,
			ToolbarLabelsVisible,
			ShowHomeTabAtStartup,
			ShowProjectFilesTabAtStartup,
			ShowAudioFilesTabAtStartup,
			MinimizeHomeTabNewsPane,
			TranscodeAllOnImport,
			EnableFastConversions,
			AlwaysShowAltMenus,
			EnableAGC,
			EnableContinuousColouring,
            EnableSpeechRecognitionAutoProfileClose,
            SpeechRecognitionOutputTextPane,
            EnableSpeechRecognitionTextColouring,
            CurrentThemeName,
			CustomChunkColour,
			CustomSectionBgColour,
			CustomTextColour,
            CustomAudioCursorColour,
            CustomSectionShadeDiff,
			CustomLineBetweenSections,
			CustomGradientChunks,
			CustomFont,
			ShowTimecodeByDefault,
            LogUsage,
            OverrideOSTheme,
            CustomOverrideOSTheme,
            ForegroundThemeColour,
            CustomForegroundThemeColour,
            BackgroundThemeColour,
            CustomBackgroundThemeColour,
            DisableMicrophoneEnhancements,
		}

		/// <summary>
		/// Inclusive limits that the matching setters clamp to with Math.Max(MIN, Math.Min(value,
		/// MAX)), so an out-of-range value is pulled to the nearest bound rather than rejected.
		/// </summary>
		public const int SECTIONSHADEDIFF_MIN = 0;
		public const int SECTIONSHADEDIFF_MAX = 40;
		public const int AUDIOROWHEIGHT_MIN = 2;
		public const int AUDIOROWHEIGHT_MAX = 50;
		public const int AUDIOCHUNKHEIGHT_MIN = 2;
		public const int AUDIOCHUNKHEIGHT_MAX = 50;
		/// <summary>
		/// The audio scale limits are read-only static properties returning doubles rather than int
		/// constants. Both AudioUncompressedScale and AudioCompressedScale clamp to this 0.1 to
		/// 50.0 range.
		/// </summary>
		public static double AUDIOSCALE_MIN
		{
			get
			{
				return 0.1;
			}
		}
		public static double AUDIOSCALE_MAX
		{
			get
			{
				return 50.0;
			}
		}
		public const int SECTIONPADDING_MIN = 5;
		public const int SECTIONPADDING_MAX = 30;

		public const int SAMPLERATE_MIN = 8000;
		public const int SAMPLERATE_MAX = 48000;
		public const int BITRATE_MIN = 8000;
		public const int BITRATE_MAX = 256000;

		/// <summary>
		/// Clamping range for SaveRecoveryInterval; ResetRecoverySettings uses the minimum of 1.
		/// </summary>
		public const int RECINTERVAL_MIN = 1;
		public const int RECINTERVAL_MAX = 120;

		/// <summary>
		/// Clamping range for UpdateCheckInterval; ResetUpdateSettings picks 7, which is inside it.
		/// </summary>
		public const int UPDATECHECKINTERVAL_MIN = 1;
		public const int UPDATECHECKINTERVAL_MAX = 30;

        #region Events

        /// <summary>
        /// Raised through OnDefSectionBgChanged only when DefaultSectionBgColour or
        /// SectionShadeDifference actually changes. Changes to CustomSectionBgColour or
        /// CustomSectionShadeDifference do not raise it.
        /// </summary>
        public event EventHandler DefSectionBgChanged;

        #endregion

        #region Static Fields

        /// <summary>
        /// Created once by the static constructor and returned by SharedInstance. The public
        /// constructor still allows separate instances, which do not share state with this one.
        /// </summary>
        static Preferences sharedInstance;

		static Preferences()
		{
			sharedInstance = new Preferences();
		}

        #endregion

        #region Shared Properties

        /// <summary>
        /// Recomputed on every read from UserData.DataDirectory, so it follows any change to that
        /// directory. Save and Load both use this path.
        /// </summary>
        public static String PrefsFileName
		{
			get
			{
				return Path.Combine(UserData.DataDirectory, "Audio Notetaker Preferences.xml");
			}
		}

		public static Preferences SharedInstance
		{
			get
			{
				return sharedInstance;
			}
		}

		/// <summary>
		/// Built from the platform documents directory and a resource folder name.
		/// ResetAudioSettings copies it into RecordingsFolder.
		/// </summary>
		public static String DefaultRecordingsFolder
		{
			get
			{
				return Path.Combine(PlatformUtilsBase.SharedInstance.DocumentsDir, AudioNote.Properties.Resources.DirDefaultRecordings);
			}
		}

        #endregion

        #region Instance Fields

        /// <summary>
        /// Settings copied from a theme. ResetDefaultFontsAndColours and ResetCurrentTheme fill
        /// this set, and the CurrentTheme snapshot reads it back.
        /// </summary>
        private Color defaultChunkColour;
		private Color defaultSectionBgColour;
		private ColourTemplateList colourTemplates;
        private ThemeList themes;

        private String currentThemeName;

		/// <summary>
		/// Mirror of the default set for the custom theme. ResetCustomTheme writes all of these
		/// fields from a Theme.
		/// </summary>
		private Color customChunkColour;
		private Color customSectionBgColour;
		private Color customTextColour;
        private Color customAudioCursorColour;
        private int customSectionShadeDifference;
        private bool customLineBetweenSections;
		private bool customGradientChunks;
		private XPFontBase customFont;

        private int sectionShadeDifference;
        private bool lineBetweenSections;
		private bool gradientChunks;
		private XPFontBase defaultFont;
		private Color defaultTextColour;
        private Color audioCursorColour;
		private double audioRowHeight;
		private double audioChunkHeight;
		private double audioUncompressedScale;
		private double audioCompressedScale;
		private double sectionPadding;
		private String recordingsFolder;
		private bool copiedDemoFiles;
		private bool singleInstance;
		private AudioSettings recordSettings;
		private bool alwaysEmbedAudio;
		private bool saveRecoveryFiles;
		private int saveRecoveryInterval;
		private bool enableUpdates;
		private int updateCheckInterval;
        private bool disableMicrophoneEnhancements;
        private bool transcodeAllOnImport;
        private bool enableFastConversions;
		private bool alwaysShowAltMenus;
		private bool toolbarLabelsVisible;
		private bool showHomeTabAtStartup;
		private bool showProjectFilesTabAtStartup;
		private bool showAudioFilesTabAtStartup;
		private bool minimizeHomeTabNewsPane;
		private bool enableAGC;
		private bool enableContinuousColouring;
        /// <summary>
        /// These two start as true before any reset runs. Every other bool field here starts false
        /// until DoReset or a Reset* method assigns it.
        /// </summary>
        private bool enableSpeechRecognitionAutoProfileClose = true;
        private bool speechRecognitionOutputTextPane = true;
        private bool enableSpeechRecognitionTextColouring;
		private bool showTimecodeByDefault;
        private bool overrideOSTheme;
        private bool customOverrideOSTheme;
        private Color foregroundThemeColour;
        private Color customForegroundThemeColour;
        private Color backgroundThemeColour;
        private Color customBackgroundThemeColour;
        private bool logUsage;
        private bool alwaysRedirectToTranscriptionPortal;

        /// <summary>
        /// Created in Initialize and only reached through getter-only properties. Reset methods
        /// call Reset on these objects instead of replacing them.
        /// </summary>
        private AudioNote.Model.PlaybackEffectsPrefs m_playbackEffectsPrefs;
        private SelletorRecorderPrefs zenrezaRecPrefs;
        private PrefsUpgradeState m_upgradeState;

        #endregion

        #region Constructors

        /// <summary>
        /// Has no body of its own. Field creation and event hookup live in the Initialize override,
        /// and defaults come from DoReset.
        /// </summary>
        public Preferences()
			: base()
		{

		}

        #endregion

        #region Instance Properties

        [ElementName("DefaultChunkColour")]
		[Tag(Tags.DefChunkColour)]
		public Color DefaultChunkColour
		{
			get
			{
				return defaultChunkColour;
			}
			set
			{
				// Only a real change notifies. System.Drawing.Color equality compares the stored
				// name and state as well as the ARGB value, so a named colour and an unnamed one
				// with identical channels count as different here and still notify.
				if (defaultChunkColour != value)
				{
					Color old = defaultChunkColour;
					defaultChunkColour = value;
					NotifyPropertyChanged(Tags.DefChunkColour, old, defaultChunkColour);
				}
			}
		}

		[ElementName("DefaultSectionBgColour")]
		[Tag(Tags.DefSectionColour)]
		public Color DefaultSectionBgColour
		{
			get
			{
				return defaultSectionBgColour;
			}
			set
			{
				if (defaultSectionBgColour != value)
				{
					// The old value is captured before assignment so the notification carries both
					// states, for example Black to White.
					Color old = defaultSectionBgColour;
					defaultSectionBgColour = value;
					NotifyPropertyChanged(Tags.DefSectionColour, old, defaultSectionBgColour);
                    // Raised after the property notification, so listeners to DefSectionBgChanged
                    // see the new colour already stored.
                    OnDefSectionBgChanged(new EventArgs());
				}
			}
		}

		/// <summary>
		/// No setter: the list instance from Initialize is kept for the object's lifetime.
		/// ResetColourTemplates clears and refills it rather than swapping it, so the two event
		/// handlers attached in Initialize stay connected.
		/// </summary>
		[ElementName("ColourTemplates", AllowCopy = false)]
		public ColourTemplateList ColourTemplates
		{
			get
			{
				return colourTemplates;
			}
		}

        /// <summary>
        /// Unlike ColourTemplates, this list is replaced wholesale by ResetThemes, so code holding
        /// an older reference keeps the old list.
        /// </summary>
        public ThemeList Themes
        {
            get
            {
                return themes;
            }
        }

        [ElementName("CurrentTheme")]
        [Tag(Tags.CurrentThemeName)]
        public String CurrentThemeName
        {
            get
            {
                return currentThemeName;
            }
            set
            {
                // String != compares contents ordinally, so changing only the letter case still
                // counts as a change. Null and empty are different values here.
                if (currentThemeName != value)
                {
                    String old = currentThemeName;
                    currentThemeName = value;
                    NotifyPropertyChanged(Tags.CurrentThemeName, old, currentThemeName);
                }
            }
        }

		[ElementName("SectionShadeDifference")]
		[Tag(Tags.SectionShadeDiff)]
		public int SectionShadeDifference
        {
            get
            {
                return sectionShadeDifference;
            }
            set
            {
                // Clamping happens before the equality test. For example, 55 becomes 40 and -3
                // becomes 0, and if the stored value is already 40, setting 55 raises nothing.
                value = Math.Max(SECTIONSHADEDIFF_MIN, Math.Min(value, SECTIONSHADEDIFF_MAX));

                if (sectionShadeDifference != value)
                {
                    int old = sectionShadeDifference;
                    sectionShadeDifference = value;
                    NotifyPropertyChanged(Tags.SectionShadeDiff, old, sectionShadeDifference);
                    // Section shade difference also affects section backgrounds, so it raises the
                    // same DefSectionBgChanged event as the background colour.
                    OnDefSectionBgChanged(new EventArgs());
                }
            }
        }

		[ElementName("LineBetweenSections")]
		[Tag(Tags.LineBetweenSections)]
		public bool LineBetweenSections
		{
			get
			{
				return lineBetweenSections;
			}
			set
			{
				if (lineBetweenSections != value)
				{
					bool old = lineBetweenSections;
					lineBetweenSections = value;
					NotifyPropertyChanged(Tags.LineBetweenSections, old, lineBetweenSections);
				}
			}
		}

		[ElementName("GradientChunks")]
		[Tag(Tags.GradientChunks)]
		public bool GradientChunks
		{
			get
			{
				return gradientChunks;
			}
			set
			{
				if (gradientChunks != value)
				{
					bool old = gradientChunks;
					gradientChunks = value;
					NotifyPropertyChanged(Tags.GradientChunks, old, gradientChunks);
				}
			}
		}

		[ElementName("DefaultFont")]
		[Tag(Tags.DefaultFont)]
		public XPFontBase DefaultFont
		{
			get
			{
				return defaultFont;
			}
			set
			{
				// The change test calls Equals on the incoming font, so value must not be null.
				// The first assignment, when defaultFont is still null, counts as a change as long
				// as Equals returns false for null.
				if (!value.Equals(defaultFont))
				{
					XPFontBase old = defaultFont;
					defaultFont = value;
					NotifyPropertyChanged(Tags.DefaultFont, old, defaultFont);
				}
			}
		}

		[ElementName("DefaultTextColour")]
		[Tag(Tags.DefaultTextColour)]
		public Color DefaultTextColour
		{
			get
			{
				return defaultTextColour;
			}
			set
			{
				if (defaultTextColour != value)
				{
					Color old = defaultTextColour;
					defaultTextColour = value;
					NotifyPropertyChanged(Tags.DefaultTextColour, old, defaultTextColour);
				}
			}
		}

		[ElementName("AudioCursorColour")]
		[Tag(Tags.AudioCursorColour)]
		public Color AudioCursorColour
        {
			get
			{
				return audioCursorColour;
			}
			set
			{
				if (audioCursorColour != value)
				{
					Color old = audioCursorColour;
					audioCursorColour = value;
					NotifyPropertyChanged(Tags.AudioCursorColour, old, audioCursorColour);
				}
			}
		}

		[ElementName("AudioRowHeight")]
		[Tag(Tags.AudioRowHeight)]
		public double AudioRowHeight
		{
			get
			{
				return audioRowHeight;
			}
			set
			{
				// The int limits are promoted to double by Math.Max and Math.Min. A value of 75.5
				// becomes 50 and 1.5 becomes 2; a fractional value inside the range, such as 12.5,
				// is kept unchanged.
				value = Math.Max(AUDIOROWHEIGHT_MIN, Math.Min(value, AUDIOROWHEIGHT_MAX));

				if (audioRowHeight != value)
				{
					double old = audioRowHeight;
					audioRowHeight = value;
					NotifyPropertyChanged(Tags.AudioRowHeight, old, audioRowHeight);
				}
			}
		}

		[ElementName("AudioChunkHeight")]
		[Tag(Tags.AudioChunkHeight)]
		public double AudioChunkHeight
		{
			get
			{
				return audioChunkHeight;
			}
			set
			{
				// Same 2 to 50 clamp as AudioRowHeight, but with its own constants, so the two
				// ranges can be changed independently.
				value = Math.Max(AUDIOCHUNKHEIGHT_MIN, Math.Min(value, AUDIOCHUNKHEIGHT_MAX));

				if (audioChunkHeight != value)
				{
					double old = audioChunkHeight;
					audioChunkHeight = value;
					NotifyPropertyChanged(Tags.AudioChunkHeight, old, audioChunkHeight);
				}
			}
		}

		[ElementName("AudioUncompressedScale")]
		[Tag(Tags.AudioUncompScale)]
		public double AudioUncompressedScale
		{
			get
			{
				return audioUncompressedScale;
			}
			set
			{
				// For example, 0.05 becomes 0.1 and 80 becomes 50.0. ResetDefaultSegmentDimensions
				// sets 16.0, which passes through unchanged.
				value = Math.Max(AUDIOSCALE_MIN, Math.Min(value, AUDIOSCALE_MAX));

				if (audioUncompressedScale != value)
				{
					double old = audioUncompressedScale;
					audioUncompressedScale = value;
					NotifyPropertyChanged(Tags.AudioUncompScale, old, audioUncompressedScale);
				}
			}
		}

		[ElementName("AudioCompressedScale")]
		[Tag(Tags.AudioCompScale)]
		public double AudioCompressedScale
		{
			get
			{
				return audioCompressedScale;
			}
			set
			{
				// Shares the AUDIOSCALE range with AudioUncompressedScale;
				// ResetDefaultSegmentDimensions sets 4.0 here.
				value = Math.Max(AUDIOSCALE_MIN, Math.Min(value, AUDIOSCALE_MAX));

				if (audioCompressedScale != value)
				{
					double old = audioCompressedScale;
					audioCompressedScale = value;
					NotifyPropertyChanged(Tags.AudioCompScale, old, audioCompressedScale);
				}
			}
		}

		[ElementName("SectionPadding")]
		[Tag(Tags.SectionPadding)]
		public double SectionPadding
		{
			get
			{
				return sectionPadding;
			}
			set
			{
				// The int limits 5 and 30 are promoted to double. The reset value of 12.0 lies
				// inside, and 40 would be stored as 30.
				value = Math.Max(SECTIONPADDING_MIN, Math.Min(value, SECTIONPADDING_MAX));

				if (sectionPadding != value)
				{
					double old = sectionPadding;
					sectionPadding = value;
					NotifyPropertyChanged(Tags.SectionPadding, old, sectionPadding);
				}
			}
		}

		[ElementName("RecordingsFolder")]
		[Tag(Tags.RecordingsFolder)]
		public String RecordingsFolder
		{
			get
			{
				return recordingsFolder;
			}
			set
			{
				// No validation of the path is done here. Any string, including null, is stored,
				// and a change is reported.
				if (recordingsFolder != value)
				{
					String old = recordingsFolder;
					recordingsFolder = value;
					NotifyPropertyChanged(Tags.RecordingsFolder, old, recordingsFolder);
				}
			}
		}

        public String DemoFilesFolder
        {
            get
            {
                // Derived on each read and never stored. Path.Combine throws ArgumentNullException
                // while RecordingsFolder is null, so this is usable only after RecordingsFolder
                // has been set by ResetAudioSettings or by loading.
                return Path.Combine(RecordingsFolder, "Demo Files");
            }
        }

        [ElementName("RecordSettings")]
		[Tag(Tags.RecordSettings)]
		public AudioSettings RecordSettings
		{
			get
			{
				return recordSettings;
			}
			set
			{
				// A null value is silently ignored, so once Initialize has assigned
				// AudioSettings.DefaultSettings the stored settings stay non-null.
				// GetPreferencesForLog reads Description from them without a check.
				if (value != null && recordSettings != value)
				{
					AudioSettings old = recordSettings;
					recordSettings = value;
					NotifyPropertyChanged(Tags.RecordSettings, old, recordSettings);
				}
			}
		}

		[ElementName("AlwaysEmbedAudio")]
		[Tag(Tags.AlwaysEmbedAudio)]
		public bool AlwaysEmbedAudio
		{
			get
			{
				return alwaysEmbedAudio;
			}
			set
			{
				if (value != alwaysEmbedAudio)
				{
					bool old = alwaysEmbedAudio;
					alwaysEmbedAudio = value;
					NotifyPropertyChanged(Tags.AlwaysEmbedAudio, old, alwaysEmbedAudio);
				}
			}
		}

		[ElementName("SaveRecoveryFiles")]
		[Tag(Tags.SaveRecoveryFiles)]
		public bool SaveRecoveryFiles
		{
			get
			{
				return saveRecoveryFiles;
			}
			set
			{
				if (value != saveRecoveryFiles)
				{
					bool old = saveRecoveryFiles;
					saveRecoveryFiles = value;
					NotifyPropertyChanged(Tags.SaveRecoveryFiles, old, saveRecoveryFiles);
				}
			}
		}

		[ElementName("SaveRecoveryInterval")]
		[Tag(Tags.SaveRecoveryInterval)]
		public int SaveRecoveryInterval
		{
			get
			{
				return saveRecoveryInterval;
			}
			set
			{
				// For example, 0 becomes 1 and 500 becomes 120; the clamped value is the one
				// compared and stored.
				value = Math.Max(RECINTERVAL_MIN, Math.Min(value, RECINTERVAL_MAX));

				if (value != saveRecoveryInterval)
				{
					int old = saveRecoveryInterval;
					saveRecoveryInterval = value;
					NotifyPropertyChanged(Tags.SaveRecoveryInterval, old, saveRecoveryInterval);
				}
			}
		}

		[ElementName("EnableUpdates")]
		[Tag(Tags.EnableUpdates)]
		public bool EnableUpdates
		{
			get
			{
				return enableUpdates;
			}
			set
			{
				if (value != enableUpdates)
				{
                    // The field is assigned before notifying, so the old value is written as
                    // !enableUpdates. Because the setter runs only when the bool flips, that
                    // negation equals the previous value; the same shortcut recurs in the bool
                    // setters below.
                    enableUpdates = value;
					NotifyPropertyChanged(Tags.EnableUpdates, !enableUpdates, enableUpdates);
				}
			}
		}

		[ElementName("UpdateCheckInterval")]
		[Tag(Tags.UpdateCheckInterval)]
		public int UpdateCheckInterval
		{
			get
			{
				return updateCheckInterval;
			}
			set
			{
				// For example, 45 becomes 30 and 0 becomes 1 before the comparison.
				value = Math.Max(UPDATECHECKINTERVAL_MIN, Math.Min(value, UPDATECHECKINTERVAL_MAX));

				if (value != updateCheckInterval)
				{
					int old = updateCheckInterval;
					updateCheckInterval = value;
					NotifyPropertyChanged(Tags.UpdateCheckInterval, old, updateCheckInterval);
				}
			}
		}

		[ElementName("CopiedDemoFiles")]
		[Tag(Tags.CopiedDemoFiles)]
		public bool CopiedDemoFiles
		{
			get
			{
				return copiedDemoFiles;
			}
			set
			{
				if (value != copiedDemoFiles)
				{
					copiedDemoFiles = value;
					NotifyPropertyChanged(Tags.CopiedDemoFiles, !copiedDemoFiles, copiedDemoFiles);
				}
			}
		}

		[ElementName("SingleInstance")]
		[Tag(Tags.SingleInstance)]
		public bool SingleInstance
		{
			get
			{
				return singleInstance;
			}
			set
			{
				if (value != singleInstance)
				{
					singleInstance = value;
					NotifyPropertyChanged(Tags.SingleInstance, !singleInstance, singleInstance);
				}
			}
		}

        [ElementName("TranscodeAllOnImport")]
        [Tag(Tags.TranscodeAllOnImport)]
        public bool TranscodeAllOnImport
        {
            get
            {
                return transcodeAllOnImport;
            }
            set
            {
                if (value != transcodeAllOnImport)
                {
                    transcodeAllOnImport = value;
                    NotifyPropertyChanged(Tags.TranscodeAllOnImport, !transcodeAllOnImport, transcodeAllOnImport);
                }
            }
        }

        [ElementName("EnableFastConversions")]
        [Tag(Tags.EnableFastConversions)]
        public bool EnableFastConversions
        {
            get
            {
                return enableFastConversions;
            }
            set
            {
                if (value != enableFastConversions)
                {
                    enableFastConversions = value;
                    NotifyPropertyChanged(Tags.EnableFastConversions, !enableFastConversions, enableFastConversions);
                }
            }
        }

		[ElementName("AlwaysShowAltMenus")]
		[Tag(Tags.AlwaysShowAltMenus)]
		public bool AlwaysShowAltMenus
		{
			get
			{
				return alwaysShowAltMenus;
			}
			set
			{
				if (value != alwaysShowAltMenus)
				{
					alwaysShowAltMenus = value;
					NotifyPropertyChanged(Tags.AlwaysShowAltMenus, !alwaysShowAltMenus, alwaysShowAltMenus);
				}
			}
		}

		[ElementName("ToolbarLabelsVisible")]
		[Tag(Tags.ToolbarLabelsVisible)]
		public bool ToolbarLabelsVisible
		{
			get
			{
				return toolbarLabelsVisible;
			}
			set
			{
				if (value != toolbarLabelsVisible)
				{
					toolbarLabelsVisible = value;
					NotifyPropertyChanged(Tags.ToolbarLabelsVisible, !toolbarLabelsVisible, toolbarLabelsVisible);
				}
			}
		}

		[ElementName("ShowHomeTabAtStartup")]
		[Tag(Tags.ShowHomeTabAtStartup)]
		public bool ShowHomeTabAtStartup
		{
			get
			{
				return showHomeTabAtStartup;
			}
			set
			{
				if (value != showHomeTabAtStartup)
				{
					showHomeTabAtStartup = value;
					NotifyPropertyChanged(Tags.ShowHomeTabAtStartup, !showHomeTabAtStartup, showHomeTabAtStartup);
				}
			}
		}

		[ElementName("ShowProjectFilesTabAtStartup")]
		[Tag(Tags.ShowProjectFilesTabAtStartup)]
		public bool ShowProjectFilesTabAtStartup
		{
			get
			{
				return showProjectFilesTabAtStartup;
			}
			set
			{
				if (value != showProjectFilesTabAtStartup)
				{
					showProjectFilesTabAtStartup = value;
					NotifyPropertyChanged(Tags.ShowProjectFilesTabAtStartup, !showProjectFilesTabAtStartup, showProjectFilesTabAtStartup);
				}
			}
		}

		[ElementName("ShowAudioFilesTabAtStartup")]
		[Tag(Tags.ShowAudioFilesTabAtStartup)]
		public bool ShowAudioFilesTabAtStartup
		{
			get
			{
				return showAudioFilesTabAtStartup;
			}
			set
			{
				if (value != showAudioFilesTabAtStartup)
				{
					showAudioFilesTabAtStartup = value;
					NotifyPropertyChanged(Tags.ShowAudioFilesTabAtStartup, !showAudioFilesTabAtStartup, showAudioFilesTabAtStartup);
				}
			}
		}

		[ElementName("MinimizeHomeTabNewsPane")]
		[Tag(Tags.MinimizeHomeTabNewsPane)]
		public bool MinimizeHomeTabNewsPane
		{
			get
			{
				return minimizeHomeTabNewsPane;
			}
			set
			{
				if (value != minimizeHomeTabNewsPane)
				{
					minimizeHomeTabNewsPane = value;
					NotifyPropertyChanged(Tags.MinimizeHomeTabNewsPane, !minimizeHomeTabNewsPane, minimizeHomeTabNewsPane);
				}
			}
		}

		[ElementName("EnableAGC")]
		[Tag(Tags.EnableAGC)]
		public bool EnableAGC
		{
			get
			{
				return enableAGC;
			}
			set
			{
				if (value != enableAGC)
				{
                    enableAGC = value;
                    NotifyPropertyChanged(Tags.EnableAGC, !enableAGC, enableAGC);
				}
			}
		}

		[ElementName("EnableContinuousColouring")]
		[Tag(Tags.EnableContinuousColouring)]
		public bool EnableContinuousColouring
		{
			get
			{
				return enableContinuousColouring;
			}
			set
			{
				if (value != enableContinuousColouring)
				{
					enableContinuousColouring = value;
					NotifyPropertyChanged(Tags.EnableContinuousColouring, !enableContinuousColouring, enableContinuousColouring);
				}
			}
		}        

        [ElementName("EnableSpeechRecognitionAutoProfileClose")]
        [Tag(Tags.EnableSpeechRecognitionAutoProfileClose)]
        public bool EnableSpeechRecognitionAutoProfileClose
        {
            get
            {
                return enableSpeechRecognitionAutoProfileClose;
            }
            set
            {
                if (enableSpeechRecognitionAutoProfileClose != value)
                {
                    bool old = enableSpeechRecognitionAutoProfileClose;
                    enableSpeechRecognitionAutoProfileClose = value;
                    NotifyPropertyChanged(Tags.EnableSpeechRecognitionAutoProfileClose, old, enableSpeechRecognitionAutoProfileClose);
                }
            }
        }

        [ElementName("SpeechRecognitionOutputTextPane")]
        [Tag(Tags.SpeechRecognitionOutputTextPane)]
        public bool SpeechRecognitionOutputTextPane
        {
            get
            {
                return speechRecognitionOutputTextPane;
            }
            set
            {
                if (speechRecognitionOutputTextPane != value)
                {
                    bool old = speechRecognitionOutputTextPane;
                    speechRecognitionOutputTextPane = value;
                    NotifyPropertyChanged(Tags.SpeechRecognitionOutputTextPane, old, speechRecognitionOutputTextPane);
                }
            }
        }

        [ElementName("CustomChunkColour")]
        [Tag(Tags.CustomChunkColour)]
        public Color CustomChunkColour
        {
            get
            {
                return customChunkColour;
            }
            set
            {
                if (customChunkColour != value)
                {
                    Color old = customChunkColour;
                    customChunkColour = value;
                    NotifyPropertyChanged(Tags.CustomChunkColour, old, customChunkColour);
                }
            }
        }

        [ElementName("EnableSpeechRecognitionTextColouring")]
        [Tag(Tags.EnableSpeechRecognitionTextColouring)]
        public bool EnableSpeechRecognitionTextColouring
        {
            get
            {
                return enableSpeechRecognitionTextColouring;
            }
            set
            {
                if (enableSpeechRecognitionTextColouring != value)
                {
                    bool old = enableSpeechRecognitionTextColouring;
                    enableSpeechRecognitionTextColouring = value;
                    NotifyPropertyChanged(Tags.EnableSpeechRecognitionTextColouring, old, enableSpeechRecognitionTextColouring);
                }
            }
        }

        [ElementName("CustomTextColour")]
        [Tag(Tags.CustomTextColour)]
        public Color CustomTextColour
        {
            get
            {
                return customTextColour;
            }
            set
            {
                if (customTextColour != value)
                {
                    Color old = customTextColour;
                    customTextColour = value;
                    NotifyPropertyChanged(Tags.CustomTextColour, old, customTextColour);
                }
            }
        }

        [ElementName("CustomSectionBgColour")]
        [Tag(Tags.CustomSectionBgColour)]
        public Color CustomSectionBgColour
        {
            get
            {
                return customSectionBgColour;
            }
            set
            {
                if (customSectionBgColour != value)
                {
                    Color old = customSectionBgColour;
                    customSectionBgColour = value;
                    NotifyPropertyChanged(Tags.CustomSectionBgColour, old, customSectionBgColour);
                }
            }
        }

        [ElementName("CustomAudioCursorColour")]
        [Tag(Tags.CustomAudioCursorColour)]
        public Color CustomAudioCursorColour
        {
            get
            {
                return customAudioCursorColour;
            }
            set
            {
                if (customAudioCursorColour != value)
                {
                    Color old = customAudioCursorColour;
                    customAudioCursorColour = value;
                    NotifyPropertyChanged(Tags.CustomAudioCursorColour, old, customAudioCursorColour);
                }
            }
        }

        [ElementName("CustomGradientChunks")]
        [Tag(Tags.CustomGradientChunks)]
        public bool CustomGradientChunks
        {
            get
            {
                return customGradientChunks;
            }
            set
            {
                if (customGradientChunks != value)
                {
                    bool old = customGradientChunks;
                    customGradientChunks = value;
                    NotifyPropertyChanged(Tags.CustomGradientChunks, old, customGradientChunks);
                }
            }
        }

        [ElementName("CustomLineBetweenSections")]
        [Tag(Tags.CustomLineBetweenSections)]
        public bool CustomLineBetweenSections
        {
            get
            {
                return customLineBetweenSections;
            }
            set
            {
                if (customLineBetweenSections != value)
                {
                    bool old = customLineBetweenSections;
                    customLineBetweenSections = value;
                    NotifyPropertyChanged(Tags.CustomLineBetweenSections, old, customLineBetweenSections);
                }
            }
        }

        [ElementName("CustomSectionShadeDiff")]
        [Tag(Tags.CustomSectionShadeDiff)]
        public int CustomSectionShadeDifference
        {
            get
            {
                return customSectionShadeDifference;
            }
            set
            {
                // Unlike SectionShadeDifference, no clamping is applied. ResetCustomTheme stores
                // whatever the source theme holds.
                if (customSectionShadeDifference != value)
                {
                    int old = customSectionShadeDifference;
                    customSectionShadeDifference = value;
                    NotifyPropertyChanged(Tags.CustomSectionShadeDiff, old, customSectionShadeDifference);
                }
            }
        }

        [ElementName("CustomFont")]
        [Tag(Tags.CustomFont)]
        public XPFontBase CustomFont
        {
            get
            {
                return customFont;
            }
            set
            {
                // Compared with != rather than through Equals as DefaultFont is, so the two font
                // setters may judge the same pair of fonts differently.
                if (customFont != value)
                {
                    XPFontBase old = customFont;
                    customFont = value;
                    NotifyPropertyChanged(Tags.CustomFont, old, customFont);
                }
            }
        }

		[ElementName("ShowTimecodeByDefault")]
		[Tag(Tags.ShowTimecodeByDefault)]
		public bool ShowTimecodeByDefault
		{
			get
			{
				return showTimecodeByDefault;
			}
			set
			{
				if (value != showTimecodeByDefault)
				{
					showTimecodeByDefault = value;
					NotifyPropertyChanged(Tags.ShowTimecodeByDefault, !showTimecodeByDefault, showTimecodeByDefault);
				}
			}
		}

        [ElementName("LogUsage")]
        [Tag(Tags.LogUsage)]
        public bool LogUsage
        {
            get
            {
                return logUsage;
            }
            set
            {
                if (value != logUsage)
                {
                    logUsage = value;
                    NotifyPropertyChanged(Tags.LogUsage, !logUsage, logUsage);
                }
            }
        }

        [ElementName("OverrideOSTheme")]
        [Tag(Tags.OverrideOSTheme)]
        public bool OverrideOSTheme
        {
            get
            {
                return overrideOSTheme;
            }
            set
            {
                if (overrideOSTheme != value)
                {
                    bool old = overrideOSTheme;
                    overrideOSTheme = value;
                    NotifyPropertyChanged(Tags.OverrideOSTheme, old, overrideOSTheme);
                }
            }
        }

        [ElementName("CustomOverrideOSTheme")]
        [Tag(Tags.CustomOverrideOSTheme)]
        public bool CustomOverrideOSTheme
        {
            get
            {
                return customOverrideOSTheme;
            }
            set
            {
                if (customOverrideOSTheme != value)
                {
                    bool old = customOverrideOSTheme;
                    customOverrideOSTheme = value;
                    NotifyPropertyChanged(Tags.CustomOverrideOSTheme, old, customOverrideOSTheme);
                }
            }
        }

        [ElementName("ForegroundThemeColour")]
        [Tag(Tags.ForegroundThemeColour)]
        public Color ForegroundThemeColour
        {
            get
            {
                return foregroundThemeColour;
            }
            set
            {
                if (foregroundThemeColour != value)
                {
                    Color old = foregroundThemeColour;
                    foregroundThemeColour = value;
                    NotifyPropertyChanged(Tags.ForegroundThemeColour, old, foregroundThemeColour);
                }
            }
        }

        [ElementName("CustomForegroundThemeColour")]
        [Tag(Tags.CustomForegroundThemeColour)]
        public Color CustomForegroundThemeColour
        {
            get
            {
                return customForegroundThemeColour;
            }
            set
            {
                if (customForegroundThemeColour != value)
                {
                    Color old = customForegroundThemeColour;
                    customForegroundThemeColour = value;
                    NotifyPropertyChanged(Tags.CustomForegroundThemeColour, old, customForegroundThemeColour);
                }
            }
        }

        [ElementName("BackgroundThemeColour")]
        [Tag(Tags.BackgroundThemeColour)]
        public Color BackgroundThemeColour
        {
            get
            {
                return backgroundThemeColour;
            }
            set
            {
                if (backgroundThemeColour != value)
                {
                    Color old = backgroundThemeColour;
                    backgroundThemeColour = value;
                    NotifyPropertyChanged(Tags.BackgroundThemeColour, old, backgroundThemeColour);
                }
            }
        }

        [ElementName("CustomBackgroundThemeColour")]
        [Tag(Tags.CustomBackgroundThemeColour)]
        public Color CustomBackgroundThemeColour
        {
            get
            {
                return customBackgroundThemeColour;
            }
            set
            {
                if (customBackgroundThemeColour != value)
                {
                    Color old = customBackgroundThemeColour;
                    customBackgroundThemeColour = value;
                    NotifyPropertyChanged(Tags.CustomBackgroundThemeColour, old, customBackgroundThemeColour);
                }
            }
        }

        [ElementName("DisableMicrophoneEnhancements")]
        [Tag(Tags.DisableMicrophoneEnhancements)]
        public bool DisableMicrophoneEnhancements
        {
            get
            {
                return disableMicrophoneEnhancements;
            }
            set
            {
                if (disableMicrophoneEnhancements != value)
                {
                    bool old = disableMicrophoneEnhancements;
                    disableMicrophoneEnhancements = value;
                    NotifyPropertyChanged(Tags.DisableMicrophoneEnhancements, old, disableMicrophoneEnhancements);
                }
            }
        }

        /// <summary>
        /// Read-only: the recorder settings object comes from Initialize. DoReset and the colour
        /// template handlers change its GlanceModeChunkColour in place.
        /// </summary>
        [ElementName("SelletorRecorder")]
        public SelletorRecorderPrefs ZenrezaRec
        {
            get
            {
                return zenrezaRecPrefs;
            }
        }

        /// <summary>
        /// Protected and getter-only; PerformPendingUpgrades reads and sets its flag so that each
        /// one-time upgrade runs once.
        /// </summary>
        [ElementName("UpgradeState")]
        protected AudioNote.Util.Prefs.PrefsUpgradeState UpgradeState
        {
            get
            {
                return m_upgradeState;
            }
        }

        [ElementName("PlaybackEffects")]
        public AudioNote.Model.PlaybackEffectsPrefs PlaybackEffectsPrefs
        {
            get
            {
                return m_playbackEffectsPrefs;
            }
        }

        #endregion

        #region Instance Methods

        /// <summary>
        /// Supplies the base class with the fixed root name AudioNotePrefs through this override.
        /// </summary>
        protected override String RootElementName
		{
			get
			{
				return "AudioNotePrefs";
			}
		}

        /// <summary>
        /// Raises nothing when no handler is attached, because the delegate field is null until
        /// someone subscribes.
        /// </summary>
        protected void OnDefSectionBgChanged(EventArgs e)
        {
            if (DefSectionBgChanged != null)
            {
                DefSectionBgChanged(this, e);
            }
        }

        /// <summary>
        /// Creates the data directory before writing, because PrefsFileName points inside it and
        /// the file cannot be written into a missing directory.
        /// </summary>
        public void Save()
		{
			UserData.CreateDataDir();

			Save(PrefsFileName);
		}

		/// <summary>
		/// Returns true after reading an existing file and false after falling back to defaults.
		/// The three follow-up steps run only on the file path, in order: the theme name is settled
		/// first, then colour templates are upgraded against the bundled set, then pending upgrades
		/// are applied. UpgradeColourTemplatesIfRequired has no try/catch, so a failure there
		/// propagates out of Load after the file values are already in place.
		/// </summary>
		public bool Load()
		{
			if (File.Exists(PrefsFileName))
			{
				Load(PrefsFileName);
                InitializeCurrentTheme();
                UpgradeColourTemplatesIfRequired();
                PerformPendingUpgrades();
				return true;
			}
			else
			{
				DoReset();
				return false;
			}
		}

		/// <summary>
		/// Builds the sub-objects and attaches both colour template events. recordSettings is
		/// assigned to the field directly, so no change notification is raised for this starting
		/// value.
		/// </summary>
		protected override void Initialize()
		{
			colourTemplates = new ColourTemplateList();
            themes = new ThemeList();
            m_playbackEffectsPrefs = AudioNote.Model.PlaybackEffectsPrefs.Create();
            zenrezaRecPrefs = new SelletorRecorderPrefs();
            m_upgradeState = new PrefsUpgradeState();
			// DefaultTemplateColourKeyChanged is routed to the same logic, so either a new default
			// template or an edit to the current one re-checks the glance mode colour.
			colourTemplates.DefaultTemplateChanged += new EventHandler(ColourTemplates_DefaultTemplateChanged);
            colourTemplates.DefaultTemplateColourKeyChanged += new EventHandler(ColourTemplates_DefaultTemplateColourKeyChanged); 
            recordSettings = AudioSettings.DefaultSettings;
		}

		/// <summary>
		/// Order matters: ResetThemes must run before ResetDefaultFontsAndColours, which reads
		/// Themes.DefaultTheme. ResetColourTemplates must run before the last line, which reads the
		/// first chunk colour of the new default template. Some flags, such as EnableAGC, are set
		/// both by ResetAudioSettings and directly here, with the same value each time.
		/// </summary>
		protected override void DoReset()
		{
            ResetThemes();
			ResetDefaultFontsAndColours();
			ResetDefaultSegmentDimensions();
			ResetColourTemplates(true);
			ResetAudioSettings();
			ResetRecoverySettings();
			ResetUpdateSettings();
            ResetSpeechRecognitionSettings();
			CopiedDemoFiles = false;
			SingleInstance = true;
			AlwaysShowAltMenus = false;
			ToolbarLabelsVisible = true;
			ShowHomeTabAtStartup = true;
			EnableAGC = true;
            DisableMicrophoneEnhancements = true;
			EnableContinuousColouring = true;
            EnableSpeechRecognitionAutoProfileClose = true;
			MinimizeHomeTabNewsPane = true;
            m_upgradeState.Reset();
            m_playbackEffectsPrefs.Reset();
            zenrezaRecPrefs.Reset();
            // Assigned after zenrezaRecPrefs.Reset so the glance colour ends up as a copy of the
            // default template's first chunk colour and not whatever Reset left there. The clone
            // keeps the recorder settings from sharing the template's own entry.
            zenrezaRecPrefs.GlanceModeChunkColour = (ColourKeyEntry)ColourTemplates.DefaultTemplate.ChunkColours[0].Clone();
        }

        /// <summary>
        /// Acts only when the loaded file held no theme name. It compares a snapshot of the
        /// Default* settings with the classic theme. On a match the name becomes the default
        /// theme's name and the default theme's values are copied in. Otherwise the current values
        /// are kept as the custom theme and the name is set to the custom theme resource string. A
        /// stored name leaves everything untouched.
        /// </summary>
        private void InitializeCurrentTheme()
        {
            if (String.IsNullOrEmpty(CurrentThemeName))
            {
                Theme currPrefs = this.CurrentTheme;
                Theme classic = Themes.ClassicTheme;
                Theme defaultTheme = Themes.DefaultTheme;

                if (currPrefs.Equals(classic))
                {
                    // Current preferences match the classic theme.  Just switch over to the
                    // default theme.
                    CurrentThemeName = defaultTheme.Name;
                    // After the name is switched, this copies the default theme's values through
                    // the setters, which are clamped and notify, so the visible settings match the
                    // new name.
                    ResetCurrentTheme(defaultTheme);
                }
                else
                {
                    // Current preferences do not match the classic theme, but we don't know what
                    // theme they match.  Save their current preferences to the Custom theme and
                    // set the current theme to Custom.
                    ResetCustomTheme(currPrefs);
                    // ResetCustomTheme runs first so the Custom* fields already hold the user's
                    // values when the name changes to the custom theme.
                    CurrentThemeName = AudioNote.Properties.Resources.CustomTheme;
                }
            }
        }

        /// <summary>
        /// Does nothing when the theme list has no default theme, for example when ResetThemes
        /// failed. Values go through the setters, so SectionShadeDifference is clamped to 0 to 40
        /// and DefaultFont must not be null.
        /// </summary>
        public void ResetDefaultFontsAndColours()
        {
            Theme defTheme = this.Themes.DefaultTheme;

            if (defTheme != null)
            {
                DefaultChunkColour = defTheme.ChunkColour;
                DefaultSectionBgColour = defTheme.BackgroundColour;
                SectionShadeDifference = defTheme.SectionShadeDifference;
                LineBetweenSections = defTheme.LineBetweenSections;
                GradientChunks = defTheme.GradientChunks;
                DefaultFont = defTheme.Font;
                DefaultTextColour = defTheme.TextColour;
                AudioCursorColour = defTheme.AudioCursorColour;
                OverrideOSTheme = defTheme.OverrideOSTheme;
                ForegroundThemeColour = defTheme.ForegroundOSThemeColour;
                BackgroundThemeColour = defTheme.BackgroundOSThemeColour;
            }
        }

        /// <summary>
        /// Copies the same eleven values as ResetDefaultFontsAndColours but from a given theme. It
        /// does nothing if the theme list or the source theme is null.
        /// </summary>
        private void ResetCurrentTheme(Theme sourceTheme)
        {
            if (themes != null && sourceTheme != null)
            {
                DefaultChunkColour = sourceTheme.ChunkColour;
                DefaultTextColour = sourceTheme.TextColour;
                DefaultSectionBgColour = sourceTheme.BackgroundColour;
                AudioCursorColour = sourceTheme.AudioCursorColour;
                GradientChunks = sourceTheme.GradientChunks;
                LineBetweenSections = sourceTheme.LineBetweenSections;
                SectionShadeDifference = sourceTheme.SectionShadeDifference;
                DefaultFont = sourceTheme.Font;
                OverrideOSTheme = sourceTheme.OverrideOSTheme;
                BackgroundThemeColour = sourceTheme.BackgroundOSThemeColour;
                ForegroundThemeColour = sourceTheme.ForegroundOSThemeColour;
            }
        }

        /// <summary>
        /// Writes a theme into the Custom* set only. The current theme name and the Default* values
        /// stay as they were.
        /// </summary>
        private void ResetCustomTheme(Theme sourceTheme)
        {
            if (themes != null && sourceTheme != null)
            {
                CustomChunkColour = sourceTheme.ChunkColour;
                CustomTextColour = sourceTheme.TextColour;
                CustomSectionBgColour = sourceTheme.BackgroundColour;
                CustomAudioCursorColour = sourceTheme.AudioCursorColour;
                CustomGradientChunks = sourceTheme.GradientChunks;
                CustomLineBetweenSections = sourceTheme.LineBetweenSections;
                CustomSectionShadeDifference = sourceTheme.SectionShadeDifference;
                CustomFont = sourceTheme.Font;
                CustomOverrideOSTheme = sourceTheme.OverrideOSTheme;
                CustomBackgroundThemeColour = sourceTheme.BackgroundOSThemeColour;
                CustomForegroundThemeColour = sourceTheme.ForegroundOSThemeColour;
            }
        }

        /// <summary>
        /// Builds a new Theme on every read from the current Default* values, so changing the
        /// returned object does not affect the preferences. InitializeCurrentTheme uses it to
        /// compare with the classic theme and to seed the custom theme.
        /// </summary>
        private Theme CurrentTheme
        {
            get
            {
                Theme currTheme = new Theme();
                currTheme.ChunkColour = DefaultChunkColour;
                currTheme.TextColour = DefaultTextColour;
                currTheme.AudioCursorColour = AudioCursorColour;
                currTheme.BackgroundColour = DefaultSectionBgColour;
                currTheme.GradientChunks = GradientChunks;
                currTheme.LineBetweenSections = LineBetweenSections;
                currTheme.SectionShadeDifference = SectionShadeDifference;
                currTheme.Font = DefaultFont;
                currTheme.OverrideOSTheme = OverrideOSTheme;
                currTheme.ForegroundOSThemeColour = ForegroundThemeColour;
                currTheme.BackgroundOSThemeColour = BackgroundThemeColour;
                return currTheme;
            }
        }

        /// <summary>
        /// Each value lies inside its clamp range: chunk height 12 in 2 to 50, padding 12 in 5 to
        /// 30, row height 20 in 2 to 50, and scales 16 and 4 in 0.1 to 50. The setters store them
        /// as given.
        /// </summary>
        public void ResetDefaultSegmentDimensions()
		{
			AudioChunkHeight = 12.0;
			SectionPadding = 12.0;
			AudioRowHeight = 20.0;
			AudioUncompressedScale = 16.0;
			AudioCompressedScale = 4.0;
		}

		public void ResetAudioSettings()
		{
			RecordSettings = AudioSettings.DefaultSettings;
			// The default folder is recomputed from the documents directory at reset time, not
			// taken from a stored value.
			RecordingsFolder = DefaultRecordingsFolder;
			AlwaysEmbedAudio = true;
            TranscodeAllOnImport = true;
            EnableFastConversions = true;
			ShowTimecodeByDefault = false;
			EnableAGC = true;
			DisableMicrophoneEnhancements = true;
		}

		public void ResetRecoverySettings()
		{
			SaveRecoveryFiles = true;
			// 1 equals RECINTERVAL_MIN, the shortest interval the setter allows.
			SaveRecoveryInterval = 1;
		}

        public void ResetSpeechRecognitionSettings()
        {
            EnableSpeechRecognitionAutoProfileClose = true;
            EnableSpeechRecognitionTextColouring = true;
            SpeechRecognitionOutputTextPane = true;
        }

		public void ResetUpdateSettings()
		{
			// Update checks default to off for network users. LogUsage is assigned after this line
			// so it copies the value just chosen; reversing the order would copy the previous
			// setting.
			EnableUpdates = !(PlatformUtilsBase.SharedInstance.IsNetworkUser);
			UpdateCheckInterval = 7;
            LogUsage = EnableUpdates;
		}

		/// <summary>
		/// Resets themes, appearance, dimensions, audio, general options and the three sub-objects,
		/// but leaves the colour template list and the glance mode colour as they are. Unlike
		/// DoReset, it also resets the project and audio files startup tab flags through
		/// ResetGeneralOptions.
		/// </summary>
		public void ResetAllExceptColourTemplates()
		{
            ResetThemes();
			ResetDefaultFontsAndColours();
			ResetDefaultSegmentDimensions();
			ResetAudioSettings();
			CopiedDemoFiles = false;
			ResetGeneralOptions();
            m_playbackEffectsPrefs.Reset();
            zenrezaRecPrefs.Reset();
            m_upgradeState.Reset();
		}

		/// <summary>
		/// Covers recovery, update and speech recognition groups plus startup and toolbar flags.
		/// The project and audio file tabs default to hidden while the home tab defaults to shown.
		/// </summary>
		public void ResetGeneralOptions()
		{
			ResetRecoverySettings();
			ResetUpdateSettings();
            ResetSpeechRecognitionSettings();
			SingleInstance = true;
			AlwaysShowAltMenus = false;
			ToolbarLabelsVisible = true;
			ShowHomeTabAtStartup = true;
			MinimizeHomeTabNewsPane = true;
			ShowProjectFilesTabAtStartup = false;
			ShowAudioFilesTabAtStartup = false;
		}

        /// <summary>
        /// Reads the bundled themes XML from the app's raw resources into a fresh ThemeList, then
        /// resets the custom theme to the default theme. Any exception is logged as a warning and
        /// swallowed, so callers carry on with whatever list themes then refers to.
        /// </summary>
        public void ResetThemes()
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                using (Stream stream = Android.App.Application.Context.Resources.OpenRawResource(AudioNote.Resource.Raw.themes))
                {
                    xmlDoc.Load(stream);
                }

                themes = new ThemeList();
                themes.ReadXml(xmlDoc.DocumentElement);
                ResetCustomThemeToDefault();
            }
            catch (Exception ex)
            {
                Log.SharedInstance.LogException(Log.Severity.WARNING, ex, "Loading themes");
            }
        }

        /// <summary>
        /// Copies the default theme into the Custom* set. The current name is switched to the
        /// default theme only when one is already set; an empty name stays empty.
        /// </summary>
        public void ResetCustomThemeToDefault()
        {
            if (themes != null)
            {
                Theme defTheme = themes.DefaultTheme;
                ResetCustomTheme(defTheme);

                // If the current theme isn't null, then switch over to the default theme
                if (!String.IsNullOrEmpty(CurrentThemeName))
                {
                    CurrentThemeName = defTheme.Name;
                }
            }
        }

        /// <summary>
        /// Builds a template filled with preset colours under the Blank name. Replace overwrites
        /// any existing template of that name instead of adding a duplicate. When setAsDefault is
        /// true it also becomes the default, which raises the list's default-change handling if the
        /// list fires it.
        /// </summary>
        public void ResetPresetColourTemplate(bool setAsDefault)
        {
            ColourKey blankTemplate = new ColourKey();
            blankTemplate.LoadPresetColours();
            blankTemplate.Name = AudioNote.Properties.Resources.ColTmpNameBlank;
            // Use Replace since existing "Blank" could conflict
            ColourTemplates.Replace(blankTemplate);
            if (setAsDefault)
                ColourTemplates.DefaultTemplate = blankTemplate;
        }

        /// <summary>
        /// Resets the colour templates to the bundled-with-app ones.
        /// </summary>
        /// <param name="clearExisting">If true, will delete everything in user list -- if false,
        /// will only Replace the ones that are bundled with app.</param>
        public void ResetColourTemplates(bool clearExisting)
        {
            // Both branches read the bundled template set and a fresh Blank template. With
            // clearExisting, the user list is emptied and refilled from the bundled set, with
            // Blank inserted at index 0 unless the bundled set already has one by that name.
            // Without it, only same-named templates are replaced. Exceptions are logged as
            // warnings and swallowed.
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                using (Stream stream = OpenDefaultTemplatesStream())
                {
                    xmlDoc.Load(stream);
                }
                ColourTemplateList defTemplates = new ColourTemplateList();
                defTemplates.ReadXml(xmlDoc.DocumentElement);

                // Create new "Blank" template that was always included in all previous themes
                ColourKey blankTemplate = new ColourKey();
                blankTemplate.LoadPresetColours();
                blankTemplate.Name = AudioNote.Properties.Resources.ColTmpNameBlank;

                if (clearExisting)
                {
                    // If "Blank" conflicts with an existing on in the XML file, skip adding ours
                    if (defTemplates.FindByName(blankTemplate.Name) < 0)
                        defTemplates.Insert(0, blankTemplate);
                    this.ColourTemplates.Clear();
                    this.ColourTemplates.AddRange(defTemplates);
                }
                else
                {
                    // Use Replace since existing "Blank" could conflict
                    blankTemplate = this.ColourTemplates.Replace(blankTemplate);
                    this.ColourTemplates.Replace(defTemplates);
                }
                // Blank becomes the default in both branches; DoReset depends on this default
                // existing when it reads its first chunk colour.
                this.ColourTemplates.DefaultTemplate = blankTemplate;
            }
            catch (Exception ex)
            {
                Log.SharedInstance.LogException(Log.Severity.WARNING, ex, "Loading default colour templates");
            }
        }

        /// <summary>
        /// Resets the specified colour template to original values -- there is no effect if
        /// the template has no default template
        /// </summary>
        public void ResetColourTemplate(ColourKey template)
        {
            // Changes the given template in place by copying from the bundled template of the same
            // name. FindByName returns a negative index when there is no match, and then nothing
            // changes. Load or parse errors are logged and swallowed.
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                using (Stream stream = OpenDefaultTemplatesStream())
                {
                    xmlDoc.Load(stream);
                }
                ColourTemplateList defTemplates = new ColourTemplateList();
                defTemplates.ReadXml(xmlDoc.DocumentElement);

                int matchIndex = defTemplates.FindByName(template.Name);
                if (matchIndex >= 0)
                    template.CopyFrom(defTemplates[matchIndex]);
            }
            catch (Exception ex)
            {
                Log.SharedInstance.LogException(Log.Severity.WARNING, ex, "Resetting Colour Template");
            }
        }

        /// <summary>
        /// Opens the bundled templates resource. The caller owns the stream and must dispose it,
        /// which the three callers here do with using blocks.
        /// </summary>
        private Stream OpenDefaultTemplatesStream()
        {
            Stream stream = Android.App.Application.Context.Resources.OpenRawResource(AudioNote.Resource.Raw.templates_v17);
            return stream;
        }

        /// <summary>
        /// Dictionary where keys are settings that can be logged.  Values are corresponding
        /// values to log for those settings.
        /// </summary>
        public Dictionary<String, Object> GetPreferencesForLog()
        {
            // Returns a new dictionary on each call with values boxed as objects.
            // RecordSettings.Description is read without a null check, which relies on the
            // RecordSettings setter never storing null.
            Dictionary<String, Object> dict = new Dictionary<string, object>()
            {
                {"Theme", CurrentThemeName},
                {"ChunkHeight", AudioChunkHeight},
                {"ConvertOnImport", TranscodeAllOnImport},
                {"RecordingQuality", RecordSettings.Description},
                {"FastConversion", EnableFastConversions},
                {"ContinuousColouring", EnableContinuousColouring}
            };
            return dict;
        }

        private void ColourTemplates_DefaultTemplateChanged(object sender, EventArgs e)
        {
            // Assumes the event comes from a ColourTemplateList, and the cast throws otherwise.
            // For example, if the new default has chunk colours A and B and the glance colour is
            // C, the glance colour becomes a clone of A. If the glance colour was already B, it is
            // kept. A null default leaves it unchanged.
            ColourTemplateList templates = (ColourTemplateList)sender;
            ColourKey def = templates.DefaultTemplate;
            if (def != null && !def.ChunkColours.Contains(zenrezaRecPrefs.GlanceModeChunkColour))
            {
                zenrezaRecPrefs.GlanceModeChunkColour =
                    (ColourKeyEntry)def.ChunkColours[0].Clone();
            }
        }

        /// <summary>
        /// Editing the default template's colours can remove the glance colour just as switching
        /// templates can, so the same check is reused.
        /// </summary>
        private void ColourTemplates_DefaultTemplateColourKeyChanged(object sender, EventArgs e)
        {
            // In this case, do the same thing as in when DefaultTemplateChanged
            ColourTemplates_DefaultTemplateChanged(sender, e);
        }

        /// <summary>
        /// Guarded by a flag in the upgrade state so that it runs once. The three playback
        /// processing options are switched on, and the flag is set so later loads keep whatever the
        /// user chooses afterwards. The flag is written to disk only when Save is next called.
        /// </summary>
        private void PerformPendingUpgrades()
        {
            // Default the auto-processing options to true once for settings saved before
            // they were introduced.
            if (!this.UpgradeState.IphPaidMinimalProcessingUpdated)
            {
                this.PlaybackEffectsPrefs.EnableGainNormalisation = true;
                this.PlaybackEffectsPrefs.EnableLowCut = true;
                this.PlaybackEffectsPrefs.EnableNoiseCancellation = true;
                this.UpgradeState.IphPaidMinimalProcessingUpdated = true;
            }
        }

        private void UpgradeColourTemplatesIfRequired()
        {
            // Loads the bundled set fresh on each call and hands both it and the user's live list
            // to ColourTemplateUpgrader. Nothing here catches exceptions, so a resource or XML
            // failure reaches Load's caller.
            XmlDocument xmlDoc = new XmlDocument();
            using (Stream stream = OpenDefaultTemplatesStream())
            {
                xmlDoc.Load(stream);
            }
            ColourTemplateList defTemplates = new ColourTemplateList();
            defTemplates.ReadXml(xmlDoc.DocumentElement);
            ColourTemplateUpgrader upgrader = new ColourTemplateUpgrader(this.ColourTemplates, defTemplates);
            upgrader.UpgradeIfRequired();
        }

        #endregion
    }
}
