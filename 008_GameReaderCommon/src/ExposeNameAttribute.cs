using System;

namespace GameReaderCommon {
    /// <summary>
    /// Holds the name to expose a member under.
    /// </summary>
    public class ExposeNameAttribute : Attribute {
        private String _name;

        public ExposeNameAttribute(string name) {
            _name = name;
        }

        public string Name {
            get { return _name; }
        }
    }
}
