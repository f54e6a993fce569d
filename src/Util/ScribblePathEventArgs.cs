using System;

using AudioNote.Model;

namespace AudioNote.Util
{
	/// <summary>
	/// Names the scribble path that a path builder started, changed, discarded or finished.
	/// </summary>
	internal class ScribblePathEventArgs : EventArgs
	{
		/// <summary>
		/// Gets the path.
		/// </summary>
		public AttributedPath Path { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="AudioNote.Util.ScribblePathEventArgs"/> class.
		/// </summary>
		/// <param name="path">The path.</param>
		public ScribblePathEventArgs(AttributedPath path)
		{
			// Handlers of a started or changed path receive the path that the builder is still
			// adding points to.
			Path = path;
		}
	}
}
