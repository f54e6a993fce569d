using System;
using Android.Animation;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using AudioNote.Util;

namespace AudioNote.Platform.Droid.Controls
{
	/// <summary>
	/// A floating action button that opens and closes a speed-dial menu (its <see cref="SynchronisedMenuAnimator"/>)
	/// when tapped, and closes the menu when it is hidden.
	/// </summary>
	class ANFloatingActionButton : ImageButton
	{
		/// <summary>How long showing or hiding the button takes, in milliseconds.</summary>
		const int Animation_Duration = 200;

		ObjectAnimator m_visibilityAnimator;

		public ANFloatingActionButton(Context context)
			: base(context)
		{
			Initialise();
		}

		public ANFloatingActionButton(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
			Initialise();
		}

		protected ANFloatingActionButton(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		/// <summary>
		/// Gets or sets the animator of the menu this button opens and closes.
		/// </summary>
		public IFabMenuAnimator SynchronisedMenuAnimator { get; set; }

		/// <summary>
		/// Shows or hides the button (hiding it closes its menu), fading it when <paramref name="animate"/> is set.
		/// </summary>
		public void SetVisibility(bool visible, bool animate)
		{
			if (!visible)
			{
				SynchronisedMenuAnimator?.Hide(!animate);
			}

			m_visibilityAnimator?.Cancel();
			m_visibilityAnimator = null;
			if (!animate)
			{
				Alpha = 1f;
				Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
				return;
			}

			m_visibilityAnimator = visible
				? ObjectAnimator.OfFloat(this, "alpha", Alpha, 1f)
				: ObjectAnimator.OfFloat(this, "alpha", Alpha, 0f);
			m_visibilityAnimator.SetDuration(Animation_Duration);
			if (visible)
			{
				Visibility = ViewStates.Visible;
			}
			else
			{
				m_visibilityAnimator.AnimationEnd += (sender, e) =>
				{
					Visibility = ViewStates.Gone;
				};
			}
			m_visibilityAnimator.Start();
		}

		void Initialise()
		{
			Click += Fab_Click;
		}

		void Fab_Click(object sender, EventArgs e)
		{
			if (SynchronisedMenuAnimator != null && !SynchronisedMenuAnimator.AnimationInProgress)
			{
				SynchronisedMenuAnimator.Toggle();
			}
		}
	}
}
