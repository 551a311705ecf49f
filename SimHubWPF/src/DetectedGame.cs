/*
 * Plain holder that pairs a SupportedGameManager with a running process, its name and an admin
 * flag.
 */
using System.Diagnostics;
using SimHub;
using SimHub.Plugins;

namespace SimHubWPF;

public class DetectedGame
{
    public SupportedGameManager Manager { get; set; }

    public bool ProcessIsAdmin { get; set; }

    public string ProcessName { get; set; }

    public Process Process { get; internal set; }
}
