/*
 * Presents one Simagic wheel screen that can be reached over USB or Air Link. ConnectToScreen
 * tries the USB service first, falls back to Air Link, and keeps whichever connected in
 * activeService. Later calls are delegated to that service, or return a fixed value when nothing
 * is connected. Events from both services are forwarded from construction onward, with log lines
 * tagged by transport.
 */
using System.Drawing;
using SimHub.BitmapDisplay.Core;
using SimHub.BitmapDisplay.Altavia.AirLink;
using SimHub.BitmapDisplay.Altavia.Dash4;

namespace SimHub.BitmapDisplay.Altavia
{
    public sealed class SimagicWheelLCDService : BitmapDisplayServiceBase, IBitmapDisplayService
    {
        private readonly SimagicDash4LCDService usbService = new SimagicDash4LCDService();
        private readonly SimagicAirLinkLCDService airLinkService = new SimagicAirLinkLCDService();
        private IBitmapDisplayService activeService;

        public SimagicWheelLCDService()
        {
            ForwardEvents(usbService, "USB");
            ForwardEvents(airLinkService, "Air Link");
        }

        public ConnectionResult ConnectToScreen(ConnectRequest request)
        {
            // Closes any current connection first, so a reconnect never leaves the previous
            // transport open.
            CloseDisplay();

            Log("Trying Simagic wheel screen over USB");
            ConnectionResult usbResult = usbService.ConnectToScreen(request);
            if (usbResult.Connected)
            {
                activeService = usbService;
                usbResult.ModelName += " (USB)";
                Log("Simagic wheel screen connected over USB");
                return usbResult;
            }

            // Closes the USB service after a failed attempt so any state it holds is released
            // before Air Link is tried.
            usbService.CloseDisplay();

            Log("Simagic wheel USB screen not found, trying Air Link");
            ConnectionResult airLinkResult = airLinkService.ConnectToScreen(request);
            // The Air Link result also lists screens seen over USB, adding only ids it does not
            // already contain.
            foreach (string discoveredId in usbResult.DiscoveredIds)
            {
                if (!airLinkResult.DiscoveredIds.Contains(discoveredId))
                {
                    airLinkResult.DiscoveredIds.Add(discoveredId);
                }
            }

            if (airLinkResult.Connected)
            {
                activeService = airLinkService;
                airLinkResult.ModelName += " (Air Link)";
                Log("Simagic wheel screen connected over Air Link");
            }

            return airLinkResult;
        }

        public bool Draw(DrawRequest drawRequest)
        {
            return activeService?.Draw(drawRequest) ?? false;
        }

        public bool ClearScreen()
        {
            return activeService?.ClearScreen() ?? false;
        }

        /// <summary>
        /// activeService is cleared before closing so later calls fall back to the defaults; with
        /// nothing active, closing counts as successful.
        /// </summary>
        public bool CloseDisplay()
        {
            IBitmapDisplayService service = activeService;
            activeService = null;
            return service?.CloseDisplay() ?? true;
        }

        public bool SetBrightness(int brightness)
        {
            return activeService?.SetBrightness(brightness) ?? false;
        }

        public bool PollTouch()
        {
            return activeService?.PollTouch() ?? false;
        }

        /// <summary>
        /// LED colors are not passed to either transport; the call always reports false.
        /// </summary>
        public bool SendLeds(Color[] colors)
        {
            return false;
        }

        public bool IsOpen()
        {
            return activeService?.IsOpen() ?? false;
        }

        public bool NoPicture()
        {
            return activeService?.NoPicture() ?? true;
        }

        /// <summary>
        /// These subscriptions last for this object's lifetime, so events from either service are
        /// raised whichever one is active.
        /// </summary>
        private void ForwardEvents(IBitmapDisplayService service, string transportName)
        {
            service.LoggingMessage += message => Log("[" + transportName + "] " + message);
            service.TouchPointsChange += points => RaiseTouchPointsChanged(points);
            service.CommandTriggered += command => RaiseCommandTriggered(command);
        }
    }
}
