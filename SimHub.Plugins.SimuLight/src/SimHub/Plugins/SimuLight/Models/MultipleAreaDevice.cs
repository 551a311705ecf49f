/*
 * Splits a device's output into a resizable list of capture areas, one per segment.
 * UpdateCaptureAreas sizes the list to SegmentsCount, attaches owner and handlers, and names each
 * area after the device. A profile change swaps in the profile's list keyed by Id. Areas sharing a
 * GroupId are kept in step through their SizeChanged and GroupChanged events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SimHub.Plugins.SimuLight.AreasProfiles;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.SimuLight.Models
{
    public abstract class MultipleAreaDevice : LightDeviceBase
    {
        private List<CaptureArea> _captureAreas = new();

        private int _segmentsCount;

        public MultipleAreaDevice(int segmentsCount)
        {
            SegmentsCount = segmentsCount;
            UpdateCaptureAreas();
        }
        /// <summary>
        /// Leaves the list empty; deserialization fills it and OnDeserializedMethod completes the
        /// setup.
        /// </summary>
        public MultipleAreaDevice() {}

        public int SegmentsCount
        {
            get => _segmentsCount;
            set
            {
                if (_segmentsCount == value)
                {
                    return;
                }

                // Changing the count does not resize the list; UpdateCaptureAreas must be called
                // afterwards.
                _segmentsCount = value;
                OnPropertyChanged();
            }
        }

        public List<CaptureArea> CaptureAreas
        {
            get => _captureAreas;
            private set
            {
                if (Equals(_captureAreas, value))
                {
                    return;
                }

                _captureAreas = value;
                OnPropertyChanged(nameof(AllAreas));
                OnPropertyChanged(nameof(AreasGroups));
                OnPropertyChanged();
            }
        }

        public void UpdateCaptureAreas()
        {
            // SetSize resizes the list to SegmentsCount, building any added area from this
            // factory; its boolean result decides whether the notifications below are raised.
            var newAreasCreated = CaptureAreas.SetSize(SegmentsCount, () => new CaptureArea()
            {
                Width = 0.2,
                Height = 0.2,
                Top =  0.2,
                Left = 0.2,
            });

            foreach (var captureArea in CaptureAreas)
            {
                captureArea.Owner = this;
                // Detaching before attaching keeps each handler subscribed once, since this runs
                // again on every profile change and deserialization.
                captureArea.GroupChanged -= CaptureArea_GroupChanged;
                captureArea.SizeChanged -= CaptureArea_SizeChanged;
                captureArea.GroupChanged += CaptureArea_GroupChanged;
                captureArea.SizeChanged += CaptureArea_SizeChanged;
            }

            AreasChanged();
            AssignNames();

            if (newAreasCreated)
            {
                RaisePropertyChanged(this, "AllAreas");
                RaisePropertyChanged(this, "AreasGroups");
                RaiseAllAreasChanged();
            }
        }

        protected override void OnNameChanged()
        {
            AssignNames();
        }

        /// <summary>
        ///     Assign names for a areas
        /// </summary>
        public virtual void AssignNames()
        {
            for (var index = 0; index < CaptureAreas.Count; index++)
            {
                var captureArea = CaptureAreas[index];
                // For Name "Strip" and three areas this yields "Strip 1", "Strip 2", "Strip 3"; a
                // null Name gives " 1".
                captureArea.Title = Name + " " + (index + 1);
            }
        }

        public virtual void AreasChanged() { }

        public override void ProfileChanged()
        {
            base.ProfileChanged();
            if (AreaProfile is not null)
            {
                // Uses the profile's area list for this Id, with a JsonCloneSimple copy of the
                // current areas as the factory; UpdateCaptureAreas then resizes and re-wires that
                // list.
                CaptureAreas = AreaProfile.MultipleAreas.GetOrAdd(Id, () => CaptureAreas.JsonCloneSimple(), false);
                UpdateCaptureAreas();
                RaiseAllAreasChanged();
            }
        }

        private void CaptureArea_SizeChanged(object? sender, EventArgs e)
        {
            var ca = sender as CaptureArea;

            // Pushes the changed area's values via CopyFrom to every other area sharing its
            // non-null GroupId.
            var others = CaptureAreas.Where(i => i.GroupId.HasValue && i.GroupId == ca.GroupId && i != ca);

            foreach (var other in others)
            {
                other.CopyFrom(ca);
            }
        }

        private void CaptureArea_GroupChanged(object? sender, EventArgs e)
        {
            var ca = sender as CaptureArea;

            // An area joining a group adopts the values of the first other member; if it is the
            // only member nothing is copied.
            var group = CaptureAreas.FirstOrDefault(i => i.GroupId.HasValue && i.GroupId == ca.GroupId && i != ca);
            if (group != null)
            {
                ca.CopyFrom(group);
            }
        }

        #region Serialize

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            UpdateCaptureAreas();
        }

        [OnDeserializing]
        internal void OnDeserializingMethod(StreamingContext context)
        {
            // Empties the list before Json.NET fills it, so items read from JSON are not appended
            // after ones already present.
            CaptureAreas.Clear();
        }

        #endregion

        public override IList<CaptureArea> AllAreas => CaptureAreas;
        /// <summary>
        /// Builds a new single untitled group holding all areas on each read.
        /// </summary>
        public override IList<CaptureAreaGroup> AreasGroups => new List<CaptureAreaGroup>() { new(null, AllAreas) };
    }
}
