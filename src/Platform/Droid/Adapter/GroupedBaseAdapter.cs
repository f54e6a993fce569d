using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;

namespace AudioNote.Platform.Droid.Adapter
{
    using View = Android.Views.View;

    /// <summary>
	/// Provides a base class for any adapter that wants to act like a grouped list adapter,
	/// where there is a concept of headings and list items underneath the headings.  This
	/// class, a bit like it's GroupedRecyclerAdapter counterpart, was written to avoid code
	/// duplication among several similar (but not identical) grouped display adapters.
	/// </summary>
	internal abstract class GroupedBaseAdapter : BaseAdapter, IGroupedAdapter
	{
		/// <summary>
		/// Marks a heading row in place of an item index; real item indices start at 0, so -1 can
		/// never clash.
		/// </summary>
		protected const int HeaderIndex = -1;
		private bool m_headersEnabled;
		/// <summary>
		/// Pairs of (group, index within group). Entries are not shifted when the data changes, so
		/// they stay tied to positions, not to items.
		/// </summary>
		private List<KeyValuePair<int, int>> m_disabledItemList;


		/// <summary>
		/// A small container who's only purpose is to give us something to set as the
		/// view container tag that allows us to determine if it is a heading or not. This
		/// needs to be very stable so if we do decide to track change of state we know
		/// what we should do.
		/// </summary>
		private class GroupedListItemState : Java.Lang.Object
        {
			public bool IsHeaderView { get; set; }

			public GroupedListItemState(bool isHeaderView)
			{
				IsHeaderView = isHeaderView;
			}
		}

        #region Abstract members
        protected abstract View GetItemView(int groupIdx, int index, View convertView, ViewGroup parent);


		protected abstract View GetHeadingView(int groupIdx, View convertView, ViewGroup parent);


		protected abstract int GetGroupSize(int groupIdx);


		protected abstract int GetGroupCount();


		// Though for most cases this will simply return null, it is apparently 
		// a required part of the adapter strategy/pattern.
		protected abstract Java.Lang.Object GetItem(int groupIdx, int index);
		#endregion // Members

		#region Events
		public event EventHandler<GroupedAdapterItemClickEventArgs> ItemClicked;
		#endregion // Events

		#region Properties
		public bool HeadersEnabled
		{
			get { return m_headersEnabled; }
			set
			{
				// Only notify on a real change: toggling headings adds or removes one row per
				// group, so every position shifts.
				if (m_headersEnabled != value)
				{
					m_headersEnabled = value;
					NotifyDataSetChanged();
				}
			}
		}


		/// <summary>
		/// Returns the count of items considering all the groups. This will allow the count
		/// to consider all the header entries as well as the array items (the actual rows).
		/// </summary>
		public override int Count
		{
			// Each heading adds one row per group. For example, groups of 2 and 3 with headings
			// give 2 + 3 + 2 = 7 rows.
			get
			{
				int groupCount = GetGroupCount();
				int counter = 0;

				for (int i = 0; i < groupCount; i++)
				{
					counter += GetGroupSize(i);
				}

				if (m_headersEnabled)
				{
					counter += groupCount;
				}
				return counter;
			}
		}
		#endregion // Properties

		#region Constructors
		public GroupedBaseAdapter(bool headersEnabled = true)
		{
			m_headersEnabled = headersEnabled;
            m_disabledItemList = new List<KeyValuePair<int, int>>();
		}
        #endregion // Constructors

        #region Methods
        public void ConvertPositionToAttributes(int position, out int groupIndex, out int index)
		{
            int _tmp;
            ConvertPositionToAttributes(position, out groupIndex, out index, out _tmp);
		}


		/// <summary>
		/// Maps a flat list position to (group, index, id). With headings and groups of 2 and 3:
		/// position 0 is heading 0; position 2 is group 0, index 1, id 1; position 4 is group 1,
		/// index 0, id 4 - 2 = 2. Ids number only the items, consecutively across groups, and
		/// headings get -1. With no groups, or a position past the end, the result is the last
		/// group examined, HeaderIndex and id -1.
		/// </summary>
		public void ConvertPositionToAttributes(int position, out int groupIndex, out int index, out int id)
		{
			int groupCount = GetGroupCount();
			int counter = 0;
			groupIndex = 0;
			index = HeaderIndex;
            id = -1;

            for (int i = 0; i < groupCount; i++)
			{
				int groupSize = GetGroupSize(i);
				if (m_headersEnabled)
					groupSize += 1;

				groupIndex = i;
				// The heading takes the first row of each group's block, so the items start one
				// row later.
				if (m_headersEnabled && position == counter)
                {
					index = HeaderIndex;
                    return;
                }
                else if (position < counter + groupSize)
				{
					index = position - counter;
                    id = position;
                    if (m_headersEnabled)
                    {
                        index -= 1;
                        // Subtract this group's heading and every heading before it.
                        id -= (groupIndex + 1);
                    }
					return;
				}
				else
					counter += groupSize;
			}
		}


