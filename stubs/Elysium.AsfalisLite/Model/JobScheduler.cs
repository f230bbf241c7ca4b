// Stand-in for the AsfalisLite product library: the client that hands a command to the resident JobScheduler.
// The running JobScheduler publishes 002's IpcRemoteObject as "queue" on the IPC port IpcChannelName; when none
// answers there, the JobScheduler program is started with the command line instead.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting;
using System.Text.RegularExpressions;
using Elysium.ApplicationIntegrator;

namespace Elysium.AsfalisLite.Model
{
    public class JobScheduler
    {
        private readonly string _exePath;

        public JobScheduler(string exePath)
        {
            _exePath = exePath;
        }

        /// <summary>
        /// JobSchedulerのIPCポート名 (ユーザーごと)
        /// </summary>
        public static string IpcChannelName
        {
            get { return "JobScheduler_" + Environment.UserName; }
        }

        public void InvokeJobScheduler(string command)
        {
            InvokeJobScheduler(command, new Dictionary<string, string>());
        }

        /// <summary>
        /// /Command:command /Key:value ... を実行中のJobSchedulerのキューに渡す。なければJobSchedulerを起動する
        /// </summary>
        public void InvokeJobScheduler(string command, Dictionary<string, string> args)
        {
            var commandLine = new List<string> { _exePath, "/Command:" + command };
            commandLine.AddRange(args.Where(arg => arg.Value != null).Select(arg => string.Format("/{0}:{1}", arg.Key, arg.Value)));
            if (!TryEnqueue(commandLine))
            {
                Process.Start(_exePath, string.Join(" ", commandLine.Skip(1).Select(QuoteArgument)));
            }
        }

        /// <summary>
        /// コマンドライン (先頭はプログラム) を実行中のJobSchedulerのキューに渡す。JobSchedulerがなければfalse
        /// </summary>
        public static bool TryEnqueue(List<string> commandLine)
        {
            try
            {
                IpcRemoteObject.GetRemoteObject(IpcChannelName).AddCommand(commandLine);
                return true;
            }
            catch (RemotingException)
            {
                return false;
            }
        }

        private static string QuoteArgument(string argument)
        {
            var escaped = Regex.Replace(argument, @"(\\*)""", @"$1$1\""");
            return "\"" + Regex.Replace(escaped, @"(\\+)$", "$1$1") + "\"";
        }
    }
}
