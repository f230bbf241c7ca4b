/*
 * Parses scheduler command lines and checks how a process command becomes a queued CAD-to-CAD job.
 * Parse runs an argument list through CommandLine.Parse. HandOver calls the command's Execute by
 * reflection, takes the queued command line with Dequeued, and reads back the job file that line
 * names. The facts then check that job's service IDs, CAD IDs, paths and import mode, and one fact
 * also runs converted jobs through a freshly initialized executor service.
 */
using System;
using System.IO;
using System.Linq;
using Asfalis.Model;
using Asfalis.Model.ExecutorService;
using CmdLine;
using Elysium.JobScheduler.Model;
using Xunit;

namespace Elysium.Tests
{
    public class JobSchedulerTests : JobSchedulerQueueTestBase
    {
        static JobSchedulerOption Parse(params string[] args)
        {
            // CommandEnvironment takes a full argument vector, so the executable name goes first
            // and the parser sees args as the switches after it.
            CommandLine.CommandEnvironment = new JobSchedulerOption.CommandEnvironment(new[] { "JobScheduler.exe" }.Concat(args).ToArray());
            return CommandLine.Parse<JobSchedulerOption>();
        }

        [Fact]
        public void OptionReadsTheCommandLinesTheJobSchedulerGets()
        {
            // With only these switches given, WindowVisible and NotifyIcon default to true and
            // FileTypeIndex to -1.
            var option = Parse("/Command:CadToCad", "/InputFilePath:C:\\jobs\\1\\cad_to_cad_input.json");
            Assert.Equal("CadToCad", option.Command);
            Assert.Equal("C:\\jobs\\1\\cad_to_cad_input.json", option.InputFilePath);
            Assert.True(option.WindowVisible);
            Assert.True(option.NotifyIcon);
            Assert.Equal(-1, option.FileTypeIndex);

            // Switch names match in any case, '=' works like ':', ":false" turns a default off,
            // and a bare switch sets its flag to true.
            option = Parse("/command=ShowTranslationList", "/WindowVisible:false", "/NOTIFYICON");
            Assert.Equal("ShowTranslationList", option.Command);
            Assert.False(option.WindowVisible);
            Assert.True(option.NotifyIcon);

            // ParentProcessId is kept as text.
            Assert.Equal("4242", Parse("/Command:Exit", "/ParentProcessId:4242").ParentProcessId);

            option = Parse("/Command:AsfalisProcCommand", "/AsfalisProcCommandType:ExportDialog", "/TargetPath:/t", "/InputFilePath:/i.CATPart", "/Identification:cad-1",
                "/CadId:117", "/ComponentModule:catiav52enf", "/FileTypeIndex:3", "/InitialDirPath:/d", "/OutputFilePath:/o.stp");
            // FileTypeIndex is parsed to the int 3; every other value stays a string.
            Assert.Equal(new object[] { "AsfalisProcCommand", "ExportDialog", "/t", "/i.CATPart", "cad-1", "117", "catiav52enf", 3, "/d", "/o.stp" },
                new object[] { option.Command, option.AsfalisProcCommandType, option.TargetPath, option.InputFilePath, option.Identification, option.CadId, option.ComponentModule, option.FileTypeIndex, option.InitialDirPath, option.OutputFilePath });
        }

        [Fact]
        public void OptionRejectsAnUnknownSwitchAndASwitchWithoutItsValue()
        {
            // Three separate failures: an unknown switch, a value switch with no value, and a bare
            // word with no slash.
            Assert.Throws<CommandLineException>(() => Parse("/Command:Exit", "/Force"));
            Assert.Throws<CommandLineException>(() => Parse("/Command:Exit", "/InputFilePath"));
            Assert.Throws<CommandLineException>(() => Parse("Exit"));
        }

        /// <summary>Model.AsfalisProcCommand.Execute as ProcessCommandLineArgument calls it; returns the CAD-to-CAD job handed on</summary>
        CadToCadTranslation HandOver(params string[] args)
        {
            // The command type is looked up by its full name, and Execute is invoked as a static
            // method (null target) with the parsed option.
            var execute = typeof(JobSchedulerOption).Assembly.GetType("Elysium.JobScheduler.Model.AsfalisProcCommand").GetMethod("Execute");
            execute.Invoke(null, new object[] { Parse(new[] { "/Command:AsfalisProcCommand" }.Concat(args).ToArray()) });
            // The queued line is expected to be /Command:CadToCad, then /InputFilePath:<job file>,
            // then only the /Identification switches that were passed in.
            var commandLine = Dequeued();
            Assert.Equal("/Command:CadToCad", commandLine[0]);
            var jobInputPath = commandLine[1].Substring("/InputFilePath:".Length);
            // The job file must sit in its folder under the name
            // CadToCadTranslation.JobInputFileName.
            Assert.Equal(Path.Combine(Path.GetDirectoryName(jobInputPath), CadToCadTranslation.JobInputFileName), jobInputPath);
            Assert.Equal(args.Where(a => a.StartsWith("/Identification:")), commandLine.Skip(2));
            var job = CadToCadTranslation.Deserialize(File.ReadAllText(jobInputPath), Asfalis.Model.AsfalisConfigSetting.ConfigSetting.Deserialize());
            // The job's working directory is expected to be the folder that holds its input file.
            Assert.Equal(Path.GetDirectoryName(jobInputPath), job.WorkingDirectory);
            return job;
        }

