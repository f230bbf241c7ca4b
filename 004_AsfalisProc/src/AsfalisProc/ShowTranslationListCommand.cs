/*
 * Asks the job scheduler program, found through Preference.JobSchedulerExePath, to show its
 * translation list by passing the ShowTranslationList command name; no Option values are used.
 */
namespace Elysium.AsfalisProc.Model
{
    class ShowTranslationListCommand : AsfalisProcCommand
    {
        /// <summary>
        /// 変換一覧
        /// </summary>
        /// <param name="parameter"></param>
        public override void Execute(object parameter)
        {
            var jobScheduler = new Elysium.AsfalisLite.Model.JobScheduler(Elysium.AsfalisLite.Model.Preference.JobSchedulerExePath);
            jobScheduler.InvokeJobScheduler(AsfalisProc.Model.Option.CommandType.ShowTranslationList);
        }
    }
}
