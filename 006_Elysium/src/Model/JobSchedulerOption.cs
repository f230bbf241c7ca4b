/*
 * Describes the scheduler's command line as CmdLine attribute-bound properties. Each property maps
 * to one "/Name:value" switch, as in "/Command:Exit". The same switches are used for the
 * scheduler's startup arguments and for command lines taken from its IPC queue. CommandEnvironment
 * carries a fixed argument array, whose first element is the program, so parsing can use an array
 * other than the process's own.
 */
using CmdLine;

namespace Elysium.JobScheduler.Model
{
    /// <summary>
    /// JobSchedulerのコマンドライン (起動時、IPCのキューから)
    /// </summary>
    [CommandLineArguments]
    public class JobSchedulerOption
    {
        [CommandLineParameter(Command = "Command")]
        public string Command { get; set; }

        /// <summary>
        /// /Command:AsfalisProcCommandのとき: Convert, ImportDialog, ExportDialog
        /// </summary>
        [CommandLineParameter(Command = "AsfalisProcCommandType")]
        public string AsfalisProcCommandType { get; set; }

        [CommandLineParameter(Command = "TargetPath")]
        public string TargetPath { get; set; }

        [CommandLineParameter(Command = "InputFilePath")]
        public string InputFilePath { get; set; }

        /// <summary>
        /// 呼び出し元の識別名 (名前付きミューテックス)
        /// </summary>
        [CommandLineParameter(Command = "Identification")]
        public string Identification { get; set; }

        [CommandLineParameter(Command = "CadId")]
        public string CadId { get; set; }

        [CommandLineParameter(Command = "ComponentModule")]
        public string ComponentModule { get; set; }

        /// <summary>
        /// -1 is the value before parsing, kept when no index has been set.
        /// </summary>
        [CommandLineParameter(Command = "FileTypeIndex")]
        public int FileTypeIndex { get; set; } = -1;

        [CommandLineParameter(Command = "InitialDirPath")]
        public string InitialDirPath { get; set; }

        [CommandLineParameter(Command = "OutputFilePath")]
        public string OutputFilePath { get; set; }

        /// <summary>
        /// Both display switches default to true, so the window and the tray icon appear unless a
        /// command line turns them off.
        /// </summary>
        [CommandLineParameter(Command = "WindowVisible", Default = true)]
        public bool WindowVisible { get; set; }

        [CommandLineParameter(Command = "NotifyIcon", Default = true)]
        public bool NotifyIcon { get; set; }

        /// <summary>
        /// /Command:Exitを送ったプロセスのID
        /// </summary>
        [CommandLineParameter(Command = "ParentProcessId")]
        public string ParentProcessId { get; set; }

        /// <summary>
        /// 渡されたコマンドライン (先頭はプログラム)
        /// </summary>
        public class CommandEnvironment : ICommandEnvironment
        {
            private readonly string[] _args;

            public CommandEnvironment(string[] args)
            {
                // Keeps the caller's array itself, not a copy.
                _args = args;
            }

            public string[] GetCommandLineArgs()
            {
                return _args;
            }
        }
    }
}
