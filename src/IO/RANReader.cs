using System;
using System.IO;
using System.Collections.Generic;
using System.IO.Compression;
using System.Drawing;
using System.Security;
using AudioNote.Model;
using AudioNote.Util;

namespace AudioNote.IO
{
	/// <summary>
	/// The RANReader deserialises the contents of a .ran file, which can be found in section 5.1.4
	/// of the Selletor Recorder design document.
	/// </summary>
	internal class RANReader
	{
		/// <summary>
		/// 4 bytes of magic, 2 bytes of format version, 4 × 2 bytes of app version and 1 byte of OS
		/// make 15, the bytes consumed by ReadFileHeader.
		/// </summary>
		public const int RAN_HEADER_SIZE = 15;
		
		private BinaryReader binaryReader;
		private Stream stream;
		private string fileName;
		private byte[] supportedVersion;
		private byte[] readFileMagic;
		private byte[] readFormatVersion;
		private Version readAppVersion;
		private RANFileFormatBase.OperatingSystem readOS;
		private TimeUnit chunkCurTimeInAudioStore;
		private AudioStore chunkCurAudioStore;
		private int chunkCurSection;
		private OptionalColour chunkCurColour;
		private uint timeUnit; //negative treated as 2's complement
		private bool recoveryMode;
		private Dictionary<int, ContentLink> contentLinks;
		/// <summary>
		/// 2 bytes of year, one byte each for month, day, hour, minute and second, and 2 bytes of
		/// milliseconds make 9 bytes.
		/// </summary>
		private int dateTimeSerializeSize = 9;
		
		/// <summary>The file magic of the file being read</summary>
		public byte[] ReadFileMagic
		{
			get
			{
				return readFileMagic;
			}
		}
		
		/// <summary>The format version of the file being read</summary>
		public byte[] ReadFormatVersion
		{
			get
			{
				return readFormatVersion;
			}
		}
		
		/// <summary>The version of the application that wrote the file being read</summary>
		public Version ReadAppVersion
		{
			get
			{
				return readAppVersion;
			}
		}
		
		/// <summary>The OS that wrote the file being read</summary>
		public RANFileFormatBase.OperatingSystem ReadOS
		{
			get
			{
				return readOS;
			}
		}
		
		/// <summary>Indicates whether the reader is in recovery mode</summary>
		public bool RecoveryMode
		{
			get
			{
				return recoveryMode;
			}
			set
			{
				recoveryMode = value;
			}
		}
		
		/// <summary>
		/// The embedded PDF documents in the file being read. The order in the list corresponds to the order they were serialised in.
		/// </summary>
		public List<PDFDocumentBase> PDFDocuments
		{
			get;
			private set;
		}
		
		/// <summary>If set to false, the reader will not read the PDF documents from the file. (Default: true)</summary>
		public bool ReadPDFDocuments
		{
			get;
			set;
		}
		
