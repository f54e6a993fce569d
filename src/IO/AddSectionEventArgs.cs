using System;
using AudioNote.Model;

namespace AudioNote.IO
{
	/// <summary>
	/// Add a Section event arguments
	/// </summary>
	internal class AddSectionEventArgs : EventArgs
	{
		/// <summary>Gets the text of this section</summary>
		public string Text { get; private set; }

		/// <summary>
		/// Initiates a new inatance of the AddSectionEventArgs class
		/// </summary>
		/// <param name="text">The text of this section</param>
		public AddSectionEventArgs(string text)
		{
			// Text is set only here, since the setter is private; null is kept as given.
			Text = text;
		}
	}
}//end of namespace
