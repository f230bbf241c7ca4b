// Stand-in for the AsfalisLite product library: the view models of the preference and translation option dialogs.
// The dialogs themselves are WPF (View/Windows.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Asfalis.Model;
using Elysium.ApplicationBase;
using Elysium.AsfalisLite.Model;
using Newtonsoft.Json;

namespace Elysium.AsfalisLite.ViewModel
{
    /// <summary>
    /// 設定画面: CADのバージョンごとの設定を編集し、OKでユーザー共有設定 (またはローカルユーザー設定) に保存する
    /// </summary>
    public class PreferenceViewModel : WorkspaceViewModel
    {
        private readonly Preference _preference;

        public PreferenceViewModel(Preference preference, bool localUserSetting)
        {
            _preference = preference;
            DisplayName = "Preference";
            OkCommand = new RelayCommand(param => { preference.Save(localUserSetting); OnRequestClose(); });
            CancelCommand = new RelayCommand(param => OnRequestClose());
        }

        /// <summary>表示するCAD (nullなら全部)</summary>
        public string CadId { get; set; }

        public List<Preference.ConfigurationCad> Configurations
        {
            get { return _preference.CadConfigurationListList.Where(l => CadId == null || l.CadId == CadId).SelectMany(l => l.ConfigurationList).ToList(); }
        }

        public RelayCommand OkCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }
    }

    /// <summary>
    /// 入力・出力ファイルのグループ: ファイルの種類
    /// </summary>
    public class FileAndFileTypeViewModel
    {
        public FileAndFileTypeViewModel(List<Preference.ConfigurationCadList> cadConfigurationListList, List<FileType> fileTypeItems, UserInteraction userInteraction, bool isOutput, AsfalisConfiguration asfalisConfiguration, string moduleDirectory, string filePath, bool isFileTypeFixed, string cadVersion, bool isPreview)
        {
            FileTypeItems = fileTypeItems;
        }

        public List<FileType> FileTypeItems { get; private set; }
    }

    /// <summary>
    /// 翻訳オプション: 入力CADのライターと出力CADのリーダーのパラメータ
    /// </summary>
    public class OptionViewModel : WorkspaceViewModel
    {
        public enum Modes
        {
            Association,
        }

        private readonly Preference _preference;

        public OptionViewModel(UserInteraction userInteraction, Preference preference, Modes mode)
        {
            _preference = preference;
            DisplayName = "Translation Option";
            Components = new List<AsfalisComponent>();
            OkCommand = new RelayCommand(param => { IsOk = true; OnRequestClose(); });
            CancelCommand = new RelayCommand(param => OnRequestClose());
        }

        public event EventHandler UpdateViewBasic;

        public string FromCadId { get; private set; }
        public string ToCadId { get; private set; }
        public FileAndFileTypeViewModel FromPreviewViewModel { get; private set; }
        public FileAndFileTypeViewModel ToPreviewViewModel { get; private set; }
        public List<Preference.ConfigurationCadList> CadListItems { get; set; }
        public List<AsfalisComponent> Components { get; private set; }
        public bool IsOk { get; private set; }
        public RelayCommand OkCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }

        public void SetToFromCadId(string fromCadId, string toCadId, FileAndFileTypeViewModel fromPreviewViewModel, FileAndFileTypeViewModel toPreviewViewModel)
        {
            FromCadId = fromCadId;
            ToCadId = toCadId;
            FromPreviewViewModel = fromPreviewViewModel;
            ToPreviewViewModel = toPreviewViewModel;
        }

        /// <summary>
        /// 入力CADのライターと出力CADのリーダーを作り (keepLoadedなら作り済みを残す)、画面を更新する
        /// </summary>
        public void LoadOptionData(bool keepLoaded, bool updateView)
        {
            if (!keepLoaded || !Components.Any())
            {
                var configuration = _preference.AsfalisConfiguration;
                Components = new[] { configuration.FindWriterServiceByCadId(FromCadId), configuration.FindReaderServiceByCadId(ToCadId) }
                    .Where(id => id != null).Select(id => new AsfalisComponent(id, configuration)).ToList();
                CadListItems = _preference.CadConfigurationListList;
            }
            if (updateView)
            {
                UpdateViewBasic?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// サービスのパラメータを書く
        /// </summary>
        public void SaveOptionFile(string path)
        {
            File.WriteAllText(path, string.Concat(Components.Select(c => c.ParameterSet.GenerateParameterText())));
        }

        /// <summary>
        /// 変換情報 (from, to, サービス) をユーザー共有設定に保存する
        /// </summary>
        public void SaveTranslationConfigurationFile(string fromCadId, string toCadId)
        {
            Save(Path.Combine(_preference.UserCommonDirectory, string.Format("translation_{0}_{1}.json", fromCadId, toCadId)), null, null, fromCadId, toCadId);
        }

        /// <summary>
        /// コンポーネントインストーラ用の変換情報 (入出力ファイル付き) をユーザー共有設定に保存する
        /// </summary>
        public void SaveTranslationConfigurationFileForUILessMode(string inputFilePath, string outputFilePath, string fromCadId, string toCadId)
        {
            Save(Path.Combine(_preference.UserCommonDirectory, string.Format("translation_{0}_{1}_uiless.json", fromCadId, toCadId)), inputFilePath, outputFilePath, fromCadId, toCadId);
        }

        private void Save(string path, string inputFilePath, string outputFilePath, string fromCadId, string toCadId)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var translation = new { FromCadId = fromCadId, ToCadId = toCadId, InputFilePath = inputFilePath, OutputFilePath = outputFilePath, Components };
            File.WriteAllText(path, JsonConvert.SerializeObject(translation, Formatting.Indented));
        }
    }
}
