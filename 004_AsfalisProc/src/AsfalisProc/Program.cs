/*
 * Entry point of AsfalisProc.exe: Main configures logging and registers an IPC client channel,
 * then Run parses the command line into Option, picks a command object from its /Command value,
 * gives it the options and logger, runs it, and returns its exit code. Run returns 1 for a parse
 * error or an unknown command, and 999 for any other exception.
 */
using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using CmdLine;
using Elysium.AsfalisProc.Model;
using log4net;

namespace Elysium.AsfalisProc
{
    /// <summary>
    /// AsfalisProc.exe /Command:X [/Name:value ...]
    /// </summary>
    public static class Program
    {
        private static readonly ILog Logger = LogManager.GetLogger("AsfalisProc");

        [STAThread]
        static int Main()
        {
            // BasicConfigurator sends log output to the console, so the errors that Run logs are
            // visible.
            log4net.Config.BasicConfigurator.Configure();
            // JobSchedulerへのIPCのクライアントチャネル
            ChannelServices.RegisterChannel(new IpcClientChannel(), false);
            return Run();
        }

        /// <summary>
        /// コマンドライン (CommandLine.CommandEnvironment) のコマンドを実行し、終了コードを返す
        /// </summary>
        public static int Run()
        {
            try
            {
                // Parse takes no arguments and reads the current process's command line itself.
                var option = CommandLine.Parse<Option>();
                var command = CreateCommand(option.Command);
                // Null means no case matched: for example, /Command:Foo logs "/Command:Foo is not
                // implemented" and exits with 1.
                if (command == null)
                {
                    Logger.Error("/Command:" + option.Command + " is not implemented");
                    return 1;
                }
                command.Option = option;
                command.Logger = Logger;
                command.Execute(null);
                return command.ExitCode;
            }
            catch (CommandLineException ex)
            {
                Logger.Error(ex.Message);
                return 1;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return 999;
            }
        }

        private static AsfalisProcCommand CreateCommand(string command)
        {
            // A switch on a string compares exactly and case-sensitively, so /Command:exit would
            // fall to default.
            switch (command)
            {
                case Option.CommandType.RunScenario:
                    return new RunScenarioCommand();
                case Option.CommandType.OpenWithCad:
                    return new OpenWithCadCommand();
                case Option.CommandType.ShowTranslationList:
                    return new ShowTranslationListCommand();
                // Both names map to the same class.
                case Option.CommandType.Preference:
                case Option.CommandType.PreferenceSU:
                    return new PreferenceCommand();
                case Option.CommandType.TranslationOption:
                    return new TranslationOptionCommand();
                case Option.CommandType.Exit:
                    return new TerminateServiceCommand();
                // These three are forwarded unchanged through JobSchedulerCommand, which passes
                // the command name along.
                case Option.CommandType.Convert:
                case Option.CommandType.ImportDialog:
                case Option.CommandType.ExportDialog:
                    return new JobSchedulerCommand();
                default:
                    return null;
            }
        }
    }
}
