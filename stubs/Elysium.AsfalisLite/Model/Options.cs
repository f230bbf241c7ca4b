// Stand-in for the AsfalisLite product library: the option records AsfalisProc and the JobScheduler pass on.
using System.Collections.Generic;
using System.Linq;
using Asfalis.Model;
using Newtonsoft.Json;

namespace Elysium.AsfalisLite.Model
{
    /// <summary>
    /// シナリオ実行の指定
    /// </summary>
    public class RunScenarioOption
    {
        public RunScenarioOption(string inputPath, string sourceCadViewPath, string scenarioPath, string scenarioLabel, string additionalArgs, string outputDirPath, string outputFilePath, Dictionary<string, string> additionalParameters)
        {
            InputPath = inputPath;
            SourceCadViewPath = sourceCadViewPath;
            ScenarioPath = scenarioPath;
            ScenarioLabel = scenarioLabel;
            AdditionalArgs = additionalArgs;
            OutputDirPath = outputDirPath;
            OutputFilePath = outputFilePath;
            AdditionalParameters = additionalParameters;
        }

        public string InputPath { get; private set; }
        public string SourceCadViewPath { get; private set; }
        public string ScenarioPath { get; private set; }
        public string ScenarioLabel { get; private set; }
        public string AdditionalArgs { get; private set; }
        public string OutputDirPath { get; private set; }
        public string OutputFilePath { get; private set; }
        public Dictionary<string, string> AdditionalParameters { get; private set; }
    }

    /// <summary>
    /// CADで開くファイルの指定 (open_with_cad_option.json)
    /// </summary>
    public class OpenWithCadOption
    {
        public string CadId { get; set; }
        public string ElVersion { get; set; }
        public string FilePath { get; set; }
        public string ToolType { get; set; }
    }

    /// <summary>
    /// 入力ファイルの種類
    /// </summary>
    public class FileType
    {
        public string CadId { get; set; }
        public string Name { get; set; }
        public string Extension { get; set; }

        public static List<FileType> CreateInputFileTypeList(AsfalisConfiguration asfalisConfiguration)
        {
            return asfalisConfiguration.CadList.Select(item => new FileType { CadId = item.Id, Name = item.Name, Extension = item.Ext }).ToList();
        }
    }
}

namespace Elysium.AsfalisLite.Model.Dfms
{
    /// <summary>
    /// Documentumのインスペクター情報
    /// </summary>
    public class InspectorInfo
    {
        public string Cadview { get; set; }
        public string Server { get; set; }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
