using System;
using System.Collections;
using System.Collections.Generic;

namespace TaltaZa.Queues
{
    /// <summary>
    /// Ring buffer: the item at logical position i lives at _array[(_head + i) % _array.Length],
    /// and _count never exceeds _array.Length. Every change bumps _version so open enumerators fail
    /// on their next step.
    /// </summary>
    public sealed class IndexedQueue<T> : ICollection<T>, IEnumerable<T>, IEnumerable, IReadOnlyList<T>, IReadOnlyCollection<T>
    {
        private const Int32 DefaultCapacity = 16;//Default Capacity
        /// <summary>
        /// When full, Enqueue doubles capacity and unwraps the items so the head moves to slot 0.
        /// For example, 4 slots with head 2 hold items at slots 2, 3, 0, 1; these are copied to
        /// slots 0 to 3 and the new item goes to slot 4 of the 8.
        /// </summary>
        private const Single GrowthFactor = 2.0F;//Growth Factor
        /// <summary>
        /// TrimExcess only reallocates when count is at most 90% of capacity. With 16 slots, 14
        /// items (14 &lt;= 14.4) trims to 14 slots, while 15 items are left alone. An empty queue
        /// gets DefaultCapacity instead, since a zero-length array could never grow.
        /// </summary>
        private const Single RetentionFactor = 0.9F;//Retention Factor 

        private T[] _array;//Array
        private Int32 _head;//Head Index
        private Int32 _count;//Item Count
        private Int32 _version;//Version

        /// <summary>Items Enqueued</summary>
        public Int32 Count
        {
            get
            {
                return _count;
            }
        }

        /// <summary>Returns False. Present to satisfy interface requirement</summary>
        Boolean ICollection<T>.IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>Enqueues supplied item</summary>
        /// <param name="item">Item to add</param>
        void ICollection<T>.Add(T item)
        {
            Enqueue(item);
        }

        /// <summary>Initializes an instance of IndexedQueue&lt;<see cref="T"/>&gt;</summary>
        /// <param name="capacity">Initial capacity</param>
        public IndexedQueue(Int32 capacity)
        {
            //Ensure capacity greater than zero
            if (0 >= capacity)
            {
                // Zero capacity is refused because doubling a zero-length array stays zero, so
                // Enqueue could never make room.
                throw new ArgumentOutOfRangeException(nameof(capacity), nameof(capacity));
            }
            //Initialize array queue elements are stored in
            _array = new T[capacity];
            //Initialize head index of array
            _head = 0;
            //Initialize count of collection
            _count = 0;
            //Initialize version of collection
            _version = 0;
        }

        /// <summary> Indexes into collection</summary>
        /// <param name="index">Item to get</param>
        public T this[int index]
        {
            // Index 0 is the head, and positions past the end of the array wrap to its start. For
            // example, head 14, capacity 16, index 3 reads slot 1.
            get
            {
                //Ensure index is within bounds of collection
                if (0 > index || index >= _count)
                {
                    //Throw this exception
                    throw new IndexOutOfRangeException();
                }
                //Return element
                return _array[(index + _head) % _array.Length];
            }
            // Writing by position counts as a change, so any open enumerator throws on its next
            // step.
            set
            {
                //Ensure index is within bounds of collection
                if (0 > index || index >= _count)
                {
                    //Throw this exception
                    throw new IndexOutOfRangeException();
                }
                //Insert supplied element
                _array[(index + _head) % _array.Length] = value;
                //Indicate collection has changed
                _version++;
            }
        }

        /// <param name="collection">Collection to copy</param>
        public IndexedQueue(IEnumerable<T> collection) : this()
        {
            //Ensure Collection is not null
            if (collection == null)
            {
                // Items are enqueued one at a time starting from the default capacity, so a large
                // source goes through repeated doublings.
                throw new ArgumentNullException(nameof(collection));
            }
            //Enqueue every element in collection
            foreach (T Item in collection)
            {
                //Enqueue item
                Enqueue(Item);
            }
        }

