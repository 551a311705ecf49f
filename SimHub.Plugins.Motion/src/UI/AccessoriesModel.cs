/*
 * Backs a setup screen where the user picks a motion platform geometry, a hardware preset and a
 * set of extra axes, and turns those choices into axis objects. Each choice is a property that
 * raises PropertyChanged, so a bound view stays in step with it. Most extra axes are kept as raw
 * flags and read through ShowAdvanced-gated views such as AddSway, so turning advanced mode off
 * hides them without losing them. CreateAxis and IsValid read that state to build or check the
 * result. SetCurrentGeometry works the other way, loading the flags back from an existing
 * geometry's axis list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.Composites;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.BeltDual;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.BeltSingle;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.Heave;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.PitchRoll;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.Surge;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.Sway;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.TLFrontRear;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.TLSingle;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.Wind;
using SimHub.Plugins.Motion.Geometry.ExtraAxis.Yaw;
using SimHub.Plugins.Motion.MotionPresets;

namespace SimHub.Plugins.Motion.UI
{
    public class AccessoriesModel : INotifyPropertyChanged
    {
        /// <summary>
        /// SelectedPreset is derived from this collection, so its change events are passed on as
        /// property changes in the constructor.
        /// </summary>
        public ObservableCollection<MotionHardwarePreset> SelectedPresets { get; } = new ObservableCollection<MotionHardwarePreset>();

        public AccessoriesModel()
        {
            // Any add, remove or reset raises change events for both the derived first item and
            // the collection property.
            SelectedPresets.CollectionChanged += (sender, args) =>
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedPreset)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedPresets)));
            };
            // Placeholder entry built with null arguments. The constructor's fallback selection
            // and OnShowAdvancedChanged both reset to it.
            EmptyGeometry = new GeometryChoice("Select your platform geometry", null, null);
            Geometries = new ObservableCollection<GeometryChoice>
            {
                EmptyGeometry,
                new GeometryChoice(new GenericGeometry3Dof4Linear()),
                new GeometryChoice(new GenericGeometry3Dof4Linear2F1R()),
                new GeometryChoice(new GenericGeometry3Dof4Linear1F2R()),
                new GeometryChoice(new GenericGeometry2Dof2Linear()),
                new GeometryChoice(new GenericGeometry6DofsRotary()),
                new GeometryChoice(new GenericGeometry6DofsLinear()),
                new GeometryChoice(new GenericGeometryFourDofsLinear()),
                new GeometryChoice(new GenericGeometryYawVRBypass()),
                new GeometryChoice(new GenericGeometry6DOFsBypass()),
            };
            // A separate collection filled with the same entries. Items added to Geometries later,
            // or a replacement list assigned to it, do not appear here.
            SimpleGeometries = new ObservableCollection<GeometryChoice>(Geometries);
            // Set only after both lists exist, so the Contains check in OnShowAdvancedChanged has
            // something to search.
            SelectedGeometry = EmptyGeometry;
            Presets = new ObservableCollection<MotionHardwarePreset>(MotionHardwarePresetsProvider.GetPresets());
        }
        private bool onlyAddOns;
        public bool OnlyAddOns
        {
            get => onlyAddOns;
            set
            {
                if (onlyAddOns == value) return;
                onlyAddOns = value;
                OnPropertyChanged();
            }
        }

        private bool showAdvanced;
        public bool ShowAdvanced
        {
            get => showAdvanced;
            set
            {
                if (showAdvanced == value) return;
                showAdvanced = value;
                // Every computed property that reads ShowAdvanced is announced here, because its
                // value can flip even though its own backing field did not change.
                OnPropertyChanged(nameof(AddSway));
                OnPropertyChanged(nameof(HasAccessories));
                OnPropertyChanged(nameof(AddHeave));
                OnPropertyChanged(nameof(AddPitch));
                OnPropertyChanged(nameof(AddRoll));
                OnPropertyChanged(nameof(AddYaw));
                OnPropertyChanged(nameof(HasSeatMover));
                OnPropertyChanged(nameof(ActiveGeometryList));
                // Runs after the notifications so the geometry reset sees the new mode.
                OnShowAdvancedChanged();
                OnPropertyChanged();
            }
        }

        public void OnShowAdvancedChanged()
        {
            // Leaving advanced mode with a geometry that only the advanced list holds falls back
            // to the placeholder. Without this, the simple view would show a selection it does not
            // list.
            if (!ShowAdvanced && !SimpleGeometries.Contains(SelectedGeometry))
            {
                SelectedGeometry = EmptyGeometry;
            }
        }

        private ObservableCollection<MotionHardwarePreset> presets;
        public ObservableCollection<MotionHardwarePreset> Presets
        {
            get => presets;
            set
            {
                if (Equals(presets, value)) return;
                presets = value;
                OnPropertyChanged();

            }
        }

        private bool surge;
        /// <summary>
        /// Unlike sway, heave, pitch, roll and yaw, surge has no advanced-mode view. CreateAxis and
        /// HasAccessories use it directly.
        /// </summary>
        public bool Surge
        {
            get => surge;
            set
            {
                if (surge == value) return;
                surge = value;
                OnPropertyChanged(nameof(HasAccessories));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only takes effect when Surge and ShowAdvanced are also true. See GetSecondarySurge.
        /// </summary>
        private bool surgeSecondary;
        public bool SurgeSecondary
        {
            get => surgeSecondary;
            set
            {
                if (surgeSecondary == value) return;
                surgeSecondary = value;
                OnPropertyChanged(nameof(HasAccessories));
                OnPropertyChanged();
            }
        }

        private bool sway;
        public bool Sway
        {
            get => sway;
            set
            {
                if (sway == value) return;
                sway = value;
                OnPropertyChanged(nameof(AddSway));
                OnPropertyChanged(nameof(HasAccessories));
                OnPropertyChanged();
            }
        }

        private bool heave;
        public bool Heave
        {
            get => heave;
            set
            {
                if (heave == value) return;
                heave = value;
                OnPropertyChanged(nameof(AddHeave));
                OnPropertyChanged(nameof(HasAccessories));
                OnPropertyChanged();
            }
        }

        private bool pitch;
        public bool Pitch
        {
            get => pitch;
            set
            {
                if (pitch == value) return;
                pitch = value;
                OnPropertyChanged(nameof(AddPitch));
                OnPropertyChanged(nameof(HasAccessories));
                OnPropertyChanged();
            }
        }

        private bool roll;
        public bool Roll
        {
            get => roll;
            set
            {
                if (roll == value) return;
                roll = value;
                OnPropertyChanged(nameof(AddRoll));
                OnPropertyChanged(nameof(HasAccessories));
                OnPropertyChanged();
            }
        }

        private bool yaw;
        public bool Yaw
        {
            get => yaw;
            set
            {
                if (yaw == value) return;
                yaw = value;
                OnPropertyChanged(nameof(AddYaw));
                OnPropertyChanged(nameof(HasAccessories));
                OnPropertyChanged();
            }
        }

        public bool AddSway
        {
            // The stored flag outlives advanced mode. For example, with Sway true and ShowAdvanced
            // false this reads false and CreateAxis skips SwayAxis, but turning advanced back on
            // restores it.
            get => Sway && ShowAdvanced;
            set
            {
                // Compares against the gated value, not the field. With Sway already true and
                // advanced off, setting true still passes and then switches advanced mode on.
                if (AddSway == value) return;

                Sway = value;
                // Enabling forces advanced mode so the axis becomes visible. Disabling only clears
                // the flag and leaves the mode as it is.
                if (value)
                    ShowAdvanced = true;

                OnPropertyChanged(nameof(HasAccessories));
                OnPropertyChanged();
            }
        }

        public bool AddHeave
        {
            get => Heave && ShowAdvanced;
            set
            {
                if (AddHeave == value) return;

                Heave = value;
                if (value)
                    ShowAdvanced = true;

                OnPropertyChanged(nameof(HasAccessories));
                OnPropertyChanged();
            }
        }

        public bool AddPitch
        {
            get => Pitch && ShowAdvanced;
            set
            {
                if (AddPitch == value) return;

                Pitch = value;
                if (value)
                    ShowAdvanced = true;

                OnPropertyChanged(nameof(HasAccessories));
                OnPropertyChanged();
            }
        }

        public bool AddRoll
        {
            get => Roll && ShowAdvanced;
            set
            {
                if (AddRoll == value) return;

                Roll = value;
                if (value)
                    ShowAdvanced = true;

                OnPropertyChanged(nameof(HasAccessories));
                OnPropertyChanged();
            }
        }

        public bool AddYaw
        {
            get => Yaw && ShowAdvanced;
            set
            {
                if (AddYaw == value) return;

                Yaw = value;
                if (value)
                    ShowAdvanced = true;

                OnPropertyChanged(nameof(HasAccessories));
                OnPropertyChanged();
            }
        }

        private AccessoriesSimpleDual tl;
        /// <summary>
        /// Picks the variant, while AddTL switches the accessory on. CreateAxis needs AddTL true
        /// and TL set to Simple or Dual before it yields an axis.
        /// </summary>
        public AccessoriesSimpleDual TL
        {
            get => tl;
            set
            {
                if (tl == value) return;
                tl = value;
                OnPropertyChanged();
            }
        }

        private bool addTl;
        public bool AddTL
        {
            get => addTl;
            set
            {
                if (addTl == value) return;
                addTl = value;
                OnPropertyChanged(nameof(HasAccessories));
                OnPropertyChanged();
            }
        }

        private AccessoriesSimpleDual belt;
        public AccessoriesSimpleDual Belt
        {
            get => belt;
            set
            {
                if (belt == value) return;
                belt = value;
                OnPropertyChanged();
            }
        }

        private bool addBelt;
        public bool AddBelt
        {
            get => addBelt;
            set
            {
                if (addBelt == value) return;
                addBelt = value;
                OnPropertyChanged(nameof(HasAccessories));
                OnPropertyChanged();
            }
        }

        private AccessoriesSimpleDual wind;
        public AccessoriesSimpleDual Wind
        {
            get => wind;
            set
            {
                if (wind == value) return;
                wind = value;
                OnPropertyChanged();
            }
        }

        private bool addWind;
        public bool AddWind
        {
            get => addWind;
            set
            {
                if (addWind == value) return;
                addWind = value;
                OnPropertyChanged(nameof(HasAccessories));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Sets the variant, enables wind and forces advanced mode, because GetWind and CreateAxis
        /// ignore wind outside advanced mode.
        /// </summary>
        public void SetWind(AccessoriesSimpleDual wind)
        {
            Wind = wind;
            AddWind = true;
            ShowAdvanced = true;
        }

        /// <summary>
        /// Returns Off unless advanced mode is on and wind is enabled. A stored Wind value alone
        /// has no effect.
        /// </summary>
        public AccessoriesSimpleDual GetWind() => ShowAdvanced && AddWind ? Wind : AccessoriesSimpleDual.Off;

        /// <summary>
        /// All three of ShowAdvanced, SurgeSecondary and Surge must be true. For example, a
        /// SurgeSecondary left true after Surge was cleared yields false.
        /// </summary>
        public bool GetSecondarySurge()
        {
            if (!ShowAdvanced || !SurgeSecondary) return false;
            if (!Surge) return false;
            return SurgeSecondary;
        }

        /// <summary>
        /// Null means the standalone question is unanswered. IsValid rejects the PTABeltForce belt
        /// in that state, while CreateAxis and EnsureSettings read null as false.
        /// </summary>
        private bool? standalonePTABelt;
        public bool? StandalonePTABelt
        {
            get => standalonePTABelt;
            set
            {
                if (Equals(standalonePTABelt, value)) return;
                standalonePTABelt = value;
                OnPropertyChanged();
            }
        }

        private bool seatMover;
        public bool SeatMover
        {
            get => seatMover;
            set
            {
                if (seatMover == value) return;
                seatMover = value;
                OnPropertyChanged(nameof(HasSeatMover));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same gating pattern as AddSway. Enabling a seat mover forces advanced mode, and
        /// disabling leaves the mode unchanged.
        /// </summary>
        public bool HasSeatMover
        {
            get => SeatMover && ShowAdvanced;
            set
            {
                if (HasSeatMover == value) return;

                SeatMover = value;
                if (value)
                    ShowAdvanced = true;

                OnPropertyChanged(nameof(HasSeatMover));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Compared with Equals, so assigning the same choice again raises no notification.
        /// </summary>
        private GeometryChoice selectedGeometry;
        public GeometryChoice SelectedGeometry
        {
            get => selectedGeometry;
            set
            {
                if (Equals(selectedGeometry, value)) return;
                selectedGeometry = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Surge, AddTL and AddBelt count in either mode. Secondary surge, sway, heave, pitch,
        /// roll, yaw and wind count only in advanced mode. Seat mover is not part of this check.
        /// </summary>
        public bool HasAccessories => (ShowAdvanced && SurgeSecondary && Surge) || Surge || (ShowAdvanced && AddSway) || (ShowAdvanced && AddHeave) || (ShowAdvanced && AddPitch) || (ShowAdvanced && AddRoll) || (ShowAdvanced && AddYaw) || AddTL || (ShowAdvanced && AddWind) || AddBelt;

        public GeometryChoice EmptyGeometry { get; }

        private ObservableCollection<GeometryChoice> geometries;
        public ObservableCollection<GeometryChoice> Geometries
        {
            get => geometries;
            set
            {
                if (Equals(geometries, value)) return;
                geometries = value;
                OnPropertyChanged(nameof(ActiveGeometryList));
                OnPropertyChanged();
            }
        }

        public ObservableCollection<GeometryChoice> SimpleGeometries { get; }

        /// <summary>
        /// Switches between lists by mode. Both the ShowAdvanced and Geometries setters announce
        /// it, since either can change the result.
        /// </summary>
        public ObservableCollection<GeometryChoice> ActiveGeometryList => ShowAdvanced ? Geometries : SimpleGeometries;

        /// <summary>
        /// Null when nothing is selected. Only the first selected preset is exposed.
        /// </summary>
        public MotionHardwarePreset SelectedPreset => SelectedPresets.FirstOrDefault();

        /// <summary>
        /// Checks run in order and the first one that decides wins. Any selected preset makes the
        /// setup valid at once, so accessory and geometry checks are skipped.
        /// </summary>
        internal bool IsValid()
        {
            if (SelectedPresets.Count > 0) return true;

            // An enabled accessory must have a variant chosen. For example, AddTL true with TL Off
            // fails here. Wind is only checked in advanced mode, because it is ignored otherwise.
            if (AddTL && TL == AccessoriesSimpleDual.Off) return false;
            if (AddWind && ShowAdvanced && Wind == AccessoriesSimpleDual.Off) return false;
            if (AddBelt && Belt == AccessoriesSimpleDual.Off) return false;
            // The PTA belt also needs the standalone question answered. For example, AddBelt true,
            // Belt PTABeltForce and StandalonePTABelt null fails here.
            if (AddBelt && Belt == AccessoriesSimpleDual.PTABeltForce && StandalonePTABelt == null) return false;

            // In add-ons-only mode no geometry is required, but at least one accessory must count
            // in HasAccessories.
            if (OnlyAddOns)
            {
                if (!HasAccessories) return false;
                return true;
            }
            // Otherwise the selected choice must carry a geometry. A null selection also fails,
            // through the null-conditional.
            return SelectedGeometry?.Geometry != null;
        }

        /// <summary>
        /// A lazy iterator, so the flags are read when the result is enumerated, not when this is
        /// called. Axes come out in a fixed order: surge, secondary surge, heave, pitch, roll, yaw,
        /// sway, then TL, belt and wind.
        /// </summary>
        public IEnumerable<IMotionExtraAxis> CreateAxis()
        {
            if (Surge) yield return new SurgeAxis();
            if (GetSecondarySurge()) yield return new SurgeAxisSecondary();
            if (AddHeave) yield return new HeaveAxis();
            if (AddPitch) yield return new PitchAxis();
            if (AddRoll) yield return new RollAxis();
            if (AddYaw) yield return new YawAxis();
            if (AddSway) yield return new SwayAxis();
            // AddTL with TL still Off yields no TL axis. The same holds for belt and wind.
            if (AddTL && TL == AccessoriesSimpleDual.Simple) yield return new TLSingleAxis();
            if (AddTL && TL == AccessoriesSimpleDual.Dual) yield return new TLFrontRearAxis();
            if (AddBelt && Belt == AccessoriesSimpleDual.Simple) yield return new BeltSingleAxis();
            if (AddBelt && Belt == AccessoriesSimpleDual.Dual) yield return new BeltDualAxis();
            if (AddBelt && Belt == AccessoriesSimpleDual.PTABeltForce) yield return new PTABeltDualAxis { Standalone = StandalonePTABelt.GetValueOrDefault() };
            // GetWind already returns Off outside advanced mode, so wind axes are only produced
            // there.
            if (AddWind && GetWind() == AccessoriesSimpleDual.Simple) yield return new WindAxisCenter();
            if (AddWind && GetWind() == AccessoriesSimpleDual.Dual) yield return new WindAxisLeftRight();
            if (AddWind && GetWind() == AccessoriesSimpleDual.Triple) yield return new WindAxisTriple();
        }

        /// <summary>
        /// The reverse of CreateAxis, loading flags and variants from an existing geometry. It does
        /// nothing when currentGeometry is null. It only ever switches flags on, so flags already
        /// true before the call stay true.
        /// </summary>
        internal void SetCurrentGeometry(IMotionGeometry currentGeometry, ICompositeGeometry secondaryGeometry)
        {
            if (currentGeometry != null)
            {
                // Matches on exact runtime type. If nothing matches it falls back to the first
                // entry, which is the placeholder as the list is built in the constructor.
                SelectedGeometry = Geometries.FirstOrDefault(i => i.Geometry?.GetType() == currentGeometry.GetType()) ?? Geometries.FirstOrDefault();

                // A GenericGeometryNull stands for a setup with no platform, so only add-ons are
                // shown.
                if (currentGeometry is GenericGeometryNull)
                {
                    OnlyAddOns = true;
                }
                // Variants are reset to Off before scanning. AddTL, AddBelt and AddWind are left
                // as they were.
                TL = AccessoriesSimpleDual.Off;
                Belt = AccessoriesSimpleDual.Off;
                Wind = AccessoriesSimpleDual.Off;
                if (currentGeometry is IGenericCompositeGeometry generic)
                {
                    if (generic.Axis.Any(i => i is SurgeAxis))
                    {
                        Surge = true;
                    }
                    // The secondary surge and the advanced-only axes also switch advanced mode on,
                    // so the gated views report them as active.
                    if (generic.Axis.Any(i => i is SurgeAxisSecondary))
                    {
                        SurgeSecondary = true;
                        ShowAdvanced = true;
                    }
                    if (generic.Axis.Any(i => i is SwayAxis))
                    {
                        Sway = true;
                        ShowAdvanced = true;
                    }
                    if (generic.Axis.Any(i => i is HeaveAxis))
                    {
                        Heave = true;
                        ShowAdvanced = true;
                    }
                    if (generic.Axis.Any(i => i is PitchAxis))
                    {
                        Pitch = true;
                        ShowAdvanced = true;
                    }
                    if (generic.Axis.Any(i => i is RollAxis))
                    {
                        Roll = true;
                        ShowAdvanced = true;
                    }
                    if (generic.Axis.Any(i => i is YawAxis))
                    {
                        Yaw = true;
                        ShowAdvanced = true;
                    }
                    if (generic.Axis.Any(i => i is TLSingleAxis))
                    {
                        TL = AccessoriesSimpleDual.Simple;
                        AddTL = true;
                    }
                    // Checked after the single TL axis, so Dual wins if both kinds are present.
                    if (generic.Axis.Any(i => i is TLFrontRearAxis))
                    {
                        TL = AccessoriesSimpleDual.Dual;
                        AddTL = true;
                    }
                    if (generic.Axis.Any(i => i is BeltSingleAxis))
                    {
                        Belt = AccessoriesSimpleDual.Simple;
                        AddBelt = true;
                    }
                    if (generic.Axis.Any(i => i is BeltDualAxis))
                    {
                        Belt = AccessoriesSimpleDual.Dual;
                        AddBelt = true;
                    }
                    // SetWind also forces advanced mode. If several wind axes are present, the
                    // last match wins, so Triple beats Dual and Simple.
                    if (generic.Axis.Any(i => i is WindAxisCenter))
                    {
                        SetWind(AccessoriesSimpleDual.Simple);
                    }
                    if (generic.Axis.Any(i => i is WindAxisLeftRight))
                    {
                        SetWind(AccessoriesSimpleDual.Dual);
                    }
                    if (generic.Axis.Any(i => i is WindAxisTriple))
                    {
                        SetWind(AccessoriesSimpleDual.Triple);
                    }
                    // The secondary geometry is only looked at when the primary geometry is a
                    // composite.
                    if (secondaryGeometry != null)
                    {
                        HasSeatMover = true;
                    }

                    // Checked after the single and dual belt axes, so the PTA belt overrides them.
                    // The standalone flag is copied from the first PTABeltDualAxis found.
                    if (generic.Axis.Any(i => i is PTABeltDualAxis))
                    {
                        Belt = AccessoriesSimpleDual.PTABeltForce;
                        AddBelt = true;
                        StandalonePTABelt = generic.Axis.OfType<PTABeltDualAxis>().First().Standalone;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the current standalone answer onto an existing PTA belt axis, with null becoming
        /// false. Any other axis type is left untouched.
        /// </summary>
        internal void EnsureSettings(IMotionExtraAxis axis)
        {
            if (axis is PTABeltDualAxis tab)
            {
                tab.Standalone = StandalonePTABelt.GetValueOrDefault();
            }
        }

        /// <summary>
        /// The compiler fills in the calling property's name when no name is passed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
