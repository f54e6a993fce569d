using System;
using System.Collections.Generic;

namespace AudioNote.Model
{
	/// <summary>
	/// Contains a map of pane ID to width, along with some
	/// GUI layout options.
	/// </summary>
	class PaneLayout : Dictionary<Int32, Int32>
	{
		/// <summary>
		/// TotalWidth and ViewOptions live outside the dictionary entries, so CopyFrom copies them
		/// separately.
		/// </summary>
		Int32 totalWidth;
		ViewOptionFlags viewOptions;

		/// <summary>
		/// Gets or sets the total width of the chunk headers.
		/// </summary>
		/// <value>The total width.</value>
		public Int32 TotalWidth {
			get { return this.totalWidth; }
			set { this.totalWidth = value; }
		}

		/// <summary>
		/// View flags for the panes in AppleChunkView
		/// </summary>
		[Flags]
		public enum ViewOptionFlags: byte //see AppleHeaderEntryTextView.Flags
		{
			/// <summary>
			/// No options.
			/// </summary>
			None = 0,

			/// <summary>
			/// Images pane is truncated.
			/// (should really be ImageIsOpen)
			/// </summary>
			ImagesPaneTruncated   = (1<<0),

			/// <summary>
			/// Notes pane is truncated.
			/// (should really be NotesIsOpen)
			/// </summary>
			NotesPaneTruncated   = (1<<1),

			/// <summary>
			/// Audio pane is compressed.
			/// (should really be AudioIsCompressed)
			/// </summary>
			AudioPaneCompressed   = (1<<2),

			/// <summary>
			/// Links are highlighted.
			/// </summary>
			HighlightLinks   = (1<<3)
		}
		
		/// <summary>
		/// Gets or sets the view options.
		/// </summary>
		/// <value>A ViewOptionFlags value comprising one or more flags.</value>
		public ViewOptionFlags ViewOptions {
			get { return viewOptions; }
			set { viewOptions = value; }
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public PaneLayout()
		{
			totalWidth = 0;
			viewOptions = ViewOptionFlags.None;
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="copy">PaneLayout to copy.</param>
		public PaneLayout(PaneLayout copy)
		{
			// The base dictionary is already empty here and totalWidth starts at 0, so the result
			// depends only on copy.
			CopyFrom(copy);
		}

		/// <summary>
		/// Checks if a flag is set.
		/// </summary>
		/// <returns><c>true</c> if set, otherwise <c>false</c>.</returns>
		/// <param name="flag">Flag to check.</param>
		public bool IsFlagSet(ViewOptionFlags flag)
		{
			// With a combined flag, this is true only if every bit is set, and None is always
			// true. For example, options 0b1010 checked against 0b0110 gives 0b0010, which is
			// false.
			return ((this.viewOptions & flag) == flag);
		}

		/// <summary>
		/// Copies the values from another PaneLayout into this one.
		/// </summary>
		/// <param name="otherObj">Other object.</param>
		public void CopyFrom(PaneLayout otherObj)
		{
			// Clearing first drops keys that are absent from otherObj. Passing this same instance
			// therefore leaves the map empty, while width and options stay unchanged.
			Clear();
			foreach(var kv in otherObj)
				this[kv.Key] = kv.Value;
			this.totalWidth = otherObj.TotalWidth;
			this.viewOptions = otherObj.ViewOptions;
		}
	}
}
