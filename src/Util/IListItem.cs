/*
 * Lets a list element be told its owning object and its index.
 */
namespace AudioNote.Util
{
	internal interface IListItem
    {
		void SetOwner(object owner);
		void SetIndex(int index);
    }
}
