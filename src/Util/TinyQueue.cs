namespace AudioNote.Util
{
    using System.Collections.Generic;

    /// <summary>
    /// A very simple thread-unsafe queue (FIFO) container.
    /// 
    /// Includes a count property for unprocessed elements 
    /// </summary>
    internal class TinyQueue<T>
    {
        /// <summary>
        /// Return the count of items that need processing
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get { return _queueList.Count; }
        }

        /// <summary>
        /// Enqueue the specified item.
        /// </summary>
        /// <param name="item">Item.</param>
        public void Enqueue(T item)
        {
            _queueList.Add(item);
        }

        /// <summary>
        /// Dequeue the next item in the queue.
        /// </summary>
        public T Dequeue()
        {
            // An empty queue throws ArgumentOutOfRangeException here.
            var item = _queueList[0];
            // Removes the first equal element, which is the one at index 0. All remaining elements
            // shift down, so each dequeue takes time proportional to Count.
            _queueList.Remove(item);

            return item;
        }

        private List<T> _queueList = new List<T>();
    }
}
