using System;

using AudioNote.Util;

namespace AudioNote.Controller
{
	/// <summary>
	/// Text view controller.
	/// </summary>
	/// <remarks>
	/// <para>Derivative of <see cref="IReadOnlyTextViewController"/>.</para>
	/// <para>Adds the ability to edit the content of the text</para>.
	/// </remarks>
	internal interface ITextViewController : IReadOnlyTextViewController
	{
		/// <summary>
		/// The text has been changed, indicates the type of change.
		/// </summary>
		event EventHandler<RichTextChangedEventArgs> TextDidChange;
		/// <summary>
		/// The read-only property has been updated.
		/// </summary>
		event EventHandler ReadOnlyChanged;

		/// <summary>
		/// Whether or not the text is current read-only.
		/// </summary>
		bool ReadOnly { get; set; }
	}
}
