/*
 * Playback modifiers that can be combined. None is zero and each other modifier takes its own bit,
 * so PauseMode | PlayMono is 65.
 */
using System;

using AudioNote.Util;
using AudioNote.Model;

namespace AudioNote.Model
{
	/// <summary>
	/// Playback modifiers (flags) available.
	/// </summary>
	[Flags]
	internal enum PlaybackFlags
	{
		None			= 0,
		PauseMode		= (1 << 0),
		NoiseCancellation	= (1 << 1),
		ClickSuppression	= (1 << 2),
		GainNormalisation	= (1 << 3),
		Brighten		= (1 << 4),
		LowCut			= (1 << 5),
		PlayMono		= (1 << 6),
		HighCut			= (1 << 7),
		Thin			= (1 << 8)
	}
}
