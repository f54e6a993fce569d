using System.Drawing;
using PriviVel.Model;

namespace PriviVel.IO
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
