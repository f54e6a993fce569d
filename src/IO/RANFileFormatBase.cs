/*
 * Base class for RAN format handlers that declares the IFileFormat members each subclass must
 * supply. It also groups the byte-backed enums that name the record tags and codes used in the
 * file layout. It holds no state and has no method bodies, so every behaviour comes from the
 * subclass.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using AudioNote.Model;
using AudioNote.Properties;
using AudioNote.Util;
namespace AudioNote.IO
{
    internal abstract class RANFileFormatBase : IFileFormat
    {
        public abstract string Name { get; }
        public abstract string Extension { get; }

        public abstract bool CanRead { get; }
        public abstract bool CanWrite { get; }
        public abstract bool CanSave { get; }
        public abstract string CompatWarningMessage { get; }
        public abstract bool EmbedAll { get; }

        public abstract bool CheckFileFormat(Stream stream);
        public abstract CompatWarning[] CheckCompatibility(Document document);
        public abstract DocumentFileBase OpenDocumentFile(string fileName, Stream stream);
        public abstract DocumentFileBase OpenDocumentFile(string fileName, Stream stream, bool crossPlatform);

        /// <summary>
        /// Byte-backed so each tag fits in a single byte; the values run from 0x01 to 0x05 with no
        /// gaps.
        /// </summary>
        public enum ChunkRecord : byte
        {
            InsertSegment = 0x01,
            NextSection = 0x02,
            ChangeAudioStore = 0x03,
            ChangeColour = 0x04,
            ChangeTimeUnit = 0x05
        }

        /// <summary>
        /// The values jump from 0x01 to 0x84, so ContentLinkID has the high bit clear and the other
        /// three have it set; the same split appears in the other extension enums.
        /// </summary>
        public enum ChunkExtRecord : byte
        {
            ContentLinkID = 0x01,

            Flags = 0x84,
            SpeakerID = 0x85,
            RecordDateTimeOffset = 0x86
        }

        /// <summary>
        /// Numbered from zero, so ExternalFile is also the default value of an uninitialised
        /// AudioStoreType.
        /// </summary>
        public enum AudioStoreType : byte
        {
            ExternalFile = 0x00,
            Placeholder = 0x01,
            RecoveryEmbedded = 0x02
        }

        public enum AudioExtRecord : byte
        {
            UTCRecordingTime = 0x83,
            MFCCInfo = 0x84,
            MFCCData = 0x85
        }

        public enum ExtAudioExtRecord : byte
        {
            UTCModifiedTime = 0x80,
            UNIXFullPath = 0x81,
            UNIXRelPath = 0x82
        }

        /// <summary>
        /// Two linked-text tags sit below 0x80, while ImportedText, Scribble and ScribbleExtRecord
        /// start at 0x80.
        /// </summary>
        public enum SectionExtRecord : byte
        {
            LinkedNotesText = 0x01,
            LinkedImportedText = 0x02,

            ImportedText = 0x80,
            Scribble = 0x81,
            ScribbleExtRecord = 0x82
        }

        public enum LinkedTextFormat : byte
        {
            Anchored = 0x00,
            CharacterRanges = 0x01,
        }

        /// <summary>
        /// No explicit values are given, so Pen is 0, Highlighter 1 and Pin 2; reordering the
        /// members would change the stored numbers.
        /// </summary>
        public enum ScribbleInstrumentType : byte
        {
            Pen,
            Highlighter,
            Pin
        }

        public enum ScribbleExtRecord : byte
        {
            AttributedPathExtRecords = 0x80
        }

        public enum AttributedPathExtRecord : byte
        {
            ContentLinkID = 0x01
        }

        /// <summary>
        /// ContentLinkGUIDs is the only value below 0x80; the rest run from 0x81 to 0x89 without
        /// gaps.
        /// </summary>
        public enum MetaExtRecord : byte
        {
            ContentLinkGUIDs = 0x01,

            PaneLayout = 0x81,
            AudioGain = 0x82,
            ColourKeys = 0x83,
            PlaybackEffects = 0x84,
            PlaybackSpeed = 0x85,
            VoiceEffect = 0x86,
            AutoVolumeGain = 0x87,

            PDFDocuments = 0x88,
            TranscriptionExportHistory = 0x89
        }

        /// <summary>
        /// Windows is 0x00 and therefore the default value for this enum.
        /// </summary>
        public enum OperatingSystem : byte
        {
            Windows = 0x00,
            MacOSX = 0x01,
            iOS = 0x02,
            Android = 0x03
        }
    }
}
