// Stand-in for the CAD system running the CadConnector plug-in: publishes CadConnectorInterface at
// ipc://CadConnectorPort<NX|CatiaV5>/CadConnectorInterface and prints each file it is asked to load.
// Usage: CadConnectorServer.exe [NX|CatiaV5]   (runs until Enter is pressed or its input ends)
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace CadConnector
{
    public class CadConnectorServer : MarshalByRefObject, CadConnectorInterface
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void LoadFile(string filePath, string arg1, string arg2, bool flag1, bool flag2, bool flag3, bool flag4, bool flag5)
        {
            Console.WriteLine("LoadFile: " + filePath);
        }

        static void Main(string[] args)
        {
            string cad = args.Length > 0 ? args[0] : "NX";
            var channel = new IpcServerChannel("CadConnectorPort" + cad);
            ChannelServices.RegisterChannel(channel, false);
            RemotingServices.Marshal(new CadConnectorServer(), "CadConnectorInterface", typeof(CadConnectorInterface));
            Console.WriteLine("CadConnector " + cad + " ready");
            Console.ReadLine();
            ChannelServices.UnregisterChannel(channel);
        }
    }
}
