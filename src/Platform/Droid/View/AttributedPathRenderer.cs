using System;
using System.Collections.Generic;
using Android.Graphics;
using AudioNote.Model;
using AudioNote.Platform.Droid.Controls;
using AudioNote.View;
using PointF = System.Drawing.PointF;

namespace AudioNote.Platform.Droid.View
{
	/// <summary>
	/// Draws a scribble stroke (pen or highlighter) on an Android canvas. The path's points are in dp;
	/// they are drawn in pixels, with the instrument's colour and size.
	/// </summary>
	internal class AttributedPathRenderer : IAttributedPathRenderer, IScribbleViewDrawable
	{
		private AttributedPath m_path;
		private bool m_highlight;
		private readonly Paint m_paint;

		public event EventHandler HighlightChanged;

		public AttributedPathRenderer(AttributedPath path)
		{
			m_path = path;
			m_paint = new Paint(PaintFlags.AntiAlias);
			m_paint.SetStyle(Paint.Style.Stroke);
			m_paint.StrokeCap = Paint.Cap.Round;
			m_paint.StrokeJoin = Paint.Join.Round;
		}

		/// <summary>
		/// Gets or sets the path that is drawn.
		/// </summary>
		public AttributedPath Path
		{
			get { return m_path; }
			set { m_path = value; }
		}

		/// <summary>
		/// Gets or sets whether the path is drawn highlighted (faded, as about to be erased).
		/// </summary>
		public bool Highlight
		{
			get { return m_highlight; }
			set
			{
				if (m_highlight == value)
				{
					return;
				}
				m_highlight = value;
				// The event is raised only when the value actually changes.
				HighlightChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets the paint for the path's instrument, faded when highlighted.
		/// </summary>
		protected Paint InstrumentPaint
		{
			get
			{
				var instrument = m_path.DrawingInstrument;
				// Setting Color also sets alpha, so Alpha must come after it. When highlighted,
				// alpha is halved with integer division, so 255 becomes 127.
				m_paint.Color = new Color(instrument.Colour.ToArgb());
				m_paint.Alpha = m_highlight ? instrument.Colour.A / 2 : instrument.Colour.A;
				// The instrument size is in dp, like the points.
				m_paint.StrokeWidth = AndroidUtils.ConvertDpToPx(instrument.Size);
				return m_paint;
			}
		}

		/// <summary>
		/// Gets the points of the path, in dp.
		/// </summary>
		protected IList<PointF> Points
		{
			get { return m_path.ControlPoints; }
		}

		public virtual void Draw(Canvas canvas)
		{
			// A path without an instrument draws nothing.
			if (m_path == null || m_path.DrawingInstrument == null || Points.Count == 0)
			{
				return;
			}
			Paint paint = InstrumentPaint;
			if (Points.Count == 1)
			{
				// With round caps, a single point is drawn as a dot the width of the stroke.
				canvas.DrawPoint(AndroidUtils.ConvertDpToPx(Points[0].X), AndroidUtils.ConvertDpToPx(Points[0].Y), paint);
				return;
			}
			Path nativePath = new Path();
			nativePath.MoveTo(AndroidUtils.ConvertDpToPx(Points[0].X), AndroidUtils.ConvertDpToPx(Points[0].Y));
			for (int i = 1; i < Points.Count; i++)
			{
				nativePath.LineTo(AndroidUtils.ConvertDpToPx(Points[i].X), AndroidUtils.ConvertDpToPx(Points[i].Y));
			}
			canvas.DrawPath(nativePath, paint);
		}

		/// <summary>
		/// The centre and radius are in dp, like the points. Reach adds half the stroke width, so
		/// radius 10 with size 4 gives 12.
		/// </summary>
		public virtual bool IntersectsCircle(PointF centre, float radius)
		{
			if (m_path == null || Points.Count == 0)
			{
				return false;
			}
			float reach = radius + (m_path.DrawingInstrument == null ? 0 : m_path.DrawingInstrument.Size / 2f);
			if (Points.Count == 1)
			{
				// Passing the same point twice gives the plain distance to it.
				return Distance(centre, Points[0], Points[0]) <= reach;
			}
			for (int i = 1; i < Points.Count; i++)
			{
				if (Distance(centre, Points[i - 1], Points[i]) <= reach)
				{
					return true;
				}
			}
			return false;
		}

		public void Dispose()
		{
			// With m_path null, Draw and IntersectsCircle return early instead of touching the
			// disposed paint.
			m_path = null;
			m_paint.Dispose();
		}

		/// <summary>
		/// The distance from a point to the line segment from <paramref name="a"/> to <paramref name="b"/>.
		/// </summary>
		protected static float Distance(PointF point, PointF a, PointF b)
		{
			float dx = b.X - a.X;
			float dy = b.Y - a.Y;
			float lengthSquared = dx * dx + dy * dy;
			// t is where the point projects onto the segment, as a fraction of its length.
			// Clamping to 0..1 keeps the nearest point on the segment, and a zero-length segment
			// uses a. For a(0,0), b(10,0) and point (15,3), t clamps from 1.5 to 1, giving a
			// distance of about 5.83.
			float t = lengthSquared == 0 ? 0 : ((point.X - a.X) * dx + (point.Y - a.Y) * dy) / lengthSquared;
			t = Math.Max(0, Math.Min(1, t));
			float px = a.X + t * dx - point.X;
			float py = a.Y + t * dy - point.Y;
			return (float)Math.Sqrt(px * px + py * py);
		}
	}
}
