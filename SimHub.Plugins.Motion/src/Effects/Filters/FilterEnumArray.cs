/*
 * Provides two arrays indexed by an enum, whose integer value is reinterpreted as the array index.
 * The fixed array is sized once to the number of enum values, so keys must map to 0..count-1 or
 * indexing throws. The resizable array grows on demand to fit any non-negative key.
 */
using System;
using System.Runtime.CompilerServices;

namespace SimHub.Plugins.Motion.Effects.Filters
{
    public class EnumArrayFixed<TEnum, TValue> where TEnum : struct, Enum
    {
        private readonly TValue[] _values;

        public TValue GetOrAdd(TEnum key, Func<TValue> factory)
        {
            int idx = ToInt(key);

            // Only null counts as absent, so for value types the factory is never called and the
            // stored default is returned.
            TValue? val = _values[idx];
            if (val is null)
            {
                val = factory();
                _values[idx] = val;
            }
            return val;
        }

        public EnumArrayFixed()
        {
            _values = new TValue[Enum.GetValues(typeof(TEnum)).Length];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int ToInt(TEnum key) => Unsafe.As<TEnum, int>(ref key);


        public TValue this[TEnum key]
        {
            get => _values[ToInt(key)];
            set => _values[ToInt(key)] = value;
        }

        public void Clear() => Array.Clear(_values, 0, _values.Length);
    }

    public class EnumArrayResizable<TEnum, TValue> where TEnum : Enum
    {
        private TValue[] _values;

        public EnumArrayResizable()
        {
            _values = new TValue[0];
        }

        public TValue this[TEnum key]
        {
            // A read also grows the array, so reading an unseen key returns default(TValue) rather
            // than throwing.
            get
            {
                int index = ToInt(key);
                EnsureSize(index);
                return _values[index];
            }
            set
            {
                int index = ToInt(key);
                EnsureSize(index);
                _values[index] = value;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int ToInt(TEnum key) => Unsafe.As<TEnum, int>(ref key);

        private void EnsureSize(int index)
        {
            if (index >= _values.Length)
            {
                // Growth doubles from a starting size of 4 unless the index needs more: empty with
                // index 2 gives 4, length 4 with index 9 gives 10.
                int newSize = Math.Max(_values.Length == 0 ? 4 : _values.Length * 2, index + 1);
                Array.Resize(ref _values, newSize);
            }
        }

        /// <summary>
        /// Resets every slot to default and keeps the current length.
        /// </summary>
        public void Clear() => Array.Clear(_values, 0, _values.Length);
    }
}
