using System;
using System.Drawing;

using AudioNote.Model;

namespace AudioNote.View
{
	/// <summary>
	/// Provides a common interface for platform-specific path renderers.
	/// </summary>
	internal interface IAttributedPathRenderer : IDisposable
	{
		/// <summary>
		/// Triggered when the current path is updated.
		/// </summary>
		event EventHandler HighlightChanged;

		/// <summary>
		/// Get or set the path that is drawn by this instance. Note that the path instance is immutable and may be disposed at any time.
		/// </summary>
		AttributedPath Path { get; set; }

		/// <summary>
		/// Whether or not the path is (internally) highlighted.
		/// </summary>
		bool Highlight {get; set; }

		/// <summary>
		/// Checks whether the path intersects with the given circle.
		/// </summary>
		/// <param name="centre">Centre of the circle.</param>
		/// <param name="radius">Radius of the circle.</param>
		/// <returns><c>true</c> if there is an intersection, otherwise <c>false</c>.</returns>
		bool IntersectsCircle(PointF centre, float radius);
	}
}
