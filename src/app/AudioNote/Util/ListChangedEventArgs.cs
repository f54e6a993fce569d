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
	}
}
