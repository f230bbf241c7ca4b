/*
 * Holds the parsed command-line switches for the process. Each property's attribute names the
 * switch that fills it; PreferenceCommand rebuilds these switches as /Name:value text, such as
 * /Command:Preference and /ReRunAsAdmin. The Command string picks which action runs. The other
 * properties are inputs that only some commands read, mostly paths, CAD identifiers and boolean
 * flags. Properties with neither an initializer nor an attribute Default start as null, false or
 * 0.
 */
using CmdLine;

namespace Elysium.AsfalisProc.Model
{
    /// <summary>
    /// The CommandLineArguments attribute marks this class as the type the CmdLine parser fills.
    /// The Command value in each property's CommandLineParameter is the switch name bound to that
    /// property.
    /// </summary>
    [CommandLineArguments]
    public class Option
    {
        /// <summary>
        /// Names of the commands the process accepts in Command. The same strings double as command
        /// names passed to the job scheduler: ShowTranslationListCommand sends ShowTranslationList
        /// and TerminateServiceCommand sends Exit. Comparisons against Command use ==, which is
        /// ordinal and case-sensitive, so /Command:preferencesu would not match PreferenceSU.
        /// </summary>
        internal static class CommandType
        {
            internal const string Convert = "Convert";
            internal const string RunScenario = "RunScenario";
            internal const string OpenWithCad = "OpenWithCad";
            internal const string ShowTranslationList = "ShowTranslationList";
            internal const string About = "About";
            internal const string LaunchCad = "LaunchCad";
            internal const string LaunchApplication = "LaunchApplication";
            internal const string Preference = "Preference";
            /// <summary>
            /// Selects the PreferenceCommand branch that calls ShowDialog with CadId and User
            /// instead of opening PreferenceWindow. Plain Preference, when no flag claims it first,
            /// opens the window.
            /// </summary>
            internal const string PreferenceSU = "PreferenceSU";
            internal const string BatchConvert = "BatchConvert";
            internal const string TranslationOption = "TranslationOption";
            internal const string ImportDialog = "ImportDialog";
            internal const string ExportDialog = "ExportDialog";
            /// <summary>
            /// Sent to the job scheduler by TerminateServiceCommand together with a ParentProcessId
            /// argument.
            /// </summary>
            internal const string Exit = "Exit";
        }

        /// <summary>
        /// Starts at -1 rather than the int default of 0, so when the switch is not given the value
        /// cannot be mistaken for index 0.
        /// </summary>
        [CommandLineParameter(Command = "FileTypeIndex")]
        public int FileTypeIndex { get; set; } = -1;

        /// <summary>
        /// コマンド
        /// </summary>
        [CommandLineParameter(Command = "Command", Default = CommandType.About)]
        public string Command { get; set; }

        /// <summary>
        /// Commandが/Command:Convert か /Command:OpenWithCadのときに指定するファイルパス
        /// </summary>
        [CommandLineParameter(Command = "InputPath")]
        public string InputPath { get; set; }

        /// <summary>
        /// OpenWithCAD時の元ファイルのパス
        /// </summary>
        [CommandLineParameter(Command = "InputFilePath")]
        public string InputFilePath { get; set; }

        /// <summary>
        /// シナリオParameter.xmlパス
        /// </summary>
        [CommandLineParameter(Command = "ScenarioPath")]
        public string ScenarioPath { get; set; }

        /// <summary>
        /// 出力先ディレクトリパス
        /// </summary>
        [CommandLineParameter(Command = "OutputDirPath")]
        public string OutputDirPath { get; set; }

        /// <summary>
        /// 出力先ファイルパス
        /// </summary>
        [CommandLineParameter(Command = "OutputFilePath")]
        public string OutputFilePath { get; set; }

        [CommandLineParameter(Command = "UILessMode")]
        public bool UILessMode { get; set; }

