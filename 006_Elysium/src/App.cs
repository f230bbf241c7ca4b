/*
 * Runs one resident scheduler per user session. At startup Main first tries to pass its command
 * line to an already running instance through JobScheduler.TryEnqueue and exits if that succeeds.
 * Otherwise it publishes an IPC queue for later launches, initializes the executor service, and
 * builds a WPF window and a Windows Forms tray icon around JobSchedulerViewModel. The view model
 * drives showing, hiding and exit through its RequestActivate and RequestClose events. The static
 * ShuttingDown flag, set in the Exit handler, decides whether closing the window really closes it
 * or only hides it.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Asfalis.Model.ExecutorService;
using Elysium.ApplicationBase;
using Elysium.ApplicationIntegrator;
using Elysium.AsfalisLite;
using Elysium.JobScheduler.ViewModel;
using log4net;

namespace Elysium.JobScheduler
{
    /// <summary>
    /// 常駐するJobScheduler。既に動いていれば、コマンドラインをそのキューに渡して終わる
    /// </summary>
    public class App : Application
    {
        private static readonly ILog Logger = LogManager.GetLogger("JobScheduler");

        /// <summary>
        /// Read by the window's Closing handler and set to true when the application exits.
        /// </summary>
        public static bool ShuttingDown { get; set; }

        /// <summary>
        /// Assigned only in the instance that serves the queue. It stays null in a process that
        /// handed its command line on and returned.
        /// </summary>
        public static IpcRemoteObject RemoteObject { get; private set; }

        [STAThread]
        public static void Main()
        {
            log4net.Config.BasicConfigurator.Configure();
            // Monoでは名前のないIPCチャネルはどれも"unix"になるため、サーバーチャネルと並ぶクライアントチャネルに名前を付ける
            ChannelServices.RegisterChannel(new IpcClientChannel(new Hashtable { { "name", "ipc client" } }, null), false);
            // GetCommandLineArgs includes the program path at index 0, and the whole array is
            // forwarded.
            var args = Environment.GetCommandLineArgs();
            if (AsfalisLite.Model.JobScheduler.TryEnqueue(args.ToList()))
            {
                // The process ends here without initializing the executor service or any UI.
                return;
            }

            // 2つめ以降の起動からコマンドラインを受け取るキュー
            RemoteObject = new IpcRemoteObject();
            // The client channel registered above has its own name, so this server channel can be
            // registered beside it.
            ChannelServices.RegisterChannel(IpcRemoteObject.CreateServerChannel(AsfalisLite.Model.JobScheduler.IpcChannelName), false);
            RemotingServices.Marshal(RemoteObject, "queue");

            // The process id in the name keeps each scheduler's executor service name unique. The
            // service is terminated in the Exit handler.
            ExecutorServiceFactory.Instance.Initialize("JobScheduler_" + Process.GetCurrentProcess().Id, AppDomain.CurrentDomain.BaseDirectory,
                NgxConnector.LogDirectory, NgxConnector.GetPreference().AsfalisModuleDirectory);

            // With explicit shutdown, hiding the window never ends the application. Only
            // RequestClose, through app.Shutdown, does.
            var app = new App { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            var viewModel = new JobSchedulerViewModel(new UserInteraction(), Logger);
            var window = CreateWindow(viewModel);
            // WPFには通知領域のアイコンがないため、Windows FormsのNotifyIconを使う
            var notifyIcon = new System.Windows.Forms.NotifyIcon { Icon = System.Drawing.SystemIcons.Application, Text = viewModel.DisplayName };
            notifyIcon.DoubleClick += (s, e) =>
            {
                window.Show();
                window.Activate();
            };
            viewModel.RequestActivate += (s, e) =>
            {
                // e.NotifyIcon sets tray visibility on every request, while the window is shown
                // only when e.WindowVisible is true.
                notifyIcon.Visible = e.NotifyIcon;
                if (e.WindowVisible)
                {
                    window.Show();
                    window.Activate();
                }
            };
            viewModel.RequestClose += (s, e) => app.Shutdown();
            // Unless shutdown has begun, a close request is cancelled and the window is only
            // hidden, so the tray icon can bring it back.
            window.Closing += (s, e) =>
            {
                if (!ShuttingDown)
                {
                    e.Cancel = true;
                    window.Hide();
                }
            };
            app.Exit += (s, e) =>
            {
                // Disposing the icon here removes it from the tray instead of leaving it behind
                // after the process ends.
                ShuttingDown = true;
                notifyIcon.Visible = false;
                notifyIcon.Dispose();
                ExecutorServiceFactory.Instance.ExecutorService.Terminate();
            };

            // Queue tracking starts before Initialize and before this launch's own arguments are
            // processed.
            viewModel.StartTrackingIpcQueue();
            viewModel.Initialize();
            viewModel.ProcessCommandLineArgument(args);
            app.Run();
        }

        /// <summary>
        /// 変換一覧とメニューのウィンドウ
        /// </summary>
        private static Window CreateWindow(JobSchedulerViewModel viewModel)
        {
            var menu = new Menu();
            // Menu order matters: index 2 is PreferenceCommandViewModel, whose visibility is set
            // from the view model just below.
            foreach (var command in new[] { viewModel.LocalUserSettingCommandViewModel, viewModel.UserCommonSettingCommandViewModel, viewModel.PreferenceCommandViewModel, viewModel.ExitCommandViewModel })
            {
                menu.Items.Add(new MenuItem { Header = command.DisplayName, Command = command.Command });
            }
            ((MenuItem)menu.Items[2]).Visibility = viewModel.PreferenceCommandVisibility;

            var list = new DataGrid { ItemsSource = viewModel.TranslationListViewModel.TranslationList, IsReadOnly = true, AutoGenerateColumns = false };
            foreach (var column in new[] { "DisplayName", "Status", "Progress", "ErrorReason" })
            {
                // Each column binds by property name to items of TranslationList, so the names
                // must match those properties.
                list.Columns.Add(new DataGridTextColumn { Header = column, Binding = new Binding(column) });
            }

            var panel = new DockPanel();
            DockPanel.SetDock(menu, Dock.Top);
            panel.Children.Add(menu);
            panel.Children.Add(list);
            return new Window { Title = viewModel.DisplayName, Content = panel, Width = 800, Height = 400 };
        }
    }
}
