/*
 * Window contract that hosts an AudioView. It exposes a root group view and factory methods for
 * each kind of child view, with suspend and resume calls for animations. It also provides the
 * scroll offset, scrolling a rectangle into view, scroll-change notification, visibility flags for
 * the scroll-to-end and scroll-to-cursor buttons, the last scroll direction, and an XPTapped
 * event.
 */
using System;
using System.Drawing;

namespace AudioNote.View.Mobile.Window
{
	internal interface IAudioViewWindow : IWindow
	{
		event EventHandler<XPTapEventArgs> XPTapped;

		AudioView AudioView { get; set; }
		IAudioViewGroupView RootView { get; }

		IAudioViewGroupView CreateGroupView();
		IAudioViewSectionView CreateSectionView();
		IAudioViewChunkView CreateChunkView();
		IAudioViewCursorView CreateCursorView();
		IAudioViewSectionNumberView CreateSectionNumberView();
		IAudioViewTimeLimitView CreateTimeLimitView();

		void SuspendAnimations();
		void ResumeAnimations();

		PointF ContentScrollOffset { get; }
		void ScrollRectIntoView(RectangleF rect, bool animate);
		void NotifyScrollOffsetChanged(RectangleF oldVisibleArea, RectangleF newVisibleArea);

		bool ScrollToEndButtonVisible { get; set; }
		bool ScrollRightToCursorButtonVisible { get; set; }
		bool ScrollLeftToCursorButtonVisible { get; set; }
		AudioNote.Model.ScrollDirection LastScrollDirection { get; }
	}
}
