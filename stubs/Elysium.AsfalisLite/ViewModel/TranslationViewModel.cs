// Stand-in for the AsfalisLite product library: the JobScheduler's list of translation jobs and their state.
using System;
using System.Collections.ObjectModel;
using System.IO;
using Asfalis.Model;
using Elysium.ApplicationBase;
using Elysium.ApplicationBase.Model;
using Elysium.AsfalisLite.Model;
using Elysium.AsfalisLite.ViewModel.OutputResult;
using log4net;

namespace Elysium.AsfalisLite.ViewModel
{
    public class TranslationListViewModel
    {
        public TranslationListViewModel(UserInteraction userInteraction, Tracking.Factory factory, Preference preference)
        {
            TranslationList = new ObservableCollection<TranslationViewModel>();
        }

        public ObservableCollection<TranslationViewModel> TranslationList { get; private set; }

        public TranslationViewModel AddFromCadToCadTranslation(CadToCadTranslation cadToCadTranslation, Preference preference, CadViewModel cadViewModel, UserInteraction userInteraction)
        {
            return Add(new TranslationViewModel(cadToCadTranslation.WorkingDirectory, cadToCadTranslation.InputFilePath, cadViewModel) { CadToCadTranslation = cadToCadTranslation });
        }

        public TranslationViewModel AddScriptExecution(ScriptExecution scriptExecution, Preference preference, UserInteraction userInteraction, ILog logger)
        {
            return Add(new TranslationViewModel(scriptExecution.WorkingDirectory, scriptExecution.InputFilePath, null) { ScriptExecution = scriptExecution });
        }

        public TranslationViewModel AddAtsScenarioExecution(AtsScenarioExecution atsScenarioExecution, Preference preference, UserInteraction userInteraction)
        {
            return Add(new TranslationViewModel(atsScenarioExecution.WorkingDirectory, atsScenarioExecution.InputFilePath, null));
        }

        private TranslationViewModel Add(TranslationViewModel translationViewModel)
        {
            TranslationList.Add(translationViewModel);
            return translationViewModel;
        }
    }

    public class TranslationViewModel : ViewModelBase
    {
        public enum StatusType
        {
            InProgress,
            Done,
            Failed,
            Stopping,
        }

        private StatusType _status;
        private int _progress;
        private string _errorReason;

        public TranslationViewModel(string workingDirectory, string inputFilePath, CadViewModel outputResultViewModel)
        {
            WorkingDirectory = workingDirectory;
            DisplayName = Path.GetFileName(inputFilePath);
            OutputResultViewModel = outputResultViewModel;
            OpenOutputFileCommandViewModel = new CommandViewModel("Open", new RelayCommand(param => Open()));
        }

        public string WorkingDirectory { get; private set; }
        public CadToCadTranslation CadToCadTranslation { get; set; }
        public ScriptExecution ScriptExecution { get; set; }
        public string OutputFilePath { get; set; }
        public ProgressInfo CurrentProgressInfo { get; set; }
        public string ErrorReason
        {
            get { return _errorReason; }
            set { _errorReason = value; OnPropertyChanged("ErrorReason"); }
        }

        /// <summary>出力を開くCAD</summary>
        public CadViewModel OutputResultViewModel { get; set; }

        /// <summary>出力を開く処理 (指定がなければOutputResultViewModelで開く)</summary>
        public Action OpenAction { get; set; }

        public CommandViewModel OpenOutputFileCommandViewModel { get; private set; }

        public StatusType Status
        {
            get { return _status; }
            set { _status = value; OnPropertyChanged("Status"); }
        }

        public int Progress
        {
            get { return _progress; }
            set { _progress = value; OnPropertyChanged("Progress"); }
        }

        private void Open()
        {
            if (OpenAction != null)
            {
                OpenAction();
            }
            else if (OutputResultViewModel != null && OutputFilePath != null)
            {
                OutputResultViewModel.StartImpl(OutputFilePath);
            }
        }

        public void LoadErrorMessageFrom(ExecutionResult result)
        {
            ErrorReason = result.ErrorMessage(error => string.Format("{0}: rc={1}", error.Service, error.Rc));
        }

        /// <summary>
        /// メモリ上で読み込むリーダー: 出力のCADにリーダーの入力を開かせる
        /// </summary>
        public bool StartOnMemoryReader(Tracking tracking, string jsonPath, out string errorMessage)
        {
            errorMessage = null;
            if (OutputResultViewModel == null)
            {
                errorMessage = "No CAD to read the translation";
                return false;
            }
            tracking.Info("Starting on-memory reader: {0}", jsonPath);
            OutputResultViewModel.StartImpl(jsonPath);
            return true;
        }

        /// <summary>
        /// シナリオの出力を開くCAD (シナリオのCADの設定)
        /// </summary>
        public static CadViewModel CreateScripExecutionOuputResultViewModel(ScriptExecution scriptExecution, Preference preference, ILog logger)
        {
            var configurationCad = preference.FindConfigurationCad(scriptExecution.CadId, scriptExecution.CadVersion);
            return configurationCad == null ? null : new CadViewModel(null, configurationCad, preference, logger, null);
        }
    }
}