        /// <summary>
        /// 汎用的に使うファイルパス
        /// </summary>
        [CommandLineParameter(Command = "TargetPath")]
        public string TargetPath { get; set; }

        /// <summary>
        /// 汎用的に使うファイルパスリストファイル
        /// </summary>
        [CommandLineParameter(Command = "TargetPathList")]
        public string TargetPathList { get; set; }

        /// <summary>
        /// インストールされていないCADの変換設定を有効にするかどうか (/Command:Preferenceで使用)
        /// </summary>
        [CommandLineParameter(Command = "ConfirmCadInstallation")]
        public bool ConfirmCadInstallation { get; set; }

        /// <summary>
        /// ショートカット作成の確認を行うか (/Command:Preferenceで使用)
        /// </summary>
        [CommandLineParameter(Command = "ConfirmShortcutCreation")]
        public bool ConfirmShortcutCreation { get; set; }

        /// <summary>
        /// インストール時の初期化処理をするかどうか (/Command:Preferenceで使用)
        /// </summary>
        [CommandLineParameter(Command = "InitializeOnInstallation")]
        public bool InitializeOnInstallation { get; set; }

        /// <summary>
        /// デスクトップに全Asfalis製品のショートカットを作成する (/Command:Preferenceで使用)
        /// </summary>
        [CommandLineParameter(Command = "CreateAllShortcutsInDesktop")]
        public bool CreateAllShortcutsInDesktop { get; set; }

        /// <summary>
        /// デスクトップにこのコマンドラインで指定したアプリのショートカットを作成する (/Command:Preferenceで使用)
        /// </summary>
        [CommandLineParameter(Command = "CreateShortcutInDesktop")]
        public bool CreateShortcutInDesktop { get; set; }

        /// <summary>
        /// プログラムメニューにこのコマンドラインで指定したアプリのショートカットを作成する (/Command:Preferenceで使用)
        /// </summary>
        [CommandLineParameter(Command = "CreateShortcutInProgramMenu")]
        public bool CreateShortcutInProgramMenu { get; set; }

        /// <summary>
        /// プログラムメニューに全Asfalis製品のショートカットを作成する (/Command:Preferenceで使用)
        /// </summary>
        [CommandLineParameter(Command = "CreateAllShortcutsInProgramMenu")]
        public bool CreateAllShortcutsInProgramMenu { get; set; }

        /// <summary>
        /// デスクトップとプログラムメニューに全Asfalis製品のショートカットを作成する (/Command:Preferenceで使用)
        /// </summary>
        [CommandLineParameter(Command = "CreateAllShortcuts")]
        public bool CreateAllShortcuts { get; set; }

        /// <summary>
        /// デスクトップとプログラムメニューから全Asfalis製品のショートカットを削除する (/Command:Preferenceで使用)
        /// </summary>
        [CommandLineParameter(Command = "RemoveAllShortcuts")]
        public bool RemoveAllShortcuts { get; set; }

        /// <summary>
        /// デスクトップとプログラムメニューからこのコマンドラインで指定したアプリのショートカットを削除する (/Command:Preferenceで使用)
        /// </summary>
        [CommandLineParameter(Command = "RemoveShortcuts")]
        public bool RemoveShortcuts { get; set; }

        /// <summary>
        /// /Command:Preferenceで指定された場合に、共有フォルダのデータを初期化（フォルダがなければ作成とファイルのコピー）
        /// </summary>
        [CommandLineParameter(Command = "InitializePreferenceData")]
        public bool InitializePreferenceData { get; set; }

        /// <summary>
        /// /InitializePreferenceData指定時に、初期化ファイルのソースフォルダ
        /// </summary>
        [CommandLineParameter(Command = "PreferenceInitialDataFolder")]
        public string PreferenceInitialDataFolder { get; set; }

        /// <summary>
        /// プログラムメニューフォルダ名
        /// </summary>
        [CommandLineParameter(Command = "DirectoryNameInProgramMenu", Default = "")]
        public string DirectoryNameInProgramMenu { get; set; }

