/*
 * Holds a translation entry's metadata, which ResXHelper stores as JSON in the RESX comment.
 * Newtonsoft.Json builds it through the private constructor and private setters. Its
 * ShouldSerialize methods leave out default values, so metadata with nothing set serializes to {}.
 */
using Newtonsoft.Json;

namespace WelraLix {
    public class LocMeta {
        public LocMeta(int version, string translatedFrom, bool isAutomaticTranslation = false) {
            Version = version;
            TranslatedFrom = translatedFrom;
            IsAutomaticTranslation = isAutomaticTranslation;
        }

        /// <summary>
        /// Version 0 is the default and is not written out.
        /// </summary>
        public LocMeta(string translatedFrom, bool isAutomaticTranslation = false) : this(0, translatedFrom, isAutomaticTranslation) { }

        [JsonConstructor]
        private LocMeta() { }

        [JsonProperty]
        public int Version { get; private set; }

        /// <summary>
        /// Json.NET calls ShouldSerialize&lt;Name&gt; by naming convention when deciding whether to
        /// write each property.
        /// </summary>
        public bool ShouldSerializeVersion() {
            return Version != 0;
        }

        [JsonProperty]
        public string TranslatedFrom { get; private set; }

        public bool ShouldSerializeTranslatedFrom() {
            return !string.IsNullOrEmpty(TranslatedFrom);
        }

        [JsonProperty]
        public bool IsAutomaticTranslation { get; private set; }

        public bool ShouldSerializeIsAutomaticTranslation() {
            return IsAutomaticTranslation;
        }

        /// <summary>
        /// Returns true if the two LocMeta objects have the same Version and TranslatedFrom.
        /// </summary>
        public static bool MetadataEquals(LocMeta a, LocMeta b) {
            // IsAutomaticTranslation is not compared, so two entries differing only in that flag
            // count as equal, and ResXDiffWrapper.Save will not write them to the diff file for
            // that difference alone.
            if (a == null && b == null)
                return true;
            if (a == null || b == null)
                return false;

            return a.Version == b.Version &&
                   a.TranslatedFrom == b.TranslatedFrom;
        }

        public LocMeta Clone() {
            // Copies all three values, including the flag that MetadataEquals ignores.
            return new LocMeta(Version, TranslatedFrom, IsAutomaticTranslation);
        }
    }
}
