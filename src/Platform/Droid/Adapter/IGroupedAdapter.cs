/*
 * Android adapter over grouped data that reports item clicks and converts a flat list position
 * into a group index and an in-group index.
 */
using Android.Views;
using AudioNote.Util;

namespace AudioNote.Platform.Droid.Adapter
{
    internal interface IGroupedAdapter
    {
        event System.EventHandler<GroupedAdapterItemClickEventArgs> ItemClicked;

        void NotifyDataSetChanged();
        void ConvertPositionToAttributes(int position, out int groupIndex, out int index);
    }
}
