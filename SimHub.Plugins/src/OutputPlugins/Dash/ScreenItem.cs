/*
 * An observable collection of module parts that also carries announce text and preview text. Both
 * properties raise change notifications through the collection's own PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SimHub.Plugins.OutputPlugins.Dash;

public class ScreenItem : ObservableCollection<ScreenModulePart>
{
    string announceText;
    string previewText;

    public ScreenItem()
    {
    }

    public ScreenItem(IEnumerable<ScreenModulePart> collection) : base(collection)
    {
    }

    public string AnnounceText
    {
        get => announceText; set
        {
            // Ordinal comparison means a change in case alone still raises a notification.
            if (String.Equals(announceText, value, StringComparison.Ordinal))
            {
                return;
            }

            announceText = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(AnnounceText)));
        }
    }

    /// <summary>
    /// The preview text is not persisted; only the parts and AnnounceText are written.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public string PreviewText
    {
        get => previewText; set
        {
            if (String.Equals(previewText, value, StringComparison.Ordinal))
            {
                return;
            }

            previewText = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(PreviewText)));
        }
    }
}
