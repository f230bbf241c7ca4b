/*
 * Connects to a CAD connector service over .NET Remoting IPC and forwards file-load requests to
 * it. The constructor registers an IPC client channel when the process has none and builds a proxy
 * whose port name depends on the CAD id. LoadFile goes through that proxy.
 */
using System;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace Elysium.ApplicationIntegrator
{
    public class CadAdapter
    {
        readonly CadConnector.CadConnectorInterface _cadConnector;

        public CadAdapter(string cadId)
        {
            string cadPostfix = null;
            // Only two ids get a suffix. Any other id leaves cadPostfix null, which concatenation
            // treats as empty, so the port name has no suffix.
            if (cadId == "114") cadPostfix = "NX";
            else if (cadId == "117") cadPostfix = "CatiaV5";

            bool noClientChannel = ChannelServices.RegisteredChannels.All(
                channel => channel.GetType() != typeof(IpcClientChannel));
            if (noClientChannel)
            {
                ChannelServices.RegisterChannel(new IpcClientChannel(), true);
            }

            string uri = "ipc://CadConnectorPort" + cadPostfix + "/CadConnectorInterface";

            // Activator.GetObject builds a proxy without contacting the server, so an unreachable
            // connector surfaces only when LoadFile calls it.
            _cadConnector = Activator.GetObject(typeof(CadConnector.CadConnectorInterface), uri)
                as CadConnector.CadConnectorInterface;
        }

        public void LoadFile(string topComponentFilePath)
        {
            if (_cadConnector != null)
            {
                _cadConnector.LoadFile(
                    topComponentFilePath, null, null, false, false, true, false, false);
            }
        }
    }
}
