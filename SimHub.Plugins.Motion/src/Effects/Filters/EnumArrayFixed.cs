/*
 * Maps each enum value to a slot in an array sized by the enum's member count, using the key's
 * underlying int value directly as the index.
 */
using System;
using System.Runtime.CompilerServices;

namespace SimHub.Plugins.Motion.Effects.Filters {
  public class EnumArrayFixed<TEnum, TValue> where TEnum : struct, Enum {
    private readonly TValue[] _values;

    public EnumArrayFixed() => _values = new TValue[Enum.GetValues(typeof(TEnum)).Length];

    /// <summary>
    /// Reads the enum's bits as an int without boxing, so keys must lie from 0 to count minus 1.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static int ToInt(TEnum key) => Unsafe.As<TEnum, int>(ref key);

    public TValue this[TEnum key] {
      get => _values[ToInt(key)];
      set => _values[ToInt(key)] = value;
    }

    public TValue GetOrAdd(TEnum key, Func<TValue> factory) {
      var index = ToInt(key);
      var value = _values[index];
      // A null slot counts as empty, so for non-nullable value types the factory never runs.
      if(value == null) {
        value = factory();
        _values[index] = value;
      }
      return value;
    }

    public void Clear() => Array.Clear(_values, 0, _values.Length);
  }
}
