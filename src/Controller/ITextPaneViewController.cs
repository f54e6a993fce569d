using System;

using AudioNote.Forms;
using AudioNote.Util;
using AudioNote.Model;

namespace AudioNote.Controller
{
	/// <summary>
	/// Controller for the notes text pane. It exposes the editable text view, the colour list and
	/// two separate thumbnail placeholders, so each placeholder's visibility is set on its own.
	/// TextEditing is read-only here and follows the TextEditingStarted and TextEditingFinished
	/// events. UpdateTimeDisplay takes whole seconds only. UpdateThumbnail takes the image set and
	/// the scribble together, so both are drawn from one call.
	/// </summary>
	internal interface ITextPaneViewController
	{
		/// <summary>
		/// Triggered when normal text editing has started.
		/// </summary>
		event EventHandler TextEditingStarted;
		/// <summary>
		/// Triggered when normal text editing has finished.
		/// </summary>
		event EventHandler TextEditingFinished;
		/// <summary>
		/// Triggered when the thumbnail is clicked.
		/// </summary>
		event EventHandler ThumbnailClicked;
		/// <summary>
		/// Triggered when the slide placeholder is clicked.
		/// </summary>
		event EventHandler ThumbnailSlidePlaceholderClicked;

		/// <summary>
		/// The list that displays the list of colours, with the symbol to select a particular colour.
		/// </summary>
		ANColourListBase ColoursTableViewManager { get; }
		/// <summary>
		/// The actual text view.
		/// </summary>
		ITextViewController TextView { get; }

		/// <summary>
		/// Is text editing (ie typing etc) taking place
		/// </summary>
		bool TextEditing { get; }
		/// <summary>
		/// Should the placeholder image be visible.
		/// </summary>
		/// <remarks>
		/// <para>Toggle the controlled view's <c>Hidden</c> value, as the view isn't visible.</para>
		/// </remarks>
		bool ThumbnailPlaceholderVisible { get; set; }
		/// <summary>
		/// Should the 'thumbnail' placeholder be visible?
		/// </summary>
		bool ThumbnailSlidePlaceholderVisible { get; set; }

		/// <summary>
		/// Update the toolbar time display.
		/// </summary>
		/// <param name="seconds">Seconds to display in the toolbar.</param>
		/// <param name="isRecording">Whether or not the device is recording, used to display a bullet.</param>
		void UpdateTimeDisplay(int seconds, bool isRecording);

		/// <summary>
		/// Sets the image to display in the thumbnail (bottom left).
		/// </summary>
		/// <param name="imageSet">The image to display.</param>
		/// <param name="scribble">The scribble to add to the thumbnail image.</param>
		void UpdateThumbnail(ImageSetBase imageSet, Scribble scribble);
	}
}
