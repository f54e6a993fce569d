/*
 * Contract for an image pane view. It raises events when placeholder, menu or scribble elements
 * are tapped, and it takes calls that update placeholder content, visibility and interaction, and
 * the displayed image with its scribble.
 */
using System;

using AudioNote.Model;
using AudioNote.Util;

namespace AudioNote.Controller
{
	internal interface IImagePaneViewController
	{
		event EventHandler PlaceholderCameraTapped;
		event EventHandler PlaceholderSlideTapped;
		event EventHandler PlaceholderGalleryTapped;
		event EventHandler PlaceholderScribbleTapped;
		event EventHandler MenuButtonScribbleTapped;
		event EventHandler MenuButtonDeleteContentTapped;
		event EventHandler ScribbleViewTapped;

		void UpdatePlaceholderContent(bool enabled);
		void UpdatePlaceholderVisibility(bool visible, bool animate = true);
		void SetPlaceholderInteractionEnabled(bool enabled);

		void UpdateImage(ImageSetBase imageSet, Scribble scribble);
	}
}
