/*
 * Holds one row of a grouped colour list and reports taps with the row's group and index. The
 * whole item view is listened to only when no separate click target is given.
 */
using System;

using AndroidX.RecyclerView.Widget;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Widget;
using Android.Views;
using AudioNote.Platform.Droid.Adapter;

namespace AudioNote.Platform.Droid.ViewHolders
{
	using View = global::Android.Views.View;

	internal class ColourListRecyclerViewHolder : RecyclerView.ViewHolder
	{
		/// <summary>
		/// Touch listener that stops the immediate parent from intercepting the touch and replays
		/// the event on the given root view, returning whether the root handled it.
		/// </summary>
		class ClrvhTouchListener : Java.Lang.Object, View.IOnTouchListener
		{
			View m_rootParent;
			public ClrvhTouchListener(View rootParent)
			{
				m_rootParent = rootParent;
			}

			public bool OnTouch(View v, MotionEvent e)
			{
				v.Parent.RequestDisallowInterceptTouchEvent(true);
				//This line ensure the parent deal with the event
			    return m_rootParent.DispatchTouchEvent(e);
			}
		}

		public event EventHandler<GroupedAdapterItemClickEventArgs> Click;

		public int Group { get; set; }
		public int Index { get; set; }

		public ColourListRecyclerViewHolder(View view, View clickTarget) : base(view)
		{
			// When a separate click target is given, no click handler is attached here.
			if (clickTarget == null)
				view.Click += View_Click;
		}

		void View_Click (object sender, EventArgs e)
		{
			if (Click != null)
			{
				// Group and Index are read at click time, so they must be current for the bound
				// row.
				var args = new GroupedAdapterItemClickEventArgs (Group, Index, ItemView);
				Click(this, args);
			}
		}
	}
}
