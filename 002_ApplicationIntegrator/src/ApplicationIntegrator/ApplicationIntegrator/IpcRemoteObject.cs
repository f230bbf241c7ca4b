/*
 * A lock-guarded command queue shared between processes through .NET Remoting IPC. A server opens
 * a channel with CreateServerChannel. Clients get a proxy to the object at "queue" on that channel
 * through GetRemoteObject and call AddCommand, while the owner polls Dequeue. Commands are string
 * lists handed out in arrival order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace Elysium.ApplicationIntegrator
{
    public class IpcRemoteObject : MarshalByRefObject
    {
        readonly Queue<List<string>> _queue;

        public IpcRemoteObject()
        {
            _queue = new Queue<List<string>>();
        }

        /// <summary>
        /// Returning null gives the object an unlimited lease, so Remoting does not release it
        /// while no client calls it.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Returns null instead of throwing when the queue is empty, so callers can poll in a loop.
        /// </summary>
        public List<string> Dequeue()
        {
            lock (_queue)
            {
                if (_queue.Any())
                {
                    return _queue.Dequeue();
                }
                else
                {
                    return null;
                }
            }
        }

        public void AddCommand(List<string> command)
        {
            lock (_queue)
            {
                _queue.Enqueue(command);
            }
        }

        public static IpcRemoteObject GetRemoteObject(string name)
        {
            // A client channel is registered only when none exists, so repeated calls reuse the
            // same one.
            bool noClientChannel = ChannelServices.RegisteredChannels.All(
                channel => channel.GetType() != typeof(IpcClientChannel));
            if (noClientChannel)
            {
                ChannelServices.RegisterChannel(new IpcClientChannel(), true);
            }

            var uri = String.Format("ipc://{0}/queue", name);

            return Activator.GetObject(typeof(IpcRemoteObject), uri) as IpcRemoteObject;
        }

        public static IpcServerChannel CreateServerChannel(string channelName)
        {
            return new IpcServerChannel(channelName);
        }
    }
}
