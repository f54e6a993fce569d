/*
 * Holds the details of one transcription export and the per-section entries it covers. It also
 * computes a checksum from a Document's length, section count and each section's index, length and
 * background colour, which can later be compared to tell whether the document's layout has
 * changed.
 */
using System;
using System.Collections.Generic;
using AudioNote.Model;

namespace AudioNote.IO
{
	internal class TranscriptionExport
	{
		// Public enums
		public enum exportType { selectedSections, sectionColour, allAudio, }

		public enum transcriptionService { Speechmatics, WordsToNote, };

		// Public interface
		public string ExportedFrom { get; set; }

		public string ExportFilename { get; set; }

		public UInt32 Checksum { get; set; }

		public transcriptionService ExportedTo { get; set; }

		public exportType ExportType { get; set; }

		public DateTime ExportDate { get; set; }

		public String ImportedTranscription { get; set; }

		public List<TranscriptionExportSection> Sections { get; set; }
		// Initializes a new instance of the TranscriptionExport class
		public TranscriptionExport()
		{
			Sections = new List<TranscriptionExportSection>();
		}

		public static UInt32 GetDocumentChecksum(Document document)
		{
			// Each hash is cast to UInt32 and added with unsigned wraparound. Because
			// int.GetHashCode returns the value itself, two sections add exactly 2 for the count.
			// As a plain sum, the result does not depend on the order of the sections.
			UInt32 checksum = (UInt32)document.Length.GetHashCode();
			checksum += (UInt32)document.Sections.Count.GetHashCode();

			foreach (Section section in document.Sections)
			{
				checksum += (UInt32)section.Index.GetHashCode();
				checksum += (UInt32)section.Length.GetHashCode();
				checksum += (UInt32)section.OptBgColour.Colour.R.GetHashCode();
				checksum += (UInt32)section.OptBgColour.Colour.G.GetHashCode();
				checksum += (UInt32)section.OptBgColour.Colour.B.GetHashCode();
			}
			return checksum;
		}
	}
}
