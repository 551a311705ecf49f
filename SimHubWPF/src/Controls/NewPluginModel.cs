/*
 * Plain data holder that pairs a plugin name with an enabled flag.
 */
namespace SimHubWPF.Controls
{
    public class NewPluginModel
    {
        public string Name { get; set; }
        public bool Enable { get; set; }
    }
}
