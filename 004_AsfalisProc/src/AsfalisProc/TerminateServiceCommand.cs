/*
 * Tells the job scheduler to exit under the Exit command, identifying the caller by the
 * ParentProcessId switch value.
 */
using System.Collections.Generic;

namespace Elysium.AsfalisProc.Model
{
    class TerminateServiceCommand : AsfalisProcCommand
    {
        public override void Execute(object parameter)
        {
            ExecuteImpl(Option.ParentProcessId);
        }

        /// <summary>
        /// Static, so the shutdown request can be made with an explicit process id and no Option
        /// instance. A null id is stored as the dictionary value unchanged.
        /// </summary>
        public static void ExecuteImpl(string processId)
        {
            var args = new Dictionary<string, string>() { { "ParentProcessId", processId } };
            var jobScheduler = new Elysium.AsfalisLite.Model.JobScheduler(Elysium.AsfalisLite.Model.Preference.JobSchedulerExePath);
            jobScheduler.InvokeJobScheduler(AsfalisProc.Model.Option.CommandType.Exit, args);
        }
    }
}
