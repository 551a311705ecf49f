/*
 * Sets NoDelay on the socket behind a newly opened WCF channel by reading non-public members
 * through reflection. It returns true only when every lookup succeeds and the flag is set. A
 * missing member, a null value or an exception yields false, and the channel opened so far is
 * still returned through the out parameter.
 */
using System.Reflection;
using System.ServiceModel;

namespace SimHub.SHSerialPortRemote
{
    public static class WcfNagleDisabler
    {
        public static bool TryDisableNagle<T>(ChannelFactory<T> factory, out T channel)
        {
            channel = default;
            try
            {
                // This opens a new channel on the factory and only that channel's socket is
                // changed; it is handed to the caller, who uses and closes it.
                channel = factory.CreateChannel();
                ((ICommunicationObject)channel).Open();

                var dupChannel = (IClientChannel)channel;
                var flags = BindingFlags.Instance | BindingFlags.NonPublic;
                // The duplex property name is tried first, then the plain one; if neither exists,
                // this channel type is left unchanged.
                var innerProp = dupChannel.GetType().GetProperty("InnerDuplexChannel", flags) ??
                                dupChannel.GetType().GetProperty("InnerChannel", flags);
                if (innerProp == null) return false;

                var inner = innerProp.GetValue(dupChannel);
                if (inner == null) return false;

                var socketField = inner.GetType().GetField("socket", flags);
                if (socketField == null) return false;

                var socket = socketField.GetValue(inner) as System.Net.Sockets.Socket;
                if (socket == null) return false;

                socket.NoDelay = true;
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
