/*
 * Rebuilds the device part of a dashboard's context menu so the user can send that dashboard to a
 * display. RefreshMenu first strips every menu item and separator tagged "auto". Then, when a
 * DevicesPlugin is loaded, it appends three sections after the untagged items that remain: saved
 * screen locations (DashMonitorDevice roots), web device slots (WebDashDevice roots), and every
 * other bitmap display device as a USB display. Each section gets a bold, non-clickable title from
 * AddMenuTitle, one entry per device from AddToMenu or a disabled placeholder when there are none,
 * and a last entry that opens the matching NetworkHelpers add dialog. Because every added item
 * carries the "auto" tag, RefreshMenu can run again without duplicating entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Media;
using SimHub.Plugins;
using SimHub.Plugins.Devices;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.DeviceDashWeb;
using SimHub.Plugins.OutputPlugins.GraphicalDash.MonitorDevice;
using TaltaZa;
using WelraLix;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// Build the dynamic dashboard menu
    /// </summary>
    /// <remarks>
    /// Items added by this helper are marked with the "auto" tag so they can be removed on refresh.
    /// </remarks>
    public class DashboardRunMenuHelper
    {
        /// <summary>
        /// Appends one clickable entry per device, in list order; clicking it calls SetDashboard on
        /// that device with the dashboard's Code. The addSecondaryName flag decides whether the
        /// secondary name is appended in parentheses.
        /// </summary>
        private static void AddToMenu(GraphicalDashItem gdi, ContextMenu cm, List<IBitmapDisplayDevice> devices, bool addSecondaryName)
        {
            foreach (var i in devices)
            {
                var menuItem = new MenuItem { Tag = "auto" };
                // The label and icon come from the device's root instance, while the click handler
                // below still targets the listed device i.
                var tmp = i.RootInstance;

                menuItem.Header = tmp.MainDisplayName;
                if (!string.IsNullOrEmpty(tmp.SecondaryDisplayName) && addSecondaryName)
                {
                    // With MainDisplayName "X" and SecondaryDisplayName "Y" the header becomes "X
                    // (Y)"; a null or empty secondary name leaves it as "X".
                    menuItem.Header = menuItem.Header?.ToString() + " (" + tmp.SecondaryDisplayName + ")";
                }
                var img = tmp.Icon;
                if (img != null)
                {
                    var im = new Image { Source = img, Width = 30, Height = 30, Margin = new Thickness(0) };
                    RenderOptions.SetBitmapScalingMode(im, BitmapScalingMode.HighQuality);
                    menuItem.Icon = im;
                }

                // Each foreach iteration has its own i, so every handler keeps the device it was
                // built for.
                menuItem.Click += (s1, e1) =>
                    {
                        i.SetDashboard(gdi.Code);
                    };

                cm.Items.Add(menuItem);
            }
        }

        /// <summary>
        /// Section headings are plain MenuItems with hit testing off, so they cannot be hovered or
        /// clicked, and they carry the "auto" tag so the next refresh removes them too.
        /// </summary>
        private static void AddMenuTitle(ContextMenu menu, string title)
        {
            var result = new MenuItem { Tag = "auto", Header = title };
            result.IsHitTestVisible = false;
            result.FontWeight = FontWeights.Bold;
            result.HorizontalContentAlignment = HorizontalAlignment.Center;
            result.BorderThickness = new Thickness(1);
            result.BorderBrush = new SolidColorBrush(Color.FromArgb(128, 255, 255, 255));
            TextBlock.SetTextAlignment(result, TextAlignment.Center);

            result.Background = new SolidColorBrush(Color.FromArgb(153, 51, 51, 51));
            menu.Items.Add(result);
        }

        /// <summary>
        /// Build the dynamic part of the menu instance
        /// </summary>
        public static void RefreshMenu(object sender, GraphicalDashItem graphicalDashItem, ContextMenu cm)
        {
            // ToList takes a snapshot first, because removing from cm.Items while enumerating it
            // would fail; untagged items supplied by the caller stay in place.
            foreach (var i in cm.Items.OfType<MenuItem>().Where(i => (i.Tag as string) == "auto").ToList())
            {
                cm.Items.Remove(i);
            }
            foreach (var i in cm.Items.OfType<Separator>().Where(i => (i.Tag as string) == "auto").ToList())
            {
                cm.Items.Remove(i);
            }

            // Without a DevicesPlugin nothing is added back, so the menu keeps only its untagged
            // items.
            var plugin = PluginManager.Instance.GetPlugin<DevicesPlugin>();
            if (plugin != null)
            {
                //Local screen
                AddMenuTitle(cm, SLoc.GetValue("GraphicalDashPluginList_DashMenu_ScreenLocationTitle", "Show on saved screen location and auto-start"));

                // A device belongs to this section when its root instance is a DashMonitorDevice;
                // the list is kept so these devices can be excluded from the USB section later.
                var devices = plugin.GetDevices().OfType<IBitmapDisplayDevice>().Where(i => (i as DeviceInstance).RootInstance is DashMonitorDevice).ToList();

                if (devices.Any())
                {
                    AddToMenu(graphicalDashItem, cm, devices, false);
                }
                else
                {
                    var menuItemEmpty = new MenuItem { Tag = "auto", Header = SLoc.GetValue("GraphicalDashPluginList_DashMenu_NoSavedLocationYet", "No Dashboard location saved yet") };
                    menuItemEmpty.IsEnabled = false;
                    menuItemEmpty.IsHitTestVisible = false;
                    cm.Items.Add(menuItemEmpty);
                }

                var menuItem = new MenuItem { Tag = "auto" };
                menuItem.Header = SLoc.GetValue("GraphicalDashPluginList_DashMenu_AddLocation", "Add new saved location ...");
                // The element that raised the menu is passed on as a FrameworkElement, which is
                // null when sender is not one.
                menuItem.Click += async (s1, e1) =>
                    {
                        await NetworkHelpers.AddLocation(sender as FrameworkElement, graphicalDashItem);
                    };
                cm.Items.Add(menuItem);

                //Web
                AddMenuTitle(cm, SLoc.GetValue("GraphicalDashPluginList_DashMenu_WebDeviceSlotTitle", "Show on web device slot (phone, app, browser)"));

                // Web slots are the devices whose root instance is a WebDashDevice.
                var webItems = plugin.GetDevices().OfType<IBitmapDisplayDevice>().Where(i => (i as DeviceInstance).RootInstance is WebDashDevice).ToList();
                if (webItems.Any())
                {
                    AddToMenu(graphicalDashItem, cm, webItems, false);
                }
                else
                {
                    var menuItemEmpty = new MenuItem { Tag = "auto", Header = SLoc.GetValue("GraphicalDashPluginList_DashMenu_NoWebSlotYet", "No slot saved yet") };
                    menuItemEmpty.IsEnabled = false;
                    menuItemEmpty.IsHitTestVisible = false;
                    cm.Items.Add(menuItemEmpty);
                }

                menuItem = new MenuItem { Tag = "auto" };
                menuItem.Header = SLoc.GetValue("GraphicalDashPluginList_DashMenu_AddLocation", "Add new slot ...");
                menuItem.Click += async (s1, e1) =>
                {
                    await NetworkHelpers.AddWebDevice(sender as FrameworkElement, graphicalDashItem);
                };
                cm.Items.Add(menuItem);


                //Usb
                AddMenuTitle(cm, SLoc.GetValue("GraphicalDashPluginList_DashMenu_UsbDeviceTitle", "Show on USB Displays"));

                // Every device not already listed as a saved location or web slot lands here;
                // Except also drops duplicate references from the result.
                var otherDevices = plugin.GetDevices().OfType<IBitmapDisplayDevice>().Except(devices).Except(webItems).ToList();
                if (otherDevices.Any())
                {
                    // Only this section passes true, so only USB entries append their secondary
                    // name.
                    AddToMenu(graphicalDashItem, cm, otherDevices, true);
                }
                else
                {
                    var menuItemEmpty = new MenuItem { Tag = "auto", Header = SLoc.GetValue("GraphicalDashPluginList_DashMenu_NoUsbDisplayYet", "No USB display configured yet") };
                    menuItemEmpty.IsEnabled = false;
                    menuItemEmpty.IsHitTestVisible = false;
                    cm.Items.Add(menuItemEmpty);
                }

                menuItem = new MenuItem { Tag = "auto" };
                menuItem.Header = SLoc.GetValue("GraphicalDashPluginList_DashMenu_AddUSBdisplay", "Add USB display...");
                menuItem.Click += async (s1, e1) =>
                    {
                        await NetworkHelpers.AddDevice(sender as FrameworkElement);
                    };
                cm.Items.Add(menuItem);

                
            }
        }
    }
}