		/// <summary>Indicates whether the last read operation encountered any unsupported extension data</summary>
		public bool DidReadUnsupportedExtData
		{
			get;
			set;
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name='binaryReader'>The reader of the .ran file to be read</param>
		public RANReader(BinaryReader binaryReader) : this(binaryReader, null, null) { }
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name='binaryReader'>The reader of the .ran file to be read</param>
		/// <param name='fileName'>The filename/path of the .ran file to be read (used to loacte external files)</param>
		/// <param name='supportedVersion'>The version of the file format supported by the reader</param>
		public RANReader(BinaryReader binaryReader, string fileName, byte[] supportedVersion)
		{
			this.binaryReader = binaryReader;
			this.stream = binaryReader.BaseStream;
			
			if (fileName != null)
			{
				// Resolved once here, so relative audio paths later resolve against the .ran
				// file's directory rather than the current directory at that time.
				fileName = PlatformUtilsBase.SharedInstance.GetFullPath(fileName);
			}
			
			this.fileName = fileName;
			
			if (supportedVersion == null)
			{
				supportedVersion = AudioNote.IO.RANFileFormat.FORMAT_VERSION;
			}
			this.supportedVersion = supportedVersion;
			
			PDFDocuments = new List<PDFDocumentBase>();
			ReadPDFDocuments = true;
			DidReadUnsupportedExtData = false;
			contentLinks = new Dictionary<int, ContentLink>();
		}
		
		/// <summary>
		/// Indicates the beginning of a new read operation
		/// </summary>
		public void BeginRead()
		{
			// Resets per-read state; PDFDocuments is cleared only by GetPDFDocuments.
			DidReadUnsupportedExtData = false;
			contentLinks.Clear();
		}
		
		/// <summary>
		/// Reads the file header of a .ran file. The stream must be positioned at the first byte of the file.
		/// </summary>
		public void ReadFileHeader()
		{
			readFileMagic = binaryReader.ReadBytes(4);
			readFormatVersion = binaryReader.ReadBytes(2);
			
			// The major number is compared first, and the minor number matters only when the
			// majors match. With a supported version of 2.1, a file at 2.2 or 3.0 is rejected and
			// 1.9 is accepted.
			if (readFormatVersion[0] > supportedVersion[0])
			{
				throw new FileFormatException(Properties.Resources.ErrFutureFileFormat);
			}
			else if (readFormatVersion[0] == supportedVersion[0] && readFormatVersion[1] > supportedVersion[1])
			{
				throw new FileFormatException(Properties.Resources.ErrFutureFileFormat);
			}
			
			ushort[] sourceComponents = new ushort[4];
			
			for (int i = 0; i < 4; i++)
			{
				sourceComponents[i] = binaryReader.ReadUInt16();
			}
			
			readAppVersion = new System.Version(sourceComponents[0], sourceComponents[1], sourceComponents[2], sourceComponents[3]);
			
			readOS = (RANFileFormatBase.OperatingSystem)binaryReader.ReadByte();
		}
		
		/// <summary>
		/// Reads the metadata from a .ran file, including, if requested, the extension data. The stream must be positioned at the
		/// start of the file's metadata (immediately after the file header).
		/// </summary>
		/// <param name='metadata'>The destination for the metadata</param>
		/// <param name='readExtendedData'>If set to true, the updateExtendedData extension data will be processed, if false, it will be skipper completely</param>
		public void ReadMetadata(Metadata metadata, bool readExtendedData = true)
		{
			metadata.Clear();
			
			metadata.Title = binaryReader.ReadString();
			
			try
			{
				// C# evaluates arguments left to right, so the fields are read in file order:
				// year, month, day, hour, minute. Seconds are not stored. An impossible date such
				// as month 13 throws ArgumentOutOfRangeException and is reported as a damaged
				// file.
				metadata.DateTime = new DateTime(binaryReader.ReadUInt16(), binaryReader.ReadByte(), binaryReader.ReadByte(), binaryReader.ReadByte(), binaryReader.ReadByte(), 0, DateTimeKind.Local);
			}
			catch (ArgumentOutOfRangeException)
			{
				throw new FileFormatException(Properties.Resources.ErrFileDamaged);
			}
			
			metadata.Module = binaryReader.ReadString();
			metadata.Lecturer = binaryReader.ReadString();
			
			// Read extension data
			if (readExtendedData)
			{
				// Each Get helper below removes the record it interprets. Afterwards
				// metadata.ExtendedData holds only records that none of them handles.
				ReadExtensionRecords(metadata.ExtendedData);

				GetPaneLayout(metadata.PaneLayout, metadata.ExtendedData);
				GetAudioGain(metadata, metadata.ExtendedData);
				GetAutoVolumeGain(metadata, metadata.ExtendedData);
				GetPlaybackSpeed(metadata, metadata.ExtendedData);
				GetPlaybackEffects(metadata, metadata.ExtendedData);
				GetVoiceEffect(metadata, metadata.ExtendedData);
				GetColourKey(metadata, metadata.ExtendedData);
				GetTranscriptionExportHistory(metadata, metadata.ExtendedData);
				// Link GUIDs and PDF documents must be loaded before any section or audio segment
				// is read. Link IDs in chunks, paths and linked text, and PDF-backed image sets,
				// are resolved against the tables these fill.
				GetLinkGUIDs(metadata.ExtendedData);
				GetPDFDocuments(metadata.ExtendedData);
			}
			else
			{
				// Skipping leaves PDFDocuments and the content link table as they were. Link IDs
				// and PDF-backed image sets read afterwards resolve against whatever those held
				// before.
				SkipExtensionRecords();
			}
		}
		
		/// <summary>
		/// Reads an extension records structure as defined in section 5.1.1 of the design document. The stream must be positioned at the sttart of the structure. Unknown
		/// types are ignored.
		/// </summary>
		/// <param name='records'>The destination for the extension records</param>
		public void ReadExtensionRecords(IDictionary<byte, byte[]> records)
		{
			ReadExtensionRecords(binaryReader, records);
		}

		/// <summary>
		/// Reads an extension records structure as defined in section 5.1.1 of the design document.
		/// </summary>
		/// <param name='records'>The destination for the extension records</param>
		public static void ReadExtensionRecords(BinaryReader reader, IDictionary<byte, byte[]> records)
		{
			// Clear out any pre-existing extension data
			records.Clear();
			
			// The count is a single byte, so at most 255 records follow.
			byte extensionCount = reader.ReadByte();
			byte[] data;
			
			for (int i = 0; i < extensionCount; i++)
			{
				byte type = ReadExtensionRecord(reader, out data);
				
				if (data != null)
				{
					// If a type appears twice, the later record replaces the earlier one.
					records[type] = data;
				}
			}
		}

		/// <summary>
		/// Skips an extension records structure as defined in section 5.1.1 of the design document.
		/// </summary>
		public static void SkipExtensionRecords(BinaryReader reader)
		{
			byte extensionCount = reader.ReadByte();
			for (int i = 0; i < extensionCount; i++)
			{
				SkipExtensionRecord(reader);
			}
		}
		
		/// <summary>
		/// Skips an extension records structure as defined in section 5.1.1 of the design document.
		/// </summary>
		public void SkipExtensionRecords()
		{
			SkipExtensionRecords(binaryReader);
		}
		
		/// <summary>
		/// Reads a 7-bit encoded integer.
		/// </summary>
		/// <returns>The value read</returns>
		public int Read7BitEncodedInt()
		{
			return Read7BitEncodedInt(binaryReader);
		}

		/// <summary>
		/// Reads a 7-bit encoded integer.
		/// </summary>
		/// <returns>The value read</returns>
		public static int Read7BitEncodedInt(BinaryReader br)
		{
			uint v = 0; // result
			int s = 0; // shift
			byte b = 0;

			// Each byte contributes its low seven bits, least significant group first, and a set
			// top bit means another byte follows. For example 0xAC 0x02 gives 0x2C + (0x02 << 7) =
			// 44 + 256 = 300. At most five bytes are read, because the loop stops once the shift
			// reaches 35, and bits that land above bit 31 are lost. Results of 2^31 or more come
			// back negative, which is why callers reject negative lengths.
			do
			{
				b = br.ReadByte();
				v |= (uint)((b & 0x7F) << s);
				s += 7;
			} while ((b & 0x80) != 0 && s < 32);

			return (int)v;		
		}

		public int Decode7BitEncodedInt(byte[] data)
		{
			using (MemoryStream ms = new MemoryStream(data))
			{
				using (BinaryReader br = new BinaryReader(ms))
				{
					// An empty array throws EndOfStreamException.
					return Read7BitEncodedInt(br);
				}
			}
		}
		
		/// <summary>
		/// Reads all external AudioStore structures stored in the file into a dictionary, which is indexed using their IDs.
		/// </summary>
		/// <param name='audioStores'>The destination dictionary for the AudioStores</param>
		public void ReadExtAudioStores(Dictionary<ushort, AudioStore> audioStores)
		{
			ushort count = binaryReader.ReadUInt16();
			
			for (ushort i = 0; i < count; i++)
			{
				ReadExtAudioStore(audioStores);
			}
		}
		
		public void GetAudioStoreExtData(ExtRecords extData, AudioStore audioStore)
		{
			// Get the audio record time from the extension data
			GetRecordTime(extData, audioStore);
			GetMFCCData(extData, audioStore);
		}
		
		/// <summary>
		/// Reads the list of section notes texts
		/// </summary>
		public string[] ReadSectionNotesText()
		{
			int count = binaryReader.ReadInt32();
			// Negative counts are rejected before the array is allocated.
			if (count < 0)
			{
				throw new FileFormatException(Properties.Resources.ErrFileDamaged);
			}

			string[] texts = new string[count];
			
			for (int i = 0; i < count; i++)
			{
				texts [i] = binaryReader.ReadString();
			}
			
			return texts;
		}
		
		/// <summary>
		/// Reads the section images section
		/// </summary>
		public string[] ReadSectionImagesText(int sectionCount)
		{
			string[] impTextDocs = new string[sectionCount];
			
			for (int i = 0; i < sectionCount; i++)
			{
				impTextDocs[i] = binaryReader.ReadString();
			}
				
			return impTextDocs;
		}
		
		/// <summary>
		/// Reads the properties of a section
		/// </summary>
		public void ReadSectionProperties(Section section)
		{
			// Section properties are an optional colour, an image set and extension records, in
			// that order. ImportedText is loaded here only when there is no linked imported text.
			section.OptBgColour = ReadOptionalColour();
			section.ImageSet = this.ReadImageSet(binaryReader);
			this.ReadExtensionRecords(section.ExtendedData);
			
			// Unpack linked text if it exists
			if (section.ExtendedData.ContainsKey((byte)RANFileFormatBase.SectionExtRecord.LinkedImportedText))
			{
				// Remove the impNotesText which was created from the old format of impTextDocs. We now have linkedText so impTextDocs are defunct!
				section.ExtendedData.Remove((byte)(RANFileFormatBase.SectionExtRecord.ImportedText));
			}
			else
			{
				GetImportedText(section.ExtendedData, section.ImportedNotesText);
			}
			GetScribble(section.ExtendedData, section.Scribble);
		}
		
		/// <summary>
		/// Walks the same per-section layout as ReadSectionProperties but keeps only the plain
		/// string at the start of each ImportedText record. Sections without that record get an
		/// empty string.
		/// </summary>
		public string[] ReadImpTxtFromSectionProperties(int sectionCount)
		{
			string[] impTextDocs = new string[sectionCount];
			
			for (int i = 0; i < sectionCount; i++)
			{
				ReadOptionalColour();
				SkipImageSet(binaryReader);
				ExtRecords eo = new ExtRecords();
				ReadExtensionRecords(eo);
				
				byte[] imptext;
				if (eo.TryGetValue((byte)(RANFileFormatBase.SectionExtRecord.ImportedText), out imptext))
				{
				    MemoryStream ms = new MemoryStream(imptext);
				    BinaryReader br = new BinaryReader(ms);
				    
				    try
				    {
				        impTextDocs[i] = br.ReadString();
				    }
				    finally
				    {
				        br.Close();
				        ms.Dispose();
				    }
				}
				else
				{
					impTextDocs[i] = string.Empty;
				}
			}
			
			return impTextDocs;
		}
		
		/// <summary>
		/// Loads rich text from the file. The stream must be positioned at the start of an ANRichTextStore serialisation as defined in 5.1.2.
		/// </summary>
		/// <param name='richText'>The destination for the rich text</param>
		public void ReadRichText(RichTextStoreBase richText, bool skip = false)
		{
			ReadRichText(this.binaryReader, richText, skip);
		}

		/// <summary>
		/// Loads rich text from the file. The stream must be positioned at the start of an ANRichTextStore serialisation as defined in 5.1.2.
		/// </summary>
		/// <param name='richText'>The destination for the rich text</param>
		public void ReadRichText(BinaryReader br, RichTextStoreBase richText, bool skip = false)
		{
			// Layout: text length, compressed data length, GZip data, a UInt16 marker count, then
			// three Int32 values and an image set per marker. With skip set, the compressed data
			// and the marker image sets are passed over without decoding.
			uint textLength = br.ReadUInt32();
			uint dataLength = br.ReadUInt32();
			
			if (skip)
			{
				br.BaseStream.Seek(dataLength, SeekOrigin.Current);
			}
			else
			{
				byte[] data = br.ReadBytes((int)dataLength);
				using (MemoryStream ms = new MemoryStream(data))
				{
					using (GZipStream gs = new GZipStream(ms, CompressionMode.Decompress))
					{
						richText.LoadFromStream(gs);
					}
				}
			}

			ushort markerCount = br.ReadUInt16();
			
			for (ushort i = 0; i < markerCount; i++)
			{
				int markerLocation = br.ReadInt32();
				int markerChunk = br.ReadInt32();
				int markerOffset = br.ReadInt32();
				ReadImageSet(br, skip);
			}
		}
		
		/// <summary>
		/// Unpacks embedded text (URLs and key words) into rich text format if it exists
		/// </summary>
		public void UnpackLinkedText(Section section)
		{
			// This must run after GetLinkGUIDs for this file. Otherwise the link IDs in the text
			// create fresh links that are not tied to the stored GUIDs.
			ExtRecords eo = section.ExtendedData;
			byte[] linkedText;
			if (eo.TryGetValue((byte)RANFileFormatBase.SectionExtRecord.LinkedNotesText, out linkedText))
			{
				this.ReadLinkedTextData(linkedText, section.NotesText);
				eo.Remove((byte)RANFileFormatBase.SectionExtRecord.LinkedNotesText);
			}
			
			byte[] impLinkedText;
			if (eo.TryGetValue((byte)RANFileFormatBase.SectionExtRecord.LinkedImportedText, out impLinkedText))
			{
				this.ReadLinkedTextData(impLinkedText, section.ImportedNotesText);
				eo.Remove((byte)RANFileFormatBase.SectionExtRecord.LinkedImportedText);
			}
		}
		
		/// <summary>
		/// Loads an image set from the file. The stream must be positioned at the first byte of the image set's serialisation in the file. As defined in 5.1.3.
		/// </summary>
		public ImageSetBase ReadImageSet(BinaryReader br)
		{
			return this.ReadImageSet(br, false);
		}

		/// <summary>
		/// Skips an image set in the file. The stream must be positioned at the first byte of the image set's serialisation in the file. As defined in 5.1.3.
		/// </summary>
		public void SkipImageSet(BinaryReader br)
		{
			this.ReadImageSet(br, true);
		}
		
		public void ReadAudioSegments(Document document, IDictionary<ushort, AudioStore> audioStores)
		{
			// Int64.MinValue makes the other overload read up to the stream's length.
			this.ReadAudioSegments(document, audioStores, Int64.MinValue);
		}

		/// <summary>
		/// Reads the audio segments from a .ran file. The stream must be positioned at the start of the audio segment data as defined in 5.1.4.
		/// </summary>
		public void ReadAudioSegments(Document document, IDictionary<ushort, AudioStore> audioStores, long endPosition)
		{
			bool newFile = true;
			
			// Time unit, position, colour and section index are reset on every call.
			timeUnit = 1000;
			chunkCurTimeInAudioStore = TimeUnit.Zero;
			chunkCurColour = OptionalColour.Default;
			chunkCurSection = 0;

			if (endPosition == Int64.MinValue)
			{
				endPosition = stream.Length;
			}
			
			// A record that starts before endPosition is read to its end, even if it extends past
			// it.
			while (stream.Position < endPosition)
			{
				RANFileFormatBase.ChunkRecord record = (RANFileFormatBase.ChunkRecord)binaryReader.ReadByte();
				switch (record)
				{
				case RANFileFormatBase.ChunkRecord.ChangeAudioStore:
					// An ID not in audioStores throws KeyNotFoundException, so ReadExtAudioStores
					// must have filled the dictionary first.
					chunkCurAudioStore = audioStores [binaryReader.ReadUInt16()];
					chunkCurTimeInAudioStore = TimeUnit.Zero;
					newFile = true;
					break;

				case RANFileFormatBase.ChunkRecord.ChangeColour:
					chunkCurColour = ReadOptionalColour();
					break;
				
				case RANFileFormatBase.ChunkRecord.ChangeTimeUnit:
					timeUnit = binaryReader.ReadUInt32();
					break;

				case RANFileFormatBase.ChunkRecord.InsertSegment:
					ReadAudioSegment(document, newFile);
					newFile = false;
					break;

				case RANFileFormatBase.ChunkRecord.NextSection:
					chunkCurSection++;
					// Sections are added one at a time as NextSection moves past the last one. The
					// document must already hold section 0 before the first segment, because
					// segments go to Sections[chunkCurSection].
					if (chunkCurSection >= document.Sections.Count)
					{
						document.Sections.Add(new Section());
					}
					break;
				
				default:
					// Record types this reader does not know carry a 7-bit length and are skipped,
					// so newer files can add records without breaking this reader.
					int recordLength = Read7BitEncodedInt();
					// Check length is zero or positive
					if (recordLength < 0)
					{
						throw new FileFormatException(Properties.Resources.ErrFileDamaged);
					}

					// Skip to next record
					stream.Seek(recordLength, SeekOrigin.Current);
					break;
				}
			}
		}
		
		/// <summary>
		/// Skips past embedded audio data. The stream must be positioned at the start of the embedded audio.
		/// </summary>
		public void SkipEmbeddedAudio()
		{
			// Skip past embedded data
			long length = binaryReader.ReadInt64();
			
			// Check length is zero or positive
			if (length < 0)
			{
				throw new FileFormatException(Properties.Resources.ErrFileDamaged);
			}

			stream.Seek(length, SeekOrigin.Current);
		}
		
		#region Internal methods
		
		/// <summary>
		/// Reads an extension record structure as defined in section 5.1.1 of the design document
		/// </summary>
		protected byte ReadExtensionRecord(out byte[] data)
		{
			return ReadExtensionRecord(binaryReader, out data);
		}
		
		/// <summary>
		/// Reads an extension record structure as defined in section 5.1.1 of the design document
		/// </summary>
		protected static byte ReadExtensionRecord(BinaryReader reader, out byte[] data)
		{
			// Each record is a type byte, a 7-bit encoded length and that many payload bytes.
			byte type = reader.ReadByte();
			int length = Read7BitEncodedInt(reader);
			
			// Check length is zero or positive
			if (length < 0)
			{
				throw new FileFormatException(Properties.Resources.ErrFileDamaged);
			}
			
			data = reader.ReadBytes(length);
			return type;
		}

		/// <summary>
		/// Skips an extension records structure as defined in section 5.1.1 of the design document.
		/// </summary>
		protected static void SkipExtensionRecord(BinaryReader reader)
		{
			byte type = reader.ReadByte();
			int length = Read7BitEncodedInt(reader);

			// Check length is zero or positive
			if (length < 0)
			{
				throw new FileFormatException(Properties.Resources.ErrFileDamaged);
			}
			
			reader.BaseStream.Seek(length, SeekOrigin.Current);
		}

		/// <summary>
		/// Loads an image set from the file. The stream must be positioned at the first byte of the image set's serialisation in the file. As defined in 5.1.3.
		/// </summary>
		protected ImageSetBase ReadImageSet(BinaryReader br, bool skip)
		{
			ImageSetBase.Format format;
			byte[] rawLowRes = null;
			ImageSetBase.PlatformFormat platformFormat;
			byte[] rawHighRes = null;

			// Low res raw image
			format = (ImageSetBase.Format)br.ReadByte();
			if (format != ImageSetBase.Format.None)
			{
				int length = Read7BitEncodedInt(br);
				
				// Check length is zero or positive
				if (length < 0)
				{
					throw new FileFormatException(Properties.Resources.ErrFileDamaged);
				}

				if (skip)
				{
					br.BaseStream.Seek(length, SeekOrigin.Current);
				}
				else
				{
					rawLowRes = br.ReadBytes(length);
				}
			}

			// Platform high res image
			platformFormat = (ImageSetBase.PlatformFormat)br.ReadByte();
			if (platformFormat != ImageSetBase.PlatformFormat.None)
			{
				int length = Read7BitEncodedInt(br);
				
				// Check length is zero or positive
				if (length < 0)
				{
					throw new FileFormatException(Properties.Resources.ErrFileDamaged);
				}

				if (skip)
				{
					br.BaseStream.Seek(length, SeekOrigin.Current);
				}
				else
				{
					rawHighRes = br.ReadBytes(length);
				}
			}
			
			if (skip)
			{
				return null;
			}
			else if (platformFormat == ImageSetBase.PlatformFormat.PDFDoc)
			{
				int pdfDocIndex, pdfPageIndex;
				this.ReadPDFDocImageData(rawHighRes, out pdfDocIndex, out pdfPageIndex);
				
				// With ReadPDFDocuments false the list is never filled from this file. Any
				// PDF-backed image set then fails this check unless the list still holds documents
				// from an earlier read.
				if (pdfDocIndex < 0 || pdfDocIndex >= PDFDocuments.Count)
				{
					throw new FileFormatException("Invalid PDF document reference");
				}
				
				PDFDocumentBase doc = PDFDocuments[pdfDocIndex];
				return ImageSetBase.Create(format, rawLowRes, doc, pdfPageIndex);
			}
			else
			{
				return ImageSetBase.Create(format, rawLowRes, platformFormat, rawHighRes);
			}
		}
		
		/// <summary>
		/// Reads an external AudioStore, as defined in 5.1.4 of the design doc, into the AudioStores dictionary.
		/// </summary>
		protected void ReadExtAudioStore(Dictionary<ushort, AudioStore> audioStores)
		{
			ushort id = binaryReader.ReadUInt16();
			byte flags = binaryReader.ReadByte();
			
			// flags is matched as a whole byte, so any value other than the two known types is
			// rejected as a newer format.
			switch (flags)
			{
				case (byte)RANFileFormatBase.AudioStoreType.ExternalFile:
					audioStores[id] = this.ReadExtFileAudioStore();
					break;
				
				case (byte)RANFileFormatBase.AudioStoreType.RecoveryEmbedded:
					// Recovery stores are accepted only while RecoveryMode is set; otherwise they
					// are treated as a newer format.
					if (recoveryMode)
					{
						audioStores[id] = this.ReadRecoveryEmbeddedAudioStore();
					}
					else
					{
						throw new FileFormatException(Properties.Resources.ErrFutureFileFormat);
					}
					break;
				
				default:
					// Unknown AudioStore type
					throw new FileFormatException(Properties.Resources.ErrFutureFileFormat);
			}
		}
		
		/// <summary>
		/// Reads an external file AudioStore
		/// </summary>
		protected AudioStore ReadExtFileAudioStore()
		{
			string fullPath = binaryReader.ReadString();
			string relPath = binaryReader.ReadString();
			// An empty relative path is stored as null, which skips both the UNIX conversion and
			// the lookup beside the .ran file.
			if (relPath == string.Empty)
			{
				relPath = null;
			}
			
			ushort year = binaryReader.ReadUInt16();
			uint month = binaryReader.ReadByte();
			uint day = binaryReader.ReadByte();
			ushort time = binaryReader.ReadUInt16();
			// time is seconds since midnight; for example, 45296 gives 12:34:56.
			int hh = time / (60 * 60);
			int mm = (time % (60*60))/(60);
			int ss = time % 60;
			long length = binaryReader.ReadInt64();
			
			// Check length is zero or positive
			if (length < 0)
			{
				throw new FileFormatException(Properties.Resources.ErrFileDamaged);
			}
			
			ExtRecords extData = new ExtRecords();
			ReadExtensionRecords(extData);
			
			DateTime modifiedTime;
			try
			{
				// ArgumentOutOfRangeException derives from ArgumentException, so it has to be
				// caught first. Both mean the stored date is impossible, such as 31 February.
				modifiedTime = new DateTime((int)year, (int)month, (int)day, hh, mm, ss, DateTimeKind.Local);
			}
			catch (ArgumentOutOfRangeException)
			{
				throw new FileFormatException(Properties.Resources.ErrFileDamaged);
			}
			catch(ArgumentException)
			{
				throw new FileFormatException(Properties.Resources.ErrFileDamaged);
			}

			// Paths stored in UNIX form in the extension data take priority; otherwise they are
			// converted from the Windows paths. With no relative path there is no UNIX relative
			// path either.
			string unixFullPath = GetUNIXFullPath(extData);
			string unixRelPath = GetUNIXRelPath(extData);
			if (unixFullPath == null)
			{
				unixFullPath = PlatformUtilsBase.SharedInstance.GetUNIXPathFromWindowsPath(fullPath);
			}
			if (unixRelPath == null && relPath != null)
			{
				unixRelPath = PlatformUtilsBase.SharedInstance.GetUNIXPathFromWindowsPath(relPath);
			}

			ExtFileAudioStore audioStore = new ExtFileAudioStore(fullPath, relPath, unixFullPath, unixRelPath, modifiedTime, length);
			audioStore.ExtendedData.CopyFrom(extData);
			
			// If the relative path combined with the directory of the .ran file points to an existing file,
			// that file is used as the full path of the audio store.
			if (audioStore.RelativePath != null)
			{
				string relPath2 = audioStore.RelativePath;
				
				// Combine relPath2 with fileName
				try
				{
					// When the reader has no file name, GetDirectoryName returns null and
					// Path.Combine throws ArgumentNullException. That is caught as an
					// ArgumentException, so the stored full path is kept, as it is for any other
					// path error.
					string directoryName = Path.GetDirectoryName(fileName);
					directoryName = PlatformUtilsBase.SharedInstance.GetFullPath(Path.Combine(directoryName, relPath2));
					if (File.Exists(directoryName))
					{
						audioStore.FullPath = directoryName;
					}
				}
				catch (ArgumentException) { }
				catch (SecurityException) { }
				catch (NotSupportedException) { }
				catch (PathTooLongException) { }
			}

			// Now see if the ext audio store has a modified date in its ext data.
			DateTime? modifiedTimeUTC = GetUTCModifiedTime(audioStore.ExtendedData);
			if (modifiedTimeUTC.HasValue)
			{
				audioStore.ModifiedTime = modifiedTimeUTC.Value;
			}

			// Get extra stuff from the extension data
			GetAudioStoreExtData(audioStore.ExtendedData, audioStore);
			
			return audioStore;
		}
		
		/// <summary>
		/// Reads an embedded AudioStore
		/// </summary>
		protected EmbeddedAudioStore ReadRecoveryEmbeddedAudioStore()
		{
			AudioFormat format = (AudioFormat)binaryReader.ReadByte();
			string backupFileName = binaryReader.ReadString();
			string dataFileName = binaryReader.ReadString();
			
			AudioFormat backupFormat = (AudioFormat)binaryReader.ReadByte();
			string dataTitle = binaryReader.ReadString();
			string backupTitle = binaryReader.ReadString();
			
			EmbeddedAudioStore audioStore = EmbeddedAudioStore.FromTemporaryFile(dataFileName, backupFileName, format);
			
			if (dataTitle != string.Empty && File.Exists(dataTitle))
			{
				EmbeddedAudioStore backupAudioStore = EmbeddedAudioStore.FromTemporaryFile(backupTitle, dataTitle, backupFormat);
				audioStore.BackupAudioStore = backupAudioStore;
			}
			
			ReadExtensionRecords(audioStore.ExtendedData);
			
			// Get extra stuff from the extension data
			GetAudioStoreExtData(audioStore.ExtendedData, audioStore);
			
			return audioStore;
		}
		
		/// <summary>
		/// Reads an optional colour from the file, as defined by 5.2.4 of the design document
		/// </summary>
		protected OptionalColour ReadOptionalColour()
		{
			byte hasColour = binaryReader.ReadByte();
			// Only 1 means a colour follows. Any other byte means no RGB bytes follow and the
			// default colour is used.
			if (hasColour == 1)
			{
				byte red = binaryReader.ReadByte();
				byte green = binaryReader.ReadByte();
				byte blue = binaryReader.ReadByte();
				return new OptionalColour(Color.FromArgb(red, green, blue));
			}
			else
			{
				return OptionalColour.Default;
			}
		}

		/// <summary>
		/// Reads an audio segment from the file, adding the corresponding chunk to the document
		/// </summary>
		protected void ReadAudioSegment(Document document, bool newFile)
		{
			// The flags indicate whether 8,16,24 or 32-bit values are given
			BinaryReader br = binaryReader;

			int offset = 0, len1, len2, len3;
			// Flag bits are 1 for compact encoding, 2 for offset present, 4 for wide padding
			// length and 8 for wide trim length. The compact form uses a byte or UInt16 for
			// padding and trim and a UInt16 for the region. The full form uses UInt16 or UInt32
			// for padding and trim and a UInt32 for the region. For example, flags 0x05 read
			// padding as UInt16, region as UInt16 and trim as a byte, 5 bytes in all, with no
			// offset.
			byte flags = br.ReadByte();

			// Flag 1 indicates the compact encoding
			if ((flags & 1) != 0)
			{
				// Flag 4 indicates a wider padding length
				if ((flags & 4) == 0)
				{
					len1 = br.ReadByte();
				}
				else
				{
					len1 = br.ReadUInt16();
				}

				len2 = br.ReadUInt16();
				
				// Flag 8 indicates a wider trim length
				if ((flags & 8) == 0)
				{
					len3 = br.ReadByte();
				}
				else
				{
					len3 = br.ReadUInt16();
				}
				
				// Flag 2 indicates that an offset is present
				if ((flags & 2) != 0)
				{
					// In the compact form the offset is 32-bit only for the first segment after a
					// change of audio store, or the first one read in this call. Later segments
					// store a 16-bit offset.
					if (newFile)
					{
						offset = br.ReadInt32();
					}
					else
					{
						offset = br.ReadInt16();
					}
				}
			}
			else
			{
				// Flag 4 indicates a wider padding length
				if ((flags & 4) == 0)
				{
					len1 = br.ReadUInt16();
				}
				else
				{
					len1 = (int)br.ReadUInt32();
				}
				
				len2 = (int)br.ReadUInt32();

				// Flag 8 indicates a wider trim length
				if ((flags & 8) == 0)
				{
					len3 = br.ReadUInt16();
				}
				else
				{
					len3 = (int)br.ReadUInt32();
				}

				// Flag 2 indicates that an offset is present
				if ((flags & 2) != 0)
				{
					offset = br.ReadInt32();
				}
			}
			
			// The offset is signed and is added to where the previous segment in the same audio
			// store ended, so zero means the segments are contiguous and a negative value steps
			// back. Only ChangeAudioStore resets the position to zero. For example, with timeUnit
			// 1000, if the previous segment ended at 10 s and the offset is 500, this segment
			// starts at 10.5 s.
			chunkCurTimeInAudioStore += TimeUnit.FromSecondsFraction(offset, timeUnit);
			
			// Padding, region and trim lengths are all in the current time unit, and the audio
			// segment reference spans their sum. For example, 200 + 3000 + 100 units at 1000 per
			// second cover 3.3 s of the store.
			TimeUnit paddingLength = TimeUnit.FromSecondsFraction(len1, timeUnit);
			TimeUnit regionLength = TimeUnit.FromSecondsFraction(len2, timeUnit);
			TimeUnit trimLength = TimeUnit.FromSecondsFraction(len3, timeUnit);
			
			// Add the audio segment to the document
			AudioSegmentRef audioSegmentRef = new AudioSegmentRef(chunkCurAudioStore, chunkCurTimeInAudioStore, paddingLength + regionLength + trimLength);
			Chunk chunk = new Chunk(audioSegmentRef, TimeUnit.FromSecondsFraction(len1, timeUnit), TimeUnit.FromSecondsFraction(len2, timeUnit), TimeUnit.FromSecondsFraction(len3, timeUnit));
			chunk.OptColour = chunkCurColour;
			// Advancing by the chunk's total length makes the next segment's offset relative to
			// where this one ends.
			chunkCurTimeInAudioStore += chunk.TotalLength;
			document.Sections[chunkCurSection].Chunks.Add(chunk);
			
			// Read chunk markers and extension data
			ReadMarkers(chunk);
			ReadExtensionRecords(chunk.ExtendedData);

			// Load flags from extended data
			byte[] data;
			// Each interpreted record is removed, so chunk.ExtendedData keeps only records without
			// a matching chunk property.
			if (chunk.ExtendedData.TryGetValue((byte)RANFileFormatBase.ChunkExtRecord.Flags, out data))
			{
				MemoryStream ms = new MemoryStream(data);
				BinaryReader reader = new BinaryReader(ms);
				chunk.Flags = (AudioNote.Model.Chunk.ChunkFlags)Read7BitEncodedInt(reader);
				
				// Don't leave the value in the extension data
				chunk.ExtendedData.Remove((byte)RANFileFormatBase.ChunkExtRecord.Flags);
			}
			
			// Load speaker ID from extended data
			if (chunk.ExtendedData.TryGetValue((byte)RANFileFormatBase.ChunkExtRecord.SpeakerID, out data))
			{
				// Only the first byte of the payload is used; an empty payload throws
				// IndexOutOfRangeException.
				chunk.SpeakerID = data[0];
				chunk.ExtendedData.Remove((byte)RANFileFormatBase.ChunkExtRecord.SpeakerID);
			}
			
			// Load record offset
			if (chunk.ExtendedData.TryGetValue((byte)RANFileFormatBase.ChunkExtRecord.RecordDateTimeOffset, out data))
			{
				// The payload must hold at least 4 bytes. The value is taken as a raw TimeUnit
				// rather than scaled by timeUnit.
				chunk.RecordDateTimeOffset = TimeUnit.FromRawValue((int)BitConverter.ToUInt32(data, 0));
				chunk.ExtendedData.Remove((byte)RANFileFormatBase.ChunkExtRecord.RecordDateTimeOffset);
			}
			
			// Load link guid
			if (chunk.ExtendedData.TryGetValue((byte)RANFileFormatBase.ChunkExtRecord.ContentLinkID, out data))
			{
				int linkID = this.Decode7BitEncodedInt(data);
				chunk.Link = this.GetContentLinkByID(linkID);
				chunk.ExtendedData.Remove((byte)RANFileFormatBase.ChunkExtRecord.ContentLinkID);
			}
		}
		
		/// <summary>
		/// Loads a colour key. The stream must be positioned at the start of the colour key
		/// </summary>
		protected void ReadColourKey(BinaryReader br, ColourKey colourKey)
		{
			colourKey.Name = br.ReadString();
			
			// The three lists are stored in this order: chunk colours, section background colours,
			// text colours.
			ObservableList<ColourKeyEntry>[] parts = new ObservableList<ColourKeyEntry>[] { colourKey.ChunkColours, colourKey.SectionBGColours, colourKey.TextColours };
			
			foreach (var partList in parts)
			{
				int colourCount = Read7BitEncodedInt(br);
				ColourKeyEntry[] entries = new ColourKeyEntry[colourCount];
				
				// Load colours into the list
				for (int i = 0; i < colourCount; i++)
				{
					byte red = br.ReadByte();
					byte green = br.ReadByte();
					byte blue = br.ReadByte();
					string label = br.ReadString();
					Color colour = Color.FromArgb(red, green, blue);
					entries[i] = new ColourKeyEntry(colour, label);
				}
				
				// The list is replaced only after all its entries are read, so a read error leaves
				// its previous contents.
				partList.Clear();
				partList.AddRange(entries);
			}
		}
		
		/// <summary>Loads export history into transcriptionExportHistory</summary>
		protected void ReadTranscriptionExportHistory(BinaryReader br, List<TranscriptionExport> transcriptionExportHistory)
		{
			int entries = Read7BitEncodedInt(br);
			for (int i = 0; i < entries; i++)
			{
				TranscriptionExport newExport = new TranscriptionExport();
				newExport.ExportDate = DateTime.FromBinary(br.ReadInt64());
				newExport.ExportFilename = br.ReadString();
				newExport.Checksum = br.ReadUInt32();
				// Enum.Parse on a numeric string also accepts values the enum does not define, so
				// unknown service or export types come through as plain numbers.
				newExport.ExportedTo = (TranscriptionExport.transcriptionService)Enum.Parse(typeof(TranscriptionExport.transcriptionService), br.ReadInt32().ToString());
				newExport.ExportType = (TranscriptionExport.exportType)Enum.Parse(typeof(TranscriptionExport.exportType), br.ReadInt32().ToString());
				string ImportedTranscription = br.ReadString();
				// The literal string "null" marks an export with no imported transcription.
				if (ImportedTranscription == "null")
				{
					newExport.ImportedTranscription = null;
				}
				else
				{
					newExport.ImportedTranscription = ImportedTranscription;
				}
				int numberOfSections = Read7BitEncodedInt(br);
				for (int j = 0; j < numberOfSections; j++)
				{
					TranscriptionExportSection section = new TranscriptionExportSection();
					section.SectionIndex = br.ReadInt32();
					byte red = br.ReadByte();
					byte green = br.ReadByte();
					byte blue = br.ReadByte();
					section.SectionColour = Color.FromArgb(red, green, blue);
					section.StartTime = TimeUnit.FromMilliseconds(br.ReadInt32());
					section.EndTime = TimeUnit.FromMilliseconds(br.ReadInt32());
					newExport.Sections.Add(section);
				}
				transcriptionExportHistory.Add(newExport);
			}
		}

		/// <summary>
		/// Loads chunk markers into the specified chunk. The stream must be positioned at the start of the chunk markers.
		/// </summary>
		protected void ReadMarkers(Chunk chunk)
		{
			// The count is one byte, so at most 255 markers are stored per chunk.
			byte length = binaryReader.ReadByte();
			for (int i = 0; i < length; i++)
			{
				chunk.Markers.Add(ReadMarker());
			}
		}
		
		/// <summary>
		/// Reads a marker. The stream must be positioned at the start of the marker.
		/// </summary>
		protected Marker ReadMarker()
		{
			// The offset is a raw TimeUnit value, not scaled by the current time unit.
			TimeUnit offset = TimeUnit.FromRawValue(this.Read7BitEncodedInt());
			byte red = binaryReader.ReadByte();
			byte green = binaryReader.ReadByte();
			byte blue = binaryReader.ReadByte();
			
			Marker marker = new Marker(Color.FromArgb(red, green, blue), offset);
			ReadExtensionRecords(marker.ExtendedData);

			return marker;
		}
		
		protected void GetPaneLayout(PaneLayout layout, ExtRecords extData)
		{
			layout.Clear();

			byte[] data;

			// Read the existing layout
			if (extData.TryGetValue((byte)RANFileFormatBase.MetaExtRecord.PaneLayout, out data))
			{
				// It must be cleared from the extended data, because the metadata property values are preserved
				extData.Remove((byte)RANFileFormatBase.MetaExtRecord.PaneLayout);
				
				MemoryStream ms = new MemoryStream(data);
				BinaryReader reader = new BinaryReader(ms);
				
				// Read width
				layout.TotalWidth = Read7BitEncodedInt(reader);

				// Read view options
				layout.ViewOptions = (AudioNote.Model.PaneLayout.ViewOptionFlags)reader.ReadByte();
				
				// Read layout
				while (ms.Position < ms.Length)
				{
					int id = Read7BitEncodedInt(reader);
					int width = Read7BitEncodedInt(reader);
					layout [id] = width;
				}
			}
		}
		
		protected void GetAudioGain(Metadata metadata, ExtRecords extData)
		{
			// 1 is kept when the record is absent.
			metadata.AudioGain = 1;
			
			byte[] data;
			
			// Read the existing audio gain
			if (extData.TryGetValue((byte)RANFileFormatBase.MetaExtRecord.AudioGain, out data))
			{
				// It must be cleared from the extended data, because the metadata property values are preserved
				extData.Remove((byte)RANFileFormatBase.MetaExtRecord.AudioGain);
				
				MemoryStream ms = new MemoryStream(data);
				BinaryReader reader = new BinaryReader(ms);
				
				// Read gain
				metadata.AudioGain = reader.ReadSingle();
			}
		}

		protected void GetAutoVolumeGain(Metadata metadata, ExtRecords extData)
		{
			metadata.AutoVolumeGain = 1;

			byte[] data;

			// Read the existing auto volume gain
			if (extData.TryGetValue((byte)RANFileFormatBase.MetaExtRecord.AutoVolumeGain, out data))
			{
				// It must be cleared from the extended data, because the metadata property values are preserved
				extData.Remove((byte)RANFileFormatBase.MetaExtRecord.AutoVolumeGain);

				MemoryStream ms = new MemoryStream(data);
				BinaryReader reader = new BinaryReader(ms);

				// Read gain
				metadata.AutoVolumeGain = reader.ReadSingle();
			}
		}
		
		protected void GetPlaybackSpeed(Metadata metadata, ExtRecords extData)
		{
			metadata.PlaybackSpeed = 1;
			
			byte[] data;
			
			// Read the existing playback speed
			if (extData.TryGetValue((byte)RANFileFormatBase.MetaExtRecord.PlaybackSpeed, out data))
			{
				// It must be cleared from the extended data, because the metadata property values are preserved
				extData.Remove((byte)RANFileFormatBase.MetaExtRecord.PlaybackSpeed);
				
				MemoryStream ms = new MemoryStream(data);
				BinaryReader reader = new BinaryReader(ms);
				
				// Read speed
				metadata.PlaybackSpeed = reader.ReadSingle();
			}
		}
		
		protected DateTime? GetUTCModifiedTime(ExtRecords extData)
		{
			byte[] data;
			
			// Read the UTC modified time
			if (extData.TryGetValue((byte)RANFileFormatBase.ExtAudioExtRecord.UTCModifiedTime, out data))
			{
				// It must be cleared from the extended data, because the extension data is preserved
				extData.Remove((byte)RANFileFormatBase.ExtAudioExtRecord.UTCModifiedTime);
				
				MemoryStream ms = new MemoryStream(data);
				BinaryReader reader = new BinaryReader(ms);
				
				// Read the UTC date time
				ushort year = reader.ReadUInt16();
				byte month = reader.ReadByte();
				byte day = reader.ReadByte();
				// Seconds since midnight; for example, 3725 gives 01:02:05.
				TimeSpan timeOfDay = TimeSpan.FromSeconds(reader.ReadUInt16());
				DateTime modifiedTimeUTC;
				
				try
				{
					modifiedTimeUTC = new DateTime(year, month, day, timeOfDay.Hours, timeOfDay.Minutes, timeOfDay.Seconds, DateTimeKind.Utc);
				}
				catch(ArgumentOutOfRangeException)
				{
					throw new FileFormatException(Properties.Resources.ErrFileDamaged);
				}
				catch(ArgumentException)
				{
					throw new FileFormatException(Properties.Resources.ErrFileDamaged);
				}
				
				return modifiedTimeUTC;
			}
			else
			{
				return null;
			}
		}
		
		protected string GetUNIXFullPath(ExtRecords extData)
		{
			byte[] data;
			if (extData.TryGetValue((byte)RANFileFormatBase.ExtAudioExtRecord.UNIXFullPath, out data))
			{
				// These records are read but left in extData, so they are copied into the audio
				// store's extension data.
				return System.Text.Encoding.UTF8.GetString(data);
			}
			else
			{
				return null;
			}
		}
		
		protected string GetUNIXRelPath(ExtRecords extData)
		{
			byte[] data;
			if (extData.TryGetValue((byte)RANFileFormatBase.ExtAudioExtRecord.UNIXRelPath, out data))
			{
				return System.Text.Encoding.UTF8.GetString(data);
			}
			else
			{
				return null;
			}
		}
		
		protected void GetImportedText(ExtRecords extData, RichTextStoreBase textStore)
		{
			byte[] impTextData;
			if (extData.TryGetValue((byte)RANFileFormatBase.SectionExtRecord.ImportedText, out impTextData))
			{
				// Remove the data from the section's extension records
				extData.Remove ((byte)RANFileFormatBase.SectionExtRecord.ImportedText);

				using (MemoryStream ms = new MemoryStream(impTextData))
				{
					using (BinaryReader br = new BinaryReader(ms))
					{
						// An ImportedText record holds a plain string before the rich text. That
						// string is what ReadImpTxtFromSectionProperties returns, and it is
						// skipped here.
						br.ReadString();
						this.ReadRichText(br, textStore);
					}
				}
			}
		}

		protected void GetScribble(ExtRecords extData, Scribble scribble)
		{
			byte[] imageData;
			if (extData.TryGetValue((byte)RANFileFormatBase.SectionExtRecord.Scribble, out imageData))
			{
				// Remove the data from the section's extension records
				extData.Remove((byte)RANFileFormatBase.SectionExtRecord.Scribble);
				
				using (MemoryStream ms = new MemoryStream(imageData))
				{
					using (BinaryReader br = new BinaryReader(ms))
					{
						Size s = scribble.Size;
						s.Width = Read7BitEncodedInt(br);
						s.Height = Read7BitEncodedInt(br);
						scribble.Size = s;
						
						int x = Read7BitEncodedInt(br);
						int y = Read7BitEncodedInt(br);
						int w = Read7BitEncodedInt(br);
						int h = Read7BitEncodedInt(br);
						scribble.SlideBounds = new Rectangle(x, y, w, h);

						int pathCount = Read7BitEncodedInt(br);
						for (int i = 0; i < pathCount; i++)
						{
							AttributedPath path = new AttributedPath();
							ReadAttributedPath(br, path);
							scribble.AddPath(path);
						}
						pathCount = Read7BitEncodedInt(br);
						for (int i = 0; i < pathCount; i++)
						{
							AttributedPath path = new AttributedPath();
							ReadAttributedPath(br, path);
							scribble.AddPin(path);
						}
					}
				}
				
				// Called only after the paths and pins have been added, because their extension
				// records refer to them by index.
				this.ReadScribbleExtRecords(extData, scribble);
			}
		}
		
		protected void ReadScribbleExtRecords(ExtRecords extData, Scribble scribble)
		{
			byte[] scribbleExtRecData;
			if (extData.TryGetValue((byte)RANFileFormatBase.SectionExtRecord.ScribbleExtRecord, out scribbleExtRecData))
			{
				// Remove the data from the section's extension records
				extData.Remove((byte)RANFileFormatBase.SectionExtRecord.ScribbleExtRecord);
				
				using (MemoryStream ms = new MemoryStream(scribbleExtRecData))
				{
					using (BinaryReader br = new BinaryReader(ms))
					{
						ReadExtensionRecords(br, scribble.ExtendedData);
						this.ReadAttributedPathExtRecords(scribble);
					}
				}
			}
		}
		
		private void ReadAttributedPathExtRecords(Scribble scribble)
		{
			byte[] pathExtRecData;
			if (scribble.ExtendedData.TryGetValue((byte)RANFileFormatBase.ScribbleExtRecord.AttributedPathExtRecords, out pathExtRecData))
			{
				// Remove the data from the scribble's extension records
				scribble.ExtendedData.Remove((byte)RANFileFormatBase.ScribbleExtRecord.AttributedPathExtRecords);

				using (MemoryStream ms = new MemoryStream(pathExtRecData))
				{
					using (BinaryReader br = new BinaryReader(ms))
					{
						foreach (var list in new IList<AttributedPath>[] { scribble.Paths, scribble.Pins })
						{
							int pathCount = Read7BitEncodedInt(br);
							for (int i = 0; i < pathCount; i++)
							{
								// Path extension records are matched to Paths and then Pins by
								// position. A count larger than the list read earlier throws.
								var path = list[i];
								ReadExtensionRecords(br, path.ExtendedData);
									
								byte pathLinkType = (byte)RANFileFormatBase.AttributedPathExtRecord.ContentLinkID;
								byte[] data;
								if (path.ExtendedData.TryGetValue(pathLinkType, out data))
								{
									int linkID = this.Decode7BitEncodedInt(data);
									path.Link = this.GetContentLinkByID(linkID);
									path.ExtendedData.Remove(pathLinkType);
								}
							}
						}
					}
				}
			}
		}

		protected void ReadAttributedPath(BinaryReader br, AttributedPath path)
		{
			path.DrawingInstrument = ReadDrawableScribbleInstrument(br);
			
			int ptCount = Read7BitEncodedInt(br);
			for (int i = 0; i < ptCount; i++)
			{
				var x = br.ReadSingle();
				var y = br.ReadSingle();
				path.ControlPoints.Add(new PointF(x, y));
			}
			
			if (br.ReadBoolean())
			{
				path.Finish();
			}
		}
		
		protected DrawableScribbleInstrument ReadDrawableScribbleInstrument(BinaryReader br)
		{
			byte instrumentType = br.ReadByte();
			DrawableScribbleInstrument instrument;
			switch ((AttributedPath.InstrumentTypes)instrumentType)
			{
				case AttributedPath.InstrumentTypes.Highlighter:
					instrument = new HighlighterScribbleInstrument();
					break;
				case AttributedPath.InstrumentTypes.Pin:
					// Only a pin carries a text string, stored before the size and colour.
					instrument = new PinScribbleInstrument() { Text = br.ReadString() };
					break;
				default:
					// Unknown instrument types are read as a pen.
					instrument = new PenScribbleInstrument();
					break;
			}
			
			instrument.Size = br.ReadSingle();
			// The colour is a packed ARGB Int32 with alpha in the top byte.
			instrument.Colour = Color.FromArgb(br.ReadInt32());
			return instrument;
		}
		
		protected void GetColourKey(Metadata metadata, ExtRecords extData)
		{
			byte[] extCkeyData;
			if (extData.TryGetValue((byte)RANFileFormatBase.MetaExtRecord.ColourKeys, out extCkeyData))
			{
				// Remove the data from the metadata's extension records
				ColourKey colourKey = new ColourKey();
				extData.Remove((byte)RANFileFormatBase.MetaExtRecord.ColourKeys);
				
				using (MemoryStream ms = new MemoryStream(extCkeyData))
				{
					using (BinaryReader br = new BinaryReader(ms))
					{
						this.ReadColourKey(br, colourKey);

						// Read saved keys
						int count = Read7BitEncodedInt(br);
						ColourKey tempKey = new ColourKey();
						for (int i = 0; i < count; i++)
						{
							this.ReadColourKey(br, tempKey);
						}
					}
				}
				
				metadata.ColourKey = colourKey;
			}
		}
		
		protected void GetLinkGUIDs(ExtRecords extData)
		{
			// Cleared so that IDs cannot resolve to links from a previous read.
			this.contentLinks.Clear();
			
			byte[] linkData;
			if (extData.TryGetValue((byte)RANFileFormatBase.MetaExtRecord.ContentLinkGUIDs, out linkData))
			{
				extData.Remove((byte)RANFileFormatBase.MetaExtRecord.ContentLinkGUIDs);
				
				byte[] guid = new byte[16];
				int index = 0;
				
				// Ignore a partial guid if any at the end
				for (int i = 0; i <= (linkData.Length-16); i += 16)
				{
					Array.Copy(linkData, i, guid, 0, 16);
					Guid storedGuid = new Guid(guid);
					contentLinks[index++] = AudioNote.Model.ContentLink.GetLinkWithID(storedGuid);
				}
			}
		}
		
		protected void GetPlaybackEffects(Metadata md, ExtRecords extData)
		{
			byte[] data;
			
			// Read the existing playback effects
			if (extData.TryGetValue((byte)RANFileFormatBase.MetaExtRecord.PlaybackEffects, out data))
			{
				// Extract playback effects
				extData.Remove((byte)RANFileFormatBase.MetaExtRecord.PlaybackEffects);

				MemoryStream ms = null;
				BinaryReader reader = null;
				
				try
				{
					ms = new MemoryStream(data);
					reader = new BinaryReader(ms);
					md.EnabledPlaybackEffects = (PlaybackFlags)Read7BitEncodedInt(reader);
				}
				finally
				{
					if (reader != null) reader.Close();
					if (ms != null) ms.Dispose();
				}
			}
			
			// Ensure file version gets corrected
			if (readAppVersion != null && readAppVersion.Major < 4)
			{
				md.EnabledPlaybackEffects = md.EnabledPlaybackEffects | AudioNote.Model.PlaybackFlags.GainNormalisation;
			}
		}

		protected void GetVoiceEffect(Metadata md, ExtRecords extData)
		{
			byte[] data;
			
			// Read the existing voice effect
			if (extData.TryGetValue((byte)RANFileFormatBase.MetaExtRecord.VoiceEffect, out data))
			{
				// Extract voice effect
				extData.Remove((byte)RANFileFormatBase.MetaExtRecord.VoiceEffect);

				md.VoiceEffect = DeserializeInt(data);
			}
		}

		protected void GetPDFDocuments(ExtRecords extData)
		{
			if (this.ReadPDFDocuments)
			{
				this.PDFDocuments.Clear();

				if (!extData.ContainsKey((byte)RANFileFormatBase.MetaExtRecord.PDFDocuments))
				{
					// No PDFs to read
					return;
				}
				
				byte[] pdfData = extData[(byte)RANFileFormatBase.MetaExtRecord.PDFDocuments];
				
				using (MemoryStream ms = new MemoryStream(pdfData, false))
				{
					using (BinaryReader br = new BinaryReader(ms))
					{
						while (ms.Position < ms.Length)
						{
							// Read length of PDF data
							int dataLen = br.ReadInt32();
							
							// Create a memory stream for the PDF data
							int ofs = (int)ms.Position;
							// This stream wraps pdfData at the current offset, and the outer
							// stream is then moved past the same number of bytes. Each entry is an
							// Int32 length followed by that many bytes of PDF data. A document's
							// index in PDFDocuments is its order in this record.
							using (MemoryStream pdfMs = new MemoryStream(pdfData, ofs, dataLen))
							{
								// Create new PDF document
								PDFDocumentBase doc = PDFDocumentBase.Create(pdfMs);
								
								this.PDFDocuments.Add(doc);
							}
							ms.Seek(dataLen, SeekOrigin.Current);
						}
					}
				}
			}
			
			// The record is removed even when ReadPDFDocuments is false, so the PDF bytes are not
			// left in the extension data.
			extData.Remove((byte)RANFileFormatBase.MetaExtRecord.PDFDocuments);
		}

		/// <summary>
		/// Gets the transcription export history from the exnteded data and deserialises it into TranscriptionExport objects
		/// </summary>
		protected void GetTranscriptionExportHistory(Metadata metadata, ExtRecords extData)
		{
			byte[] data;
			if (extData.TryGetValue((byte)RANFileFormatBase.MetaExtRecord.TranscriptionExportHistory, out data))
			{
				List<TranscriptionExport> exportHistoryList = new List<TranscriptionExport>();
				extData.Remove((byte)RANFileFormatBase.MetaExtRecord.TranscriptionExportHistory);
				using (MemoryStream ms = new MemoryStream(data))
				{
					using (BinaryReader br = new BinaryReader(ms))
					{
						this.ReadTranscriptionExportHistory(br, exportHistoryList);
					}
				}
				metadata.TranscriptionExportHistory = exportHistoryList;
			}
		}
		
		protected int DeserializeInt(byte[] data)
		{
			int val = 0;
			// Null yields 0. Otherwise the payload must hold at least 4 bytes or ReadInt32 throws
			// EndOfStreamException.
			if (data != null)
			{
				using (MemoryStream ms = new MemoryStream(data))
				{
					using (BinaryReader br = new BinaryReader(ms))
					{
						val = br.ReadInt32();
					}
				}
			}
			
			return val;
		}
		
		/// <summary>
		/// Deserialise a DateTime from a (now obsolete) 9 byte structure
		/// </summary>
		/// <param name="dateTimeData">Date time structure to deserialise</param>
		protected DateTime? DeserializeDateTime(byte[] dateTimeData)
		{
			DateTime? dateTime = null;
			
			// Any length other than 9 bytes yields null rather than an error. Impossible field
			// values throw from the DateTime constructor.
			if (dateTimeData != null && dateTimeData.Length == dateTimeSerializeSize)
			{
				byte[] yearData = new byte[2];
				yearData[0] = dateTimeData[0];
				yearData[1] = dateTimeData[1];

				int year = BitConverter.ToUInt16(yearData, 0);
				int month = dateTimeData[2];
				int day = dateTimeData[3];
				int hour = dateTimeData[4];
				int minute = dateTimeData[5];
				int second = dateTimeData[6];
				
				byte[] millisecondData = new byte[2];
				millisecondData[0] = dateTimeData[7];
				millisecondData[1] = dateTimeData[8];
				int millisecond = BitConverter.ToUInt16(millisecondData, 0);

				dateTime = new DateTime(year, month, day, hour, minute, second, millisecond);
			}
			
			return dateTime;
		}
		
		/// <summary>Deserialise the header of an MFCC structure</summary>
		/// <param name="mfccHeaderData">Header data. This must be MFCCHeaderLength bytes</param>
		/// <returns>An MFCC structure minus MFCC data deserialised from mfccHeaderData</returns>
		protected MFCC DeserializeMFCCHeader(byte[] mfccHeaderData)
		{
			if (mfccHeaderData == null)
			{
				return null;
			}
			
			MFCCInfo info = new MFCCInfo();
			DateTime? recordDateTime = null;
			DateTime? timecodeReference = null;
			int checksum = 0;

			int infoSize = MFCC.MFCCInfoSize;
			
			// A header of the wrong length still produces an MFCC, with default info and no dates.
			if (mfccHeaderData != null && mfccHeaderData.Length == MFCCHeaderLength)
			{
				int index = 0;
				
				// Framesperhour/weighingconstant
				{
					info.FramesPerHour = BitConverter.ToInt32(mfccHeaderData, index);
					if (info.FramesPerHour == 224999)
					{
						info.FramesPerHour = 112500;
					}

					index += sizeof(Int32);
				}

				// Bytes per frame
				info.BytesPerFrame = BitConverter.ToInt32(mfccHeaderData, index);
				index += sizeof(Int32);

				// Encoding scheme
				info.EncodingScheme = BitConverter.ToInt32(mfccHeaderData, index);
				index += sizeof(Int32);

				// Record date time
				{
					byte[] serializedDateTime = new byte[dateTimeSerializeSize];
					Array.Copy(mfccHeaderData, infoSize, serializedDateTime, 0, dateTimeSerializeSize);
					recordDateTime = this.DeserializeDateTime(serializedDateTime);
					
					// A null date time was stored as 0AD, which some platforms read back as a defined date
					if (recordDateTime == DateTime.MinValue)
					{
						recordDateTime = null;
					}
					
					index += dateTimeSerializeSize;
				}
				
				// Timecode reference
				{
					byte[] serializedDateTime = new byte[dateTimeSerializeSize];
					Array.Copy(mfccHeaderData, infoSize + dateTimeSerializeSize, serializedDateTime, 0, dateTimeSerializeSize);
					timecodeReference = this.DeserializeDateTime(serializedDateTime);
					
					if (timecodeReference == DateTime.MinValue)
					{
						timecodeReference = null;
					}

					index += dateTimeSerializeSize;
				}

				// Checksum
				checksum = (int)BitConverter.ToUInt32(mfccHeaderData, index);
				index += 4;
			}
			
			return new MFCC(info, recordDateTime, timecodeReference, MFCC.CaptureVersion);
		}
		
		private int MFCCHeaderLength
		{
			get
			{
				// The info block, then two 9-byte date-times and a 4-byte checksum.
				return MFCC.MFCCInfoSize + dateTimeSerializeSize * 2 + 4;
			}
		}
		
		protected void GetRecordTime(ExtRecords extData, AudioStore audioStore)
		{
			if (audioStore == null || extData == null)
			{
				return;
			}
			
			// Get record date
			byte recordDateTimeExt = (byte)RANFileFormatBase.AudioExtRecord.UTCRecordingTime;
			byte[] recordDateTimeData;
			if (extData.TryGetValue(recordDateTimeExt, out recordDateTimeData))
			{
				// Do not leave in extended data!
				extData.Remove(recordDateTimeExt);
				
				// Decode
				try
				{
					// Any decoding failure is logged and reported as a damaged file.
					audioStore.RecordDateTime = this.DeserializeDateTime(recordDateTimeData);
				}
				catch (Exception e)
				{
					AudioNote.Util.Log.SharedInstance.LogException(AudioNote.Util.Log.Severity.ERROR, e, "Couldn't read record time from AudioStore extension records");
					throw new FileFormatException(AudioNote.Properties.Resources.ErrFileDamaged);
				}
			}
		}

		protected void GetMFCCData(ExtRecords extData, AudioStore audioStore)
		{
			if (audioStore == null)
			{
				return;
			}
			if (extData == null)
			{
				return;
			}
			
			byte mfccExt = (byte)RANFileFormatBase.AudioExtRecord.MFCCData;
			byte mfccHeaderExt = (byte)RANFileFormatBase.AudioExtRecord.MFCCInfo;
			byte[] mfccHeaderData, mfccData;

			// MFCC data is taken only when both the header and the data records are present. If
			// only one exists, it stays in extData.
			if (extData.TryGetValue(mfccHeaderExt, out mfccHeaderData) && extData.TryGetValue(mfccExt, out mfccData))
			{
				extData.Remove(mfccExt);
				extData.Remove(mfccHeaderExt);
				
				try
				{
					MFCC mfcc = this.DeserializeMFCCHeader(mfccHeaderData);
					mfcc.SetMFCCData(mfccData);
					audioStore.MFCC = mfcc;
				}
				catch (Exception e)
				{
					AudioNote.Util.Log.SharedInstance.LogException(AudioNote.Util.Log.Severity.ERROR, e, "Couldn't read MFCC data from AudioStore extension records");
					throw new FileFormatException(AudioNote.Properties.Resources.ErrFileDamaged);
				}
			}
		}

		/// <summary>
		/// Reads image data point to by a PDFDocRef by an image set
		/// </summary>
		protected void ReadPDFDocImageData(byte[] imageData, out int pdfDocIndex, out int pdfPageIndex)
		{
			using (MemoryStream ms = new MemoryStream(imageData, false))
			{
				using (BinaryReader br = new BinaryReader(ms))
				{
					pdfDocIndex = br.ReadInt32();
					pdfPageIndex = br.ReadInt32();
				}
			}
		}
		
		/// <summary>
		/// Reads embedded text data from the loaded file
		/// </summary>
		protected void ReadLinkedTextData(byte[] data, RichTextStoreBase destination)
		{
			MemoryStream ms1 = null;
			BinaryReader reader = null;
			
			try
			{
				ms1 = new MemoryStream(data);
				reader = new BinaryReader(ms1);
				RANFileFormatBase.LinkedTextFormat format = (RANFileFormatBase.LinkedTextFormat)reader.ReadByte();
				uint compLength = reader.ReadUInt32();
				// ms covers the compressed text in place, and ms1 is then moved past it so that
				// reader continues with the fields after it. The layout is: format byte, UInt32
				// compressed length, GZip data, a 7-bit text length (CharacterRanges only), a
				// 7-bit reference count, start/end/ID triples, then an optional string up to the
				// end of the record.
				MemoryStream ms = new MemoryStream(data, (int)ms1.Position, (int)compLength);
				ms1.Seek(compLength, SeekOrigin.Current);
				
				int textPosLen = 0;
				if (format == RANFileFormatBase.LinkedTextFormat.CharacterRanges)
				{
					textPosLen = Read7BitEncodedInt(reader);
				}
				
				int count = Read7BitEncodedInt(reader);
				Tuple<int, int, int> [] refs = new Tuple<int, int, int>[count];
				
				for (int i = 0; i < count; i++)
				{
					int startRef = Read7BitEncodedInt(reader);
					int endRef = Read7BitEncodedInt(reader);
					int idRef = Read7BitEncodedInt(reader);
					refs [i] = new Tuple<int, int, int>(startRef, endRef, idRef);
				}
				
				string richTextString = null;
				if (ms1.Position < ms1.Length)
				{
					richTextString = reader.ReadString();
				}

				using (GZipStream gs = new GZipStream(ms, CompressionMode.Decompress))
				{
					if (format == RANFileFormatBase.LinkedTextFormat.CharacterRanges)
					{
						destination.LoadFromStream(gs);
						destination.Attributes.SetLength(textPosLen);
					
						// Apply link references to the string
						for (int i = 0; i < count; i++)
						{
							int startRef = refs [i].Item1;
							int endRef = refs [i].Item2;
							int idRef = refs [i].Item3;
							// For CharacterRanges the references are character positions. For
							// example, start 5 and end 12 give a range at 5 with length 7.
							AudioNote.Util.Range range = new AudioNote.Util.Range(startRef, endRef - startRef);
							ContentLink url = this.GetContentLinkByID(idRef);
							destination.Attributes.SetAttributeForRange(range, url);
						}
					}
					else if (format == RANFileFormatBase.LinkedTextFormat.Anchored)
					{
						// Read rich text according to the rich text format of the app version that the file was written with
						AttributedTextIOBase textIO = AttributedTextIOBase.Create();
						textIO.Read(destination, gs, richTextString);
						
						// Apply link references to the string using the offsets determined by the IO class
						for (int i = 0; i < count; i++)
						{
							int startRef = refs [i].Item1;
							int endRef = refs [i].Item2;
							int idRef = refs [i].Item3;
							// For Anchored the references are anchor numbers, which textIO maps to
							// character positions in the text just loaded.
							int startLoc = textIO.GetPositionOfAnchor(destination, startRef);
							int endLoc = textIO.GetPositionOfAnchor(destination, endRef);
							AudioNote.Util.Range range = new AudioNote.Util.Range(startLoc, endLoc - startLoc);
							ContentLink url = this.GetContentLinkByID(idRef);
							destination.Attributes.SetAttributeForRange(range, url);
						}
					}
					else
					{
						throw new FileFormatException(Properties.Resources.ErrFileDamaged);
					}
				}
			}
			finally
			{
				reader.Dispose();
				ms1.Dispose();
			}
		}
		
		/// <summary>
		/// Gets the content link with the specified ID, creating it if it does not exist yet
		/// </summary>
		protected ContentLink GetContentLinkByID(int id)
		{
			ContentLink URL;
			
			// An unknown ID gets a fresh link that is then stored. Every chunk, path and text
			// range naming the same ID in one read therefore shares one instance. BeginRead and
			// GetLinkGUIDs clear the table.
			if (!this.contentLinks.TryGetValue(id, out URL))
			{
				URL = new ContentLink();
				this.contentLinks[id] = URL;
			}
			
			return URL;
		}

		#endregion
	}
}
