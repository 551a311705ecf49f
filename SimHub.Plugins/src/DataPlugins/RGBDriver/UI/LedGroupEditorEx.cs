/*
 * Provides a templated editor for an LED group that lets the user add effects. Once the template
 * is applied, two named buttons open an effect picker that lists the parent profile's container
 * factories. For each factory the user confirms, the profile creates an effect, which is then
 * added to the group's LedContainers.
 */
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Settings;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.UI;
using SimHub.Plugins.UI;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI
{
    public class LedGroupEditorEx : UserControl
    {
        public LedGroupEditorEx()
        {

        }
        static LedGroupEditorEx()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LedGroupEditorEx), new FrameworkPropertyMetadata(typeof(LedGroupEditorEx)));
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            ((Button)GetTemplateChild("add1")).Click += this.AddEffect_Click;
            ((Button)GetTemplateChild("add2")).Click += this.AddEffect_Click;
        }

        private async void AddEffect_Click(object sender, RoutedEventArgs e)
        {
            EffectPicker dialog = new EffectPicker(this.GetDataContext<LedsContainerBase>().ParentProfile.Settings.ContainerFactories);
            dialog.OK += (s, f) =>
            {
                foreach (var factory in f)
                {
                    // The data context is read both as a LedsContainerBase, to reach the profile,
                    // and as an IContainerGroup, which receives the new containers.
                    var container = this.GetDataContext<LedsContainerBase>().ParentProfile.CreateEffect(factory, true);
                    this.GetDataContext<IContainerGroup>().LedContainers.Add(container);
                }
            };

            await dialog.ShowDialogWindowAsync(this, DialogOptions.None);
        }
    }
}
