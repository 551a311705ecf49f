/*
 * Builds an editable, live view of a controller's input mapping for an assistant. It gathers every
 * role name assigned in the plugin settings and makes one row per role, plus rows for the FN
 * layers. Each row is filled with the buttons, POV directions and axis triggers currently bound to
 * it, and axis roles are collected separately with their source axes and combination modes. While
 * the object lives, it marks entries as pressed on controller button and POV events, refreshes
 * every entry through a 10 ms timer, and flags entries that share an input. ApplyMapping rebuilds
 * the controller's mapping lists from the edited rows, IsValid checks FN usage, and Dispose
 * unhooks events and saves the auto-next setting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models.MapperAssistant
{
    public class MapperAssitantModel : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Set only as the constructor's last setup step, so any CheckForDuplicates call made
        /// before then returns without touching the rows.
        /// </summary>
        private readonly bool initialized;
        private bool autoNext;
        private ObservableCollection<RoleModelList> mappings;
        private ObservableCollection<AxisMappingModelList> axisMappings;

        public MapperAssitantModel(ControllerSourceMapping controllerSourceMapping, ControlMapperPluginSettings settings)
        {
            ControllerSourceMapping = controllerSourceMapping;
            Settings = settings;

            // Role names come from buttons, keys and virtual buttons, with blanks dropped and
            // repeats removed across all three lists, in first-seen order; for example buttons
            // ["A", "", "B"] and keys ["B", "C"] give ["A", "B", "C"].
            ExistingRoles = settings.OutputMapping.ControllerMapping.Buttons.Select(i => i.TargetRole).Where(i => !string.IsNullOrWhiteSpace(i)).Distinct().ToList();
            ExistingRoles = ExistingRoles.Concat(settings.OutputMapping.ControllerMapping.Keys.Select(i => i.TargetRole).Where(i => !string.IsNullOrWhiteSpace(i)).Distinct().ToList()).Distinct().ToList();
            ExistingRoles = ExistingRoles.Concat(settings.OutputMapping.ControllerMapping.VirtualButtons.Select(i => i.TargetRole).Where(i => !string.IsNullOrWhiteSpace(i)).Distinct().ToList()).Distinct().ToList();

            Mappings = new ObservableCollection<RoleModelList>(this.ExistingRoles.Select(role => new RoleModelList(this)
            {
                Role = role,
                ControllerSourceMapping = controllerSourceMapping
            }));

            // FN layer numbers defined by the current button and POV inputs, as integers; only
            // their maximum is used below, to size the FN rows.
            IEnumerable<int> buttonMappings = controllerSourceMapping.ControllerMapping.Buttons.Select(i => (int)i.FNRole).Concat(
                controllerSourceMapping.ControllerMapping.POVDirections.Select(i => (int)i.FNRole));

            // One axis row per distinct role across the settings axes that have a role, and one
            // axis can contribute several roles through GetAllRoles.
            AxisMappings = new ObservableCollection<AxisMappingModelList>(settings.OutputMapping.ControllerMapping.Axis.Where(i => i.HasRoleAssigned).SelectMany(i => i.GetAllRoles()).Distinct().Select(i => new AxisMappingModelList(this) 
            {
                RoleName = i,
                ControllerSourceMapping = controllerSourceMapping
            }));

            foreach (AxisMappingModelList axisMapping in AxisMappings)
            {
                // Axes bound straight to the role are added with CombinationMode.Max, while axes
                // inside a combination group keep their group's mode.
                foreach (AxisMap axis in ControllerSourceMapping.ControllerMapping.Axis.Where(i => i.TargetRole == axisMapping.RoleName))
                {
                    axisMapping.AddAxis(axis, CombinationMode.Max);
                }

                foreach (InputAxisCombinationsMap group in ControllerSourceMapping.ControllerMapping.AxisCombinations.Where(i => i.TargetRole == axisMapping.RoleName))
                {
                    foreach (GroupedAxisMap child in group.ChildAxis)
                    {
                        axisMapping.AddAxis(child, group.CombinationMode);
                    }
                }
            }

            // Always at least one FN row: if the highest FN value found is 3 this gives 3 rows
            // (FN1 to FN3), and with no inputs at all it gives 1.
            int fnCount = Math.Max(buttonMappings.Any() ? buttonMappings.Max() : 1, 1);

            for (int i = 0; i < fnCount; i++)
            {
                // Inserting at indices 0 to n-1 puts the FN rows ahead of every role row, in FN
                // order, and they still get their inputs from the loop below.
                Mappings.Insert(i, GetFnMapping(i));
            }

            foreach (var role in Mappings)
            {
                // An input belongs to a row either by role name or, for FN rows only, by the FN
                // layer it defines. The nonzero check keeps ordinary rows from collecting every
                // input whose FNRole is FNKey.None.
                foreach (ButtonMap map in controllerSourceMapping.ControllerMapping.Buttons.Where(
                    i => i.TargetRole == role.Role || (role.FNRole != FNKey.None && i.FNRole == role.FNRole)))
                {
                    role.AddButton(map.ButtonId, map.FNCombo, map.PressType, map.HoldDuration);
                }

                foreach (POVDirectionMap map in controllerSourceMapping.ControllerMapping.POVDirections.Where(
                    i => i.TargetRole == role.Role || (role.FNRole != FNKey.None && i.FNRole == role.FNRole)))
                {
                    role.AddPov(map.PovId, map.POVDirection, map.FNCombo, map.PressType, map.HoldDuration);
                }

                foreach (AxisToButtonInputMap map in controllerSourceMapping.ControllerMapping.AxisToButtons.Where(
                  i => i.TargetRole == role.Role || (role.FNRole != FNKey.None && i.FNRole == role.FNRole)))
                {
                    role.AddAxis(map.AxisName, map.Direction, map.FNCombo, map.PressType, map.Threshold, map.HoldDuration);
                }
            }

            // Restored from settings here and written back in Dispose.
            AutoNext = Settings.AssistantAutoNext;

            // Subscribed only after all rows exist, because both handlers walk every row's
            // entries.
            controllerSourceMapping.ControllerState.OnButtonStateChanged += ControllerState_OnButtonStateChanged;
            controllerSourceMapping.ControllerState.OnPOVStateChanged += ControllerState_OnPOVStateChanged;

            initialized = true;

            // Runs after initialized is set, otherwise the early return would skip this first
            // pass.
            CheckForDuplicates();

            // Ticks at Render priority every 10 ms on the dispatcher of the thread that builds
            // this object, and each tick calls UpdateUI on every row entry.
            Timer = new DispatcherTimer(DispatcherPriority.Render);

            Timer.Interval = TimeSpan.FromMilliseconds(10);
            Timer.Tick += Timer_Tick;
            Timer.Start();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            foreach (MapperAssitantRoleModel mapping in Mappings.SelectMany(i => i.Mappings))
            {
                mapping.UpdateUI();
            }
        }

        /// <summary>
        /// Controller events are marshalled with a synchronous Invoke onto the application
        /// dispatcher at Input priority, so the raising thread waits until the entries are updated.
        /// Every POV entry with the same POV id and direction is updated, in whichever row it sits.
        /// </summary>
        private void ControllerState_OnPOVStateChanged(int povId, POVDirection direction, bool isPressed)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                foreach (MapperAssitantRoleModel mapping in Mappings.SelectMany(i => i.Mappings))
                {
                    if (mapping.MappingMode == MappingMode.POV
                        && mapping.POVDirection == direction
                        && mapping.POVId == povId)
                    {
                        ApplyIsPressed(isPressed, mapping);
                    }
                }
            }), DispatcherPriority.Input);
        }

        /// <summary>
        /// Matches on button id alone, so a button used in several rows, or with different FN
        /// combos, lights every one of those entries.
        /// </summary>
        private void ControllerState_OnButtonStateChanged(int buttonId, bool isPressed)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                foreach (MapperAssitantRoleModel mapping in Mappings.SelectMany(i => i.Mappings))
                {
                    if (mapping.MappingMode == MappingMode.Button && mapping.ButtonId == buttonId)
                    {
                        ApplyIsPressed(isPressed, mapping);
                    }
                }
            }), DispatcherPriority.Input);
        }

        private void ApplyIsPressed(bool isPressed, MapperAssitantRoleModel mapping)
        {
            mapping.IsPressed = isPressed;
        }

        /// <summary>
        /// The id is zero-based: id 0 gives the row "Special : FN1 button" with FNRole (FNKey)1.
        /// </summary>
        private RoleModelList GetFnMapping(int id)
        {
            return new RoleModelList(this)
            {
                ControllerSourceMapping = this.ControllerSourceMapping,
                Role = $"Special : FN{id + 1} button",
                FNRole = (FNKey)(1 + id)
            };
        }

        /// <summary>
        /// PropertyChanged is raised only when the value actually changes.
        /// </summary>
        public bool AutoNext
        {
            get => autoNext;
            set
            {
                if (autoNext == value)
                {
                    return;
                }

                autoNext = value;
                OnPropertyChanged(nameof(AutoNext));
            }
        }

        public ControllerSourceMapping ControllerSourceMapping { get; }

        public List<string> ExistingRoles { get; }

        public ObservableCollection<RoleModelList> Mappings
        {
            get => mappings;
            set
            {
                if (Equals(mappings, value))
                {
                    return;
                }

                mappings = value;
                OnPropertyChanged(nameof(Mappings));
            }
        }

        public ObservableCollection<AxisMappingModelList> AxisMappings
        {
            get => axisMappings;
            set
            {
                if (Equals(axisMappings, value))
                {
                    return;
                }

                axisMappings = value;
                OnPropertyChanged(nameof(AxisMappings));
            }
        }

        public ControlMapperPluginSettings Settings { get; }

        public DispatcherTimer Timer { get; }

        /// <summary>
        /// Groups every entry of every row by ButtonName. A group of one is never a duplicate. In a
        /// larger group, the entries are flagged unless none of them has DupCat "full". For
        /// example, ["full", "full"] and ["full", "other"] are flagged, while ["a", "b"] is not.
        /// </summary>
        public void CheckForDuplicates()
        {
            if (!initialized)
            {
                return;
            }

            foreach (var duplicates in Mappings.SelectMany(i => i.Mappings).GroupBy(i => i.ButtonName).ToList())
            {
                bool isDup = false;
                if (duplicates.Count() > 1)
                {
                    var dupCat = duplicates.Select(i => i.DupCat());
                    if (dupCat.All(i => i == "full"))
                    {
                        isDup = true;
                    }
                    else if (dupCat.All(i => i != "full"))
                    {
                        isDup = false;
                    }
                    else
                    {
                        isDup = true;
                    }
                }

                // Every entry in the group is assigned, so flags set by an earlier pass are
                // cleared when the conflict is gone.
                foreach (MapperAssitantRoleModel dup in duplicates)
                {
                    dup.IsDuplicate = isDup;
                }
            }
        }

        /// <summary>
        /// The timer is stopped first so no tick calls UpdateUI on entries that are disposed below.
        /// </summary>
        public void Dispose()
        {
            Timer.Stop();
            Settings.AssistantAutoNext = AutoNext;
            ControllerSourceMapping.ControllerState.OnButtonStateChanged -= ControllerState_OnButtonStateChanged;
            ControllerSourceMapping.ControllerState.OnPOVStateChanged -= ControllerState_OnPOVStateChanged;

            foreach (var item in Mappings.SelectMany(i => i.Mappings))
            {
                item.Dispose();
            }

            foreach (var item in AxisMappings.SelectMany(i => i.Mappings))
            {
                item.Dispose();
            }
        }

        /// <summary>
        /// All five controller lists are cleared before being rebuilt, so the controller keeps only
        /// what the model rows hold. An axis with no combination becomes a plain AxisMap. Other
        /// axes join one InputAxisCombinationsMap per role and mode: two axes of role "Throttle" in
        /// Max mode end up as two children of a single group.
        /// </summary>
        internal void ApplyMapping()
        {
            ControllerSourceMapping.ControllerMapping.Buttons.Clear();
            ControllerSourceMapping.ControllerMapping.POVDirections.Clear();
            ControllerSourceMapping.ControllerMapping.AxisToButtons.Clear();
            ControllerSourceMapping.ControllerMapping.Axis.Clear();
            ControllerSourceMapping.ControllerMapping.AxisCombinations.Clear();

            foreach (AxisMappingModelList axisMappingGroup in AxisMappings)
            {
                foreach (AxisMappingModel axisMapping in axisMappingGroup.Mappings)
                {
                    CombinationMode combiation = axisMappingGroup.GetCombination(axisMapping);
                    if (combiation == CombinationMode.NoCombination)
                    {
                        ControllerSourceMapping.ControllerMapping.Axis.Add(ToAxisMap(axisMappingGroup, axisMapping));
                    }
                    else
                    {
                        // FindOrAdd reuses the group already created for this role and mode by an
                        // earlier axis, so each role and mode pair gets only one group.
                        ControllerSourceMapping.ControllerMapping.AxisCombinations.FindOrAdd(
                            i => i.TargetRole == axisMappingGroup.RoleName && i.CombinationMode == combiation,
                            () => new InputAxisCombinationsMap
                            {
                                TargetRole = axisMappingGroup.RoleName,
                                CombinationMode = combiation
                            }).ChildAxis.Add(ToGroupedAxisMap(axisMappingGroup, axisMapping));
                    }
                }
            }

            // Only mapped entries are written. Entries with IsFNKey set sort first by their FNRole
            // number and all others use the key 999, so an FN2 entry precedes any ordinary one.
            // Within that, buttons come before POVs, then entries are ordered by button id, POV
            // id, direction and axis name.
            foreach (MapperAssitantRoleModel map in Mappings.SelectMany(i => i.Mappings)
                .Where(i => i.IsMapped)
                .OrderBy(i => i.IsFNKey ? (int)i.FNRole : 999)
                .ThenBy(i => i.IsPOV ? 1 : 0)
                .ThenBy(i => i.ButtonId)
                .ThenBy(i => i.POVId)
                .ThenBy(i => i.POVDirection)
                .ThenBy(i => (int)i.AxisName))
            {
                // Each entry goes to exactly one list, chosen by its MappingMode. An entry with
                // any other mode is skipped.
                if (map.MappingMode == MappingMode.Button)
                {
                    ControllerSourceMapping.ControllerMapping.Buttons.Add(new ButtonMap
                    {
                        ButtonId = map.ButtonId,
                        TargetRole = map.Role,
                        FNCombo = map.FNCombo,
                        FNRole = map.FNRole,
                        PressType = map.PressType,
                        HoldDuration = (int)map.HoldDuration
                    });
                }
                else if (map.MappingMode == MappingMode.POV)
                {
                    ControllerSourceMapping.ControllerMapping.POVDirections.Add(new POVDirectionMap
                    {
                        PovId = map.POVId,
                        TargetRole = map.Role,
                        POVDirection = map.POVDirection,
                        FNCombo = map.FNCombo,
                        FNRole = map.FNRole,
                        PressType = map.PressType,
                        HoldDuration = (int)map.HoldDuration
                    });
                }
                else if (map.MappingMode == MappingMode.Axis)
                {
                    ControllerSourceMapping.ControllerMapping.AxisToButtons.Add(new AxisToButtonInputMap
                    {
                        TargetRole = map.Role,
                        AxisName = map.AxisName,
                        Threshold = map.AxisTriggerLevel,
                        Direction = map.Movement,
                        FNCombo = map.FNCombo,
                        FNRole = map.FNRole,
                        PressType = map.PressType,
                        HoldDuration = (int)map.HoldDuration
                    });
                }
            }
        }

        private static AxisMap ToAxisMap(AxisMappingModelList axisMappingGroup, AxisMappingModel axisMapping)
        {
            AxisMap result = new AxisMap();
            FillAxis(axisMappingGroup, axisMapping, result);
            return result;
        }

        /// <summary>
        /// Same fields as a plain axis map, plus the entry's weight inside its combination group.
        /// </summary>
        private static GroupedAxisMap ToGroupedAxisMap(AxisMappingModelList axisMappingGroup, AxisMappingModel axisMapping)
        {
            GroupedAxisMap result = new GroupedAxisMap();
            FillAxis(axisMappingGroup, axisMapping, result);
            result.Weight = axisMapping.Weight;

            return result;
        }

        /// <summary>
        /// The target role comes from the group row, not from the entry, so every axis in a row is
        /// saved under that row's RoleName.
        /// </summary>
        private static void FillAxis(AxisMappingModelList axisMappingGroup, AxisMappingModel axisMapping, AxisMap res)
        {
            res.AxisName = axisMapping.SourceAxis;
            res.Direction = axisMapping.Movement;
            res.TargetRole = axisMappingGroup.RoleName;
            res.MinValue = axisMapping.MinValue;
            res.MaxValue = axisMapping.MaxValue;
            res.UseSplineFilter = axisMapping.UseSplineFilter;
            res.SplineFilter = axisMapping.SplineFilter.JsonClone();
        }

        /// <summary>
        /// Every FN combo used by a mapped entry must be defined as an FNRole by some mapped entry.
        /// For example, an entry using FN2 with no mapped FN2 input shows the message and returns
        /// false. The sorting does not affect the result.
        /// </summary>
        internal bool IsValid()
        {
            List<FNKey> usedFnKeys = Mappings
                .SelectMany(i => i.Mappings).Where(i => i.IsMapped).Select(i => i.FNCombo)
                .Where(i => i != FNKey.None)
                .Select(i => i)
                .ToList().OrderBy(i => i).ToList();

            List<FNKey> definedFnKeys = Mappings.SelectMany(i => i.Mappings).Where(i => i.IsMapped).Select(i => i.FNRole)
                .Where(i => i != FNKey.None)
                .Select(i => i)
                .ToList().OrderBy(i => i).ToList();

            if (usedFnKeys.Any(i => !definedFnKeys.Contains(i)))
            {
                MessageBox.Show("Invalid mapping : please configure FN mapping input or remove any usage of special FN Key.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds the next FN row right after the highest existing one. With FN1 to FN3 at the front,
        /// the maximum zero-based index is 2, so FN4 is inserted at index 3.
        /// </summary>
        internal void AddFnButton()
        {
            // Max throws on an empty sequence, so this needs at least one FN row, and the
            // constructor always creates at least one.
            int maxFnMapping = Mappings.Where(i => i.FNRole != FNKey.None).Max(i => (int)i.FNRole - 1);
            Mappings.Insert(maxFnMapping + 1, GetFnMapping(maxFnMapping + 1));
        }
    }
}