        [Fact]
        public void ConvertHandsAnEnfTranslationOfTheFileToTheJobScheduler()
        {
            // With only a target path, the job is expected to write from ID 198 with step2enf,
            // read as ID 100 with no reader component, and output an .enf file beside the input.
            var job = HandOver("/AsfalisProcCommandType:Convert", "/TargetPath:/data/a.stp");
            Assert.Equal(new[] { "/data/a.stp", "198", "step2enf", "100", "/data/a.enf" }, new[] { job.InputFilePath, job.WriterCadId, job.WriterComponent.ServiceId, job.ReaderCadId, job.OutputFilePath });
            Assert.Null(job.ReaderComponent);

            // a job written as JSON
            var json = Write("convert.json", "{\"InputFilePath\":\"/data/a.stp\",\"ReaderCadId\":\"117\",\"OutputFilePath\":\"/out/a.CATPart\"}");
            // When InputFilePath names a JSON file, that file supplies the fields; reader ID 117
            // is expected to get its component and version filled in.
            job = HandOver("/AsfalisProcCommandType:Convert", "/InputFilePath:" + json, "/Identification:cad-1");
            Assert.Equal(new[] { "step2enf", "enf2catiav5", "V5-6R2020", "/out/a.CATPart" }, new[] { job.WriterComponent.ServiceId, job.ReaderComponent.ServiceId, job.ReaderCadVersion, job.OutputFilePath });
        }

        [Fact]
        public void ConvertedJobRunsThroughTheExecutorWhateverTheExtensionsCaseAndFailsWhenNoServiceReadsTheFile()
        {
            // Clearing the singleton's ExecutorService by reflection makes Initialize start a new
            // one under a unique name; the finally block terminates it even when an assert fails.
            typeof(ExecutorServiceFactory).GetProperty("ExecutorService").SetValue(ExecutorServiceFactory.Instance, null);
            ExecutorServiceFactory.Instance.Initialize("jobscheduler-test-" + Guid.NewGuid().ToString("N"), Bin, Root, "", 20, 5);
            try
            {
                // An upper-case .STP extension is expected to convert, leaving PART.enf under
                // Root.
                var result = HandOver("/AsfalisProcCommandType:Convert", "/TargetPath:" + Write("PART.STP", "ISO-10303-21;")).Execute(Path.Combine(Root, "part.log"));
                Assert.True(result.Succeeded, result.ErrorReason);
                Assert.True(File.Exists(Path.Combine(Root, "PART.enf")));

                // For a .txt file the result must fail, and its message must name the planned
                // output notes.enf.
                result = HandOver("/AsfalisProcCommandType:Convert", "/TargetPath:" + Write("notes.txt", "notes")).Execute(Path.Combine(Root, "notes.log"));
                Assert.False(result.Succeeded);
                Assert.Contains("notes.enf", result.ErrorMessage(error => error.Service));
            }
            finally
            {
                ExecutorServiceFactory.Instance.ExecutorService.Terminate();
            }
        }

        [Fact]
        public void ImportDialogHandsTheFileToTheJobSchedulerToOpenInTheCad()
        {
            // Import mode: the CAD ID becomes the reader, and the output goes beside the input
            // with that CAD's extension.
            var job = HandOver("/AsfalisProcCommandType:ImportDialog", "/CadId:117", "/TargetPath:/data/a.stp", "/Identification:cad-1");
            Assert.True(job.ImportMode);
            Assert.Equal(new[] { "/data/a.stp", "step2enf", "117", "enf2catiav5", "/data/a.CATPart" }, new[] { job.InputFilePath, job.WriterComponent.ServiceId, job.ReaderCadId, job.ReaderComponent.ServiceId, job.OutputFilePath });
        }

        [Fact]
        public void ExportDialogHandsTheCadFileToTheJobSchedulerForTheOutputFile()
        {
            // Export mode: the CAD ID and component module become the writer, and ID 198 with
            // enf2step becomes the reader.
            var job = HandOver("/AsfalisProcCommandType:ExportDialog", "/CadId:117", "/ComponentModule:catiav52enf", "/InputFilePath:/data/a.CATPart", "/OutputFilePath:/out/a.stp");
            Assert.False(job.ImportMode);
            Assert.Equal(new[] { "/data/a.CATPart", "117", "catiav52enf", "198", "enf2step", "/out/a.stp" }, new[] { job.InputFilePath, job.WriterCadId, job.WriterComponent.ServiceId, job.ReaderCadId, job.ReaderComponent.ServiceId, job.OutputFilePath });
        }
    }
}
