/*
 * A settings class holding one boolean flag, OffScreenTransparentBackground, which defaults to
 * false.
 */
using GameReaderCommon;

namespace SimHub.Plugins
{
	public class CBrowserSettings
	{
		public bool OffScreenTransparentBackground
		{
			get;
			set;
		}
	}
}