        /// <summary>Initizalizes an instance of IndexedQueue&lt;<see cref="T"/>&gt;</summary>
        public IndexedQueue() : this(DefaultCapacity)
        {
        }

        /// <summary>Clears the queue</summary>
        public void Clear()
        {
            //Zero head index
            _head = 0;
            //Zero count
            _count = 0;
            //Indicate collection has changed
            _version++;
        }

        /// <param name="item">Item to check</param>
        public Boolean Contains(T item)
        {
            //Check each element until match is found
            for (Int32 Index = 0; Index < _count; Index++)
            {
                //Compare the element and supplied T
                if (Equals(_array[(_head + Index) % _array.Length], item))
                {
                    //Notify of the match
                    return true;
                }
            }
            //Notify there was no match
            return false;
        }

        /// <param name="array">Array copying to</param>
        /// <param name="arrayIndex">Index to start copy at in supplied array</param>
        public void CopyTo(T[] array, Int32 arrayIndex)
        {
            //Ensure array is not null
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }

            //Ensure offset is equal to or greater than zero and plus count is within bounds of supplied array
            if (0 > arrayIndex || array.Length < arrayIndex + _count)
            {
                // A negative start or a target too short for all _count items is rejected before
                // anything is written. Otherwise items land in queue order even when the ring
                // wraps.
                throw new ArgumentOutOfRangeException(nameof(arrayIndex));
            }
            //Copy this collection to supplied collection
            for (Int32 index = 0; index < _count; index++)
            {
                //Copy contents of this collection into supplied array
                array[arrayIndex + index] = _array[(_head + index) % _array.Length];
            }
        }


        /// <param name="item">item to remove</param>
        Boolean ICollection<T>.Remove(T item)
        {
            //Jump and remove if supplied T matches head
            if (0 < _count && Equals(_array[_head], item))
            {
                //Call relevant methods
                Dequeue();
                //Notify operation was sucessfull
                return true;
            }

            //Otherwise find item
            for (Int32 Index = 0; Index < _count; Index++)
            {
                //Get index based off head and  index
                Int32 Position = (_head + Index) % _array.Length;
                //Check if items are equal
                if (Equals(_array[Position], item))
                {
                    //Shift remaining contents left by one to properly keep order
                    for (Int32 Shift = Index; Shift < _count - 1; Shift++)
                    {
                        // Each later item moves one slot toward the head, wrapping with the
                        // modulo, so order is kept and the last occupied slot falls outside
                        // _count. A match at the head was already handled by Dequeue, which only
                        // moves _head.
                        _array[(_head + Shift) % _array.Length] = _array[(_head + Shift + 1) % _array.Length];
                    }
                    //Decrement item count
                    _count--;
                    //Indicate collection has been changed
                    _version++;
                    //Notify sucessfull removal
                    return true;
                }
            }
            //Otherwise notify failture to find
            return false;
        }

        /// <summary>Trims excess capacity</summary>
        public void TrimExcess()
        {
            //Check if collection is empty
            if (0 == _count)
            {
                //Set Array to default capacity
                _array = new T[DefaultCapacity];
                //Place head at start of array
                _head = 0;
            }
            //Otherwise check if count is well below capacity
            else if (_array.Length * RetentionFactor >= _count)
            {
                //Build array suitable for supplied elements
                T[] NewQueue = new T[_count];
                //Copy queue into that array
                CopyTo(NewQueue, 0);
                //Place head at start of array
                _head = 0;
                //Set contents to new array
                _array = NewQueue;
                //Indicate collection has changed
                _version++;
            }
        }

        /// <summary>Copies the queue into a new array</summary>
        public T[] ToArray()
        {
            //Creates new array with the size of this collections count
            T[] Output = new T[_count];
            //Copy this collection to new array
            CopyTo(Output, 0);
            //Return copied data to caller
            return Output;
        }

