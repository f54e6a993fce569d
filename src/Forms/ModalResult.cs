namespace AudioNote.Forms
{
	/// <summary>
	/// The result of a modal dialog.
	/// </summary>
	internal enum ModalResult
	{
		/// <summary>
		/// OK is zero, so a default ModalResult reads as OK.
		/// </summary>
		OK,
		Cancel,
	}
}
