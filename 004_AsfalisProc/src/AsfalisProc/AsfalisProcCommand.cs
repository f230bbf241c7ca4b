/*
 * Base for the AsfalisProc commands: the caller sets Option and Logger, calls Execute, then reads
 * ExitCode, which subclasses set through exitcode; the enum numbers the dialog modes.
 */
using log4net;

namespace Elysium.AsfalisProc.Model
{
    /// <summary>
    /// AsfalisProcの各コマンドの基底クラス
    /// </summary>
    public abstract class AsfalisProcCommand
    {
        /// <summary>
        /// Left unassigned, an int field is 0, so a command that never sets it reports success.
        /// </summary>
        protected int exitcode;

        public Option Option { get; set; }

        public ILog Logger { get; set; }

        /// <summary>
        /// プロセスの終了コード
        /// </summary>
        public int ExitCode { get { return exitcode; } }

        public abstract void Execute(object parameter);
    }

    /// <summary>
    /// 設定画面の表示モード (Preference.ShowDialogのmode)
    /// </summary>
    enum LiteInstallationMode
    {
        UserCommonSetting = 0,
        ModuleInstallationUpdate = 1,
        LocalUserSetting = 2,
    }
}