        /// <param name="item">item to add</param>
        public void Enqueue(T item)
        {
            //Check if array size needs to be increased to make space
            if (_count == _array.Length)
            {
                //Build array
                T[] NewQueue = new T[(Int32)(_array.Length * GrowthFactor)];
                //Check if contents don't wrap around end of array
                if (_head + _count <= _array.Length)
                {
                    //Copy contents into new array
                    Array.Copy(_array, NewQueue, _count);
                    //Reset head index to point to first elment in array
                    _head = 0;
                    //Add supplied T to end of queue
                    NewQueue[_count] = item;
                    //Increment count
                    _count++;
                    //Indicate collection has changed
                    _version++;
                    //Set queue to new larger array
                    _array = NewQueue;
                }
                //Otherwise contents wrap around end of array
                else
                {
                    //Copy contents from head index to new array
                    Array.Copy(_array, _head, NewQueue, 0, _array.Length - _head);
                    //Copy contents before head index to new array
                    Array.Copy(_array, 0, NewQueue, _array.Length - _head, _head);
                    //Reset head index to point to first elment in array
                    _head = 0;
                    //Add supplied T to end of queue
                    NewQueue[_count] = item;
                    //Increment count
                    _count++;
                    //Indicate collection has changed
                    _version++;
                    //Set queue to new larger array
                    _array = NewQueue;
                }
            }
            //Otherwise there is already space
            else
            {
                //Add supplied t to end of queue
                _array[(_head + _count) % _array.Length] = item;
                //Increment count
                _count++;
                //Indicate collection has changed
                _version++;
            }
        }

        /// <summary>Removes head from queue</summary>
        public T Dequeue()
        {
            //Ensure collection is not empty
            if (0 == _count)
            {
                // Dequeue and Peek throw on an empty queue, while TryDequeue and TryPeek return
                // false with a default item instead.
                throw new InvalidOperationException(nameof(_count));
            }
            //Get Head
            T Output = _array[_head];
            //Increment index of head
            _head++;
            //Wrap Head to Start
            _head %= _array.Length;
            //Decrement total number of elements
            _count--;
            //Indicate collection has changed
            _version++;
            //Return head in queue
            return Output;
        }

        /// <summary>Attempts to return the Head</summary>
        /// <param name="item">Target for outputting</param>
        /// <remarks><para>returns True and provides head when queue is not empty</para><para>returns False otherwise and <see cref="T"/> will default</para></remarks>
        public Boolean TryPeek(out T item)
        {
            //Check if collection is empty
            if (0 == _count)
            {
                //Set output to a default value
                item = default;
                //Notify operation failed
                return false;
            }
            //Otherwise set item to head
            item = _array[_head];
            //Notify operation was sucessfull
            return true;
        }

        /// <summary>Attempts to Remove the head</summary>
        /// <param name="item">Target for outputting</param>
        /// <remarks><para>returns True and removes the head when queue is not empty</para><para>returns False otherwise and <see cref="T"/> will default</para></remarks>
        public Boolean TryDequeue(out T item)
        {
            //Ensure queue is not empty
            if (0 < _count)
            {
                //Get the head
                item = _array[_head];
                //Update head index
                _head++;
                //Wrap to front of array
                _head %= _array.Length;
                //Decrement count
                _count--;
                //Indicate collection has changed
                _version++;
                //Notify operation was sucessfull
                return true;
            }

            //Set reference to default
            item = default;
            //Notify caller that dequeue failed
            return false;
        }

        /// <summary>Returns the head</summary>
        public T Peek()
        {
            //Ensure collection is not empty
            if (0 == _count)
            {
                // Peek does not bump _version, so reading the head leaves open enumerators valid.
                throw new InvalidOperationException(nameof(_count));
            }
            //Get Head element
            return _array[_head];
        }

        /// <summary>
        /// Returns the struct enumerator boxed; it records _version now, and any later change makes
        /// MoveNext, Current and Reset throw.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return new Enumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// _index holds an unwrapped array position running from _head to _head + _count - 1, and
        /// Current applies the modulo. For example, head 14, count 4, capacity 16 gives 14 to 17,
        /// read as slots 14, 15, 0, 1.
        /// </summary>
        private struct Enumerator : IEnumerator<T>
        {
            /// <summary>
            /// Negative sentinels cannot collide with real positions, which start at _head and are
            /// never negative.
            /// </summary>
            private const Int32 Ended = -1;
            private const Int32 NotStarted = -2;
            private const Int32 Disposed = -3;

