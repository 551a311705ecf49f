/*
 * A dialog for choosing a single EditorPropertyEntry from a property viewer. The caller can supply
 * its own entry source. Otherwise, the engine's setting builder properties become the entries. The
 * choice is stored in Result, either on a double-click, which also closes the dialog, or when OK
 * takes the viewer's current selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHub.Plugins.UI;
using SimHubWPF.Controls;

namespace SimHub.Plugins.OutputPlugins.Dash.WPFUI
{
    /// <summary>
    /// Interaction logic for SettingsPropertiesPicker.xaml
    /// </summary>
    public partial class SettingsPropertiesPicker : SHDialogContentBase
    {
        public override string Title
        {
            get { return ""; }
        }

        private void PropertyViewer2_ItemDoubleClick(EditorPropertyEntry item)
        {
            Result = item;
            Close();
        }

        public override bool Ok()
        {
            Result = viewer.GetSelectedItem();
            return true;
        }

        public EditorPropertyEntry Result { get; private set; }

        public SettingsPropertiesPicker(NCalcEngineBase engine, Func<IEnumerable<EditorPropertyEntry>> propertySource = null, string title = null)
        {
            InitializeComponent();

            ShowCancel = true;
            ShowOk = true;
            viewer.SetTitle(title ?? "AVAILABLE SETTINGS");
            // Each key/value pair becomes an entry whose name and alias are the key. Its value
            // provider returns the pair's value. The source lambda is stored unevaluated, so the
            // engine's settings are read each time the viewer calls it.
            viewer.PropertySource = propertySource ?? ( () => engine.SettingBuilder.GetProperties().Select(
                        i => new EditorPropertyEntry
                        {
                            Name = i.Key,
                            ShortAlias = i.Key,
                            ValueProvider = () => i.Value,
                        }
                    ));
        }
    }
}
