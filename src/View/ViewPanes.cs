using System;

namespace AudioNote.View
{
	/// <summary>
	/// Identifies the view panes shown in the RecordingScreen.
	/// </summary>
	/// <remarks>
	///	<para>The values for the enums are designed to be OR'd to produce a single integer which has each bit set to indicate whether
	/// a particular panel is shown.</para>
	///	<para>For instance 10'b would indicate the Notes view only. 1010'b would indicate both Audio and Notes enabled. 1001'b would indicate the
	///	images and audio panels enabled.</para>
	///	<para>Since May 2013, the app supports a split screen mode, ie <see cref="Images"/> OR <see cref="Notes"/> can be set.</para>
	/// </remarks>
	[Flags]
	internal enum ViewPanes
	{
		/// <summary>
		/// None.
		/// </summary>
		None	= 0,
		/// <summary>
		/// Image viewer.
		/// </summary>
		Images	= (1 << 0),
		/// <summary>
		/// Notes viewer.
		/// </summary>
		Notes	= (1 << 1),
		/// <summary>
		/// Imported transcription.
		/// </summary>
		ImportedText = (1 << 4),
		/// <summary>
		/// Audio editor.
		/// </summary>
		Audio	= (1 << 3)
	}
}