            private IndexedQueue<T> _queue;
            private Int32 _index;
            /// <summary>
            /// Version seen at creation, compared with the queue's on every move and read.
            /// </summary>
            private Int32 _version;

            public Enumerator(IndexedQueue<T> queue)
            {
                //Prepare queue for enumration
                _queue = queue;
                //Copy Queue Version
                _version = queue._version;
                //Set to unstarted
                _index = NotStarted;
            }

            public T Current
            {
                get
                {
                    //Return state relevant data
                    switch (_index)
                    {
                        // Disposal is checked first, so after Dispose this always throws
                        // ObjectDisposedException.
                        case Disposed:
                            //Enumerator has been disposed
                            throw new ObjectDisposedException(GetType().Name);
                        //Check for start of enumeration
                        case NotStarted:
                            // Current before the first MoveNext or after the last one throws
                            // rather than returning a stale item.
                            throw new InvalidOperationException(nameof(_index));
                        //Check for  end of enumeration
                        case Ended:
                            throw new InvalidOperationException(nameof(_index));
                        // The version is checked on every read, so a change between MoveNext and
                        // Current is caught too.
                        default:
                            //Verify Queue state
                            VerifyVersion();
                            //Return Item
                            return _queue._array[_index % _queue._array.Length];
                    }
                }
            }

            object IEnumerator.Current
            {
                get
                {
                    return Current;
                }
            }


            /// <summary>Advances the enumerator to the next element of the collection</summary>
            public Boolean MoveNext()
            {
                //Return state relevant data
                switch (_index)
                {
                    //Check if Disposed
                    case Disposed:
                        //Enumerator has been disposed
                        throw new ObjectDisposedException(GetType().Name);
                    //Check if end of enumeration has been reached
                    case Ended:
                        //Notify caller that last block has been reached
                        return false;
                    //Check for start of enumeration
                    case NotStarted:
                        //Verify Collection state
                        VerifyVersion();
                        //Check if collection is empty
                        if (0 == _queue._count)
                        {
                            //Mark enumeration as ended
                            _index = Ended;
                            //Notify caller movenext failed
                            return false;
                        }
                        //Otherwise start at head
                        _index = _queue._head;
                        //Notify caller when queue was not empty
                        return true;
                    // Enumeration ends once the position passes _head + _count - 1. Because the
                    // test uses the unwrapped position, wrapping never ends it early.
                    default:
                        //Verify Collection state
                        VerifyVersion();
                        //Assert whether last block
                        if (++_index >= _queue._count + _queue._head)
                        {
                            //Mark enumeration as ended
                            _index = Ended;
                            //Notify caller
                            return false;
                        }
                        //Notify caller
                        return true;
                }
            }

            /// <remarks><para>Sets <see cref="_index"/>to unstarted state</para></remarks>
            public void Reset()
            {
                //Throw if enumerator already disposed
                if (Disposed == _index)
                {
                    // Reset also checks the version, so it cannot revive an enumerator over a
                    // modified queue.
                    throw new ObjectDisposedException(GetType().Name);
                }
                //Verify Queue state
                VerifyVersion();
                //Reset Current index
                _index = NotStarted;
            }

            /// <summary>Sets marks this object as disposed</summary>
            /// <remarks><para>Sets <see cref="_index"/>to disposed state</para></remarks>
            public void Dispose()
            {
                //Set to disposed state as no resources have to be cleaned up
                _index = Disposed;
            }

            /// <summary>Checks to see if version of queue has changed while enumerating</summary>
            private void VerifyVersion()
            {
                //Check that version of Queue has not changed while enumerating
                if (_version != _queue._version)
                {
                    // Thrown when the queue changed after the enumerator was created, including
                    // positional writes and Remove.
                    throw new InvalidOperationException(nameof(_version));
                }
            }
        }
    }
}
