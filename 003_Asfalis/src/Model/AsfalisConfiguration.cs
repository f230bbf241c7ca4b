/*
 * Answers lookups over two loaded settings: the controller setting, which is deserialized for the
 * application language when the object is built, and the config setting passed in, whose service
 * list drives most queries. Queries map between CAD ids, service ids and file names. Others decide
 * whether an adapter or optimizer is installed by testing condition component paths under a module
 * directory, or read per-service data such as parameter sections and default adapter types. Nearly
 * every lookup is a linear scan that returns the first match in list order, or null, false or an
 * empty list when nothing matches. Static helpers strip a trailing numeric revision suffix before
 * changing a file's extension.
 */
using Asfalis.Model.AdcSetting;
using Asfalis.Model.AsfalisConfigSetting;
using Asfalis.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Asfalis.Model
{
    public class AsfalisConfiguration
    {
        public const string ConfigKeywordLegacyMode = "Legacy_Mode";

        public ControllerSetting ControllerSetting { get; private set; }
		public AsfalisConfigSetting.ConfigSetting ConfigSetting { get; private set; }
		public string AsfalisConfigSettingXmlPath { get { return this.ConfigSetting.AsfalisConfigSettingXmlPath; } }

        public AsfalisConfiguration(AsfalisConfigSetting.ConfigSetting configSetting)
		{
			this.ConfigSetting = configSetting;
			// ConfigSetting has to be assigned first, because the controller setting is loaded
			// using its ApplicationLang.
			this.ControllerSetting = ControllerSetting.Deserialize(this.ConfigSetting.ApplicationLang);
		}

        /// <summary>
        /// Both wrappers defer to FindAdapterServiceByCadId, which reads the config setting's
        /// service list, not the controller setting (compare FindServiceInControllerSetting).
        /// </summary>
        public string FindWriterServiceByCadId(string cadId)
        {
            return this.FindAdapterServiceByCadId(true, cadId);
        }

        public string FindReaderServiceByCadId(string cadId)
        {
            return this.FindAdapterServiceByCadId(false, cadId);
        }

        public string FindStandaloneCadId(string cadId)
        {
            // Fixed mapping for three CAD ids; any other id, including null, gives null.
            if (cadId == "117") return "170";
            if (cadId == "114") return "172";
            if (cadId == "104") return "171";
            return null;
        }

        public string GuessCadIdByServiceId(string serviceId)
        {
            // Searches the type lists of all components, writer and reader alike, and returns the
            // Key of the first type whose ComponentName equals serviceId.
            foreach (Component component in this.ControllerSetting.ComponentList.Components)
            {
                foreach (ComponentType cType in component.TypeList.Types)
                {
                    if (cType.ComponentName == serviceId)
                    {
                        return cType.Key;
                    }
                }
            }
            return null;
        }

        public string GuessCadIdByFile(string filePath)
        {
            // Path.GetExtension keeps the leading dot (e.g. ".prt"), so each comma-separated Ext
            // entry gets a dot prefixed and is compared ignoring case but without trimming spaces.
            string fileExt = Path.GetExtension(filePath);
            foreach (CadListItem item in this.ControllerSetting.CadList.Items)
            {
                foreach (string ext in item.Ext.Split(','))
                {
                    if (("." + ext).Equals(fileExt, StringComparison.OrdinalIgnoreCase))
                    {
                        return item.Id;
                    }
                }
            }
            // Only reached when no CadList extension matched; e.g. "body.prt.3" has extension
            // ".3", and if no CadList entry lists "3" the numeric-suffix pattern matches and "104"
            // is returned.
            var fileName = Path.GetFileName(filePath);
            if (fileName != null && Regex.IsMatch(fileName, @"\.\d+$"))
            {
                //ルビー
                return "104";
            }
            return null;
        }

        /// <summary>
        /// Unlike GuessCadIdByFile, this collects every candidate instead of stopping at the first:
        /// all CadList matches in list order, then the fixed ids from the name rules below. The
        /// same id can appear more than once, e.g. if a CadList entry with id "104" also lists
        /// "prt".
        /// </summary>
        public List<string> GuessCadIdListByFile(string filePath)
        {
            List<string> ret = new List<string>();

            string fileExt = Path.GetExtension(filePath);
            // fileExt is null only when filePath is null; a name without an extension gives an
            // empty string, which no ".ext" can equal.
            if (fileExt != null)
            {
                foreach (CadListItem item in this.ControllerSetting.CadList.Items)
                {
                    foreach (string ext in item.Ext.Split(','))
                    {
                        if (("." + ext).Equals(fileExt, StringComparison.OrdinalIgnoreCase))
                        {
                            ret.Add(item.Id);
                        }
                    }
                }
            }

            var fileName = Path.GetFileName(filePath);
            if (fileName != null)
            {
                // A numeric suffix, or a .prt or .asm extension in any case, adds both "104" and
                // "171"; e.g. "gear.prt.2" and "GEAR.PRT" each add the pair.
                if (Regex.IsMatch(fileName, @"\.\d+$") || Path.GetExtension(fileName).ToLower() == ".prt" ||
                    Path.GetExtension(fileName).ToLower() == ".asm")
                {
                    //ルビー
                    ret.Add("104");
                    ret.Add("171");
                }

                // This prefix test is case-sensitive and independent of the rule above, so one
                // name can add ids from both rules.
                if (fileExt != null && (fileExt.StartsWith(".enf_") || fileExt.StartsWith(".drx_")))
                {
                    //CREO
                    ret.Add("100");
                }
            }
            return ret;
        }

        /// <summary>
        /// The three public checks differ only in which services they consider. With both flags
        /// true every service of the CAD id is checked, writer-only skips services marked as
        /// readers, and reader-only skips those marked as writers. Services with no IsWriter value
        /// are considered in every mode.
        /// </summary>
        public bool IsAdapterComponentInstalled(string moduleDirectory, string cadId, string cadVersion)
        {
            return this.IsAdapterComponentInstalledImpl(moduleDirectory, cadId, cadVersion, true, true);
        }

        public bool IsWriterAdapterComponentInstalled(string moduleDirectory, string cadId, string cadVersion)
        {
            return this.IsAdapterComponentInstalledImpl(moduleDirectory, cadId, cadVersion, true, false);
        }

        public bool IsReaderAdapterComponentInstalled(string moduleDirectory, string cadId, string cadVersion)
        {
            return this.IsAdapterComponentInstalledImpl(moduleDirectory, cadId, cadVersion, false, true);
        }

        private bool IsAdapterComponentInstalledImpl(string moduleDirectory, string cadId, string cadVersion, bool checkWriter, bool checkReader)
        {
            foreach (Service service in this.ConfigSetting.ServiceList.Items)
            {
                if (service.CadId == cadId)
                {
                    if (!checkReader)
                    {
                        if (service.IsWriter.HasValue)
                        {
                            if (!service.IsWriter.Value)
                            {
                                continue;
                            }
                        }
                    }
                    if (!checkWriter)
                    {
                        if (service.IsWriter.HasValue)
                        {
                            if (service.IsWriter.Value)
                            {
                                continue;
                            }
                        }
                    }
                    // A service with no conditions never counts as installed. With a null
                    // cadVersion, any condition whose component path exists under moduleDirectory
                    // as a file or directory is enough.
                    var conditionList = service.ConditionList.Items;
                    if (conditionList.Any())
                    {
                        string path = null;
                        foreach (Condition condition in conditionList)
                        {
                            if (cadVersion == null)
                            {
                                if (string.IsNullOrEmpty(condition.ComponentPath))
                                {
                                    continue;
                                }
                                path = Path.Combine(moduleDirectory, condition.ComponentPath);
                                if (File.Exists(path) == false && Directory.Exists(path) == false)
                                {
                                    continue;
                                }
                                return true;
                            }

                            // With a version, only the first condition whose CadVersion equals it
                            // is tested. If that condition has an empty path, or no condition
                            // matches, path stays null and the scan moves on to the next service
                            // with the same CAD id.
                            if (cadVersion == condition.CadVersion)
                            {
                                if (string.IsNullOrEmpty(condition.ComponentPath))
                                {
                                    path = null;
                                    break;
                                }
                                path = Path.Combine(moduleDirectory, condition.ComponentPath);
                                break;
                            }
                        }
                        if (!string.IsNullOrEmpty(path))
                        {
                            if (File.Exists(path) == true || Directory.Exists(path) == true)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Matches by service id rather than by CAD id and ignores CadVersion; it succeeds on the
        /// first condition whose component path exists as a file or directory.
        /// </summary>
        public bool IsOptimizerComponentInstalled(string moduleDirectory, string serviceId)
        {
            foreach (Service service in this.ConfigSetting.ServiceList.Items)
            {
                if (service.Id == serviceId)
                {
                    var conditionList = service.ConditionList.Items;
                    if (conditionList.Any())
                    {
                        foreach (Condition condition in conditionList)
                        {
                            if (string.IsNullOrEmpty(condition.ComponentPath))
                            {
                                continue;
                            }
                            string path = Path.Combine(moduleDirectory, condition.ComponentPath);
                            if (File.Exists(path) == true || Directory.Exists(path) == true)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        public static string GetExtension(string fileName)
        {
            return Path.GetExtension(fileName);
        }

        public static string GetFileNameWithoutExtension(string fileName)
        {
            return Path.GetFileNameWithoutExtension(fileName);
        }

        /// <summary>
        /// Strips a trailing numeric revision before replacing the extension: "a\model.prt.12" with
        /// ".stp" gives "a\model.stp".
        /// </summary>
        public static string ChangeExtension(string path, string extension)
        {
            return Path.ChangeExtension(RemoveCreoRevisionNumber(path), extension);
        }

        public static string RemoveCreoRevisionNumber(string path)
        {
            // The greedy group keeps everything before the final ".digits" suffix, so "x.prt.3"
            // becomes "x.prt", while "x.prt" and "x.3a" are returned unchanged.
            Regex r = new Regex(@"^(.*)\.\d+$");
            Match m = r.Match(path);
            if (m.Success == true)
            {
                return m.Groups[1].Value;
            }
            return path;
        }

        /// <summary>
        /// Returns the Id of the first service for cadId whose IsWriter matches the requested role;
        /// services with IsWriter unset are never returned.
        /// </summary>
        private string FindAdapterServiceByCadId(bool isWriter, string cadId)
        {
            foreach (Service service in this.ConfigSetting.ServiceList.Items)
            {
                if (service.CadId == cadId)
                {
                    if (service.IsWriter.HasValue)
                    {
                        if (isWriter)
                        {
                            if (service.IsWriter.Value == true)
                            {
                                return service.Id;
                            }
                        }
                        if (!isWriter)
                        {
                            if (service.IsWriter.Value == false)
                            {
                                return service.Id;
                            }
                        }
                    }
                }
            }
            return null;
        }

        public string FindServiceInControllerSetting(bool isWriter, string cadId)
        {
            // Reads the controller setting instead: writer lookups use the component keyed
            // "cad2enf" and reader lookups the one keyed "enf2cad". The name of the type whose Key
            // equals cadId is returned, and a missing component or type gives null.
            var component = this.ControllerSetting.ComponentList.Components
                .FirstOrDefault(comp => comp.Key == (isWriter ? "cad2enf" : "enf2cad"));
            if (component == null)
            {
                return null;
            }
            return component.TypeList.Types
                .FirstOrDefault(item => item.Key == cadId)?.ComponentName;
        }

        /// <summary>
        /// isWriter is always assigned: it gets the matching service's flag, which may itself be
        /// null, or null when no service has this id.
        /// </summary>
        public string FindAdapterCadIdByServiceId(string serviceId, out bool? isWriter)
        {
            foreach (Service service in this.ConfigSetting.ServiceList.Items)
            {
                if (service.Id == serviceId)
                {
                    isWriter = service.IsWriter;
                    return service.CadId;
                }
            }
            isWriter = null;
            return null;
        }

        public InternalServiceList GetInternalServiceList(string serviceId)
        {
            // Like the other service-id lookups, this returns data from the first service with
            // that id, or null.
            foreach (Service service in this.ConfigSetting.ServiceList.Items)
            {
                if (service.Id == serviceId)
                {
                    return service.InternalServiceList;
                }
            }
            return null;
        }

        public System.Collections.ObjectModel.ObservableCollection<CadListItem> CadList
        {
            get { return this.ControllerSetting.CadList.Items; }
        }

        public string GetParameterSectionByServiceId(string serviceId)
        {
            foreach (Service service in this.ConfigSetting.ServiceList.Items)
            {
                if (service.Id == serviceId)
                {
                    return service.ParameterSection;
                }
            }
            return null;
        }

        public bool? IsFwbAdapterDefault(string serviceId, Dictionary<string, string> serviceIdToDefaultAdapterType)
        {
            // An entry in the caller's dictionary overrides the service list; e.g. a value of
            // "fwb" gives true and any other value gives false. ContainsKey throws for a null
            // serviceId.
            if (serviceIdToDefaultAdapterType.ContainsKey(serviceId))
            {
                return serviceIdToDefaultAdapterType[serviceId] == "fwb";
            }
            foreach (Service service in this.ConfigSetting.ServiceList.Items)
            {
                if (service.Id == serviceId)
                {
                    // A service without a DefaultAdapterType yields null, as does an unknown
                    // service id.
                    return service.DefaultAdapterType == null ? (bool?)null : (service.DefaultAdapterType == "fwb");
                }
            }
            return null;
        }

        /// <summary>
        /// Adds one entry per condition whose component path exists, so a service installed for
        /// several CAD versions appears once per version; conditions with an empty path are
        /// skipped.
        /// </summary>
        public List<InstalledService> GetInstalledServiceList(string moduleDirectory)
        {
            var ret = new List<InstalledService>();
            foreach (Service service in this.ConfigSetting.ServiceList.Items)
            {
                foreach (Condition condition in service.ConditionList.Items)
                {
                    if (string.IsNullOrEmpty(condition.ComponentPath))
                    {
                        continue;
                    }
                    string path = Path.Combine(moduleDirectory, condition.ComponentPath);
                    if (File.Exists(path) || Directory.Exists(path))
                    {
                        ret.Add(new InstalledService { ServiceId = service.Id, CadVersion = condition.CadVersion});
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Membership test on a fixed set of fourteen CAD ids; any other value, including null,
        /// returns false.
        /// </summary>
        public bool IsInstallDirectorySettingRequired(string cadId)
        {
            switch (cadId)
            {
                case "103":
                case "304":
                case "104":
                case "317":
                case "179":
                case "112":
                case "309":
                case "114":
                case "117":
                case "145":
                case "109":
                case "195":
                case "164":
                case "314":
                    return true;
            }
            return false;
        }
    }
}
