using System;
using System.Collections.Generic;
using System.Drawing;

using AudioNote.Util;

namespace AudioNote.Model
{
	/// <summary>
	/// A stroke or pin of a <see cref="Scribble"/>: its control points and the instrument it was drawn with.
	/// </summary>
	internal class AttributedPath : ICloneable
	{
		/// <summary>
		/// The kinds of instrument a path is drawn with (the same values as the file format's
		/// <c>ScribbleInstrumentType</c>).
		/// </summary>
		public enum InstrumentTypes : byte
		{
			Pen,
			Highlighter,
			Pin
		}

		/// <summary>
		/// Points live in an observable list, so whoever watches ControlPoints sees each AddPoint
		/// as it happens.
		/// </summary>
		ObservableList<PointF> m_controlPoints;
		ExtRecords m_extData;

		/// <summary>
		/// Initialises an empty, unfinished path.
		/// </summary>
		public AttributedPath()
		{
			m_controlPoints = new ObservableList<PointF>();
			m_extData = new ExtRecords();
		}

		/// <summary>
		/// Gets or sets the instrument the path is drawn with.
		/// </summary>
		public DrawableScribbleInstrument DrawingInstrument { get; set; }

		/// <summary>
		/// Gets the points the path passes through, in scribble units.
		/// </summary>
		public IObservableList<PointF> ControlPoints
		{
			get { return m_controlPoints; }
		}

		/// <summary>
		/// Gets whether the path has been finished (no more points follow).
		/// </summary>
		public bool IsFinished { get; private set; }

		/// <summary>
		/// Gets or sets the link to other content (audio or notes) made at the same time.
		/// </summary>
		public ContentLink Link { get; set; }

		/// <summary>
		/// Gets the extension records read with the path that this version does not decode.
		/// </summary>
		public ExtRecords ExtendedData
		{
			get { return m_extData; }
		}

		/// <summary>
		/// Appends a point to the path.
		/// </summary>
		public void AddPoint(PointF point)
		{
			// Finish is one-way: once finished, a path never accepts more points, and nothing
			// clears the flag.
			if (IsFinished)
			{
				throw new InvalidOperationException("The path is finished.");
			}

			m_controlPoints.Add(point);
		}

		/// <summary>
		/// Marks the path as complete.
		/// </summary>
		public void Finish()
		{
			IsFinished = true;
		}

		/// <summary>
		/// Creates a copy with its own points, instrument and extension records; the link is shared.
		/// </summary>
		public object Clone()
		{
			AttributedPath clone = new AttributedPath();
			// The clone gets its own instrument, so changing one path's instrument leaves the
			// other alone. A null instrument stays null.
			clone.DrawingInstrument = DrawingInstrument == null ? null : (DrawableScribbleInstrument)DrawingInstrument.Clone();
			// PointF is a value type, so the clone holds its own copies of the points.
			clone.m_controlPoints.AddRange(m_controlPoints);
			clone.IsFinished = IsFinished;
			// Both paths refer to the same ContentLink object.
			clone.Link = Link;
			// The clone gets its own ExtRecords instance, built from this path's records.
			clone.m_extData = new ExtRecords(m_extData);
			return clone;
		}
	}
}
