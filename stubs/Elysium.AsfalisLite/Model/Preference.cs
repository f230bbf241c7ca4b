// Stand-in for the AsfalisLite product library (Elysium.AsfalisLite), which is the maker's and not here.
// Preference: the product record (002 AdtInstallation), the translation configuration (003) and the user's CAD settings,
// kept as preference.json in the user common folder (or the local user folder, which wins when it has one).
// Only the members 004 AsfalisProc and 006 JobScheduler call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Asfalis.Model;
using Asfalis.Model.AsfalisConfigSetting;
using Elysium.ApplicationIntegrator;
using Newtonsoft.Json;

namespace Elysium.AsfalisLite.Model
{
    public class Preference
    {
        public const string FileName = "preference.json";

        private readonly AdtInstallation _installation;
        private readonly ConfigSetting _configSetting;
        private AsfalisConfiguration _asfalisConfiguration;

        /// <summary>
        /// CADのバージョンごとの設定
        /// </summary>
        public class ConfigurationCad
        {
            public string CadId { get; set; }
            public string CadVersion { get; set; }
            public bool IsEnabled { get; set; }
            public string CadWithVersionDisplayName { get; set; }
            /// <summary>CADの実行ファイル</summary>
            public string ExecutablePath { get; set; }
        }

        /// <summary>
        /// CADごとの設定
        /// </summary>
        public class ConfigurationCadList
        {
            public string CadId { get; set; }
            public string PrimaryCadVersion { get; set; }
            public List<ConfigurationCad> ConfigurationList { get; set; }
        }

        private Preference(AdtInstallation installation, ConfigSetting configSetting)
        {
            _installation = installation;
            _configSetting = configSetting;
            ApplicationConfiguration = new ApplicationConfiguration();
        }

