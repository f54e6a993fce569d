/*
 * Binary search over a sorted inclusive range, where the caller supplies a comparer rather than an
 * ordering on keys. The generic class wraps a list and an item comparer into an index comparer. It
 * hands that comparer to the static non-generic Search, which does the actual halving between a
 * start and end index.
 */
using System.Collections.Generic;

namespace AudioNote.Util
{
	internal class BinarySearch<ItemType, SearchTermType>
	{
		private ItemComparerDelegate itemComparer;

		public BinarySearch(ItemComparerDelegate itemComparer)
		{
			this.itemComparer = itemComparer;
		}

		public int Search(IList<ItemType> list, SearchTermType searchTerm)
		{
			return Search(itemComparer, list, searchTerm);
		}
	
		public int Search(IList<ItemType> list, SearchTermType searchTerm, int startIndex, int endIndex)
		{
			return Search(list, itemComparer, searchTerm, startIndex, endIndex);
		}

		/// <summary>
		/// A negative result means the wanted term lies before the item, so the search moves to
		/// lower indices. A positive result moves it to higher ones, and zero is a match.
		/// </summary>
		public delegate int ItemComparerDelegate(ItemType item, SearchTermType searchTerm);
		
		public static int Search(ItemComparerDelegate itemComparer, IList<ItemType> list, SearchTermType searchTerm)
		{
			return Search(list, itemComparer, searchTerm, 0, list.Count-1);
		}

		public static int Search(IList<ItemType> list, ItemComparerDelegate itemComparer, SearchTermType searchTerm, int startIndex, int endIndex)
		{
			return BinarySearch.Search(
				delegate(int i) { return itemComparer(list[i], searchTerm); },
				startIndex, endIndex);
		}
	}

	static class BinarySearch
	{
		public delegate int IndexComparerDelegate(int index);
		
		public static int Search(IndexComparerDelegate indexComparer, int startIndex, int endIndex)
		{
			int low = startIndex; 
			int mid = endIndex;
			int high = endIndex;

			while (low <= high) 
			{ 
				// Written as low + (high - low) / 2 so the midpoint cannot overflow for large
				// indices.
				mid = low + ((high - low) / 2);
			
				int comparison = indexComparer(mid);
				if (comparison < 0)
				{
					high = mid - 1;
				}
				else if (comparison > 0)
				{
					low = mid + 1;
				}
				else
				{
					return mid;
				}
			} 
			// Returns the bitwise complement of the insertion point: a term that belongs at index
			// 2 gives ~2 = -3, and an empty list (end index -1) gives ~0 = -1. Any negative result
			// means not found.
			return ~low;  // value not present
		}
	}

}
