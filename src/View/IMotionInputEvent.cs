/*
 * Pointer input reduced to a location and an action: begin, move, end or cancel. Unknown is the
 * default action.
 */
using System;
using System.Drawing;

using AudioNote.Util;

namespace AudioNote.View
{
	enum MotionInputEventAction
	{
		Unknown,
		Begin,
		Move,
		End,
		Cancel
	}

	internal interface IMotionInputEvent
	{
		PointF Location { get; }
		MotionInputEventAction Action { get; }
	}
}
