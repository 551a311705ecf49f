/*
 * Makes sure each XML hardware settings file has a UDP telemetry node with the expected attribute
 * values, and reports whether every file already has one. Subclasses supply the game folder name,
 * the container path and the accepted node names, and may override the file list and the expected
 * values. ConfigureGame disables every matching node, then rewrites the first one, enables it and
 * saves the file. GetInstallStatus reads the same files and compares attributes against the same
 * UDPNodeValid values, so both methods always agree on what counts as installed. Files that do not
 * exist are skipped by both.
 */
namespace LorvoTro
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Xml;
    using GameReaderCommon;

    public abstract class CodeMastersInstallManagerBase : GameInstallManagerBase
    {
        protected string GameName;

        public abstract string UdpNodesPath();

        public abstract IEnumerable<string> UdpNodesName();

        protected XmlDocument getXml(string filename)
        {
            if (File.Exists(filename))
            {
                var doc = new XmlDocument();
                // The declared encoding "System" is rewritten to UTF-8 before parsing, so the
                // loaded document, and the file written back by saveXml, declare UTF-8.
                doc.LoadXml(File.ReadAllText(filename).Replace("encoding=\"System\"", "encoding=\"UTF-8\""));
                return doc;
            }

            // Null means the file is missing, and every caller skips that path.
            return null;
        }

        protected virtual IEnumerable<string> GetSettingFilePath()
        {
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", GameName, "hardwaresettings\\hardware_settings_config.xml");
        }

        protected void saveXml(XmlDocument doc, string filename)
        {
            doc.Save(filename);
        }

        protected virtual object UDPNodeValid()
        {
            // Each property name becomes an attribute name, and its value is the expected text;
            // GetInstallStatus compares them as exact strings, so the port must match UDPPort's
            // ToString output.
            return new { enabled = "true", extradata = "3", ip = "127.0.0.1", port = UDPPort.ToString(), delay = "1" };
        }

        public Task<bool> ConfigureGame()
        {
            foreach (var filePath in GetSettingFilePath())
            {
                var doc = getXml(filePath);
                if (doc != null)
                {
                    dynamic expected = UDPNodeValid();
                    string udpPath = UdpNodesPath();

                    if (doc.SelectSingleNode(UdpNodesPath()) == null)
                    {
                        var root = doc.SelectSingleNode("/hardware_settings_config");
                        // Only the last path segment is created, directly under the root; for
                        // example, "/hardware_settings_config/udp" adds a "udp" element.
                        string nodeName = udpPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Last();
                        XmldocumentHelper.AddXmlNode(root, nodeName, null);
                    }

                    // Every existing node is disabled first, so only the target ends up enabled.
                    List<XmlNode> nodes = GetUdpNodes(doc);
                    foreach (var node in nodes)
                    {
                        XmldocumentHelper.SetAttribute(node, "enabled", "false");
                    }

                    XmlNode target = nodes.FirstOrDefault();
                    if (target == null)
                    {
                        // With no existing node, a new one is created under the container, named
                        // by the first entry of UdpNodesName.
                        target = XmldocumentHelper.AddXmlNode(doc.SelectSingleNode(UdpNodesPath()), UdpNodesName().First(), expected);
                    }

                    foreach (var property in expected.GetType().GetProperties())
                    {
                        XmldocumentHelper.SetAttribute(target, property.Name, property.GetValue(expected).ToString());
                    }

                    // This is set after the loop, so the target stays enabled even if an
                    // overridden UDPNodeValid gives a different enabled value.
                    XmldocumentHelper.SetAttribute(target, "enabled", "true");
                    saveXml(doc, filePath);
                }
            }

            // Always true; a load or save failure throws instead of returning false.
            return Task.FromResult(true);
        }

        private List<XmlNode> GetUdpNodes(XmlDocument doc)
        {
            var result = new List<XmlNode>();
            foreach (var name in UdpNodesName())
            {
                // Nodes are gathered in UdpNodesName order, so matches for the first name come
                // first and one of them becomes the target in ConfigureGame.
                result.AddRange(doc.SelectNodes(UdpNodesPath() + "/" + name).Cast<XmlNode>());
            }

            return result;
        }

        public GameInstallStatus GetInstallStatus()
        {
            try
            {
                var statuses = new List<GameInstallStatus>();
                foreach (var filePath in GetSettingFilePath())
                {
                    var doc = getXml(filePath);
                    dynamic expected = UDPNodeValid();
                    if (doc != null)
                    {
                        List<XmlNode> nodes = GetUdpNodes(doc);
                        XmlNode validNode = null;
                        foreach (var node in nodes)
                        {
                            bool isValid = true;
                            // A node is valid only if every expected property equals its
                            // attribute; any extra attributes on the node are ignored.
                            foreach (var property in expected.GetType().GetProperties())
                            {
                                if (property.GetValue(expected).ToString() != XmldocumentHelper.GetAttributeValue(node, property.Name))
                                {
                                    isValid = false;
                                }
                            }

                            if (isValid)
                            {
                                validNode = node;
                                break;
                            }
                        }

                        if (validNode == null)
                        {
                            statuses.Add(GameInstallStatus.NotInstalled);
                        }
                        else
                        {
                            statuses.Add(GameInstallStatus.Installed);
                        }
                    }
                }

                // Installed only when every existing file has a valid node; any file without one
                // gives NotInstalled, while no files found or an exception gives Unknown.
                if (statuses.Count > 0)
                {
                    if (statuses.All(i => i == GameInstallStatus.Installed))
                    {
                        return GameInstallStatus.Installed;
                    }

                    return GameInstallStatus.NotInstalled;
                }
            }
            catch (Exception ex)
            {
                SimHub.Logging.Current.Error(ex.ToString());
            }

            return GameInstallStatus.Unknown;
        }
    }
}
