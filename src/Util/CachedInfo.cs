/*
 * Read-only list whose contents are computed on demand. Each read member first calls
 * RefreshIfNeeded, which runs the subclass's RefreshCache into the shared cache list once. Reads
 * are then served from that list until Invalidate clears it and marks it stale. Every mutating
 * member throws, so contents change only by invalidating and letting the next read rebuild them.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace AudioNote.Util
{
    abstract class CachedInfo<T> : IList<T>
    {
        protected List<T> cache;

        public CachedInfo()
        {
            cache = new List<T>();
            isUpToDate = false;
        }

        /// <summary>
        /// Must fill cache. RefreshNow does not clear the list first, so an override that only adds
        /// items will duplicate them when RefreshNow is called without a prior Invalidate.
        /// </summary>
        protected abstract void RefreshCache();

        public void RefreshNow()
        {
            RefreshCache();
            // Set only after RefreshCache returns, so a refresh that throws leaves the cache
            // marked stale and the next read tries again.
            isUpToDate = true;
        }

        /// <summary>
        /// Overrides should keep the base call so the list is emptied and the stale flag reset.
        /// </summary>
        public virtual void Invalidate()
        {
            cache.Clear();
            isUpToDate = false;
        }

        #region IList<T> Members

        public int IndexOf(T item)
        {
            RefreshIfNeeded();
            return cache.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            throw new Exception("The collection is read-only.");
        }

        public void RemoveAt(int index)
        {
            throw new Exception("The collection is read-only.");
        }

        public T this[int index]
        {
            get
            {
                RefreshIfNeeded();
                return cache[index];
            }
            set
            {
                throw new Exception("The collection is read-only.");
            }
        }

        #endregion

        #region ICollection<T> Members

        public void Add(T item)
        {
            throw new Exception("The collection is read-only.");
        }

        public void Clear()
        {
            throw new Exception("The collection is read-only.");
        }

        public bool Contains(T item)
        {
            RefreshIfNeeded();
            return cache.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            RefreshIfNeeded();
            cache.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                RefreshIfNeeded();
                return cache.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return true;
            }
        }

        public bool Remove(T item)
        {
            throw new Exception("The collection is read-only.");
        }

        #endregion

        #region IEnumerable<T> Members

        /// <summary>
        /// Hands out the list's own enumerator, so an Invalidate during enumeration modifies the
        /// list and makes the next MoveNext throw.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            RefreshIfNeeded();
            return cache.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            RefreshIfNeeded();
            return cache.GetEnumerator();
        }

        #endregion

        private void RefreshIfNeeded()
        {
            if (!isUpToDate)
                RefreshNow();
        }

        private bool isUpToDate;
    }
}
