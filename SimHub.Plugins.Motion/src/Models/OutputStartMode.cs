/*
 * Three start modes, valued by declaration order: Off is 0, Last 1, AlwaysOn 2.
 */
namespace Simhub.Plugins.Motion.Models
{
	public enum OutputStartMode
	{
		Off,
		Last,
		AlwaysOn,
	}
}
