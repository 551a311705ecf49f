/*
 * Opens DirectInput joysticks and keeps a controller mapping's device handle in line with its
 * settings and detected variant. Each AcquireController call moves the mapping one step: with no
 * device it tries, gated by the mapping's debouncer, to open one when the controller is enabled,
 * available and its variant matches the stored one. With a device held, it releases it when the
 * controller is disabled, is a SimHub-driven vJoy, or its variant no longer matches. Other helpers
 * identify the bridge board and vJoy devices by vendor and product ID and map a vJoy HID
 * collection to a vJoy device index.
 */
using System;
using SharpDX.DirectInput;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;
using System.Text.RegularExpressions;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Variants;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Helpers
{
    internal class SharpHelper
    {
        const int VJoyVendorID = 0x1234;
        const int VJoyProductID = 0xbead;

        public static Joystick CreateJoystick(DirectInput directInput, Guid instanceGuid)
        {
            var joystick = new Joystick(directInput, instanceGuid);
            // Non-exclusive background access with no window handle lets the device be read
            // without focus while other applications use it too.
            joystick.SetCooperativeLevel(IntPtr.Zero, CooperativeLevel.NonExclusive | CooperativeLevel.Background);
            joystick.Properties.AxisMode = DeviceAxisMode.Absolute;
            // Axis mode and buffer size are set before Acquire, since DirectInput only accepts
            // these properties on an unacquired device.
            joystick.Properties.BufferSize = 128;
            joystick.Acquire();

            return joystick;
        }

        public static bool IsBridge(Joystick joystick)
        {
            // Matches one fixed vendor/product pair that identifies the bridge controller.
            if (joystick.Properties.VendorId == 0x8888 && joystick.Properties.ProductId == 0x9748)
            {
                return true;
            }
            return false;
        }

        public static bool IsVJoy(Joystick joystick)
        {
            if (joystick.Properties.VendorId == VJoyVendorID && joystick.Properties.ProductId == VJoyProductID)
            {
                return true;
            }
            return false;
        }

        public static int GetVJoyId(Joystick joystick)
        {
            try
            {
                if (joystick.Properties.VendorId == VJoyVendorID && joystick.Properties.ProductId == VJoyProductID)
                {
                    // Takes the two-digit HID collection number from the interface path, e.g.
                    // "&col03#" gives 3; a path without such a segment falls through to -1.
                    Match match = Regex.Match(joystick.Properties.InterfacePath, "&(col\\d\\d)#");
                    if (match.Success && int.TryParse(match.Groups[1].Value.Replace("col", ""), out int result))
                    {

                        var existingVJoyIndices = new System.Collections.Generic.List<int>();

                        try
                        {
                            // Probes vJoy device ids 1 to 15 and keeps those that exist in
                            // ascending order; a failure mid-loop is logged and the ids found so
                            // far are still used.
                            for (int index = 1; index <= 15; index++)
                            {
                                if (new vJoyInterfaceWrap.vJoy().isVJDExists((uint)index))
                                {
                                    existingVJoyIndices.Add(index);
                                }
                            }

                        }
                        catch
                        {
                            Logging.Current.Error("Could not get VJoy indices informations");

                        }

                        // The collection number is a 1-based position among existing vJoy devices:
                        // with ids [1, 4, 7], collection 02 selects index 1 and returns 4; -1 is
                        // passed as the fallback for a position past the list.
                        return existingVJoyIndices.ItemAtIndexOrDefault(result - 1, -1);
                    }
                }
            }
            catch
            {
                Logging.Current.Error("Could not get VJoy indices informations");
            }
            return -1;
        }

        public static bool AcquireController(DirectInput directInput, ControllerSourceMapping controller, VariantHelper providers, System.Action onConnect, int ignoreVJOYID)
        {
            if (controller.ControllerState.Device == null)
            {
                // vJoy devices driven by SimHub itself are not opened as input sources and are
                // reported as unplugged.
                if (controller.ControllerDescription.IsVJoySimHubDriven)
                {
                    SetAsUnplugged(controller);
                    return false;
                }

                if (controller.IsEnabled && controller.ControllerState.Available)
                {
                    // An attempt proceeds only when the debouncer lets this call through;
                    // otherwise the status stays as it was.
                    if (controller.ControllerState.AcquireDebouncer.Debounce())
                    {
                        try
                        {
                            var variantToSearch = GetCurrentVariant(controller, providers);
                            // The variant the providers report for the vendor/product pair must
                            // equal the stored one exactly (case-sensitive here, unlike the check
                            // for a held device); a mismatch leaves the device unopened and marks
                            // the controller unplugged.
                            if (controller.ControllerDescription.Variant != variantToSearch)
                            {
                                SetAsUnplugged(controller);//stop searching for the unmatching device
                                return false;
                            }

                            // Status becomes Acquired and onConnect runs only after the joystick
                            // was created and acquired; an exception leaves Device null and sets
                            // status Error.
                            controller.ControllerState.Device = CreateJoystick(directInput, controller.ControllerDescription.ControllerID);
                            controller.ControllerState.ControllerStatus = ControllerStatus.Acquired;
                            onConnect?.Invoke();

                        }
                        catch (Exception e)
                        {
                            controller.ControllerState.ControllerStatus = ControllerStatus.Error;
                            Logging.Current.Error("Error while acquiring device " + e.ToString());
                        }
                    }
                }
                else
                {
                    // A controller that is disabled or unavailable and has no device is reported
                    // as unplugged.
                    controller.ControllerState.ControllerStatus = ControllerStatus.Unplugged;
                }
            }
            else
            {

                // A device is held: for a SimHub-driven vJoy it is released and the debouncer
                // reset, without changing the status.
                if (controller.ControllerDescription.IsVJoySimHubDriven)
                {
                    controller.ControllerState.AcquireDebouncer.ResetDebounce();
                    controller.ControllerState.Device.Dispose();
                    controller.ControllerState.Device = null;
                    return false;
                }

                // With a device held, this branch runs when the controller has been disabled; the
                // device is disposed and the debouncer reset.
                if (!controller.IsEnabled || controller?.ControllerState?.Device == null)
                {
                    if (controller?.ControllerState?.Device != null)
                    {
                        controller.ControllerState.AcquireDebouncer.ResetDebounce();
                        controller.ControllerState.Device.Dispose();
                        controller.ControllerState.Device = null;
                    }
                }
                else if (controller?.ControllerState?.Device != null)
                {
                    // For an enabled controller the variant is re-checked on every call, ignoring
                    // case; a changed variant releases the device and marks it unplugged.
                    var variantToSearch = GetCurrentVariant(controller, providers);
                    if (controller.ControllerDescription.Variant?.ToLower() != variantToSearch?.ToLower()) //unplug if the current variant is incorrect
                    {
                        controller.ControllerState.Device.Dispose();
                        controller.ControllerState.Device = null;
                        SetAsUnplugged(controller);
                        return false;
                    }
                }
            }

            // True only when a device is held after this call, e.g. right after a successful
            // acquire.
            return controller.ControllerState.Device != null;
        }

        private static string GetCurrentVariant(ControllerSourceMapping controller, VariantHelper providers)
        {
            return providers.GetVariant(controller.ControllerDescription.VendorID, controller.ControllerDescription.ProductId);
        }

        private static void SetAsUnplugged(ControllerSourceMapping controller)
        {
            controller.ControllerState.ControllerStatus = ControllerStatus.Unplugged;
        }

    }
}
