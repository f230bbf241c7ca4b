/*
 * Shows, or in UI-less mode runs without display, the translation option dialog for a from/to CAD
 * pair, then writes option and translation configuration files from the dialog's view model. The
 * view model is built from the user's preference, per-side file type lists and optional file
 * previews, and is bound to an OptionWindow whose events load data and close it. The result is
 * reported through exitcode: 1 to 3 for missing arguments, 9 for cancel and 999 for failures.
 */
using System;
using System.Windows;

namespace Elysium.AsfalisProc.Model
{
    /// <summary>
    /// 翻訳オプションダイアログ
    /// </summary>
    class TranslationOptionCommand : AsfalisProcCommand
    {
        /// <summary>
        /// 翻訳オプションダイアログ
        /// </summary>
        /// <param name="parameter"></param>
        public override void Execute(object parameter)
        {
            //現在のユーザーが使っている設定ファイル（情報）を保持しているクラスのインスタンスを作成
            var preference = Elysium.AsfalisLite.Model.Preference.Load(Asfalis.Model.AsfalisConfigSetting.ConfigSetting.Deserialize());
            var userInteraction = new Elysium.ApplicationBase.UserInteraction();    //操作確認（メッセージボックス）用ダイアログ

            //翻訳設定ダイアログのViewModelを作成
            var viewModel = new Elysium.AsfalisLite.ViewModel.OptionViewModel(userInteraction, preference, Elysium.AsfalisLite.ViewModel.OptionViewModel.Modes.Association);


            // Both CAD ids are required before file lists are built; missing either stops with
            // exit code 1 and nothing is written.
            if (string.IsNullOrEmpty(Option.FromCadId) || string.IsNullOrEmpty(Option.ToCadId))
            {
                exitcode = 1; //Illegal parameter
                Logger.Error("/FromCadId or /ToCadId is not specified");
                return;
            }

            //翻訳設定ダイアログのデータを作成
            var asfalisConfiguration = preference.AsfalisConfiguration;
            //入力CAD、出力CADのファイルタイプリスト
            var fromFileTypeItems = Elysium.AsfalisLite.Model.FileType.CreateInputFileTypeList(asfalisConfiguration).FindAll(fileType => fileType.CadId == Option.FromCadId); //from側リストの作成
            // Both lists come from the input file type list, each filtered by its own side's CAD
            // id.
            var toFileTypeItems = Elysium.AsfalisLite.Model.FileType.CreateInputFileTypeList(asfalisConfiguration).FindAll(fileType => fileType.CadId == Option.ToCadId);        //to側リストの作成
            //入力ファイルグループ
            var fromPreviewViewModel = string.IsNullOrEmpty(Option.InputFilePath) ? null : new Elysium.AsfalisLite.ViewModel.FileAndFileTypeViewModel(preference.CadConfigurationListList, fromFileTypeItems, userInteraction, false, asfalisConfiguration, preference.AsfalisModuleDirectory, null, true, null, true);
            //出力ファイルグループ
            var toPreviewViewModel = string.IsNullOrEmpty(Option.OutputFilePath) ? null : new Elysium.AsfalisLite.ViewModel.FileAndFileTypeViewModel(preference.CadConfigurationListList, toFileTypeItems, userInteraction, true, asfalisConfiguration, preference.AsfalisModuleDirectory, null, true, null, true);
            //対話ダイアログに入力CAD、出力CADそれぞれの「ファイルグループ」表示系にプロパティをセットする
            viewModel.SetToFromCadId(Option.FromCadId, Option.ToCadId, fromPreviewViewModel, toPreviewViewModel);

            //対話ダイアログViewModelをBindしたWindowを作成。
            var window = new Elysium.AsfalisLite.View.OptionWindow();
            window.DataContext = viewModel;

            //画面更新時にオプション一覧表示の処理をする
            EventHandler updateBasicHandler = (e, s) => { window.GenerateBasicOptions(); };

            //クローズ要求時にWindowを閉じる
            viewModel.RequestClose += (e, s) =>
                {
                    // Removal works because delegates made from the same handler's Invoke method
                    // compare equal, so option-list refreshes stop before the window closes.
                    viewModel.UpdateViewBasic -= updateBasicHandler.Invoke;    //イベントを外す
                    window.Close();
                };
            //画面更新時にオプション一覧表示の処理をする
            viewModel.UpdateViewBasic += updateBasicHandler.Invoke;

            //Windowを表示した時に以下イベント
            window.ContentRendered += (s, e) =>
            {
                // Option data is loaded only once the window has rendered; a failure sets 999 and
                // closes the dialog, so the cancel branch below leaves 999 in place rather than
                // overwriting it with 9.
                try
                {
                    //画面表示処理のイベント。画面表示時に呼出し、中身の詳細は対象クラスへ
                    viewModel.LoadOptionData(false, true);
                    viewModel.CadListItems = null;
                }
                catch (Exception ex)
                {
                    exitcode = 999; //TranslationOption Failed
                    window.Close();
                    MessageBox.Show(ex.Message);
                }
            };

            try
            {
                //UIレスモード（ComponentInstallerで使用）の時は画面表示せずに以下の処理をする
                if (Option.UILessMode)
                {
                    //画面表示処理
                    viewModel.LoadOptionData(false, true);
                    // The same two loading steps as in ContentRendered, but exceptions here fall
                    // to the outer catch, which reports 999.
                    viewModel.CadListItems = null;
                }
                else
                {
                    //翻訳オプション画面表示
                    window.ShowDialog();
                }

                //UIレスモードまたはOKボタンが押された場合
                if (Option.UILessMode || viewModel.IsOk)
                {
                    //コンポーネントインストーラはUIを表示しないので翻訳オプションと変換情報を組み立てて、設定ファイルに書き込み。
                    var outputAsfalisParameterPath = Option.OutputAsfalisParameterPath;    //オプションの保存先
                    // The option file is written only when a path is given and its parent
                    // directory already exists; otherwise saving is skipped without notice.
                    if (!string.IsNullOrEmpty(outputAsfalisParameterPath) && System.IO.Directory.GetParent(outputAsfalisParameterPath).Exists) //保存の場合
                    {
                        viewModel.SaveOptionFile(outputAsfalisParameterPath); //翻訳パラメータを設定ファイルのある場所へ保存。
                    }

                    //変換情報ファイルの作成
                    viewModel.SaveTranslationConfigurationFile(Option.FromCadId, Option.ToCadId);

                    //コンポーネントインストーラ用変換情報ファイルの変換 
                    var inputFilePath = Option.InputFilePath ?? "";
                    // Missing paths become empty strings, so the checks below and the UI-less save
                    // see "" rather than null.
                    var outputFilePath = Option.OutputFilePath ?? "";
                    var inputFileCadId = Option.InputFileCadId;
                    var outputFileCadId = Option.OutputFileCadId;
                    // These checks run after the option and translation configuration files are
                    // already written, so exit codes 2 and 3 leave those files in place.
                    if (!string.IsNullOrEmpty(inputFilePath) && string.IsNullOrEmpty(inputFileCadId))
                    {
                        exitcode = 2; //Illegal parameter
                        Logger.Error("/InputFileCadId must be specified");
                        return;
                    }
                    // An output path likewise needs its CAD id, e.g. an output file path given
                    // without /OutputFileCadId ends with exit code 3.
                    if (!string.IsNullOrEmpty(outputFilePath) && string.IsNullOrEmpty(outputFileCadId))
                    {
                        exitcode = 3; //Illegal parameter
                        Logger.Error("/OutputFileCadId must be specified");
                        return;
                    }
                    //UIレスモード用の変換情報ファイルの作成
                    viewModel.SaveTranslationConfigurationFileForUILessMode(inputFilePath, outputFilePath, Option.FromCadId, Option.ToCadId);
                }
                else if (exitcode == 0) //表示時のエラー（999）はそのまま
                {
                    //キャンセルされた場合の専用終了コード
                    exitcode = 9; //User canceled
                }
            }
            //翻訳オプションの表示で致命的なエラーが発生した
            catch (System.Exception ex)
            {
                // Any failure during loading, showing or saving ends here with a message box and
                // 999, even in UI-less mode.
                MessageBox.Show(ex.Message);
                exitcode = 999; //TranslationOption Failed
            }
        }
    }
}