        /// <summary>
        /// Read by PreferenceCommand as the first argument to ShowDialog, in both the
        /// ConfirmCadInstallation path and the PreferenceSU path.
        /// </summary>
        [CommandLineParameter(Command = "CadId")]
        public string CadId { get; set; }

        /// <summary>
        /// ApplicationName and AppName are separate switches with separate properties, so a value
        /// given to one does not fill the other.
        /// </summary>
        [CommandLineParameter(Command = "ApplicationName")]
        public string ApplicationName { get; set; }

        [CommandLineParameter(Command = "AppName")]
        public string AppName { get; set; }

        [CommandLineParameter(Command = "AppVersion")]
        public string AppVersion { get; set; }

        [CommandLineParameter(Command = "CadProcessName")]
        public string CadProcessName { get; set; }

        /// <summary>
        /// Kept as a string, like ParentProcessId, so whatever text follows the switch is carried
        /// along without numeric parsing.
        /// </summary>
        [CommandLineParameter(Command = "CadProcessId")]
        public string CadProcessId { get; set; }

        [CommandLineParameter(Command = "AdditionalArgs")]
        public string AdditionalArgs { get; set; }

        [CommandLineParameter(Command = "ScenarioSubDir")]
        public string ScenarioSubDir { get; set; }

        [CommandLineParameter(Command = "DsInspectCadView")]
        public string DsInspectCadView { get; set; }

        [CommandLineParameter(Command = "DsInspectServer")]
        public string DsInspectServer { get; set; }

        /// <summary>
        /// TranslationOptionで変更するCAD
        /// </summary>
        [CommandLineParameter(Command = "FromCadId")]
        public string FromCadId { get; set; }

        [CommandLineParameter(Command = "ToCadId")]
        public string ToCadId { get; set; }

        [CommandLineParameter(Command = "InputFileCadId")]
        public string InputFileCadId { get; set; }

        [CommandLineParameter(Command = "OutputFileCadId")]
        public string OutputFileCadId { get; set; }

        [CommandLineParameter(Command = "OutputAsfalisParameterPath")]
        public string OutputAsfalisParameterPath { get; set; }

        [CommandLineParameter(Command = "CadVersion")]
        public string CadVersion { get; set; }

        [CommandLineParameter(Command = "InitialDirPath")]
        public string InitialDirPath { get; set; }

        /// <summary>
        /// PreferenceCommand appends /ReRunAsAdmin when it starts an elevated copy of itself. In
        /// that copy this flag is true, so the relaunch branch is skipped. If no earlier flag
        /// matches, the copy then reaches the InitializePreferenceData branch, so elevation happens
        /// once instead of looping.
        /// </summary>
        [CommandLineParameter(Command = "ReRunAsAdmin")]
        public bool ReRunAsAdmin { get; set; }

        /// <summary>
        /// Component Installation時のモジュールタイプ
        /// </summary>
        [CommandLineParameter(Command = "ComponentModule")]
        public string ComponentModule { get; set; }

        [CommandLineParameter(Command = "WaitConversion")]
        public bool WaitConversion { get; set; }

        /// <summary>
        /// シナリオの表示名 (/Command:RunScenarioで使用)
        /// </summary>
        [CommandLineParameter(Command = "ScenarioLabel")]
        public string ScenarioLabel { get; set; }

        /// <summary>
        /// 終了させるJobSchedulerの呼び出し元プロセスID (/Command:Exitで使用)
        /// </summary>
        [CommandLineParameter(Command = "ParentProcessId")]
        public string ParentProcessId { get; set; }

        /// <summary>
        /// 設定画面の表示モード (/Command:PreferenceSUで使用)
        /// </summary>
        [CommandLineParameter(Command = "User")]
        public int User { get; set; }

    }
}
