// Stand-in for the AsfalisLite product library (Elysium.AsfalisLite), which is the maker's and not here.
// NgxConnector writes translation jobs (003 CadToCadTranslation, ScriptExecution) into a new working folder under the
// preference's temporary folder and hands them to the JobScheduler. Only the members 004 and 006 call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Asfalis.Model;
using Elysium.AsfalisLite.Model;
using Newtonsoft.Json;

namespace Elysium.AsfalisLite
{
    public class NgxConnector
    {
        private static Preference _preference;
        private static readonly Dictionary<string, Mutex> _mutexes = new Dictionary<string, Mutex>();

        public static string LogDirectory
        {
            get { return Path.Combine(Preference.LocalDirectory, "log"); }
        }

        public static Preference GetPreference(bool reload = false)
        {
            if (_preference == null || reload)
            {
                _preference = Preference.Load(Asfalis.Model.AsfalisConfigSetting.ConfigSetting.Deserialize());
            }
            return _preference;
        }

        public static void ClearPreferenceCash()
        {
            _preference = null;
        }

        /// <summary>
        /// 呼び出し元の識別名で名前付きミューテックスを取り、このプロセスが持ち続ける
        /// </summary>
        public static void RegisterMutex(string name, int timeout)
        {
            var mutex = new Mutex(false, name);
            if (mutex.WaitOne(timeout))
            {
                lock (_mutexes)
                {
                    _mutexes[name] = mutex;
                }
            }
        }

        public void ShowPreference()
        {
            GetPreference().ShowDialog(null, 0);
        }

        /// <summary>
        /// シナリオ実行ジョブを作りJobSchedulerに渡す (uiLessでも同じジョブ)
        /// </summary>
        public void RunScenarioImpl(RunScenarioOption option, bool uiLess)
        {
            var preference = GetPreference();
            var job = new ScriptExecution
            {
                WorkingDirectory = CreateWorkingDirectory(preference),
                ModuleDirectory = preference.AsfalisModuleDirectory,
                AsfalisConfigSettingXmlPath = preference.AsfalisConfiguration.AsfalisConfigSettingXmlPath,
                InputFilePath = option.InputPath,
                OutputFilePath = option.OutputFilePath,
                OutputDirectoryPath = option.OutputDirPath ?? Path.GetDirectoryName(option.InputPath),
                ScriptPath = option.ScenarioPath,
                ScriptDisplayName = option.ScenarioLabel ?? Path.GetFileNameWithoutExtension(option.ScenarioPath),
                AdditonalJsonData = option.AdditionalParameters,
                StartedAt = DateTime.Now,
            };
            if (!string.IsNullOrEmpty(option.SourceCadViewPath))
            {
                job.AdditionalInputFilePathList.Add(option.SourceCadViewPath);
            }
            if (!string.IsNullOrEmpty(option.AdditionalArgs))
            {
                job.AdditonalJsonData["AdditionalArgs"] = option.AdditionalArgs;
            }
            var jobInputFilePath = Path.Combine(job.WorkingDirectory, ScriptExecution.JobInputFileName);
            File.WriteAllText(jobInputFilePath, job.Serialize());
            InvokeJobScheduler("RunScript", jobInputFilePath, null);
        }

        /// <summary>
        /// ファイルをENFに変換する
        /// </summary>
        public void Convert(string targetPath)
        {
            QueueCadToCad(new CadToCadTranslation { InputFilePath = targetPath, ReaderCadId = CadId.Enf }, null);
        }

        /// <summary>
        /// JSON (CadToCadTranslationの項目: InputFilePath, ReaderCadId, OutputFilePath...) の変換を行う
        /// </summary>
        public void ConvertFromJson(string jsonPath, string identification)
        {
            QueueCadToCad(JsonConvert.DeserializeObject<CadToCadTranslation>(File.ReadAllText(jsonPath)), identification);
        }

        /// <summary>
        /// ファイルをCAD (cadId) に取り込む。ファイルの指定がなければ選ぶ。componentModuleはリーダーのサービス
        /// </summary>
        public bool ImportDialog(string cadId, string componentModule, string targetPath, string inputFilePath, int fileTypeIndex, string initialDirPath, string identification)
        {
            var filePath = targetPath ?? inputFilePath ?? View.FileDialogs.AskInputFile(initialDirPath, FileType.CreateInputFileTypeList(GetPreference().AsfalisConfiguration), fileTypeIndex);
            if (filePath == null)
            {
                return false;
            }
            var job = new CadToCadTranslation { InputFilePath = filePath, ReaderCadId = cadId, ImportMode = true };
            if (!string.IsNullOrEmpty(componentModule))
            {
                job.ReaderComponent = new AsfalisComponent(componentModule, GetPreference().AsfalisConfiguration);
            }
            QueueCadToCad(job, identification);
            return true;
        }

