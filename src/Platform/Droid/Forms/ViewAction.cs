/*
 * Keeps an Android view in step with an action: Enabled and Visible are copied to the view when
 * set, and a click on the view runs PerformAction. A hidden view becomes Invisible and keeps its
 * space, or Gone when AffectsLayoutWhenInvisible is false.
 */
using System;

using Android.OS;
using Android.Views;
using Android.Views.Animations;

using AudioNote.Controller;

namespace AudioNote.Platform.Droid.Forms
{
	using View = Android.Views.View;

	class ViewAction : AbstractAction
	{
		View m_nativeView;

		public override bool Enabled
		{
			get
			{
				return base.Enabled;
			}
			set
			{
				base.Enabled = value;
				if (m_nativeView != null)
				{
					m_nativeView.Enabled = value;
				}
			}
		}

		/// <summary>
		/// Read only when visibility is applied, so a change takes effect on the next Visible set
		/// or view connection.
		/// </summary>
		public bool AffectsLayoutWhenInvisible { get; set; }

		public override bool Visible
		{
			get
			{
				return base.Visible;
			}
			set
			{
				base.Visible = value;
				if (m_nativeView != null)
				{
					m_nativeView.Visibility = value ? ViewStates.Visible : InvisibleState;
				}
			}
		}

		public View NativeView
		{
			get
			{
				return m_nativeView;
			}
			set
			{
				// Reassigning the same view does not sync it again.
				if (value == m_nativeView)
					return;

				m_nativeView = value;
				ConnectNativeMenuItem();
			}
		}

		public ViewAction()
		{
			AffectsLayoutWhenInvisible = true;
			m_nativeView = null;
			VisibleChanged += this.ViewAction_VisibleChanged;
		}

		public ViewAction(View nativeView)
			: this()
		{
			m_nativeView = nativeView;
			ConnectNativeMenuItem();
		}

		ViewStates InvisibleState
		{
			get
			{
				if (AffectsLayoutWhenInvisible)
					return ViewStates.Invisible;
				else
					return ViewStates.Gone;
			}
		}

		void ConnectNativeMenuItem()
		{
			if (m_nativeView == null)
				return;

			// Brings a newly connected view in line with the action's current visibility and
			// enabled state.
			m_nativeView.Visibility = Visible ? ViewStates.Visible : InvisibleState;
			m_nativeView.Enabled = Enabled;
			// A click on the view runs the action.
			m_nativeView.Click += (sender, e) => {
				PerformAction();
			};
		}

		void ViewAction_VisibleChanged (object sender, EventArgs e)
		{
		}
	}
}