		/// <summary>
		/// Meant to be attached to ListView.ItemClick so the flat position is turned into group and
		/// index.
		/// </summary>
		public void HandleListItemClicked(object sender, AdapterView.ItemClickEventArgs e)
		{
			OnItemClicked(e.Position, e.View);
		}


		public override Java.Lang.Object GetItem(int position)
		{
			int groupIdx, index;
			ConvertPositionToAttributes(position, out groupIdx, out index);
			if (index != HeaderIndex)
			{
				// Heading rows have no item and return null.
				return GetItem(groupIdx, index);
			}
			return null;
		}


		public override long GetItemId(int position)
		{
			int groupIdx, index, id;
			ConvertPositionToAttributes(position, out groupIdx, out index, out id);
			return id;
		}


		public override bool AreAllItemsEnabled()
		{
			// We have to set this to false because some of the items are actually
			// headers and we do not want the ListView to 'select' those.
			return false;
		}


        public override bool IsEnabled(int position)
        {
            int groupIdx, index;
            ConvertPositionToAttributes(position, out groupIdx, out index);
            // Headings can never be selected, whatever the disabled list holds.
            if (index is HeaderIndex)
                return false;
            return !IsItemDisabled(groupIdx, index);
        }


        public override View GetView(int position, View convertView, ViewGroup parent)
		{
			int groupIdx, index;
			ConvertPositionToAttributes(position, out groupIdx, out index);

			if (null != convertView)
			{
				// The convert view container needs to have been recorded as a header or non
				// header item, so that we can check if it needs to be reconstructed
				// due to the container type changes (i.e. from heading to list item).
				var state = (GroupedListItemState)convertView.GetTag(Resource.Id.groupedListValues);
				// Recycled views must have been tagged by this method, which always sets the
				// state. A view of the wrong kind is dropped so the subclass inflates a fresh one
				// rather than rebinding a heading as an item.
				if (index is HeaderIndex && !state.IsHeaderView)
					convertView = null;
				else if (index != HeaderIndex && state.IsHeaderView)
					convertView = null;
			}

			if (HeaderIndex == index)
			{
				convertView = GetHeadingView(groupIdx, convertView, parent);
				// A keyed tag is used so the plain Tag stays free for the subclass's view holder.
				convertView.SetTag(Resource.Id.groupedListValues, new GroupedListItemState(true));
            }
            else
			{
				convertView = GetItemView(groupIdx, index, convertView, parent);
				convertView.SetTag(Resource.Id.groupedListValues, new GroupedListItemState(false));
			}
            return convertView;
		}

        /// <summary>
        /// Mark an item as disabled. Disabled items are shown as disabled, and cannot be selected.
        /// </summary>
        /// <param name="disable">True to disable, and False to enable.</param>
        /// <param name="groupIndex">The zero-based index of the group the <paramref name="indexInGroup"/> belongs to.</param>
        /// <param name="indexInGroup">The zero-based index of the item within the group.</param>
        protected void DisableItem(bool disable, int groupIndex, int indexInGroup)
        {
            // Adds only when absent and removes only when present, so the list never holds
            // duplicates.
            var indexPair = new KeyValuePair<int, int>(groupIndex, indexInGroup);
            bool isDisabled = m_disabledItemList.Contains(indexPair);
            if (isDisabled && !disable)
            {
                m_disabledItemList.Remove(indexPair);
            }
            else if (!isDisabled && disable)
            {
                m_disabledItemList.Add(indexPair);
            }
        }

        /// <summary>
        /// Determines if an item has been marked as disabled.
        /// </summary>
        /// <param name="groupIndex">The zero-based index of the group the <paramref name="indexInGroup"/> belongs to.</param>
        /// <param name="indexInGroup">The zero-based index of the item within the group.</param>
        /// <returns>
        /// True if the item has been disabled, otherwise False.
        /// </returns>
        protected bool IsItemDisabled(int groupIndex, int indexInGroup)
        {
            var indexPair = new KeyValuePair<int, int>(groupIndex, indexInGroup);
            return m_disabledItemList.Contains(indexPair);
        }

        /// <summary>
        /// Raises the ItemClick event handler.
        /// </summary>
        /// <param name="position">The list position</param>
        /// <param name="view">The view instance</param>
        protected void OnItemClicked(int position, View view)
		{
			// Header clicks are reported too, with index -1; subscribers must check for that.
			if (ItemClicked != null)
			{
				int groupIdx, index;
				ConvertPositionToAttributes(position, out groupIdx, out index);
                var e = new GroupedAdapterItemClickEventArgs(groupIdx, index, view);
				ItemClicked(this, e);
			}
		}
		#endregion // Methods
	}
}
