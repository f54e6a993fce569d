/*
 * Adds drag-to-reorder to the colour list. A long press on any row except the add-new row starts a
 * platform drag whose local state is the row's adapter position. One drag listener on the list
 * view removes the item from its group when the drag starts, shows a drop placeholder on
 * same-group rows under the finger, and auto-scrolls near the top and bottom edges. It inserts the
 * item at the drop row; if the drop is not accepted, the drag end puts it back at its original
 * group and index. DragStarted and DragEnded bracket each drag.
 */
using AndroidX.RecyclerView.Widget;
using AudioNote.Model;
using AudioNote.Platform.Droid.Adapter;
using AudioNote.Platform.Droid.ViewHolder;
using AudioNote.Util;
using Android.Content;
using Android.Views;
using Android.Widget;
using System;
using System.Linq;

namespace AudioNote.Platform.Droid.Forms
{
	internal class DraggableColourListController : ColourListController
	{
		#region DragShadowBuilder class

		private class DragShadowBuilder : Android.Views.View.DragShadowBuilder
		{
			public DragShadowBuilder() : base() { }
			public DragShadowBuilder(Android.Views.View view) : base(view) { }
			protected DragShadowBuilder(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer)
				: base(javaReference, transfer) { }

			public override void OnDrawShadow(global::Android.Graphics.Canvas canvas)
			{
				var holder = View.Tag as ColourListItemViewHolder;
				// Hide divider for dragged item
				holder.DividerView.Visibility = ViewStates.Gone;
				// Fade the contents th make it clear where they will be relocated
				canvas.DrawColor(Android.Graphics.Color.LightGray, Android.Graphics.PorterDuff.Mode.Darken);
				base.OnDrawShadow(canvas);
			}
		}

		#endregion

		#region ListViewDragListener class

		private class ListViewDragListener : Java.Lang.Object, Android.Views.View.IOnDragListener
		{
			private DraggableColourListController m_owner;
			/// <summary>
			/// The item taken out of the list at drag start. It is non-null only between a
			/// successful start and the drag end. The group and index fields below record where it
			/// came from, so it can be restored.
			/// </summary>
			private ColourKeyEntry m_dragItem;
			private int m_dragItemGroup;
			private int m_dragItemIndex;
			/// <summary>
			/// The adapter position whose placeholder is currently shown, or -1 for none.
			/// SetPlaceholderVisibility ignores negative positions.
			/// </summary>
			private int m_lastDragChild = -1;
			/// <summary>
			/// True while an edge auto-scroll is running. Placeholder updates are suspended during
			/// that time.
			/// </summary>
			private bool m_scrolling;

			public ListViewDragListener(DraggableColourListController owner)
			{
				this.m_owner = owner;
			}

			#region IOnDragListener implementation

			public bool OnDrag(Android.Views.View v, DragEvent e)
			{
				// LocalState is the boxed adapter position passed to StartDragAndDrop by the
				// long-click handler.
				var position = (int)e.LocalState;
				switch (e.Action)
				{
					case DragAction.Started:
						return HandleDragStart(position);

					case DragAction.Drop:
						return HandleDragDrop(e.GetX(), e.GetY());

					case DragAction.Ended:
						return HandleDragEnded(e.Result);

					case DragAction.Location:
						return HandleDragLocation(e.GetX(), e.GetY());

					case DragAction.Entered:
					case DragAction.Exited:
						return true;

					default:
						return false;
				}
			}

			private bool HandleDragStart(int position)
			{
				// A leftover item means the previous drag never reached its end handler.
				if (m_dragItem != null)
					throw new InvalidOperationException("m_dragItem non-null upon DragAction.Started");

				m_owner.OnDragStarted();
				try
				{
					// Removing the item straight away lets the list show its absence during the
					// drag. A failed conversion or removal is logged and the drag is refused.
					m_owner.m_listAdapter.ConvertPositionToAttributes(position, out m_dragItemGroup, out m_dragItemIndex);
					m_dragItem = m_owner.RemoveGroupItem(m_dragItemGroup, m_dragItemIndex);
				}
				catch (Exception ex)
				{
					Log.SharedInstance.LogException(Log.Severity.WARNING, ex);
					return false;
				}

				// Must return true for any other drags to be checked
				return m_dragItem != null;
			}

			private bool HandleDragDrop(float x, float y)
			{
				bool handled = false;
				try
				{
					var dropX = (int)System.Math.Round(x);
					var dropY = (int)System.Math.Round(y);
					// PointToPosition returns -1 when the point lies on no row. Any exception from
					// converting that position is logged, and the drop is reported as unhandled.
					var position = m_owner.m_listView.PointToPosition(dropX, dropY);
					SetPlaceholderVisibility(position, ViewStates.Invisible);
					m_lastDragChild = -1;

					int group, index;
					m_owner.m_listAdapter.ConvertPositionToAttributes(position, out group, out index);
					// Disallow dropping outside the original group
					if (group == m_dragItemGroup)
						handled = m_owner.InsertGroupItem(m_dragItem, group, index);
				}
				catch (Exception ex)
				{
					Log.SharedInstance.LogException(Log.Severity.WARNING, ex);
					handled = false;
				}

				return handled;
			}

