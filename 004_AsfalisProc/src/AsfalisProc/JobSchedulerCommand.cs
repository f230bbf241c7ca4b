/*
 * Turns the parsed options into named string arguments and hands them to the JobScheduler at
 * Preference.JobSchedulerExePath, under the name AsfalisProcCommand.
 */
using System.Collections.Generic;

namespace Elysium.AsfalisProc.Model
{
    /// <summary>
    /// Convert, ImportDialog, ExportDialog: JobSchedulerのAsfalisProcCommandに渡す
    /// </summary>
    class JobSchedulerCommand : AsfalisProcCommand
    {
        public override void Execute(object parameter)
        {
            // AsfalisProcCommandType carries which /Command was given, so one entry point serves
            // all three; FileTypeIndex becomes text because every value is a string.
            var args = new Dictionary<string, string>
            {
                { "AsfalisProcCommandType", Option.Command },
                { "TargetPath", Option.TargetPath },
                { "InputFilePath", Option.InputFilePath },
                { "CadId", Option.CadId },
                { "ComponentModule", Option.ComponentModule },
                { "FileTypeIndex", Option.FileTypeIndex.ToString() },
                { "InitialDirPath", Option.InitialDirPath },
                { "OutputFilePath", Option.OutputFilePath },
            };
            var jobScheduler = new Elysium.AsfalisLite.Model.JobScheduler(Elysium.AsfalisLite.Model.Preference.JobSchedulerExePath);
            // exitcode is never set here, so ExitCode stays 0 unless this call throws, which Run
            // turns into 999.
            jobScheduler.InvokeJobScheduler("AsfalisProcCommand", args);
        }
    }
}
