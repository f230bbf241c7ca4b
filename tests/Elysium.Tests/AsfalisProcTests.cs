/*
 * Runs AsfalisProc.exe as a separate process against a product installed in a temporary folder,
 * and checks what reaches the JobScheduler's IPC queue, which the test process serves itself, or
 * what ends up in files. JobSchedulerQueueTestBase serves that queue under the JobScheduler's
 * channel name and seeds the product's registry key. It also copies AsfalisSettingUtil and the CAD
 * program into the product folder and points every CAD configuration of the preference at that
 * program. Dispose undoes the channel, the key and the folders. Each AsfalisProcTests test runs
 * the program with switches and checks its exit code, output, queued command lines or written
 * files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using Asfalis.Model;
using Elysium.ApplicationIntegrator;
using Elysium.AsfalisLite;
using Elysium.AsfalisLite.Model;
using Microsoft.Win32;
using Newtonsoft.Json;
using Xunit;

namespace Elysium.Tests
{
    /// <summary>
    /// A product installed at a temporary folder (registry record, AsfalisSettingUtil stand-in in its bin, a preference
    /// where every CAD version opens with the CAD stand-in), and the JobScheduler's queue served by the test process.
    /// </summary>
    public abstract class JobSchedulerQueueTestBase : IDisposable
    {
        /// <summary>
        /// Folder of the test assembly, from which the programs are run or copied into the product
        /// folder.
        /// </summary>
        protected static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The product's Location; it is unique per test instance, so tests don't share installed
        /// files.
        /// </summary>
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "asfalisproc-" + Guid.NewGuid().ToString("N"));
        protected readonly IpcRemoteObject Queue = new IpcRemoteObject();
        protected readonly string CommonDirectory;
        /// <summary>
        /// The channel uses the JobScheduler's own name, so command lines that AsfalisProc sends to
        /// the JobScheduler arrive in Queue.
        /// </summary>
        readonly IChannel _channel = IpcRemoteObject.CreateServerChannel(AsfalisLite.Model.JobScheduler.IpcChannelName);

        protected JobSchedulerQueueTestBase()
        {
            // Mono's IPC channels can't be secured and are all named "unix" by default: name both, as the programs do
            if (ChannelServices.RegisteredChannels.All(c => !(c is IpcClientChannel)))
            {
                ChannelServices.RegisterChannel(new IpcClientChannel(new Hashtable { { "name", "ipc client" } }, null), false);
            }
            ChannelServices.RegisterChannel(_channel, false);
            RemotingServices.Marshal(Queue, "queue");

            // Resets the product lookup so that the key seeded next is read as the product.
            AdtInstallation.Initialize();
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Elysium\3DxSuite\SmartLauncher"))
            {
                key.SetValue("Location", Root);
                key.SetValue("ProductName", "ASFALIS");
                key.SetValue("ApplicationUsers", "OnlyCurrentUser");
            }
            Directory.CreateDirectory(Path.Combine(Root, "bin"));
            // AsfalisProc looks for the setting util in the product's bin; the shortcut test reads
            // the log it writes there.
            File.Copy(Path.Combine(Bin, "AsfalisSettingUtil.exe"), Path.Combine(Root, "bin", "AsfalisSettingUtil.exe"));
            // cad.exe appends the arguments of each run to cad.log beside itself, so the
            // open-with-CAD test reads that log in Root.
            File.Copy(Path.Combine(Bin, "cad.exe"), Path.Combine(Root, "cad.exe"));

            // Clears the cached preference so that GetPreference builds it for this product rather
            // than returning one from an earlier test.
            NgxConnector.ClearPreferenceCash();
            var preference = NgxConnector.GetPreference();
            // Every configuration of every CAD list opens with cad.exe. The preference is saved so
            // that AsfalisProc, a separate process, sees the same paths.
            preference.CadConfigurationListList.SelectMany(l => l.ConfigurationList).ToList().ForEach(c => c.ExecutablePath = Path.Combine(Root, "cad.exe"));
            preference.Save(false);
            // Kept so that Dispose can delete the shared data folder.
            CommonDirectory = preference.UserCommonDirectory;
        }

        public void Dispose()
        {
            // Undone so that the next test instance can register the same channel name again.
            RemotingServices.Disconnect(Queue);
            ChannelServices.UnregisterChannel(_channel);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Elysium", false);
            // Only folders that exist are deleted, because a test may leave one of them absent.
            foreach (var directory in new[] { Root, CommonDirectory, Preference.LocalDirectory }.Where(Directory.Exists))
            {
                Directory.Delete(directory, true);
            }
        }

        /// <summary>The next command line the JobScheduler got, without the program</summary>
        protected List<string> Dequeued()
        {
            // Fails the test when nothing was queued. The first element is the program's path, and
            // it is dropped so that assertions list only the switches.
            var commandLine = Queue.Dequeue();
            Assert.NotNull(commandLine);
            return commandLine.Skip(1).ToList();
        }

        protected string Write(string name, string text)
        {
            var path = Path.Combine(Root, name);
            File.WriteAllText(path, text);
            return path;
        }
    }

    public class AsfalisProcTests : JobSchedulerQueueTestBase
    {
        /// <summary>
        /// Combined standard output and error of the last run, used as the assertion message and in
        /// Contains checks.
        /// </summary>
        string _output;

        /// <summary>Runs AsfalisProc.exe as a user would; returns its exit code</summary>
        int AsfalisProc(params string[] args)
        {
            // Each argument is wrapped in double quotes so that values with spaces, such as "model
            // a.stp" or "My Tools", stay one argument.
            var info = new ProcessStartInfo(Path.Combine(Bin, "AsfalisProc.exe"), string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Makes Mono match file paths without regard to case or backslashes.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(info))
            {
                // Both streams are read asynchronously before waiting, so a full pipe buffer can't
                // stall the program while the test waits for it to end.
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                try
                {
                    Assert.True(process.WaitForExit(60000), "AsfalisProc did not end");
                }
                finally
                {
                    // A program still running after 60 s is killed before the failed assertion
                    // propagates, so it isn't left running.
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }
                }
                _output = output.Result + error.Result;
                return process.ExitCode;
            }
        }

        void AssertRuns(params string[] args)
        {
            // On failure, the message shows what the program printed.
            Assert.True(AsfalisProc(args) == 0, _output);
        }

        [Fact]
        public void RunScenarioWritesTheScenarioJobAndHandsItToTheJobScheduler()
        {
            var model = Write("model a.stp", "solid");
            var pathList = Write("paths.txt", model + "\n" + Path.Combine(Root, "view.cv") + "\n");
            AssertRuns("/Command:RunScenario", "/ScenarioPath:" + Path.Combine(Root, "check.rb"), "/TargetPath:" + model, "/TargetPathList:" + pathList,
                "/OutputDirPath:" + Root, "/ScenarioLabel:Check", "/DsInspectServer:srv");

            var commandLine = Dequeued();
            // RunScenario reaches the JobScheduler as RunScript with the path of the job input
            // file it wrote; the other switches appear only inside that file.
            Assert.Equal("/Command:RunScript", commandLine[0]);
            Assert.StartsWith("/InputFilePath:", commandLine[1]);
            var jobInputPath = commandLine[1].Substring("/InputFilePath:".Length);
            Assert.Equal(ScriptExecution.JobInputFileName, Path.GetFileName(jobInputPath));
            var job = ScriptExecution.Deserialize(File.ReadAllText(jobInputPath));
            Assert.Equal(model, job.InputFilePath);
            Assert.Equal(Path.Combine(Root, "check.rb"), job.ScriptPath);
            Assert.Equal("Check", job.ScriptDisplayName);
            Assert.Equal(Root, job.OutputDirectoryPath);
            // The job's working directory is the folder holding its input file.
            Assert.Equal(Path.GetDirectoryName(jobInputPath), job.WorkingDirectory);
            // The list file names the model and view.cv, and only view.cv appears as additional
            // input: the target itself is left out of the list.
            Assert.Equal(new[] { Path.Combine(Root, "view.cv") }, job.AdditionalInputFilePathList);
            // /DsInspectServer ends up as the Server of the JSON stored under the "InspectorInfo"
            // key.
            Assert.Equal("srv", JsonConvert.DeserializeObject<AsfalisLite.Model.Dfms.InspectorInfo>(job.AdditonalJsonData["InspectorInfo"]).Server);
            // Exactly one command line was queued.
            Assert.Null(Queue.Dequeue());
        }

        [Fact]
        public void OpenWithCadStartsTheCadOfTheMatchingVersionOnTheFile()
        {
            var option = Write("open_with_cad_option.json", JsonConvert.SerializeObject(new OpenWithCadOption { CadId = "117", ElVersion = "V5-6R2020", FilePath = "/data/out/model.CATPart" }));
            AssertRuns("/Command:OpenWithCad", "/TargetPath:" + option);
            // expdq: any version, the CAD of the file's type
            option = Write("open_with_cad_option.json", JsonConvert.SerializeObject(new OpenWithCadOption { ToolType = "expdq", FilePath = "/data/out/model.stp" }));
            // With no CadId or ElVersion, the CAD is chosen by the file's type.
            AssertRuns("/Command:OpenWithCad", "/TargetPath:" + option);
            option = Write("open_with_cad_option.json", JsonConvert.SerializeObject(new OpenWithCadOption { CadId = "117", ElVersion = "V4", FilePath = "/data/none.CATPart" }));
            // The expected log has only two lines, so this V4 request ends with exit code 0 but
            // starts no CAD.
            AssertRuns("/Command:OpenWithCad", "/TargetPath:" + option);

            // the CAD runs on its own: wait for it to record both files
            var log = Path.Combine(Root, "cad.log");
            // Polls up to 300 times at 100 ms (30 s) because the CAD runs detached, and stops once
            // two lines are logged.
            for (int i = 0; i < 300 && (!File.Exists(log) || File.ReadAllLines(log).Length < 2); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            // The lines are sorted because the two CAD runs can finish in either order.
            Assert.Equal(new[] { "/data/out/model.CATPart", "/data/out/model.stp" }, File.ReadAllLines(log).OrderBy(l => l));
        }

        [Fact]
        public void ShowTranslationListAndExitReachTheJobScheduler()
        {
            AssertRuns("/Command:ShowTranslationList");
            AssertRuns("/Command:Exit", "/ParentProcessId:4242");

            // Queued command lines arrive in the order the programs ran.
            Assert.Equal(new[] { "/Command:ShowTranslationList" }, Dequeued());
            Assert.Equal(new[] { "/Command:Exit", "/ParentProcessId:4242" }, Dequeued());
        }

        [Fact]
        public void StartProcOfTheProductStartsAsfalisProc()
        {
            // the product's bin: AsfalisProc.exe with its libraries and configuration
            foreach (var file in Directory.GetFiles(Bin, "*.dll").Concat(Directory.GetFiles(Bin, "AsfalisProc.exe*")))
            {
                File.Copy(file, Path.Combine(Root, "bin", Path.GetFileName(file)));
            }
            Directory.CreateDirectory(Path.Combine(Root, "bin", "config"));
            foreach (var file in Directory.GetFiles(Path.Combine(Bin, "config")))
            {
                File.Copy(file, Path.Combine(Root, "bin", "config", Path.GetFileName(file)));
            }

            // FindAdtInstallation reads the key seeded in the base class, so StartProc starts the
            // copy in Root's bin.
            AdtInstallation.FindAdtInstallation().StartProc("ShowTranslationList", new string[0]);

            List<string> commandLine = null;
            // Polls up to 600 times at 100 ms (60 s). If nothing arrives, commandLine stays null
            // and the null-conditional call makes the assertion fail instead of throwing.
            // ElementAt(1) skips the program path.
            for (int i = 0; i < 600 && (commandLine = Queue.Dequeue()) == null; i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            Assert.Equal("/Command:ShowTranslationList", commandLine?.ElementAt(1));
        }

        [Fact]
        public void PreferenceInitializesTheSharedDataAndTheInstallation()
        {
            // Deleted so that the initialization must create it again from the initial data
            // folder.
            Directory.Delete(CommonDirectory, true);
            var initial = Path.Combine(Root, "initial");
            Directory.CreateDirectory(initial);
            File.WriteAllText(Path.Combine(initial, "company.xml"), "<company/>");
            AssertRuns("/Command:Preference", "/InitializePreferenceData", "/PreferenceInitialDataFolder:" + initial);
            Assert.Equal("<company/>", File.ReadAllText(Path.Combine(CommonDirectory, "company.xml")));

            // the CAD versions whose translators are installed in the module folder are enabled
            Directory.CreateDirectory(Path.Combine(Root, "module", "catiav52enf"));
            // This enables the CAD versions whose translator folder exists in the module folder.
            // The catiav52enf folder enables 117 with V5-6R2020, while 109 with 2021 has no folder
            // and stays disabled.
            AssertRuns("/Command:Preference", "/InitializeOnInstallation");
            var preference = NgxConnector.GetPreference(true);
            Assert.True(preference.FindConfigurationCad("117", "V5-6R2020").IsEnabled);
            Assert.False(preference.FindConfigurationCad("109", "2021").IsEnabled);
        }

        [Fact]
        public void PreferenceShortcutSwitchesAreHandedToTheSettingUtil()
        {
            EnableCad("117");
            // The shortcut switches reach AsfalisSettingUtil as /Command:Shortcut, followed by the
            // id and version of each enabled CAD; that program writes the line to its log in bin.
            AssertRuns("/Command:Preference", "/CreateAllShortcuts", "/DirectoryNameInProgramMenu:My Tools");

            Assert.Equal("/Command:Shortcut /CreateAllShortcuts /DirectoryNameInProgramMenu:My Tools /CadId:117 /CadVersion:V5-6R2020",
                File.ReadAllText(Path.Combine(Root, "bin", "AsfalisSettingUtil.log")).Trim());
        }

        /// <summary>
        /// With a null version, the configuration found for "117" is the one the shortcut log lists
        /// as V5-6R2020; it is saved so that AsfalisProc reads it.
        /// </summary>
        void EnableCad(string cadId)
        {
            var preference = NgxConnector.GetPreference(true);
            preference.FindConfigurationCad(cadId, null).IsEnabled = true;
            preference.Save(false);
        }

        [Fact]
        public void ConvertImportDialogAndExportDialogAreHandedToTheJobScheduler()
        {
            AssertRuns("/Command:Convert", "/TargetPath:/data/a.stp");
            AssertRuns("/Command:ImportDialog", "/CadId:117", "/TargetPath:/data/a.stp", "/FileTypeIndex:3", "/InitialDirPath:/data");
            AssertRuns("/Command:ExportDialog", "/CadId:117", "/ComponentModule:catiav52enf", "/InputFilePath:/data/a.CATPart", "/OutputFilePath:/data/a.stp");

            // Each of these commands is wrapped as AsfalisProcCommand with its type as a switch,
            // and /FileTypeIndex:-1 is added when the index isn't given.
            Assert.Equal(new[] { "/Command:AsfalisProcCommand", "/AsfalisProcCommandType:Convert", "/TargetPath:/data/a.stp", "/FileTypeIndex:-1" }, Dequeued());
            // The switches come out in a fixed order rather than the order given: /TargetPath
            // comes before /CadId.
            Assert.Equal(new[] { "/Command:AsfalisProcCommand", "/AsfalisProcCommandType:ImportDialog", "/TargetPath:/data/a.stp", "/CadId:117", "/FileTypeIndex:3", "/InitialDirPath:/data" }, Dequeued());
            Assert.Equal(new[] { "/Command:AsfalisProcCommand", "/AsfalisProcCommandType:ExportDialog", "/InputFilePath:/data/a.CATPart", "/CadId:117", "/ComponentModule:catiav52enf", "/FileTypeIndex:-1", "/OutputFilePath:/data/a.stp" }, Dequeued());
        }

        [Fact]
        public void AnUnknownSwitchOrACommandWithoutImplementationEndsWithAnError()
        {
            // /WindowVisible is not accepted with ShowTranslationList.
            Assert.Equal(1, AsfalisProc("/Command:ShowTranslationList", "/WindowVisible"));
            Assert.Contains("Unknown switch: /WindowVisible", _output);
            // A non-integer /FileTypeIndex is rejected with the whole switch in the message.
            Assert.Equal(1, AsfalisProc("/Command:ImportDialog", "/FileTypeIndex:abc"));
            Assert.Contains("Bad value: /FileTypeIndex:abc", _output);
            // LaunchCad is recognized as a command but has no implementation.
            Assert.Equal(1, AsfalisProc("/Command:LaunchCad", "/CadId:117"));
            Assert.Contains("/Command:LaunchCad is not implemented", _output);
            // no /Command: About
            Assert.Equal(1, AsfalisProc());
            // None of the failing runs queued anything.
            Assert.Null(Queue.Dequeue());
        }
    }
}
