/*
 * Array-backed list built for reuse. Clear resets only the count and leaves the backing array and
 * its old elements in place, so a pooled list keeps its capacity between uses. Capacity starts at
 * 500 and grows by 500 at a time by copying into a larger array. Data exposes the whole backing
 * array, of which only the first Size entries are live; DataAsList copies those entries into a new
 * List.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace JalleNor.PixCraft.ObjectPooling
{
    public class ReusableList<T>
    {
        private int _size;
        private int _realSize;
        private T[] _data;
        private static int InitialCapacity = 500;
        private static int CapacityIncreaseRate = 500;

        public long Count
        {
            get { return Size; }
        }

        public int Size
        {
            get { return _size; }
            // Any assignment sets the count to zero; only zero is ever assigned, by Clear and
            // Rebuild.
            private set { _size = 0; }
        }

        private int RealSize
        {
            get { return _realSize; }
            set { _realSize = value; }
        }

        public T[] Data
        {
            get { return _data; }
            private set { _data = value; }
        }

        public List<T> DataAsList
        {
            get { return Data.Take(Size).ToList(); }
        }

        public T this[int index]
        {
            // The indexers are bounded only by the array length, not by Size, so reading past Size
            // returns stale or default values.
            get { return Data[index]; }
            set { Data[index] = value; }
        }

        public T this[long index]
        {
            get { return Data[index]; }
            set { Data[index] = value; }
        }

        public ReusableList()
        {
            Rebuild();
        }

        public void Add(T item)
        {
            // The item is written first and capacity grows once the count reaches it, which leaves
            // a free slot for the next write. For example, at Size 499 with capacity 500 the item
            // goes to slot 499, Size becomes 500 and capacity becomes 1000.
            Data[Size] = item;
            _size++;
            if (Size >= RealSize)
                IncreaseSizeOfList();
        }

        public void Add4(T item1, T item2, T item3, T item4)
        {
            const int forwardCheck = 4;
            // Capacity grows before writing when four or fewer slots are free. For example, at
            // Size 496 with capacity 500 it grows to 1000, then slots 496 to 499 are filled.
            if (Size + forwardCheck >= RealSize)
                IncreaseSizeOfList(forwardCheck);

            Data[Size] = item1;
            _size++;

            Data[Size] = item2;
            _size++;

            Data[Size] = item3;
            _size++;

            Data[Size] = item4;
            _size++;
        }

        public void Add6(T item1, T item2, T item3, T item4, T item5, T item6)
        {
            const int forwardCheck = 6;
            if (Size + forwardCheck >= RealSize)
                IncreaseSizeOfList(forwardCheck);

            Data[Size] = item1;
            _size++;

            Data[Size] = item2;
            _size++;

            Data[Size] = item3;
            _size++;

            Data[Size] = item4;
            _size++;

            Data[Size] = item5;
            _size++;

            Data[Size] = item6;
            _size++;
        }

        public void AddRange(T[] items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        public void AddRange(ReusableList<T> list)
        {
            // The loop stops at the other list's Count, so only its live items are copied.
            for (int i = 0; i < list.Count; i++)
            {
                Add(list[i]);
            }
        }

        public void Clear()
        {
            Size = 0;
        }

        private void Rebuild()
        {
            Data = null;
            Data = new T[InitialCapacity];
            Size = 0;
            RealSize = InitialCapacity;
        }

        private void IncreaseSizeOfList(int forwardCheck = 0)
        {
            // This guard lets the single-item and multi-item adds share one growth routine, each
            // passing its own lookahead.
            if (Size + forwardCheck < RealSize)
                return;

            // Growth is linear and copies every slot, stale ones included. For example, adding
            // 2000 items one at a time triggers four copies and ends at a capacity of 2500.
            var tempData = new T[RealSize + CapacityIncreaseRate];
            Array.Copy(Data, tempData, RealSize);
            Data = tempData;
            RealSize = RealSize + CapacityIncreaseRate;
        }
    }
}
