/*
 * Acts as a templated header for one LED container in a list. It wires the named parts of its
 * control template to selection, copy, duplicate, reset, delete, description editing and
 * expand/collapse actions. Most actions go through LedsContainerBase.Parent, so they reach the
 * sibling containers in Parent.LedContainers as well as this one. A shift left-click toggles this
 * container's selection, while a left release without shift clears every sibling's selection. The
 * description is a label and text box pair whose visibility is swapped on double-click and swapped
 * back on focus loss or Return.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.IconPacks;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.Styles;
using WelraLix;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI
{
    public class LedListHeaderEx : Control
    {

        /// <summary>
        /// Registered in the static constructor with default metadata, so it starts null and has no
        /// change callback; the null-conditional calls below depend on that.
        /// </summary>
        public static readonly DependencyProperty LedsContainerBaseProperty;
        private Border contextBorder;
        private StackPanel lblDescription;
        private LedsPreviewEx ledsPreview;
        private TextBox txtDescription;

        static LedListHeaderEx()
        {
            LedsContainerBaseProperty = DependencyProperty.Register("LedsContainerBase",
                typeof(LedsContainerBase), typeof(LedListHeaderEx), new PropertyMetadata());
            // Points the default style key at this type, so the theme style for LedListHeaderEx
            // supplies the template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LedListHeaderEx),
                new FrameworkPropertyMetadata(typeof(LedListHeaderEx)));
        }


        public LedListHeaderEx()
        {
        }


        public LedsContainerBase LedsContainerBase
        {
            get => (LedsContainerBase)GetValue(LedsContainerBaseProperty);
            set => SetValue(LedsContainerBaseProperty, value);
        }

        /// <summary>
        /// Each part is cast with as and then used directly, so the template must provide every
        /// named part with the expected type. The icon and menu item names are used exactly as they
        /// appear in the template. No handler is attached until this runs.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            contextBorder = GetTemplateChild("contextBorder") as Border;
            lblDescription = GetTemplateChild("lblDescription") as StackPanel;
            txtDescription = GetTemplateChild("txtDescription") as TextBox;
            ledsPreview = GetTemplateChild("ledsPreview") as LedsPreviewEx;

            contextBorder.PreviewMouseDown += Border_PreviewMouseDown;
            contextBorder.PreviewMouseUp += Border_PreviewMouseUp;

            (GetTemplateChild("deleteEffectIcon_PreviewMouseDown") as PackIconMaterial).PreviewMouseDown +=
                deleteEffectIcon_PreviewMouseDown;
            (GetTemplateChild("duplicateEffectIcon_PreviewMouseDown") as PackIconMaterial).PreviewMouseDown +=
                duplicateEffectIcon_PreviewMouseDown;
            (GetTemplateChild("copyEffectIcon_PreviewMouseDown") as PackIconMaterial).PreviewMouseDown +=
                copyEffectIcon_PreviewMouseDown;
            (GetTemplateChild("resetEffectIcon_PreviewMouseDown") as PackIconMaterial).PreviewMouseDown +=
                resetEffectIcon_PreviewMouseDown;

            ledsPreview.PreviewMouseDown += LedsPreview_MouseDown;

            txtDescription.LostFocus += TextBox_LostFocus;
            txtDescription.KeyDown += TxtDescription_KeyDown;
            lblDescription.PreviewMouseDown += Label_PreviewMouseDown;

            (GetTemplateChild("miDeployAll") as MenuItem).Click += miDeployAll;
            (GetTemplateChild("miCloseAll") as MenuItem).Click += miCloseAll;
            (GetTemplateChild("miSelectAll") as MenuItem).Click += miSelectAll;
            (GetTemplateChild("miReverseSelection") as MenuItem).Click += miReverseSelection;
            (GetTemplateChild("miDeleteSelection") as MenuItem).Click += miDeleteSelection;
        }

        /// <summary>
        /// Marks every left press as handled, with or without shift. With shift held, it also flips
        /// this container's IsSelected.
        /// </summary>
        private void Border_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    LedsContainerBase.IsSelected = !LedsContainerBase.IsSelected;
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// A plain left release clears IsSelected on all siblings, this container included. ToList
        /// takes a snapshot, so the setters do not run while the live collection is being
        /// enumerated.
        /// </summary>
        private void Border_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && !Keyboard.IsKeyDown(Key.LeftShift) &&
                !Keyboard.IsKeyDown(Key.RightShift))
            {
                LedsContainerBase?.Parent.LedContainers.ToList().ForEach(i => { i.IsSelected = false; });
                e.Handled = true;
            }
        }


        /// <summary>
        /// Passes the DataContext, cast to LedsContainerBase, to the parent's CopyLeds; the cast
        /// yields null when the DataContext is another type.
        /// </summary>
        private void copyEffectIcon_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            LedsContainerBase?.Parent.CopyLeds(this.DataContext as LedsContainerBase);
            e.Handled = true;
        }

        /// <summary>
        /// Removes this container from its parent's list only when the confirmation box returns OK;
        /// Cancel leaves the list unchanged.
        /// </summary>
        private async void deleteEffectIcon_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (await SHMessageBox.Show(SLoc.GetValue("ShakeItSettings_DeleteEffectMessage"),
                    SLoc.GetValue("ShakeItSettings_DeleteEffectTitle"), MessageBoxButton.OKCancel,
                    MessageBoxImage.Question) == System.Windows.Forms.DialogResult.OK)
            {
                LedsContainerBase?.Parent.LedContainers.Remove(LedsContainerBase);
            }

            e.Handled = true;
        }


        private void duplicateEffectIcon_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            LedsContainerBase?.Parent.CloneLeds(this.DataContext as LedsContainerBase);
            e.Handled = true;
        }

        /// <summary>
        /// A double-click hides the label and shows the text box with focus. Every press is marked
        /// as handled, single or double.
        /// </summary>
        private void Label_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                txtDescription.Visibility = Visibility.Visible;
                lblDescription.Visibility = Visibility.Collapsed;
                txtDescription.Focus();
            }

            e.Handled = true;
        }

        private void Label_PreviewMouseDown_1(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }


        /// <summary>
        /// Leaves the event unhandled, so the press keeps routing after ShowPosition.
        /// </summary>
        private void LedsPreview_MouseDown(object sender, MouseButtonEventArgs e)
        {
            LedsContainerBase?.ShowPosition();
        }


        /// <summary>
        /// Collapses through the DataContext viewed as IContainerChilds, not through
        /// LedsContainerBase.
        /// </summary>
        private void miCloseAll(object sender, RoutedEventArgs e)
        {
            this.GetDataContext<IContainerChilds>().Collapse();
        }

        /// <summary>
        /// The selected containers are copied with ToList first, so removing them does not change
        /// the sequence being enumerated. With nothing selected, the list is unchanged.
        /// </summary>
        private void miDeleteSelection(object sender, RoutedEventArgs e)
        {
            if (LedsContainerBase == null)
            {
                return;
            }

            LedsContainerBase.Parent.LedContainers.Where(i => i.IsSelected).ToList()
                .ForEach(i => { LedsContainerBase?.Parent.LedContainers.Remove(i); });
        }

        private void miDeployAll(object sender, RoutedEventArgs e)
        {
            this.GetDataContext<IContainerChilds>().Expand();
        }

        /// <summary>
        /// Flips every sibling's IsSelected. With A selected and B not, the result is A not
        /// selected and B selected.
        /// </summary>
        private void miReverseSelection(object sender, RoutedEventArgs e)
        {
            if (LedsContainerBase == null)
            {
                return;
            }

            LedsContainerBase.Parent.LedContainers.ToList().ForEach(i => { i.IsSelected = !i.IsSelected; });
        }

        private void miSelectAll(object sender, RoutedEventArgs e)
        {
            if (LedsContainerBase == null)
            {
                return;
            }

            LedsContainerBase.Parent.LedContainers.ToList().ForEach(i => { i.IsSelected = true; });
        }


        private void resetEffectIcon_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            LedsContainerBase?.Parent.ResetLeds(this.DataContext as LedsContainerBase);
            e.Handled = true;
        }


        /// <summary>
        /// Focus loss and Return in TxtDescription_KeyDown both restore the label view; other keys
        /// leave the text box open.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            txtDescription.Visibility = Visibility.Collapsed;
            lblDescription.Visibility = Visibility.Visible;
        }

        private void TxtDescription_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txtDescription.Visibility = Visibility.Collapsed;
                lblDescription.Visibility = Visibility.Visible;
            }
        }
    }
}
