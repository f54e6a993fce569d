/*
 * Serialises a document into the binary .ran layout, one part per public call. The caller drives
 * the order: header, metadata, external audio store list, plain notes text, slide text, section
 * properties, rich notes text, and then the audio segments. WriteMetadata numbers every content
 * link in the linkIDs map. The later steps that write links (linked text, scribble paths and
 * chunks) look their IDs up in that map, so they must run after it. Most variable-size parts are
 * first built in memory with Encode and then stored as extension records, each a key byte, a 7-bit
 * length and the bytes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.IO.Compression;
using System.Drawing;
using AudioNote.Model;
using AudioNote.Util;

namespace AudioNote.IO
{
	/// <summary>
	/// The RANWriter serialises a document into a .ran file, in the layout that <see cref="RANReader"/> reads
	/// (section 5.1.4 of the Selletor Recorder design document).
	/// </summary>
	internal class RANWriter
	{
		private BinaryWriter binaryWriter;
		private string fileName;
		private byte[] fileMagic;
		private byte[] formatVersion;
		/// <summary>
		/// Maps each content link to its index in the ContentLinkGUIDs record; looking up a link
		/// that WriteMetadata did not number throws KeyNotFoundException.
		/// </summary>
		private Dictionary<ContentLink, int> linkIDs;

		/// <summary>True to write the paths of external audio in both the Windows and the UNIX form</summary>
		public bool CrossPlatform { get; set; }

		/// <summary>True to write the embedded audio as references to its temp files (recovery files)</summary>
		public bool RecoveryMode { get; set; }

		/// <summary>The PDF documents whose pages the sections show, in the order they are saved</summary>
		public IList<PDFPageRefInfo> PDFPageReferences { get; set; }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name='binaryWriter'>The writer of the .ran file</param>
		/// <param name='fileName'>The path of the .ran file (external audio paths are stored relative to it)</param>
		/// <param name='fileMagic'>The file magic to write</param>
		/// <param name='formatVersion'>The file format version to write</param>
		public RANWriter(BinaryWriter binaryWriter, string fileName, byte[] fileMagic, byte[] formatVersion)
		{
			this.binaryWriter = binaryWriter;
			this.fileName = fileName;
			this.fileMagic = fileMagic;
			this.formatVersion = formatVersion;
			CrossPlatform = true;
			PDFPageReferences = new List<PDFPageRefInfo>();
			linkIDs = new Dictionary<ContentLink, int>();
		}

		/// <summary>
		/// Indicates the beginning of a new write operation
		/// </summary>
		public void BeginWrite()
		{
			// Clears the link numbering left from an earlier save, so a writer can be reused;
			// WriteMetadata clears it again before renumbering.
			linkIDs.Clear();
		}

		/// <summary>
		/// Flushes the underlying writer
		/// </summary>
		public void Flush()
		{
			binaryWriter.Flush();
		}

		/// <summary>
		/// Writes the 15-byte file header: magic, format version, application version and OS.
		/// </summary>
		public void WriteFileHeader()
		{
			// Header size: 4 magic bytes, 2 format bytes, 4 ushort version parts (8 bytes) and 1
			// OS byte make the 15 bytes; only the first 4 and 2 bytes of the given arrays are
			// used.
			binaryWriter.Write(fileMagic, 0, 4);
			binaryWriter.Write(formatVersion, 0, 2);

			Version version = typeof(RANWriter).Assembly.GetName().Version;
			binaryWriter.Write((ushort)version.Major);
			binaryWriter.Write((ushort)version.Minor);
			// System.Version reports -1 for an undefined build or revision, so those parts are
			// clamped to 0 before the ushort cast.
			binaryWriter.Write((ushort)Math.Max(0, version.Build));
			binaryWriter.Write((ushort)Math.Max(0, version.Revision));

			// The OS byte is fixed here, whatever platform the writer runs on.
			binaryWriter.Write((byte)RANFileFormatBase.OperatingSystem.Android);
		}

		/// <summary>
		/// Writes the document's metadata with its extension records. This also numbers the document's content links.
		/// </summary>
		public void WriteMetadata(Document document)
		{
			Metadata md = document.Metadata;

			binaryWriter.Write(md.Title ?? string.Empty);
			// Only the date down to the minute is stored here; seconds are dropped.
			DateTime dt = md.DateTime;
			binaryWriter.Write((ushort)dt.Year);
			binaryWriter.Write((byte)dt.Month);
			binaryWriter.Write((byte)dt.Day);
			binaryWriter.Write((byte)dt.Hour);
			binaryWriter.Write((byte)dt.Minute);
			binaryWriter.Write(md.Module ?? string.Empty);
			binaryWriter.Write(md.Lecturer ?? string.Empty);

			// Starts from the stored extended data, so records this method does not set are
			// written back as they were, and records it sets overwrite them.
			ExtRecords extData = new ExtRecords(md.ExtendedData);

			linkIDs.Clear();
			IList<ContentLink> links = document.GetAllLinks();
			if (links.Count > 0)
			{
				// Each GUID takes 16 bytes and its position is the link's ID; for example, three
				// links give a 48-byte record with the third GUID at bytes 32 to 47 and ID 2.
				byte[] guids = new byte[links.Count * 16];
				for (int i = 0; i < links.Count; i++)
				{
					linkIDs[links[i]] = i;
					Array.Copy(links[i].Guid.ToByteArray(), 0, guids, i * 16, 16);
				}
				extData[(byte)RANFileFormatBase.MetaExtRecord.ContentLinkGUIDs] = guids;
			}

			// The pane layout record holds the total width and the view options, then one
			// key/value pair per pane, all as 7-bit ints except the options byte.
			extData[(byte)RANFileFormatBase.MetaExtRecord.PaneLayout] = Encode(bw =>
			{
				bw.Write7BitEncodedInt(md.PaneLayout.TotalWidth);
				bw.Write((byte)md.PaneLayout.ViewOptions);
				foreach (KeyValuePair<int, int> pane in md.PaneLayout)
				{
					bw.Write7BitEncodedInt(pane.Key);
					bw.Write7BitEncodedInt(pane.Value);
				}
			});
			extData[(byte)RANFileFormatBase.MetaExtRecord.AudioGain] = BitConverter.GetBytes(md.AudioGain);
			extData[(byte)RANFileFormatBase.MetaExtRecord.PlaybackEffects] = Encode(bw => bw.Write7BitEncodedInt((int)md.EnabledPlaybackEffects));
			extData[(byte)RANFileFormatBase.MetaExtRecord.PlaybackSpeed] = BitConverter.GetBytes(md.PlaybackSpeed);
			extData[(byte)RANFileFormatBase.MetaExtRecord.VoiceEffect] = BitConverter.GetBytes(md.VoiceEffect);
			extData[(byte)RANFileFormatBase.MetaExtRecord.AutoVolumeGain] = BitConverter.GetBytes(md.AutoVolumeGain);

			if (md.ColourKey != null)
			{
				extData[(byte)RANFileFormatBase.MetaExtRecord.ColourKeys] = Encode(bw =>
				{
					WriteColourKey(bw, md.ColourKey);
					// A single count of zero follows the current key, so the record holds no
					// further keys.
					bw.Write7BitEncodedInt(0); // no saved keys
				});
			}

			if (PDFPageReferences != null && PDFPageReferences.Count > 0)
			{
				extData[(byte)RANFileFormatBase.MetaExtRecord.PDFDocuments] = Encode(bw =>
				{
					foreach (PDFPageRefInfo refInfo in PDFPageReferences)
					{
						// Each PDF is written as an int length and then its bytes; GetBuffer can
						// be longer than the data, so only Length bytes are copied.
						using (MemoryStream pdfData = new MemoryStream())
						{
							refInfo.SavePDFDocument.WritePDFData(pdfData);
							bw.Write((int)pdfData.Length);
							bw.Write(pdfData.GetBuffer(), 0, (int)pdfData.Length);
						}
					}
				});
			}

			if (md.TranscriptionExportHistory != null && md.TranscriptionExportHistory.Count > 0)
			{
				extData[(byte)RANFileFormatBase.MetaExtRecord.TranscriptionExportHistory] = Encode(bw => WriteTranscriptionExportHistory(bw, md.TranscriptionExportHistory));
			}

			WriteExtensionRecords(extData);
		}

		/// <summary>
		/// Writes the list of audio stores that are not embedded in the file.
		/// </summary>
		/// <param name='audioStores'>All audio stores, by ID</param>
		/// <param name='document'>If given, only the stores the document uses are written</param>
		public void WriteExtAudioStores(Dictionary<ushort, AudioStore> audioStores, Document document)
		{
			// With no document, every store in the dictionary is considered; otherwise, stores the
			// document does not use are skipped.
			IList<AudioStore> used = (document != null ? document.GetAudioStores() : null);
			var toWrite = new List<KeyValuePair<ushort, AudioStore>>();

			foreach (KeyValuePair<ushort, AudioStore> kvp in audioStores)
			{
				if (used != null && !used.Contains(kvp.Value))
				{
					continue;
				}
				// External file stores are always listed. Embedded stores are listed only in
				// recovery mode, where they are saved by temp file path instead of their audio.
				if (kvp.Value is ExtFileAudioStore || (RecoveryMode && kvp.Value is EmbeddedAudioStore))
				{
					toWrite.Add(kvp);
				}
			}

			// The count is written before the entries, so the filtering has to finish first; each
			// entry is the store ID, a type byte and the type's body.
			binaryWriter.Write((ushort)toWrite.Count);
			foreach (KeyValuePair<ushort, AudioStore> kvp in toWrite)
			{
				binaryWriter.Write(kvp.Key);
				if (kvp.Value is ExtFileAudioStore)
				{
					binaryWriter.Write((byte)RANFileFormatBase.AudioStoreType.ExternalFile);
					WriteExtFileAudioStore((ExtFileAudioStore)kvp.Value);
				}
				else
				{
					binaryWriter.Write((byte)RANFileFormatBase.AudioStoreType.RecoveryEmbedded);
					WriteRecoveryEmbeddedAudioStore((EmbeddedAudioStore)kvp.Value);
				}
			}
		}

		/// <summary>
		/// Writes the section count and the plain notes text of each section.
		/// </summary>
		public void WriteNotesPlainText(Document document)
		{
			// Only this method writes the section count; the following per-section methods write
			// one entry per section, in the same order, with no count of their own.
			binaryWriter.Write(document.Sections.Count);
			foreach (Section section in document.Sections)
			{
				binaryWriter.Write(section.NotesText.PlainText ?? string.Empty);
			}
		}

		/// <summary>
		/// Writes the text of each section's image (slide).
		/// </summary>
		public void WriteSectionImagesText(Document document)
		{
			foreach (Section section in document.Sections)
			{
				// A section without an image, or an image without text, gets an empty string, so
				// there is still exactly one string per section.
				binaryWriter.Write((section.HasImage ? section.ImageSet.Text : null) ?? string.Empty);
			}
		}

		/// <summary>
		/// Writes the properties of every section: colour, image and extension records.
		/// </summary>
		public void WriteAllSectionProperties(Document document)
		{
			foreach (Section section in document.Sections)
			{
				WriteOptionalColour(section.OptBgColour);
				WriteImageSet(section.HasImage ? section.ImageSet : null);

				ExtRecords extData = new ExtRecords(section.ExtendedData);
				// Uses linkIDs, so WriteMetadata must already have run; when a text has no links,
				// any old record of that type is removed.
				PutLinkedText(extData, (byte)RANFileFormatBase.SectionExtRecord.LinkedNotesText, section.NotesText);
				PutLinkedText(extData, (byte)RANFileFormatBase.SectionExtRecord.LinkedImportedText, section.ImportedNotesText);

				// Imported text is stored as plain text followed by the compressed rich text.
				if (!section.ImportedNotesText.IsEmpty)
				{
					extData[(byte)RANFileFormatBase.SectionExtRecord.ImportedText] = Encode(bw =>
					{
						bw.Write(section.ImportedNotesText.PlainText);
						WriteRichText(bw, section.ImportedNotesText);
					});
				}

				// The scribble body and its extension records go into two separate records, and
				// both are written only when the section has a scribble.
				if (section.HasScribble)
				{
					extData[(byte)RANFileFormatBase.SectionExtRecord.Scribble] = Encode(bw => WriteScribble(bw, section.Scribble));
					extData[(byte)RANFileFormatBase.SectionExtRecord.ScribbleExtRecord] = Encode(bw => WriteScribbleExtRecords(bw, section.Scribble));
				}

				WriteExtensionRecords(extData);
			}
		}

		/// <summary>
		/// Writes the rich notes text of every section.
		/// </summary>
		public void WriteNotesRichText(Document document)
		{
			foreach (Section section in document.Sections)
			{
				WriteRichText(binaryWriter, section.NotesText);
			}
		}

		/// <summary>
		/// Writes the audio segment records of all chunks, up to the end of the file.
		/// </summary>
		/// <param name='document'>The document</param>
		/// <param name='storeIDs'>The ID of each audio store</param>
		/// <param name='embeddedRanges'>For compacted embedded stores, the source ranges kept, in the order they were copied</param>
		public void WriteAudioSegments(Document document, Dictionary<AudioStore, ushort> storeIDs, Dictionary<AudioStore, AudioMapper> embeddedRanges)
		{
			// The cursor is where the previous chunk ended in the current store. Offsets are
			// written relative to it, so chunks that follow each other with no gap store an offset
			// of 0 and no offset bytes.
			AudioStore curStore = null;
			TimeUnit cursor = TimeUnit.Zero;
			OptionalColour curColour = OptionalColour.Default;
			bool newFile = true;

			for (int i = 0; i < document.Sections.Count; i++)
			{
				// A NextSection record separates sections. None comes before the first section, so
				// chunks are taken to belong to section 0 until the first separator.
				if (i > 0)
				{
					binaryWriter.Write((byte)RANFileFormatBase.ChunkRecord.NextSection);
				}

				foreach (Chunk chunk in document.Sections[i].Chunks)
				{
					AudioStore store = chunk.AudioSegment.AudioStore;
					// A store change is detected by reference. Each store used must have an entry
					// in storeIDs, or the indexer throws. The cursor resets to 0, so the next
					// offset is absolute.
					if (curStore == null || !object.ReferenceEquals(store, curStore))
					{
						binaryWriter.Write((byte)RANFileFormatBase.ChunkRecord.ChangeAudioStore);
						binaryWriter.Write(storeIDs[store]);
						curStore = store;
						cursor = TimeUnit.Zero;
						newFile = true;
					}

					// Colour records are emitted only on a change; because the starting colour is
					// Default, chunks with the default colour need no record at all.
					if (!chunk.OptColour.Equals(curColour))
					{
						binaryWriter.Write((byte)RANFileFormatBase.ChunkRecord.ChangeColour);
						WriteOptionalColour(chunk.OptColour);
						curColour = chunk.OptColour;
					}

					AudioMapper mapper;
					TimeUnit offset = chunk.AudioSegment.Offset;
					// For a compacted embedded store, the chunk's source offset is moved to its
					// position in the compacted copy before the relative offset is taken.
					if (embeddedRanges != null && embeddedRanges.TryGetValue(store, out mapper))
					{
						offset = MapToCompacted(mapper, offset);
					}

					binaryWriter.Write((byte)RANFileFormatBase.ChunkRecord.InsertSegment);
					// For example, if the previous chunk ended at 1000 and this one starts at
					// 1200, the value 200 is written and the cursor moves to 1200 plus the chunk's
					// total length.
					WriteSegment(chunk, (offset - cursor).RawValue, newFile);
					cursor = offset + chunk.TotalLength;
					newFile = false;

					WriteMarkers(chunk);
					WriteExtensionRecords(GetChunkExtData(chunk));
				}
			}
		}

		/// <summary>
		/// Adds the record time and MFCC data of an audio store to its extension records.
		/// </summary>
		public void PutAudioStoreExtData(ExtRecords extData, AudioStore audioStore)
		{
			if (audioStore.RecordDateTime.HasValue)
			{
				extData[(byte)RANFileFormatBase.AudioExtRecord.UTCRecordingTime] = SerializeDateTime(audioStore.RecordDateTime);
			}

			MFCC mfcc = audioStore.MFCC;
			if (mfcc != null)
			{
				byte[] data = mfcc.GetMFCCData();
				// The checksum is the plain sum of all MFCC bytes in a uint, wrapping on overflow;
				// for example, bytes 1, 2 and 250 give 253.
				uint checksum = 0;
				foreach (byte b in data)
				{
					checksum += b;
				}

				extData[(byte)RANFileFormatBase.AudioExtRecord.MFCCInfo] = Encode(bw =>
				{
					bw.Write(mfcc.FramesPerHour);
					bw.Write(mfcc.BytesPerFrame);
					bw.Write(mfcc.EncodingScheme);
					bw.Write(SerializeDateTime(mfcc.StartTime));
					bw.Write(SerializeDateTime(mfcc.EndTime));
					bw.Write(checksum);
				});
				// The raw MFCC bytes go in their own record, and the info record holds the
				// checksum of these same bytes.
				extData[(byte)RANFileFormatBase.AudioExtRecord.MFCCData] = data;
			}
		}

		/// <summary>
		/// Writes an extension records structure as defined in section 5.1.1 of the design document.
		/// </summary>
		public void WriteExtensionRecords(ExtRecords extData)
		{
			WriteExtensionRecords(binaryWriter, extData);
		}

		#region Internal methods

		private static void WriteExtensionRecords(BinaryWriter bw, IDictionary<byte, byte[]> extData)
		{
			// The record count is a single byte, so more than 255 records cannot be represented
			// and saving fails.
			if (extData.Count > byte.MaxValue)
			{
				throw new FileFormatException(Properties.Resources.ErrFileDamaged);
			}

			bw.Write((byte)extData.Count);
			foreach (KeyValuePair<byte, byte[]> record in extData)
			{
				bw.Write(record.Key);
				bw.Write7BitEncodedInt(record.Value.Length);
				bw.Write(record.Value);
			}
		}

		/// <summary>
		/// The inner BinaryWriter is disposed before ToArray so all its data is flushed;
		/// MemoryStream.ToArray still works after the stream is closed.
		/// </summary>
		private static byte[] Encode(Action<BinaryWriter> write)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				using (BinaryWriter bw = new BinaryWriter(ms))
				{
					write(bw);
				}
				return ms.ToArray();
			}
		}

		/// <summary>
		/// The GZip stream must be disposed before ToArray, because only then are the final block
		/// and the footer written to the memory stream.
		/// </summary>
		private static byte[] Compress(RichTextStoreBase text)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				using (GZipStream gs = new GZipStream(ms, CompressionMode.Compress))
				{
					text.SaveToStream(gs);
				}
				return ms.ToArray();
			}
		}

		private void WriteOptionalColour(OptionalColour colour)
		{
			WriteOptionalColour(binaryWriter, colour);
		}

		/// <summary>
		/// A default colour is a single 0 byte; any other colour is a 1 byte followed by 3 RGB
		/// bytes, so readers can tell the two apart.
		/// </summary>
		private static void WriteOptionalColour(BinaryWriter bw, OptionalColour colour)
		{
			if (colour.IsDefault)
			{
				bw.Write((byte)0);
			}
			else
			{
				bw.Write((byte)1);
				WriteRGB(bw, colour.Colour);
			}
		}

		/// <summary>
		/// Only R, G and B are written; the alpha channel is dropped.
		/// </summary>
		private static void WriteRGB(BinaryWriter bw, Color colour)
		{
			bw.Write(colour.R);
			bw.Write(colour.G);
			bw.Write(colour.B);
		}

		private void WriteExtFileAudioStore(ExtFileAudioStore store)
		{
			string relPath = null;
			if (fileName != null && store.FullPath != null)
			{
				// The relative path is taken from the .ran file's directory; it stays null when
				// either path is unknown, and is then written as an empty string.
				relPath = Path.GetRelativePath(Path.GetDirectoryName(fileName), store.FullPath);
			}

			PlatformUtilsBase utils = PlatformUtilsBase.SharedInstance;
			// In cross-platform mode, the main fields hold Windows-style paths and the UNIX forms
			// go into extension records; otherwise, the main fields hold the paths as they are.
			if (CrossPlatform)
			{
				binaryWriter.Write(store.WinFullPath ?? utils.GetWindowsPathFromUNIXPath(store.FullPath ?? string.Empty));
				binaryWriter.Write(relPath == null ? string.Empty : utils.GetWindowsPathFromUNIXPath(relPath));
			}
			else
			{
				binaryWriter.Write(store.FullPath ?? string.Empty);
				binaryWriter.Write(relPath ?? string.Empty);
			}

			// The main field stores the modified time in local time, and the UTCModifiedTime
			// record stores the same instant in UTC.
			DateTime modified = store.ModifiedTime.ToLocalTime();
			WriteDate(binaryWriter, modified);
			binaryWriter.Write(store.Size);

			ExtRecords extData = new ExtRecords(store.ExtendedData);
			extData[(byte)RANFileFormatBase.ExtAudioExtRecord.UTCModifiedTime] = Encode(bw => WriteDate(bw, store.ModifiedTime.ToUniversalTime()));
			// Removing both UNIX path records first means a record loaded from an earlier file
			// cannot survive when cross-platform mode is off, or when there is now no relative
			// path.
			extData.Remove((byte)RANFileFormatBase.ExtAudioExtRecord.UNIXFullPath);
			extData.Remove((byte)RANFileFormatBase.ExtAudioExtRecord.UNIXRelPath);
			if (CrossPlatform)
			{
				extData[(byte)RANFileFormatBase.ExtAudioExtRecord.UNIXFullPath] = System.Text.Encoding.UTF8.GetBytes(store.FullPath ?? string.Empty);
				if (relPath != null)
				{
					extData[(byte)RANFileFormatBase.ExtAudioExtRecord.UNIXRelPath] = System.Text.Encoding.UTF8.GetBytes(relPath);
				}
			}
			PutAudioStoreExtData(extData, store);
			WriteExtensionRecords(extData);
		}

		/// <summary>
		/// Writes a date as u16 year, byte month, byte day and u16 seconds of the day.
		/// </summary>
		private static void WriteDate(BinaryWriter bw, DateTime dt)
		{
			bw.Write((ushort)dt.Year);
			bw.Write((byte)dt.Month);
			bw.Write((byte)dt.Day);
			// Integer division keeps only whole seconds; for example, 10:00:30.7 gives 36030.
			bw.Write((ushort)(dt.TimeOfDay.Ticks / TimeSpan.TicksPerSecond));
		}

		private void WriteRecoveryEmbeddedAudioStore(EmbeddedAudioStore store)
		{
			EmbeddedAudioStore backup = store.BackupAudioStore;

			binaryWriter.Write((byte)store.Format);
			binaryWriter.Write(store.TempFilePath);
			binaryWriter.Write(store.Name ?? string.Empty);
			// Without a backup store, UNKNOWN and two empty strings are written, so the entry
			// keeps the same shape.
			binaryWriter.Write((byte)(backup != null ? backup.Format : AudioFormat.UNKNOWN));
			binaryWriter.Write(backup != null ? backup.TempFilePath : string.Empty);
			binaryWriter.Write(backup != null ? backup.Name ?? string.Empty : string.Empty);

			ExtRecords extData = new ExtRecords(store.ExtendedData);
			PutAudioStoreExtData(extData, store);
			WriteExtensionRecords(extData);
		}

		/// <summary>
		/// Serialises a date time into the 9-byte structure (a null date time is stored as 0AD).
		/// </summary>
		private static byte[] SerializeDateTime(DateTime? dateTime)
		{
			// A null time becomes DateTime.MinValue, year 1, January 1 at 00:00:00.000. The 9
			// bytes are 2 for the year, 1 each for month, day, hour, minute and second, and 2 for
			// milliseconds.
			DateTime dt = dateTime ?? DateTime.MinValue;
			return Encode(bw =>
			{
				bw.Write((ushort)dt.Year);
				bw.Write((byte)dt.Month);
				bw.Write((byte)dt.Day);
				bw.Write((byte)dt.Hour);
				bw.Write((byte)dt.Minute);
				bw.Write((byte)dt.Second);
				bw.Write((ushort)dt.Millisecond);
			});
		}

		private static void WriteColourKey(BinaryWriter bw, ColourKey colourKey)
		{
			bw.Write(colourKey.Name ?? string.Empty);
			// The three lists are always written in this fixed order (chunk, section background,
			// text), each as a count and then RGB plus label per entry.
			foreach (var list in new IList<ColourKeyEntry>[] { colourKey.ChunkColours, colourKey.SectionBGColours, colourKey.TextColours })
			{
				bw.Write7BitEncodedInt(list.Count);
				foreach (ColourKeyEntry entry in list)
				{
					WriteRGB(bw, entry.Colour);
					bw.Write(entry.Label ?? string.Empty);
				}
			}
		}

		private static void WriteTranscriptionExportHistory(BinaryWriter bw, IList<TranscriptionExport> history)
		{
			bw.Write7BitEncodedInt(history.Count);
			foreach (TranscriptionExport export in history)
			{
				// ToBinary packs the date and its kind into one 64-bit value.
				bw.Write(export.ExportDate.ToBinary());
				bw.Write(export.ExportFilename ?? string.Empty);
				bw.Write(export.Checksum);
				bw.Write((int)export.ExportedTo);
				bw.Write((int)export.ExportType);
				// A missing imported transcription is written as the literal string "null", not as
				// an empty string.
				bw.Write(export.ImportedTranscription ?? "null");
				bw.Write7BitEncodedInt(export.Sections.Count);
				foreach (TranscriptionExportSection section in export.Sections)
				{
					bw.Write(section.SectionIndex);
					WriteRGB(bw, section.SectionColour);
					bw.Write(section.StartTime.Milliseconds);
					bw.Write(section.EndTime.Milliseconds);
				}
			}
		}

		private void WriteImageSet(ImageSetBase imageSet)
		{
			// A missing image set still writes two format bytes, both None, so every section has
			// the same leading fields.
			if (imageSet == null)
			{
				binaryWriter.Write((byte)ImageSetBase.Format.None);
				binaryWriter.Write((byte)ImageSetBase.PlatformFormat.None);
				return;
			}

			binaryWriter.Write((byte)imageSet.ImageFormat);
			if (imageSet.ImageFormat != ImageSetBase.Format.None)
			{
				binaryWriter.Write7BitEncodedInt(imageSet.ImageData.Length);
				binaryWriter.Write(imageSet.ImageData);
			}

			ImageSetBase.PlatformFormat platformFormat = imageSet.UnsupportedFormat;
			byte[] highRes = imageSet.UnsupportedData;
			// For a PDF page, the stored high-resolution data is replaced by two ints: the index
			// of its document in PDFPageReferences and the mapped page index.
			if (platformFormat == ImageSetBase.PlatformFormat.PDFDoc)
			{
				int docIndex = -1, pageIndex = imageSet.PDFPageIndex;
				// There is no break, so if several references share the source document the last
				// one wins; with no match, docIndex stays -1 and the page index is left unmapped.
				for (int i = 0; PDFPageReferences != null && i < PDFPageReferences.Count; i++)
				{
					if (PDFPageReferences[i].SourcePDFDocument == imageSet.PDFSourceDocument)
					{
						docIndex = i;
						pageIndex = PDFPageReferences[i].MapPageIndex(pageIndex);
					}
				}
				highRes = Encode(bw =>
				{
					bw.Write(docIndex);
					bw.Write(pageIndex);
				});
			}

			binaryWriter.Write((byte)platformFormat);
			if (platformFormat != ImageSetBase.PlatformFormat.None)
			{
				binaryWriter.Write7BitEncodedInt(highRes.Length);
				binaryWriter.Write(highRes);
			}
		}

		/// <summary>
		/// Writes an ANRichTextStore serialisation as defined in 5.1.2: lengths, compressed data and no markers.
		/// </summary>
		private static void WriteRichText(BinaryWriter bw, RichTextStoreBase text)
		{
			// The stored length is the text length in characters, then the compressed byte count,
			// the GZip data, and a zero ushort marker count.
			byte[] data = Compress(text);
			bw.Write((uint)text.TextLength);
			bw.Write((uint)data.Length);
			bw.Write(data);
			bw.Write((ushort)0);
		}

		/// <summary>
		/// Adds the linked-text record of a text store if the text has links, as character ranges.
		/// </summary>
		private void PutLinkedText(ExtRecords extData, byte recordType, RichTextStoreBase text)
		{
			var ranges = new List<KeyValuePair<AudioNote.Util.Range, ContentLink>>();
			foreach (var attrRange in text.Attributes.GetAttributeRanges<ContentLink>())
			{
				// Attribute ranges whose link is null are left out, so only linked spans are
				// counted.
				if (attrRange.Value != null)
				{
					ranges.Add(new KeyValuePair<AudioNote.Util.Range, ContentLink>(attrRange.Key, attrRange.Value));
				}
			}
			if (ranges.Count == 0)
			{
				extData.Remove(recordType);
				return;
			}

			extData[recordType] = Encode(bw =>
			{
				byte[] data = Compress(text);
				bw.Write((byte)RANFileFormatBase.LinkedTextFormat.CharacterRanges);
				bw.Write((uint)data.Length);
				bw.Write(data);
				bw.Write7BitEncodedInt(text.TextLength);
				bw.Write7BitEncodedInt(ranges.Count);
				foreach (var range in ranges)
				{
					bw.Write7BitEncodedInt(range.Key.Start);
					// Each range is written as start and end, not start and length; for example,
					// start 5 and length 3 give 5, 8 and the link's ID.
					bw.Write7BitEncodedInt(range.Key.Start + range.Key.Length);
					bw.Write7BitEncodedInt(linkIDs[range.Value]);
				}
			});
		}

		private static void WriteScribble(BinaryWriter bw, Scribble scribble)
		{
			bw.Write7BitEncodedInt(scribble.Size.Width);
			bw.Write7BitEncodedInt(scribble.Size.Height);
			Rectangle bounds = scribble.SlideBounds;
			bw.Write7BitEncodedInt(bounds.X);
			bw.Write7BitEncodedInt(bounds.Y);
			bw.Write7BitEncodedInt(bounds.Width);
			bw.Write7BitEncodedInt(bounds.Height);

			// Paths are written before pins, each list preceded by its count;
			// WriteScribbleExtRecords follows the same order, so entries pair up by position.
			foreach (IList<AttributedPath> list in new IList<AttributedPath>[] { scribble.Paths, scribble.Pins })
			{
				bw.Write7BitEncodedInt(list.Count);
				foreach (AttributedPath path in list)
				{
					WriteAttributedPath(bw, path);
				}
			}
		}

		private static void WriteAttributedPath(BinaryWriter bw, AttributedPath path)
		{
			DrawableScribbleInstrument instrument = path.DrawingInstrument;
			// Pins carry their text after the type byte. Highlighters are marked as such, and any
			// other instrument is saved as a pen.
			if (instrument is PinScribbleInstrument)
			{
				bw.Write((byte)AttributedPath.InstrumentTypes.Pin);
				bw.Write(((PinScribbleInstrument)instrument).Text ?? string.Empty);
			}
			else if (instrument is HighlighterScribbleInstrument)
			{
				bw.Write((byte)AttributedPath.InstrumentTypes.Highlighter);
			}
			else
			{
				bw.Write((byte)AttributedPath.InstrumentTypes.Pen);
			}
			bw.Write(instrument.Size);
			// The colour is stored as one ARGB int, so alpha is kept here, unlike WriteRGB.
			bw.Write(instrument.Colour.ToArgb());

			bw.Write7BitEncodedInt(path.ControlPoints.Count);
			foreach (PointF point in path.ControlPoints)
			{
				bw.Write(point.X);
				bw.Write(point.Y);
			}
			bw.Write(path.IsFinished);
		}

		/// <summary>
		/// Writes the scribble's extension records, with the links of its paths and pins in record 0x80.
		/// </summary>
		private void WriteScribbleExtRecords(BinaryWriter bw, Scribble scribble)
		{
			ExtRecords extData = new ExtRecords(scribble.ExtendedData);
			extData[(byte)RANFileFormatBase.ScribbleExtRecord.AttributedPathExtRecords] = Encode(pbw =>
			{
				// One extension-record block is written per path and per pin, in the same order as
				// WriteScribble. A path with no link still gets its (possibly empty) block, so
				// positions line up.
				foreach (IList<AttributedPath> list in new IList<AttributedPath>[] { scribble.Paths, scribble.Pins })
				{
					pbw.Write7BitEncodedInt(list.Count);
					foreach (AttributedPath path in list)
					{
						ExtRecords pathData = new ExtRecords(path.ExtendedData);
						if (path.Link != null)
						{
							pathData[(byte)RANFileFormatBase.AttributedPathExtRecord.ContentLinkID] = Encode(lbw => lbw.Write7BitEncodedInt(linkIDs[path.Link]));
						}
						WriteExtensionRecords(pbw, pathData);
					}
				}
			});
			WriteExtensionRecords(bw, extData);
		}

		/// <summary>
		/// Writes an audio segment: flags, leading silence, length, trailing silence and the offset from the cursor.
		/// </summary>
		private void WriteSegment(Chunk chunk, int offset, bool newFile)
		{
			int lead = chunk.LeadingSilence.RawValue;
			int len = chunk.Length.RawValue;
			int trail = chunk.TrailingSilence.RawValue;

			// The compact form needs lead, length and trail each to fit a ushort, and a relative
			// offset to fit a short; after a store change, the offset is exempt because it is then
			// written as a full int.
			bool compact = lead <= ushort.MaxValue && len <= ushort.MaxValue && trail <= ushort.MaxValue
				&& (newFile || (offset >= short.MinValue && offset <= short.MaxValue));
			byte flags = 0;
			if (compact)
			{
				flags |= 1;
			}
			if (offset != 0)
			{
				flags |= 2;
			}
			// Flag 4 (and 8 for trail) widens the silence field: to 2 bytes in the compact form,
			// or to 4 bytes otherwise.
			if (lead > (compact ? byte.MaxValue : ushort.MaxValue))
			{
				flags |= 4;
			}
			if (trail > (compact ? byte.MaxValue : ushort.MaxValue))
			{
				flags |= 8;
			}

			BinaryWriter bw = binaryWriter;
			// For example, lead 100, length 5000, trail 300 and offset -20 within the same store
			// give flags 1+2+8 = 11, then lead as 1 byte, length as ushort, trail as ushort and
			// offset as short.
			bw.Write(flags);
			if (compact)
			{
				WriteLength(bw, lead, (flags & 4) != 0 ? 2 : 1);
				bw.Write((ushort)len);
				WriteLength(bw, trail, (flags & 8) != 0 ? 2 : 1);
				if (offset != 0)
				{
					// After a store change, the offset is absolute and can exceed a short, so it
					// is written as an int even in the compact form.
					if (newFile)
					{
						bw.Write(offset);
					}
					else
					{
						bw.Write((short)offset);
					}
				}
			}
			else
			{
				WriteLength(bw, lead, (flags & 4) != 0 ? 4 : 2);
				bw.Write((uint)len);
				WriteLength(bw, trail, (flags & 8) != 0 ? 4 : 2);
				if (offset != 0)
				{
					bw.Write(offset);
				}
			}
		}

		private static void WriteLength(BinaryWriter bw, int value, int size)
		{
			switch (size)
			{
				// A size of 1 or 2 writes that many bytes; any other size writes 4.
				case 1:
					bw.Write((byte)value);
					break;
				case 2:
					bw.Write((ushort)value);
					break;
				default:
					bw.Write((uint)value);
					break;
			}
		}

		private void WriteMarkers(Chunk chunk)
		{
			binaryWriter.Write((byte)chunk.Markers.Count);
			foreach (Marker marker in chunk.Markers)
			{
				binaryWriter.Write7BitEncodedInt(marker.TimeWithinChunk.RawValue);
				WriteRGB(binaryWriter, marker.Colour);
				// Each marker stores its time within the chunk, its RGB colour and its own
				// extension records.
				WriteExtensionRecords(marker.ExtendedData);
			}
		}

		private ExtRecords GetChunkExtData(Chunk chunk)
		{
			// Records are set only when a value is present: flags other than None, a non-zero
			// speaker ID, a record time offset other than int.MinValue, and a link.
			ExtRecords extData = new ExtRecords(chunk.ExtendedData);

			if (chunk.Flags != Chunk.ChunkFlags.None)
			{
				extData[(byte)RANFileFormatBase.ChunkExtRecord.Flags] = Encode(bw => bw.Write7BitEncodedInt((int)chunk.Flags));
			}
			if (chunk.SpeakerID != 0)
			{
				extData[(byte)RANFileFormatBase.ChunkExtRecord.SpeakerID] = new byte[] { chunk.SpeakerID };
			}
			if (chunk.RecordDateTimeOffset.RawValue != int.MinValue)
			{
				// The signed raw value is reinterpreted as uint, so its 4 bytes keep the same bit
				// pattern.
				extData[(byte)RANFileFormatBase.ChunkExtRecord.RecordDateTimeOffset] = BitConverter.GetBytes((uint)chunk.RecordDateTimeOffset.RawValue);
			}
			if (chunk.Link != null)
			{
				// Uses linkIDs, so WriteMetadata must have numbered this chunk's link first.
				extData[(byte)RANFileFormatBase.ChunkExtRecord.ContentLinkID] = Encode(bw => bw.Write7BitEncodedInt(linkIDs[chunk.Link]));
			}

			return extData;
		}

		/// <summary>
		/// Maps a time in a source audio store to the time in its compacted copy, whose ranges were copied in order.
		/// </summary>
		private static TimeUnit MapToCompacted(AudioMapper mapper, TimeUnit sourceTime)
		{
			TimeUnit compacted = TimeUnit.Zero;
			foreach (TimeRange range in mapper.Ranges)
			{
				// Ranges are walked in copy order, adding up their lengths. For example, with
				// ranges starting at 0 and 20, each 10 long, time 25 gives 10+5 = 15 and time 15,
				// in the gap, gives 10. A time past every range gives the total length.
				if (range.Contains(sourceTime) || sourceTime < range.Start)
				{
					return compacted + (sourceTime > range.Start ? sourceTime - range.Start : TimeUnit.Zero);
				}
				compacted += range.Length;
			}
			return compacted;
		}

		#endregion
	}
}
