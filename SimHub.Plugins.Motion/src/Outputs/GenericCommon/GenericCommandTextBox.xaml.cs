/*
 * A text box control for editing a command's formula text, with a button that opens a freshly
 * built context menu of tokens to insert at the caret. Each menu item wraps an action that either
 * inserts a fixed token (axis, hex byte, counter, setting) or first shows a dialog hosting a part
 * editor and inserts the string form of the part it returns. Insertion goes through InsertText on
 * txtFormula, which respects MaxLength and replaces any selection. The "Open command editor" item
 * instead edits the whole parsed command in a dialog and rewrites Command. The menu's items are
 * cleared when it closes.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors;
using SimHub.Plugins.UI;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon
{
    public partial class GenericCommandTextBox : UserControl
    {
        public GenericCommandTextBox()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The command whose Owner decides which settings items the menu offers; the full editor
        /// reads its Owner and CommandParserResult directly, so it needs this set.
        /// </summary>
        public  GenericCommand GenericCommand
        {
            get => (GenericCommand)GetValue(GenericCommandProperty);
            set => SetValue(GenericCommandProperty, value);
        }

        // Using a DependencyProperty as the backing store for GenericCommand.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty GenericCommandProperty = DependencyProperty
                                                                          .Register(nameof(GenericCommand), typeof(GenericCommand), typeof(GenericCommandTextBox),
                                                                                    new PropertyMetadata(null));

        public string Command
        {
            get => (string)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }
        
        /// <summary>
        /// Binds two-way by default, so when the full editor rewrites Command the new text flows
        /// back to the bound source without the binding asking for Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty
                                                                   .Register(nameof(Command), typeof(string), typeof(GenericCommandTextBox),
                                                                             new FrameworkPropertyMetadata(null,
                                                                                                           FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        
        /// <summary>
        /// When true, the menu adds "Insert Axis value" (Axis 1 to 10) and "Insert actuator value";
        /// false by default.
        /// </summary>
        public bool AcceptAxisValue
        {
            get =>(bool)GetValue(AcceptAxisValueProperty);
            set => SetValue(AcceptAxisValueProperty, value);
        }
        
        public static readonly DependencyProperty AcceptAxisValueProperty = DependencyProperty.Register(nameof(AcceptAxisValue),
                                                                                                        typeof(bool), typeof(GenericCommandTextBox),
                                                                                                        new PropertyMetadata(false));
        /// <summary>
        /// The parent is typed ItemsControl so a MenuItem can serve as parent as well as the
        /// ContextMenu, which is how the submenus are built.
        /// </summary>
        private static void AddMenuItem(ItemsControl cm, string name, Action action)
        {
            var item = new MenuItem { Header = name };
            item.Click += ((s, e) => { action.Invoke(); });
            cm.Items.Add(item);
        }

        /// <summary>
        /// The menu is rebuilt on every button click, so its items are dropped once it closes.
        /// </summary>
        private void Cm_Closed(object sender, RoutedEventArgs e)
        {
            (sender as ContextMenu).Items.Clear();
        }

        /// <summary>
        /// Looks up the enum member named by value.ToString() and checks it for TAttribute; returns
        /// false when no member has that name.
        /// </summary>
        public static bool HasAttribute<TAttribute>(Enum value) where TAttribute : Attribute
        {
            return value.GetType().GetMember(value.ToString()).FirstOrDefault()?.GetCustomAttribute<TAttribute>() != null;
        }
        
        /// <summary>
        /// Builds a new menu on each click, so AcceptAxisValue and the owner's setting list are
        /// read at click time.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu cm = new ContextMenu();
            
            var item = new MenuItem { Header = "Open command editor" };
            item.Click += MenuItemEditor_Click;
            cm.Items.Add(item);
            
            if (AcceptAxisValue)
            {
                var axisItem = new MenuItem { Header = "Insert Axis value" };
                cm.Items.Add(axisItem);

                for (var axisIDx = 1; axisIDx <= 10; axisIDx++)
                {
                    // Copy the counter so each lambda captures its own index; the for variable is
                    // one variable shared across iterations, and without the copy every item would
                    // insert its final value, 11.
                    var iIDx = axisIDx;
                    AddMenuItem(axisItem, $"Axis {axisIDx}", () => { InsertAxis(iIDx); });
                }
            }

            // The == true comparison treats a null anywhere in the chain as false, so with no
            // owner, no settings builder or no properties, neither settings submenu appears.
            if (GenericCommand?.Owner?.SettingsBuilder?.GetProperties(true)?.Any() == true)
            {
                var setItem = new MenuItem { Header = "Insert setting value (string format)" };
                cm.Items.Add(setItem);
                foreach (var s in GenericCommand?.Owner?.SettingsBuilder?.GetProperties(true))
                {
                    // The string submenu inserts a fixed token such as <Settings,Name,0>; the
                    // numeric one below lists the same properties but opens a dialog to configure
                    // the part first.
                    AddMenuItem(setItem, s.Key.TrimStart("Settings.", StringComparison.Ordinal) ?? "", () =>
                    {
                        InsertText(txtFormula, $"<Settings,{s.Key.TrimStart("Settings.", StringComparison.Ordinal)},0>");
                    });
                }

                setItem = new MenuItem { Header = "Insert setting value (numeric format)" };
                cm.Items.Add(setItem);
                foreach (var s in GenericCommand?.Owner?.SettingsBuilder?.GetProperties(true))
                {
                    AddMenuItem(setItem, s.Key.TrimStart("Settings.", StringComparison.Ordinal) ?? "", () =>
                    {
                        InsertSettingNumericValue(s.Key.TrimStart("Settings.", StringComparison.Ordinal));
                    });
                }
            }

            var subItem = new MenuItem { Header = "Insert Hex value" };
            cm.Items.Add(subItem);

            
            // 256 entries, 0x00 to 0xFF; the label shows the character itself only when it is not
            // a control character, so for 10 the label is "0x0A " and clicking inserts "<0x0A>".
            for (int charVal = 0; charVal <= 255; charVal++)
            {
                // Per-iteration copy, for the same reason as iIDx.
                int iVal = charVal;
                AddMenuItem(subItem, $"0x{charVal.ToString("x2").ToUpper()}" + " " + (!char.IsControl((char)charVal) ? ((char)charVal).ToString() : string.Empty),
                            () => { InsertChar(iVal); });
            }
            
            AddMenuItem(cm, "Insert command packets counter (string)",
                        () => { InsertText(txtFormula, "<CommandCounter>"); });
            AddMenuItem(cm, "Insert pose value",
                        () => { InsertPoseValue(); });
            if (AcceptAxisValue)
            {
                AddMenuItem(cm, "Insert actuator value",
                            () => { InsertActuatorValue(); });
            }
            

            (sender as Button).ContextMenu = cm;
            // Places the menu relative to the clicked button before opening it.
            cm.PlacementTarget = sender as Button;
            cm.Closed += Cm_Closed;
            cm.IsOpen = true;
        }


        /// <summary>
        /// Converts each parsed part to an editor model for the dialog; on OK the text is rebuilt
        /// by joining each edited part's AsString with no separator, while Cancel leaves Command
        /// unchanged.
        /// </summary>
        private async void MenuItemEditor_Click(object sender, RoutedEventArgs e)
        {
            CommandEditorDialog dialog = new CommandEditorDialog();
            dialog.GenericProtocolDefinition = GenericCommand.Owner;
            dialog.Commands = new(GenericCommand.CommandParserResult.Select(i => i.ToEditorModel()));
            var result = await dialog.ShowDialogWindowAsync(this, DialogOptions.None);
            
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                Command = string.Join("", dialog.Commands.Select(i => i.ToCommandParserPart().AsString()));
            }
        }

        /// <summary>
        /// Shows a setting-part editor prefilled with settingName and the command's owner; only on
        /// OK is the configured part's string form inserted.
        /// </summary>
        private async void InsertSettingNumericValue(string settingName)
        {
            SHDialogContentBase dialog = new SHDialogContentBase { ShowCancel = true, ShowOk = true };
            dialog.Content = new CommandParserPartSetting2EditorUI
            {
                EditorModel = new CommandParserPartSetting2EditorModel()
                {
                    SettingName = settingName,
                    Owner = GenericCommand?.Owner
                }
            };            var result = await dialog.ShowDialogWindowAsync(this, DialogOptions.None);

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                var editorModel = dialog.Content as CommandParserPartSetting2EditorUI;
                
                var cmdPart = editorModel.EditorModel.ToCommandParserPart();
                InsertText(txtFormula, cmdPart.AsString());
            }
        }
        
        /// <summary>
        /// Same dialog pattern for a pose axis part, starting from a blank V2 editor model with no
        /// owner.
        /// </summary>
        private async void InsertPoseValue()
        {
            SHDialogContentBase dialog = new SHDialogContentBase { ShowCancel = true, ShowOk = true };
            dialog.Content = new CommandParserPartPoseAxisEditorUI
            {
                EditorModel = new CommandParserPartPoseAxisV2EditorModel()
            };
            var result = await dialog.ShowDialogWindowAsync(this, DialogOptions.None);

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                var editorModel = dialog.Content as CommandParserPartPoseAxisEditorUI;

                var cmdPart = editorModel.EditorModel.ToCommandParserPart();
                InsertText(txtFormula, cmdPart.AsString());
            }        }

        /// <summary>
        /// Same dialog pattern for an actuator position part, given the command's owner.
        /// </summary>
        private async void InsertActuatorValue()
        {
            SHDialogContentBase dialog = new SHDialogContentBase { ShowCancel = true, ShowOk = true };
            dialog.Content = new CommandParserPartActuatorPositionEditorUI
            {
                EditorModel = new CommandParserPartActuatorPositionEditorModel()
                {
                    Owner = GenericCommand?.Owner
                }
            };
            var result = await dialog.ShowDialogWindowAsync(this, DialogOptions.None);

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                var editorModel = dialog.Content as CommandParserPartActuatorPositionEditorUI;
                
                var cmdPart = editorModel.EditorModel.ToCommandParserPart();
                InsertText(txtFormula, cmdPart.AsString());
            }
        }

        private void InsertChar(int charVal)
        {
            // Two upper-case hex digits, so 255 inserts "<0xFF>".
            InsertText(txtFormula, $"<0x{charVal.ToString("x2").ToUpper()}>");
        }

        private void InsertAxis(int axisIDx)
        {
            // For example 3 inserts "<Axis3>".
            InsertText(txtFormula, $"<Axis{axisIDx}>");
        }
        
        /// <summary>
        /// Inserts value at the caret or over the selection, cut to the room MaxLength leaves;
        /// MaxLength 0 means no limit, so the whole value is taken.
        /// </summary>
        public void InsertText(TextBox textBox, string value)
        {
            int freeSpaceAvailable;
            if (textBox.MaxLength > 0)
            {
                // Selected characters will be replaced, so they count as free: MaxLength 10, 8
                // characters with 2 selected gives 4, and "<Axis1>" is cut to "<Axi".
                freeSpaceAvailable = textBox.MaxLength - textBox.Text.Length + textBox.SelectionLength;
            }
            else
            {
                freeSpaceAvailable = value.Length;
            }

            // A full box inserts nothing and leaves caret and focus as they were.
            if (freeSpaceAvailable <= 0)
            {
                return;
            }

            int insertionPoint = textBox.CaretIndex;
            string text;

            if (value.Length > freeSpaceAvailable)
            {
                text = value.Substring(0, freeSpaceAvailable);
            }
            else
            {
                text = value;

            }

            // With a selection the text replaces it, and the caret is placed from SelectionStart.
            if (textBox.SelectionLength > 0)
            {
                insertionPoint = textBox.SelectionStart;
                textBox.SelectedText = text;

            }
            else
            {
                // Without a selection the text is spliced in at the caret by rebuilding Text.
                string newText = textBox.Text.Substring(0, insertionPoint) + text + textBox.Text.Substring(insertionPoint);
                textBox.Text = newText;
            }

            // Caret goes after the inserted text and focus returns to the box, so typing continues
            // where the insertion ended.
            textBox.CaretIndex = insertionPoint + text.Length;
            textBox.Focus();
        }
        
    }
}
