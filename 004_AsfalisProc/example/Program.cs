// Example for 004 AsfalisProc (README): installs the product record of a folder for AsfalisProc.exe and serves
// the JobScheduler's queue in its place, printing each command line that reaches it; /Command:Exit ends it.
// Run it with HOME and MONO_REGISTRY_PATH pointing into a temporary folder: it writes the registry.
using System;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using Elysium.ApplicationIntegrator;
using Elysium.AsfalisLite.Model;
using Microsoft.Win32;
using Newtonsoft.Json;

class Program
{
    static void Main(string[] args)
    {
        // <root>/bin/AsfalisSettingUtil.exe, <root>/cad/cad.exe, the product record at <root>
        var root = Path.GetFullPath(args[0]);
        var here = AppDomain.CurrentDomain.BaseDirectory;
        foreach (var program in new[] { @"bin/AsfalisSettingUtil.exe", @"cad/cad.exe" })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, program)));
            File.Copy(Path.Combine(here, Path.GetFileName(program)), Path.Combine(root, program), true);
        }
        using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Elysium\3DxSuite\SmartLauncher"))
        {
            key.SetValue("Location", root);
            key.SetValue("ProductName", "ASFALIS EX9.1");
            key.SetValue("ProductMode", "ASFALIS");
            key.SetValue("ProductVersion", "9.1.0");
            key.SetValue("ApplicationUsers", "OnlyCurrentUser");
        }

        // initial preference data (for /InitializePreferenceData): every CAD version opens with the CAD stand-in
        var preference = Preference.Load(Asfalis.Model.AsfalisConfigSetting.ConfigSetting.Deserialize());
        preference.CadConfigurationListList.SelectMany(l => l.ConfigurationList).ToList().ForEach(c => c.ExecutablePath = Path.Combine(root, "cad", "cad.exe"));
        Directory.CreateDirectory(Path.Combine(root, "initial"));
        File.WriteAllText(Path.Combine(root, "initial", Preference.FileName), JsonConvert.SerializeObject(preference, Formatting.Indented));

        var queue = new IpcRemoteObject();
        ChannelServices.RegisterChannel(new IpcServerChannel("ipc server", JobScheduler.IpcChannelName), false);
        RemotingServices.Marshal(queue, "queue");
        Console.WriteLine("JobScheduler queue at {0}, product at {1}", JobScheduler.IpcChannelName, root);
        while (true)
        {
            var commandLine = queue.Dequeue();
            if (commandLine == null)
            {
                Thread.Sleep(200);
                continue;
            }
            Console.WriteLine("JobScheduler <- " + string.Join(" ", commandLine.Skip(1)));
            if (commandLine.Contains("/Command:Exit"))
            {
                return;
            }
        }
    }
}
