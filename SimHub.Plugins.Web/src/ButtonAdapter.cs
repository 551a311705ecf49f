/*
 * Mirrors one Stream Deck button for a web client. The constructor registers this object with the
 * stream deck plugin under uid and keeps the returned host. The Set and Clear methods serialize
 * JSON messages tagged with uid and send them as text through the shared socket wrapper. Close
 * unregisters the same instance and uid.
 */
#nullable disable

using Newtonsoft.Json;
using SimHub.Plugins.StreamDeckButtons;
using SimHub.Plugins.StreamDeckButtons.Models;

namespace SimHub.Plugins.Web
{
    internal class ButtonAdapter : IStreamDeckButtonHostInterface
	{
		/// <summary>
		/// Host returned at registration; the socket wrapper uses it to forward key presses for
		/// this uid.
		/// </summary>
		public StreamDeckButtonHost Host { get; }
		private readonly StreamDeckWebSocketListenerWrap wrap;
		private readonly StreamDeckButtonInstance buttonInstance;
        private string uid;

        public ButtonAdapter(string uid,StreamDeckWebSocketListenerWrap wrap, StreamDeckButtonInstance buttonInstance)
		{
			this.uid = uid;
			this.wrap = wrap;
			this.buttonInstance = buttonInstance;
			Host = PluginManager.GetInstance().GetPlugin<IStreamDeckPlugin>().RegisterButton(this, buttonInstance, uid, false);
		}

		public void SetImage(byte[] data)
		{
			
			// The PNG bytes are sent inline as a base64 data URI, for example bytes 1,2,3 give
			// Image "data:image/png;base64,AQID".
			wrap.SendString(JsonConvert.SerializeObject(new
			{
				Uid = uid,
				Type = "setimage",
				Image = "data:image/png;base64,"+ System.Convert.ToBase64String(data)
			}));
		}

		protected void SendBytes(byte[] data)
		{
			wrap.SendBytes(data);
		}


		public void ClearImage()
		{
			wrap.SendString(JsonConvert.SerializeObject(new
			{
				Uid = uid,
				Type = "clearimage"
			}));
		}


		public void SetText(string text)
		{
			wrap.SendString(JsonConvert.SerializeObject(new
			{
				Uid = uid,
				Type = "settext",
				Text = text
			}));
		}

		public void Close()
		{
			PluginManager.GetInstance().GetPlugin<IStreamDeckPlugin>().UnRegisterButton(buttonInstance, uid, false);
		}
	}
}
