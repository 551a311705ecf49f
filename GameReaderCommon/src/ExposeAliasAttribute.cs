/*
 * Attribute holding an alias string and an IsFqdn flag, both fixed by the constructor; IsFqdn
 * defaults to false.
 */
using System;

namespace GameReaderCommon {
    public class ExposeAliasAttribute : Attribute {
        private string _alias;

        public ExposeAliasAttribute(string @alias, bool isFqdn = false) {
            _alias = @alias;
            IsFqdn = isFqdn;
        }

        public string Alias {
            get { return _alias; }
        }

        public bool IsFqdn {
            get;
            private set;
        }
    }
}
