/*
 * Keeps the ordered physical LED mappings of a device descriptor and derives from them a
 * PhysicalMapper, range descriptions, and a list of logical LEDs that no physical LED feeds. An
 * item's position is its physical index. Outside deserialization, each collection change renumbers
 * the items, re-hooks their events and recomputes repeat coverage. Item property changes and the
 * numbering flag clear two cached string lists, which are rebuilt lazily on the next read and
 * announced through property-change notifications.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

using LanleLio.Mapper;

using Newtonsoft.Json;

using TaltaZa.Extensions;

#endregion

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.LEDS;

public class PhysicalMappings : DescriptorItem
{
    /// <summary>
    /// Set between the serializer's deserializing and deserialized callbacks. This stops each
    /// per-item collection event raised while Items fills from triggering a full UpdateCollection.
    /// </summary>
    private bool deserializing;
    private bool zeroBasedPhysicalIndices;

    /// <summary>
    /// Getter-only, so the instance cannot be replaced after construction, and neither can the
    /// CollectionChanged subscription made in the constructor.
    /// </summary>
    public ObservableCollection<PhysicalMapping> Items { get; } = new();

    public PhysicalMappings(DescriptorContent descriptor) : base(descriptor) => Items.CollectionChanged += Items_CollectionChanged;

    [OnDeserializing]
    internal void OnDeserializingMethod(StreamingContext context) => this.deserializing = true;

    [OnDeserialized]
    internal void OnDeserializedMethod(StreamingContext context)
    {
        this.deserializing = false;
        this.UpdateCollection();
    }

    private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => this.UpdateCollection();

    private List<string> _LedMappingsDescriptions;
    private List<string> _MissingMappings;

    private void UpdateCollection()
    {
        if (this.deserializing)
        {
            return;
        }

        var I = 0;
        foreach (var mapping in this.Items)
        {
            // The physical index is simply the position in Items, so an insert, removal or move
            // renumbers every item after it.
            mapping.PhysicalIndex = I++;

            // Removing before adding keeps exactly one subscription per item, however often
            // UpdateCollection runs.
            mapping.RepeatCountChanged -= this.Button_RepeatCountChanged;
            mapping.RepeatCountChanged += this.Button_RepeatCountChanged;

            mapping.PropertyChanged -= this.Button_PropertyChanged;
            mapping.PropertyChanged += this.Button_PropertyChanged;

            mapping.ShowZeroBasedPhysicalIndices = this.ShowZeroBasedPhysicalIndices;
        }

        // Repetitions depend on item order, so they are recomputed after every renumbering.
        this.UpdateRepetitions();
    }

    public bool ShowZeroBasedPhysicalIndices
    {
        get => this.zeroBasedPhysicalIndices;
        set
        {
            if (this.zeroBasedPhysicalIndices == value)
            {
                return;
            }

            this.zeroBasedPhysicalIndices = value;
            this.ShowZeroBasedPhysicalIndicesChanged();
            this.RaisePropertyChanged(nameof(ShowZeroBasedPhysicalIndices));
        }
    }

    /// <summary>
    /// Pushes the flag into each item and drops the description cache, whose LED numbers depend on
    /// it. MissingMappings is left alone because its text never uses physical numbering.
    /// </summary>
    public void ShowZeroBasedPhysicalIndicesChanged()
    {
        foreach (var mapping in this.Items)
        {
            mapping.ShowZeroBasedPhysicalIndices = this.ShowZeroBasedPhysicalIndices;

            this._LedMappingsDescriptions = null;
            this.RaisePropertyChanged(this, nameof(this.LedMappingsDescriptions));
        }
    }
    private void Button_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Changes to the flag are skipped because they come from this class and are handled by
        // ShowZeroBasedPhysicalIndicesChanged. Any other item property change can alter both
        // derived lists.
        if (e.PropertyName != nameof(PhysicalMapping.ShowZeroBasedPhysicalIndices))
        {
            this._LedMappingsDescriptions = null;
            this.RaisePropertyChanged(this, nameof(this.LedMappingsDescriptions));

            this._MissingMappings = null;
            this.RaisePropertyChanged(this, nameof(this.MissingMappings));
        }
    }

    private void Button_RepeatCountChanged(object sender, EventArgs e) => this.UpdateRepetitions();

    /// <summary>
    /// Walks the list once. An item with RepeatCount above 1 claims the following RepeatCount - 1
    /// items, stopping at the end of the list. Example with five items where item 0 has RepeatCount
    /// 3: items 1 and 2 get RepeatSourcePosition 1 and 2 and SourceRepeatMapping item 0, then the
    /// outer loop resumes at item 3, so the claimed items' own RepeatCount is never read.
    /// </summary>
    private void UpdateRepetitions()
    {
        for (var I = 0; I < this.Items.Count; I++)
        {
            var II = I;

            var mapping = this.Items[I];

            mapping.SourceRepeatMapping = null;
            mapping.RepeatSourcePosition = 0;

            if (mapping.RepeatCount > 1)
            {
                for (var II2 = II + 1; II2 < this.Items.Count && II2 < II + mapping.RepeatCount; II2++)
                {
                    this.Items[II2].RepeatSourcePosition = II2 - II;
                    this.Items[II2].SourceRepeatMapping = mapping;
                    I++;
                }
            }
        }
    }

    /// <summary>
    /// Derived from Items.Count and not serialized. Setting it resizes Items through SetSize with
    /// new empty mappings.
    /// </summary>
    [JsonIgnore]
    public int PhysicalLedCount
    {
        get => this.Items.Count;
        set
        {
            if (this.PhysicalLedCount == value)
            {
                return;
            }

            this.Items.SetSize(value, i => new PhysicalMapping());
            this.RaisePropertyChanged(nameof(PhysicalLedCount));
        }
    }

    [JsonIgnore]
    public List<string> LedMappingsDescriptions
    {
        get
        {
            if (this._LedMappingsDescriptions is not null)
            {
                return this._LedMappingsDescriptions;
            }

            this._LedMappingsDescriptions = new List<string>(this.LedMappingsDescriptionsInternal());

            return this._LedMappingsDescriptions;
        }
    }

    /// <summary>
    /// Groups runs of consecutive items that share the same role and source index; an item without
    /// a source counts as Ignore with index 0. Example with one-based display: items Telemetry 0,
    /// Telemetry 0, Button 2 give 'LEDs 1 - 2 (x2) : Telemetry 1' and 'LED 3  (x1) : Button 3'.
    /// LEDs with consecutive source indices still form separate entries.
    /// </summary>
    private IEnumerable<string> LedMappingsDescriptionsInternal()
    {
        if (this.Items.Count == 0)
        {
            yield break;
        }

        var currentStart = -1;
        SourceRole? currentRole = null;
        int? currentIndex = null;

        for (var i = 0; i < this.Items.Count; i++)
        {
            var m = this.Items[i];

            SourceRole role;
            int index;

            if (m.HasSource)
            {
                role = m.EffectiveMapping.SourceRole;
                index = m.EffectiveSourceIndex;
            }
            else
            {
                role = SourceRole.Ignore;
                index = 0;
            }

            if (currentStart == -1)
            {
                currentStart = i;
                currentRole = role;
                currentIndex = index;

                continue;
            }

            if (role == currentRole && index == currentIndex)
            {
                continue;
            }

            yield return FormatRange(currentStart, i - 1, currentRole.Value, currentIndex.Value);

            currentStart = i;
            currentRole = role;
            currentIndex = index;
        }

        if (currentStart != -1)
        {
            yield return FormatRange(currentStart, this.Items.Count - 1, currentRole.Value, currentIndex.Value);
        }
    }
    [JsonIgnore]
    public List<string> MissingMappings
    {
        get
        {
            if (this._MissingMappings is not null)
            {
                return this._MissingMappings;
            }

            // Numbers in this list are one-based regardless of ShowZeroBasedPhysicalIndices.
            var res = new List<string>();

            var mapper = this.GetPhysicalMapper();

            if (this.Descriptor.LedsFeature.LogicalTelemetryLeds.IsEnabled && this.Descriptor.LedsFeature.LogicalTelemetryLeds.LedCount > 0)
            {
                for (var I = 0; I < this.Descriptor.LedsFeature.LogicalTelemetryLeds.LedCount; I++)
                {
                    if (!mapper.ContainsTelemetry(I))
                    {
                        res.Add($"Telemetry #{I + 1}");
                    }
                }
            }

            if (this.Descriptor.LedsFeature.LogicalButtonsSection.IsEnabled && this.Descriptor.LedsFeature.LogicalButtonsSection.LedCount > 0)
            {
                for (var I = 0; I < this.Descriptor.LedsFeature.LogicalButtonsSection.LedCount; I++)
                {
                    if (!mapper.ContainsButton(I))
                    {
                        res.Add($"Button #{I + 1}");
                    }
                }
            }

            // The extra section is checked against encoder entries and reported as accessories.
            if (this.Descriptor.LedsFeature.LogicalExtraSection.IsEnabled && this.Descriptor.LedsFeature.LogicalExtraSection.LedCount > 0)
            {
                for (var I = 0; I < this.Descriptor.LedsFeature.LogicalExtraSection.LedCount; I++)
                {
                    if (!mapper.ContainsEncoder(I))
                    {
                        res.Add($"Accessory #{I + 1}");
                    }
                }
            }

            // All 64 cells of the 8x8 matrix are checked, but only when the descriptor also needs
            // a hardware interface. Example: I = 10 gives 'Matrix #11, Row 2, Col 3'.
            if (this.Descriptor.LedsFeature.Matrix8x8Section.IsEnabled && this.Descriptor.NeedHardwareInterface)
            {
                for (var I = 0; I < 64; I++)
                {
                    if (!mapper.ContainsMatrix(I))
                    {
                        res.Add($"Matrix #{I + 1}, Row {(I / 8) + 1}, Col {(I % 8) + 1}");
                    }
                }
            }

            this._MissingMappings = res;

            return res;
        }
    }

    private string FormatRange(int start, int end, SourceRole role, int index)
    {
        // The offset shifts only physical LED numbers; source indices below are always shown
        // one-based.
        var offset = (this.ShowZeroBasedPhysicalIndices ? 0 : 1);

        // Example: start 2, end 4, one-based gives 'LEDs 3 - 5 (x3)'. A single LED still gets the
        // count suffix, as (x1).
        var range = (start == end ? $"LED {start + offset}  (x{end - start + 1})" : ($"LEDs {start + offset} - {end + offset} (x{end - start + 1})"));

        if (role == SourceRole.Ignore)
        {
            return $"{range} : Ignored";
        }

        if (role == SourceRole.Matrix)
        {
            return $"{range} : {role} {index + 1}, Row {(index / 8) + 1}, Col {(index % 8) + 1}";
        }

        return $"{range} : {role} {index + 1}";
    }

    /// <summary>
    /// Adds one map per item in physical order, so a map's position in the array equals the item's
    /// PhysicalIndex.
    /// </summary>
    internal PhysicalMapper GetPhysicalMapper()
    {
        var maps = new List<IMap>();

        foreach (var mapping in this.Items)
        {
            switch (mapping.EffectiveMapping.SourceRole)
            {
                case SourceRole.Ignore:
                    maps.Add(new IgnoreMap());
                    break;
                case SourceRole.Telemetry:
                    maps.Add(new LedMap(mapping.EffectiveSourceIndex));
                    break;
                case SourceRole.Button:
                    // A button mapping flagged as an encoder pointer becomes a position map
                    // carrying the encoder index, the effective position index and the source
                    // button index.
                    if (!mapping.EffectiveMapping.IsEncoderPointer)
                    {
                        maps.Add(new ButtonMap(mapping.EffectiveSourceIndex));
                    }
                    else
                    {
                        maps.Add(new ButtonEncoderPositionMap(
                            mapping.EffectiveSourceIndex,
                            mapping.EncoderIndex,
                            mapping.EffectiveEncoderPositionIndex,
                            mapping.EncoderPointerSourceButtonIndex));
                    }

                    break;
                case SourceRole.Extra:
                    maps.Add(new EncoderMap(mapping.EffectiveSourceIndex));
                    break;
                case SourceRole.Matrix:
                    maps.Add(new MatrixMap(mapping.EffectiveSourceIndex));
                    break;
            }
        }

        return new PhysicalMapper(maps.ToArray());
    }

    /// <summary>
    /// Resets both caches and notifies. Nothing in this class watches the descriptor's LED sections
    /// that MissingMappings reads, so code that changes those sections has to call this.
    /// </summary>
    internal void UpdateDescriptions()
    {
        this._LedMappingsDescriptions = null;
        this._MissingMappings = null;
        this.RaisePropertyChanged(this, nameof(this.LedMappingsDescriptions));
        this.RaisePropertyChanged(this, nameof(this.MissingMappings));
    }
}
