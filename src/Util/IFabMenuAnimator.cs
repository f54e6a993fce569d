/*
 * Shows, hides or toggles a floating menu with animation, and reports whether an animation is
 * running.
 */
using AudioNote.Forms;

namespace AudioNote.Util
{
	internal interface IFabMenuAnimator
	{
		bool AnimationInProgress { get; }
		void Show();
		void Hide(bool force = false);
		void Toggle();
	}
}
