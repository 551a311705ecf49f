/*
 * RequestRender raises RenderRequested to every subscribed chart; when Freeze is set, the chart
 * also redraws on its own data changes.
 */
using System;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Render
{
	public class AdvancedChartRenderController
	{
		public bool Freeze { get; set; }

		public event EventHandler RenderRequested;

		public void RequestRender()
		{
			EventHandler renderRequested = this.RenderRequested;
			if (renderRequested != null)
			{
				renderRequested(this, new EventArgs());
			}
		}
	}
}
