/*
 * Event data for a reported error: the message plus the local time when the arguments were
 * created.
 */
using System;

namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon
{
	public class ErrorEventArgs : EventArgs
	{
		public ErrorEventArgs(string message)
		{
			Message = message;
			Time = DateTime.Now;
			 
		}

		public string Message { get; }
		public DateTime Time { get; }
	}
}
