/*
 * Handles ".ran" documents through two shared instances that differ only in whether all content is
 * embedded, which sets the reported name and the EmbedAll flag. Format detection rewinds the
 * stream and compares its first four bytes with a fixed signature. Opening a document hands the
 * stream to RANDocumentFile, and compatibility checks never report warnings.
 */
using System.IO;
using System.IO.Compression;

using AudioNote.Model;
using AudioNote.Properties;
using AudioNote.Util;

using Newtonsoft.Json;
namespace AudioNote.IO
{
    internal class RANFileFormat : RANFileFormatBase
    {
        /// <summary>
        /// The constructor is protected, so outside code gets one of these two shared instances
        /// instead of creating its own.
        /// </summary>
        private static RANFileFormat mixedRANFormat = new RANFileFormat(false);
        private static RANFileFormat embeddedRANFormat = new RANFileFormat(true);

        private bool embedAll;

        public static RANFileFormat MixedFormat
        {
            get { return mixedRANFormat; }
        }

        public static RANFileFormat EmbeddedFormat
        {
            get { return embeddedRANFormat; }
        }

        /// <summary>
        /// Both properties are expression-bodied, so each read builds a new array and a caller that
        /// changes the result does not affect later reads.
        /// </summary>
        public static byte[] FILE_MAGIC => new byte[] { 0x52, 0x69, 0x41, 0x75 };
        public static byte[] FORMAT_VERSION => new byte[] { 1, 0 };

        protected RANFileFormat(bool embedAll)
        {
            this.embedAll = embedAll;
        }

        public override string Name => embedAll ? Resources.FmtRANEmbedded : Resources.FmtRAN;
        public override string Extension => ".ran";

        public override bool CanRead => true;
        public override bool CanWrite => true;
        public override bool CanSave => true;
        public override string CompatWarningMessage => null;
        public override bool EmbedAll => embedAll;

        public override bool CheckFileFormat(Stream stream)
        {
            // Rewinding first lets detection work whatever the stream's current position is;
            // afterwards the stream is left just past the signature bytes.
            stream.Seek(0, SeekOrigin.Begin);

            var magic = FILE_MAGIC;
            var fileMagic = new byte[FILE_MAGIC.Length];

            stream.Read(fileMagic, 0, FILE_MAGIC.Length);

            // Compares the expected signature with the bytes just read from the stream.
            return MiscUtils.ListsEqual(magic, fileMagic);
        }

        public override CompatWarning[] CheckCompatibility(Document document)
        {
            return new CompatWarning[0];
        }

        public override DocumentFileBase OpenDocumentFile(string fileName, Stream stream)
        {
            // The two-argument overload always uses true for crossPlatform.
            return OpenDocumentFile(fileName, stream, true);
        }

        public override DocumentFileBase OpenDocumentFile(string fileName, Stream stream, bool crossPlatform)
        {
            return new RANDocumentFile(false, fileName, stream, crossPlatform);
        }
    }
}
