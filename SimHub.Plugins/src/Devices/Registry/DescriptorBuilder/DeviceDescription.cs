/*
 * Holds a device's brand, product and web page addresses as change-notifying properties, plus a
 * display label, a title and a thumbnail derived from them and from the owning descriptor. Brand
 * and product setters also announce Label and Title, so bound views refresh both whenever either
 * name changes. The derived members carry JsonIgnore and are left out of the serialized form.
 */
using Newtonsoft.Json;
using System;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    public class DeviceDescription : DescriptorItem
    {
        /// <summary>
        /// Brand and product start as empty strings rather than null, while the three URL fields
        /// start null.
        /// </summary>
        private string _BrandName = "";
        private string _ProductName = "";
        private string _WebsiteUrl;
        private string _ContactPageUrl;
        private string _LegalPageURL;

        public DeviceDescription(DescriptorContent descriptor) : base(descriptor)
        {
            Thumbnail = new PictureWrapper(descriptor, "thumbnail.png", 512);
        }

        public string BrandName
        {
            get => _BrandName;
            set
            {
                // The ordinal comparison skips both the store and every notification when the
                // value is unchanged, so letter case alone counts as a change.
                if (string.Equals(_BrandName, value, StringComparison.Ordinal)) return;
                _BrandName = value;
                RaisePropertyChanged(nameof(Label));
                RaisePropertyChanged(nameof(Title));
                RaisePropertyChanged(nameof(BrandName));
            }
        }
        public string ProductName
        {
            get => _ProductName;
            set
            {
                if (string.Equals(_ProductName, value, StringComparison.Ordinal)) return;
                _ProductName = value;
                RaisePropertyChanged(nameof(Label));
                RaisePropertyChanged(nameof(Title));
                RaisePropertyChanged(nameof(ProductName));
            }
        }
        public string WebsiteUrl
        {
            get => _WebsiteUrl;
            set
            {
                if (string.Equals(_WebsiteUrl, value, StringComparison.Ordinal)) return;
                _WebsiteUrl = value;
                RaisePropertyChanged(nameof(WebsiteUrl));
            }
        }
        public string ContactPageUrl
        {
            get => _ContactPageUrl;
            set
            {
                if (string.Equals(_ContactPageUrl, value, StringComparison.Ordinal)) return;
                _ContactPageUrl = value;
                RaisePropertyChanged(nameof(ContactPageUrl));
            }
        }
        public string LegalPageURL
        {
            get => _LegalPageURL;
            set
            {
                if (string.Equals(_LegalPageURL, value, StringComparison.Ordinal)) return;
                _LegalPageURL = value;
                RaisePropertyChanged(nameof(LegalPageURL));
            }
        }
        [JsonIgnore]
        public string Label
        {
            get
            {
                // With both names empty this is a single space, which the whitespace test replaces
                // with the fallback; with only brand "B" it is "B " and Trim returns "B".
                var DisplayedName = $"{BrandName} {ProductName}";
                if (string.IsNullOrWhiteSpace(DisplayedName)) DisplayedName = "Unnamed device";
                return DisplayedName?.Trim();
            }
        }
        [JsonIgnore]
        public string Title => $"{Label} ({Descriptor.Directory})";
        [JsonIgnore]
        public PictureWrapper Thumbnail { get; }
    }
}
