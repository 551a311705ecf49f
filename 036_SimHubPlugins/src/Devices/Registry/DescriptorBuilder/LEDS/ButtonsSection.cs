using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.LEDS
{
    /// <summary>
    /// Button led section; the led count is the number of buttons, and each button's id is its
    /// position in Items.
    /// </summary>
    public class ButtonsSection : LedSection
    {
        private bool deserializing = false;
        private bool isButtonEditorEnabled;

        /// <summary>
        /// Renumbering is suspended while JSON fills Items, then done once when deserialization
        /// completes.
        /// </summary>
        [OnDeserializing]
        internal void OnDeserializingMethod(StreamingContext context)
        {
            deserializing = true;
        }

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            deserializing = false;
            UpdateCollection();
        }

        [JsonIgnore]
        private List<ButtonDescription> ItemsPool { get; } = new List<ButtonDescription>();

        public ObservableCollection<ButtonDescription> Items { get; } = new ObservableCollection<ButtonDescription>();

        public ButtonsSection(DescriptorContent descriptor) : base(descriptor)
        {
            Items.CollectionChanged += Items_CollectionChanged;
            // The editor picture is stored as buttoneditor.png in the descriptor, fitted to 1000.
            EditorPicture = new PictureWrapper(descriptor, "buttoneditor.png", 1000);
        }

        private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateCollection();
        }

        private void UpdateCollection()
        {
            if (deserializing)
            {
                return;
            }

            var buttonIndex = 0;
            foreach (var item in Items)
            {
                item.ButtonId = buttonIndex++;
            }

            // Grows the pool to at least Items.Count, filling new slots from Items or with fresh
            // buttons.
            ItemsPool.SetSize(Math.Max(ItemsPool.Count, Items.Count),
                i => Items.ItemAtIndexOrDefault(i) ?? new ButtonDescription());

            for (int i = 0; i < Items.Count; i++)
            {
                ItemsPool[i] = Items[i];
            }
        }

        /// <summary>
        /// Enable buttons editor tab in Builder Main window
        /// </summary>
        public bool IsButtonEditorEnabled
        {
            get => isButtonEditorEnabled;
            set
            {
                if (isButtonEditorEnabled == value)
                {
                    return;
                }

                isButtonEditorEnabled = value;
                RaisePropertyChanged(this, nameof(IsButtonEditorEnabled));
            }
        }

        [JsonIgnore]
        public override int LedCount => Items.Count;

        public PictureWrapper EditorPicture { get; }
    }
}
