/*
 * Runs a scenario through NgxConnector from command-line options, gathering the input file, an
 * optional source CAD view path and optional Documentum inspector settings into one
 * RunScenarioOption. Paths are normalized before the call, and the UILessMode flag is passed
 * through to the connector.
 */
using Asfalis.Model;

namespace Elysium.AsfalisProc.Model
{
    class RunScenarioCommand : AsfalisProcCommand
    {
        /// <summary>
        /// シナリオ実行
        /// </summary>
        /// <param name="parameter"></param>
        public override void Execute(object parameter)
        {
            var ngxConnector = new Elysium.AsfalisLite.NgxConnector();
            string sourceCadViewPath = null;
            
            if (!string.IsNullOrEmpty(Option.TargetPathList) && System.IO.File.Exists(Option.TargetPathList))
            {
                var lines = System.IO.File.ReadAllLines(Option.TargetPathList);
                // Only the second line of the list file becomes the source CAD view path; a file
                // with zero or one line leaves it null.
                if (lines.Length > 1)
                {
                    sourceCadViewPath = lines[1];
                }
            }
            var inputPath = Option.InputPath;
            // InputPath wins; TargetPath is used only when InputPath is empty.
            if (string.IsNullOrEmpty(inputPath) && !string.IsNullOrEmpty(Option.TargetPath))
            {
                inputPath = Option.TargetPath;
            }
            if (!string.IsNullOrEmpty(inputPath))
            {
                // Quotes left around a path by the shell are stripped, e.g. "a b.dat" with its
                // quotes becomes a b.dat.
                inputPath = inputPath.Trim('"');
            }
            var addParameter = new System.Collections.Generic.Dictionary<string, string>();
            //Documentum
            if (Option.DsInspectCadView != null || Option.DsInspectServer != null)
            {
                // Either setting alone is enough; the missing one is sent as an empty string.
                var dsInspector = new Elysium.AsfalisLite.Model.Dfms.InspectorInfo
                {
                    Cadview = (Option.DsInspectCadView ?? "").Trim('"'),
                    Server = (Option.DsInspectServer ?? "").Trim('"')
                };
                addParameter.Add("InspectorInfo", dsInspector.Serialize());
            }

            var runScenarioOption = new Elysium.AsfalisLite.Model.RunScenarioOption(inputPath, sourceCadViewPath, Option.ScenarioPath, Option.ScenarioLabel, Option.AdditionalArgs, Option.OutputDirPath, Option.OutputFilePath, addParameter);
            ngxConnector.RunScenarioImpl(runScenarioOption, Option.UILessMode);
        }
    }
}
