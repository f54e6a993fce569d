/*
 * Describes the mobile RAN file format to the rest of the program through one shared instance. The
 * instance reports which operations it supports, recognises a file by comparing its leading bytes
 * with a fixed signature, and opens files as RAN document files with all audio embedded.
 */
using System.IO;
using AudioNote.Model;
using AudioNote.Properties;
using AudioNote.Util;

namespace AudioNote.IO
{
	/// <summary>
	/// The mobile RAN format: the RAN layout with all audio embedded, written by the mobile app.
	/// </summary>
	internal class mRANFileFormat : RANFileFormatBase
	{
		private static mRANFileFormat format = new mRANFileFormat();

		public static mRANFileFormat Format
		{
			get { return format; }
		}

		/// <summary>
		/// Each access builds a new array, so a caller that changes the returned bytes does not
		/// change later reads.
		/// </summary>
		public static byte[] FILE_MAGIC => new byte[] { 0x6D, 0x52, 0x41, 0x4E }; // "mRAN"
		public static byte[] FORMAT_VERSION => new byte[] { 1, 0 };

		/// <summary>
		/// Protected, so code outside this class and its subclasses uses the shared Format
		/// instance.
		/// </summary>
		protected mRANFileFormat()
		{
		}

		public override string Name => Resources.FmtmRAN;
		public override string Extension => ".ran";

		public override bool CanRead => true;
		public override bool CanWrite => true;
		public override bool CanSave => true;
		public override string CompatWarningMessage => null;
		public override bool EmbedAll => true;

		public override bool CheckFileFormat(Stream stream)
		{
			// Seeking to the start first means the result does not depend on where the stream was
			// left; the stream ends up just past the bytes read.
			stream.Seek(0, SeekOrigin.Begin);

			var fileMagic = new byte[FILE_MAGIC.Length];
			stream.Read(fileMagic, 0, fileMagic.Length);

			return MiscUtils.ListsEqual(FILE_MAGIC, fileMagic);
		}

		public override CompatWarning[] CheckCompatibility(Document document)
		{
			return new CompatWarning[0];
		}

		public override DocumentFileBase OpenDocumentFile(string fileName, Stream stream)
		{
			// Opening without a cross-platform choice always passes true.
			return OpenDocumentFile(fileName, stream, true);
		}

		public override DocumentFileBase OpenDocumentFile(string fileName, Stream stream, bool crossPlatform)
		{
			return new RANDocumentFile(true, fileName, stream, crossPlatform);
		}
	}
}
