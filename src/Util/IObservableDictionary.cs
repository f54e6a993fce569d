/*
 * Dictionary contract that raises separate events when entries are added, removed or replaced.
 * Each event uses DictionaryChangedEventArgs typed on the same key and value types.
 */
using System;
using System.Collections.Generic;

namespace AudioNote.Util
{
	internal interface IObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, ICollection<KeyValuePair<TKey, TValue>>,
		IEnumerable<KeyValuePair<TKey, TValue>>, System.Collections.IEnumerable
	{
		event EventHandler<DictionaryChangedEventArgs<TKey, TValue>> ItemsAdded;
		event EventHandler<DictionaryChangedEventArgs<TKey, TValue>> ItemsRemoved;
		event EventHandler<DictionaryChangedEventArgs<TKey, TValue>> ItemsReplaced;
	}
}
