/*
 * Holds one controller input assigned to a role (a button, a POV direction or an axis movement)
 * together with its FN combination, press type and hold time. It derives a display name and a live
 * pressed state from that input. The MappingMode and AxisName setters rebuild the axis
 * subscription through OnAxisNameChanged. For axes, a weak handler on the controller's AxisState
 * recomputes AxisValue and IsPressed. IsPressed changes raise IsPressedChanged for the owning
 * list, and PressType changes ask the owning list's model to recheck duplicates.
 */
using PropertyChanged;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Helpers;
using System;
using System.Linq;
using System.Windows;
using WelraLix;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models.MapperAssistant
{
    [AddINotifyPropertyChangedInterface]
    public class MapperAssitantRoleModel
    {
        /// <summary>
        /// Shallow copy: reference members such as RoleModelList, ControllerSourceMapping,
        /// SourceAxisState and the IsPressedChanged delegate are shared with the original, not
        /// duplicated.
        /// </summary>
        public MapperAssitantRoleModel Clone()
        {
            return (MapperAssitantRoleModel)this.MemberwiseClone();
        }

        /// <summary>
        /// Clear runs first so a previous button, press type or axis subscription does not linger.
        /// FNCombo is set explicitly because Clear leaves it untouched. Switching MappingMode to
        /// POV goes through OnMappingModeChanged, which drops any axis subscription.
        /// </summary>
        public MapperAssitantRoleModel SetAsPov(int povId, POVDirection direction, FNKey fnCombo, PressType pressType, double holdDuration)
        {
            Clear();
            this.MappingMode = MappingMode.POV;
            this.POVId = povId;
            this.FNCombo = fnCombo;
            this.POVDirection = direction;
            this.PressType = pressType;
            this.HoldDuration = holdDuration;
            return this;
        }

        /// <summary>
        /// While null, PressType changes trigger no duplicate check.
        /// </summary>
        public RoleModelList RoleModelList { get; set; } = null;

        /// <summary>
        /// A role acting as an FN key (FNRole set) is offered every PressType except Pressed,
        /// Released, LongPress, ShortPress and LatchingToMomentary. Any other role gets every
        /// value.
        /// </summary>
        public object AvailablePressTypes {
            get {
                var all = EnumToCollectionConverter.GetEnumValues<PressType>();
                if (this.IsFNKey)
                {
                    return all.Where(
                        i => i.Key != PressType.Pressed &&
                        i.Key != PressType.Released &&
                        i.Key != PressType.LongPress &&
                        i.Key != PressType.ShortPress &&
                        i.Key != PressType.LatchingToMomentary);
                }
                return all;
            }
        }
        /// <summary>
        /// Same reset-then-fill pattern as SetAsPov, with ButtonId as the source and
        /// MappingMode.Button as the mode.
        /// </summary>
        public MapperAssitantRoleModel SetAsButton(int buttonId, FNKey fnCombo, PressType pressType, double holdDuration)
        {
            Clear();
            FNCombo = fnCombo;
            ButtonId = buttonId;
            PressType = pressType;
            this.MappingMode = MappingMode.Button;
            this.IsPressed = false;
            this.HoldDuration = holdDuration;
            return this;
        }

        /// <summary>
        /// FNRole is the FN key this role itself acts as. FNCombo is the FN key shown as an "FNn +
        /// " prefix in ButtonName.
        /// </summary>
        [AlsoNotifyFor(nameof(FNRole))]
        public bool IsFNKey => FNRole != FNKey.None;

        [AlsoNotifyFor(nameof(IsFNKey))]
        public FNKey FNRole { get; set; } = FNKey.None;

        [AlsoNotifyFor(nameof(ButtonName), nameof(FNCombo))]
        public FNKey FNCombo { get; set; } = FNKey.None;

        /// <summary>
        /// Enum control on if the assotiaction is momentary, latching or toggle
        /// </summary>
        [AlsoNotifyFor(nameof(ShowHoldDuration), nameof(PressTypePrefix))]
        public PressType PressType {
            get;
            // The early return keeps the duplicate check from running when the value is unchanged,
            // for example when Clear resets a press type that is already During.
            set {
                if (field == value) return;
                field = value;
                this.OnPressTypeChanged();
            }
        } = PressType.During;

        /// <summary>
        /// True only for HoldToPress and HoldToLatching, the press types for which HoldDuration is
        /// shown.
        /// </summary>
        public bool ShowHoldDuration => PressType == PressType.HoldToPress || PressType == PressType.HoldToLatching;

        private void OnPressTypeChanged()
        {
            this.RoleModelList?.Model?.CheckForDuplicates();
        }

        /// <summary>
        /// Classifies the press type as "partial" (ShortPress, LongPress, Pressed, Released,
        /// Inverted, HoldToPress) or "full" (During, the latching types, and through the default
        /// case any value not listed).
        /// </summary>
        public string DupCat()
        {
            switch (this.PressType)
            {
                case PressType.During:
                    return "full";
                case PressType.ShortPress:
                    return "partial";
                case PressType.LongPress:
                    return "partial";
                case PressType.LatchingToMomentary:
                    return "full";
                case PressType.MomentaryToLatching:
                    return "full";
                case PressType.Pressed:
                    return "partial";
                case PressType.Released:
                    return "partial";
                case PressType.Inverted:
                    return "partial";
                case PressType.HoldToPress:
                    return "partial";
                case PressType.HoldToLatching:
                    return "full";
                case PressType.MomentaryToLatchingGroup1:
                case PressType.MomentaryToLatchingGroup2:
                case PressType.MomentaryToLatchingGroup3:
                case PressType.MomentaryToLatchingGroup4:
                    return "full";
                default:
                    return "full";
            }
        }

        public string Role { get; set; }

        public MappingMode MappingMode {
            get;
            // Every real mode change, including those made by Clear and the SetAs methods, goes
            // through OnMappingModeChanged so the axis subscription is rebuilt.
            set {
                if (field == value) return;
                field = value;
                this.OnMappingModeChanged();
            }
        }

        #region IsPov
        [AlsoNotifyFor(nameof(ButtonName))]
        public bool IsPOV => this.MappingMode == MappingMode.POV;

        /// <summary>
        /// -1 marks no POV. ButtonName shows POVId + 1, so POV 0 displays as "POV 1"; ButtonId is
        /// shown the same way.
        /// </summary>
        [AlsoNotifyFor(nameof(ButtonName))]
        public int POVId { get; set; } = -1;

        [AlsoNotifyFor(nameof(ButtonName))]
        public POVDirection POVDirection { get; set; }
        #endregion IsPov

        [AlsoNotifyFor(nameof(ButtonName))]
        public int ButtonId { get; set; } = -1;

        /// <summary>
        /// Percentage threshold for axis roles. UpdateValue compares AxisValue against
        /// AxisTriggerLevel / 100, so the default of 30 means pressed above 0.3.
        /// </summary>
        public double AxisTriggerLevel { get; set; } = 30;

        [AlsoNotifyFor(nameof(IsPOV), nameof(POVId), nameof(POVDirection), nameof(ButtonId), nameof(IsMapped), nameof(IsAxis), nameof(AxisValue))]
        public string ButtonName
        {
            get
            {
                // With an FNCombo whose integer value is 2 and ButtonId 0, the Button case yields
                // "FN2 + Button 1". With no FN combo and POVId 0, the POV case yields "POV 1 "
                // followed by the direction name. For axes, Trim runs before the Movement name is
                // appended, so one space always separates them.
                switch (this.MappingMode)
                {
                    case MappingMode.None:
                        return "";
                    case MappingMode.POV:
                        return ((this.FNCombo != FNKey.None ? $"FN{(int)this.FNCombo} + " : string.Empty) + "POV " + (this.POVId + 1) + " " + this.POVDirection.ToString()).Trim();
                    case MappingMode.Button:
                        return ((this.FNCombo != FNKey.None ? $"FN{(int)this.FNCombo} + " : string.Empty) + "Button " + (this.ButtonId + 1)).Trim();
                    case MappingMode.Axis:
                        return ((this.FNCombo != FNKey.None ? $"FN{(int)this.FNCombo} + " : string.Empty) + "Axis " + this.AxisName).Trim() + " " + this.Movement.ToString();
                }
                // Reached only for a MappingMode value not handled above.
                return "";
            }
        }

        /// <summary>
        /// Prefix for the momentary long etc. value
        /// </summary>
        [AlsoNotifyFor(nameof(PressType))]
        public string PressTypePrefix => InputMap.GetPressTypePrefix(this.PressType, true);

        [AlsoNotifyFor(nameof(IsPOV), nameof(POVId), nameof(POVDirection), nameof(ButtonId), nameof(MappingMode))]
        public bool IsMapped => this.MappingMode != MappingMode.None;

        [AlsoNotifyFor(nameof(SourceAxisState))]
        public bool IsAxis => this.MappingMode == MappingMode.Axis;

        public bool IsPressed {
            get;
            set {
                // Raises IsPressedChanged only on an actual change; RoleModelList listens to it to
                // recompute its own pressed state.
                if (field == value) return;
                field = value;
                this.OnIsPressedChanged();
            }
        }

        /// <summary>
        /// Display copy of IsPressed, updated only when UpdateUI runs.
        /// </summary>
        public bool IsPressedUI {
            get;
            set {
                if (field == value) return;
                field = value;
            }
        }

        public void OnIsPressedChanged()
        {
            this.IsPressedChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler IsPressedChanged;

        /// <summary>
        /// Must be set before the mode becomes Axis, since OnAxisNameChanged reads ControllerState
        /// from it. The RoleModelList factories set it in the object initializer before calling
        /// SetAsAxis.
        /// </summary>
        public ControllerSourceMapping ControllerSourceMapping
        {
            get;
            internal set;
        }

        [AlsoNotifyFor(nameof(ButtonName))]
        public Axis AxisName {
            get;
            // A change rebuilds the axis subscription, so an axis role starts following the new
            // axis at once.
            set {
                if (field == value) return;
                field = value;
                this.OnAxisNameChanged();
            }
        }

        [AlsoNotifyFor(nameof(ButtonName))]
        public Movement Movement { get; private set; }

        public AxisState SourceAxisState { get; private set; }
        public double AxisValue { get; private set; }
        public double AxisValueUI { get; private set; }

        public bool IsDuplicate { get; internal set; }

        public double HoldDuration { get; set; } = 500;

        /// <summary>
        /// Resets the input and press settings to their defaults, leaving FNCombo, AxisName,
        /// Movement and Role as they were. Setting MappingMode to None detaches any axis handler.
        /// </summary>
        public void Clear()
        {
            IsPressed = false;
            this.MappingMode = MappingMode.None;
            ButtonId = -1;
            POVId = -1;
            POVDirection = POVDirection.None;
            PressType = PressType.During;
            HoldDuration = 500;
            AxisTriggerLevel = 30;
        }

        /// <summary>
        /// Two unmapped models count as equal; a mapped and an unmapped one never do, because no
        /// mode branch passes. POVs match on id and direction, buttons on id, and axes on AxisName
        /// only (Movement is not compared). Each also compares FNCombo and PressType unless the
        /// matching ignore flag is set. Example: Button 3 with During against Button 3 with
        /// ShortPress gives false, but true with ignorePressType.
        /// </summary>
        public bool AreEqual(MapperAssitantRoleModel other, bool ignorePressType, bool ignoreFn)
        {
            if (!IsMapped && !other.IsMapped)
                return true;
            if (this.MappingMode == MappingMode.POV && other.MappingMode == MappingMode.POV && POVId == other.POVId
                && POVDirection == other.POVDirection && (FNCombo == other.FNCombo || ignoreFn)
                && (PressType == other.PressType || ignorePressType))
            {
                return true;
            }
            if (this.MappingMode == MappingMode.Button && other.MappingMode == MappingMode.Button && ButtonId == other.ButtonId
                && (FNCombo == other.FNCombo || ignoreFn)
                && (PressType == other.PressType || ignorePressType))
            {
                return true;
            }
            if (this.MappingMode == MappingMode.Axis && other.MappingMode == MappingMode.Axis && AxisName == other.AxisName
                && (FNCombo == other.FNCombo || ignoreFn)
                && (PressType == other.PressType || ignorePressType))
            {
                return true;
            }
            return false;
            
        }

        /// <summary>
        /// AxisName is assigned while the mode is still the previous one, so unless the mode was
        /// already Axis its setter only clears the subscription. Switching MappingMode to Axis then
        /// fetches the axis state and subscribes. A null threshold falls back to 30.
        /// </summary>
        internal MapperAssitantRoleModel SetAsAxis(Axis axisName, Movement movement, FNKey fnCombo, PressType pressType, double? threshold, double holdDuration)
        {
            AxisName = axisName;
            Movement = movement;
            PressType = pressType;
            this.MappingMode = MappingMode.Axis;
            this.AxisTriggerLevel = threshold ?? 30;
            this.FNCombo = fnCombo;
            this.HoldDuration = holdDuration;
            return this;
        }

        public void OnMappingModeChanged()
        {
            OnAxisNameChanged();
        }

        public void OnAxisNameChanged()
        {
            // Detaching first keeps a role from listening to two axes after AxisName or the mode
            // changes.
            if (SourceAxisState != null)
            {
                WeakEventManager<AxisState, System.ComponentModel.PropertyChangedEventArgs>.RemoveHandler(SourceAxisState, nameof(AxisState.PropertyChanged), SourceAxisState_PropertyChanged);
            }

            if (this.AxisName != Axis.None && this.MappingMode == MappingMode.Axis)
            {
                // Axis state is taken from the controller state with index 0. WeakEventManager
                // registers the handler weakly, so the AxisState does not keep this role alive.
                SourceAxisState = ControllerSourceMapping.ControllerState.GetAxisState(this.AxisName, 0);
                WeakEventManager<AxisState, System.ComponentModel.PropertyChangedEventArgs>.AddHandler(SourceAxisState, nameof(AxisState.PropertyChanged), SourceAxisState_PropertyChanged);
            }
            else
            {
                // Without an axis the value is zeroed; IsPressed is left as it was.
                SourceAxisState = null;
                AxisValue = 0;
            }
        }

        private void SourceAxisState_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateValue();
        }

        private void UpdateValue()
        {
            // Maps the raw axis value through Movement, then sets IsPressed when it strictly
            // exceeds the threshold. With AxisTriggerLevel 30, a mapped value of 0.45 is pressed
            // and 0.3 is not.
            AxisValue = AxisHelper.MapAxisValue(SourceAxisState.CurrentValue, Movement);
            var newV = AxisValue > AxisTriggerLevel / 100;
            IsPressed = newV;
        }

        /// <summary>
        /// Only detaches the axis handler; SourceAxisState keeps its reference.
        /// </summary>
        internal void Dispose()
        {
            if (SourceAxisState != null)
            {
                WeakEventManager<AxisState, System.ComponentModel.PropertyChangedEventArgs>.RemoveHandler(SourceAxisState, nameof(AxisState.PropertyChanged), SourceAxisState_PropertyChanged);
            }
        }

        internal void UpdateUI()
        {
            // Copies the live axis value and pressed state into the UI-facing properties together.
            this.AxisValueUI = AxisValue;
            IsPressedUI = this.IsPressed;
        }
    }
}