			private bool HandleDragEnded(bool result)
			{
				try
				{
					// An unaccepted drop (result false) reinserts the item where it was removed.
					// This covers releases outside the group or off the list.
					if (!result && m_dragItem != null)
						m_owner.InsertGroupItem(m_dragItem, m_dragItemGroup, m_dragItemIndex);
					SetPlaceholderVisibility(m_lastDragChild, ViewStates.Invisible);

					StopScrolling();
				}
				catch (Exception ex)
				{
					Log.SharedInstance.LogException(Log.Severity.WARNING, ex);
				}
				// Cleared even when restoring failed, so the next drag can start.
				m_dragItem = null;
				m_owner.OnDragEnded();
				return true;
			}

			private bool HandleDragLocation(float x, float y)
			{
				bool handled = false;
				var position = -1;
				try
				{
					var dragX = (int)System.Math.Round(x);
					var dragY = (int)System.Math.Round(y);
					position = m_owner.m_listView.PointToPosition(dragX, dragY);

					// Placeholders change only when the finger reaches a different row and no
					// auto-scroll is running. The new placeholder is shown before the old one is
					// hidden.
					if (!m_scrolling && position != m_lastDragChild)
					{
						int group, index;
						m_owner.m_listAdapter.ConvertPositionToAttributes(position, out group, out index);

						if(group == m_dragItemGroup)
							// Show drop placeholder when dragging into a different position
							SetPlaceholderVisibility(position, ViewStates.Visible);
						SetPlaceholderVisibility(m_lastDragChild, ViewStates.Invisible);
					}

					ScrollIfNeeded(dragX, dragY);
				}
				catch (Exception ex)
				{
					Log.SharedInstance.LogException(Log.Severity.WARNING, ex);
					handled = false;
				}

				// Recorded even after an exception, so the next location event compares against
				// the latest row.
				m_lastDragChild = position;
				return handled;
			}

			private void SetPlaceholderVisibility(int position, ViewStates visibility)
			{
				if (position < 0)
					return;

				// Child views exist only for visible rows, so the adapter position is made
				// relative to the first visible row. For example, position 12 with first visible
				// row 9 is child 3.
				var child = position - m_owner.m_listView.FirstVisiblePosition;
				var view = m_owner.m_listView.GetChildAt(child);
				var holder = view.Tag as ColourListItemViewHolder;
				if (holder != null)
					holder.DropPlaceholderView.Visibility = visibility;
			}

			#endregion

			#region Autoscrolling

			// Adapted from http://stackoverflow.com/a/19241713
			private void ScrollIfNeeded(int ix, int iy)
			{
				// A 5 dp band at each edge starts scrolling. The duration is 200 ms per row still
				// to travel. For example, a first visible row of 4 gives 800 ms to reach the top,
				// and 20 items with last visible row 15 give 1000 ms to reach item 19.
				var margin = AndroidUtils.ConvertDpToPxInt(5);
				var speed = 200;
				var listView = m_owner.m_listView;

				if (iy <= margin) // top
				{
					if (m_scrolling)
						return;
					m_scrolling = true;
					SetPlaceholderVisibility(m_lastDragChild, ViewStates.Invisible);
					listView.SmoothScrollToPositionFromTop(0, 0, speed * listView.FirstVisiblePosition);
				}
				else if (iy >= listView.Height - margin) // bottom
				{
					if (m_scrolling)
						return;
					m_scrolling = true;
					SetPlaceholderVisibility(m_lastDragChild, ViewStates.Invisible);
					int itemCount = listView.Count;
					int scrollSpeed = (itemCount - listView.LastVisiblePosition) * speed;
					listView.SmoothScrollToPositionFromTop(itemCount - 1, 0, scrollSpeed);
				}
				else // Not at top or bottom
				{
					if (m_scrolling)
						StopScrolling();
				}
			}

			private void StopScrolling()
			{
				m_owner.m_listView.SmoothScrollBy(0, 0);// Stop scrolling in the current direction
				m_scrolling = false;
			}

			#endregion
		}

		#endregion

		public event EventHandler DragStarted;
		public event EventHandler DragEnded;

		private ListView m_listView;

		/// <summary>
		/// Initializes a new instance of the <see cref="AudioNote.Platform.Droid.Forms.DraggableColourListController"/> class,
		/// supporting both chunk and section colour types.
		/// </summary>
		public DraggableColourListController(ListView colourListView, GroupedBaseAdapter colourListAdapter)
		: base(colourListView.Context, colourListAdapter)
		{
			m_listView = colourListView;

			// Handle changes in drag state
			m_listView.SetOnDragListener(new ListViewDragListener(this));

			// Handle long-click events to begin the drag operation by ourself.
			// Long-clicking on "add new" should not react.
			m_listView.ItemLongClick += ListView_ItemLongClick;
		}

		private void ListView_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
		{
			int group, index;
			m_listAdapter.ConvertPositionToAttributes(e.Position, out group, out index);
			var type = GetColourTypeForGroupIndex(group);
			// Add-new rows cannot be dragged.
			if (!IsAddNewRow(type, index))
			{
				var listView = (ListView)sender;
				listView.StartDragAndDrop(null, new DragShadowBuilder(e.View), e.Position, 0);
			}
		}

		private void OnDragStarted()
		{
			if(DragStarted != null)
				DragStarted(this, new EventArgs());
		}

		private void OnDragEnded()
		{
			if(DragEnded != null)
				DragEnded(this, new EventArgs());
		}
	}
}
