using System;
using Android.Views;

namespace AudioNote.Platform.Droid.Adapter
{
    using View = Android.Views.View;

    /// <summary>
    /// Event arguments describing a click on an item of a grouped adapter.
    /// </summary>
    class GroupedAdapterItemClickEventArgs : EventArgs
    {
        /// <summary>
        /// Zero-based group index, whether or not heading rows are counted in list positions.
        /// </summary>
        public int Group { get; private set; }

        /// <summary>
        /// Index within the group; the list adapter passes -1 (HeaderIndex) here when the clicked
        /// row is a group heading.
        /// </summary>
        public int Index { get; private set; }

        public View View { get; private set; }

        public GroupedAdapterItemClickEventArgs(int group, int index, View view)
        {
            Group = group;
            Index = index;
            this.View = view;
        }
    }
}
