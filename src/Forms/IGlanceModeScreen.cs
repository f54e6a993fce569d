/*
 * Window contract for glance mode. It has a chunk colour indicator, a section number view and help
 * text that can each be shown or hidden. The help text calls take optional completion callbacks,
 * and settings and close actions are also exposed.
 */
using System;

namespace AudioNote.Forms
{
	internal interface IGlanceModeScreen : IWindow
	{
		System.Drawing.Color ChunkColouringIndicatorColour { get; set; }
		bool ChunkColouringIndicatorVisible { get; }
		void ShowChunkColourIndicator();
		void HideChunkColourIndicator(bool animate);

		void HideSectionNumberView();
		void ShowSectionNumberViewAnimated();

		bool HelpTextVisible { get; }
		void ShowHelpText(Action completionHandler = null);
		void FadeOutHelpText(Action completionHandler = null);

		void ShowSettings();
		void CloseGlanceMode();
	}
}
