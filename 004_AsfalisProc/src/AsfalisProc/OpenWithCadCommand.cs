/*
 * Opens a file in a CAD tool described by a JSON request file at Option.TargetPath, using the
 * current user's preference to find the CAD configuration. Each configuration whose CadId and
 * version both match launches the file once, so several matches mean several launches, and a
 * separate tool-type check can launch it again without any configuration.
 */
using Newtonsoft.Json;

namespace Elysium.AsfalisProc.Model
{
    class OpenWithCadCommand : AsfalisProcCommand
    {
        /// <summary>
        /// CADで開く
        /// </summary>
        /// <param name="parameter"></param>
        public override void Execute(object parameter)
        {
            var preference = Elysium.AsfalisLite.Model.Preference.Load(Asfalis.Model.AsfalisConfigSetting.ConfigSetting.Deserialize());

            var openWithCadOption = JsonConvert.DeserializeObject<Elysium.AsfalisLite.Model.OpenWithCadOption>(System.IO.File.ReadAllText(Option.TargetPath));
            // A request that deserializes to null ends the command without launching anything.
            if (openWithCadOption != null)
            {
                foreach (var cadConfigurationList in preference.CadConfigurationListList)
                {
                    if (cadConfigurationList.CadId == openWithCadOption.CadId)
                    {
                        foreach (var cadConfig in cadConfigurationList.ConfigurationList)
                        {
                            // Matching needs exact equality of CadVersion with ElVersion; with no
                            // match, nothing launches in this loop.
                            if (cadConfig.CadVersion == openWithCadOption.ElVersion)
                            {
                                var cadViewModel = new Elysium.AsfalisLite.ViewModel.OutputResult.CadViewModel(cadConfigurationList, cadConfig, preference, Logger, openWithCadOption.FilePath);
                                cadViewModel.StartImpl(openWithCadOption.FilePath);
                            }
                        }
                    }
                }
                //バージョン非依存
                if (openWithCadOption.ToolType == "expdq")
                {
                    // This branch runs whether or not a versioned launch happened above, passing
                    // null configuration list, configuration and file path so the launch depends
                    // on no CAD version.
                    var cadViewModel = new Elysium.AsfalisLite.ViewModel.OutputResult.CadViewModel(null, null, preference, Logger, null);
                    cadViewModel.StartImpl(openWithCadOption.FilePath);
                }
            }
        }
    }
}
