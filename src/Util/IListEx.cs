/*
 * List contract with range operations that add, read, insert or remove several consecutive items
 * in one call.
 */
using System.Collections.Generic;

namespace AudioNote.Util
{
	internal interface IListEx<T> : IList<T>, ICollection<T>, IEnumerable<T>, System.Collections.IEnumerable
	{
		void AddRange(IEnumerable<T> collection);
		IList<T> GetRange(int index, int count);
		void InsertRange(int index, IEnumerable<T> collection);
		void RemoveRange(int index, int count);
	}
}
