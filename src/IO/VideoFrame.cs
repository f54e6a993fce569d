using System;

using AudioNote.Model;
using AudioNote.Util;

namespace AudioNote.IO
{
	/// <summary>
	/// A still frame of an exported video: an image and/or a scribble, shown for a time.
	/// </summary>
	internal class VideoFrame
	{
		/// <summary>
		/// The image shown, or <see langword="null"/>.
		/// </summary>
		public ImageSetBase Image { get; private set; }

		/// <summary>
		/// The scribble drawn over the image, or <see langword="null"/>.
		/// </summary>
		public Scribble Scribble { get; private set; }

		/// <summary>
		/// How long the frame is shown.
		/// </summary>
		public TimeUnit DisplayDuration { get; private set; }

		/// <summary>
		/// Tells whether the frame has an image or a scribble to draw.
		/// </summary>
		public bool HasImageOrScribble
		{
			// An empty scribble without an image gives nothing to draw.
			get { return Image != null || (Scribble != null && !Scribble.IsEmpty); }
		}

		public VideoFrame(ImageSetBase image, Scribble scribble, TimeUnit displayDuration)
		{
			Image = image;
			Scribble = scribble;
			DisplayDuration = displayDuration;
		}
	}
}
