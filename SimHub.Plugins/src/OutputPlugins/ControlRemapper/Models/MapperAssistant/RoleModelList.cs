/*
 * Groups all inputs assigned to one role and exposes their combined pressed state: the list is
 * pressed while any of its role models is pressed, and OnPressed fires when that flips. Every
 * collection change re-attaches the IsPressedChanged handler to each item and recomputes the
 * state. The Add methods and CreateBlank build role models that inherit this list's Role, FNRole
 * and ControllerSourceMapping and point back to the list. That back-reference is what lets a
 * PressType change reach Model.CheckForDuplicates.
 */
using PropertyChanged;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models.MapperAssistant
{
    [AddINotifyPropertyChangedInterface]
    public class RoleModelList
    {
        public ObservableCollection<MapperAssitantRoleModel> Mappings { get; } = new ObservableCollection<MapperAssitantRoleModel>();

        public RoleModelList(MapperAssitantModel model)
        {
            // Subscribes every current item, not only added ones, then recomputes, so a removal
            // also updates IsPressed at once.
            this.Mappings.CollectionChanged += (s, e) =>
            {
                foreach (var i in this.Mappings) {
                    i.IsPressedChanged += I_IsPressedChanged;
                }
                UpdateIsPressed();
            };
            this.Model = model;
        }

        private void I_IsPressedChanged(object sender, EventArgs e)
        {
            UpdateIsPressed();
        }

        private void UpdateIsPressed()
        {
            // Logical OR over all mappings: with three mappings and one of them pressed, the list
            // is pressed. An empty list is not pressed.
            IsPressed = Mappings.Any(i => i.IsPressed);
        }

        public string Role { get; set; }

        public ControllerSourceMapping ControllerSourceMapping { get; internal set; }
        /// <summary>
        /// Shows "None" when unset, otherwise "FN " plus the enum's integer value, for example "FN
        /// 2".
        /// </summary>
        public string FNRoleName => this.FNRole == FNKey.None ? "None" : "FN " + (int)this.FNRole;
        public FNKey FNRole { get; internal set; } = FNKey.None;

        public bool FixedAssign { get; set; } = false;
        public bool AssignSelected {
            get;
            // Raises OnAssignSelectedChanged only on an actual change.
            set {
                if (field == value) return;
                field = value;
                this.AssignSelectedChanged();
            }
        } = false;

        private void AssignSelectedChanged()
        {
            this.OnAssignSelectedChanged?.Invoke(this, new EventArgs());
        }

        public event EventHandler OnAssignSelectedChanged;

        public bool IsPressed {
            get;
            // Raises OnPressed only when the combined state flips, not on every item change.
            set {
                if (field == value) return;
                field = value;
                this.OnIsPressedChanged();
            }
        } = false;

        public void OnIsPressedChanged()
        {
            this.OnPressed?.Invoke(this, new EventArgs());
        }

        public event EventHandler OnPressed;

        public MapperAssitantModel Model { get; }

        internal void AddAxis(Axis axisName, Movement direction, FNKey fnCombo, PressType pressType, double threshold, double holdDuration)
        {
            // ControllerSourceMapping is set in the initializer before SetAsAxis runs, because
            // switching to Axis mode reads the controller state from it.
            Mappings.Add(new MapperAssitantRoleModel { RoleModelList = this, ControllerSourceMapping = ControllerSourceMapping, Role = Role, FNRole = FNRole }.SetAsAxis(axisName, direction, fnCombo, pressType, threshold, holdDuration));
        }

        /// <summary>
        /// Returns an unmapped role model wired to this list but not added to Mappings.
        /// </summary>
        internal MapperAssitantRoleModel CreateBlank()
        {
            return new MapperAssitantRoleModel { RoleModelList = this, ControllerSourceMapping = ControllerSourceMapping, Role = Role, FNRole = FNRole };
        }

        internal void AddButton(int buttonId, FNKey fnCombo, PressType pressType, double holdDuration)
        {
            Mappings.Add(new MapperAssitantRoleModel { RoleModelList = this, ControllerSourceMapping = ControllerSourceMapping, Role = Role, FNRole = FNRole }.SetAsButton(buttonId, fnCombo, pressType, holdDuration));
        }

        internal void AddPov(int povId, POVDirection pOVDirection, FNKey fnCombo, PressType pressType, double holdDuration)
        {
            Mappings.Add(new MapperAssitantRoleModel { RoleModelList = this, ControllerSourceMapping = ControllerSourceMapping, Role = Role, FNRole = FNRole }.SetAsPov(povId, pOVDirection, fnCombo, pressType, holdDuration));
        }
    }
}
