// Written for the output plugins: the dialog that tells how to open one of the program's
// web pages from a phone or tablet (the control remapper's and the motion plugin's remote pages); no file
// declared it. Built from its callers: the page name and CurrentTitle.
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.OutputPlugins.EditorControls
{
    /// <summary>
    /// Lists the addresses of the page on each network address of this machine, with the port the
    /// web server recorded (HKCU\Software\SimHub\HttpPort; 8888 until it has run).
    /// </summary>
    public class MobileAccessAssistant : SHDialogContentBase
    {
        private readonly TextBlock header = new TextBlock { FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap };

        public MobileAccessAssistant(string page)
        {
            ShowOk = true;
            Title = "Mobile access";
            var panel = new StackPanel();
            panel.Children.Add(header);
            panel.Children.Add(new TextBlock { Text = "Open one of these addresses on a device of the same network:", TextWrapping = TextWrapping.Wrap });
            foreach (var address in GetAddresses(page))
                panel.Children.Add(new TextBox { Text = address, IsReadOnly = true });
            Content = panel;
        }

        public string CurrentTitle
        {
            get => header.Text;
            set => header.Text = value;
        }

        internal static int GetWebPort()
        {
            using (var key = Registry.CurrentUser.OpenSubKey("Software\\SimHub"))
            {
                return int.TryParse(key?.GetValue("HttpPort") as string, out var port) ? port : 8888;
            }
        }

        internal static IEnumerable<string> GetAddresses(string page)
        {
            var port = GetWebPort();
            var ips = NetworkInterface.GetAllNetworkInterfaces()
                .Where(i => i.OperationalStatus == OperationalStatus.Up && i.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(i => i.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(a => a.Address.ToString())
                .DefaultIfEmpty("127.0.0.1");
            return ips.Select(ip => $"http://{ip}:{port}/{page}").ToList();
        }
    }
}
