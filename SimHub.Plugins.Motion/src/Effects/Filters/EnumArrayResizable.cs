/*
 * Maps enum keys to array slots that grow on demand, so reading a key not seen before enlarges the
 * array and returns the default value.
 */
using System;
using System.Runtime.CompilerServices;

namespace SimHub.Plugins.Motion.Effects.Filters {
  public class EnumArrayResizable<TEnum, TValue> where TEnum : Enum {
    private TValue[] _values;

    public EnumArrayResizable() => _values = new TValue[0];

    public TValue this[TEnum key] {
      get {
        var index = ToInt(key);
        EnsureSize(index);
        return _values[index];
      }
      set {
        var index = ToInt(key);
        EnsureSize(index);
        _values[index] = value;
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static int ToInt(TEnum key) => Unsafe.As<TEnum, int>(ref key);

    private void EnsureSize(int index) {
      if(index >= _values.Length) {
        // The first growth gives at least four slots, later ones double, and the size never falls
        // below index+1: from length 4, index 10 gives max(8, 11) = 11.
        int newSize = Math.Max(_values.Length == 0 ? 4 : _values.Length * 2, index + 1);
        Array.Resize(ref _values, newSize);
      }
    }

    public void Clear() => Array.Clear(_values, 0, _values.Length);
  }
}
