/*
 * An editable mapping entry for one position that raises PropertyChanged whenever a property
 * actually changes value, so bound views can follow edits. It records the mapping kind, the
 * logical and physical indices and the colour order, plus a test flag and timestamp. GetString
 * turns the kind, index and colour order into the C# source text of the matching map constructor.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Text;

namespace LanleLio.Mapper
{
    public class ConfigurableMap : INotifyPropertyChanged
    {
        public ConfigurableMap(MappingKind mappingKind, int logicalIdx)
        {
            MappingKind = mappingKind;
            LogicalIdx = logicalIdx;
        }

        /// <summary>
        /// Parameterless construction leaves LogicalIdx and PhysicalIdx at -1 and MappingKind and
        /// ColorOrder at their enum defaults, and raises no events.
        /// </summary>
        public ConfigurableMap()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        public string GetString()
        {
            var colorOrderArgument = "";
            // The colour order argument is emitted only when it differs from the enum default: a
            // Led entry with index 3 gives "new LedMap(3)", or "new LedMap(3, ColorOrder.<name>)"
            // when a non-default order is set.
            if (ColorOrder != default(ColorOrder))
            {
              
                colorOrderArgument = $", ColorOrder.{ ColorOrder }";
            }
            // None ignores LogicalIdx and the colour order, and any kind outside the five listed
            // falls through to return null, so callers must allow a null result.
            switch (MappingKind)
            {
                case MappingKind.None:
                    return "new IgnoreMap()";
                case MappingKind.Led:
                    return $"new LedMap({LogicalIdx}{colorOrderArgument})";
                case MappingKind.Button:
                    return $"new ButtonMap({LogicalIdx}{colorOrderArgument})";
                case MappingKind.Encoder:
                    return $"new EncoderMap({LogicalIdx}{colorOrderArgument})";
                case MappingKind.Matrix:
                    return $"new MatrixMap({LogicalIdx}{colorOrderArgument})";
                default:
                    break;
            }
            return null;
        }


        private int logicalIdx = -1;
        public int LogicalIdx
        {
            get
            {
                return logicalIdx;
            }
            set
            {
                // Each setter returns early on an equal value, so reassigning the same value
                // raises no PropertyChanged event.
                if (logicalIdx == value) return;
                logicalIdx = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LogicalIdx)));
            }
        }


        private int physicalIdx = -1;
        public int PhysicalIdx
        {
            get
            {
                return physicalIdx;
            }
            // Only code in the same assembly can set PhysicalIdx; other code can read it and
            // observe its changes.
            internal set
            {
                if (physicalIdx == value) return;
                physicalIdx = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(PhysicalIdx)));
            }
        }







        private MappingKind mappingKind;
        public MappingKind MappingKind
        {
            get
            {
                return mappingKind;
            }
            set
            {
                if (mappingKind == value) return;
                mappingKind = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MappingKind)));
            }
        }
        private bool test;
        /// <summary>
        /// JsonIgnore keeps Test and TestSince out of Json.NET serialization, so they exist only at
        /// run time and come back at their defaults after deserializing.
        /// </summary>
        [JsonIgnore]
        public bool Test
        {
            get
            {
                return test;
            }
            set
            {
                if (test == value) return;
                test = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Test)));
            }
        }

        private DateTime testsince;
        [JsonIgnore]
        public DateTime TestSince
        {
            get
            {
                return testsince;
            }
            set
            {
                if (DateTime.Equals(testsince, value)) return;
                testsince = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TestSince)));
            }
        }

        private ColorOrder colorOrder;
        public ColorOrder ColorOrder
        {
            get
            {
                return colorOrder;
            }
            set
            {
                if (colorOrder == value) return;
                colorOrder = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ColorOrder)));
            }
        }
    }



}
