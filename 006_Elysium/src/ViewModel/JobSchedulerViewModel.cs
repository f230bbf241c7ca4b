/*
 * Runs and tracks CAD translation, script and scenario jobs for a job-list window, driven by
 * command lines that arrive over an IPC queue and are replayed on the UI dispatcher. Each command
 * line is parsed and dispatched by name: run commands deserialize a job file, add a row to
 * TranslationListViewModel and queue the work on a single background executor, so jobs run one
 * after another. Progress and termination commands read JSON files from a job's working directory
 * and update the row whose WorkingDirectory matches that directory. FinalizeJob reads result files
 * from a working directory to set status, run post-process commands and notify the user.
 * Initialize rebuilds the list at startup from the temporary directory, calling FinalizeJob in
 * restoring mode, which skips notifications, post-processing and launches. The static
 * App.ShuttingDown flag ends both background loops.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CmdLine;
using Asfalis.Model;
using AsfalisConfigSetting = Asfalis.Model.AsfalisConfigSetting;
using Elysium.ApplicationBase;
using System.Collections.Generic;
using Elysium.AsfalisLite;
using Newtonsoft.Json;
using Elysium.AsfalisLite.ViewModel.OutputResult;
using Elysium.AsfalisLite.ViewModel;
using Elysium.AsfalisLite.Model;
using Elysium.ApplicationBase.Model;
using System.Diagnostics;
using log4net;
using Elysium.JobScheduler.Model;

namespace Elysium.JobScheduler.ViewModel
{
    public class JobSchedulerViewModel : WorkspaceViewModel
    {
        /// <summary>
        /// Deserialized once when the type is initialized and shared by every instance; it is
        /// handed to CadToCadTranslation whenever a job file or working directory is loaded, both
        /// for new jobs and for jobs restored by Initialize.
        /// </summary>
        private static readonly AsfalisConfigSetting.ConfigSetting _configSetting = AsfalisConfigSetting.ConfigSetting.Deserialize();

        private readonly UserInteraction _userInteraction;
        /// <summary>
        /// Holds a value only after the task started by StartTrackingIpcQueue has created it, and
        /// that task's using block disposes it when the IPC loop ends on shutdown. The on-memory
        /// update methods, the UpdateProgress command and the error handler in
        /// ProcessCommandLineArgument log through it.
        /// </summary>
        private Tracking _defaultTracking;
        /// <summary>
        /// Every Tracking used here comes from this factory, so the per-command and per-job logs
        /// all land under the "tracking" subfolder of the connector's log directory.
        /// </summary>
        private readonly Tracking.Factory _factory;
        private readonly ILog _logger;
        /// <summary>
        /// FIFO queue of pending job actions. SequentialExecute appends to it under a lock and the
        /// executor loop removes from index 0 under the same lock, so queued jobs run strictly in
        /// the order they were queued, one at a time.
        /// </summary>
        private readonly List<Action> _actionList;

        /// <summary>
        /// These command view models are built lazily on first access of their properties and then
        /// reused, so their display labels are fixed at that first access even if the preference
        /// changes later.
        /// </summary>
        private CommandViewModel _localUserSettingCommandViewModel;
        private CommandViewModel _userCommonSettingCommandViewModel;
        private CommandViewModel _preferenceCommandViewModel;

        private CommandViewModel _exitCommandViewModel;

        public delegate void RequestActivateEventHandler(object sender, RequestActivateEventArgs e);
        /// <summary>
        /// Raised through OnRequestActivate to ask the view to show or hide the window and the
        /// notification icon; the flags travel in RequestActivateEventArgs.
        /// </summary>
        public event RequestActivateEventHandler RequestActivate;
        /// <summary>
        /// Optional callback that NotifyComplete invokes with the finished row after showing its
        /// notification; it is not invoked for restored jobs, because NotifyComplete returns early
        /// when restoring.
        /// </summary>
        public Action<TranslationViewModel> JobCompleteAction;

        /// <summary>
        /// All progress and result handlers look rows up in this list's TranslationList by
        /// WorkingDirectory, and the run methods add new rows to it.
        /// </summary>
        public TranslationListViewModel TranslationListViewModel { get; set; }

        /// <summary>
        /// Starts the background executor before building the list view model, so actions can be
        /// queued as soon as the constructor returns; the IPC reader is not started here and needs
        /// a separate call to StartTrackingIpcQueue.
        /// </summary>
        public JobSchedulerViewModel(UserInteraction userInteraction, ILog logger)
        {
            _userInteraction = userInteraction;
            _factory = new Tracking.Factory(Path.Combine(NgxConnector.LogDirectory, "tracking"));
            _logger = logger;
            _actionList = new List<Action>();

            StartSequentialExecuter();
            JobCompleteAction = null;

            // The list view model gets the same tracking factory, so its logs share this view
            // model's tracking directory.
            TranslationListViewModel = new TranslationListViewModel(userInteraction, _factory, NgxConnector.GetPreference());
        }

        public override string DisplayName
        {
            // Read from the preference on every get, so the title follows the preference the
            // connector currently returns.
            get
            {
                return NgxConnector.GetPreference().ProductName;
            }
        }

        /// <summary>
        /// Background loop that polls the queue: when it is empty it sleeps 500 ms, otherwise it
        /// takes the head item under the lock and runs it. Invoking outside the lock lets
        /// SequentialExecute keep adding work while a long job runs.
        /// </summary>
        private void StartSequentialExecuter()
        {
            Task.Factory.StartNew(() =>
            {
                // The shutdown flag is checked only between actions, so setting it does not
                // interrupt a job that is already running; the loop exits after that job returns.
                while (!App.ShuttingDown)
                {
                    // A quick emptiness check; the actual item is read again inside the lock
                    // below, and the null check there covers the case where the list is empty by
                    // then.
                    if (_actionList.Any())
                    {
                        Action action = null;

                        lock (_actionList)
                        {
                            // Reading the head and removing it inside one lock makes the dequeue a
                            // single step with respect to SequentialExecute, which takes the same
                            // lock.
                            action = _actionList.FirstOrDefault();
                            if (action != null)
                            {
                                _actionList.RemoveAt(0);
                            }
                        }

                        if (action != null)
                        {
                            // The action runs on this background task's thread, not the UI thread,
                            // so everything a job action does (executing the job, FinalizeJob,
                            // status changes) happens off the dispatcher.
                            action.Invoke();
                        }
                    }
                    else
                    {
                        // Idle back-off; a newly queued job can wait up to about half a second
                        // before it starts.
                        Thread.Sleep(500);
                    }
                }
            });
        }

        /// <summary>
        /// Only enqueues and returns immediately; the action runs later on the executor thread
        /// after every action queued before it.
        /// </summary>
        private void SequentialExecute(Action action)
        {
            lock (_actionList)
            {
                _actionList.Add(action);
            }
        }

        private void OnRequestActivate()
        {
            // Used after a job has been queued, asking for both the window and the notification
            // icon to be shown.
            OnRequestActivate(true, true);
        }

        private void OnRequestActivate(bool windowVisible, bool notifyIcon)
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot turn the call into a null invocation.
            var handler = RequestActivate;
            if (handler != null)
            {
                handler(this, new RequestActivateEventArgs(windowVisible, notifyIcon));
            }
        }

        #region Ipc
        /// <summary>
        /// Background loop that takes argument lists queued by other processes through
        /// App.RemoteObject and posts each one to the UI dispatcher, where
        /// ProcessCommandLineArgument handles it. BeginInvoke does not wait, so dequeuing continues
        /// while earlier commands are still pending, and commands run on the UI thread in the order
        /// they were posted.
        /// </summary>
        internal void StartTrackingIpcQueue()
        {
            Task.Factory.StartNew(() =>
            {
                // This tracking lives for the whole loop and is published as _defaultTracking, so
                // the update handlers log into the same "StartTrackingIpcQueue" log.
                using (var defaultTracking = _factory.Create("StartTrackingIpcQueue"))
                {
                    _defaultTracking = defaultTracking;
                    while (!App.ShuttingDown)
                    {
                        try
                        {
                            // A null result means the queue is empty, which leads to the 200 ms
                            // sleep below instead of a dispatch.
                            List<string> args = App.RemoteObject.Dequeue();
                            if (args != null)
                            {
                                // args is a fresh local on each iteration, so each posted callback
                                // processes its own argument list.
                                App.Current.Dispatcher.BeginInvoke((Action)delegate
                                {
                                    ProcessCommandLineArgument(args.ToArray());

                                }, System.Windows.Threading.DispatcherPriority.Normal);
                            }
                            else
                            {
                                Thread.Sleep(200);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while dequeuing is reported and logged without leaving the
                            // loop; the one-second pause stops a failure that repeats at once from
                            // flooding notifications.
                            _userInteraction.NotifyError("Error", ex.Message);
                            defaultTracking.Error(ex);
                            Thread.Sleep(1000);
                        }
                    }
                }
            }).ContinueWith(t =>
            {
                // Runs only when the task itself faults, that is, when an exception escapes
                // outside the loop's own try block. Messages are joined with no separator: inner
                // messages "A" and "B" produce "AB".
                if (t.Exception != null)
                {
                    string items = t.Exception.InnerExceptions.Aggregate("", (current, ex) => current + ex.Message);
                    _userInteraction.NotifyError("Error", items);
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        #region OnClose
        /// <summary>
        /// Label for the local user setting command: the LocalUserSetting resource when the company
        /// and series have been modified, otherwise the CommonUtilitySetting resource, in both
        /// cases followed by "...".
        /// </summary>
        private string LocalUserSettingDisplayName
        {
            get
            {
                string displayName = Elysium.ApplicationBase.Properties.Resources.LocalUserSetting;
                if (!NgxConnector.GetPreference().IsModifiedCompanyAndSeries())
                {
                    displayName = Elysium.ApplicationBase.Properties.Resources.CommonUtilitySetting;
                }

                return displayName + "...";
            }
        }

        /// <summary>
        /// The command opens the preference dialog with 2 as its second argument and can run only
        /// while EnableLocalUserSetting is true; the predicate reads the preference again each time
        /// it is evaluated.
        /// </summary>
        public CommandViewModel LocalUserSettingCommandViewModel
        {
            get
            {
                if (_localUserSettingCommandViewModel == null)
                {
                    _localUserSettingCommandViewModel = new CommandViewModel(LocalUserSettingDisplayName,
                                                                             new RelayCommand(param => NgxConnector.GetPreference().ShowDialog(null, 2),
                                                                                              param => NgxConnector.GetPreference().ApplicationConfiguration.EnableLocalUserSetting));
                }

                return _localUserSettingCommandViewModel;
            }
        }

        /// <summary>
        /// Same label rule as LocalUserSettingDisplayName, but with the UserCommonSetting resource
        /// as the modified-case label.
        /// </summary>
        private string UserCommonSettingDisplayName
        {
            get
            {
                string displayName = Elysium.ApplicationBase.Properties.Resources.UserCommonSetting;
                if (!NgxConnector.GetPreference().IsModifiedCompanyAndSeries())
                {
                    displayName = Elysium.ApplicationBase.Properties.Resources.CommonUtilitySetting;
                }

                return displayName + "...";
            }
        }

        /// <summary>
        /// Differs from the local user setting command only in passing 0 to ShowDialog and in being
        /// gated by EnableUserCommonSetting.
        /// </summary>
        public CommandViewModel UserCommonSettingCommandViewModel
        {
            get
            {
                if (_userCommonSettingCommandViewModel == null)
                {
                    _userCommonSettingCommandViewModel = new CommandViewModel(UserCommonSettingDisplayName,
                                                                             new RelayCommand(param => NgxConnector.GetPreference().ShowDialog(null, 0),
                                                                                              param => NgxConnector.GetPreference().ApplicationConfiguration.EnableUserCommonSetting));
                }

                return _userCommonSettingCommandViewModel;
            }
        }

        /// <summary>
        /// Collapsed under the same DisableApplicationSetting flag that makes the preference
        /// command unable to run, so the menu item is hidden when it would be disabled.
        /// </summary>
        public Visibility PreferenceCommandVisibility
        {
            get
            {
                return NgxConnector.GetPreference().ApplicationConfiguration.DisableApplicationSetting ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// The ApplicationSetting resource is formatted with AppName, with null replaced by an
        /// empty string; the generic Preference resource is used when the product info is
        /// unmodified, and "..." is appended in both cases.
        /// </summary>
        private string PreferenceCommandDisplayName
        {
            get
            {
                string displayName = string.Format(Elysium.ApplicationBase.Properties.Resources.ApplicationSetting, (NgxConnector.GetPreference().AppName ?? ""));
                if (!NgxConnector.GetPreference().IsModifiedProductInfo())
                {
                    displayName = Elysium.ApplicationBase.Properties.Resources.Preference;
                }

                return displayName + "...";
            }
        }

        public CommandViewModel PreferenceCommandViewModel
        {
            get
            {
                if (_preferenceCommandViewModel == null)
                {
                    _preferenceCommandViewModel = new CommandViewModel(PreferenceCommandDisplayName,
                                                                       new RelayCommand(param =>
                                                                                        {
                                                                                            // A new connector is created for each execution and
                                                                                            // asked to show the preference window.
                                                                                            var connector = new NgxConnector();
                                                                                            connector.ShowPreference();
                                                                                        },
                                                                                        param => !NgxConnector.GetPreference().ApplicationConfiguration.DisableApplicationSetting));
                }

                return _preferenceCommandViewModel;
            }
        }

        #endregion

        #region Menu Exit
        /// <summary>
        /// Exit sets the shutdown flag before requesting close, so the executor and IPC loops stop
        /// at their next check; the "Exit" command line takes the same two steps.
        /// </summary>
        public CommandViewModel ExitCommandViewModel
        {
            get
            {
                if (_exitCommandViewModel == null)
                {
                    _exitCommandViewModel = new CommandViewModel(Elysium.ApplicationBase.Properties.Resources.Exit,
                                                                 new RelayCommand(param =>
                                                                                  {
                                                                                      App.ShuttingDown = true;
                                                                                      OnRequestClose();
                                                                                  }));
                }

                return _exitCommandViewModel;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Handles the notice that an on-memory reader has ended. The notice file is an
        /// OnMemoryReaderResult JSON, and its directory identifies the job's working directory. The
        /// file is read and parsed on the calling thread; row updates, the persisted result and the
        /// log merge happen in a later dispatcher callback. A missing file leaves everything
        /// unchanged.
        /// </summary>
        private void UpdateFromOnMemoryReaderResult(string inputFilePath)
        {
            // May be null for a root path; the callback checks for null and then does nothing.
            string workingDirectory = Path.GetDirectoryName(inputFilePath);

            if (File.Exists(inputFilePath))
            {
                try
                {
                    string json = File.ReadAllText(inputFilePath);
                    var onMemoryReaderResult = JsonConvert.DeserializeObject<OnMemoryReaderResult>(json);

                    App.Current.Dispatcher.BeginInvoke((Action)delegate
                    {
                        try
                        {
                            if (workingDirectory != null)
                            {
                                foreach (var translationViewModel in TranslationListViewModel.TranslationList)
                                {
                                    if (translationViewModel.WorkingDirectory == workingDirectory)
                                    {
                                        // For working directory "C:\w" and service id S this is
                                        // "C:\w\3_S_on_memory", the folder searched for the
                                        // reader's XML log and text log.
                                        string outputDirectory = Path.Combine(workingDirectory, string.Format("3_{0}_on_memory", onMemoryReaderResult.ServiceId));
                                        string asfalisLogXmlPath = Path.Combine(outputDirectory, "elybatch_log.xml");
                                        if (File.Exists(asfalisLogXmlPath))
                                        {
                                            // Only when the XML log loads and contains a reader
                                            // entry are the output file and finished flag taken
                                            // from it; otherwise the status below is still set
                                            // from IsSucceeded.
                                            var asfalisLogList = AsfalisXmlLog.Load(asfalisLogXmlPath);
                                            if (asfalisLogList != null && asfalisLogList.ReaderAsfalisLog != null)
                                            {
                                                string outputFilePath = asfalisLogList.ReaderAsfalisLog.ProcessInfo.OutputFile.FileName;

                                                translationViewModel.OutputFilePath = outputFilePath;
                                                // The finished flag is set both on the live
                                                // translation and on the saved result; the saved
                                                // copy is what lets FinalizeJob, on a later restart,
                                                // take its finished branch instead of looking for
                                                // progress.
                                                translationViewModel.CadToCadTranslation.IsOnMemoryReaderFinished = true;

                                                // The result is reloaded from disk, updated and
                                                // saved back, so a restart sees the reader's
                                                // success, output path and finished flag.
                                                var translationResult = CadToCadTranslationResult.LoadResultFromWorkingDirectory(workingDirectory);
                                                if (translationResult != null)
                                                {
                                                    translationResult.IsOnMemoryReaderFinished = true;
                                                    translationResult.Succeeded = onMemoryReaderResult.IsSucceeded;
                                                    translationResult.OutputTopFilePath = outputFilePath;
                                                    translationResult.Save(workingDirectory);
                                                }
                                            }
                                        }

                                        // The reader's text log is appended to the working
                                        // directory's elybatch.log: existing bytes first, then the
                                        // reader's, and the whole file is rewritten. When no
                                        // target exists yet, it is created with the reader's log
                                        // alone.
                                        string elybatchTxt = Path.Combine(outputDirectory, "elybatch.log");
                                        if (File.Exists(elybatchTxt))
                                        {
                                            var bytelist = new List<byte>();
                                            string targetPath = Path.Combine(workingDirectory, "elybatch.log");
                                            if (File.Exists(targetPath))
                                            {
                                                bytelist.AddRange(File.ReadAllBytes(targetPath));
                                            }
                                            bytelist.AddRange(File.ReadAllBytes(elybatchTxt));
                                            File.WriteAllBytes(targetPath, bytelist.ToArray());
                                        }

                                        // Final status of the row comes only from the notice
                                        // file's IsSucceeded flag; no completion notification is
                                        // raised from this path.
                                        translationViewModel.Status = onMemoryReaderResult.IsSucceeded ? TranslationViewModel.StatusType.Done : TranslationViewModel.StatusType.Failed;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures inside the dispatcher callback are logged only, and the row
                            // keeps whatever state it had reached.
                            _defaultTracking.Error(ex);
                        }
                    });
                }
                catch (Exception ex)
                {
                    _defaultTracking.Error(ex);
                }
            }
        }

        /// <summary>
        /// Applies one progress.json to the row whose working directory holds it. Rows with no
        /// CadToCadTranslation combine the new value with progress_info_list.json. Rows with an
        /// on-memory writer or reader map it into part of the overall bar, using isWriter to pick
        /// the mapping. CadToCad rows with neither on-memory flag are not updated.
        /// </summary>
        private void UpdateOnMemoryTranslationProgress(string progressInfoPath, bool isWriter)
        {
            string workingDirectory = Path.GetDirectoryName(progressInfoPath);

            if (File.Exists(progressInfoPath))
            {
                try
                {
                    string json = File.ReadAllText(progressInfoPath);
                    var progressInfo = JsonConvert.DeserializeObject<ProgressInfo>(json);

                    App.Current.Dispatcher.BeginInvoke((Action)delegate
                    {
                        try
                        {
                            foreach (var translationViewModel in TranslationListViewModel.TranslationList)
                            {
                                if (translationViewModel.WorkingDirectory == workingDirectory)
                                {
                                    if (translationViewModel.CadToCadTranslation == null)
                                    {
                                        int progress = 0;
                                        // Each list entry contributes Progress / count with
                                        // integer division, and the entry with the same ServiceId
                                        // takes the new value instead of its stored one. Example:
                                        // three entries holding 100, 40 and 0, with a new value of
                                        // 70 for the second, give 33 + 23 + 0 = 56. An empty list
                                        // leaves progress at 0 and performs no division.
                                        string progressInfoListPath = Path.Combine(Path.GetDirectoryName(progressInfoPath), "progress_info_list.json");
                                        if (File.Exists(progressInfoListPath))
                                        {
                                            var progressInfoList = JsonConvert.DeserializeObject<ProgressInfoList>(File.ReadAllText(progressInfoListPath));
                                            int componentNum = progressInfoList.List.Count;
                                            progressInfoList.List.ForEach(progressEach =>
                                            {
                                                if (progressEach.ServiceId.Equals(progressInfo.ServiceId))
                                                {
                                                    progress += progressInfo.Progress / componentNum;
                                                }
                                                else
                                                {
                                                    progress += progressEach.Progress / componentNum;
                                                }
                                            });
                                        }
                                        else
                                        {
                                            // With no list file, the single component's progress
                                            // is shown as it is.
                                            progress = progressInfo.Progress;
                                        }

                                        translationViewModel.Progress = progress;
                                        translationViewModel.CurrentProgressInfo = progressInfo;
                                    }
                                    else if (translationViewModel.CadToCadTranslation.RunWriterOnMemory || translationViewModel.CadToCadTranslation.RunReaderOnMemory)
                                    {
                                        if (isWriter)
                                        {
                                            // The writer's progress is divided by 2 when
                                            // ProductMode equals "DIPRO_VPS" and by 3 otherwise;
                                            // for example 90 becomes 45 or 30.
                                            int componentNum = NgxConnector.GetPreference().ProductMode == "DIPRO_VPS" ? 2 : 3;
                                            translationViewModel.Progress = progressInfo.Progress / componentNum;
                                        }
                                        else
                                        {
                                            // The reader's progress is shifted into the top third
                                            // of the bar: 0 maps to 66, 50 to 83 and 100 to 100.
                                            translationViewModel.Progress = (200 + progressInfo.Progress) / 3;
                                        }

                                        // A row is marked Done automatically only when it reaches
                                        // exactly 100 while still InProgress, so Failed or
                                        // Stopping rows are not changed here.
                                        if (translationViewModel.Progress == 100 && translationViewModel.Status == TranslationViewModel.StatusType.InProgress)
                                        {
                                            translationViewModel.Status = TranslationViewModel.StatusType.Done;
                                        }

                                        translationViewModel.CurrentProgressInfo = progressInfo;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _defaultTracking.Error(ex);
                        }
                    });
                }
                catch (Exception ex)
                {
                    _defaultTracking.Error(ex);
                }
            }
        }

        /// <summary>
        /// Applies a progress_info_list.json to the row in the same directory. The component count
        /// is the number of list entries plus one for each on-memory stage. An on-memory writer
        /// stage is counted as complete, at 100 / count, and each entry adds its own Progress /
        /// count. The tracking argument is _defaultTracking for IPC updates and Initialize's
        /// tracking during startup.
        /// </summary>
        private void UpdateTranslationProgress(string progressInfoListPath, Tracking tracking)
        {
            var workingDirectory = Path.GetDirectoryName(progressInfoListPath);

            if (File.Exists(progressInfoListPath))
            {
                try
                {
                    string json = File.ReadAllText(progressInfoListPath);
                    var progressInfoList = JsonConvert.DeserializeObject<ProgressInfoList>(json);

                    // Declared outside the callback and captured by it, so it is summed inside the
                    // callback when that runs on the dispatcher.
                    int progress = 0;
                    App.Current.Dispatcher.BeginInvoke((Action)delegate
                    {
                        try
                        {
                            foreach (var translationViewModel in TranslationListViewModel.TranslationList)
                            {
                                if (translationViewModel.WorkingDirectory == workingDirectory)
                                {
                                    // Example: two entries at 100 and 50, with both on-memory
                                    // flags set, give count 4 and progress 25 (writer) + 25 + 12 =
                                    // 62. The on-memory reader stage adds nothing here;
                                    // UpdateOnMemoryTranslationProgress fills it in. With no
                                    // entries and no writer stage, nothing is divided and progress
                                    // stays 0.
                                    int componentNum = progressInfoList.List.Count;

                                    var runWriterOnMemory = false;
                                    if (translationViewModel.CadToCadTranslation != null)
                                    {
                                        if (translationViewModel.CadToCadTranslation.RunWriterOnMemory)
                                        {
                                            runWriterOnMemory = true;
                                            componentNum += 1;
                                        }
                                        if (translationViewModel.CadToCadTranslation.RunReaderOnMemory)
                                        {
                                            componentNum += 1;
                                        }
                                    }

                                    if (runWriterOnMemory)
                                    {
                                        progress += 100 / componentNum;
                                    }

                                    progressInfoList.List.ForEach(progressInfo =>
                                    {
                                        progress += progressInfo.Progress / componentNum;
                                    });

                                    translationViewModel.Progress = progress;
                                    translationViewModel.CurrentProgressInfo = progressInfoList.CurrentProgressInfo;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            tracking.Error(ex);
                        }
                    });
                }
                catch (Exception ex)
                {
                    tracking.Error(ex);
                }
            }
        }

        /// <summary>
        /// Starts or resumes a CAD-to-CAD job from its JSON input file. A new job gets a new row; a
        /// resumed job reuses the row whose working-directory folder name equals sessionUuid and
        /// returns without doing anything when none matches. Execution and FinalizeJob are queued
        /// on the executor unless this is a new job whose writer runs on memory; then only the row
        /// is added and later progress commands drive it.
        /// </summary>
        private void RunCadToCadTranslationAsync(Tracking tracking, string jobInputFilePath, bool resuming, string sessionUuid = null)
        {
            var preference = NgxConnector.GetPreference(true);

            string json = File.ReadAllText(jobInputFilePath);
            var cadToCadTranslation = CadToCadTranslation.Deserialize(json, _configSetting);
            cadToCadTranslation.JobSchedulerExePath = Preference.JobSchedulerExePath;
            cadToCadTranslation.AsfalisProcExePath = preference.GetAsfalisProcExePath();
            // Computed on resume too, although it is used only when a new row is added.
            var cadViewModel = PrepareOutputCadViewModel(tracking, cadToCadTranslation, preference, _logger);

            TranslationViewModel translationViewModel;
            if (resuming)
            {
                // Matching uses only the last path component, so "C:\tmp\1234" matches session id
                // "1234".
                translationViewModel = TranslationListViewModel.TranslationList.FirstOrDefault(viewModel => Path.GetFileName(viewModel.WorkingDirectory) == sessionUuid);
                if (translationViewModel == null)
                {
                    return;
                }
            }
            else
            {
                translationViewModel = TranslationListViewModel.AddFromCadToCadTranslation(cadToCadTranslation, preference, cadViewModel, _userInteraction);
            }

            // Resumed jobs are always queued; new jobs are queued only when the writer does not
            // run on memory.
            if (resuming || !cadToCadTranslation.RunWriterOnMemory)
            {
                Action action = () =>
                {
                    try
                    {
                        // Runs on the executor thread; the text log path is null unless the
                        // preference asks to copy the log next to the output.
                        cadToCadTranslation.Execute(CreateTextLogDestinationPath(preference, cadToCadTranslation.OutputFilePath));
                        FinalizeJob(translationViewModel, cadToCadTranslation.WorkingDirectory, tracking);
                    }
                    catch (Exception ex)
                    {
                        _userInteraction.NotifyError("Error", ex.Message);
                        tracking.Error(ex);
                        translationViewModel.Status = TranslationViewModel.StatusType.Failed;
                    }
                    finally
                    {
                        // Runs on success and on failure alike: progress is forced to 100 unless
                        // an on-memory reader follows, whose own progress reports take the bar
                        // from 66 to 100.
                        if (!cadToCadTranslation.RunReaderOnMemory)
                        {
                            translationViewModel.Progress = 100;
                        }
                    }
                };

                SequentialExecute(action);
            }

            // The window is activated even when nothing was queued.
            OnRequestActivate();
        }

        /// <summary>
        /// Builds the output-side CadViewModel for the job's reader CAD id. A configuration list
        /// with exactly one entry is used whatever its version; with several entries the one
        /// matching ReaderCadVersion is chosen. The result is null when there is no reader id, no
        /// list for the id, no matching version, or no plugin support for the chosen configuration.
        /// </summary>
        private static CadViewModel PrepareOutputCadViewModel(Tracking tracking, CadToCadTranslation cadToCadTranslation, Preference preference, ILog logger)
        {
            CadViewModel cadViewModel = null;
            if (!string.IsNullOrEmpty(cadToCadTranslation.ReaderCadId))
            {
                string cadId = cadToCadTranslation.ReaderCadId;
                tracking.Info("Preparing output CadViewModel for {0}", cadId);
                var cadConfigurationList = preference.CadConfigurationListList.FirstOrDefault(l => l.CadId == cadId);
                if (cadConfigurationList != null)
                {
                    Preference.ConfigurationCad configurationCad = null;
                    if (cadConfigurationList.ConfigurationList.Count == 1)
                    {
                        configurationCad = cadConfigurationList.ConfigurationList[0];
                    }
                    else
                    {
                        var find = cadConfigurationList.ConfigurationList.FirstOrDefault(c => c.CadVersion == cadToCadTranslation.ReaderCadVersion);
                        if (find != null)
                        {
                            configurationCad = find;
                        }
                    }

                    if (configurationCad != null && preference.IsCadPluginSupported(configurationCad.CadId, configurationCad.CadVersion))
                    {
                        cadViewModel = new CadViewModel(cadConfigurationList, configurationCad, preference, logger, cadToCadTranslation.OutputFilePath);
                    }
                }
            }

            return cadViewModel;
        }

        /// <summary>
        /// Returns null unless a text log configuration exists with CopyToOutputDirectory set;
        /// otherwise the output path is passed to AsfalisConfiguration.ChangeExtension with the
        /// configured extension, or ".log" when that extension is null or empty.
        /// </summary>
        private string CreateTextLogDestinationPath(Preference preference, string outputFilePath)
        {
            string textLogDestinationPath = null;
            var textLogConfiguration = preference.ApplicationConfiguration.TextLogConfiguration;
            if (textLogConfiguration != null && textLogConfiguration.CopyToOutputDirectory)
            {
                string extension = string.IsNullOrEmpty(textLogConfiguration.Extension) ? ".log" : textLogConfiguration.Extension;
                textLogDestinationPath = AsfalisConfiguration.ChangeExtension(outputFilePath, extension);
            }

            return textLogDestinationPath;
        }

        /// <summary>
        /// Adds the scenario row at once, on the calling thread, so it shows before running;
        /// execution and FinalizeJob are queued on the executor and the window is activated.
        /// </summary>
        private void RunAtsScenarioAsync(Tracking tracking, string jobInputFilePath)
        {
            var preference = NgxConnector.GetPreference(true);

            string json = File.ReadAllText(jobInputFilePath);
            var atsScenarioExecution = AtsScenarioExecution.Deserialize(json);

            var translationViewModel = TranslationListViewModel.AddAtsScenarioExecution(atsScenarioExecution, preference, _userInteraction);

            Action action = () =>
            {
                try
                {
                    // The text log path is based on the input file's name inside the output
                    // directory: output "D:\out" and input "C:\in\a.prt" give "D:\out\a.prt"
                    // before the extension is changed.
                    string textLogDestinationPath = CreateTextLogDestinationPath(preference, Path.Combine(atsScenarioExecution.OutputDirectoryPath, Path.GetFileName(atsScenarioExecution.InputFilePath)));
                    atsScenarioExecution.Execute(textLogDestinationPath);

                    FinalizeJob(translationViewModel, atsScenarioExecution.WorkingDirectory, tracking);
                }
                catch (Exception ex)
                {
                    tracking.Error(ex);
                    _userInteraction.NotifyError("Error", ex.Message);
                    translationViewModel.Status = TranslationViewModel.StatusType.Failed;
                }
            };

            SequentialExecute(action);

            OnRequestActivate();
        }

        /// <summary>
        /// Like RunAtsScenarioAsync, but the script also receives the component list and executable
        /// paths before its row is added. After FinalizeJob, the queued action reloads the script
        /// result: on failure it may set an error reason and stops, and on success it installs the
        /// output result view model last, so the value FinalizeJob left is replaced.
        /// </summary>
        private void RunScriptAsync(Tracking tracking, string jobInputFilePath)
        {
            var preference = NgxConnector.GetPreference(true);

            string json = File.ReadAllText(jobInputFilePath);
            var scriptExecution = ScriptExecution.Deserialize(json);
            scriptExecution.AsfalisComponentList = preference.CreateAsfalisComponentList();
            scriptExecution.JobSchedulerExePath = Preference.JobSchedulerExePath;
            scriptExecution.AsfalisProcExePath = preference.GetAsfalisProcExePath();

            var translationViewModel = TranslationListViewModel.AddScriptExecution(scriptExecution, preference, _userInteraction, _logger);

            tracking.Info("Starting scenario : {0}", scriptExecution.ScriptPath);

            Action action = () =>
            {
                try
                {
                    // Same text log naming as for scenarios: the input file name under the output
                    // directory, then the extension rule of CreateTextLogDestinationPath.
                    string textLogDestinationPath = CreateTextLogDestinationPath(preference, Path.Combine(scriptExecution.OutputDirectoryPath, Path.GetFileName(scriptExecution.InputFilePath)));
                    scriptExecution.Execute(textLogDestinationPath);

                    FinalizeJob(translationViewModel, scriptExecution.WorkingDirectory, tracking);

                    var executionResult = ScriptExecutionResult.LoadResultFromWorkingDirectory(scriptExecution.WorkingDirectory);
                    // The result is read again from disk because FinalizeJob may have changed and
                    // saved it, for example when a post-process command failed.
                    if (!executionResult.Succeeded)
                    {
                        // ライセンス未対応の場合、エラー理由を表示！
                        foreach (var errcode in executionResult.ErrorCodeList)
                        {
                            // Each nonzero error code's service is mapped to a CAD id, and that
                            // id's configuration list is searched. When the entry for the primary
                            // version is disabled, the error reason names it. Later codes can
                            // replace an earlier reason, so the last disabled match wins.
                            if (errcode.Rc != 0)
                            {
                                var found = preference.CadConfigurationListList.Find(p =>
                                {
                                    // The lookup does not depend on p, so each candidate list gets
                                    // the same guessed id; Find returns the first list with that
                                    // id.
                                    var cadId = preference.AsfalisConfiguration.GuessCadIdByServiceId(errcode.Service);
                                    return (p.CadId == cadId);
                                });

                                if (found != null && found.ConfigurationList != null)
                                {
                                    foreach (var cadConfiguration in found.ConfigurationList)
                                    {
                                        if (cadConfiguration.CadVersion == found.PrimaryCadVersion)
                                        {
                                            if (!cadConfiguration.IsEnabled)
                                            {
                                                translationViewModel.ErrorReason = string.Format(Elysium.AsfalisLite.Properties.Resources.CadVersionForScenaioNotEnabled, cadConfiguration.CadWithVersionDisplayName);
                                            }

                                            // Only the primary-version entry is checked; the loop
                                            // stops at it whether or not it is enabled.
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // Leaving here skips the output result view model, so failed script rows
                        // keep what FinalizeJob set.
                        return;
                    }

                    // スクリプト起動の場合はFinalizeJobにてOutputResultViewModelを上書きしない!
                    translationViewModel.OutputResultViewModel = TranslationViewModel.CreateScripExecutionOuputResultViewModel(scriptExecution, preference, _logger);
                }
                catch (Exception ex)
                {
                    tracking.Error(ex);
                    _userInteraction.NotifyError("Error", ex.Message);
                    translationViewModel.Status = TranslationViewModel.StatusType.Failed;
                }
            };

            SequentialExecute(action);

            OnRequestActivate();
        }

        /// <summary>
        /// 変更・エラーの通知
        /// </summary>
        /// <param name="isRestoring"></param>
        /// <param name="translationViewModel"></param>
        /// <param name="processtype"></param>
        private void NotifyComplete(bool isRestoring, TranslationViewModel translationViewModel, String processtype, String  scenario_identification)
        {
            // Restored jobs raise neither a notification nor JobCompleteAction.
            if (isRestoring)
            {
                return;
            }

            // ダイアログの一つ目の識別文字列
            var udialog1st = scenario_identification;

            // ダイアログの二つ目の識別文字列を形成するのに必要な文字列
            var udialog2nd = string.Format("{0} ",processtype );

            // Any status other than Done counts as failure, including InProgress or Stopping.
            // Example: processtype "Translation" with a Done row gives the message "Translation
            // Complete" under the given title; otherwise "Translation Failed" is shown as an
            // error.
            if (translationViewModel.Status == TranslationViewModel.StatusType.Done)
            {
                udialog2nd += "Complete";
                _userInteraction.NotifyInfo(udialog1st, udialog2nd);
            }
            else
            {
                udialog2nd += "Failed";
                _userInteraction.NotifyError(udialog1st, udialog2nd);
            }

            if (JobCompleteAction != null)
            {
                JobCompleteAction.Invoke(translationViewModel);
            }
        }

        /// <summary>
        /// ジョブ終了時の処理
        /// </summary>
        /// <param name="translationViewModel"></param>
        /// <param name="workingDirectory"></param>
        /// <param name="tracking"></param>
        /// <param name="isRestoring"></param>
        private void FinalizeJob(TranslationViewModel translationViewModel, string workingDirectory, Tracking tracking, bool isRestoring = false)
        {
            // Three result kinds are checked in turn, script, ATS scenario and CAD-to-CAD, and
            // each block runs on its own, so a directory holding more than one result file passes
            // through more than one block. This method is called on the executor thread after a
            // job runs, and from Initialize with isRestoring set.
            var scriptExecutionResult = ScriptExecutionResult.LoadResultFromWorkingDirectory(workingDirectory);
            if (scriptExecutionResult != null)
            {
                // Post-processing runs only for a fresh, successful script run whose row carries a
                // ScriptExecution; restoring never reruns it.
                if (!isRestoring && scriptExecutionResult.Succeeded)
                {
                    var scriptExecution = translationViewModel.ScriptExecution;
                    if (scriptExecution != null)
                    {
                        if (!string.IsNullOrEmpty(scriptExecution.OutputFilePath))
                        {
                            scriptExecutionResult.RenameOutputFilePath(workingDirectory, scriptExecution.OutputFilePath);
                        }

                        // A nonzero exit code fails the job: the row and the saved result are both
                        // marked failed, with a reason naming the command or exit code.
                        int exitCode = scriptExecution.RunPostProcessCommand();

                        if (exitCode != 0)
                        {
                            translationViewModel.Status = TranslationViewModel.StatusType.Failed;
                            scriptExecutionResult.Succeeded = false;
                            // The reason uses the command's file name, so "C:\tools\run.bat" gives
                            // "run.bat"; a null or empty command gives "PostProcess".
                            var postProcessName = Path.GetFileName(scriptExecution.PostProcessCommand ?? "");
                            if (string.IsNullOrEmpty(postProcessName))
                            {
                                postProcessName = "PostProcess";
                            }

                            // ToLower makes the "inspector" test case-insensitive, and a match
                            // selects the dedicated launch-failure message.
                            if (postProcessName.ToLower().Contains("inspector"))
                            {
                                scriptExecutionResult.ErrorReason = string.Format(Elysium.AsfalisLite.Properties.Resources.MessageFailToLaunchInspector, exitCode);
                            }
                            else
                            {
                                scriptExecutionResult.ErrorReason = string.Format(Elysium.AsfalisLite.Properties.Resources.MessageFailToRunProcessCommand, postProcessName, exitCode);
                            }

                            scriptExecutionResult.Save(workingDirectory);
                        }
                    }
                }

                // Reads Succeeded after the post-process step, so a failed post-process already
                // turns this into Failed with the saved reason.
                if (scriptExecutionResult.Succeeded)
                {
                    translationViewModel.Status = TranslationViewModel.StatusType.Done;
                    translationViewModel.OutputFilePath = scriptExecutionResult.LastOutputFilePath;
                }
                else
                {
                    translationViewModel.LoadErrorMessageFrom(scriptExecutionResult);
                    translationViewModel.Status = TranslationViewModel.StatusType.Failed;
                }

                // ダイアログの一つ目の識別文字列作成
                var scenario_identification = "";
                if (translationViewModel.ScriptExecution != null)
                {
                    // The notification title is the script's display name, a line break, then the
                    // input file name; it stays empty for rows without a ScriptExecution.
                    scenario_identification = translationViewModel.ScriptExecution.ScriptDisplayName + "\r\n";
                    scenario_identification += Path.GetFileName(translationViewModel.ScriptExecution.InputFilePath);
                }

                NotifyComplete(isRestoring, translationViewModel, "Job", scenario_identification);
            }

            var atsScenarioExecutionResult = AtsScenarioExecutionResult.LoadResultFromWorkingDirectory(workingDirectory);
            if (atsScenarioExecutionResult != null)
            {
                // Scenario status comes straight from the saved result.
                if (atsScenarioExecutionResult.Succeeded)
                {
                    translationViewModel.Status = TranslationViewModel.StatusType.Done;
                }
                else
                {
                    translationViewModel.Status = TranslationViewModel.StatusType.Failed;
                }

                var optionFilePath = Path.Combine(workingDirectory, "open_with_cad_option.json");
                OpenWithCadOption option = null;
                // An open option is built for tool type "expdq" or when a CAD id is present; when
                // both hold, the CAD id option replaces the tool option.
                if (atsScenarioExecutionResult.ToolType == "expdq")
                {
                    option = new OpenWithCadOption
                    {
                        FilePath = atsScenarioExecutionResult.ResultFilePath,
                        ToolType = atsScenarioExecutionResult.ToolType,
                    };
                }
                if (atsScenarioExecutionResult.CadId != null)
                {
                    option = new OpenWithCadOption
                    {
                        FilePath = atsScenarioExecutionResult.ResultFilePath,
                        CadId = atsScenarioExecutionResult.CadId,
                        ElVersion = atsScenarioExecutionResult.ElVersion
                    };
                }
                if (option != null)
                {
                    // Stored on the row so the view can open the result again later. It writes the
                    // option JSON into the working directory and starts the proc executable with
                    // /Command:OpenWithCad /TargetPath:"<working dir>\open_with_cad_option.json".
                    translationViewModel.OpenAction = () =>
                    {
                        File.WriteAllText(optionFilePath, JsonConvert.SerializeObject(option));
                        Process.Start(Preference.AsfalisProcExePath, string.Format(@"/Command:OpenWithCad /TargetPath:""{0}""", optionFilePath));
                    };

                    // A fresh run opens the result once; restored rows only get the action stored.
                    if (!isRestoring)
                    {
                        translationViewModel.OpenAction();
                    }
                }
            }

            var cadToCadTranslationResult = Asfalis.Model.CadToCadTranslationResult.LoadResultFromWorkingDirectory(workingDirectory);
            if (cadToCadTranslationResult != null)
            {
                // The output path is taken from the saved result first; an on-memory reader's
                // termination notice can replace it later.
                translationViewModel.OutputFilePath = cadToCadTranslationResult.OutputTopFilePath;

                var cadToCadTranslation = translationViewModel.CadToCadTranslation;

                if (cadToCadTranslation != null)
                {
                    // Job名
                    var assembly = Path.GetFileName(cadToCadTranslation.InputFilePath);

                    // With an on-memory reader, a fresh successful run starts the reader and
                    // leaves completion to the reader's termination notice. When starting fails,
                    // the row and the saved result are marked failed and finished, so a restart
                    // does not wait on that reader.
                    if (cadToCadTranslation.RunReaderOnMemory)
                    {
                        if (!isRestoring)
                        {
                            if (cadToCadTranslationResult.Succeeded)
                            {
                                string jsonPath = cadToCadTranslationResult.OnMemoryReaderInputFilePath;
                                if (!translationViewModel.StartOnMemoryReader(tracking, jsonPath, out var errorMessage))
                                {
                                    translationViewModel.Status = TranslationViewModel.StatusType.Failed;
                                    translationViewModel.Progress = 100;
                                    translationViewModel.ErrorReason = errorMessage;
                                    cadToCadTranslationResult.IsOnMemoryReaderFinished = true;
                                    cadToCadTranslationResult.ErrorReason = errorMessage;
                                    cadToCadTranslationResult.Succeeded = false;
                                    cadToCadTranslationResult.Save(workingDirectory);
                                    return;
                                }
                            }
                            else
                            {
                                // A failed writer stage still starts the reader, with an empty
                                // input path, for this one reader CAD id; for every other id the
                                // job is marked failed and finished.
                                if (translationViewModel.CadToCadTranslation.ReaderCadId == CadId.CatiaV6_Xcad)
                                {
                                    if (!translationViewModel.StartOnMemoryReader(tracking, "", out var errorMessage))
                                    {
                                        translationViewModel.Status = TranslationViewModel.StatusType.Failed;
                                        translationViewModel.Progress = 100;
                                        translationViewModel.LoadErrorMessageFrom(cadToCadTranslationResult);
                                        cadToCadTranslationResult.IsOnMemoryReaderFinished = true;
                                        cadToCadTranslationResult.Succeeded = false;
                                        cadToCadTranslationResult.Save(workingDirectory);
                                        return;
                                    }
                                }
                                else
                                {
                                    translationViewModel.Status = TranslationViewModel.StatusType.Failed;
                                    translationViewModel.Progress = 100;
                                    translationViewModel.LoadErrorMessageFrom(cadToCadTranslationResult);
                                    cadToCadTranslationResult.IsOnMemoryReaderFinished = true;
                                    cadToCadTranslationResult.Save(workingDirectory);
                                    return;
                                }
                            }
                        }
                        else if (cadToCadTranslationResult.IsOnMemoryReaderFinished)
                        {
                            translationViewModel.Status = cadToCadTranslationResult.Succeeded ? TranslationViewModel.StatusType.Done : TranslationViewModel.StatusType.Failed;
                            if (!cadToCadTranslationResult.Succeeded)
                            {
                                translationViewModel.LoadErrorMessageFrom(cadToCadTranslationResult);
                            }
                        }
                        else
                        {
                            // A restored job whose reader had not finished takes its bar from
                            // progress.json as reader progress; without that file, the row keeps
                            // the status it already had.
                            string progressInfoPath = Path.Combine(workingDirectory, "progress.json");
                            if (File.Exists(progressInfoPath))
                            {
                                UpdateOnMemoryTranslationProgress(progressInfoPath, false);
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Without an on-memory reader, the status comes from the saved result; the
                        // post-process and notification follow only for fresh runs.
                        translationViewModel.Status = cadToCadTranslationResult.Succeeded ? TranslationViewModel.StatusType.Done : TranslationViewModel.StatusType.Failed;

                        if (!cadToCadTranslationResult.Succeeded)
                        {
                            translationViewModel.LoadErrorMessageFrom(cadToCadTranslationResult);
                        }

                        if (!isRestoring)
                        {
                            if (cadToCadTranslationResult.Succeeded)
                            {
                                // Exit code below 0 marks row and result failed, saves the result,
                                // appends the message to the log and shows a message box on this
                                // thread. Above 0 only the log gets the message and the status
                                // stays Done. Zero does nothing.
                                int exitCode = cadToCadTranslation.RunPostProcessCommand();

                                if (exitCode < 0)
                                {
                                    // Executable not found
                                    translationViewModel.Status = TranslationViewModel.StatusType.Failed;
                                    cadToCadTranslationResult.Succeeded = false;

                                    cadToCadTranslationResult.ErrorReason = "Failed in Post-processing";
                                    cadToCadTranslationResult.Save(workingDirectory);

                                    string errorMessage = string.Format(Elysium.AsfalisLite.Properties.Resources.Creo2VpsAfterExeFailed, exitCode);
                                    cadToCadTranslation.AppendElyBatchLogInPostProcess(errorMessage);
                                    MessageBox.Show(errorMessage);
                                }
                                else if (exitCode > 0)
                                {
                                    // error code received
                                    string errorMessage = string.Format(Elysium.AsfalisLite.Properties.Resources.Creo2VpsAfterExeFailed, exitCode);
                                    cadToCadTranslation.AppendElyBatchLogInPostProcess(errorMessage);
                                }
                            }
                            else
                            {
                                _logger.Error("Translation Failed: " + assembly);
                            }

                            // isRestoring is always false here because of the enclosing check, so
                            // the notification is shown; the title is the input file name.
                            NotifyComplete(isRestoring, translationViewModel, "Translation", assembly);
                        }

                        // In import mode a successful fresh run opens the output file at once
                        // through the row's open command, passing the tracking as the command
                        // parameter.
                        if (!isRestoring && cadToCadTranslation.ImportMode && cadToCadTranslationResult.Succeeded)
                        {
                            if (translationViewModel.OutputFilePath != null)
                            {
                                translationViewModel.OpenOutputFileCommandViewModel.Command.Execute(tracking);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the job list at startup from each subfolder of the temporary directory. Each
        /// folder is checked for a CAD-to-CAD job, a script and an ATS scenario, each found kind
        /// adding a row. Stored progress is then applied and a "killprocess" marker marks the row
        /// Stopping. Finally FinalizeJob runs in restoring mode. A failure in one folder is logged
        /// with its stack trace and the scan moves on.
        /// </summary>
        public void Initialize()
        {
            using (var tracking = _factory.Create("Initialize"))
            {
                var preference = NgxConnector.GetPreference();

                var temporaryDirectory = preference.GetTemporaryDirectory();
                if (Directory.Exists(temporaryDirectory))
                {
                    var workingDirectoryList = Directory.GetDirectories(temporaryDirectory);
                    foreach (var workingDirectory in workingDirectoryList)
                    {
                        try
                        {
                            TranslationViewModel translationViewModel = null;

                            // CadToCad
                            var cadToCadTranslation = CadToCadTranslation.LoadFromWorkingDirectory(workingDirectory, _configSetting);
                            if (cadToCadTranslation != null)
                            {
                                // JobSchedulerの再起動
                                CadViewModel cadViewModel = PrepareOutputCadViewModel(tracking, cadToCadTranslation, preference, _logger);

                                translationViewModel = TranslationListViewModel.AddFromCadToCadTranslation(cadToCadTranslation, preference, cadViewModel, _userInteraction);
                            }

                            // ScriptExecution
                            var scriptExecution = ScriptExecution.LoadFromWorkingDirectory(workingDirectory);
                            if (scriptExecution != null)
                            {
                                // When a folder holds more than one job kind, each adds its own
                                // row, but only the last one found is kept for the steps below.
                                translationViewModel = TranslationListViewModel.AddScriptExecution(scriptExecution, preference, _userInteraction, _logger);
                            }

                            // AtsScenarioExecution
                            var atsScenarioExecution = AtsScenarioExecution.LoadFromWorkingDirectory(workingDirectory);
                            if (atsScenarioExecution != null)
                            {
                                translationViewModel = TranslationListViewModel.AddAtsScenarioExecution(atsScenarioExecution, preference, _userInteraction);
                            }

                            // ProgressInfo Update
                            var progressInfoListPath = Path.Combine(workingDirectory, "progress_info_list.json");
                            if (File.Exists(progressInfoListPath))
                            {
                                // Posts the progress update to the dispatcher rather than applying
                                // it here, with Initialize's tracking for error logging.
                                UpdateTranslationProgress(progressInfoListPath, tracking);
                            }

                            // progress停止中
                            if (File.Exists(Path.Combine(workingDirectory, "killprocess")))
                            {
                                // The Stopping mark lasts only where FinalizeJob below finds no
                                // result that sets another status.
                                if (translationViewModel != null)
                                {
                                    translationViewModel.Status = TranslationViewModel.StatusType.Stopping;
                                }
                            }

                            // 最終処理
                            if (translationViewModel != null)
                            {
                                FinalizeJob(translationViewModel, workingDirectory, tracking, true);
                            }
                        }
                        catch (Exception ex)
                        {
                            tracking.Error(ex);
                            tracking.Info("StackTrace: {0}", ex.StackTrace);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses one command line and dispatches it by Command. The static CommandEnvironment must
        /// be set before Parse, which reads it. A non-empty Identification is registered as a mutex
        /// with 1000 as the second argument. Commands that match no case are ignored. Any exception
        /// is logged through _defaultTracking and shown to the user.
        /// </summary>
        internal void ProcessCommandLineArgument(string[] args)
        {
            try
            {
                JobSchedulerOption parsedArguments;
                CommandLine.CommandEnvironment = new JobSchedulerOption.CommandEnvironment(args);
                parsedArguments = CommandLine.Parse<JobSchedulerOption>();

                if (!string.IsNullOrEmpty(parsedArguments.Identification))
                {
                    NgxConnector.RegisterMutex(parsedArguments.Identification, 1000);
                }

                // A first pass clears the preference cache for these three commands before the
                // dispatch below runs them.
                switch (parsedArguments.Command)
                {
                    case "RunScript":
                    case "RunAtsScenario":
                    case "AsfalisProcCommand":
                        {
                            NgxConnector.ClearPreferenceCash();
                        }
                        break;
                }

                switch (parsedArguments.Command)
                {
                    case "CadToCad":
                        {
                            // Each run command gets its own tracking named after the command; the
                            // run methods only add rows and queue work, so they return quickly.
                            using (var tracking = _factory.Create(parsedArguments.Command))
                            {
                                RunCadToCadTranslationAsync(tracking, parsedArguments.InputFilePath, false);
                            }
                        }
                        break;

                    case "CadToCadResume":
                        {
                            using (var tracking = _factory.Create(parsedArguments.Command))
                            {
                                // The session folder is the input path's directory:
                                // "C:\tmp\1234\x.json" gives the job file
                                // "C:\tmp\1234\cad_to_cad_input.json" and session id "1234".
                                var sessionUuid = Path.GetDirectoryName(parsedArguments.InputFilePath);
                                var jobInputFilePath = Path.Combine(sessionUuid, "cad_to_cad_input.json");

                                RunCadToCadTranslationAsync(tracking, jobInputFilePath, true, Path.GetFileName(sessionUuid));
                            }
                        }
                        break;

                    case "RunScript":
                        {
                            using (var tracking = _factory.Create(parsedArguments.Command))
                            {
                                RunScriptAsync(tracking, parsedArguments.InputFilePath);
                            }
                        }
                        break;

                    case "RunAtsScenario":
                        {
                            using (var tracking = _factory.Create(parsedArguments.Command))
                            {
                                RunAtsScenarioAsync(tracking, parsedArguments.InputFilePath);
                            }
                        }
                        break;

                    case "ShowTranslationList":
                        // The only command that passes the caller's window and icon flags rather
                        // than showing both.
                        OnRequestActivate(parsedArguments.WindowVisible, parsedArguments.NotifyIcon);
                        break;

                    case "UpdateProgress":
                        // Progress file updates from IPC log errors through _defaultTracking,
                        // unlike the startup path, which passes Initialize's tracking.
                        UpdateTranslationProgress(parsedArguments.InputFilePath, _defaultTracking);
                        break;
                    case "UpdateOnMemoryWriterProgress":
                        // Writer and reader reports share one handler; the flag selects the writer
                        // or the reader mapping into the progress bar.
                        UpdateOnMemoryTranslationProgress(parsedArguments.InputFilePath, true);
                        break;
                    case "UpdateOnMemoryReaderProgress":
                        UpdateOnMemoryTranslationProgress(parsedArguments.InputFilePath, false);
                        break;
                    case "NotifyOnMemoryReaderTermination":
                        UpdateFromOnMemoryReaderResult(parsedArguments.InputFilePath);
                        break;

                    case "Exit":
                        // Same two steps as the Exit menu command: stop the background loops at
                        // their next check, then request close.
                        App.ShuttingDown = true;
                        OnRequestClose();
                        break;

                    case "AsfalisProcCommand":
                        // Runs after the preference cache was cleared by the first switch.
                        AsfalisProcCommand.Execute(parsedArguments);
                        break;
                }
            }
            catch (Exception ex)
            {
                _defaultTracking.Error(ex);
                _userInteraction.NotifyError("Error", ex.Message);
            }
        }
    }
}