        /// <summary>
        /// CAD (cadId) のファイルを書き出す。出力先の指定がなければ選ぶ。componentModuleはライターのサービス
        /// </summary>
        public int ExportDialog(string inputFilePath, string cadId, string componentModule, string targetPath, string outputFilePath, int fileTypeIndex, string initialDirPath, string identification)
        {
            var sourcePath = inputFilePath ?? targetPath;
            var outputPath = outputFilePath ?? View.FileDialogs.AskOutputFile(initialDirPath, FileType.CreateInputFileTypeList(GetPreference().AsfalisConfiguration), fileTypeIndex);
            if (sourcePath == null || outputPath == null)
            {
                return -1;
            }
            var job = new CadToCadTranslation { InputFilePath = sourcePath, WriterCadId = cadId, OutputFilePath = outputPath };
            if (!string.IsNullOrEmpty(componentModule))
            {
                job.WriterComponent = new AsfalisComponent(componentModule, GetPreference().AsfalisConfiguration);
            }
            QueueCadToCad(job, identification);
            return 0;
        }

        /// <summary>
        /// 足りない項目 (CAD、サービス、出力先、作業フォルダ) を埋めてcad_to_cad_input.jsonを書き、JobSchedulerにCadToCadで渡す
        /// </summary>
        private void QueueCadToCad(CadToCadTranslation job, string identification)
        {
            var preference = GetPreference();
            var configuration = preference.AsfalisConfiguration;
            job.WriterCadId = job.WriterCadId ?? configuration.GuessCadIdListByFile(job.InputFilePath).FirstOrDefault();
            job.ReaderCadId = job.ReaderCadId ?? configuration.GuessCadIdListByFile(job.OutputFilePath ?? "").FirstOrDefault();
            if (job.WriterComponent == null && job.WriterCadId != CadId.Enf)
            {
                job.WriterComponent = CreateComponent(configuration.FindWriterServiceByCadId(job.WriterCadId), configuration);
            }
            if (job.ReaderComponent == null && job.ReaderCadId != CadId.Enf)
            {
                job.ReaderComponent = CreateComponent(configuration.FindReaderServiceByCadId(job.ReaderCadId), configuration);
            }
            if (job.OutputFilePath == null)
            {
                var service = configuration.ConfigSetting.ServiceList.Items.FirstOrDefault(s => job.ReaderComponent != null && s.Id == job.ReaderComponent.ServiceId);
                job.OutputFilePath = AsfalisConfiguration.ChangeExtension(job.InputFilePath, service == null ? ".enf" : "." + service.DefaultOutputExtension);
            }
            var readerConfiguration = preference.FindConfigurationCad(job.ReaderCadId, null);
            job.ReaderCadVersion = job.ReaderCadVersion ?? (readerConfiguration == null ? null : readerConfiguration.CadVersion);
            job.OutputDirectory = job.OutputDirectory ?? Path.GetDirectoryName(job.OutputFilePath);
            job.WorkingDirectory = CreateWorkingDirectory(preference);
            job.ModuleDirectory = preference.AsfalisModuleDirectory;
            job.AsfalisConfigSettingXmlPath = configuration.AsfalisConfigSettingXmlPath;
            job.StartedAt = DateTime.Now;
            var jobInputFilePath = Path.Combine(job.WorkingDirectory, CadToCadTranslation.JobInputFileName);
            File.WriteAllText(jobInputFilePath, job.Serialize());
            InvokeJobScheduler("CadToCad", jobInputFilePath, identification);
        }

        private static AsfalisComponent CreateComponent(string serviceId, AsfalisConfiguration configuration)
        {
            return serviceId == null ? null : new AsfalisComponent(serviceId, configuration);
        }

        private static string CreateWorkingDirectory(Preference preference)
        {
            var workingDirectory = Path.Combine(preference.GetTemporaryDirectory(), Job.GenerateSessionId());
            Directory.CreateDirectory(workingDirectory);
            return workingDirectory;
        }

        private static void InvokeJobScheduler(string command, string inputFilePath, string identification)
        {
            var args = new Dictionary<string, string> { { "InputFilePath", inputFilePath }, { "Identification", identification } };
            new JobScheduler(Preference.JobSchedulerExePath).InvokeJobScheduler(command, args);
        }
    }
}
