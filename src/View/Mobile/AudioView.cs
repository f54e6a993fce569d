/*
 * Lays out and drives a horizontal timeline of a document made of sections that hold timed chunks,
 * converting seconds to x positions through a points-per-second scale. It keeps a tree of view
 * element models that mirrors the document: section backgrounds with chunk children, a virtual
 * chunk, section numbers, a time-limit shade and a cursor. Document list events insert or remove
 * matching elements and record the lowest section and, per section, the lowest chunk whose layout
 * is stale. PerformViewElementLayout then recomputes only from those marks onward and clears them.
 * Layout is skipped while the suspend counter is positive, while the document is updating, or
 * while no document or window is attached, and the last ResumeLayout runs one catch-up layout. The
 * cursor is held as a section index plus a time within that section, and moves raise CursorMoved
 * and CursorSectionChanged once the document is no longer updating.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

using AudioNote.Model;
using AudioNote.Util;
using AudioNote.View.Mobile.Window;

namespace AudioNote.View.Mobile
{
	/// <summary>
	/// A class that manages the layout, display and interaction of views for an Audio oriented
	/// document (i.e. a document comprised of timed chunks).
	/// </summary>
	internal class AudioView
	{
		/// <summary>
		/// Host window the elements are placed in; while it is null, layout, scrolling and button
		/// updates return early or are deferred.
		/// </summary>
		IAudioViewWindow window;
		/// <summary>
		/// Width and height of the content, taken from the right and bottom edges of the last
		/// section element; setting a different value raises ContentSizeChanged.
		/// </summary>
		SizeF contentSize = Size.Empty;
		/// <summary>
		/// Last client rectangle seen, so window_ClientRectangleChanged can tell a height change
		/// (full relayout) from a width change.
		/// </summary>
		RectangleF prevClientRect;
		/// <summary>
		/// Visible area recorded on every visible-area change; the Window setter scrolls back to it
		/// when a window is attached again.
		/// </summary>
		RectangleF m_windowVisibleArea;
		Document document = null;
		/// <summary>
		/// Root of the element tree; its children are added once in the constructor and never
		/// replaced.
		/// </summary>
		IGroupElement m_rootViewElement;
		IGroupElement sectionsGroupElement;
		IGroupElement sectionNumbersGroupElement;
		ICursorElement cursorElement;
		IChunkElement virtualChunkElement;
		ITimeLimitElement timeLimitElement;
		/// <summary>
		/// Section number elements made visible by the last number layout, so the next pass can
		/// hide exactly those before showing the new range.
		/// </summary>
		List<ISectionNumberElement> m_visibleSectionNumberElements;

		/// <summary>
		/// A value of -1 means no section layout is pending; any other value makes the next layout
		/// recompute that section and every later one.
		/// </summary>
		int firstInvalidSectionLayout = -1;	// lowest index of the section for which the layout is invalid
		int firstInvalidSectionProperties = -1;	// lowest index of the section for which properties are invalid
		/// <summary>
		/// Kept parallel to the section elements, with one entry per section; -1 means the
		/// section's chunks are up to date.
		/// </summary>
		List<int> firstChunksNeedingLayout = new List<int> ();	// indexed by section, stores lowest chunk index for which layout is invalid

		/// <summary>
		/// The cursor is stored relative to its section, so the absolute time has to be rebuilt
		/// from the section start when needed.
		/// </summary>
		int cursorSection = 0;
		TimeUnit cursorTimeWithinSection = TimeUnit.Zero;
		/// <summary>
		/// Set by MoveCursor on a real change and cleared only when the matching event fires, so a
		/// move made while the document is updating is reported on a later MoveCursor call.
		/// </summary>
		bool cursorPosChanged = false;
		bool cursorSectionChanged = false;
		bool cursorFollowsRecording = false;
		bool m_cursorIsWithinBounds = false;
		/// <summary>
		/// Set when ScrollCursorIntoView is called with no window attached; the Window setter
		/// performs the scroll once a window arrives.
		/// </summary>
		bool m_scrollIntoViewOnWindowAttached = false;

		/// <summary>
		/// The two preference scales ToggleZoom switches between; pointsPerSecond is the one in use
		/// and starts at the uncompressed value.
		/// </summary>
		double compressedScale, uncompressedScale, pointsPerSecond;
		int rowHeight;
		float chunkHeight;
		float sectionPadding;

		SectionBoundsList sectionBoundsList;
		
		Color defSectionBGColour;
		Color defChunkColour;
		bool m_chunkGradientsEnabled;
		Color sectionSepColour;
		int shadeDifference;
		Color cursorColour;

		/// <summary>
		/// Describes the virtual chunk: the section it belongs to, plus leading silence, length and
		/// trailing silence placed after that section's real content, which starts at the section's
		/// Length.
		/// </summary>
		OptionalColour vcColour = OptionalColour.Default;
		int vcSection = 0;
		TimeUnit vcLeadingSilence = TimeUnit.Zero;
		TimeUnit vcLength = TimeUnit.Zero;
		TimeUnit vcTrailingSilence = TimeUnit.Zero;
		/// <summary>
		/// Rectangle from the last virtual chunk layout, compared with the new one to decide
		/// whether to hide the element or to animate it.
		/// </summary>
		RectangleF vcRect;

		public event EventHandler CursorMoved;
		public event EventHandler CursorSectionChanged;
		public event EventHandler ContentSizeChanged;

		/// <summary>
		/// Nesting count for SuspendLayout and ResumeLayout; layout runs only while it is zero.
		/// </summary>
		int _suspendLayoutCount = 0;
		bool showsScrollToEndButton = false;
		bool m_showsScrollToCursorButtons = false;
		TimeUnit timeLimit;

		public Document Document
		{
			get
			{
				return document;
			}
			set
			{
				// Swapping documents moves handlers from the old one to the new one, then rebuilds
				// every element inside a suspended layout so that only one layout runs, at
				// ResumeLayout.
				if (document != value) {
					if (document != null) {
						RemoveDocumentEventHandlers (document);
					}
					Document oldDocument = document;
					document = value;
					SuspendLayout ();
					if (oldDocument != null) {
						// The field already points at the new document, but removal only needs the
						// old section count; with layout suspended, no pass runs against element
						// lists that no longer match.
						HandleSectionsRemoved (0, oldDocument.Sections.Count);
					}
					if (document != null) {
						AddDocumentEventHandlers (document);
						HandleSectionsInserted (0, document.Sections.Count);
					}
					ResumeLayout ();
				}
			}
		}

		/// <summary>
		/// Returns the full size of the content managed by this object.
		/// </summary>
		public SizeF ContentSize
		{
			get
			{
				return contentSize;
			}
			protected set
			{
				// Raises ContentSizeChanged only on an actual change, so repeated layouts with the
				// same size stay silent.
				if (contentSize != value) {
					contentSize = value;
					OnContentSizeChanged (new EventArgs ());
				}
			}
		}

		public Color DefaultSectionBGColour
		{
			get
			{
				return defSectionBGColour;
			}
			set
			{
				// Comparing ARGB values treats a named colour and an unnamed colour with the same
				// channels as equal; the value is only stored, and sections read it the next time
				// their properties are computed.
				if (defSectionBGColour.ToArgb () != value.ToArgb ()) {
					defSectionBGColour = value;
				}
			}
		}

		public Color DefaultChunkColour
		{
			get
			{
				return defChunkColour;
			}
			set
			{
				if (defChunkColour.ToArgb () != value.ToArgb ()) {
					defChunkColour = value;
				}
			}
		}

		public bool ChunkGradientsEnabled
		{
			get
			{
				return m_chunkGradientsEnabled;
			}
			set
			{
				if (m_chunkGradientsEnabled != value) {
					m_chunkGradientsEnabled = value;
					// Gradients change how each chunk is filled, so every existing chunk element
					// is recoloured right away.
					UpdateChunkProperties ();
				}
			}
		}

		public Color SectionSeparatorColour
		{
			get
			{
				return sectionSepColour;
			}
			set
			{
				if (sectionSepColour.ToArgb () != value.ToArgb ()) {
					sectionSepColour = value;
				}
			}
		}

		public RectangleF CursorRect
		{
			get
			{
				// Cursor bounds in content coordinates, as set by the last PerformCursorLayout.
				return cursorElement.Bounds;
			}
		}

		public bool CursorFollowsRecording
		{
			get
			{
				return cursorFollowsRecording;
			}
			set
			{
				// Turning following on jumps the cursor to the end of the virtual chunk and
				// scrolls it into view; turning it off leaves the cursor where it is.
				if (cursorFollowsRecording != value) {
					cursorFollowsRecording = value;
					if (cursorFollowsRecording) {
						MoveCursorToRecordingPosition ();
						ScrollCursorIntoView (animate: true);
					}
				}
			}
		}

		public int CursorSection
		{
			get
			{
				return cursorSection;
			}
		}

		public TimeUnit CursorTimeWithinSection
		{
			get
			{
				return cursorTimeWithinSection;
			}
		}

		public TimeUnit CursorAbsoluteTime
		{
			get
			{
				// With no document or no sections, the cursor is reported at time zero.
				if (document == null || !document.HasSections) {
					return TimeUnit.Zero;
				}
				TimeUnit sectionStart = document.GetSectionStartTime (cursorSection);
				// A cursor 3s into a section that starts at 12s gives 15s.
				return sectionStart + cursorTimeWithinSection;
			}
			set
			{
				MoveCursor (value);
			}
		}

		public OptionalColour VirtualChunkColour
		{
			get
			{
				return vcColour;
			}
		}

		public int VirtualChunkSection
		{
			get
			{
				return vcSection;
			}
		}

		public TimeUnit VirtualChunkLeadingSilence
		{
			get
			{
				return vcLeadingSilence;
			}
		}

		public TimeUnit VirtualChunkLength
		{
			get
			{
				return vcLength;
			}
		}

		public TimeUnit VirtualChunkTrailingSilence
		{
			get
			{
				return vcTrailingSilence;
			}
		}

		public TimeUnit VirtualChunkTotalLength
		{
			get
			{
				// Adds the three parts, so a virtual chunk with 0.5s lead, 2s length and 0.5s
				// trail spans 3s.
				return VirtualChunkLeadingSilence + VirtualChunkLength + VirtualChunkTrailingSilence;
			}
		}

		public bool VirtualChunkVisible
		{
			get
			{
				// Counts silence too, while PerformVirtualChunkLayout shows the element only when
				// the length itself is positive.
				return VirtualChunkTotalLength > TimeUnit.Zero;
			}
		}

		public bool SectionNumbersVisible
		{
			get
			{
				return sectionNumbersGroupElement.Visible;
			}
			set
			{
				sectionNumbersGroupElement.Visible = value;
			}
		}
		
		public bool IsCursorWithinBounds
		{
			get
			{
				// Recomputed against the current visible area when a window is attached; without
				// one, the last computed answer is returned.
				if (window != null) {
					RectangleF visibleArea = window.VisibleArea;
					m_cursorIsWithinBounds = visibleArea.Contains (CursorRect);
				}
				return m_cursorIsWithinBounds;
			}
		}

		public bool ShowsScrollToEndButton
		{
			get
			{
				return showsScrollToEndButton;
			}
			set
			{
				if (showsScrollToEndButton != value) {
					showsScrollToEndButton = value;
					UpdateScrollButtonsVisibility ();
				}
			}
		}

		public bool ShowsScrollToCursorButtons
		{
			get
			{
				return m_showsScrollToCursorButtons;
			}
			set
			{
				if (m_showsScrollToCursorButtons != value) {
					m_showsScrollToCursorButtons = value;
					UpdateScrollButtonsVisibility ();
				}
			}
		}

		private double PointsPerSecond
		{
			get
			{
				return pointsPerSecond;
			}
			set
			{
				// Changing the zoom rebuilds the whole layout, then adjusts the scroll offset so
				// the view stays anchored, and finally clamps it to the content; the Window
				// property must be non-null here.
				if (pointsPerSecond == value) {
					return;
				}

				// The cursor's visibility and x position have to be captured before the scale
				// changes and the layout moves everything.
				bool wasCursorWithinBounds = IsCursorWithinBounds;
				float oldCursorXPos = CursorRect.X;
				double prevPointsPerSecond = pointsPerSecond;

				pointsPerSecond = value;
				// Exposed so listeners can tell that the following scroll comes from a zoom change
				// rather than from the user.
				ProgrammaticChangesOccuring = true;
				InvalidateDocumentLayout ();

				// Ratio of new to old scale; for example, 20 to 80 points per second gives 4, so
				// an offset of 150 becomes 600 when the cursor was off screen.
				float scale = (float) (value / prevPointsPerSecond);
				
				PointF scrollOffset = Window.ContentScrollOffset;
				float adjust;
				// A visible cursor keeps its on-screen x: with the cursor at 500 and the scroll at
				// 300 it sits 200 in, so if it moves to 1000 the scroll becomes 800; CursorRect
				// already reflects the new layout at this point.
				if (wasCursorWithinBounds) {
					float cursorOffset = oldCursorXPos - scrollOffset.X;
					scrollOffset.X = CursorRect.X - cursorOffset;
				} else {
					scrollOffset.X *= scale;
				}
				
				// Keeps the view from running past the content's end: a scroll of 900 with a
				// visible width of 400 and content of 1200 gives 1300, so 100 is removed and the
				// scroll becomes 800.
				adjust = scrollOffset.X + Window.VisibleArea.Width;
				if (adjust > ContentSize.Width) {
					scrollOffset.X -= adjust - ContentSize.Width;
				}

				Window.ScrollRectIntoView (new RectangleF (scrollOffset, Window.VisibleArea.Size), animate: false);
				ProgrammaticChangesOccuring = false;
			}
		}

		public TimeUnit TimeLimit
		{
			get
			{
				return timeLimit;
			}
			set
			{
				if (timeLimit != value) {
					timeLimit = value;
					// While layout is suspended, the limit is placed by the next
					// PerformViewElementLayout, which ends with PerformTimeLimitLayout.
					if (_suspendLayoutCount <= 0) {
						PerformTimeLimitLayout ();
					}
				}
			}
		}

		public int RowHeight
		{
			get
			{
				return rowHeight;
			}
			set
			{
				// Each of these size setters invalidates every section and chunk, because all
				// rectangles depend on them.
				if (rowHeight != value) {
					rowHeight = value;
					InvalidateDocumentLayout ();
				}
			}
		}
		
		public float ChunkHeight
		{
			get
			{
				return chunkHeight;
			}
			set
			{
				if (chunkHeight != value) {
					chunkHeight = value;
					InvalidateDocumentLayout ();
				}
			}
		}

		public float SectionPadding
		{
			get
			{
				return sectionPadding;
			}
			set
			{
				if (sectionPadding != value) {
					sectionPadding = value;
					InvalidateDocumentLayout ();
				}
			}
		}

		public IListEx<IViewElement> SectionElements
		{
			get
			{
				// The live child list of the sections group: one element per document section, in
				// document order, each holding its chunk elements.
				return sectionsGroupElement.ChildElements;
			}
		}

		public IAudioViewWindow Window
		{
			get
			{
				return window;
			}
			set
			{
				// Detaches from the old window before switching, so its events no longer reach
				// this object and the element tree is unbound from its root view.
				if (window != null) {
					window.XPTapped -= window_XPTapped;
					window.ClientRectangleChanged -= window_ClientRectangleChanged;
					window.VisibleAreaChanged -= window_VisibleAreaChanged;

					m_rootViewElement.View = null;
					m_rootViewElement.Window = null;
				}

				window = value;
				
				if (window != null) {
					// The root element is bound to the window and its root view before the event
					// handlers are attached and before the first layout.
					m_rootViewElement.Window = window;
					m_rootViewElement.View = window.RootView;

					window.XPTapped += window_XPTapped;
					window.ClientRectangleChanged += window_ClientRectangleChanged;
					window.VisibleAreaChanged += window_VisibleAreaChanged;

					PerformViewElementLayout ();
					// Restores the visible area recorded before the window was detached, then
					// performs any cursor scroll requested while no window was attached.
					window.ScrollRectIntoView (m_windowVisibleArea, animate: false);
					if (m_scrollIntoViewOnWindowAttached) {
						m_scrollIntoViewOnWindowAttached = false;
						ScrollCursorIntoView (animate: false);
					}
					UpdateScrollButtonsVisibility ();
				}
			}
		}
		/// <summary>
		/// True only while the PointsPerSecond setter is adjusting the scroll offset after a zoom
		/// change.
		/// </summary>
		public bool ProgrammaticChangesOccuring { get; private set; }

		public AudioView ()
		{
			// Sizes, scales and colours come from the shared preferences, and the view starts at
			// the uncompressed scale.
			Preferences prefs = Preferences.SharedInstance;

			compressedScale = prefs.AudioCompressedScale;
			uncompressedScale = prefs.AudioUncompressedScale;
			pointsPerSecond = uncompressedScale;
			rowHeight = (int) prefs.AudioRowHeight;
			chunkHeight = (float) prefs.AudioChunkHeight;
			sectionPadding = (int) prefs.SectionPadding;
			defSectionBGColour = prefs.DefaultSectionBgColour;
			defChunkColour = prefs.DefaultChunkColour;
			sectionSepColour = Color.Gray;
			shadeDifference = prefs.SectionShadeDifference;
			cursorColour = prefs.AudioCursorColour;

			m_rootViewElement = new GroupElementModel ();

			sectionsGroupElement = new GroupElementModel ();
			cursorElement = new CursorElementModel ();
			cursorElement.Colour = cursorColour;
			// The cursor stays hidden until PerformCursorLayout finds a document with sections.
			cursorElement.Visible = false;

			virtualChunkElement = new ChunkElementModel ();

			sectionNumbersGroupElement = new GroupElementModel ();
			m_visibleSectionNumberElements = new List<ISectionNumberElement> ();

			timeLimitElement = new TimeLimitElementModel ();
			// Half-transparent black shade over the part of the timeline past the time limit.
			timeLimitElement.Colour = Color.FromArgb (128, 0, 0, 0);
			timeLimitElement.Visible = false;
			
			// Sets the fixed order of the root's children: sections, virtual chunk, section
			// numbers, time limit, cursor.
			m_rootViewElement.ChildElements.Add (sectionsGroupElement);
			m_rootViewElement.ChildElements.Add (virtualChunkElement);
			m_rootViewElement.ChildElements.Add (sectionNumbersGroupElement);
			m_rootViewElement.ChildElements.Add (timeLimitElement);
			m_rootViewElement.ChildElements.Add (cursorElement);
			
			firstInvalidSectionLayout = -1;
			firstChunksNeedingLayout = new List<int> ();
			
			// The bounds list reads section element bounds live, so it always matches the last
			// layout without being updated.
			sectionBoundsList = new SectionBoundsList (this);
			_suspendLayoutCount = 0;
			showsScrollToEndButton = false;
			m_showsScrollToCursorButtons = false;
		}

		/// <summary>
		/// Moves the cursor to the specified absolute time (relative to the beginning of
		/// the document.
		/// </summary>
		public void MoveCursor (TimeUnit absoluteTime)
		{
			// With no sections, every request collapses to section 0 at time zero.
			if (document == null || !document.HasSections) {
				MoveCursor (0, TimeUnit.Zero);
				return;
			}

			// Clamps to the range from zero to the document length, so -2s becomes 0 and a time
			// past the end becomes the end; the section found then gives the time within it.
			absoluteTime = TimeUnit.Max (TimeUnit.Zero, TimeUnit.Min (absoluteTime, document.Length));
			int newCursorSection = document.GetSectionAtTime (absoluteTime);
			TimeUnit sectionStart = document.GetSectionStartTime (newCursorSection);
			TimeUnit timeWithinSection = absoluteTime - sectionStart;

			MoveCursor (newCursorSection, timeWithinSection);
		}

		/// <summary>
		/// Moves the cursor to the specified section and time within that section.
		/// </summary>
		public void MoveCursor (int newCursorSection, TimeUnit newTimeWithinSection)
		{
			if (document == null || !document.HasSections) {
				newCursorSection = 0;
				newTimeWithinSection = TimeUnit.Zero;
			} else {
				// The section index is clamped to the existing sections, and the time to the
				// section's length, which for the virtual chunk's section includes the virtual
				// chunk.
				newCursorSection = Math.Max (0, Math.Min (newCursorSection, document.Sections.Count - 1));
				TimeUnit sectionLength = GetSectionLength (newCursorSection);
				newTimeWithinSection = TimeUnit.Max (TimeUnit.Zero, TimeUnit.Min (newTimeWithinSection, sectionLength));
			}

			// The flags are set only on a real change, but layout, event firing and button updates
			// run on every call, so events held back during an update fire here.
			if ((cursorSection != newCursorSection) || (cursorTimeWithinSection != newTimeWithinSection)) {
				cursorPosChanged = true;
				cursorSectionChanged = cursorSection != newCursorSection;
				cursorSection = newCursorSection;
				cursorTimeWithinSection = newTimeWithinSection;
			}
			
			PerformViewElementLayout ();
			FireCursorMovedIfNeeded ();
			UpdateScrollButtonsVisibility ();
		}

		public void MoveCursorToRecordingPosition ()
		{
			if (document == null) {
				return;
			}
			
			// Nothing to follow when the virtual chunk's section does not exist.
			if (vcSection < 0 || vcSection >= document.Sections.Count) {
				return;
			}
			
			Section sec = document.Sections [vcSection];
			// The virtual chunk starts at the end of the section's real content, so the cursor
			// goes to the end of its silence: with a 10s section, 0.5s lead, 2s length and 0.5s
			// trail, the target is 13s.
			TimeUnit st = sec.Length;

			TimeUnit time = st + vcLeadingSilence + vcLength + vcTrailingSilence;
			MoveCursor (vcSection, time);
		}

		public void SetVirtualChunk (int section, TimeUnit leadingSilence, TimeUnit length, TimeUnit trailingSilence)
		{
			// Suspended so that the invalidations and cursor move below produce one layout, at the
			// ResumeLayout in the finally block.
			SuspendLayout ();
			try {
				int lastSec = 0;
				if (document != null) {
					lastSec = document.Sections.Count - 1;
				}

				// An index outside the document resets the virtual chunk to an empty one in
				// section 0; with no document, only section 0 passes the check.
				if (section < 0 || section > lastSec) {
					section = 0;
					leadingSilence = TimeUnit.Zero;
					length = TimeUnit.Zero;
					trailingSilence = TimeUnit.Zero;
				}
				
				if (section != vcSection || leadingSilence != vcLeadingSilence ||
				    length != vcLength || trailingSilence != vcTrailingSilence) {
					// Both the old section and the new one change width, so both are invalidated;
					// the lower index wins as the layout mark.
					InvalidateSectionLayout (vcSection);
					vcSection = section;
					vcLeadingSilence = leadingSilence;
					vcLength = length;
					vcTrailingSilence = trailingSilence;
					InvalidateSectionLayout (vcSection);

					// While following, the cursor tracks the new end of the virtual chunk.
					if (CursorFollowsRecording) {
						MoveCursorToRecordingPosition ();
					}
					
					UpdateVirtualChunkProperties ();
					PerformViewElementLayout ();
				}
			} finally {
				ResumeLayout ();
			}
		}

		public void SetVirtualChunkColour (OptionalColour newColour, bool animate)
		{
			if (!vcColour.Equals (newColour)) {
				vcColour = newColour;
				// With animate false, window animations are suspended around the recolour so the
				// change is immediate.
				if (!animate) {
					SuspendAnimations ();
				}
				
				try {
					UpdateVirtualChunkProperties ();
				} finally {
					if (!animate) {
						ResumeAnimations ();
					}
				}
			}
		}

		/// <summary>
		/// Gets the section containing the specified coordinates, taking into account the
		/// padding at the  beginning and end of each section.
		/// </summary>
		public int GetSectionContainingPoint (PointF pt)
		{
			return GetSectionContainingPoint (pt.X, pt.Y);
		}

		/// <summary>
		/// Gets the section containing the specified coordinates, taking into account the
		/// padding at the  beginning and end of each section.
		/// </summary>
		public int GetSectionContainingPoint (float x, float y)
		{
			// With no sections, every point maps to section 0.
			if (document == null || !document.HasSections) {
				return 0;
			}

			int lastSec = document.Sections.Count - 1;
			float firstSecLeft, lastSecRight;
			firstSecLeft = sectionBoundsList [0].Left;
			lastSecRight = sectionBoundsList [lastSec].Right;

			// Points left of the first section go to the first section, and points at or past the
			// right edge of the last one go to the last; section bounds include their padding on
			// both sides.
			if (x < firstSecLeft) {
				return 0;
			} else if (x >= lastSecRight) {
				return lastSec;
			}

			// Binary search over section bounds by x: the comparator returns -1 left of a section,
			// 1 at or past its right edge and 0 inside, so with sections at [0,100) and [100,250),
			// x = 150 gives 1.
			int found = BinarySearch<RectangleF, float>.Search (
				delegate (RectangleF item, float searchTerm) {
				if (searchTerm < item.Left) {
					return -1;
				} else if (searchTerm >= item.Right) {
					return 1;
				} else {
					return 0;
				}
			}, sectionBoundsList, x);

			// A negative result from the search falls back to the first section.
			if (found < 0) {
				found = 0;
			}

			return found;
		}

		/// <summary>
		/// Converts the specified coordinates to a section index and time relative to the beginning 
		/// of that section. 
		/// </summary>
		/// <remarks>
		/// This method does not take the virtual chunk into account.
		/// </remarks>
		public void GetSectionAndTimeForPoint (PointF pt, out int sectionIndex, 
		                                       out TimeUnit timeWithinSection)
		{
			// Outputs default to section 0 at time zero, and stay that way when there is no
			// document or no sections.
			sectionIndex = 0;
			timeWithinSection = TimeUnit.Zero;
			
			if (document == null || !document.HasSections) {
				return;
			}

			sectionIndex = GetSectionContainingPoint (pt);
			RectangleF secRect = sectionBoundsList [sectionIndex];
			TimeUnit sectionLen = GetSectionLength (sectionIndex);
			// Subtracts the section's left edge and its leading padding: with left 100, padding 10
			// and x 235, x becomes 125, and at 50 points per second that is 2.5s.
			float x = pt.X - (secRect.Left + sectionPadding);
			
			// Convert to seconds
			timeWithinSection = TimeUnit.FromSecondsDouble (x / pointsPerSecond);
			// Clamped to GetSectionLength, which for the virtual chunk's section includes the
			// virtual chunk.
			timeWithinSection = TimeUnit.Max (TimeUnit.Zero, TimeUnit.Min (timeWithinSection, sectionLen));
		}

		/// <summary>
		/// Determines whether the cursor is presently within the virtual chunk.
		/// </summary>
		public bool IsCursorInVirtualChunk ()
		{
			return IsTimeInVirtualChunk (cursorSection, cursorTimeWithinSection);
		}

		/// <summary>
		/// Determines whether the specified time (within section) falls within the virtual chunk.
		/// </summary>
		/// <param name="sectionIndex">Section.</param>
		/// <param name="timeWithinSection">Time within section.</param>
		public bool IsTimeInVirtualChunk (int sectionIndex, TimeUnit timeWithinSection)
		{
			if (document == null || !document.HasSections) {
				return false;
			}

			if (vcSection < 0 || vcSection >= document.Sections.Count) {
				return false;
			}
			
			// A virtual chunk of zero total length never contains the cursor.
			if (!VirtualChunkVisible) {
				return false;
			}
			
			// The range starts at the end of the section's real content and includes both ends,
			// leading silence and trailing silence.
			TimeUnit start = document.Sections [vcSection].Length;
			TimeUnit end = start + vcLeadingSilence + vcLength + vcTrailingSilence;
			return sectionIndex == vcSection && timeWithinSection >= start && timeWithinSection <= end;
		}


		/// <summary>
		/// Returns the absolute chunk index of the chunk at the cursor position.
		/// </summary>
		/// <remarks>
		/// Returns <c>-1</c> if the chunk cannot be determined.
		/// </remarks>
		/// <returns>The chunk at cursor.</returns>
		public int GetChunkAtCursor ()
		{
			if (document == null || !document.HasSections) {
				return -1;
			}
			
			if (cursorSection < 0 || cursorSection >= document.Sections.Count) {
				return -1;
			}
			
			if (!document.Sections [cursorSection].HasChunks) {
				return -1;
			}
			
			// The chunk found within the cursor's section is converted to an index counted across
			// all sections.
			RelChunkIndex relChunkIndex = document.GetChunkAtTime (cursorSection, cursorTimeWithinSection);
			int absChunkIndex = document.GetAbsoluteChunkIndex (relChunkIndex);
			return absChunkIndex;
		}

		/// <summary>
		/// Scrolls the containing view as necessary so the cursor is visible.
		/// </summary>
		/// <param name="animate">If set to <c>true</c>, animate the scrolling.</param>
		public void ScrollCursorIntoView (bool animate)
		{
			// With no window attached, the scroll is remembered and performed by the Window
			// setter.
			if (window == null) {
				m_scrollIntoViewOnWindowAttached = true;
				return;
			}
			RectangleF cursorRect = CursorRect;
			// Widens the target by the padding on both sides so some margin around the cursor is
			// shown.
			cursorRect.Width += (sectionPadding * 2.0f);
			cursorRect.X -= sectionPadding;
			window.ScrollRectIntoView (cursorRect, animate);
		}

		public void MoveCursorToStartOfChunk (int absChunkIndex, bool skipSilence)
		{
			if (Document == null || !Document.HasChunks) {
				return;
			}
			TimeUnit chunkStart = document.GetChunkStartTime (absChunkIndex);
			if (skipSilence) {
				// Skipping silence puts the cursor where the chunk's audible part begins.
				chunkStart += document.AllChunks [absChunkIndex].LeadingSilence;
			}
			MoveCursor (chunkStart);
		}

		public void MoveCursorToStartOfChunk (int absChunkIndex)
		{
			MoveCursorToStartOfChunk (absChunkIndex, skipSilence: false);
		}
		
		public void MoveCursorLeft ()
		{
			if (Document == null || !Document.HasChunks) {
				return;
			}
			
			// The virtual chunk's absolute index is the one a chunk appended to its section would
			// get, one past that section's last real chunk, or -1 when there is no visible virtual
			// chunk.
			int absVCChunkIndex;
			if (VirtualChunkVisible && vcSection >= 0 && vcSection < Document.Sections.Count) {
				absVCChunkIndex = Document.GetAbsoluteChunkIndex (vcSection, Document.Sections [vcSection].Chunks.Count);
			} else {
				absVCChunkIndex = -1;
			}

			Section sec = Document.Sections [cursorSection];
			
			if (IsCursorInVirtualChunk ()) {
				// Move into non-virtual chunk if exists, otherwise start of virtual chunk or start of section
				if (absVCChunkIndex == 0) {
					MoveCursor (cursorSection, TimeUnit.Zero);
				} else {
					// Following is turned off first so the cursor is no longer tied to the virtual
					// chunk, then it moves to the audible start of the last real chunk.
					CursorFollowsRecording = false;
					MoveCursorToStartOfChunk (absVCChunkIndex - 1, skipSilence: true);
				}
			} else {
				int absChunkIndex = Document.GetAbsChunkIndexAtTime (CursorAbsoluteTime);
				TimeUnit curChunkStart = Document.GetChunkStartTime (absChunkIndex) + Document.AllChunks [absChunkIndex].LeadingSilence;
				// Within one second after a chunk's audible start the cursor jumps to the previous
				// chunk, otherwise it goes back to this chunk's start: with a start at 20s, 20.4s
				// moves back a chunk and 22s moves to 20s.
				if (CursorAbsoluteTime < (curChunkStart + TimeUnit.FromSecondsDouble (1.0))) {
					// Within one second of current chunk start, move to start of previous chunk
					if (absChunkIndex == absVCChunkIndex) {
						// At virtual chunk start
						CursorFollowsRecording = true;
					} else if (absChunkIndex == 0) {
						// At start of section
						MoveCursor (cursorSection, TimeUnit.Zero);
					} else {
						MoveCursorToStartOfChunk (absChunkIndex - 1, skipSilence: true);
					}
				} else {
					// Within current chunk, move to start of chunk
					MoveCursorToStartOfChunk (absChunkIndex, skipSilence: true);
				}
			}
			
			ScrollCursorIntoView (animate: true);
		}

		public void MoveCursorRight ()
		{
			if (Document == null || !Document.HasChunks) {
				return;
			}

			int absVCChunkIndex;
			if (VirtualChunkVisible && vcSection >= 0 && vcSection < Document.Sections.Count) {
				absVCChunkIndex = Document.GetAbsoluteChunkIndex (vcSection, Document.Sections [vcSection].Chunks.Count);
			} else {
				absVCChunkIndex = -1;
			}
			Section section = Document.Sections [cursorSection];
			
			if (IsCursorInVirtualChunk ()) {
				// The virtual chunk's audible part begins after its leading silence, counted from
				// the end of the section's real content.
				TimeUnit vcStart = section.Length + vcLeadingSilence;
				if (CursorTimeWithinSection < vcStart) {
					// We are within the 'leading silence' of the virtual chunk. Advance the cursor to vcStart
					MoveCursor (CursorSection, vcStart);
				} else if (CursorFollowsRecording) {
					// Already following the recording; move to the chunk at the virtual chunk index if it exists
					if (absVCChunkIndex < Document.AllChunks.Count) {
						MoveCursorToStartOfChunk (absVCChunkIndex, skipSilence: true);
					}
				} else {
					// Lock to follow recording
					CursorFollowsRecording = true;
				}
			} else {
				int absChunkIndex = Document.GetAbsChunkIndexAtTime (CursorAbsoluteTime);
				TimeUnit curChunkStart = Document.GetChunkStartTime (absChunkIndex) + Document.AllChunks [absChunkIndex].LeadingSilence;
				// A cursor inside a chunk's leading silence moves to that chunk's audible start.
				if (CursorAbsoluteTime < curChunkStart) {
					// Move to start of chunk (skipping leading silence)
					MoveCursor (curChunkStart);
				} else {
					// Setting CursorFollowsRecording to true moves the cursor to the end of the
					// virtual chunk, through its property setter.
					int nextChunkIndex = absChunkIndex + 1;
					if (nextChunkIndex == absVCChunkIndex) {
						// At end of last chunk, move to beginning of 'virtual' chunk
						CursorFollowsRecording = true;
					} else if (nextChunkIndex >= Document.AllChunks.Count) {
						// At last chunk, no further chunks or virtual chunk - move to end of section
						MoveCursor (CursorSection, section.Length);
					} else {
						// Within current chunk, move to start of next chunk
						MoveCursorToStartOfChunk (nextChunkIndex, skipSilence: true);
					}
				}
			}
			
			ScrollCursorIntoView (animate: true);
		}

		public void ScrollToFollowRecordPosition ()
		{
			// When already following, this only scrolls; otherwise turning following on moves and
			// scrolls the cursor.
			if (CursorFollowsRecording) {
				ScrollCursorIntoView (animate: true);
			} else {
				CursorFollowsRecording = true;
			}
		}

		public void SuspendLayout ()
		{
			// Calls nest; each call must be matched by one ResumeLayout.
			_suspendLayoutCount++;
		}

		public void ResumeLayout ()
		{
			// Extra calls while the counter is already zero are ignored, so the count never goes
			// negative.
			if (_suspendLayoutCount > 0) {
				_suspendLayoutCount--;
				if (_suspendLayoutCount == 0) {
					// If this represents the "true resume" - cause a layout to
					// occur, to incorporate all the changes that occurred while
					// suspended
					PerformViewElementLayout ();
				}
			}
		}

		public void ToggleZoom ()
		{
			// Exact comparison: any scale other than the compressed one, including the
			// uncompressed one, switches to the compressed scale.
			if (PointsPerSecond == compressedScale) {
				PointsPerSecond = uncompressedScale;
			} else {
				PointsPerSecond = compressedScale;
			}
		}

		public void RequestLayout ()
		{
			PerformViewElementLayout ();
		}

		// Event firing methods
		protected virtual void OnCursorMoved (EventArgs e)
		{
			if (CursorMoved != null) {
				CursorMoved (this, e);
			}
		}
		
		protected virtual void OnCursorSectionChanged (EventArgs e)
		{
			if (CursorSectionChanged != null) {
				CursorSectionChanged (this, e);
			}
		}

		protected virtual void OnContentSizeChanged (EventArgs e)
		{
			if (ContentSizeChanged != null) {
				ContentSizeChanged (this, e);
			}
		}
		
		// Event listeners for document model events
		void AddDocumentEventHandlers (Document document)
		{
			// These six handlers must match RemoveDocumentEventHandlers exactly so a replaced
			// document stops updating this view.
			document.SectionsChanged += document_HandleSectionsChanged;
			document.SectionContentsChanged += document_HandleSectionContentsChanged;
			document.UpdatingChanged += document_UpdatingChanged;
			document.ChunkUpdated += document_ChunkUpdated;
			document.SectionUpdated += document_SectionUpdated;
			document.TextChanged += document_TextChanged;
		}

		void RemoveDocumentEventHandlers (Document document)
		{
			document.SectionsChanged -= document_HandleSectionsChanged;
			document.SectionContentsChanged -= document_HandleSectionContentsChanged;
			document.UpdatingChanged -= document_UpdatingChanged;
			document.ChunkUpdated -= document_ChunkUpdated;
			document.SectionUpdated -= document_SectionUpdated;
			document.TextChanged -= document_TextChanged;
		}

		// Layout and property update calls
		void UpdateCursorProperties ()
		{
			cursorElement.Colour = cursorColour;
		}

		void UpdateSectionProperties ()
		{
			// Pending property work is dropped when there is no document, and deferred while the
			// document is updating; document_UpdatingChanged runs this again when updating ends.
			if (document == null) {
				firstInvalidSectionProperties = -1;
				return;
			}
			
			if (document.Updating) {
				return;
			}
			
			if (firstInvalidSectionProperties < 0) {
				return;
			}
			
			// Recomputes from the lowest invalid section to the end, since each section's default
			// background alternates by index parity and depends on whether it is the last one.
			for (int secIndex = firstInvalidSectionProperties; secIndex < document.Sections.Count; secIndex++) {
				SetSectionProperties (secIndex);
			}
			
			firstInvalidSectionProperties = -1;
		}

		void SetSectionNumberProperties (int sectionIndex)
		{
			// Section numbers are shown one-based, so index 0 is labelled "1".
			ISectionNumberElement secNumElement = sectionNumbersGroupElement.ChildElements [sectionIndex] as ISectionNumberElement;
			Section section = document.Sections [sectionIndex];
			secNumElement.Text = (sectionIndex + 1).ToString ();

			Color sectionColour = GetSectionBackgroundColour (sectionIndex);
			Color contrastingSectionColour = ViewColours.GetContrastingSectionColour (sectionColour);
			
			Color outlineColour, fillColour;
			// Sections without notes text blend the label into the section background, and
			// sections with notes get a contrasting fill; the text colour then follows the fill's
			// lightness.
			if (section.NotesText.IsEmpty) {
				// use background colour of panel to obscure outline at top
				fillColour = sectionColour;
				outlineColour = ViewColours.HighlightLighten (fillColour) ? Color.White : Color.Black;
			} else {
				fillColour = contrastingSectionColour;
				outlineColour = ViewColours.GetChunkOutlineColour (fillColour);
			}
			
			Color textColour = ViewColours.HighlightLighten (fillColour) ? Color.White : Color.Black;
			secNumElement.FillColour = fillColour;
			secNumElement.BorderColour = outlineColour;
			secNumElement.TextColour = textColour;

			// With a window attached, the label is repositioned right away.
			if (window != null) {
				PerformSectionNumberLayout (window.VisibleArea, sectionIndex, sectionIndex);
			}
		}

		void SetSectionProperties (int sectionIndex)
		{
			// Assumes the section element at this index already exists, which
			// HandleSectionsInserted ensures before invalidating properties.
			ISectionElement section = sectionsGroupElement.ChildElements [sectionIndex] as ISectionElement;

			Color sectionBGColour = GetSectionBackgroundColour (sectionIndex);
			section.BackgroundColour = sectionBGColour;
			section.BorderColour = Color.FromArgb (178, 0, 0, 0);
			section.BorderWidth = 1.0f / PlatformUtilsBase.SharedInstance.UIScale;

			// Don't show a border below the last section
			if (sectionIndex == (document.Sections.Count - 1)) {
				section.BorderColour = Color.Transparent;
			} else {
				section.BorderColour = sectionSepColour;
			}

			SetSectionNumberProperties (sectionIndex);
		}

		void SetChunkColours (IChunkElement chunkElement, OptionalColour optColour, bool isSilenceChunk)
		{
			// The outline is derived from the chunk's own or default colour before a silence
			// chunk's fill becomes transparent, so silence chunks keep a visible outline.
			Color colour = optColour.IsDefault ? defChunkColour : optColour.Colour;
			Color outlineColour = ViewColours.GetChunkOutlineColour (colour);

			if (isSilenceChunk) {
				colour = Color.Transparent;
			}
			
			if (ChunkGradientsEnabled) {
				Color topColour, bottomColour;

				ViewColours.GetGradientColours (colour, out topColour, out bottomColour);
				// The gradient colours are passed bottom first, then top, after the outline.
				chunkElement.SetColours (outlineColour, bottomColour, topColour);
			} else {
				chunkElement.SetColours (outlineColour, colour);
			}
		}

		void UpdateChunkProperties (RelChunkIndex chunkIndex)
		{
			// The relative index has to be valid for both the element tree and the document, so
			// this is called only after the matching elements exist.
			IViewElement section = sectionsGroupElement.ChildElements [chunkIndex.Section];
			IChunkElement chunkElement = section.ChildElements [chunkIndex.IndexWithinSection] as IChunkElement;
			Section docSection = document.Sections [chunkIndex.Section];
			Chunk chunk = docSection.Chunks [chunkIndex.IndexWithinSection];

			SetChunkColours (chunkElement, chunk.OptColour, chunk.IsSilenceChunk);
		}

		void UpdateChunkProperties ()
		{
			// Walks the view elements rather than the document, recolouring each chunk element
			// that currently exists.
			for (int section = 0; section < sectionsGroupElement.ChildElements.Count; section++) {
				IViewElement sectionElement = sectionsGroupElement.ChildElements [section];
				for (int chunk = 0; chunk < sectionElement.ChildElements.Count; chunk++) {
					UpdateChunkProperties(new RelChunkIndex(section, chunk));
				}
			}
		}

		void UpdateVirtualChunkProperties ()
		{
			// The virtual chunk is coloured like a normal chunk, then made partly transparent.
			SetChunkColours (virtualChunkElement, vcColour, isSilenceChunk: false);
			virtualChunkElement.Opacity = ViewColours.VIRTUAL_CHUNK_ALPHA;
		}

		Color GetSectionBackgroundColour (int sectionIndex)
		{
			Color sectionBgColour;
			Section section = document.Sections [sectionIndex];
			// Sections with no explicit colour use the default, and odd indexes get a shade that
			// differs by shadeDifference; an explicit colour overrides both.
			if (section.OptBgColour.IsDefault) {
				sectionBgColour = defSectionBGColour;
				if ((sectionIndex % 2) == 1) {
					sectionBgColour = ViewColours.GetAlternateSectionBg (shadeDifference, sectionBgColour);
				}
			} else {
				sectionBgColour = section.OptBgColour.Colour;
			}
			return sectionBgColour;
		}
		
		void InvalidateDocumentLayout ()
		{
			if (document == null) {
				return;
			}
			// Suspends layout so that marking every section and chunk as invalid costs one layout,
			// run when layout resumes.
			SuspendLayout ();
			try {
				for (int i = 0; i < document.Sections.Count; i++) {
					InvalidateSectionLayout (i);
					InvalidateChunkLayout (new RelChunkIndex(i, 0));
				}
			} finally {
				ResumeLayout ();
			}
		}

		void InvalidateSectionLayout (int sectionIndex)
		{
			// Only lowers the mark: with the mark at 5, invalidating 7 does nothing, while
			// invalidating 2 moves it to 2 and attempts a layout.
			if (firstInvalidSectionLayout == -1 || sectionIndex < firstInvalidSectionLayout) {
				firstInvalidSectionLayout = sectionIndex;
				PerformViewElementLayout ();
			}
		}

		void InvalidateSectionProperties (int sectionIndex)
		{
			if (firstInvalidSectionProperties == -1 || sectionIndex < firstInvalidSectionProperties) {
				firstInvalidSectionProperties = sectionIndex;
				UpdateSectionProperties ();
			}
		}

		void InvalidateChunkLayout (RelChunkIndex chunkIndex)
		{
			int secIndex = chunkIndex.Section;
			int chunkIndexWithinSection = chunkIndex.IndexWithinSection;
			
			// Sections without a tracking entry are ignored; when the index is lower than the
			// current mark or no mark is set, the mark moves and a layout is attempted.
			if (secIndex >= 0 && secIndex < firstChunksNeedingLayout.Count) {
				if (firstChunksNeedingLayout [secIndex] == -1 || firstChunksNeedingLayout [secIndex] > chunkIndexWithinSection) {
					firstChunksNeedingLayout [secIndex] = chunkIndexWithinSection;
					PerformViewElementLayout ();
				}
			}
		}

		void PerformCursorLayout ()
		{
			if (document == null || !document.HasSections) {
				cursorElement.Visible = false;
				return;
			}
			
			RectangleF sectionRect = sectionBoundsList [cursorSection];
			// The cursor is 2 points wide, centred on its time and snapped to pixels: 3s at 40
			// points per second gives 120 minus 1, plus the section's left edge and its padding.
			RectangleF cursorRect = new Rectangle ();
			cursorRect.Height = rowHeight;
			cursorRect.Width = 2;
			float uiScale = PlatformUtilsBase.SharedInstance.UIScale;
			cursorRect.X = sectionRect.Left + sectionPadding + GraphicsUtils.SnapToPixel ((float) (cursorTimeWithinSection.Seconds * pointsPerSecond - cursorRect.Width / 2.0f), uiScale);
			// Vertically centred in the section, with rows of rowHeight.
			cursorRect.Y = GraphicsUtils.SnapToPixel ((sectionRect.Height - cursorRect.Height) / 2.0f, uiScale);
			cursorElement.Bounds = cursorRect;
			cursorElement.Visible = true;
		}

		void PerformVirtualChunkLayout ()
		{
			// Hidden when the document has no sections, the section is out of range, or the length
			// without silence is not positive.
			if (document == null || !document.HasSections || vcSection < 0 || vcSection >= document.Sections.Count || vcLength <= TimeUnit.Zero) {
				virtualChunkElement.Visible = false;
				return;
			}
			
			RectangleF prevVcRect = vcRect;
			Section section = document.Sections [vcSection];
			RectangleF secRect = sectionBoundsList [vcSection];
			
			// Drawn only over the audible part, after the section's real content and the leading
			// silence, and then moved by the section's offset.
			TimeUnit start = section.Length + vcLeadingSilence;
			TimeUnit end = start + vcLength;
			vcRect = GetChunkRectangle (secRect.Height, start, end);
			vcRect.Offset (secRect.Location);
			
			// Animates only when the left edge stays put and the right edge moves left; any other
			// change is applied with animations suspended.
			bool animate = (vcRect.Left == prevVcRect.Left && vcRect.Right < prevVcRect.Right);
			
			// A moved left edge hides the element before its bounds jump; it is shown again at the
			// end of this method.
			if (vcRect.Left != prevVcRect.Left) {
				virtualChunkElement.Visible = false;
			}
			
			if (!prevVcRect.Equals (vcRect)) {
				if (animate) {
					virtualChunkElement.Bounds = vcRect;
				} else {
					SuspendAnimations ();
					try {
						virtualChunkElement.Bounds = vcRect;
					} finally {
						ResumeAnimations ();
					}
				}
			}
			
			virtualChunkElement.Visible = true;
		}

		void PerformViewElementLayout ()
		{
			// Bails out while suspended, while the document is updating, or with no document or
			// window; the invalid marks stay set so a later call catches up.
			if (_suspendLayoutCount > 0 || document == null || document.Updating || window == null) {
				return;
			}
			
			RectangleF windowVisibleArea = window.VisibleArea;
			window.SuspendAnimations ();
			try {
				// used for tracking previous section's right-most co-ordinate
				float prevMaxX = 0;
				
				RectangleF clientRect = window.ClientRectangle;

				int lastSectionIndex = document.Sections.Count - 1;
				
				for (int section = 0; section < document.Sections.Count; section++) {
					IViewElement sectionElement = sectionsGroupElement.ChildElements [section];

					// Sections from the mark onward are placed end to end, each starting at the
					// previous section's right edge, at full client height and with a width from
					// GetSectionWidth.
					if (firstInvalidSectionLayout >= 0 && section >= firstInvalidSectionLayout) {
						RectangleF bounds = new RectangleF ();
						bounds.X = prevMaxX;
						bounds.Y = clientRect.Top;
						bounds.Width = GetSectionWidth (section);
						bounds.Height = clientRect.Height;
						sectionElement.Bounds = bounds;
						
						// store the right-most co-ordinate so we can figure out the
						// leftover size of the content area
						prevMaxX = bounds.Right;
					} else if (section == firstInvalidSectionLayout - 1) {
						prevMaxX = sectionElement.Bounds.Right;
					}

					// Chunk layout runs for every section, but returns at once for sections with
					// no pending chunk work.
					PerformChunkLayout (section);
				}
				
				UpdateContentWidth ();
				
				RectangleF contentRect = new RectangleF (PointF.Empty, ContentSize);
				// If content width is smaller than visible area, grow the bg rectangle to fill the background
				if (contentRect.Right < windowVisibleArea.Width) {
					contentRect.Width = windowVisibleArea.Width;
				}
				// Update bg rectangles - ensure bg rectangle matches content area width in both cases.
				if (lastSectionIndex >= 0) {
					sectionsGroupElement.BackgroundColour = GetSectionBackgroundColour (lastSectionIndex);
				}
				sectionsGroupElement.Bounds = contentRect;
				sectionNumbersGroupElement.Bounds = contentRect;

				if (firstInvalidSectionLayout >= 0) {
					// Numbers are repositioned only from the lowest recomputed section to the last
					// one.
					PerformSectionNumberLayout (windowVisibleArea, firstInvalidSectionLayout, lastSectionIndex);
				}
				firstInvalidSectionLayout = -1;

				PerformCursorLayout ();
				PerformTimeLimitLayout ();
			} finally {
				window.ResumeAnimations ();
			}
			
			// Runs after animations resume so it can decide on its own whether to animate.
			PerformVirtualChunkLayout ();
		}

		void UpdateContentWidth ()
		{
			SizeF newContentSize = SizeF.Empty;
			// An empty document gives an empty size; otherwise the last section's right and bottom
			// edges define the content, because sections are laid out left to right.
			if (document != null && document.HasSections) {
				int lastSectionIndex = document.Sections.Count - 1;
				IViewElement lastSection = sectionsGroupElement.ChildElements [lastSectionIndex];
				RectangleF bounds = lastSection.Bounds;
				newContentSize = new SizeF (bounds.Right, bounds.Bottom);
			}
			ContentSize = newContentSize;
		}

		void PerformChunkLayout (int sectionIndex)
		{
			if (firstChunksNeedingLayout [sectionIndex] < 0) {
				return;
			}
			
			Section section = document.Sections [sectionIndex];
			IViewElement sectionElement = sectionsGroupElement.ChildElements [sectionIndex];
			RectangleF clientRect = window.ClientRectangle;
			float height = clientRect.Height;

			// Recomputes chunks from the lowest invalid one to the end of the section, excluding
			// silence, in coordinates relative to the section element, then clears the mark.
			for (int chunkIndex = firstChunksNeedingLayout [sectionIndex]; chunkIndex < section.Chunks.Count; chunkIndex++) {
				IViewElement chunk = sectionElement.ChildElements [chunkIndex];

				chunk.Bounds = GetChunkRectangle (height, new RelChunkIndex(sectionIndex, chunkIndex), false);
			}
			
			firstChunksNeedingLayout [sectionIndex] = -1;
		}

		void PerformSectionNumberLayout ()
		{
			// Hides every number shown by the last pass, then shows only those for the sections
			// under the visible area's left and right edges.
			foreach (ISectionNumberElement element in m_visibleSectionNumberElements) {
				element.Visible = false;
			}

			m_visibleSectionNumberElements.Clear ();

			RectangleF visibleArea = window.VisibleArea;

			float vaLeft = visibleArea.Left;
			float vaRight = visibleArea.Right;

			int firstSection = GetSectionContainingPoint (new PointF (vaLeft, 0.0f));
			int lastSection = GetSectionContainingPoint (new PointF (vaRight, 0.0f));

			PerformSectionNumberLayout (visibleArea, firstSection, lastSection);
		}

		void PerformSectionNumberLayout (RectangleF visibleArea, int firstSection, int lastSection)
		{
			if (document == null || !document.HasSections) {
				return;
			}

			for (int i = firstSection; i <= lastSection; i++) {
				ISectionNumberElement element = sectionNumbersGroupElement.ChildElements [i] 
					as ISectionNumberElement;
				
				RectangleF fr = new RectangleF();
				fr.Size = element.GetPreferredSize ();

				RectangleF sectionBounds = sectionBoundsList [i];

				// Pins the label to the visible left edge but keeps it inside its section: for a
				// section spanning 100 to 400 with a label 30 wide, a visible left of 250 gives
				// 250 and a visible left of 380 gives 370.
				fr.X = Math.Max (visibleArea.Left, sectionBounds.Left);
				fr.X = Math.Min ((sectionBounds.Right - fr.Width), fr.X);
				fr.Y = 0f;
				element.Bounds = fr;
				element.Visible = true;
				m_visibleSectionNumberElements.Add (element);
			}
		}

		void PerformTimeLimitLayout ()
		{
			if (window == null) {
				return;
			}

			// Hidden when there are no chunks or when the limit is not positive or is at or past
			// the document's end.
			if (document == null || !document.HasChunks || timeLimit <= TimeUnit.Zero || timeLimit >= document.Length) {
				timeLimitElement.Visible = false;
				return;
			}
			
			int section = document.GetSectionAtTime (timeLimit);
			RectangleF sectionRect = sectionBoundsList [section];
			
			TimeUnit sectionStart = document.GetSectionStartTime (section);
			TimeUnit timeWithinSection = timeLimit - sectionStart;
			
			RectangleF limitRect = new Rectangle ();
			float uiScale = PlatformUtilsBase.SharedInstance.UIScale;
			// The shade starts at the limit's x in its section and runs to the content's right
			// edge, at the window's full height.
			limitRect.X = sectionRect.Left + sectionPadding + GraphicsUtils.SnapToPixel ((float) (timeWithinSection.Seconds * pointsPerSecond), uiScale);
			limitRect.Y = 0.0f;
			limitRect.Height = window.ClientSize.Height;
			limitRect.Width = contentSize.Width - limitRect.X;
			timeLimitElement.Bounds = limitRect;
			timeLimitElement.Visible = true;
		}

		// Section Layout methods
		TimeUnit GetSectionLength (int sectionIndex)
		{
			if (document == null) {
				return TimeUnit.Zero;
			}
			TimeUnit sectionLen = document.Sections [sectionIndex].Length;
			// The virtual chunk's section is longer by the virtual chunk's total length, so widths
			// and cursor clamping make room for it.
			if (vcSection == sectionIndex) {
				sectionLen = sectionLen + vcLeadingSilence + vcLength + vcTrailingSilence;
			}
			return sectionLen;
		}

		RectangleF GetChunkRectangle (float sectionHeight, TimeUnit start, TimeUnit end)
		{
			float uiScale = PlatformUtilsBase.SharedInstance.UIScale;
			// Converts times to x positions after the leading padding and snaps them to pixels: 1s
			// to 2.5s at 40 points per second with padding 10 gives x 50 to 110, a width of 60.
			float xPos = sectionPadding + GraphicsUtils.SnapToPixel ((float) (start.Seconds * pointsPerSecond), uiScale);
			float xEnd = sectionPadding + GraphicsUtils.SnapToPixel ((float) (end.Seconds * pointsPerSecond), uiScale);
			float width = (xEnd - xPos);

			// Centred vertically, so a 100-high section with 40-high chunks gives y = 30.
			float yPos = GraphicsUtils.SnapToPixel ((sectionHeight - chunkHeight) / 2, uiScale);

			RectangleF rect = new RectangleF (xPos, yPos, width, chunkHeight);
			
			return rect;
		}
		
		RectangleF GetChunkRectangle (float sectionHeight, RelChunkIndex relChunkIndex, bool includeSilence)
		{
			Chunk chunk = document.GetChunkAtIndex (relChunkIndex, returnNull: false);
			TimeUnit chunkStart = document.GetChunkTimeWithinSection (relChunkIndex);
			TimeUnit chunkEnd;
			// Without silence, the rectangle starts after the leading silence and spans only the
			// chunk's Length; with silence, it spans the chunk's TotalLength from its start.
			if (!includeSilence) {
				chunkStart += chunk.LeadingSilence ;
				chunkEnd = chunkStart + chunk.Length;
			} else {
				chunkEnd = chunkStart + chunk.TotalLength;
			}
			return GetChunkRectangle (sectionHeight, chunkStart, chunkEnd);
		}

		float GetSectionWidth (int sectionIndex)
		{
			float uiScale = PlatformUtilsBase.SharedInstance.UIScale;
			TimeUnit sectionLen = GetSectionLength (sectionIndex);
			// Width is the length times the scale plus padding at both ends, snapped to pixels: 5s
			// at 40 points per second with padding 10 gives 220.
			float w = GraphicsUtils.SnapToPixel ((float) (sectionLen.Seconds * pointsPerSecond) + sectionPadding * 2.0f, uiScale);

			return w;
		}

		void FireCursorMovedIfNeeded ()
		{
			// Each flag is cleared only when its event is raised, so both stay pending while the
			// document is updating.
			if (cursorPosChanged && document != null && !document.Updating) {
				cursorPosChanged = false;
				OnCursorMoved (new EventArgs ());
			}
			
			if (cursorSectionChanged && document != null && !document.Updating) {
				cursorSectionChanged = false;
				OnCursorSectionChanged (new EventArgs ());
			}
		}

		void HandleChunksInserted (int sectionIndex, int firstChunkIndexInSection, int chunkCount)
		{
			// Wrapped in BeginUpdate and EndUpdate; while the document reports Updating, layout
			// and property refresh return early.
			document.BeginUpdate ();
			try {
				Section section = document.Sections [sectionIndex];
				ISectionElement sectionElement = sectionsGroupElement.ChildElements [sectionIndex] as ISectionElement;
				
				IChunkElement[] chunkElements = new IChunkElement[chunkCount];
				for (int i = 0; i < chunkCount; i++) {
					chunkElements [i] = new ChunkElementModel ();
				}
				
				// Elements are inserted at the same positions as the new chunks so element indexes
				// keep matching document chunk indexes.
				sectionElement.ChildElements.InsertRange (firstChunkIndexInSection, chunkElements);
				
				for (int i = 0; i < chunkCount; i++) {
					RelChunkIndex chunkIndex = new RelChunkIndex(sectionIndex, (firstChunkIndexInSection + i));
					InvalidateChunkLayout (chunkIndex);
					UpdateChunkProperties (chunkIndex);
				}
			} finally {
				document.EndUpdate ();
			}
		}

		void HandleChunksRemoved (int sectionIndex, int firstChunkIndexInSection, int chunkCount)
		{
			ISectionElement sectionElement = sectionsGroupElement.ChildElements [sectionIndex] as ISectionElement;
			// Chunks after the removed range shift down, so layout is invalidated from the first
			// removed position.
			sectionElement.ChildElements.RemoveRange (firstChunkIndexInSection, chunkCount);
			InvalidateChunkLayout (new RelChunkIndex (sectionIndex, firstChunkIndexInSection));
		}

		void HandleSectionsInserted (int firstSectionIndex, int sectionCount)
		{
			// Three lists must stay aligned with the document's sections: section elements, chunk
			// layout marks and section number elements.
			document.BeginUpdate ();
			try {
				ISectionElement[] sectionElements = new ISectionElement[sectionCount];
				for (int i = 0; i < sectionCount; i++) {
					sectionElements [i] = new SectionElementModel ();
				}
				sectionsGroupElement.ChildElements.InsertRange (firstSectionIndex, sectionElements);
				
				// The new marks start at 0 from the array's default, so every chunk in an inserted
				// section gets laid out.
				int[] newChunksNeedingLayout = new int[sectionCount];
				
				firstChunksNeedingLayout.InsertRange (firstSectionIndex, newChunksNeedingLayout);
				
				ISectionNumberElement[] sectionNumberElements = new ISectionNumberElement[sectionCount];
				for (int i = 0; i < sectionCount; i++) {
					sectionNumberElements [i] = new SectionNumberElementModel ();
				}
				sectionNumbersGroupElement.ChildElements.InsertRange (firstSectionIndex, sectionNumberElements);

				// The section before the insertion point is invalidated too, since it may no
				// longer be the last section and its layout mark sits before the new sections.
				if (firstSectionIndex > 0) {
					InvalidateSectionProperties (firstSectionIndex - 1);
					InvalidateSectionLayout (firstSectionIndex - 1);
				}

				for (int i = 0; i < sectionCount; i++) {
					int secIndex = firstSectionIndex + i;
					HandleChunksInserted (secIndex, 0, document.Sections [secIndex].Chunks.Count);
					InvalidateSectionProperties (secIndex);
					InvalidateSectionLayout (secIndex);
				}
			} finally {
				document.EndUpdate ();
			}
		}

		void HandleSectionsRemoved (int firstSectionIndex, int sectionCount)
		{
			// Removes the same range from all three parallel lists, then relays out from the
			// removal point.
			sectionNumbersGroupElement.ChildElements.RemoveRange (firstSectionIndex, sectionCount);
			sectionsGroupElement.ChildElements.RemoveRange (firstSectionIndex, sectionCount);
			firstChunksNeedingLayout.RemoveRange (firstSectionIndex, sectionCount);
			InvalidateSectionLayout (firstSectionIndex);
		}

		void UpdateScrollButtonsVisibility ()
		{
			if (window == null) {
				return;
			}

			float vaRight = window.VisibleArea.Right;
			float csWidth = ContentSize.Width;
			// Within 10 points of the content's end counts as being at the end: content 1000 wide
			// with a visible right edge of 995 hides the end button.
			bool contentMatchesVisibleArea = csWidth - vaRight < 10.0f;
			window.ScrollToEndButtonVisible = showsScrollToEndButton && !contentMatchesVisibleArea;
			
			float vaLeft = window.VisibleArea.Left;
			// Each cursor button shows only when the cursor lies entirely off that side of the
			// visible area.
			window.ScrollLeftToCursorButtonVisible = m_showsScrollToCursorButtons && CursorRect.Left < vaLeft;
			window.ScrollRightToCursorButtonVisible = m_showsScrollToCursorButtons && CursorRect.Right > vaRight;
		}

		void document_HandleSectionsChanged (object sender, ListChangedEventArgs<Section> e)
		{
			switch (e.ChangeType) {
			case ListChangeType.InsertedItems:
				HandleSectionsInserted (e.Index, e.NewItems.Count);
				break;
			case ListChangeType.RemovedItems:
				HandleSectionsRemoved (e.Index, e.OldItems.Count);
				break;
			case ListChangeType.ReplacedItem:
				// A replaced section keeps its element, so only its layout and all its chunks are
				// invalidated.
				InvalidateSectionLayout (e.Index);
				InvalidateChunkLayout (new RelChunkIndex(e.Index, 0));
				break;
			}
			
			PerformViewElementLayout ();
			PerformTimeLimitLayout ();
		}

		void document_HandleSectionContentsChanged (object sender, ListChangedEventArgs<Chunk> e)
		{
			// The changed chunk list belongs to a section, whose index locates the matching
			// section element.
			Section section = (Section) e.List.Owner;
			RelChunkIndex chunkIndex = new RelChunkIndex(section.Index, e.Index);

			switch (e.ChangeType) {
			case ListChangeType.InsertedItems:
				HandleChunksInserted (section.Index, e.Index, e.NewItems.Count);
				break;
			case ListChangeType.RemovedItems:
				HandleChunksRemoved (section.Index, e.Index, e.OldItems.Count);
				break;
			case ListChangeType.ReplacedItem:
				InvalidateChunkLayout (chunkIndex);
				break;
			}
			PerformViewElementLayout ();
			PerformTimeLimitLayout ();
		}

		void document_UpdatingChanged (object sender, EventArgs e)
		{
			// The suspend counter follows the document's updating state, so layout is deferred
			// until the update ends, and section properties are refreshed once it has.
			if (document.Updating) {
				SuspendLayout ();
			} else {
				ResumeLayout ();
			}

			UpdateSectionProperties ();
		}

		void window_ClientRectangleChanged (object sender, EventArgs e)
		{
			RectangleF clientRect = window.ClientRectangle;
			
			// Height changed - relayout everything
			if (clientRect.Height != prevClientRect.Height) {
				InvalidateDocumentLayout ();
				PerformTimeLimitLayout ();
			}
			
			// If the width changed, ensure last section gets a new background colour
			if (clientRect.Width != prevClientRect.Width) {
				if (document != null && document.HasSections) {
					InvalidateSectionLayout (document.Sections.Count - 1);
				}

				UpdateScrollButtonsVisibility ();
			}
			prevClientRect = clientRect;
		}

		void window_XPTapped (object sender, XPTapEventArgs e)
		{
			if (document == null || !document.HasSections) {
				return;
			}

			int section;
			TimeUnit timeWithinSection;
			GetSectionAndTimeForPoint (e.Location, out section, out timeWithinSection);

			// A tap inside the virtual chunk switches to following the recording; any other tap
			// stops following and moves the cursor to the tapped point.
			if (IsTimeInVirtualChunk (section, timeWithinSection)) {
				CursorFollowsRecording = true;
			} else {
				CursorFollowsRecording = false;
				MoveCursor (section, timeWithinSection);
			}
		}

		void document_ChunkUpdated (object sender, PropertyChangedEventArgs e)
		{
			// The chunk's owner section supplies the section half of the relative index.
			Chunk chunk = (Chunk) e.Owner;
			Section section = chunk.Owner;
			RelChunkIndex chunkIndex = new RelChunkIndex (section.Index, chunk.Index);

			UpdateChunkProperties (chunkIndex);
		}
		
		void document_SectionUpdated (object sender, PropertyChangedEventArgs e)
		{
			Section section = (Section) e.Owner;
			InvalidateSectionProperties (section.Index);
		}

		/// <summary>
		/// Notes text affects the section number's fill, so only that label is recoloured.
		/// </summary>
		void document_TextChanged (object sender, RichTextChangedEventArgs e)
		{
			RichTextStoreBase store = (RichTextStoreBase) sender;
			
			Section section = store.Owner as Section;
			if (section != null) {
				SetSectionNumberProperties (section.Index);
			}
		}

		void window_VisibleAreaChanged (object sender, EventArgs e)
		{
			m_windowVisibleArea = Window.VisibleArea;
			// Section numbers are repositioned for the new visible area without animation.
			window.SuspendAnimations ();
			try {
				PerformSectionNumberLayout ();
			} finally {
				window.ResumeAnimations ();
			}
			UpdateScrollButtonsVisibility ();
		}

		void SuspendAnimations ()
		{
			if (window != null) {
				window.SuspendAnimations ();
			}
		}

		void ResumeAnimations ()
		{
			if (window != null) {
				window.ResumeAnimations ();
			}
		}

		/// <summary>
		/// Read-only list view over the current section element bounds, so BinarySearch can work on
		/// it; every mutator throws NotSupportedException.
		/// </summary>
		private class SectionBoundsList : IList<RectangleF>
		{
			AudioView	owner;

			public SectionBoundsList (AudioView owner)
			{
				this.owner = owner;
			}

			#region IList implementation
			public int IndexOf (RectangleF item)
			{
				for (int index = 0; index < Count; index++) {
					if (item.Equals (this [index])) {
						return index;
					}
				}
				return -1;
			}

			public void Insert (int index, RectangleF item)
			{
				PreventModification ();
			}

			public void RemoveAt (int index)
			{
				PreventModification ();
			}

			public RectangleF this [int index] {
				get
				{
					// Reads the element's bounds at call time, so results reflect the last layout.
					return owner.sectionsGroupElement.ChildElements [index].Bounds;
				}
				set
				{
					PreventModification ();
				}
			}

			#endregion
			#region ICollection implementation
			public void Add (RectangleF item)
			{
				PreventModification ();
			}

			public void Clear ()
			{
				PreventModification ();
			}

			public bool Contains (RectangleF item)
			{
				return IndexOf (item) != -1;
			}

			public void CopyTo (RectangleF[] array, int arrayIndex)
			{
				for (int index = 0; index < Count; index++) {
					array [arrayIndex + index] = this [index];
				}
			}

			public int Count
			{
				get
				{
					return owner.sectionsGroupElement.ChildElements.Count;
				}
			}

			public bool IsReadOnly
			{
				get
				{
					return true;
				}
			}

			public bool Remove (RectangleF item)
			{
				PreventModification ();
				return false;
			}
			#endregion
			#region IEnumerable implementation
			public IEnumerator<RectangleF> GetEnumerator ()
			{
				// Enumerates by index on each step, so the count is reread as the section list
				// changes.
				for (int i = 0; i < Count; i++) {
					yield return this [i];
				}
			}
			#endregion
			#region IEnumerable implementation
			IEnumerator IEnumerable.GetEnumerator ()
			{
				return ((IEnumerable<RectangleF>) this).GetEnumerator ();
			}
			#endregion

			private void PreventModification ()
			{
				throw new NotSupportedException ("The collection is read-only.");
			}
		}
	}
}
