/*
 * Turns one enum value into boolean exposable entries, one per enum member, named "Is" plus that
 * member's name. For enums marked [Flags] an entry is true when the value has that flag set; for
 * other enums it is true only when the value equals that member.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GameReaderCommon {
    public class EnumExposer<T> : IExposable where T : Enum {
        public EnumExposer(T value) {
            // Checked once per instance by reflection; it decides between the bit test and the
            // equality test for every entry.
            IsFlag = typeof(T).GetCustomAttribute<FlagsAttribute>() != null;
            CurrentValue = value;
        }

        public Func<T> GetValue { get; }
        public bool IsFlag { get; }
        public T CurrentValue { get; }

        public IEnumerable<ExposableObject> GetValues() {
            foreach (var value in Enum.GetValues(typeof(T))) {
                // foreach gives each iteration its own variable, so every lambda tests its own
                // member; the source argument is not used.
                yield return new ExposableObject("Is" + value.ToString(), (source) => {
                    if (CurrentValue != null) {
                        if (IsFlag) {
                            return CurrentValue.HasFlag((T)value);
                        } else {
                            return CurrentValue.Equals((T)value);
                        }
                    }
                    return false;
                });
            }
        }
    }
}
