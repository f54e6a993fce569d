/*
 * Base class for RecyclerView adapters whose data is split into groups without heading rows.
 * Subclasses give the group count and the group sizes. This class maps a flat position to a group
 * and an index before calling the subclass's bind method. Click events from subclasses are raised
 * through ItemClicked with this adapter as sender.
 */
using System;
using AndroidX.RecyclerView.Widget;
using Android.Views;

namespace AudioNote.Platform.Droid.Adapter
{
    using View = Android.Views.View;

    abstract class GroupedRecyclerAdapter : RecyclerView.Adapter, IGroupedAdapter
    {
        public event EventHandler<GroupedAdapterItemClickEventArgs> ItemClicked;

        /// <summary>
        /// The sum of all group sizes: for sizes 2, 3 and 0 this gives 5.
        /// </summary>
        public override int ItemCount
        {
            get
            {
                int groupCount = GetGroupCount();
                int counter = 0;
                for (int i = 0; i < groupCount; i++)
                {
                    counter += GetGroupSize(i);
                }
                return counter;
            }
        }

        public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
        {
            int groupIdx;
            int index;
            ConvertPositionToAttributes(position, out groupIdx, out index);
            OnBindViewHolder(holder, groupIdx, index);
        }

        protected abstract int GetGroupSize(int group);

        protected abstract int GetGroupCount();

        protected abstract void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int group, int index);


        /// <summary>
        /// Returns the group and index for a given position.
        /// </summary>
        /// <remarks>Unlike in the GroupedBaseAdapter this does not consider headers in the position.</remarks>
        /// <param name="position">The position.</param>
        /// <param name="group">(Out) The group.</param>
        /// <param name="index">(Out) The index.</param>
        public void ConvertPositionToAttributes(int position, out int group, out int index)
        {
            int groupCount = GetGroupCount();
            int counter = 0;

            group = 0;
            index = 0;
            // Walks the groups, adding up their sizes, until the position falls inside one. With
            // sizes 2 and 3, position 3 passes group 0 (counter becomes 2) and lands in group 1 at
            // index 1. A position at or past the total leaves group as the last group and index as
            // 0. With no groups, both stay 0.
            for (int i = 0; i < groupCount; i++)
            {
                int groupSize = GetGroupSize(i);
                group = i;
                if (position < counter + groupSize)
                {
                    index = position - counter;
                    return;
                }
                else
                    counter += groupSize;
            }
        }

        protected void OnItemClicked(int group, int index, View view)
        {
            if (ItemClicked != null)
            {
                var args = new GroupedAdapterItemClickEventArgs(group, index, view);
                ItemClicked(this, args);
            }
        }

        /// <summary>
        /// Forwards arguments built elsewhere, replacing the original sender with this adapter.
        /// </summary>
        protected void OnItemClicked(object sender, GroupedAdapterItemClickEventArgs e)
		{
			if (ItemClicked != null)
			{
				ItemClicked(this, e);
			}
		}

        /// <summary>
        /// The explicit implementation lets code holding an IGroupedAdapter trigger RecyclerView's
        /// full refresh.
        /// </summary>
        void IGroupedAdapter.NotifyDataSetChanged()
        {
            base.NotifyDataSetChanged();
        }
    }
}
