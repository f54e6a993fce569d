/*
 * Keeps released Java objects in a deque used as a stack so later callers can reuse them, and
 * hands out the most recently released object first.
 */
using System;
using Java.Util;

namespace AudioNote.Platform.Droid.Util
{
    internal class JavaObjectPool
    {
        private ArrayDeque m_objects;

        public JavaObjectPool()
        {
            m_objects = new ArrayDeque();
        }

        public Java.Lang.Object Acquire()
        {
			// Pop throws on an empty deque, so an empty pool returns null instead.
			if (m_objects.PeekFirst() == null)
                return null;

            return m_objects.Pop();
        }

        public void Release(Java.Lang.Object obj)
        {
            if (m_objects.Contains(obj))
                throw new ArgumentException("Object already in pool!");

            m_objects.Push(obj);
        }
    }
}
