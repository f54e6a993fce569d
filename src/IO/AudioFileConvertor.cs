/*
 * Converts one input file as a whole by giving the base exporter a single segment with zero offset
 * and length, which WriteSegment treats as the entire file. When the output path is null,
 * CreateOutputFile creates an empty temporary embedded store in the output format and the export
 * writes there. OnComplete then reports that store as the result instead of the base exporter's
 * actual times.
 */
using System;
using System.IO;
using System.Collections.Generic;
using AudioNote.Model;
using System.Globalization;

namespace AudioNote.IO
{
    class AudioFileConvertor : AudioExporter
    {
        private string inputFilePath;
        private AudioFormat outputFormat;
        private EmbeddedAudioStore embeddedStore;

        public string FileDisplayName
        {
            get;
            set;
        }

        public string EmbeddedStoreName
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults to converting, not copying, with an unknown bitrate flag.
        /// </summary>
        public AudioFileConvertor(string inputFilePath, string outputFilePath, AudioFormat outputFormat)
            : this(inputFilePath, outputFilePath, outputFormat, AudioOutputBitrateFlag.UNKNOWN, false)
        { }


        public AudioFileConvertor(string inputFilePath, string outputFilePath, AudioFormat outputFormat, bool copy)
            : this(inputFilePath, outputFilePath, outputFormat, AudioOutputBitrateFlag.UNKNOWN, copy)
        { }

        /// <summary>
        /// The display name is the input file name without its extension; StartingConversion puts
        /// it in the progress text.
        /// </summary>
        public AudioFileConvertor(string inputFilePath, string outputFilePath, AudioFormat outputFormat, AudioOutputBitrateFlag bitrate, bool copy)
            : base(GetSegments(inputFilePath), outputFilePath, outputFormat, copy, false, bitrate)
        {
            this.inputFilePath = inputFilePath;
            this.outputFormat = outputFormat;
            this.FileDisplayName = Path.GetFileNameWithoutExtension(inputFilePath);
        }

        protected override string CreateOutputFile(string outputFileName)
        {
            // Create embedded store if needed.
            if (outputFileName == null)
            {
                // Create embedded audio store with correct extension.
                string ext = AudioStore.ExtensionFromFormat(this.outputFormat);
                // The store name defaults to the input file name with the output format's
                // extension, and a name already set in EmbeddedStoreName is kept. The store
                // records the input as its source, and its temp path becomes the output file.
                string filePath = Path.ChangeExtension(this.inputFilePath, ext);

                if (this.EmbeddedStoreName == null)
                    this.EmbeddedStoreName = Path.GetFileName(filePath);

                this.embeddedStore = EmbeddedAudioStore.CreateEmptyTempFile(EmbeddedStoreName, this.outputFormat);
                this.embeddedStore.SetSourceFilePath(this.inputFilePath);
                outputFileName = this.embeddedStore.TempFilePath;
            }

            return outputFileName;
        }

        protected override void StartingConversion()
        {
            this.ProgressText = String.Format( CultureInfo.CurrentCulture, Properties.Resources.ProgConvertingFile, this.FileDisplayName );
        }

        protected override void OnComplete(AudioNote.Util.OperationCompletedEventArgs e)
        {
            // Replaces the base result. embeddedStore is null when an output path was given, so
            // the completed result is then null.
            e = new AudioNote.Util.OperationCompletedEventArgs(this.embeddedStore);
            base.OnComplete(e);
        }

        private static IEnumerable<AudioSegmentRef> GetSegments(string inputFilePath)
        {
            ExtFileAudioStore store = new ExtFileAudioStore(inputFilePath);

            // Zero length = don't cut.
            AudioSegmentRef[] segs = new AudioSegmentRef[]
            {
                new AudioSegmentRef(store, TimeUnit.Zero, TimeUnit.Zero)
            };

            return segs;
        }
    }
}
