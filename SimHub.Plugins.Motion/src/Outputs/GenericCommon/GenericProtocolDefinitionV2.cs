/*
 * Holds a configurable protocol as eight command lists plus axis resolution, axis format and delay
 * settings. The constructor builds the lists, subscribes to each list's change event and seeds one
 * update, start and stop command. Whenever a list changes, each command in it receives that list's
 * axis-value flag and this definition as owner, HasUpdateCommand is recomputed and
 * OnDefinitionChanged fires. JSON loading clears every list first, and adds a default update
 * command if none was loaded. Deletion never removes the last update command.
 */
using Newtonsoft.Json;
using PropertyChanged;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.SettingsBuilderModule;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon
{
    /// <summary>
    /// The PropertyChanged weaver attribute makes this class implement INotifyPropertyChanged for
    /// its properties.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class GenericProtocolDefinitionV2 : IGenericProtocolDefinition
    {
        public SettingsBuilder SettingsBuilder { get; }

        bool useLegacyDelay;

        /// <summary>
        /// The same engine instance is handed to SettingsBuilder in the constructor.
        /// </summary>
        private NCalcEngineBase nCalcEngine = new NCalcEngineBase();

        bool showAdvancedPhases = false;

        int axisResolution = 8;

        AxisFormat axisFormat = AxisFormat.Binary;

        public GenericProtocolDefinitionV2(bool showWaitForResponse)
        {
            this.SettingsBuilder = new SettingsBuilder(nCalcEngine);
            ShowWaitForResponse = showWaitForResponse;

            // Non-update lists reject axis values and may wait for a response only when the
            // constructor flag allows it; the two update lists accept axis values but never wait.
            StartCommands = new CommandCollection<GenericCommandWithResponse>(this, false, showWaitForResponse);
            UpdateCommands = new CommandCollection<GenericCommand>(this, true, false);
            StopCommands = new CommandCollection<GenericCommandWithResponse>(this, false, showWaitForResponse);

            ConnectedCommands = new CommandCollection<GenericCommandWithResponse>(this, false, showWaitForResponse);
            DisconnectCommands = new CommandCollection<GenericCommandWithResponse>(this, false, showWaitForResponse);

            IdleStartCommands = new CommandCollection<GenericCommandWithResponse>(this, false, showWaitForResponse);
            IdleUpdateCommands = new CommandCollection<GenericCommand>(this, true, false);
            IdleStopCommands = new CommandCollection<GenericCommandWithResponse>(this, false, showWaitForResponse);

            // Subscribing before seeding means each seeded command already gets its owner and axis
            // flag through Commands_CollectionChanged.
            foreach (ICommandCollection item in AllCollections())
            {
                item.CollectionChanged += Commands_CollectionChanged;
            }

            // Seeds one command in each of these lists: the update one gets delay 10, start and
            // stop get delay 1.
            AddCommand(UpdateCommands);
            AddCommand(StartCommands);
            AddCommand(StopCommands);
        }

        /// <summary>
        /// The constructor has already seeded default commands, so clearing here keeps loaded
        /// commands from being appended after those defaults.
        /// </summary>
        [OnDeserializing]
        internal void OnDeserializingMethod(StreamingContext context)
        {
            foreach (ICommandCollection item in AllCollections())
            {
                item.Clear();
            }
        }

        /// <summary>
        /// A saved definition with no update command gets one default update command, keeping the
        /// at-least-one rule that DeleteCommand enforces.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            if (!UpdateCommands.Any())
            {
                AddCommand(UpdateCommands);
            }
        }

        /// <summary>
        /// When the JSON lacks this value it is populated as true, whereas a freshly constructed
        /// definition starts with false.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(true)]
        public bool UseLegacyDelay { get => useLegacyDelay; set => useLegacyDelay = value; }

        /// <summary>
        /// The event fires before HasUpdateCommand is recomputed, so handlers called through this
        /// path alone may still read the previous value.
        /// </summary>
        public void RaiseDefinitionChanged()
        {
            OnDefinitionChanged?.Invoke(this, EventArgs.Empty);

            HasUpdateCommand = UpdateCommands.Any(i => !string.IsNullOrWhiteSpace(i.Command));
        }

        public event EventHandler OnDefinitionChanged;

        /// <summary>
        /// Collects each distinct (target, role) pair found as a CommandParserPartActuatorDefault
        /// among the parsed parts of any list's commands; other parts are skipped.
        /// </summary>
        public List<(MotionTarget Target, ActuatorRole Role)> GetUsedActuators()
        {
            HashSet<(MotionTarget, ActuatorRole)> ret = new HashSet<(MotionTarget, ActuatorRole)>();

            foreach (ICommandCollection item in AllCollections())
            {
                foreach (object parserpar in item.OfType<GenericCommand>().SelectMany(i => i.CommandParserResult))
                {
                    if (parserpar is CommandParserPartActuatorDefault parserPartDefaultActuator)
                    {
                        ret.Add((parserPartDefaultActuator.Target, parserPartDefaultActuator.Role));
                    }
                }
            }

            return ret.Distinct().ToList();
        }

        public bool ShowAdvancedPhases { get => showAdvancedPhases; set => showAdvancedPhases = value; }

        /// <summary>
        /// A new array on each call; its order is the order in which DeleteCommand searches for a
        /// command.
        /// </summary>
        private ICommandCollection[] AllCollections()
        {
            return new ICommandCollection[]
            {
                StartCommands, UpdateCommands, StopCommands,
                ConnectedCommands, DisconnectCommands,
                IdleStartCommands, IdleUpdateCommands, IdleStopCommands
            };
        }

        bool showWaitForResponse = false;

        /// <summary>
        /// Not saved; it is set only by the constructor.
        /// </summary>
        [JsonIgnore]
        public bool ShowWaitForResponse { get => showWaitForResponse; private set => showWaitForResponse = value; }

        /// <summary>
        /// Runs for every add, remove or Clear; on Clear the list is empty, so only the flag and
        /// event update.
        /// </summary>
        private void Commands_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IList list = sender as IList;

            foreach (GenericCommand command in list.OfType<GenericCommand>())
            {
                var collection = sender as ICommandCollection;
                command.SetAcceptAxisValue(collection.AcceptAxisValue);
                command.Owner = this;
            }

            HasUpdateCommand = UpdateCommands.Any(i => !string.IsNullOrWhiteSpace(i.Command));

            RaiseDefinitionChanged();
        }


        /// <summary>
        /// Removes the command from the first list containing it, but leaves UpdateCommands
        /// untouched when it holds one item or fewer.
        /// </summary>
        internal void DeleteCommand(GenericCommand genericCommand)
        {
            foreach (ICommandCollection item in AllCollections())
            {
                if (item.Contains(genericCommand))
                {
                    //Always have at least one update command
                    if (item == UpdateCommands && UpdateCommands.Count <= 1)
                        break;

                    item.Remove(genericCommand);
                    return;
                }
            }
        }

        /// <summary>
        /// The two type checks never both match, since generic class types are not interchangeable.
        /// Lists of other element types return null and get nothing added.
        /// </summary>
        public GenericCommand AddCommand(ICommandCollection collection)
        {
            if (collection is CommandCollection<GenericCommandWithResponse>)
            {
                var command = new GenericCommandWithResponse(false) { CommandDelay = 1 };
                (collection as CommandCollection<GenericCommandWithResponse>).Add(command);
                return command;
            }
            if (collection is CommandCollection<GenericCommand>)
            {
                var command = new GenericCommand(false) { CommandDelay = 10 };
                (collection as CommandCollection<GenericCommand>).Add(command);
                return command;
            }
            return null;
        }

        bool hasUpdateCommand = false;

        /// <summary>
        /// True when any update command has non-blank command text.
        /// </summary>
        [JsonIgnore]
        public bool HasUpdateCommand { get => hasUpdateCommand; private set => hasUpdateCommand = value; }
        public int AxisResolution { get => axisResolution; set => axisResolution = value; }

        [JsonIgnore]
        public string AxisRangeDescription
        {
            // Example with resolution 8: range 0 to 255, center (int)(256 / 2 - 1) = 127, one
            // byte; with 10 bits: 0 to 1023, center 511, two bytes.
            get => $"{AxisResolution} bits range :  0 to {Math.Pow(2, AxisResolution) - 1}" +
                $", Center value :  {(int)(Math.Pow(2, AxisResolution) / 2 - 1)}" +
                $", Binary representation : {(int)Math.Ceiling(AxisResolution / 8f)} bytes";
        }

        public AxisFormat AxisFormat { get => axisFormat; set => axisFormat = value; }

        public CommandCollection<GenericCommandWithResponse> StartCommands { get; }

        public CommandCollection<GenericCommand> UpdateCommands { get; }

        public CommandCollection<GenericCommandWithResponse> StopCommands { get; }

        public CommandCollection<GenericCommandWithResponse> ConnectedCommands { get; }

        public CommandCollection<GenericCommandWithResponse> DisconnectCommands { get; }

        public CommandCollection<GenericCommandWithResponse> IdleStartCommands { get; }

        public CommandCollection<GenericCommand> IdleUpdateCommands { get; }

        public CommandCollection<GenericCommandWithResponse> IdleStopCommands { get; }

        /// <summary>
        /// Returns null with legacy delay or no update commands. Otherwise it uses the smallest
        /// delay among idle update commands when idle has started and advanced phases are shown,
        /// else among update commands, never below 1; delays 10 and 0 give 1.
        /// </summary>
        public int? GetIdealWaitDelay(bool isIdleStarted)
        {
            if(this.UseLegacyDelay)
                return null;
            if (isIdleStarted && ShowAdvancedPhases && IdleUpdateCommands.Count >= 1)
            {
                return Math.Max(1, IdleUpdateCommands.Min(i => i.CommandDelay));
            }
            if (UpdateCommands.Count >= 1)
            {
                return Math.Max(1, UpdateCommands.Min(i => i.CommandDelay));
            }
            return null;
        }
    }


}
