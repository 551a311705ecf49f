/*
 * Declares an internal class whose only constructor is empty.
 */
using SimHub.Plugins;
using SimHubWPF.Properties;
namespace SimHubWPF
{
	internal class CLI
	{
		public CLI()
		{
		}
	}
}
