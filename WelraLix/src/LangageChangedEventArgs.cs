/*
 * Event data that carries the language now in effect. The first class can also name one changed
 * resource key, and IsKey lets a handler test whether a change concerns its key.
 */
using System;

namespace WelraLix
{
    public class LangageChangedEventArgs : EventArgs
    {
        public Language CurrentLanguage { get; }
        public string? Key { get; set; }

        public LangageChangedEventArgs(Language currentLanguage)
        {
            CurrentLanguage = currentLanguage;
        }

        public LangageChangedEventArgs(Language currentLanguage, string Key)
        {
            CurrentLanguage = currentLanguage;
            this.Key = Key;
        }

        /// <summary>
        /// A null Key matches every key. Otherwise the match is an ordinal, case-sensitive
        /// equality: Key "A" matches "A" but not "a".
        /// </summary>
        public bool IsKey(string resourceKey)
        {
            return Key == null || resourceKey == Key;
        }
    }



    public class LangageItemChangedEventArgs : EventArgs
    {
        public Language CurrentLanguage { get; }

        public LangageItemChangedEventArgs(Language currentLanguage)
        {
            CurrentLanguage = currentLanguage;
        }
    }
}
