// Example of the ApplicationIntegrator library (README, 002): finds Elysium products in a seeded registry
// and passes commands through the IPC queue from a second process.
// Usage: ApplicationIntegratorExample.exe                       (HOME and MONO_REGISTRY_PATH set to a temporary folder)
//        ApplicationIntegratorExample.exe send <name> <arg>...  (adds one command to the queue served at ipc://<name>/queue)
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using Elysium.ApplicationIntegrator;
using Microsoft.Win32;

namespace Elysium.ApplicationIntegrator.Example
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length > 1 && args[0] == "send")
            {
                // Mono's IPC channel can't be secured: register the client channel first, unsecured.
                ChannelServices.RegisterChannel(new IpcClientChannel(), false);
                IpcRemoteObject.GetRemoteObject(args[1]).AddCommand(args.Skip(2).ToList());
                return 0;
            }
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
            {
                Console.WriteLine("Set HOME and MONO_REGISTRY_PATH to a temporary folder first: the example seeds registry keys.");
                return 1;
            }

            // products in the registry
            string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Elysium");
            // Seed runs before any lookup below, so the registry values and files it writes
            // already exist when the helpers look for installations.
            Seed(root);
            AdtInstallation.Initialize();
            var adt = AdtInstallation.FindAdtInstallation();
            Console.WriteLine("{0} {1} at {2}, Asfalis feature {3}, AsfalisProc: {4}", adt.ProductName,
                adt.ProductVersion.ProductVersionString, adt.Location, adt.IsAsfalisFeatureEnabled ? "on" : "off", adt.AsfalisProcExePath);
            var adc = AdcHelper.GetInstallation();
            // Seed points the controller Location at root/Controller. That folder holds
            // config/DesktopController.ini, whose ScenarioFolder is root/Scenarios.
            Console.WriteLine("ASFALIS Controller at {0}, scenarios in {1}", adc.InstallDir, adc.ScenarioDirectory);
            Console.WriteLine("QFM Studio CADdoctor: {0}", CadDoctorHelper.GetQfmStudioInstallation().CadDoctorExePath);
            var cadDoctor = CadDoctorHelper.GetLatestInstalledCadDoctor();
            Console.WriteLine("CADdoctor {0}: {1}", cadDoctor.ProductVersion.ProductVersionString, cadDoctor.ExecutablePath);
            // Seed installs 2.9.0 and 2.10.1, so the printed version shows how "latest" is
            // ordered: compared as numbers 2.10.1 is newer, compared as strings 2.9.0 sorts last.
            var modelViewer = ModelViewerHelper.GetLatestInstalledModelViewer();
            Console.WriteLine("Model Viewer {0}: {1}", modelViewer.ProductVersion.ProductVersionString, modelViewer.ExecutablePath);
            var diffViewer = ModelViewerHelper.GetLatestInstalledDiffViewer();
            Console.WriteLine("Diff Viewer {0}: {1}", diffViewer.ProductVersion.ProductVersionString, diffViewer.ExecutablePath);

            // the IPC command queue: served here, filled by two other processes
            var queue = new IpcRemoteObject();
            var channel = IpcRemoteObject.CreateServerChannel("ApplicationIntegratorExample");
            ChannelServices.RegisterChannel(channel, false);
            // The queue must be published under "queue" before the senders start, or their
            // AddCommand calls have nothing to connect to.
            RemotingServices.Marshal(queue, "queue");
            string self = typeof(Program).Assembly.Location;
            // The inner quotes keep the target path as one argument. The first sender enqueues
            // ["/Command:Translate", "/TargetPath:/data/a.prt"] and the second ["/Command:Open",
            // "b.CATPart"].
            foreach (var command in new[] { "/Command:Translate \"/TargetPath:/data/a.prt\"", "/Command:Open b.CATPart" })
            {
                using (var sender = Process.Start(self, "send ApplicationIntegratorExample " + command))
                {
                    // Each sender is waited for, up to 30 seconds, before the next one starts, so
                    // the commands arrive in array order. A sender that takes longer is not
                    // stopped, and the loop moves on.
                    sender.WaitForExit(30000);
                }
            }
            List<string> received;
            // Dequeue returns null once the queue is empty, so the loop prints only what arrived
            // before it started, e.g. "dequeued: /Command:Translate | /TargetPath:/data/a.prt".
            while ((received = queue.Dequeue()) != null)
            {
                Console.WriteLine("dequeued: " + string.Join(" | ", received));
            }
            ChannelServices.UnregisterChannel(channel);
            return 0;
        }

        static void Seed(string root)
        {
            // CreateSubKey opens an existing key or creates it, and SetValue overwrites, so
            // seeding again in the same folder gives the same state.
            using (var adt = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Elysium\3DxSuite\SmartLauncher"))
            {
                adt.SetValue("Location", Path.Combine(root, "SmartLauncher"));
                adt.SetValue("ProductName", "ASFALIS EX9.1");
                adt.SetValue("ProductVersion", "9.1.2.300");
            }
            using (var flags = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Elysium\ASFALIS EX9.1\Flags"))
            {
                flags.SetValue("UseAsfalisFeature", "1");
            }

            // WriteAllText does not create folders, so config is created first.
            Directory.CreateDirectory(Path.Combine(root, "Controller", "config"));
            File.WriteAllText(Path.Combine(root, "Controller", "config", "DesktopController.ini"),
                "[Folders]\nScenarioFolder=" + Path.Combine(root, "Scenarios") + "\n");
            using (var controller = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Elysium\ASFALIS_Controller"))
            {
                controller.SetValue("Location", Path.Combine(root, "Controller"));
            }
            using (var qfmStudio = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Elysium\QFM Studio"))
            {
                qfmStudio.SetValue("Location", Path.Combine(root, "QFM Studio"));
            }
            // An uninstall entry for CADdoctor: only InstallLocation and DisplayVersion are set.
            using (var cadDoctor = Registry.LocalMachine.CreateSubKey(
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{84A8D8AD-8B8F-4C7A-B07A-A6BEFF870E22}"))
            {
                cadDoctor.SetValue("InstallLocation", Path.Combine(root, "CADdoctor"));
                cadDoctor.SetValue("DisplayVersion", "6.1.0");
            }

            foreach (var version in new[] { "2.9.0", "2.10.1" })
            {
                string bin = Path.Combine(root, "ModelViewer " + version, "bin");
                // Creating bin/DiffViewer also creates bin, so both empty executables below can be
                // written.
                Directory.CreateDirectory(Path.Combine(bin, "DiffViewer"));
                File.WriteAllText(Path.Combine(bin, "ModelViewer.exe"), "");
                File.WriteAllText(Path.Combine(bin, "DiffViewer", "DiffViewer_x64.exe"), "");
                // Each version gets its own subkey named by the version string, holding that
                // version's ModelViewer.exe path.
                using (var installation = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Elysium\ASFALIS Model Viewer\Installations\" + version))
                {
                    installation.SetValue("ExecutablePath", Path.Combine(bin, "ModelViewer.exe"));
                    installation.SetValue("ProductVersion", version);
                }
            }
        }
    }
}