        public static Preference Load(ConfigSetting configSetting)
        {
            var preference = new Preference(AdtInstallation.FindAdtInstallation(), configSetting);
            var path = new[] { LocalDirectory, preference.UserCommonDirectory }.Select(d => Path.Combine(d, FileName)).FirstOrDefault(File.Exists);
            if (path != null)
            {
                JsonConvert.PopulateObject(File.ReadAllText(path), preference, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
            }
            else
            {
                preference.CadConfigurationListList = preference.CreateCadConfigurationListList();
            }
            return preference;
        }

        public List<ConfigurationCadList> CadConfigurationListList { get; set; }

        public ApplicationConfiguration ApplicationConfiguration { get; set; }

        [JsonIgnore]
        public string ProductName { get { return _installation.ProductName; } }

        [JsonIgnore]
        public string ProductMode { get { return _installation.ProductMode; } }

        [JsonIgnore]
        public string AppName { get { return AdtInstallation.Application; } }

        [JsonIgnore]
        public AsfalisConfiguration AsfalisConfiguration
        {
            get { return _asfalisConfiguration ?? (_asfalisConfiguration = new AsfalisConfiguration(_configSetting)); }
        }

        [JsonIgnore]
        public string AsfalisModuleDirectory { get { return Path.Combine(_installation.Location, "module"); } }

        public static string AsfalisProcExePath { get { return AdtInstallation.FindAdtInstallation().AsfalisProcExePath; } }

        public static string JobSchedulerExePath { get { return Path.Combine(AdtInstallation.FindAdtInstallation().Location, @"bin\JobScheduler.exe"); } }

        [JsonIgnore]
        public string SettingUtilExePath { get { return Path.Combine(_installation.Location, @"bin\AsfalisSettingUtil.exe"); } }

        /// <summary>
        /// ジョブの作業フォルダ、ログ、ローカルユーザー設定を置くフォルダ
        /// </summary>
        public static string LocalDirectory
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AdtInstallation.Company, AdtInstallation.Application); }
        }

        /// <summary>
        /// ユーザー共有設定のフォルダ (現在のユーザーだけのインストールではそのユーザーのフォルダ)
        /// </summary>
        [JsonIgnore]
        public string UserCommonDirectory
        {
            get
            {
                var folder = IsApplicationUsersOnlyCurrentUser() ? Environment.SpecialFolder.ApplicationData : Environment.SpecialFolder.CommonApplicationData;
                return Path.Combine(Environment.GetFolderPath(folder), AdtInstallation.Company, AdtInstallation.Application);
            }
        }

        public bool IsApplicationUsersOnlyCurrentUser()
        {
            return _installation.ApplicationUsers == "OnlyCurrentUser";
        }

        public string GetAsfalisProcExePath()
        {
            return _installation.AsfalisProcExePath;
        }

        public bool IsModifiedCompanyAndSeries()
        {
            return AdtInstallation.IsModifiedCompanyAndSeries;
        }

        public bool IsModifiedProductInfo()
        {
            return AdtInstallation.IsModifiedProductInfo;
        }

        public string GetTemporaryDirectory()
        {
            return Path.Combine(LocalDirectory, "temp");
        }

        public ConfigurationCad FindConfigurationCad(string cadId, string cadVersion)
        {
            var list = CadConfigurationListList?.FirstOrDefault(l => l.CadId == cadId);
            return list == null ? null : list.ConfigurationList.FirstOrDefault(c => c.CadVersion == (cadVersion ?? list.PrimaryCadVersion));
        }

        /// <summary>
        /// 出力を開くCADが設定されているか
        /// </summary>
        public bool IsCadPluginSupported(string cadId, string cadVersion)
        {
            var configurationCad = FindConfigurationCad(cadId, cadVersion);
            return configurationCad != null && configurationCad.IsEnabled && !string.IsNullOrEmpty(configurationCad.ExecutablePath);
        }

        /// <summary>
        /// 変換設定のCAD一覧から設定を作る。変換コンポーネントがインストールされているバージョンを有効にする
        /// </summary>
        private List<ConfigurationCadList> CreateCadConfigurationListList()
        {
            return _configSetting.CadInfoList.Items.Select(cadInfo => new ConfigurationCadList
            {
                CadId = cadInfo.CadId,
                PrimaryCadVersion = cadInfo.CadVersionList.Items.Select(v => v.Id).FirstOrDefault(),
                ConfigurationList = cadInfo.CadVersionList.Items.Select(v => new ConfigurationCad
                {
                    CadId = cadInfo.CadId,
                    CadVersion = v.Id,
                    IsEnabled = AsfalisConfiguration.IsAdapterComponentInstalled(AsfalisModuleDirectory, cadInfo.CadId, v.Id),
                    CadWithVersionDisplayName = cadInfo.Label + " " + v.Label,
                    ExecutablePath = (FindConfigurationCad(cadInfo.CadId, v.Id) ?? new ConfigurationCad()).ExecutablePath,
                }).ToList(),
            }).ToList();
        }

        public List<AsfalisComponent> CreateAsfalisComponentList()
        {
            var list = new List<AsfalisComponent>();
            foreach (var service in _configSetting.ServiceList.Items)
            {
                var component = new AsfalisComponent(service.Id, AsfalisConfiguration);
                var configurationCad = FindConfigurationCad(service.CadId, null);
                if (configurationCad != null)
                {
                    component.CadConfiguration = new CadConfiguration
                    {
                        CadVersion = configurationCad.CadVersion,
                        CadInstallationDirectory = string.IsNullOrEmpty(configurationCad.ExecutablePath) ? "" : Path.GetDirectoryName(configurationCad.ExecutablePath),
                    };
                    component.IsDefaultCadVersion = true;
                }
                list.Add(component);
            }
            return list;
        }

        /// <summary>
        /// 設定ツールに渡す、有効なCADの設定
        /// </summary>
        public string GetSUArgumentsForShortcut()
        {
            return string.Concat(CadConfigurationListList.SelectMany(l => l.ConfigurationList).Where(c => c.IsEnabled)
                .Select(c => string.Format(" /CadId:{0} /CadVersion:{1}", c.CadId, c.CadVersion)));
        }

        /// <summary>
        /// インストール時: CADの設定を作り直してユーザー共有設定に保存する
        /// </summary>
        public void InitializeOnInstallation()
        {
            CadConfigurationListList = CreateCadConfigurationListList();
            Save(false);
        }

        /// <summary>
        /// ユーザー共有フォルダがなければ作り、初期データのうちまだないファイルをコピーする
        /// </summary>
        public void InitializePreferenceData(string initialDataFolder)
        {
            Directory.CreateDirectory(UserCommonDirectory);
            foreach (var file in Directory.GetFiles(initialDataFolder))
            {
                var destination = Path.Combine(UserCommonDirectory, Path.GetFileName(file));
                if (!File.Exists(destination))
                {
                    File.Copy(file, destination);
                }
            }
        }

        public void Save(bool localUserSetting)
        {
            var folder = localUserSetting ? LocalDirectory : UserCommonDirectory;
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, FileName), JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        /// <summary>
        /// 設定画面を開く (mode: 0 ユーザー共有設定, 1 インストール・アップデート時の確認, 2 ローカルユーザー設定)
        /// </summary>
        public void ShowDialog(string cadId, int mode)
        {
            var viewModel = new ViewModel.PreferenceViewModel(this, mode == 2) { CadId = cadId };
            var window = new View.PreferenceWindow { DataContext = viewModel };
            viewModel.RequestClose += (s, e) => window.Close();
            window.ShowDialog();
        }
    }

    /// <summary>
    /// アプリケーションの構成
    /// </summary>
    public class ApplicationConfiguration
    {
        public bool EnableLocalUserSetting { get; set; } = true;
        public bool EnableUserCommonSetting { get; set; } = true;
        public bool DisableApplicationSetting { get; set; }
        public TextLogConfiguration TextLogConfiguration { get; set; }
    }

    /// <summary>
    /// 変換ログ(elybatch.log)を出力フォルダにコピーするか
    /// </summary>
    public class TextLogConfiguration
    {
        public bool CopyToOutputDirectory { get; set; }
        public string Extension { get; set; }
    }
}
