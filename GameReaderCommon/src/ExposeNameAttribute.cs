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
        /// The form the readers use to also give the largest value the member takes, e.g. 255 for a
        /// byte pedal; nothing reads that value, so it is not kept.
        /// </summary>
        public ExposeNameAttribute(string name, double maxValue) : this(name) {
        }

        public string Name {
            get { return _name; }
        }
    }
}
