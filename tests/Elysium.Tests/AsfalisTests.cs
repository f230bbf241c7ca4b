/*
 * Exercises the Asfalis model against the configuration next to the assembly. It covers
 * configuration lookups, per-component parameters, translation and script jobs run through the
 * executor service, the ATS scenario flow, and parsing of logs, progress and results. xUnit builds
 * a new instance for each test, so every test gets its own temporary root, created in the
 * constructor and deleted in Dispose. Jobs are usually written to a working directory and loaded
 * back before running, so saving and execution are tested together. Any test that executes a
 * translation or script job, or calls Convert, calls StartExecutor first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Asfalis.Model;
using Asfalis.Model.AdcSetting;
using Asfalis.Model.AsfalisConfigSetting;
using Asfalis.Model.Basic;
using Asfalis.Model.ExecutorService;
using Newtonsoft.Json;
using Xunit;

namespace Elysium.Tests
{
    /// <summary>
    /// 003 Asfalis: the configuration shipped beside Asfalis.dll, the jobs run through the executor service
    /// (run_executor_service.bat beside Asfalis.dll) and the ATS stand-in. Needs MONO_IOMAP=all.
    /// </summary>
    public class AsfalisTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID in "N" format (32 hex digits, no dashes) keeps the roots of separate test
        /// instances apart.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "asfalis_tests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Only StartExecutor sets this. It stays null in tests that never start an executor, so
        /// Dispose's null-conditional call skips Terminate.
        /// </summary>
        private IExecutorService _executor;

        public AsfalisTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            // Terminate runs before the delete, so the executor, which was initialized with _root
            // as a directory, is stopped before that folder is removed.
            _executor?.Terminate();
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// This is the folder of the assembly defining ExecutorServiceFactory. The shipped config
        /// folder and executor files are read from here.
        /// </summary>
        private static string BinDir => Path.GetDirectoryName(typeof(ExecutorServiceFactory).Assembly.Location);

        /// <summary>
        /// Each access deserializes the setting again and builds a new object, so tests read it
        /// once into a local.
        /// </summary>
        private static AsfalisConfiguration Configuration => new AsfalisConfiguration(ConfigSetting.Deserialize());

        // The factory keeps one executor for the process's life; each test starts its own.
        private IExecutorService StartExecutor(string binDir)
        {
            // Clearing the singleton's ExecutorService through reflection makes the next
            // Initialize build a new executor instead of handing back the previous test's.
            typeof(ExecutorServiceFactory).GetProperty("ExecutorService").SetValue(ExecutorServiceFactory.Instance, null);
            // The random name keeps each test's executor distinct. _root is passed as the working
            // location, so its files disappear with the test folder.
            ExecutorServiceFactory.Instance.Initialize("asfalis-test-" + Guid.NewGuid().ToString("N"), binDir, _root, "", 20, 5);
            return _executor = ExecutorServiceFactory.Instance.ExecutorService;
        }

        private string Write(string name, string content)
        {
            // Names may hold subfolders, such as "session/…", so the parent directory is created
            // before writing. The full path is returned for use as a job input.
            var path = Path.Combine(_root, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        // STEP -> (dek) -> CATIA V5, written to the working directory as the job input, as handed to JobScheduler.
        private string WriteTranslationJob()
        {
            // Read once, so the writer, dek and reader components share one configuration object.
            var configuration = Configuration;
            var job = new CadToCadTranslation
            {
                WorkingDirectory = Path.Combine(_root, "session"),
                InputFilePath = Write("model.stp", "ISO-10303-21;"),
                OutputFilePath = Path.Combine(_root, "out", "model.CATPart"),
                WriterCadId = CadId.Step,
                ReaderCadId = CadId.CatiaV5,
                StartedAt = DateTime.Now,
                WriterComponent = new AsfalisComponent(configuration.FindWriterServiceByCadId(CadId.Step), configuration),
                DekComponent = new AsfalisComponent(AsfalisComponent.ServiceIdDefinition.Dek, configuration),
                ReaderComponent = new AsfalisComponent(configuration.FindReaderServiceByCadId(CadId.CatiaV5), configuration),
            };
            // This overwritten reader parameter later shows up in the joined log as
            // "output_unit=inch".
            job.ReaderComponent.OverwriteParameter("output_unit", "inch");
            // The serialized job goes under the session folder as JobInputFileName, which is where
            // LoadFromWorkingDirectory looks for it. Write creates that folder.
            Write(Path.Combine("session", CadToCadTranslation.JobInputFileName), job.Serialize());
            return job.WorkingDirectory;
        }

        [Fact]
        public void Configuration_FindsServicesCadIdsParametersAndBasicOptions()
        {
            var configuration = Configuration;
            Assert.Equal("catiav52enf", configuration.FindWriterServiceByCadId(CadId.CatiaV5));
            Assert.Equal("enf2catiav5", configuration.FindReaderServiceByCadId(CadId.CatiaV5));
            // A CAD with no writer service mapped gives null rather than throwing.
            Assert.Null(configuration.FindWriterServiceByCadId(CadId.SolidWorks));
            Assert.Equal(CadId.CatiaV5, configuration.GuessCadIdByFile("/cad/part.CATPart"));
            // A ".prt" extension is ambiguous, so the list keeps every matching CAD in
            // configuration order, Creo appearing twice.
            Assert.Equal(new[] { CadId.Creo, CadId.Creo, CadId.CreoSa }, configuration.GuessCadIdListByFile("/cad/part.prt"));
            Assert.Equal(CadId.SolidWorks, configuration.GuessCadIdByServiceId("enf2sw"));
            bool? isWriter;
            // The out parameter reports the adapter's direction. "enf2step" is a reader, so it
            // comes back false.
            Assert.Equal(CadId.Step, configuration.FindAdapterCadIdByServiceId("enf2step", out isWriter));
            Assert.False(isWriter);

            // An empty file named after a service inside a module folder is enough for that folder
            // to list step2enf as installed. It counts as a Step writer but not as a Step reader.
            var moduleDirectory = Path.GetDirectoryName(Write(Path.Combine("module", "step2enf"), ""));
            var installed = configuration.GetInstalledServiceList(moduleDirectory);
            Assert.Equal("step2enf", installed.Single().ServiceId);
            Assert.True(configuration.IsWriterAdapterComponentInstalled(moduleDirectory, CadId.Step, "any"));
            Assert.False(configuration.IsReaderAdapterComponentInstalled(moduleDirectory, CadId.Step, "any"));

            var controllerSetting = ControllerSetting.Deserialize(configuration.ConfigSetting.ApplicationLang);
            var hidden = controllerSetting.GetParamList("cad2enf", CadId.CatiaV5)["read_hidden"];
            Assert.Equal("off", hidden.Default);
            Assert.Equal(new[] { "on", "off" }, hidden.ParamValueList.ParamValues.Select(v => v.Value));
            // Return code 1 maps to the message that the result error test below also relies on.
            Assert.Equal("The input file could not be read", controllerSetting.GetErrorMessageFromVelnovelRc(1));

            // the setting written back loads (here for a language of no file of its own) with no entry twice
            var settingPath = Path.Combine(BinDir, "config", "ngx_option_en.xml");
            // The shipped file's text is kept so the finally block can restore it even if an
            // assertion fails, because later tests read the same file.
            var shipped = File.ReadAllText(settingPath);
            try
            {
                controllerSetting.Serialize("en");
                var again = ControllerSetting.Deserialize("xx");
                // Comparing the CAD ids and the parameter count catches entries that the
                // write-back duplicated.
                Assert.Equal(controllerSetting.CadList.Items.Select(i => i.Id), again.CadList.Items.Select(i => i.Id));
                Assert.Equal(controllerSetting.GetParamList("cad2enf", CadId.CatiaV5).Count, again.GetParamList("cad2enf", CadId.CatiaV5).Count);
            }
            finally
            {
                File.WriteAllText(settingPath, shipped);
            }

            // Single asserts there is exactly one basic option for CATIA V5 enf2cad. Its
            // CadParamKey must be a real parameter key, and its Key must be referenced by some
            // category.
            var unit = BasicOptions.Deserialize("CATIA V5", "enf2cad", "en").BasicOptionList.Single();
            Assert.Contains(unit.CadParamKey, controllerSetting.GetParamList("enf2cad", CadId.CatiaV5).Keys);
            var categories = BasicOptionCategories.Deserialize("en").BasicCategoryList;
            Assert.Contains(categories, c => c.BasicOptionRefs.BasicOptionRefList.Any(r => r.Key == unit.Key));
        }

        [Fact]
        public void Component_OverwritesParametersAndFillsElybatchConfigByCad()
        {
            var configuration = Configuration;
            var reader = new AsfalisComponent("enf2step", configuration);
            // Overwriting output_unit a second time replaces its value in place. The entry keeps
            // its first position, ahead of step_schema, as the expected text shows.
            reader.OverwriteParameter("output_unit", "mm");
            reader.OverwriteParameter("step_schema", "ap214");
            reader.OverwriteParameter("output_unit", "inch");
            var job = new CadToCadTranslation { ReaderComponent = reader };
            // Newlines are normalized so the expected text matches on any platform.
            Assert.Equal("[ENF_TO_STEP]\noutput_unit=inch\nstep_schema=ap214\n",
                job.CreateAsfalisParameterText(configuration, false).Replace(Environment.NewLine, "\n"));

            // ElybatchConfig is derived from CadConfiguration. The install directory lands under a
            // CAD-specific key, Path_Translator for the CATIA writer and Cad_Install_Dir for the
            // SolidWorks reader, and entries already given, like Lang, are kept.
            var catia = new AsfalisComponent("catiav52enf", configuration)
            {
                CadConfiguration = new CadConfiguration { CadInstallationDirectory = "/opt/catia", ElybatchConfig = new Dictionary<string, string> { { "Lang", "en" } } }
            };
            Assert.Equal("/opt/catia", catia.ElybatchConfig["Path_Translator"]);
            Assert.Equal("en", catia.ElybatchConfig["Lang"]);
            var solidWorks = new AsfalisComponent("enf2sw", configuration) { CadConfiguration = new CadConfiguration { CadInstallationDirectory = "/opt/sw" } };
            Assert.Equal("/opt/sw", solidWorks.ElybatchConfig["Cad_Install_Dir"]);
        }

        [Fact]
        public void CadToCadTranslation_RunsThroughExecutorAndJoinsLogs()
        {
            var workingDirectory = WriteTranslationJob();
            // The job is loaded back from its saved input, so the run uses exactly what was
            // serialized.
            var job = CadToCadTranslation.LoadFromWorkingDirectory(workingDirectory, ConfigSetting.Deserialize());
            StartExecutor(BinDir);

            // The argument is a second location for the log. The test then checks that it matches
            // the working directory's joined log byte for byte.
            var result = job.Execute(Path.Combine(_root, "out", "model.log"));

            Assert.True(result.Succeeded, result.ErrorReason);
            Assert.Equal(job.OutputFilePath, result.OutputTopFilePath);
            Assert.True(File.Exists(job.OutputFilePath));
            var log = File.ReadAllText(Path.Combine(workingDirectory, Job.ElybatchLogFileName));
            Assert.Equal(log, File.ReadAllText(Path.Combine(_root, "out", "model.log")));
            // Sections follow the chain order: writer step2enf, then dek, then reader enf2catiav5.
            // The log itself is the failure message.
            Assert.True(log.IndexOf("[step2enf]") < log.IndexOf("[dek]") && log.IndexOf("[dek]") < log.IndexOf("[enf2catiav5]"), log);
            Assert.Contains("output_unit=inch", log);
            Assert.Contains("Total Execution Time", log);
        }

        [Fact]
        public void ScriptExecution_RunsScenarioThenRenamesItsOutput()
        {
            var job = new ScriptExecution
            {
                WorkingDirectory = Path.Combine(_root, "scenario"),
                ScriptPath = Write("check.rb", "# scenario"),
                InputFilePath = Write("part.CATPart", "part"),
                OutputDirectoryPath = Path.Combine(_root, "out"),
                StartedAt = DateTime.Now,
            };
            Directory.CreateDirectory(job.WorkingDirectory);
            StartExecutor(BinDir);

            // A null log path asks for no extra copy of the log.
            var result = job.Execute(null);

            Assert.True(result.Succeeded, result.ErrorReason);
            // The output takes the input's file name inside the output directory. The rename then
            // updates both the file and the result saved in the working directory.
            Assert.Equal(Path.Combine(_root, "out", "part.CATPart"), result.LastOutputFilePath);
            var renamed = Path.Combine(_root, "out", "part_checked.CATPart");
            result.RenameOutputFilePath(job.WorkingDirectory, renamed);
            Assert.True(File.Exists(renamed));
            Assert.Equal(renamed, ScriptExecutionResult.LoadResultFromWorkingDirectory(job.WorkingDirectory).LastOutputFilePath);
        }

        [Fact]
        public void AtsScenario_UploadsRunsAndCopiesResultToOutput()
        {
            // One share folder acts as both the ATS address (as a file URI) and the upload path,
            // so uploads can be inspected directly.
            var share = Directory.CreateDirectory(Path.Combine(_root, "share")).FullName;
            var job = new AtsScenarioExecution
            {
                WorkingDirectory = Directory.CreateDirectory(Path.Combine(_root, "ats")).FullName,
                InputFilePath = Write(Path.Combine("in", "body.CATPart"), "body"),
                OutputDirectoryPath = Path.Combine(_root, "out"),
                AtsUrl = new Uri(share).AbsoluteUri,
                AtsUploadFileServerPath = share,
                ScenarioId = 5,
                JobLotIdTemplateId = 2,
            };
            // Sibling files in the input folder travel with the input. Both parts end up in the
            // job lot's upload folder, and the checkout info is copied to the output with its
            // JobLotId filled in.
            Write(Path.Combine("in", "cover.CATPart"), "cover");
            Write(Path.Combine("in", AtsScenarioExecution.CheckoutInfo.FileName), "{}");

            // No executor is started here; the scenario runs without one.
            job.Execute(null);

            Assert.Equal(new[] { "body.CATPart", "cover.CATPart" }, Directory.GetFiles(Path.Combine(share, "ats_0")).Select(Path.GetFileName).OrderBy(n => n));
            var result = AtsScenarioExecutionResult.LoadResultFromWorkingDirectory(job.WorkingDirectory);
            Assert.True(result.Succeeded);
            Assert.Equal(Path.Combine(job.OutputDirectoryPath, "body.CATPart"), result.ResultFilePath);
            Assert.True(File.Exists(Path.Combine(job.OutputDirectoryPath, "cover.CATPart")));
            var checkout = JsonConvert.DeserializeObject<AtsScenarioExecution.CheckoutInfo>(File.ReadAllText(Path.Combine(job.OutputDirectoryPath, AtsScenarioExecution.CheckoutInfo.FileName)));
            var saved = AtsScenarioExecution.LoadFromWorkingDirectory(job.WorkingDirectory);
            Assert.Equal(saved.JobLotId, checkout.JobLotId);
            // The job id is assigned during the run and saved back to the working directory.
            Assert.NotEqual(0, saved.JobId);

            // run again twice: the job lot's upload folder and the output already hold the files
            saved.Execute(null);
            // Re-running a loaded job must still succeed when its upload folder and output already
            // hold the files.
            saved.Execute(null);
            Assert.True(AtsScenarioExecutionResult.LoadResultFromWorkingDirectory(job.WorkingDirectory).Succeeded);
        }

        [Fact]
        public void LogsAndProgress_AreReadAndErrorsFormatted()
        {
            var xml = Write("elybatch_log.xml", "<AsfalisLogList xmlns=\"http://ns.vendor.example/2006/ASFALIS-NS/\">"
                + "<AsfalisLog type=\"CAD2ENF\"><ProcessInfo><OutputFile fileName=\"a.enf\"/></ProcessInfo></AsfalisLog>"
                + "<AsfalisLog type=\"ENF2CAD\"><ProcessInfo><OutputFile fileName=\"a.CATPart\"/><EnvironmentVariables>"
                + "<EnvironmentVariable name=\"LANG\" value=\"en\"/></EnvironmentVariables></ProcessInfo></AsfalisLog></AsfalisLogList>");
            // The writer and reader logs are picked out by their type attributes, CAD2ENF and
            // ENF2CAD.
            var logList = AsfalisXmlLog.Load(xml);
            Assert.Equal("a.enf", logList.WriterAsfalisLog.ProcessInfo.OutputFile.FileName);
            Assert.Equal("a.CATPart", logList.ReaderAsfalisLog.ProcessInfo.OutputFile.FileName);
            Assert.Equal("en", logList.ReaderAsfalisLog.ProcessInfo.EnvironmentVariables.GetValue("LANG"));
            // A missing log file gives null instead of an exception.
            Assert.Null(AsfalisXmlLog.Load(Path.Combine(_root, "missing.xml")));

            // CurrentRunningIndex indexes List, so index 1 selects the dek entry. Index 2 lies
            // past the two entries and gives null.
            var progress = JsonConvert.DeserializeObject<ProgressInfoList>("{\"List\":[{\"ServiceId\":\"step2enf\",\"Progress\":100},{\"ServiceId\":\"dek\",\"Progress\":40}],\"CurrentRunningIndex\":1}");
            Assert.Equal("dek", progress.CurrentProgressInfo.ServiceId);
            progress.CurrentRunningIndex = 2;
            Assert.Null(progress.CurrentProgressInfo);
            var reader = JsonConvert.DeserializeObject<OnMemoryReaderResult>("{\"IsSucceeded\":true,\"ServiceId\":\"enf2sw\"}");
            Assert.True(reader.IsSucceeded);

            // The result uses snake_case JSON names. Only the entry with a nonzero rc,
            // enf2catiav5, is formatted, so the step2enf entry with rc 0 is left out of the
            // message.
            var failed = JsonConvert.DeserializeObject<CadToCadTranslationResult>("{\"succeeded\":false,\"error_reason\":\"stopped\",\"error_code_list\":[{\"service\":\"step2enf\",\"rc\":0},{\"service\":\"enf2catiav5\",\"rc\":1}]}");
            var controllerSetting = Configuration.ControllerSetting;
            Assert.Equal("enf2catiav5: The input file could not be read", failed.ErrorMessage(e => e.Service + ": " + controllerSetting.GetErrorMessageFromVelnovelRc(e.Rc)));
            // With no error code list the message falls back to error_reason. Once Succeeded is
            // true it is empty.
            failed.ErrorCodeList = null;
            Assert.Equal("stopped", failed.ErrorMessage(e => e.Service));
            failed.Succeeded = true;
            Assert.Equal("", failed.ErrorMessage(e => e.Service));
        }

        [Fact]
        public void Executor_ConvertsUntilTerminated()
        {
            // The saved job input is copied under a second name in the same folder, and that copy
            // is what Convert receives.
            var jobInput = Path.Combine(WriteTranslationJob(), "job_input.json");
            File.Copy(Path.Combine(Path.GetDirectoryName(jobInput), CadToCadTranslation.JobInputFileName), jobInput);
            var executor = StartExecutor(BinDir);
            string message;

            // Two conversions in a row check that one executor handles repeated commands.
            Assert.True(executor.Convert("cad2cad", jobInput, out message), message);
            Assert.True(executor.Convert("cad2cad", jobInput, out message), message);
            Assert.False(executor.Convert("unknown", jobInput, out message));
            Assert.Equal("Unknown command: unknown", message);
            // After a successful Terminate, Convert fails.
            Assert.True(executor.Terminate());
            Assert.False(executor.Convert("cad2cad", jobInput, out message));
        }

        [Fact]
        public void Execute_WithoutExecutorBatch_SavesFailedResult()
        {
            var workingDirectory = WriteTranslationJob();
            var job = CadToCadTranslation.LoadFromWorkingDirectory(workingDirectory, ConfigSetting.Deserialize());
            // An empty bin folder lacks the executor's files. The run must save a failed result
            // naming InstallationCheck.exe and write no elybatch log.
            StartExecutor(Directory.CreateDirectory(Path.Combine(_root, "emptybin")).FullName);

            var result = job.Execute(null);

            Assert.False(result.Succeeded);
            Assert.Contains("InstallationCheck.exe", result.ErrorReason);
            Assert.False(File.Exists(Path.Combine(workingDirectory, Job.ElybatchLogFileName)));
        }
    }
}
