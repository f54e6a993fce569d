using System;
using System.Runtime.CompilerServices;

using AudioNote.Util;
using AudioNote.Model;
using AudioNote.View;

namespace AudioNote.Util
{
	/// <summary>
	/// Provides a means of constructing brushstroke (path) data from motion events.
	/// </summary>
	internal interface IScribblePathBuilder
	{
		/// <summary>
		/// Triggered when a new path was created.
		/// </summary>
		event EventHandler<ScribblePathEventArgs> PathStarted;
		/// <summary>
		/// Triggered when the current path has changed (eg: additional path segment appended).
		/// </summary>
		event EventHandler<ScribblePathEventArgs> PathChanged;
		/// <summary>
		/// Triggered when the current path is discarded.
		/// </summary>
		event EventHandler<ScribblePathEventArgs> PathDiscarded;
		/// <summary>
		/// Triggered when the current path is finished.
		/// </summary>
		event EventHandler<ScribblePathEventArgs> PathFinished;

		/// <value>
		/// Whether or not a path is currently in progress.
		/// </value>
		bool PathInProgress { get; }

		/// <value>
		/// Path data object that was derived using motion events.
		/// </value>
		AttributedPath Path { get; }

		/// <summary>
		/// Process a motion event.
		/// </summary>
		/// <param name="inputEvent">Motion event.</param>
		/// <returns>Whether or not to consume the event.</returns>
		bool OnMotionInputEvent(IMotionInputEvent inputEvent);

		/// <summary>
		/// Discards the currently-constructed path, if any exists.
		/// Triggers a <see cref="PathDiscarded"/> event notification if a path was discarded.
		/// </summary>
		void DiscardUnfinishedPath();
	}
}
