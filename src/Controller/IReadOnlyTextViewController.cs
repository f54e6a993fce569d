namespace AudioNote.Controller
{
	/// <summary>
	/// Read-only text view controller.
	/// </summary>
	/// <remarks>
	/// The base interface for <see cref="ITextViewController"/>.
	/// </remarks>
	internal interface IReadOnlyTextViewController
	{
		/// <summary>
		/// The text content that should be displayed in the text view.
		/// </summary>
		string Text { get; set; }
	}
}
