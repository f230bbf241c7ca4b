/*
 * Exercises the ApplicationIntegrator library against a per-test temporary folder and seeded
 * registry keys. It checks four things: finding installed products and their versions, starting
 * AsfalisProc with a target path list, carrying commands through the IPC queue from another
 * process, and loading a file into a running CadConnectorServer through CadAdapter. The
 * constructor registers one unsecured IPC client channel per process and resets AdtInstallation to
 * its default product. Dispose deletes every seeded key and the folder, then resets again, so no
 * test sees another's keys. Programs of the build are started through Start, and disposing the
 * returned KilledProcess ends them.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using Elysium.ApplicationIntegrator;
using Microsoft.Win32;
using Xunit;

namespace Elysium.Tests
{
    // Seeds the test run's own Mono registry (MONO_REGISTRY_PATH, HOME); Mono keeps no Wow6432Node redirection,
    // so keys are seeded at the paths the code reads. Each test removes what it seeds.
    public class ApplicationIntegratorTests : IDisposable
    {
        /// <summary>
        /// The lookup for the latest CAD doctor reads this uninstall key; Dispose removes it by
        /// name because it lies outside the SOFTWARE\Elysium tree.
        /// </summary>
        const string CadDoctorKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{84A8D8AD-8B8F-4C7A-B07A-A6BEFF870E22}";
        /// <summary>
        /// Folder of the test assembly, where Start looks for the build's programs.
        /// </summary>
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder and runs
        /// can't share files.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "ai-" + Guid.NewGuid().ToString("N"));

        public ApplicationIntegratorTests()
        {
            // Mono's IPC channel can't be secured: register the client channel unsecured first, as the programs do.
            // Mono names both IPC channels "unix" by default: name the client so that a server channel can join it.
            if (ChannelServices.RegisteredChannels.All(c => !(c is IpcClientChannel)))
            {
                // The guard above keeps this to one client channel per process, because the
                // registered channel list belongs to the whole AppDomain and outlives each test
                // instance.
                ChannelServices.RegisterChannel(new IpcClientChannel(new Hashtable { { "name", "ipc client" } }, null), false);
            }
            Directory.CreateDirectory(_dir);
            // Resets the product lookup to its default, so an Initialize call with another product
            // in an earlier test has no effect here.
            AdtInstallation.Initialize();
        }

        public void Dispose()
        {
            // The false argument makes a missing key no error, so a test that seeded only some of
            // these keys still cleans up.
            foreach (var key in new[] { @"SOFTWARE\Elysium", @"SOFTWARE\Acme", @"SOFTWARE\Wow6432Node", CadDoctorKey })
            {
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            }
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Elysium", false);
            Directory.Delete(_dir, true);
            // Resetting after the cleanup leaves the default lookup in place for whatever runs
            // next.
            AdtInstallation.Initialize();
        }

        RegistryKey SeedAdt(string keyPath, string productName)
        {
            var key = Registry.LocalMachine.CreateSubKey(keyPath);
            key.SetValue("Location", Path.Combine(_dir, "adt"));
            key.SetValue("ProductName", productName);
            key.SetValue("ProductVersion", "9.1.2.300");
            return key;
        }

        /// <summary>
        /// Creates the parent folders, writes the file (empty by default) and returns its path, so
        /// a seeding call can store the path of a file that really exists in one expression.
        /// </summary>
        static string Write(string path, string text = "")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void FindsElysiumProductsInTheRegistry()
        {
            SeedAdt(@"SOFTWARE\Elysium\3DxSuite\SmartLauncher", "ASFALIS").SetValue("ProductMode", "Full");
            // The flag is "1" for the current user and "0" for the local machine, and the test
            // expects the feature enabled, so the current user's value wins.
            Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Elysium\ASFALIS\Flags").SetValue("UseAsfalisFeature", "1");
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Elysium\ASFALIS\Flags").SetValue("UseAsfalisFeature", "0");
            // ScenarioDirectory is read from the [Folders] section of this ini, found under the
            // Location seeded on the next line.
            Write(Path.Combine(_dir, "adc", "config", "DesktopController.ini"), "[Folders]\nScenarioFolder=/data/scenarios\n");
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Elysium\ASFALIS_Controller").SetValue("Location", Path.Combine(_dir, "adc"));
            // The expected CAD doctor path is this Location joined to a backslash-separated
            // relative path, with no separator conversion under Mono.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Elysium\QFM Studio").SetValue("Location", "/opt/qfm");
            var cadDoctor = Registry.LocalMachine.CreateSubKey(CadDoctorKey);
            cadDoctor.SetValue("InstallLocation", "/opt/caddoctor");
            cadDoctor.SetValue("DisplayVersion", "6.1.0");
            foreach (var version in new[] { "2.10.1", "2.9.5", "2.10.0.7" })
            {
                var installation = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Elysium\ASFALIS Model Viewer\Installations\" + version);
                // The executable must exist: the next test shows that an installation whose
                // ExecutablePath is missing is not reported.
                installation.SetValue("ExecutablePath", Write(Path.Combine(_dir, version, "ModelViewer.exe")));
                installation.SetValue("ProductVersion", version);
                // The expected DiffViewer is the one in the DiffViewer folder beside the Model
                // Viewer chosen as latest.
                Write(Path.Combine(_dir, version, "DiffViewer", "DiffViewer.exe"));
            }

            var adt = AdtInstallation.FindAdtInstallation();
            Assert.Equal(Path.Combine(_dir, "adt"), adt.Location);
            Assert.Equal("Full", adt.ProductMode);
            Assert.Equal("9.1.2", adt.ProductVersion.ProductVersionString);
            Assert.True(adt.IsAsfalisFeatureEnabled);
            Assert.Equal("/data/scenarios", AdcHelper.GetInstallation().ScenarioDirectory);
            Assert.Equal(@"/opt/qfm/CADDoctor\bin.x64\CADdoctor.exe", CadDoctorHelper.GetQfmStudioInstallation().CadDoctorExePath);
            var latestCadDoctor = CadDoctorHelper.GetLatestInstalledCadDoctor();
            Assert.Equal(@"/opt/caddoctor/bin.x64\CADdoctor.exe", latestCadDoctor.ExecutablePath);
            Assert.Equal("6.1.0", latestCadDoctor.ProductVersion.ProductVersionString);
            Assert.Equal(Path.Combine(_dir, "2.10.1", "ModelViewer.exe"), ModelViewerHelper.GetLatestInstalledModelViewer().ExecutablePath);
            Assert.Equal(Path.Combine(_dir, "2.10.1", "DiffViewer", "DiffViewer.exe"), ModelViewerHelper.GetLatestInstalledDiffViewer().ExecutablePath);
        }

        [Fact]
        public void FindsTheProductItIsInitializedForAndNothingWithoutKeys()
        {
            // With no keys seeded, each lookup returns null rather than throwing.
            Assert.Null(AdtInstallation.FindAdtInstallation());
            Assert.Null(AdcHelper.GetInstallation());
            Assert.Null(CadDoctorHelper.GetQfmStudioInstallation());
            Assert.Null(CadDoctorHelper.GetLatestInstalledCadDoctor());
            // The executable file doesn't exist, so this installation is ignored and no Model
            // Viewer is found.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Elysium\ASFALIS Model Viewer\Installations\1.0")
                .SetValue("ExecutablePath", Path.Combine(_dir, "missing.exe"));
            Assert.Null(ModelViewerHelper.GetLatestInstalledModelViewer());

            // another company: no series, the version in the key; the flag read from the local machine
            SeedAdt(@"SOFTWARE\Acme\Tool\2.0", "Tool");
            // The Flags key sits beside the versioned product key, and only the local machine hive
            // has it here.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Acme\Tool\Flags").SetValue("UseAsfalisFeature", "1");
            // After this call FindAdtInstallation reads the key seeded above instead of the
            // default product's. Dispose calls Initialize() to undo it.
            AdtInstallation.Initialize("Acme", "", "Tool", "2.0");
            Assert.True(AdtInstallation.FindAdtInstallation().IsAsfalisFeatureEnabled);

            // the 32-bit key of the controller
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\Elysium\ASFALIS_Controller").SetValue("Location", "/opt/adc");
            // Only the Wow6432Node path is seeded, so finding the controller shows that the lookup
            // also tries the 32-bit path.
            Assert.Equal("/opt/adc", AdcHelper.GetInstallation().InstallDir);
        }

        [Fact]
        public void StartProcStartsAsfalisProcWithTheSelectedPaths()
        {
            // a recording stand-in for AsfalisProc.exe (004): writes its arguments, one a line
            string record = Path.Combine(_dir, "args.txt");
            // The script writes a temporary file and then renames it, so ReadRecord, which waits
            // only for the file to exist, never reads a half-written list.
            string exe = Write(Path.Combine(_dir, "adt", "bin", "AsfalisProc.exe"),
                "#!/bin/sh\nprintf '%s\\n' \"$@\" > " + record + ".tmp && mv " + record + ".tmp " + record + "\n");
            // Marked executable so that starting the .exe name runs the shell script; the wait is
            // at most ten seconds.
            Process.Start("chmod", "+x " + exe).WaitForExit(10000);
            SeedAdt(@"SOFTWARE\Elysium\3DxSuite\SmartLauncher", "ASFALIS");

            var adt = AdtInstallation.FindAdtInstallation();
            // Expected arguments: the command and the first target as switches, the whole list in
            // a file named by /TargetPathList:, then the extra argument. The path with a space
            // arrives as one argument.
            adt.StartProc("Translate", new[] { "/data/a b.prt", "/data/c.prt" }, "/Silent");
            var args = ReadRecord(record);
            Assert.Equal(new[] { "/Command:Translate", "/TargetPath:/data/a b.prt" }, args.Take(2));
            Assert.StartsWith("/TargetPathList:", args[2]);
            // 16 is the length of "/TargetPathList:", so the rest is the list file's path; its
            // lines are the targets in order.
            Assert.Equal(new[] { "/data/a b.prt", "/data/c.prt" }, File.ReadAllLines(args[2].Substring(16)));
            Assert.Equal("/Silent", args[3]);
            File.Delete(args[2].Substring(16));

            // With no targets, only the command switch is passed: no /TargetPath and no list file.
            adt.StartProc("Open", new string[0]);
            Assert.Equal(new[] { "/Command:Open" }, ReadRecord(record));
        }

        /// <summary>
        /// Polls up to 100 times at 100 ms (about ten seconds) because the program runs on its own.
        /// It deletes the file so the next call waits for a new record. If the file never appears,
        /// ReadAllLines throws and the test fails.
        /// </summary>
        static string[] ReadRecord(string path)
        {
            for (int i = 0; i < 100 && !File.Exists(path); i++)
            {
                Thread.Sleep(100);
            }
            var lines = File.ReadAllLines(path);
            File.Delete(path);
            return lines;
        }

        [Fact]
        public void QueueCarriesCommandsFromAnotherProcessInOrder()
        {
            // The process id makes the channel name unique, so concurrent test runs don't collide.
            string name = "ElysiumTests" + Process.GetCurrentProcess().Id;
            var queue = new IpcRemoteObject();
            var channel = IpcRemoteObject.CreateServerChannel(name);
            ChannelServices.RegisterChannel(channel, false);
            // Serves the queue at the URI "queue" on the channel named above; the example
            // program's send command reaches it by that name.
            RemotingServices.Marshal(queue, "queue");
            try
            {
                foreach (var command in new[] { "/Command:Translate \"/TargetPath:/data/a b.prt\"", "/Command:Open" })
                {
                    // Each command is one command-line string, and the quoted target containing a
                    // space must come out as a single element.
                    using (var sender = Start("ApplicationIntegratorExample.exe", "send " + name + " " + command, null))
                    {
                        Assert.True(sender.WaitForExit(30000));
                        Assert.Equal(0, sender.ExitCode);
                    }
                }
                // Commands come out in the order sent, each split into its arguments; an empty
                // queue gives null.
                Assert.Equal(new[] { "/Command:Translate", "/TargetPath:/data/a b.prt" }, queue.Dequeue());
                Assert.Equal(new[] { "/Command:Open" }, queue.Dequeue());
                Assert.Null(queue.Dequeue());
            }
            finally
            {
                // Done in finally so that a failed assertion still frees the channel name for
                // other tests.
                RemotingServices.Disconnect(queue);
                ChannelServices.UnregisterChannel(channel);
            }
            // Once the channel is unregistered, a client call to the same name throws
            // RemotingException.
            Assert.Throws<RemotingException>(() => IpcRemoteObject.GetRemoteObject(name).AddCommand(new List<string>()));
        }

        [Theory]
        [InlineData("114", "NX")]
        [InlineData("117", "CatiaV5")]
        public void CadAdapterLoadsTheFileInTheRunningCad(string cadId, string cad)
        {
            // Collects the server's output lines so the test can wait for each one with a timeout.
            var output = new BlockingCollection<string>();
            using (var server = Start("CadConnectorServer.exe", cad, output))
            {
                string line;
                // Waits up to 30 s for the ready line, because LoadFile needs the server to be
                // listening already.
                Assert.True(output.TryTake(out line, 30000));
                Assert.Equal("CadConnector " + cad + " ready", line);

                // The inline data pair "114" with NX and "117" with CatiaV5; the server prints the
                // path it received.
                new CadAdapter(cadId).LoadFile("/data/top assembly.prt");
                Assert.True(output.TryTake(out line, 30000));
                Assert.Equal("LoadFile: /data/top assembly.prt", line);
                // Closing standard input lets the server end by itself, and WaitForExit checks
                // that it does.
                server.StandardInput.Close();
                Assert.True(server.WaitForExit(30000));
            }
        }

        /// <summary>Starts a program of the build (a managed .exe under Mono); the caller disposes it, which ends it.</summary>
        static KilledProcess Start(string exe, string args, BlockingCollection<string> output)
        {
            // Output and input are redirected only when a collection is given; otherwise the
            // process shares the test's console.
            var info = new ProcessStartInfo(Path.Combine(Bin, exe), args) { UseShellExecute = false, RedirectStandardOutput = output != null, RedirectStandardInput = output != null };
            var process = new KilledProcess { StartInfo = info };
            // The handler is attached even when output is null, but BeginOutputReadLine runs only
            // with a collection, so it never fires then. A null Data marks the end of the stream
            // and is skipped.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) output.Add(e.Data); };
            process.Start();
            if (output != null)
            {
                process.BeginOutputReadLine();
            }
            return process;
        }

        /// <summary>
        /// Disposing kills a program that is still running, so a failed assertion inside a using
        /// block doesn't leave it behind.
        /// </summary>
        class KilledProcess : Process
        {
            protected override void Dispose(bool disposing)
            {
                try
                {
                    // HasExited throws InvalidOperationException when no process is associated;
                    // catching it lets the base disposal still run.
                    if (!HasExited)
                    {
                        Kill();
                        WaitForExit(10000);
                    }
                }
                catch (InvalidOperationException)
                {
                }
                base.Dispose(disposing);
            }
        }
    }
}
