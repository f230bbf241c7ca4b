/*
 * Launches one of four image forms, chosen by a settings file whose path is the only command-line
 * argument. Main reads that file through EsLib, sets up optional file logging, native library
 * paths and the string-pool language, then opens the chosen form offset from the caller's window
 * position. Every early failure returns with its own negative exit code. The event handle names,
 * the settings path and the logger are kept in static properties built from the same file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Jp.Co.Elysium.InfiPoints.PtCsLib.Util;

namespace Jp.Co.Elysium.InfiPoints.PtCsLib
{
    /// <summary>
    /// Its static properties are set only in Main, before Application.Run.
    /// </summary>
    static class Program
    {
        /// <summary>設定ファイルのパス</summary>
        public static string PtCsLibIniPath { get; private set; }
        /// <summary>アクティブイベントハンドル名</summary>
        public static string IPActiveEventHandleName { get; private set; }
        /// <summary>
        /// The caller's process ID is appended to this prefix, e.g. PID 1234 gives
        /// "IPCSLIB_IPActive_1234".
        /// </summary>
        private const string IPActiveEventHandleNameBase = "IPCSLIB_IPActive_";
        /// <summary>アクティブイベントハンドル名</summary>
        public static string CSActiveEventHandleName { get; private set; }
        private const string CSActiveEventHandleNameBase = "IPCSLIB_CSActive_";
        /// <summary>画面表示位置のオフセット量</summary>
        private const int FormPosOffset = 100;
        /// <summary>ログクラス</summary>
        public static TraceSource Logger { get; private set; }

        /// <summary>
        /// The integer ExecuteMode key in the settings file is cast to this enum, so the numbers
        /// here must match the values written there.
        /// </summary>
        private enum ExecuteMode
        {
            ImageEditorForm = 1,
            TextureImageEditorForm = 2,
            ImageSelectorForm = 3,
            SingleImagePreviewerForm = 4,
        }

        /// <summary>
        /// アプリケーションのメインエントリー ポイントです。
        /// </summary>
        // シングルスレッド アパートメント (single-threaded apartment:STA) モデルは Windows フォーム アプリケーションで必要
        [STAThread]
        static void Main()
        {
            // ログクラスを生成する
            Logger = new TraceSource("PtCsLib Log", SourceLevels.All);
            // コントロールにビジュアルスタイルを適用する
            Application.EnableVisualStyles();
            // テキストを表示するために UseCompatibleTextRendering プロパティを使用しているコントロールすべてのデフォルト値を指定した値に設定する
            Application.SetCompatibleTextRenderingDefault(false);

            // 引数1に設定ファイルのパスを指定している
            string[] args = Environment.GetCommandLineArgs();
            // GetCommandLineArgs puts the executable path at index 0, so exactly one user argument
            // makes a length of 2.
            if (args.Length != 2)
            {
                Environment.ExitCode = -100;
                return;
            }
            PtCsLibIniPath = args[1];
            if (!File.Exists(PtCsLibIniPath))
            {
                Environment.ExitCode = -200;
                return;
            }

            // 設定ファイルから情報を取得
            string applicationName = "";
            EsLib.ReadConfig("PtCsLibBase", "ApplicationName", ref applicationName, PtCsLibIniPath);
            string companyName = "";
            EsLib.ReadConfig("PtCsLibBase", "CompanyName", ref companyName, PtCsLibIniPath);
            string configFileName = "";
            EsLib.ReadConfig("PtCsLibBase", "ApplicationConfigFileName", ref configFileName, PtCsLibIniPath);
            string langCode = "";
            EsLib.ReadConfig("PtCsLibBase", "StringPoolLang", ref langCode, PtCsLibIniPath);

            // LogFilePathが設定してあればログファイルを設定する
            string logPath = "";
            EsLib.ReadConfig("PtCsLibBase", "LogFilePath", ref logPath, PtCsLibIniPath);
            // Without this key, trace output goes only to the source's default listeners.
            if (!string.IsNullOrEmpty(logPath))
            {
                var logFile = new TextWriterTraceListener(logPath, "LogFile");
                logFile.TraceOutputOptions = TraceOptions.LogicalOperationStack | TraceOptions.DateTime | TraceOptions.Timestamp | TraceOptions.ProcessId | TraceOptions.ThreadId | TraceOptions.Callstack;
                Logger.Listeners.Add(logFile);
            }

            ExecuteMode executeMode;
            try
            {
                int iExecuteMode = 0;
                // A missing or non-numeric value leaves 0, and the cast does not throw, so 0 or
                // any unlisted number such as 7 fails later at the dictionary lookup and exits
                // with -400.
                EsLib.ReadConfig("PtCsLibBase", "ExecuteMode", ref iExecuteMode, PtCsLibIniPath);
                executeMode = (ExecuteMode)iExecuteMode;
            }
            catch
            {
                Environment.ExitCode = -300;
                return;
            }
            int posX = FormPosOffset;
            int posY = FormPosOffset;
            {
                // If a key is missing its value stays 0, so the form opens at (100, 100);
                // IPAppPosX=250 and IPAppPosY=80 give (350, 180).
                int iAppX = 0;
                EsLib.ReadConfig("PtCsLibBase", "IPAppPosX", ref iAppX, PtCsLibIniPath);
                int iAppY = 0;
                EsLib.ReadConfig("PtCsLibBase", "IPAppPosY", ref iAppY, PtCsLibIniPath);
                posX = iAppX + FormPosOffset;
                posY = iAppY + FormPosOffset;
            }
            {
                // If IPAppPID is missing or not a number, both names end in "0".
                int iIPProcID = 0;
                EsLib.ReadConfig("PtCsLibBase", "IPAppPID", ref iIPProcID, PtCsLibIniPath);
                IPActiveEventHandleName = IPActiveEventHandleNameBase + iIPProcID.ToString();
                CSActiveEventHandleName = CSActiveEventHandleNameBase + iIPProcID.ToString();
            }

            // パス設定
            string basePath = Path.GetFullPath(System.AppDomain.CurrentDomain.BaseDirectory + @"\..\");
            // These calls come before ReadDefaultConfig at 148, which passes no path of its own.
            // The base path is the parent of the executable's folder.
            EsLib.SetApplicationName(applicationName);
            EsLib.SetCompanyName(companyName);
            EsLib.SetBasePath(basePath);
            EsLib.SetDefaultConfigPath(Path.GetFullPath(basePath + @".\config"));
            
            EsLib.SetApplicationConfigFileName(configFileName);
            // The fixed "ENG" default is set before the language read from the settings file.
            EsLib.SetStringPoolDefaultLanguage("ENG");
            EsLib.SetStringPoolLanguage(langCode);

            // Only these four modes have a form type; any other value throws KeyNotFoundException
            // inside the try below.
            var mode_form = new Dictionary<ExecuteMode, Type>
            {
                { ExecuteMode.ImageEditorForm, typeof(Form_ImageEditor) },
                { ExecuteMode.TextureImageEditorForm, typeof(Form_ImageEditorForTexture) },
                { ExecuteMode.ImageSelectorForm, typeof(Form_ImageSelector) },
                { ExecuteMode.SingleImagePreviewerForm, typeof(Form_SingleImagePreviewer) },
            };
            Form hForm = null;

            try
            {
                hForm = (Form)Activator.CreateInstance(mode_form[executeMode]);
            }
            catch
            {
                Environment.ExitCode = -400;
                return;
            }
            hForm.Left = posX;
            hForm.Top = posY;
            // Manual is needed, or WinForms ignores Left and Top and places the form itself.
            hForm.StartPosition = FormStartPosition.Manual;

            // パッケージ名を取得する
            string packageType = "";
            // packageType stays empty if the key is missing, so the non-TRAIS icon is used; the
            // comparison ignores case.
            EsLib.ReadDefaultConfig("System", "PackageType", ref packageType);

            // パッケージ名に応じたアイコンを設定する
            if (packageType.Equals("TRAIS", StringComparison.OrdinalIgnoreCase))
            {
                // TRAISの場合
                hForm.Icon = Properties.Resources.idr_CADdoctorPointCloudTrais;
            }
            else
            {
                // TRAIS以外の場合
                hForm.Icon = Properties.Resources.idr_CADdoctorPointCloud;
            }

            // Blocks until the form closes, then Main returns and the process ends.
            Application.Run(hForm);
        }
    }
}
