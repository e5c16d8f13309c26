using System;
using System.Collections.Generic;

namespace Privitix.Scheduling
{
    /// <summary>
    /// The list is kept in descending NextExecution order, so the earliest run sits at the end, and
    /// Dequeue and Peek take it without shifting the other items.
    /// </summary>
    public class TaskQueue
    {
        private class ReverseComparer<TC> : IComparer<TC> where TC : IComparable<TC>
        {
            public int Compare(TC x, TC y)
            {
                // Swapping the arguments reverses the natural order and sorts later times first.
                return y.CompareTo(x);
            }
        }

        /// <summary>
        /// The list and the dictionary must always be changed together; every add or remove updates
        /// both.
        /// </summary>
        private List<ITaskExecutionContext> _lstItems;
        private ReverseComparer<ITaskExecutionContext> _reverseComparer;
        private Dictionary<string, ITaskExecutionContext> _lookupDictionary;

        public TaskQueue()
        {
            _lstItems = new List<ITaskExecutionContext>();
            _reverseComparer = new ReverseComparer<ITaskExecutionContext>();
            _lookupDictionary = new Dictionary<string, ITaskExecutionContext>();
        }

        /// <summary>
        /// Dequeue. Removes and returns the first element in the queue
        /// </summary>
        /// <returns>The first element in the queue</returns>
        public ITaskExecutionContext Dequeue()
        {
            if (_lstItems.Count == 0)
                throw new InvalidOperationException("Queue Empty");

            int index = _lstItems.Count - 1;
            ITaskExecutionContext item = _lstItems[index];
            _lstItems.RemoveAt(index);

            // Remove item from lookup dictionary as well
            _lookupDictionary.Remove(item.TaskDescription.TaskID);

            return item;
        }

        /// <summary>
        /// Enqueue. Puts item in queue ordered by its next execution time. 
        /// It is up to calling code to ensure that there are not 2+ TECxts with
        /// the same taskname
        /// </summary>
        /// <param name="item">The item to put in the queue</param>
        /// <returns>Returns the position of the item counted from the front of the queue</returns>
        public int Enqueue(ITaskExecutionContext item)
        {
            // A binary search only works because every insert goes through here and keeps the list
            // sorted; changing a queued item's NextExecution in place breaks that order.
            int index = _lstItems.BinarySearch(item, _reverseComparer);

            if (index > -1)
            {
                // An equal time was found; the new item goes into the run of equal items, and
                // which tasks due at the same moment come out first is not fixed.
                _lstItems.Insert(index, item);
            }
            else
            {
                // A negative result is the complement of the insertion point, so ~index gives the
                // slot that keeps the list in order.
                index = ~index;
                if (index == _lstItems.Count)
                    _lstItems.Add(item);
                else
                    _lstItems.Insert(index, item);
            }

            // Store item in lookup directory as well
            _lookupDictionary[item.TaskDescription.TaskID] = item;

            // Turns a list index into a position from the front. With 4 items after the insert and
            // index 3, the result is 0, the next one to run.
            return (_lstItems.Count - 1) - index;
        }

        /// <summary>
        /// Peek. Returns the queue item on top
        /// </summary>
        /// <returns></returns>
        public ITaskExecutionContext Peek()
        {
            if (_lstItems.Count == 0)
                throw new InvalidOperationException("Queue Empty");

            int index = _lstItems.Count - 1;
            return _lstItems[index];
        }

        /// <summary>
        /// Remove item from task queue
        /// </summary>
        /// <param name="taskId">Id of the task to remove</param>
        /// <returns>The former position of the item counted from the front of the queue, or -1 if not found</returns>
        public int Remove(string taskId)
        {
            int index = IndexOfItem(taskId);

            if (index > -1)
            {
                _lstItems.RemoveAt(index);

                // Remove item from lookup dictionary as well
                _lookupDictionary.Remove(taskId);

                // Count has already dropped by one here. With 5 items and the item removed from
                // index 4, 4 - 4 = 0, the position it held at the front.
                return (_lstItems.Count) - index;
            }

            // Item does not exist
            return -1;

        }

        /// <summary>
        /// Find item in queue based on name. (Lookup)
        /// </summary>
        /// <param name="taskId">Id of the task</param>
        /// <returns></returns>
        public ITaskExecutionContext Find(string taskId)
        {
            ITaskExecutionContext item = null;

            // Get item from dictionary
            _lookupDictionary.TryGetValue(taskId, out item);

            return item;
            
        }

        /// <summary>
        /// Locate item based on name.
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns></returns>
        private int IndexOfItem(string taskId)
        {
            // Find item in lookup dictionary
            ITaskExecutionContext contextItem;
            if (_lookupDictionary.TryGetValue(taskId, out contextItem))
            {

                // The search finds some item with the same NextExecution, not necessarily this
                // task, so the loops below scan up and then down through the equal run.
                int index = _lstItems.BinarySearch(contextItem, _reverseComparer);
                if (index > -1)
                {
                    // Equals compares task ids, so a match here is the same task even if it is
                    // another context object.
                    if (_lstItems[index].Equals(contextItem))
                    {
                        return index;
                    }
                    else
                    {
                        int oldIndex = index;
                        index++;
                        while ((index < _lstItems.Count)                                
                                && _lstItems[index].CompareTo(contextItem) == 0)
                        {
                            if (_lstItems[index].Equals(contextItem))
                            {
                                return index;
                            }
                            index++;
                        }

                        index = oldIndex;
                        index--;
                        while (index > -1
                                && _lstItems[index].CompareTo(contextItem) == 0)
                        {
                            if (_lstItems[index].Equals(contextItem))
                            {
                                return index;
                            }
                            index--;
                        }
                    }
                }
            }
            // Also returned when the dictionary has the id but the item's time changed after it
            // was queued, because the search no longer finds it.
            return -1;
        }

        /// <summary>
        /// Return a task Queue that holds all the TaskExecotionContexts in this queue.
        /// </summary>
        /// <returns>List of TECxt</returns>
        public List<ITaskExecutionContext> GetUnderlyingItems()
        {
            // Returns a copy, so callers can change the list without affecting the queue's order
            // or its lookup.
            return new List<ITaskExecutionContext>(_lstItems);
        }

        /// <summary>
        /// Empty the queue.
        /// </summary>
        public void Clear()
        {
            _lstItems.Clear();
            _lookupDictionary.Clear();
        }

        public int Count
        {
            get { return _lstItems.Count; }
        }

        public override string ToString()
        {
            return string.Format("Count = {0}", Count);
        }
    }
}
