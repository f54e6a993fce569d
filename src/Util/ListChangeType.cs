/*
 * Kinds of list change. Add and Insert equal InsertedItems, Remove equals RemovedItems, and Clear
 * equals RemovedItemsComplete.
 */
namespace AudioNote.Util
{
	enum ListChangeType
	{
		InsertedItems,
		RemovedItems,
		ReplacedItem,
		InsertedItemsComplete,
		RemovedItemsComplete,
		ReplacedItemComplete,
		Add = InsertedItems, Insert = InsertedItems, Remove = RemovedItems, Clear = RemovedItemsComplete,
	}
}
