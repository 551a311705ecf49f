/*
 * Event data holding the GameData handed to PreUpdate subscribers.
 */
using System;
using GameReaderCommon;

namespace SimHub.Plugins
{
	public class PreUpdateEventArgs : EventArgs
	{
		public GameData GameData { get; }

		public PreUpdateEventArgs(GameData gameData)
		{
			GameData = gameData;
		}
	}
}
