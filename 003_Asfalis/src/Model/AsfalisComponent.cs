/*
 * Describes one conversion component named by a service id. The constructor takes the parameter
 * section for that id from an AsfalisConfiguration and wraps it in an AsfalisParameterSet; when no
 * configuration is given, it first loads a default one. Each read of ElybatchConfig writes
 * CAD-specific keys into a private dictionary, using the CAD id guessed from the service id and
 * the attached CadConfiguration, then copies that configuration's own entries over them.
 * SetAsfalisConfiguration passes a configuration down the whole InternalComponentList tree, which
 * CadToCadTranslation.Deserialize relies on after loading a job from JSON.
 */
using System.Collections.Generic;
using System.IO;
using Elysium.ComponentLib;

namespace Asfalis.Model
{
    public class AsfalisComponent
    {
        private readonly string _serviceId;
        /// <summary>
        /// Changed in place by the ElybatchConfig getter and kept for the component's lifetime, so
        /// a key written on one read stays on later reads until something overwrites it.
        /// </summary>
        private readonly Dictionary<string, string> _elybatchConfig;
        private AsfalisConfiguration _asfalisConfiguration;
        private CadConfiguration _cadConfiguration;

        public string ServiceId { get { return _serviceId; } }

        public bool IsDefaultCadVersion { get; set; }

        public CadConfiguration CadConfiguration
        {
            get { return _cadConfiguration; }
            set { _cadConfiguration = value; }
        }

        /// <summary>
        /// Delegates to ParameterSet, so this throws NullReferenceException if ParameterSet has
        /// been set to null after construction.
        /// </summary>
        public void OverwriteParameter(string key, string value)
        {
            ParameterSet.OverwriteParameter(key, value);
        }

        public AsfalisParameterSet ParameterSet { get; set; }

        public IDictionary<string, string> ElybatchConfig
        {
            get
            {
                // Both configurations are needed: the Asfalis one maps the service id to a CAD id,
                // and the CAD one supplies the directory and extra entries. Without either, the
                // dictionary is returned as it stands, which is empty for a fresh component.
                if (_cadConfiguration != null && _asfalisConfiguration != null)
                {
                    // CADインストールディレクトリから正規表現でCADのバージョン、リリースを取得するように変更したことに伴い、
                    // CAD情報が取得できない場合(オーサリングCADライセンスが未登録な場合)は_cadConfiguration.CadInstallationDirectoryが空文字になるので
                    // elybatch.confに空文字が設定されてしまい、実行時エラーになってしまう。
                    // この問題を回避するため、CadInstallationDirectoryが空文字の場合は元の値をelybatch.confに設定するように対応。

                    var cadId = _asfalisConfiguration.GuessCadIdByServiceId(_serviceId);
                    // May be null or empty. The branches below write it as is, except the
                    // Cad_Start_Cmd fallback, and entries copied afterwards from
                    // CadConfiguration.ElybatchConfig replace it when they use the same key.
                    var installationDir = _cadConfiguration.CadInstallationDirectory;

                    // The key that receives the directory depends on the CAD id: Path_Translator
                    // for the CatiaV5 ids, Cad_Start_Cmd for the Creo ids, and Cad_Install_Dir for
                    // any other id, including a null guess.
                    if (cadId == Model.CadId.CatiaV5 || cadId == Model.CadId.CatiaV5Cf)
                    {
                        _elybatchConfig["Path_Translator"] = installationDir;
                    }
                    else if (cadId == Model.CadId.Creo || cadId == Model.CadId.CreoCf)
                    {
                        _elybatchConfig["Cad_Start_Cmd"] = installationDir;
                    }
                    else if (cadId == Model.CadId.CreoElementsDirect)
                    {
                        _elybatchConfig["Path_Translator"] = installationDir;
                        string elybatchCadStartCmd;
                        // CreoElementsDirect takes its start command from the CAD configuration
                        // when one is present. Otherwise the command is built from the directory,
                        // so "D:\app" gives "D:\app\SolidDesigner.exe"; an empty directory writes
                        // no entry.
                        if (_cadConfiguration.ElybatchConfig != null
                            && _cadConfiguration.ElybatchConfig.TryGetValue("Cad_Start_Cmd", out elybatchCadStartCmd))
                        {
                            // Cad_Start_Cmdの情報を入れないとdac2outが起動できない
                            // ただし、cad_install_dirが空の場合複雑になるので入れておかないと都合が悪い
                            _elybatchConfig["Cad_Start_Cmd"] = elybatchCadStartCmd;
                        }
                        else if (!string.IsNullOrEmpty(installationDir))
                        {
                            _elybatchConfig["Cad_Start_Cmd"] = Path.Combine(installationDir, "SolidDesigner.exe");
                        }
                    }
                    else // (e.g.) CatiaV6_Xcad, SolidWorks
                    {
                        _elybatchConfig["Cad_Install_Dir"] = installationDir;
                    }

                    // Runs after the per-CAD keys, so any key in CadConfiguration.ElybatchConfig
                    // wins over the value set above.
                    if (_cadConfiguration.ElybatchConfig != null)
                    {
                        foreach (var pair in _cadConfiguration.ElybatchConfig)
                        {
                            _elybatchConfig[pair.Key] = pair.Value;
                        }
                    }
                }

                return _elybatchConfig;
            }
            set { }
        }

        /// <summary>
        /// Replaces a null configuration with one built from the deserialized config setting.
        /// InternalComponentList starts empty rather than null.
        /// </summary>
        public AsfalisComponent(string serviceId, AsfalisConfiguration asfalisConfiguration)
        {
            if (asfalisConfiguration == null)
            {
                asfalisConfiguration = new AsfalisConfiguration(
                    AsfalisConfigSetting.ConfigSetting.Deserialize());
            }
            _serviceId = serviceId;
            _asfalisConfiguration = asfalisConfiguration;

            _elybatchConfig = new Dictionary<string, string>();

            ParameterSet = new AsfalisParameterSet(
                asfalisConfiguration.GetParameterSectionByServiceId(serviceId));

            InternalComponentList = new List<AsfalisComponent>();
        }

        public List<AsfalisComponent> InternalComponentList { get; set; }

        /// <summary>
        /// Recurses through nested components so the whole tree shares one configuration instance;
        /// ParameterSet is not rebuilt here.
        /// </summary>
        public void SetAsfalisConfiguration(AsfalisConfiguration configuration)
        {
            _asfalisConfiguration = configuration;
            if (InternalComponentList != null)
            {
                foreach (var component in InternalComponentList)
                {
                    component.SetAsfalisConfiguration(configuration);
                }
            }
        }

        public static class ServiceIdDefinition
        {
            public const string Dek = "dek";
            public const string CatiaV5Writer = "catiav52enf";
            public const string CatiaV5Reader = "enf2catiav5";
            public const string CatiaV5SAWriter = "dsav52enf";
            public const string CatiaV5SAReader = "enf2dsav5";
            public const string CreoWriter = "proe2enf";
            public const string NxWriter = "nx2enf";
            public const string JtWriter = "jt2enf";
            public const string StepWriter = "step2enf";
            public const string SolidWorksReader = "enf2sw";
            public const string MdtReader = "enf2mdt";
            public const string JtReader = "enf2jt";
            public const string StepReader = "enf2step";
        }
    }
}
