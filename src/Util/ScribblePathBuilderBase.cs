using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Diagnostics;
using AudioNote.Model;
using AudioNote.Util;
using AudioNote.View;

namespace AudioNote.Util
{
	/// <summary>
	/// Builds a scribble path from motion events, following one pointer at a time, adding points in
	/// pairs and raising events as the path starts, grows, finishes or is discarded.
	/// </summary>
	internal abstract class ScribblePathBuilderBase : IScribblePathBuilder
	{
		/// <summary>
		/// Points are held back until there are two, then added to the path together.
		/// </summary>
		private const int CURVE_POINT_COUNT = 2;
		private const int MIN_POINT_SIZE = 1;

		private AttributedPath m_path;
		private List<PointF> m_pendingCurvePoints;

		public event EventHandler<ScribblePathEventArgs> PathStarted;
		public event EventHandler<ScribblePathEventArgs> PathChanged;
		public event EventHandler<ScribblePathEventArgs> PathDiscarded;
		public event EventHandler<ScribblePathEventArgs> PathFinished;

		public bool PathInProgress
		{
			get
			{
				// -1 means no pointer is being tracked.
				return CurrentPointerId > -1;
			}
		}

		public AttributedPath Path
		{
			get
			{
				return m_path;
			}
		}

		public ScribblePathBuilderBase()
		{
			this.Initialise();
		}

		public bool OnMotionInputEvent(IMotionInputEvent inputEvent)
		{
			switch (inputEvent.Action)
			{
				case MotionInputEventAction.Begin:
					this.ProcessDownMotionEvent(inputEvent);
					break;
				case MotionInputEventAction.Move:
					// Moves and ends without a path in progress are ignored.
					if (CurrentPointerId > -1)
						this.ProcessPointers(inputEvent);
					break;
				case MotionInputEventAction.End:
					if (CurrentPointerId > -1)
						this.ProcessUpMotionEvent(inputEvent);
					break;
			}
			// Always reports the event as handled, whatever the action.
			return true;
		}

		/// <summary>
		/// Discard the current unfinished path, if there is one.
		/// </summary>
		public void DiscardUnfinishedPath()
		{
			if (CurrentPointerId > -1)
			{
				m_pendingCurvePoints.Clear();
				CurrentPointerId = -1;
				// m_path is cleared before the event; handlers get the discarded path through the
				// arguments.
				AttributedPath newScribble = m_path;
				m_path = null;
				this.OnPathDiscarded(newScribble);
			}
		}

		protected int CurrentPointerId
		{
			get;
			private set;
		}

		private void Initialise()
		{
			this.CurrentPointerId = -1;
			this.m_pendingCurvePoints = new List<PointF>(CURVE_POINT_COUNT);
		}

		private void ProcessDownMotionEvent(IMotionInputEvent e)
		{
			if (this.CurrentPointerId > -1)
			// Already a current pointer, so this is a new pointer - the last pointer we were tracking has been lifted
			{
				// Process pointers of new pointer as move event
				this.ProcessPointers(e);
			}
			else			// Disregard previous pointers and start path again with new current pointer
			{
				this.CurrentPointerId = this.GetPointerId(e);
				this.ProcessPointers(e, true);
			}
		}

		private void ProcessUpMotionEvent(IMotionInputEvent e)
		{
			// Finalise pointer coords
			this.ProcessPointers(e);
			if (this.m_pendingCurvePoints.Count > 0)
			// Pending pionts not a multiple of curve point count, add the last point as straight line
			{
				PointF lastScribblePoint = this.m_path.ControlPoints.Last();
				PointF penPoint = m_pendingCurvePoints[0];

				float xDiff = Math.Abs(lastScribblePoint.X - penPoint.X);
				float yDiff = Math.Abs(lastScribblePoint.Y - penPoint.Y);
				
				// A leftover point too close to the last point is nudged by MIN_POINT_SIZE on that
				// axis. For example, a tap whose point equals the last point at (10, 10) ends at
				// (11, 11).
				if (xDiff < MIN_POINT_SIZE)
				{
					penPoint.X += MIN_POINT_SIZE;
				}
				if (yDiff < MIN_POINT_SIZE)
				{
					penPoint.Y += MIN_POINT_SIZE;
				}
				
				this.m_path.AddPoint(penPoint);
				this.OnPathChanged(m_path);
				this.m_pendingCurvePoints.Clear();
			}
			this.FinishPath();
		}

		private void FinishPath()
		{
			this.m_path.Finish();
			this.OnPathFinished(m_path);
			// The path is let go and the pointer reset only after PathFinished, so handlers still
			// see this builder's state mid-path.
			this.m_path = null;
			this.CurrentPointerId = -1;
		}		
		
		private void ProcessPointers(IMotionInputEvent e, bool newPath = false)
		{
			// On a new path the first coordinate starts the path and the rest go through the
			// pairing.
			bool pathAdded = !newPath;
			foreach (PointF coordPoint in this.GetPointerCoords(e))
			{
				if (pathAdded)
				{
					this.ProcessPointerCoord(coordPoint);
				}
				else
				{
					this.AddNewPath(coordPoint);
					pathAdded = true;
				}
			}
		}
		
		private void AddNewPath(PointF point)
		{
			AttributedPath newScribble = new AttributedPath();
			this.m_path = newScribble;
			m_path.AddPoint(point);
			this.OnPathStarted(newScribble);
		}

		/// <summary>
		/// Process a new coordinate from the screen and convert it to a set of path control points
		/// The first point is straight but subsequent points are placed around quadratic bezier control points to make them curved
		/// </summary>
		/// <param name="coordPoint"></param>
		private void ProcessPointerCoord(PointF coordPoint)
		{
			// Ignore consecutive identical points
			if (this.m_pendingCurvePoints.Count == 0 || (coordPoint != this.m_pendingCurvePoints.Last()))
			{
				// Only pending points are compared: right after a pair is flushed, a repeat of the
				// last added point is kept.
				this.m_pendingCurvePoints.Add(coordPoint);
			}

			// PathChanged is raised once per pair added, not per coordinate.
			if (this.m_pendingCurvePoints.Count == CURVE_POINT_COUNT)
			{
				m_path.AddPoint(m_pendingCurvePoints[0]);
				m_path.AddPoint(m_pendingCurvePoints[1]);
				m_pendingCurvePoints.Clear();
				
				this.OnPathChanged(this.m_path);
			}
		}
		
		private void OnPathChanged(AttributedPath path)
		{
			PathChanged?.Invoke(this, new ScribblePathEventArgs(path));
		}

		private void OnPathStarted(AttributedPath path)
		{
			PathStarted?.Invoke(this, new ScribblePathEventArgs(path));
		}
		
		private void OnPathDiscarded(AttributedPath path)
		{
			PathDiscarded?.Invoke(this, new ScribblePathEventArgs(path));
		}
		
		private void OnPathFinished(AttributedPath path)
		{
			PathFinished?.Invoke(this, new ScribblePathEventArgs(path));
		}

		protected abstract int GetPointerId(IMotionInputEvent e);

		protected abstract IEnumerable<PointF> GetPointerCoords(IMotionInputEvent e);
	}

}
