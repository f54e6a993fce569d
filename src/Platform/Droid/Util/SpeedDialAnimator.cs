using Android.Animation;
using System;
using System.Collections.Generic;

using AudioNote.Util;
using Android.Views;

namespace AudioNote.Platform.Droid.Util
{
    using View = Android.Views.View;

    /// <summary>
    /// Fades the child views of a speed dial container in and out, one after another. The
    /// animations are built once and reused.
    /// </summary>
    class SpeedDialAnimator : IFabMenuAnimator
    {
        const int Animation_Duration = 200;

        AnimatorSet m_fadeInAnimSet;
		AnimatorSet m_fadeOutAnimSet;
		bool m_isVisible;

		public bool AnimationInProgress
		{
			get { return m_fadeOutAnimSet.IsStarted || m_fadeInAnimSet.IsStarted; }
		}

		public SpeedDialAnimator(ViewGroup speedDialContainer)
		{
            int childCount = speedDialContainer.ChildCount;

            //
            // Note the child views that comprise the SpeedDial are indexed from bottom to top.
            // Show animations should be applied to the views from top to bottom,
            // and hide animations should be applied to the views from bottom to top.
            //
            List<Animator> showAnimations = new List<Animator>(childCount);
            List<Animator> hideAnimations = new List<Animator>(childCount);
            for (int n = 0; n < childCount; ++n)
            {
                View childView = speedDialContainer.GetChildAt(n);
                // Children start Gone so that hidden items take no touches.
                childView.Visibility = ViewStates.Gone;

                //
                // Prepare the view objects' fade-in/out management animations.
                //
                ObjectAnimator showAnimation = ObjectAnimator.OfFloat(childView, "alpha", 0f, 1f);
                showAnimation.SetDuration(Animation_Duration);
                showAnimation.AnimationStart += (sender, e) =>
                {
                    // We need to constantly toggle the view's visibility, otherwise we run
                    // into issues with touch input pass-through when going from 0 -> 1.
                    childView.Visibility = ViewStates.Visible;
                };

                //
                // Set the approriate delay for staggering of top to bottom.
                //
                int viewIndex = childCount - 1 - n;
                // With 3 children, the top one (n=2) starts at 0 ms, n=1 at 100 ms and the bottom
                // one (n=0) at 300 ms.
                showAnimation.StartDelay = Math.Max(viewIndex * Animation_Duration - 100, 0);
                showAnimations.Add(showAnimation);

                ObjectAnimator hideAnimation = ObjectAnimator.OfFloat(childView, "alpha", 1f, 0f);
                hideAnimation.SetDuration(Animation_Duration);
                // Delays are n*max(n*200-100,0): 0, 100 and 600 ms for n=0, 1 and 2, so the bottom
                // one goes first.
                hideAnimation.StartDelay = n * Math.Max(n * Animation_Duration - 100, 0);
                hideAnimation.AnimationEnd += (sender, e) =>
                {
                    childView.Visibility = ViewStates.Gone;
                };
                hideAnimations.Add(hideAnimation);
            }

            m_fadeInAnimSet = new AnimatorSet();
            m_fadeInAnimSet.PlayTogether(showAnimations);
            m_fadeInAnimSet.AnimationStart += (sender, e) =>
            {
                speedDialContainer.Visibility = ViewStates.Visible;
            };
            m_fadeInAnimSet.AnimationEnd += (sender, e) =>
            {
                // This also runs when Hide(force) cancels the fade-in, because a cancelled Android
                // animator still reports its end.
                m_isVisible = true;
            };

            m_fadeOutAnimSet = new AnimatorSet();
            m_fadeOutAnimSet.PlayTogether(hideAnimations);
            m_fadeOutAnimSet.AnimationEnd += (sender, e) =>
            {
                speedDialContainer.Visibility = ViewStates.Gone;
                m_isVisible = false;
            };

			speedDialContainer.Visibility = ViewStates.Gone;
		}

		public void Show()
		{
			// Show is ignored while either fade is running.
			if (m_fadeOutAnimSet.IsStarted || m_fadeInAnimSet.IsStarted)
				return;
			m_fadeInAnimSet.Start();
		}

		public void Hide(bool force = false)
		{
			// Hide is ignored while fading out, and while fading in unless forced.
			if (m_fadeOutAnimSet.IsStarted || (m_fadeInAnimSet.IsStarted && !force))
				return;
			if (force)
				m_fadeInAnimSet.Cancel(); // this will ensure all event handler cancellation routines are called.

			m_fadeOutAnimSet.Start();
		}

		public void Toggle()
		{
			// m_isVisible changes only when a fade ends, so during a fade it still holds the state
			// from before that fade.
			if (m_isVisible)
				m_fadeOutAnimSet.Start();
			else
				m_fadeInAnimSet.Start();
		}
    }
}
