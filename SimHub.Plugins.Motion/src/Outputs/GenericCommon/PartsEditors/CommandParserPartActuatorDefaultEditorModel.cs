/*
 * Edits one actuator output part in the default format, holding a motion target, an actuator role
 * and the owning protocol definition. It converts to and from CommandParserPartActuatorDefault by
 * copying those three values. The constructor builds the list of roles offered for selection. It
 * keeps only roles whose enum member carries CanBeAssigned, then puts None first, primary roles
 * second and the rest last. Because OrderBy is a stable sort, the meta ordering is kept within
 * each group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using PropertyChanged;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors
{
    /// <summary>
    /// The PropertyChanged.Fody weaver implements INotifyPropertyChanged for this class and adds
    /// change notification to its property setters when the project is built.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class CommandParserPartActuatorDefaultEditorModel : ICommandEditorModel
    {
        public IGenericProtocolDefinition Owner { get; set; }

        private ActuatorRole _role;
        public ActuatorRole Role
        {
            get { return _role; }
            set
            {
                if (_role == value)
                    return;
                _role = value;
            }
        }

        private MotionTarget _target;
        public MotionTarget Target
        {
            get { return _target; }
            set
            {
                if (_target == value)
                    return;
                _target = value;
            }
        }

        public CommandParserPartActuatorDefaultEditorModel()
        {
            AvailableRoles = ActuatorRoleMeta.GetOrderedRolesWithDescription().Where(i => HasAttribute<CanBeAssigned>(i.Key)).OrderBy(role => role.Key == ActuatorRole.None ? 0 : (ActuatorOrderingSettings.GetPrimaryRoles().Contains(role.Key) ? 1 : 2)).ToList();
        }

        /// <summary>
        /// Looks up the enum member by the value's name. A value with no single named member, such
        /// as a combined flags value, finds nothing, so the method returns false.
        /// </summary>
        public static bool HasAttribute<TAttribute>(Enum value) where TAttribute : Attribute
        {
            var member = value.GetType().GetMember(value.ToString()).FirstOrDefault();
            return member?.GetCustomAttribute<TAttribute>() != null;
        }

        /// <summary>
        /// Each read creates a new UI control bound to this model.
        /// </summary>
        public Control EditControl => new CommandParserPartActuatorDefaultEditorUI { EditorModel = this };

        public string DisplayName => "Actuator output (Default format)";

        /// <summary>
        /// Joins the target and role names with a single space.
        /// </summary>
        public string Description => $"{Target} {Role}";

        public List<KeyValuePair<ActuatorRole, string>> AvailableRoles { get; }

        /// <summary>
        /// This copies the same three values that ToCommandParserPart writes back, so a round trip
        /// keeps role, target and owner.
        /// </summary>
        public static CommandParserPartActuatorDefaultEditorModel FromCommandParserPartActuatorDefault(CommandParserPartActuatorDefault source)
        {
            return new CommandParserPartActuatorDefaultEditorModel
            {
                Role = source.Role,
                Target = source.Target,
                Owner = source.Owner
            };
        }

        public ICommandParserPart ToCommandParserPart()
        {
            return new CommandParserPartActuatorDefault
            {
                Role = Role,
                Target = Target,
                Owner = Owner
            };
        }
    }
}
