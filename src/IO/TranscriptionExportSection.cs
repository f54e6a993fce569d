/*
 * Plain settable record of one exported section's index, colour and start and end times.
 */
using System.Drawing;
using AudioNote.Model;

namespace AudioNote.IO
{
	internal class TranscriptionExportSection
	{
		// Public interface

		public int SectionIndex { get; set; }

		public Color SectionColour { get; set; }

		public TimeUnit StartTime { get; set; }

		public TimeUnit EndTime { get; set; }
	}
}
