/*
 * Describes an external sim's telemetry layout: version numbers and an ordered, observable list of
 * fields. Each field added to the list is pointed back at this definition and watched for property
 * changes. Any list change or field property change is passed on to the owning manifest's
 * DefinitionChanged. GetStringSignature joins the protocol version and each field's signature in
 * list order, so reordering fields changes the signature.
 */
using SimHub.Plugins.ExternalSims.Fields;
using SimHub.Plugins.ExternalSims.Fields.StandardFields;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Markup.Localizer;

namespace SimHub.Plugins.ExternalSims
{
    public class TelemetryDefinition
    {
        public TelemetryDefinition(ExternalSimManifest externalSimManifest)
        {
            Manifest = externalSimManifest;
            // The collection starts empty, so subscribing here catches every field added later.
            Fields.CollectionChanged += Fields_CollectionChanged;
        }

        public ushort LayoutMajorVersion { get; set; } = 0x01;

        public ushort LayoutMinorVersion { get; set; } = 0x00;

        public int ProtocolVersion { get; set; } = 1;

        public ObservableCollection<TelemetryField> Fields { get; } = new ObservableCollection<TelemetryField>();

        [JsonIgnore] public System.Collections.Generic.IEnumerable<FieldDescription> HeaderfieldsDescription => TelemetryHeaderExtensions.GetHeaderFields(); 

        void DefinitionChanged()
        {
            // With no manifest attached, changes are silently not reported.
            if (Manifest is not null) Manifest.DefinitionChanged();
        }

        /// <summary>
        /// Normalize Telemetry Fields collection so the standard fields are sorted first
        /// </summary>
        public void NormalizeOrder()
        {
            // OrderBy is stable: standard fields come first, ordered by enum value, and every
            // other field keeps its relative order at the end. For example, [custom A, standard 3,
            // standard 1] becomes [standard 1, standard 3, custom A].
            var sorted = Fields.OrderBy(i=> i is StandardField sf ? (int)sf.FieldType : int.MaxValue).ToList();
            int expectedIndex = 0;
            foreach (var field in sorted)
            {
                // Positions before expectedIndex are already final, so each move only shifts later
                // items. Each Move raises a notification and so a DefinitionChanged call.
                var currentIndex = Fields.IndexOf(field);
                if (currentIndex != expectedIndex) // Move field
                {
                    Fields.Move(currentIndex, expectedIndex);
                }
                expectedIndex++;
            }
        }

        void Fields_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems is not null)
            {
                foreach (TelemetryField f in e.NewItems)
                {
                    f.Definition = this;
                    // Unsubscribing first ensures a field that is added again is not subscribed
                    // twice.
                    f.PropertyChanged -= F_PropertyChanged;
                    f.PropertyChanged += F_PropertyChanged;
                }
            }
            // A Move lists the same item in OldItems and NewItems, so it is skipped here to avoid
            // clearing the Definition just set. A field now owned by another definition is left
            // alone.
            if (e.OldItems is not null && e.Action != NotifyCollectionChangedAction.Move)
            {
                foreach (TelemetryField f in e.OldItems)
                {
                    if (f.Definition == this) f.Definition = null;
                }
            }
            // A Reset carries no items, so every current field is attached again.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (TelemetryField f in Fields)
                {
                    f.Definition = this;
                    f.PropertyChanged -= F_PropertyChanged;
                    f.PropertyChanged += F_PropertyChanged;
                }
            }
            DefinitionChanged();
        }

        void F_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            DefinitionChanged();
        }

        [JsonIgnore] public ExternalSimManifest Manifest { get; internal set; }

        internal string GetStringSignature()
        {
            var sb = new System.Text.StringBuilder();
            // The result looks like "ProtocolVersion:1|field1|field2"; the layout version numbers
            // are not part of it.
            sb.Append(string.Format("ProtocolVersion:{0}", ProtocolVersion));
            foreach (var field in Fields) {
                sb.Append("|" +field.GetStringSignature());
            }
            return sb.ToString();
        }
    }
}
