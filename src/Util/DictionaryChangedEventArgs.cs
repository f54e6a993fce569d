using System;
using System.Collections.Generic;

namespace AudioNote.Util
{
	/// <summary>
	/// Describes the entries added to, removed from or replaced in an <see cref="IObservableDictionary{TKey, TValue}"/>.
	/// </summary>
	internal class DictionaryChangedEventArgs<TKey, TValue> : EventArgs
	{
		/// <summary>
		/// Gets the entries concerned (for a replacement, the new entries).
		/// </summary>
		public IList<KeyValuePair<TKey, TValue>> Items { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="AudioNote.Util.DictionaryChangedEventArgs{TKey, TValue}"/> class.
		/// </summary>
		/// <param name="items">The entries concerned.</param>
		public DictionaryChangedEventArgs(IList<KeyValuePair<TKey, TValue>> items)
		{
			// Stored as passed; a null list stays null.
			Items = items;
		}
	}
}
