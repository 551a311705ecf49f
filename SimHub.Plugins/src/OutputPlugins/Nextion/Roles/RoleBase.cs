/*
 * Supplies a role's settings editor: each read of SettingsControl creates a new editor of the
 * generic type, bound to this role.
 */
using NextionCommon.Mapping;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.Nextion.Roles
{
    public abstract class RoleBase<SettingsType, SettingsEditor> : RoleBase<SettingsType> where SettingsType : new() where SettingsEditor : Control
    {
        public override Control SettingsControl
        {
            get
            {
                // Needs a public parameterless constructor, or this throws.
                SettingsEditor editor = Activator.CreateInstance<SettingsEditor>();
                editor.DataContext = this;
                return editor;
            }
        }
    }
}
