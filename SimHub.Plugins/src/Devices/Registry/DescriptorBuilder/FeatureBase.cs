/*
 * Base class for descriptor features. It holds an enabled flag whose setter ignores unchanged
 * values and otherwise reports IsEnabled through the inherited notification, with this feature as
 * sender.
 */
namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    public class FeatureBase : DescriptorItem
    {
        private bool isEnabled;

        public FeatureBase(DescriptorContent descriptor) : base(descriptor)
        {
        }

        public virtual bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                {
                    return;
                }

                isEnabled = value;
                RaisePropertyChanged(this, nameof(IsEnabled));
            }
        }
    }
}
