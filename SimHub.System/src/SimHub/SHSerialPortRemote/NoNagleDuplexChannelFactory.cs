/*
 * Duplex channel factory that turns off Nagle's algorithm on the TCP socket under each channel it
 * creates, so small writes go out without waiting to be coalesced. The socket isn't exposed, so
 * after the channel opens the factory walks the channel's private object graph by reflection until
 * it finds a Socket.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Net.Sockets;
using System.Reflection;
using System.Collections.Generic;

namespace SimHub.SHSerialPortRemote
{
    public class NoNagleDuplexChannelFactory<T>
        : DuplexChannelFactory<T>
    {
        public NoNagleDuplexChannelFactory(
            InstanceContext callbackInstance,
            Binding binding,
            EndpointAddress remoteAddress) : base(callbackInstance, binding, remoteAddress)
        {

        }

        public override T CreateChannel(EndpointAddress address, Uri via)
        {
            var channel = base.CreateChannel(address, via);

            if (channel is System.ServiceModel.ICommunicationObject comm)
            {
                // The socket exists only after the channel opens, so the search is deferred to the
                // Opened event.
                comm.Opened += (s, e) => DisableNagle(comm);
            }

            return channel;
        }

        private void DisableNagle(object channel)
        {
            var visited = new HashSet<object>();
            TryDisable(channel, visited);
        }

        /// <summary>
        /// Depth-first search over non-public instance fields, then non-public properties,
        /// recursing into each non-null reference-typed value. The first Socket found gets NoDelay
        /// set and ends the search. The seen set keeps cycles from recursing forever. Returns
        /// false, and changes nothing, if no socket is reachable.
        /// </summary>
        private bool TryDisable(object obj, HashSet<object> seen)
        {
            if (obj == null || !seen.Add(obj))
                return false;

            var type = obj.GetType();

            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                var val = f.GetValue(obj);

                if (val is Socket s)
                {
                    s.NoDelay = true;
                    return true;
                }

                if (val != null && !f.FieldType.IsValueType && TryDisable(val, seen))
                    return true;
            }

            foreach (var p in type.GetProperties(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                var val = p.GetValue(obj);

                if (val is Socket s)
                {
                    s.NoDelay = true;
                    return true;
                }

                if (val != null && !p.PropertyType.IsValueType && TryDisable(val, seen))
                    return true;
            }

            return false;
        }
    }
}
