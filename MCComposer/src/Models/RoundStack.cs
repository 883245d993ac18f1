using System;

namespace MCComposer.Models
{
    /// <summary>
    /// Fixed-size stack on a ring buffer: once full, a push discards the oldest item instead of
    /// failing.
    /// </summary>
    public class RoundStack<T>
    {
        T[] items;
        /// <summary>
        /// One array slot is always left empty so full and empty can be told apart; top starting
        /// one past bottom means empty.
        /// </summary>
        int top = 1;
        int bottom = 0;

        /// <summary>
        /// Gets whether or not the stack is full
        /// This indicates whether pushing a further item would overwrite an existing item.
        /// </summary>
        public bool IsFull { get { return top == bottom; } }

        /// <summary>
        /// Gets the number of items contained in the stack.
        /// </summary>
        public int Count
        {
            get
            {
                // Example with capacity 3 (array of 4): top 1 and bottom 2 give 1 - 2 - 1 = -2,
                // plus 4 gives 2 items.
                int count = (top - bottom) - 1;
                if (count < 0)
                    count += items.Length;
                return count;
            }
        }

        /// <summary>
        /// Gets the capacity of the stack
        /// </summary>
        public int Capacity
        {
            // One slot is kept as the gap between bottom and top, so capacity 3 gives an array of
            // 4.
            get { return items.Length - 1; }
        }

        /// &lt;param name="capacity"&gt;The maximum number of items that the stack can contain&lt;/param&gt;
        public RoundStack(int capacity)
        {
            if (capacity < 1)
                throw new ArgumentOutOfRangeException("Capacity need to be at least 1");
            // Adds the spare slot that keeps IsFull from matching an empty stack.
            items = new T[capacity + 1];
        }

        /// &lt;summary&gt;
        /// Returns the element at the top of the stack
        /// &lt;/summary&gt;
        /// &lt;returns&gt;The element at the top of the stack.&lt;/returns&gt;
        public T Pop()
        {
            if (Count > 0)
            {
                T item = items[top];
                items[top--] = default(T); // clear (the default clears reference-types to null, value-types typically to zero).
                // Wraps from -1 back to the last slot of the array.
                if (top < 0)
                    top += items.Length; // correct values that are too-low
                return item;
            }
            throw new InvalidOperationException("Cannot pop from empty stack");
        }

        /// &lt;summary&gt;
        /// Pushes an element onto the top of the stack
        /// &lt;/summary&gt;
        /// &lt;param name="item"&gt;The element to push&lt;/param&gt;
        public void Push(T item)
        {
            if (IsFull)
            {
                // Advancing bottom first keeps the gap slot, so the new item takes the oldest
                // one's place.
                bottom++; // lose bottom-most item (i.e. least recent)
                if (bottom >= items.Length)
                    bottom -= items.Length; // correct values that are too-high
            }

            // Increment and wrap happen before the store, so top always points at the newest item.
            if (++this.top >= items.Length)
                top -= items.Length; // correct values that are too-high

            items[this.top] = item;
        }

        /// &lt;summary&gt;
        /// Returns the element at the top of the Stack without removing it
        /// &lt;/summary&gt;
        /// &lt;returns&gt;The element at the top of the stack.&lt;/returns&gt;
        public T Peek()
        {
            // Has no empty check: on an empty stack this returns the slot at top, which holds the
            // default value.
            return items[top];
        }

        /// &lt;summary&gt;
        /// Empties the stack.
        /// &lt;/summary&gt;
        public void Clear()
        {
            // An empty stack is left as it is, with indexes unchanged.
            if (Count > 0)
            {
                for(int i = 0; i < items.Length; i++)
                    items[i] = default(T); // clear (the default clears reference-types to null, value-types typically to zero).

                // Resets to the same empty state as a new stack.
                top = 1;
                bottom = 0;
            }
        }
    }
}
