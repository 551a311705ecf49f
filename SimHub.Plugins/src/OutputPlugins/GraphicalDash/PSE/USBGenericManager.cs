using LanleLio.Interfaces;
using System;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    /// <summary>
    /// Holds one USB driver of type TDriver: opens it on demand (GetDriver) when data is displayed,
    /// hands the data to DisplayCore, and drops the driver when it is lost so that the next
    /// Display looks for the device again.
    /// </summary>
    public abstract class USBGenericManager<TDriver, TData> : IUSBGenericManager<TData>
        where TDriver : class, IUSBDriver
    {
        private readonly object sync = new object();
        private TDriver driver;
        private bool hasLast;
        private TData last;

        /// <summary>
        /// Raised with the driver when GetDriver has just opened it.
        /// </summary>
        public event EventHandler<TDriver> OnConnect;

        /// <summary>
        /// Raised with the driver before each send, so that what it sends can be set on it first.
        /// </summary>
        public event EventHandler<TDriver> OnUpdate;

        public abstract TDriver GetDriver();

        protected abstract bool DisplayCore(TDriver device, TData data, bool force);

        public IUSBDriver GetCurrentDriver() => driver;

        /// <summary>
        /// The driver currently open, or null.
        /// </summary>
        public TDriver Device => driver;

        public bool IsConnected() => driver?.IsConnected == true;

        public void Display(TData data)
        {
            lock (sync)
            {
                last = data;
                hasLast = true;
                Send(data, false);
            }
        }

        /// <summary>
        /// Sends the last data again, forcing it through even when unchanged.
        /// </summary>
        public void DisplayExtra()
        {
            lock (sync)
            {
                if (hasLast) Send(last, true);
            }
        }

        private void Send(TData data, bool force)
        {
            var isNew = false;
            if (driver == null || !driver.IsConnected)
            {
                CloseDriver();
                driver = GetDriver();
                isNew = true;
            }
            if (driver == null) return;
            try
            {
                if (isNew) OnConnect?.Invoke(this, driver);
                OnUpdate?.Invoke(this, driver);
                DisplayCore(driver, data, force || isNew);
            }
            catch (Exception)
            {
                CloseDriver();
            }
        }

        private void CloseDriver()
        {
            driver?.Dispose();
            driver = null;
        }

        public void Close()
        {
            lock (sync)
            {
                CloseDriver();
            }
        }

        public void Dispose() => Close();
    }
}
