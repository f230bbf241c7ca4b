/*
 * Loads the saved preferences and then performs one action chosen by the flags in Option, tested
 * in a fixed priority order. Any shortcut flag hands the whole command line to the settings
 * utility. A data initialization that needs elevation relaunches this program as administrator.
 * Otherwise a dialog or an initialization runs in-process. Both relaunch paths wait for the child
 * process to exit, so Execute returns only after the delegated work finishes.
 */
using Asfalis.Model;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
/// <summary>
/// Asfalisの設定画面
/// 「インストール、アップデート時の変換情報登録」から呼び出される
/// </summary>
namespace Elysium.AsfalisProc.Model
{
    class PreferenceCommand : AsfalisProcCommand
    {
        /// <summary>
        /// 設定処理
        /// </summary>
        /// <param name="parameter"></param>
        public override void Execute(object parameter)
        {
            var preference = Elysium.AsfalisLite.Model.Preference.Load(Asfalis.Model.AsfalisConfigSetting.ConfigSetting.Deserialize());

         //ショートカット作成が含まれていたらUIを表示せずにAsfalisSettingUtil.exeに任せる
            if (new[] { Option.ConfirmShortcutCreation, Option.CreateAllShortcutsInDesktop, Option.CreateAllShortcutsInProgramMenu, Option.CreateAllShortcuts, Option.CreateShortcutInDesktop, Option.CreateShortcutInProgramMenu, Option.RemoveAllShortcuts, Option.RemoveShortcuts }.Any(x => x))
            {
                // Rebuilds the arguments from this process's own command line: it drops element 0
                // (the executable path), quotes each remaining argument and renames the command.
                // For example, /Command:Preference /CreateAllShortcuts becomes "/Command:Shortcut"
                // "/CreateAllShortcuts".
                var setting = new Process
                {
                    StartInfo = {
                        FileName = preference.SettingUtilExePath,
                        Arguments = string.Join(" ", Environment.GetCommandLineArgs().Skip(1).Select(QuoteArgument)).Replace("/Command:Preference", "/Command:Shortcut")
                    }
                };
                setting.StartInfo.Arguments += preference.GetSUArgumentsForShortcut(); //共有フォルダに自動登録されない製品のCAD変換設定
                setting.Start();
                // Blocks until the utility exits; Close then frees the Process object's resources.
                setting.WaitForExit();
                setting.Close();
            }
            //ユーザー共有フォルダが初期化されていなかったら管理者権限で再実行
            else if (Option.InitializePreferenceData && !preference.IsApplicationUsersOnlyCurrentUser() && !Option.ReRunAsAdmin)
            {
                // Passes the same quoted arguments plus /ReRunAsAdmin, which makes the elevated
                // copy skip this branch. The RunAs verb asks Windows to start the copy with
                // administrator rights.
                var reRunAsAdminProcess = new Process
                {
                    StartInfo =
                    {
                        FileName = preference.GetAsfalisProcExePath(),
                        Arguments = string.Format("{0} /ReRunAsAdmin", string.Join(" ", Environment.GetCommandLineArgs().Skip(1).Select(QuoteArgument))),
                        Verb = "RunAs"
                    }
                };
                reRunAsAdminProcess.Start();
                reRunAsAdminProcess.WaitForExit();
                reRunAsAdminProcess.Close();
            }
            else if (Option.ConfirmCadInstallation)
            {
                // Fills ShowDialog's second argument with the ModuleInstallationUpdate mode, the
                // same slot that the PreferenceSU path fills from User.
                preference.ShowDialog(Option.CadId, (int)LiteInstallationMode.ModuleInstallationUpdate);
            }
            else if (Option.InitializeOnInstallation)
            {
                preference.InitializeOnInstallation();
            }
            else if (Option.InitializePreferenceData)
            {
                try
                {
                    preference.InitializePreferenceData(Option.PreferenceInitialDataFolder);
                }
                catch (Exception ex)
                {
                    // Initialization failures are logged rather than rethrown. When Logger is
                    // null, ?. skips the call and the exception is dropped.
                    Logger?.Error(ex);
                }
            }
            else
            {
                if (Option.Command == AsfalisProc.Model.Option.CommandType.PreferenceSU)
                {
                    preference.ShowDialog(Option.CadId, Option.User);
                }
                else
                {
                    var viewModel = new Elysium.AsfalisLite.ViewModel.PreferenceViewModel(preference, false);
                    var window = new Elysium.AsfalisLite.View.PreferenceWindow();
                    window.DataContext = viewModel;
                    viewModel.RequestClose += (e, s) => { window.Close(); };
                    // RequestClose from the view model closes the window, which ends this modal
                    // ShowDialog call.
                    window.ShowDialog();
                }
            }
        }

        /// <summary>
        /// コマンドライン引数を引用符で囲み、引用符と末尾の\をエスケープする
        /// </summary>
        private static string QuoteArgument(string argument)
        {
            // Follows the Windows argument-splitting rules. Backslashes before a quote are doubled
            // and the quote is escaped. Trailing backslashes are doubled so they do not escape the
            // closing quote. For example, a\"b becomes "a\\\"b" and C:\dir\ becomes "C:\dir\\".
            var escaped = Regex.Replace(argument, @"(\\*)""", @"$1$1\""");
            return "\"" + Regex.Replace(escaped, @"(\\+)$", "$1$1") + "\"";
        }
    }
}
