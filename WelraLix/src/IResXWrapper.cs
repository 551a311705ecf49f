using System.Collections.Generic;

namespace WelraLix {
    /// <summary>
    /// A loaded RESX file seen through its entries by key; LocalizationProvider.ReadResX reads a plain
    /// file or a file merged with its .diff.resx through it.
    /// </summary>
    public interface IResXWrapper {
        IReadOnlyDictionary<string, Entry> Entries { get; }
    }
}
