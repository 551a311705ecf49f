using System;

namespace GameReaderCommon {
    /// <summary>
    /// Holds the name to expose a member under.
    /// </summary>
    public class ExposeNameAttribute : Attribute {
        private String _name;

        public ExposeNameAttribute() : this("") {
        }

        public ExposeNameAttribute(string name) {
            _name = name;
        }

        /// <summary>
        /// Also gives the largest value the member takes, e.g. 255 for a byte pedal.
        /// </summary>
        public ExposeNameAttribute(string name, double maxValue) : this(name) {
            MaxValue = maxValue;
        }

        public double? MaxValue { get; }

        public string Name {
            get { return _name; }
        }
    }
}
