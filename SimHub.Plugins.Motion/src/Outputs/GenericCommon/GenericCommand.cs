/*
 * GenericCommand turns a text command template into a list of typed parts and then into bytes.
 * Whenever Command changes or SetAcceptAxisValue runs, OnCommandChanged sends the text through
 * ParseCommand. ParseCommand uses one alternation regex (from UpdateRegEx) to find "<...>" tokens
 * and PartFactory to map each token to a part; the text between tokens becomes string parts. The
 * new list replaces CommandParserResult, each part gets the current Owner, and the owner is told
 * the definition changed. GetBytes then concatenates each part's bytes in order, so the regex must
 * exist before the first parse, which the constructor ensures.
 */
using Newtonsoft.Json;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon
{
    public class GenericCommand : INotifyPropertyChanged
    {
        /// <summary>
        /// AcceptAxisValue is set before UpdateRegEx because the pattern depends on it, and the
        /// regex must exist before Command is first assigned, since ParseCommand calls
        /// AnalyzerRegEx.Matches directly.
        /// </summary>
        public GenericCommand(bool acceptAxisValue)
        {
            AcceptAxisValue = acceptAxisValue;
            UpdateRegEx();
        }

        /// <summary>
        /// Builds a single "(a|b|...)" pattern; the axis, pose and actuator tokens are recognised
        /// only when AcceptAxisValue is true, so otherwise such text stays plain string content.
        /// </summary>
        private void UpdateRegEx()
        {
            var expressions = new List<string>();
            if (AcceptAxisValue)
            {
                expressions.Add(@"<Left>");
                expressions.Add(@"<Right>");
                expressions.Add(@"<Axis[1-9][1-9]*[ab]*>");
                // The comma form accepts only the literal format word "string" plus two
                // optional-sign integers, e.g. "<Axis1,string,-100,100>"; "<Axis1>" fails on the
                // comma and uses the previous alternative.
                expressions.Add(@"<Axis[1-9][1-9]*[ab]*,(string),-?[0-9]*,-?[0-9]*>");
                expressions.Add(@"<Actuator,[^>,]+>");
                expressions.Add(@"<ActuatorPosition:[^>]+>");
                expressions.Add(@"<PoseAxis:[^>]+>");
                expressions.Add(@"<Pose:[^>]+>");
            }
            // Decimal byte token of one to three digits ("<7>", "<255>"); "<1000>" does not match.
            // The next pattern allows one or two hex digits ("<0xA>", "<0x1F>").
            expressions.Add(@"<[0-9][0-9]?[0-9]?>");
            expressions.Add(@"<0x[0-9A-Fa-f]?[0-9A-Fa-f]>");
            expressions.Add(@"<CommandCounter>");
            expressions.Add(@"<Setting,[^>,]+,[^>,]+>");
            expressions.Add(@"<Setting:[^>]+>");
            AnalyzerRegEx = new Regex(@"(" + string.Join("|", expressions) + ")", RegexOptions.CultureInvariant);
        }

        string command;
        public string Command
        {
            get
            { return command; }
            set
            {
                // Equal values return early, so reparsing and the owner's change notification
                // happen only on a real change; the parse runs before PropertyChanged so listeners
                // already see the new CommandParserResult.
                if (string.Equals(command, value))
                    return;
                command = value;
                OnCommandChanged();
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Command)));
            }
        }

        int commandDelay = 10;
        public int CommandDelay
        {
            get
            { return commandDelay; }
            set
            {
                if (commandDelay == value)
                    return;
                commandDelay = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CommandDelay)));
            }
        }

        [JsonIgnore]
        ObservableCollection<ICommandParserPart> commandParserResult = new ObservableCollection<ICommandParserPart>();
        [JsonIgnore]
        public ObservableCollection<ICommandParserPart> CommandParserResult
        {
            get
            { return commandParserResult; }
            private set
            {
                if (Equals(commandParserResult, value))
                    return;
                commandParserResult = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CommandParserResult)));
            }
        }

        /// <summary>
        /// Flag, regex and reparse run in this order so the command is re-read with the new token
        /// set; this reparses even when the value is unchanged.
        /// </summary>
        internal void SetAcceptAxisValue(bool value)
        {
            AcceptAxisValue = value;
            UpdateRegEx();
            OnCommandChanged();
        }

        [JsonIgnore]
        bool acceptAxisValue;
        [JsonIgnore]
        public bool AcceptAxisValue
        {
            get
            { return acceptAxisValue; }
            private set
            {
                if (acceptAxisValue == value)
                    return;
                acceptAxisValue = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AcceptAxisValue)));
            }
        }

        [JsonIgnore]
        Regex analyzerRegEx;
        [JsonIgnore]
        private Regex AnalyzerRegEx
        {
            get
            { return analyzerRegEx; }
            set
            {
                if (Equals(analyzerRegEx, value))
                    return;
                analyzerRegEx = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AnalyzerRegEx)));
            }
        }

        IGenericProtocolDefinition owner;
        [JsonIgnore]
        public IGenericProtocolDefinition Owner
        {
            get { return owner; }
            // A new owner is pushed into the existing parts right away, because parts are
            // otherwise given an owner only while parsing.
            internal set
            {
                if (Equals(owner, value))
                    return;
                owner = value;
                OnOwnerChanged();
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Owner)));
            }
        }

        public void OnOwnerChanged()
        {
            foreach (var item in CommandParserResult)
            {
                item.Owner = Owner;
            }
        }

        /// <summary>
        /// A new collection instance is assigned rather than mutating the old one, so the setter's
        /// reference comparison always raises PropertyChanged; a null Owner skips the
        /// definition-changed call.
        /// </summary>
        public void OnCommandChanged()
        {
            CommandParserResult = new ObservableCollection<ICommandParserPart>(ParseCommand(Command));
            Owner?.RaiseDefinitionChanged();
        }

        /// <summary>
        /// Each match is preceded by the gap text since the previous match's end. Example
        /// "A&lt;255&gt;B": the match "&lt;255&gt;" sits at index 1 with length 5, giving the
        /// string "A" and the byte part; after the loop lastIndex is 6 &lt; 7, so "B" is appended.
        /// </summary>
        protected List<ICommandParserPart> ParseCommand(string command)
        {
            // A null command is treated as empty, which yields no matches and an empty list.
            command = command ?? "";
            var expressionMatches = AnalyzerRegEx.Matches(command ?? "");
            var commandParserResults = new List<ICommandParserPart>();
            for (int i = 0; i < expressionMatches.Count; i++)
            {
                var lastEndingIndex = 0;
                var endIndex = 0;
                if (i == 0)
                {
                    endIndex = expressionMatches[i].Index;
                }
                else
                {
                    lastEndingIndex = expressionMatches[i - 1].Index + expressionMatches[i - 1].Length;
                    endIndex = expressionMatches[i].Index;
                }

                if (lastEndingIndex < endIndex)
                {
                    // string 
                    commandParserResults.Add(new CommandParserPartString()
                    {
                        InitialString = command.Substring(lastEndingIndex, endIndex - lastEndingIndex)
                    });
                }
                commandParserResults.Add(PartFactory(expressionMatches[i].ToString()));
            }

            // With no matches lastIndex stays 0, so the whole command becomes one string part.
            var lastMatch = expressionMatches.Cast<Match>()?.LastOrDefault();
            var lastIndex = (lastMatch?.Index ?? 0) + (lastMatch?.Length ?? 0);
            if (lastIndex < command.Length)
            {
                commandParserResults.Add(new CommandParserPartString()
                {
                    InitialString = command.Substring(lastIndex)
                });
            }
            // PartFactory can also return string parts for tokens it cannot interpret, so adjacent
            // string parts are merged; i is decremented so the merged part is compared with the
            // next one again. Example: "ab", "<Actuator,Foo>", "c" become one "ab<Actuator,Foo>c"
            // when Foo is no ActuatorRole.
            for (int i = 1; i < commandParserResults.Count; i++)
            {
                if (commandParserResults[i - 1] is CommandParserPartString stringPart1 && commandParserResults[i] is CommandParserPartString stringPart2)
                {
                    stringPart1.InitialString += stringPart2.InitialString;
                    commandParserResults.Remove(stringPart2);
                    i--;
                }
            }
            foreach (var part in commandParserResults)
            {
                part.Owner = Owner;
            }
            return commandParserResults;
        }

        /// <summary>
        /// Bytes follow the order of CommandParserResult; the capacity of 20 is only an initial
        /// size.
        /// </summary>
        internal byte[] GetBytes(ProtcolContext protcolContext)
        {
            List<byte> returnValue = new List<byte>(20);

            foreach (var part in CommandParserResult)
            {
                returnValue.AddRange(part.GetBytes(Owner, protcolContext));
            }
            return returnValue.ToArray();
        }

        /// <summary>
        /// Trim removes every leading and trailing angle bracket. Branch order matters: "Setting:"
        /// is tested before "Setting", and "ActuatorPosition:" before "Actuator", because the
        /// longer prefixes also start with the shorter ones.
        /// </summary>
        private ICommandParserPart PartFactory(string expresssion)
        {
            string initalExpression = expresssion;
            expresssion = expresssion.Trim('<', '>');

            if (expresssion.Contains("CommandCounter"))
            {
                return new CommandParserPartCommandCounter();
            }
            else if (expresssion.StartsWith("Setting:"))
            {
                return CommandParserPartSettingV2.ParsePosePart(expresssion);
            }
            else if (expresssion.StartsWith("Setting"))
            {
                var setting = new CommandParserPartSetting();
                // Legacy form "<Setting,name,format>": the regex guarantees exactly two
                // comma-separated fields after "Setting".
                setting.SettingName = expresssion.Split(',')[1];
                setting.Format = expresssion.Split(',')[2];
                return setting;
            }
            else if (expresssion.StartsWith("ActuatorPosition:", StringComparison.InvariantCultureIgnoreCase))
            {
                return CommandParserPartActuatorPosition.ParseActuatorPositionPart(expresssion);
            }
            else if (expresssion.StartsWith("Actuator") && expresssion.Contains(","))
            {
                var split = expresssion.Split(',');
                string roleToken = split[1];
                var target = MotionTarget.Primary;
                if (split.Length > 2)
                {
                    Enum.TryParse<MotionTarget>(split[2], ignoreCase: true, out target);
                }
                if (Enum.TryParse<ActuatorRole>(roleToken, ignoreCase: true, out var role))
                {
                    return new CommandParserPartActuatorDefault()
                    {
                        Role = role,
                        Target = target
                    };
                }
            }

            // PoseAxis must be tested before the generic "Axis" branch further down, since
            // "PoseAxis:..." contains "Axis".
            if (expresssion.StartsWith("PoseAxis:", StringComparison.InvariantCultureIgnoreCase))
            {
                return CommandParserPartPoseAxisV2.ParsePoseAxisPart(expresssion);
            }
            else if (expresssion.StartsWith("Pose:", StringComparison.InvariantCultureIgnoreCase))
            {
                return CommandParserPartPoseAxis.ParsePosePart(expresssion);
            }
            else if (expresssion.Equals("Left", StringComparison.OrdinalIgnoreCase))
            {
                return new CommandParserPartAxisDefault()
                {
                    AxisSource = 0,
                    WasShortcut = true,
                };
            }
            else if (expresssion.Equals("Right", StringComparison.OrdinalIgnoreCase))
            {
                return new CommandParserPartAxisDefault()
                {
                    AxisSource = 1,
                    WasShortcut = true,
                };
            }
            else if (expresssion.Contains("Axis"))
            {
                // The number after "Axis", with 'a'/'b' removed, is made zero-based: "<Axis2b>"
                // gives AxisSource 1. For "<Axis1,string,0,255>" the result is AxisSource 0,
                // NumberString, Min 0, Max 255.
                if (expresssion.Contains(","))
                {
                    var p = new CommandParserPartAxis();
                    p.AxisSource = int.Parse(expresssion.Split(',').First().Replace("Axis", "").Replace("a", "").Replace("b", "")) - 1;
                    p.AxisFormat = ToFormat(expresssion.Split(',')[1]);
                    p.MinValue = int.Parse(expresssion.Split(',')[2]);
                    p.MaxValue = int.Parse(expresssion.Split(',')[3]);
                    return p;
                }
                else
                {
                    return new CommandParserPartAxisDefault()
                    {
                        AxisSource = int.Parse(expresssion.Replace("Axis", "").Replace("a", "").Replace("b", "")) - 1,
                    };
                }
            }
            else if (expresssion.ToLower().StartsWith("0x", StringComparison.InvariantCultureIgnoreCase))
            {
                var part = new CommandParserPartHexChar()
                {
                    InitialString = initalExpression,
                    CharValue = (byte)Convert.ToUInt32(expresssion, 16),
                    HexFormat = true
                };
                return part;
            }
            else if (short.TryParse(expresssion, out var value))
            {
                var part = new CommandParserPartHexChar()
                {
                    InitialString = initalExpression,
                    CharValue = (byte)value,
                    HexFormat = false
                };
                return part;
            }

            else
            {
                var part = new CommandParserPartString()
                {
                    InitialString = initalExpression,
                };
                return part;
            }
        }

        /// <summary>
        /// Case-sensitive: "string" gives NumberString, "hex" gives HexString, and anything else
        /// gives Binary.
        /// </summary>
        private AxisFormat ToFormat(string v)
        {
            switch (v)
            {
                case "string":
                    return AxisFormat.NumberString;
                case "hex":
                    return AxisFormat.HexString;
                default:
                    return AxisFormat.Binary;
            }
        }

        /// <summary>
        /// The attribute targets the event's backing field, so the subscriber list is not part of
        /// binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) => this.PropertyChanged?.Invoke(this, eventArgs);
        protected void OnPropertyChanged(string propertyName) => OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
    }
}
