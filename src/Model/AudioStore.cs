/*
 * Describes one recording source and offers static helpers that map between file extensions,
 * AudioFormat values and localized file-filter text. Subclasses supply the format, name and path
 * members, while this class holds the metadata every store carries: recording time, sorted index
 * marks, processing models, MFCC data and extended records. CopyAttributesFrom moves that metadata
 * from one store to another, and a separate comparer orders stores by recording time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AudioNote.Properties;

namespace AudioNote.Model
{
    internal abstract class AudioStore
    {
        public abstract AudioFormat Format { get; }

        public abstract AudioFormat SavedFormat { get; set; }
        public abstract string Name { get; }
        public abstract string BaseFileName { get; }
        public abstract string SourceFilePath { get; }

        private static IList<AudioFormat> allFormats;

        static AudioStore()
        {
            // Enum.GetValues gives every AudioFormat value in enum order. UNKNOWN, AMR and SPX are
            // removed, and the rest is exposed read-only through AllFormats. FormatFromExtension
            // never returns AMR or SPX.
            var lf = new List<AudioFormat>((AudioFormat[])Enum.GetValues(typeof(AudioFormat)));
            lf.Remove(AudioFormat.UNKNOWN);
            lf.Remove(AudioFormat.AMR);
            lf.Remove(AudioFormat.SPX);
            allFormats = lf.AsReadOnly();
        }

        public static IList<AudioFormat> AllFormats =>
            allFormats;

        private ExtRecords extData;
        private IList<IndexMark> indexMarks;

        public IList<IndexMark> IndexMarks
        {
            get
            {
                return indexMarks;
            }

            set
            {
                // Null is kept as null. Any other input is copied into a new list, sorted by
                // IndexMark's default ordering and wrapped read-only, so later changes to the
                // caller's list do not reach the stored marks.
                if (value == null)
                {
                    indexMarks = null;
                }
                else
                {
                    var l = new List<IndexMark>(value);
                    l.Sort();
                    indexMarks = l.AsReadOnly();
                }
            }
        }

        public DateTime? RecordDateTime { get; set; }

        public AudioProcessingModels AudioProcessingModels { get; set; }

        public static AudioFormat FormatFromExtension(string ext)
        {
            // The argument includes the leading dot and is lowercased, so ".MP3" maps to MP3. A
            // null argument throws at this call.
            ext = ext.ToLowerInvariant();
            switch (ext)
            {
                case ".aac": return AudioFormat.AAC;
                case ".m4a": return AudioFormat.M4A;
                case ".mp3": return AudioFormat.MP3;
                case ".mp4": return AudioFormat.MP4;
                case ".wma": return AudioFormat.WMA;
                case ".wav": return AudioFormat.WAV;
                case ".mov": return AudioFormat.MOV;
                case ".ogg": return AudioFormat.OGG;
                case ".opus": return AudioFormat.OPUS;
                case ".wmv": return AudioFormat.WMV;
                case ".trsc": return AudioFormat.TRSC;
                default: return AudioFormat.UNKNOWN;
            }
        }

        public static string ExtensionFromFormat(AudioFormat format)
        {
            // Each case below returns a one-element array, so [0] is that extension. Formats
            // without a case, such as UNKNOWN, give string.Empty.
            return ExtensionsFromFormat(format)[0];
        }

        public static string[] ExtensionsFromFormat(AudioFormat format)
        {
            switch (format)
            {
                case AudioFormat.AAC: return new string[] { ".aac" };
                case AudioFormat.M4A: return new string[] { ".m4a" };
                case AudioFormat.MP3: return new string[] { ".mp3" };
                case AudioFormat.MP4: return new string[] { ".mp4" };
                case AudioFormat.WAV: return new string[] { ".wav" };
                case AudioFormat.WMA: return new string[] { ".wma" };
                case AudioFormat.MOV: return new string[] { ".mov" };
                case AudioFormat.OGG: return new string[] { ".ogg" };
                case AudioFormat.OPUS: return new string[] { ".opus" };
                case AudioFormat.WMV: return new string[] { ".wmv" };
                case AudioFormat.TRSC: return new string[] { ".trsc" };
                // The fallback keeps the array non-empty, so the [0] index in ExtensionFromFormat
                // cannot fail.
                default: return new string[] { string.Empty };
            }
        }

        public static bool IsAudioFile(string fileName)
        {
            string ext;
            // A null file name makes GetExtension return null, so ToLowerInvariant throws, and a
            // path GetExtension rejects also throws. Both cases land in the catch and return
            // false. For example, "note.Wav" gives ".wav", then WAV, then true, while "readme"
            // gives "", then UNKNOWN, then false.
            try
            {
                ext = Path.GetExtension(fileName).ToLowerInvariant();
            }
            catch
            {
                return false;
            }
            return FormatFromExtension(ext) != AudioFormat.UNKNOWN;
        }

        /// <summary>
        /// Returns the localized filter text for the format, or an empty string for formats without
        /// a resource entry.
        /// </summary>
        public static string GetFormatFilterDescription(AudioFormat format)
        {
            switch (format)
            {
                case AudioFormat.AAC: return Resources.FilterAACFiles;
                case AudioFormat.M4A: return Resources.FilterM4AFiles;
                case AudioFormat.MP3: return Resources.FilterMP3Files;
                case AudioFormat.MP4: return Resources.FilterMP4Files;
                case AudioFormat.WAV: return Resources.FilterWAVFiles;
                case AudioFormat.WMA: return Resources.FilterWMAFiles;
                case AudioFormat.MOV: return Resources.FilterMOVFiles;
                case AudioFormat.OGG: return Resources.FilterOGGFiles;
                case AudioFormat.OPUS: return Resources.FilterOpusFiles;
                case AudioFormat.WMV: return Resources.FilterWMVFiles;
                case AudioFormat.TRSC: return Resources.FilterTRSCFiles;
                default: return string.Empty;
            }
        }

        private MFCC mfcc;

        public MFCC MFCC
        {
            get { return mfcc; }
            set { mfcc = value; }
        }

        public ExtRecords ExtendedData => extData;

        /// <summary>
        /// extData is created here and never reassigned, so HasExtendedData and CopyAttributesFrom
        /// can use it without a null check.
        /// </summary>
        public AudioStore()
        {
            extData = new ExtRecords();
            indexMarks = null;
            AudioProcessingModels = null;
        }

        public bool HasExtendedData(bool includeAll) =>
            extData.HasExtendedData(includeAll);

        /// <summary>
        /// otherStore must not be null. Processing models and MFCC are replaced by the results of
        /// their Clone calls, or set to null when the source has none. Extended data is copied into
        /// this store's existing ExtRecords instead of swapping the reference. Index marks are not
        /// copied.
        /// </summary>
        public virtual void CopyAttributesFrom(AudioStore otherStore)
        {
            RecordDateTime = otherStore.RecordDateTime;
            if (otherStore.AudioProcessingModels == null)
            {
                AudioProcessingModels = null;
            }
            else
            {
                AudioProcessingModels = (AudioProcessingModels)otherStore.AudioProcessingModels.Clone();
            }
            if (otherStore.MFCC == null)
            {
                MFCC = null;
            }
            else
            {
                MFCC = (MFCC)otherStore.MFCC.Clone();
            }
            ExtendedData.CopyFrom(otherStore.ExtendedData);
        }
    }

    class AudioStoreSortByRecordingTime : IComparer<AudioStore>
    {
        /// <summary>
        /// Sorts stores from earliest to latest recording time. When either time is null the result
        /// is 0. For example, 09:00 against 10:00 gives -1, and null against 10:00 gives 0.
        /// </summary>
        public int Compare(AudioStore x, AudioStore y)
        {
            var a = x.RecordDateTime;
            var b = y.RecordDateTime;
            if ((a != null) && (b != null) && (a < b))
            {
                return -1;
            }
            a = x.RecordDateTime;
            b = y.RecordDateTime;
            if ((a != null) && (b != null) && (a > b))
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
    }
}
