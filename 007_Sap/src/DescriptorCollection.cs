/*
 * Holds per-call parameter slots for a native call, where each Descriptor carries a value, a
 * database type and a direction, and the collection exposes a used count that can be grown past
 * its allocated slots.
 */
using System;
using Sap.Data.SQLAnywhere;

namespace Sap
{
    internal class Descriptor
    {
        public const int INPUT = 0;
        public const int OUTPUT = 1;

        public object Value;
        public SADbType Type;
        public int Direction;

        public Descriptor()
        {
        }
    }

    /// <summary>
    /// Slots are filled in eagerly, so every index below Capacity holds a Descriptor, even when
    /// Count is smaller.
    /// </summary>
    internal class DescriptorCollection
    {
        int _count;
        Descriptor[] _vals;

        public DescriptorCollection(int capacity, int count)
        {
            _vals = new Descriptor[capacity];
            for(int i=0; i<capacity; ++i)
            {
                _vals[i] = new Descriptor();
            }
            _count = count;
        }

        public int Count
        {
            get{
                return _count;
            }

            // Growing past the array reallocates to exactly the new count and adds fresh
            // Descriptors only in the new slots. For example, capacity 2 set to 5 gives length 5
            // with slots 2 to 4 new. Shrinking keeps the array and its descriptors.
            set{
                int _old_length = this.Capacity;

                _count = value;
                if(_count > _vals.Length)
                {
                    Descriptor[] _tmp;
                    _tmp = new Descriptor[_count];
                    for(int i = 0; i < _old_length; ++i)
                    {
                        _tmp[i] = _vals[i];
                    }
                    _vals = _tmp;
                }
                for (int j=_old_length; j<_count; ++j)
                    _vals[j] = new Descriptor();
            }
        }

        public int Capacity
        {
            get{
                return _vals.Length;
            }
        }

        /// <summary>
        /// Bounds are checked against the array length (Capacity), not Count.
        /// </summary>
        public Descriptor this[int index]
        {
            get {
                return _vals[index];
            }
        }
    }
}
