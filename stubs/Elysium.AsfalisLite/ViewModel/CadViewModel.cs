// Stand-in for the AsfalisLite product library: opening a file in the CAD of a configuration.
// A CAD system is a host program: it is started from the configuration's executable with the file as its argument.
using System.Diagnostics;
using System.Linq;
using Elysium.AsfalisLite.Model;
using log4net;

namespace Elysium.AsfalisLite.ViewModel.OutputResult
{
    public class CadViewModel
    {
        private readonly Preference.ConfigurationCadList _configurationCadList;
        private readonly Preference.ConfigurationCad _configurationCad;
        private readonly Preference _preference;
        private readonly ILog _logger;

        public CadViewModel(Preference.ConfigurationCadList configurationCadList, Preference.ConfigurationCad configurationCad, Preference preference, ILog logger, string filePath)
        {
            _configurationCadList = configurationCadList;
            _configurationCad = configurationCad;
            _preference = preference;
            _logger = logger;
        }

        /// <summary>
        /// ファイルをCADで開く。CADの指定がなければファイルの種類のCAD (優先バージョン) で開く
        /// </summary>
        public void StartImpl(string filePath)
        {
            var configurationCad = _configurationCad;
            if (configurationCad == null)
            {
                var cadId = _configurationCadList != null ? _configurationCadList.CadId : _preference.AsfalisConfiguration.GuessCadIdListByFile(filePath).FirstOrDefault();
                configurationCad = _preference.FindConfigurationCad(cadId, null);
            }
            if (configurationCad == null || string.IsNullOrEmpty(configurationCad.ExecutablePath))
            {
                _logger?.Error("No CAD is set to open " + filePath);
                return;
            }
            _logger?.Info(string.Format("Opening {0} with {1}", filePath, configurationCad.CadWithVersionDisplayName));
            Process.Start(configurationCad.ExecutablePath, "\"" + filePath + "\"");
        }
    }
}
