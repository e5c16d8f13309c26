using System;
using System.Collections.Generic;
using System.Threading;

namespace Privitix.Collections
{
    /// <summary>
    /// Thread-safe, lock-free, Stack.
    /// </summary>
    /// <typeparam name="T">Type overload for the ConcurrentStack.</typeparam>
    public class ConcurrentStack<T>
    {
        /// <summary>
        /// _head is a sentinel node that never changes; the real top of the stack is _head.Next.
        /// </summary>
        private Node _head;
        private int  _count;

        public ConcurrentStack()
        {
            _head = new Node();
            _count = 0;
        }

        /// <summary>
        /// Push a new element in the Stack
        /// </summary>
        /// <param name="item">Element</param>
        public void Push( T item )
        {
            // A new node for each push means a node is never reused by this class.
            Node newHead = new Node();
            newHead.Item = item;

            bool isFirstSpin = true;

            for( ; ; )
            {
                if (!isFirstSpin)
                    Thread.SpinWait(1);
                else
                    isFirstSpin = false;

                // Get the current head
                newHead.Next = _head.Next;

                // Try to change _head to the new node, if we fail then we just try again
                if( CAS( ref _head.Next, newHead.Next, newHead ) )
                    break;
            }

            // The count is changed after the link, so Count can lag behind the stack for a moment.
            Interlocked.Increment(ref _count);
        }

        /// <summary>
        /// Pop a new element in the Stack
        /// </summary>
        /// <returns>Element</returns>
        public T Pop()
        {
            Node currentHead;

            bool isFirstSpin = true;

            for( ; ; )
            {
                if (!isFirstSpin)
                    Thread.SpinWait(1);
                else
                    isFirstSpin = false;

                currentHead = _head.Next;

                // An empty stack returns default(T), so a pushed default value looks the same as
                // no value.
                if (currentHead == null)
                {
                    return default(T);
                }

                // Try to change _head to the new node, if we fail then we just try again
                if( CAS( ref _head.Next, currentHead, currentHead.Next ) )
                {
                    // Return the old head
                    break;
                }
            }

            Interlocked.Decrement(ref _count);
            return currentHead.Item;
        }

        public int Count
        {
            get
            {
                return _count;
            }
        }

        /// <summary>
        /// CAS ( Compare And Exchange )
        /// This function doesn't need to do any locking because all of the .NET Interlocked functions are guaranteed to do an atomic operation.
        /// </summary>
        /// <param name="location">location</param>
        /// <param name="comparand">value</param>
        /// <param name="newValue">new value</param>
        /// <returns></returns>
        static bool CAS( ref Node location, Node comparand, Node newValue )
        {
            // Succeeds only when location still held comparand, which tells the caller whether to
            // retry.
            return comparand == Interlocked.CompareExchange( ref location, newValue, comparand );
        }

        private class Node
        {
            public Node Next;
            public T Item;
        }
    }
}
