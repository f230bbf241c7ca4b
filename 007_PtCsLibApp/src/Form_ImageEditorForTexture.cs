/*
 * Shows the color-texture images listed in a texture image info file as 64x64 thumbnails and lets
 * the user open them in a viewer or editor, choose whether the simple and detail images are used,
 * and rotate or flip them. The constructor reads settings from the PtCsLib ini, builds one
 * ImageInfo per Image_N section and queues the images for a thumbnail rebuild. A 10 ms UI timer
 * then starts at most one rotation or thumbnail worker at a time; pending file rotations go first,
 * then queued thumbnail rebuilds. Rotate and flip commands change the thumbnail and the recorded
 * target state at once; the files catch up later, either through the timer or just before an
 * external application starts. UpdateThumbnailBaseLockObject guards ThumbnailBase and the rotation
 * state that the UI thread shares with the thumbnail worker. Closing with OK turns each file back
 * by its recorded actual rotation and flip, then writes the use flags to the info file.
 */
using Jp.Co.Elysium.InfiPoints.PtCsLib.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;

namespace Jp.Co.Elysium.InfiPoints.PtCsLib
{
	/// <summary>
	/// ListView items find their ImageInfoList entries by index through ImageInfoListIndex tags.
	/// For that reason the list is filled once in the constructor and not reordered afterwards.
	/// UpdateThumbnailList, the set of images awaiting a thumbnail rebuild, is touched from the UI
	/// thread: timer ticks, menu handlers, and file-watcher events marshalled through
	/// SynchronizingObject.
	/// </summary>
	public class Form_ImageEditorForTexture : Form
	{
		#region 定数

		/// <summary>
		/// サムネイルの幅
		/// </summary>
		private const int ThumbnailWidth = 64;

		/// <summary>
		/// サムネイルの高さ
		/// </summary>
		private const int ThumbnailHeight = 64;

		/// <summary>
		/// ImageEditor.iniのセクション・キー定義
		/// </summary>
		private static class ConfigKey
		{
			/// <summary>
			/// These are the keys of the TextureImageEdit section of the PtCsLib ini: the info file
			/// path, the image and backup folders, and the viewer and editor command lines.
			/// LoadConfig reads them, and OpenSettingForm writes the four command-line keys back.
			/// </summary>
			public const string TextureImageEditSection = "TextureImageEdit";
			public const string ImageInfoFilePathKey = "ImageInfoFilePath";
			public const string ImageFolderKey = "ImageFolder";
			public const string OrgImageFolderKey = "OrgImageFolder";
			public const string ViewAppPathKey = "ViewAppPath";
			public const string ViewAppArgsKey = "ViewAppArgs";
			public const string EditAppPathKey = "EditAppPath";
			public const string EditAppArgsKey = "EditAppArgs";

			/// <summary>
			/// This section and key of the texture image info file give how many Image_N sections
			/// to read. The constructor reads N here and loads ids 0 to N-1.
			/// </summary>
			public const string ImageInfoSection = "ImageInfo";
			public const string TextureNumKey = "TextureNum";

			/// <summary>
			/// This is the prefix of each per-image section; for example, id 3 gives section
			/// Image_3. ImageInfo reads the path keys from it, and the use flags are written to it
			/// on OK.
			/// </summary>
			public const string ImageSectionBase = "Image_";
			public const string SimpleImagePathKey = "SimpleImagePath";
			public const string DetailImagePathKey = "DetailImagePath";
			public const string UseSimpleImageKey = "UseSimpleImage";
			public const string UseDetailImageKey = "UseDetailImage";

			/// <summary>
			/// Read from the TextureImageEdit section; a nonzero value shows the rotate and flip
			/// toolbar button and the context menu entries.
			/// </summary>
			public const string EnableRotateMenu = "EnableRotateMenu";
		}

		#endregion 定数

		#region 定義

		/// <summary>
		/// 通常／詳細カラーテクスチャ画像を示す
		/// </summary>
		private enum TargetImageType
		{
			SimpleTextureImage,     // 通常カラーテクスチャ画像
			DetailTextureImage,     // 詳細カラーテクスチャ画像
		}

		/// <summary>
		/// 使用カラーテクスチャ画像状態を示す
		/// </summary>
		private enum ImageEditType
		{
			/// <summary>
			/// GetSelectImageCurrentEditType also returns this when an item uses neither image, and
			/// StartTextureImageEdit does nothing for this value.
			/// </summary>
			Undeterminable,         // 複数項目選択時に混在した場合など
			SimpleImageOnly,        // 通常カラーテクスチャ画像のみ使用
			SimpleAndDetailImage,   // 通常・詳細カラーテクスチャ画像の両方を使用
			DetailImageOnly,        // 詳細カラーテクスチャ画像のみ使用
		}

		/// <summary>
		/// UpdateThumbnailスレッドの処理結果を示す
		/// </summary>
		private enum UpdateThumbnailStatus
		{
			/// <summary>
			/// The thumbnail worker writes this result, and the timer tick reads it only after that
			/// thread has stopped.
			/// </summary>
			Success,                            // 成功
			Error_NotFoundUpdateThumbnail,      // 更新対象が見つからない
			Error_FailedToCreateThumbnail,      // サムネイル作成に失敗
		}

		/// <summary>
		/// 画像情報
		/// </summary>
		private class ImageInfo
		{
			/// <summary>
			/// 画像ID
			/// </summary>
			public int ImageID { get; private set; }

			/// <summary>
			/// 画像名
			/// </summary>
			public string ImageName { get; private set; }

			/// <summary>
			/// 通常カラーテクスチャ画像ファイルパス
			/// </summary>
			public string SimpleImageFilePath { get; private set; }

			/// <summary>
			/// 詳細カラーテクスチャ画像ファイルパス
			/// </summary>
			public string DetailImageFilePath { get; private set; }

			/// <summary>
			/// 通常カラーテクスチャを使用するか
			/// </summary>
			public bool UseSimpleImage { get; set; }

			/// <summary>
			/// 詳細カラーテクスチャを使用するか
			/// </summary>
			public bool UseDetailImage { get; set; }

			/// <summary>
			/// 回転角度（指定されている回転角度を0～359で保持
			/// </summary>
			public int RotateAngle { get; private set; }

			/// <summary>
			/// 反転状態（指定されている反転状態
			/// </summary>
			public bool FlipState { get; private set; }

			/// <summary>
			/// 実画像の回転角度
			/// </summary>
			public int ActualImageRotateAngle { get; set; }

			/// <summary>
			/// 実画像の反転状態
			/// </summary>
			public bool ActualImageFlipState { get; set; }

			/// <summary>
			/// サムネイル画像ベース
			/// </summary>
			public Image ThumbnailBase { get; set; }

			/// <summary>
			/// ImageListのインデックス
			/// </summary>
			public int ImageListThumbnailIndex { get; set; }

			/// <summary>
			/// テクスチャー画像情報ファイルのファイルパス、画像IDを指定して読み込む
			/// </summary>
			/// <param name="textureImageInfoFilePath">テクスチャー画像情報ファイルパス名</param>
			/// <param name="imageID">画像ID</param>
			/// <param name="imageDirectory">テクスチャ画像を格納するフォルダ</param>
			public ImageInfo(string textureImageInfoFilePath, int imageID, string imageDirectory)
			{
				// 回転・反転状態を初期化する
				InitializeRotateState();

				// Builds the per-image section name; for example, id 0 gives Image_0.
				var section = ConfigKey.ImageSectionBase + imageID.ToString();

				var simpleImageName = "";
				// The values read here are joined to imageDirectory below, so they are treated as
				// names relative to the image folder.
				EsLib.ReadConfig(section, ConfigKey.SimpleImagePathKey, ref simpleImageName, textureImageInfoFilePath);

				var detailImageName = "";
				EsLib.ReadConfig(section, ConfigKey.DetailImagePathKey, ref detailImageName, textureImageInfoFilePath);

				ImageID = imageID;
				SimpleImageFilePath = imageDirectory + Path.DirectorySeparatorChar + simpleImageName;
				DetailImageFilePath = imageDirectory + Path.DirectorySeparatorChar + detailImageName;

				// The list label is the simple image's file name, which is also what the
				// file-watcher handlers match against.
				ImageName = Path.GetFileName(SimpleImageFilePath);

				// The use flags start from which files exist on disk, not from the
				// UseSimpleImage/UseDetailImage keys that the OK path writes.
				UseSimpleImage = File.Exists(SimpleImageFilePath);
				UseDetailImage = File.Exists(DetailImageFilePath);

				// -1 marks an image that has no ImageList slot yet; the constructor sets the real
				// slot after adding its placeholder thumbnail.
				ThumbnailBase = null;
				ImageListThumbnailIndex = -1;
			}

			/// <summary>
			/// 操作中の実画像の反転、回転操作を初期化する
			/// </summary>
			public void InitializeRotateState()
			{
				// Resets both the target state (RotateAngle, FlipState) and the actual file state.
				// Afterwards NeedRotateFlipActualImage is false, and the file on disk is taken as
				// the unturned reference.
				RotateAngle = 0;
				FlipState = false;

				ActualImageRotateAngle = 0;
				ActualImageFlipState = false;
			}

			/// <summary>
			/// 反転操作状態を更新する
			/// </summary>
			public void Flip()
			{
				// Only the target state changes; the file is brought to it later by a worker or by
				// ExecuteRotateFlipForSelectedImage.
				FlipState = !FlipState;
			}

			/// <summary>
			/// 操作中の実画像の回転操作状態を更新する
			/// </summary>
			/// <param name="angle">回転角度</param>
			public void SetRotateAngle(int angle)
			{
				// 反転した画像の右回転は、反転前の画像では左回転にあたる
				RotateAngle += FlipState ? 360 - angle : angle;
				// Keeps the angle within 0..359. Example: with RotateAngle 90 and FlipState true,
				// a 90 degree right turn adds 360-90=270, giving 360 % 360 = 0.
				RotateAngle %= 360;
			}

			/// <summary>
			/// 実画像に対し回転、反転操作が必要か
			/// </summary>
			public bool NeedRotateFlipActualImage()
			{
				// Returns true when the file on disk lags behind the target state in either angle
				// or flip. The timer tick and ExecuteRotateFlipForSelectedImage use it to pick
				// files that still need rewriting.
				if (RotateAngle != ActualImageRotateAngle)
				{
					return true;
				}
				else if (FlipState != ActualImageFlipState)
				{
					return true;
				}

				return false;
			}

			/// <summary>
			/// 操作状態から実画像に必要な回転・反転操作種類を取得する
			/// </summary>
			/// <param name="afterRotateActualImageAngle">回転操作後の状態</param>
			/// <param name="afterFlipActualImageState">反転操作後の状態</param>
			/// <returns>回転・反転操作種類</returns>
			public RotateFlipType GetActualImageNeedRotateFlipType(out int afterRotateActualImageAngle, out bool afterFlipActualImageState)
			{
				// The out values are just the target state. Callers copy them into the actual
				// state only after the file has been rewritten successfully.
				afterRotateActualImageAngle = RotateAngle;
				afterFlipActualImageState = FlipState;

				// 実画像が反転済みなら、その回転は反転前の画像では逆向き
				int rotateValue = ActualImageFlipState ? ActualImageRotateAngle - afterRotateActualImageAngle : afterRotateActualImageAngle - ActualImageRotateAngle;
				// Brings a negative difference into 0..359. Example: actual 90 flipped and target
				// 180 flipped give 90-180 = -90, which becomes 270.
				if (rotateValue < 0)
				{
					rotateValue += 360;
				}

				// A flip is needed when the target and actual flip states differ.
				bool needsFlip = !(afterFlipActualImageState == ActualImageFlipState);

				int type = 0;
				if (rotateValue > 0)
				{
					// rotateValue is a multiple of 90 here, because SetRotateAngle is only given
					// (value % 4) * 90 and turns it into either that angle or 360 minus it.
					type = (rotateValue / 90);     // Rotate0=0, Rotate90=1, Rotate180=2, Rotate270=3
				}

				if (needsFlip)
				{
					// Adding 4 selects the flip-X variant of the same rotation. Example: actual 0
					// unflipped and target 90 flipped give 1 + 4 = 5, which is Rotate90FlipX.
					type += (int)RotateFlipType.RotateNoneFlipX;      // FlipNone=0, FlipX=4
				}

				// The cast relies on RotateFlipType's 0..7 numbering: the quarter-turn count in
				// 0..3, plus 4 for a horizontal flip.
				return (RotateFlipType)type;
			}
		}

		/// <summary>
		/// ItemのTagをImagesInfoのListの添え字として扱うためにする
		/// </summary>
		private class ImageInfoListIndex
		{
			/// <summary>
			/// ImagesInfoのListの添え字
			/// </summary>
			public int Index { get; set; }

			/// <summary>
			/// コンストラクタ
			/// </summary>
			/// <param name="index">ImagesInfoのListの添え字</param>
			public ImageInfoListIndex(int index)
			{
				Index = index;
			}
		}

		/// <summary>
		/// 一時的にカーソル形状を変更するクラス（終了時に戻す）
		/// </summary>
		private class TemporaryCursorChanger : IDisposable
		{
			/// <summary>
			/// This is the cursor in effect when the changer was created. Dispose puts it back, so
			/// a using block restores it even when the block throws.
			/// </summary>
			private Cursor PreCursor;

			public TemporaryCursorChanger(Cursor changeCursor)
			{
				PreCursor = Cursor.Current;
				Cursor.Current = changeCursor;
			}

			public void Dispose()
			{
				Cursor.Current = PreCursor;
			}
		}

		#endregion 定義

		#region プロパティ

		/// <summary>
		/// カラーテクスチャ画像が格納されているフォルダパス
		/// </summary>
		private string ImageDirectory { get; set; }

		/// <summary>
		/// 元画像バックアップ用フォルダパス
		/// </summary>
		private string ImageOrgDirectory { get; set; }

		/// <summary>
		/// テクスチャ画像情報ファイルのパス
		/// </summary>
		private string ImageInfoFile { get; set; }

		/// <summary>
		/// 表示アプリケーションのパス（無指定ならデフォルト起動）
		/// </summary>
		private string ImageViewApplicationPath { get; set; }

		/// <summary>
		/// 表示アプリケーションの引数
		/// </summary>
		private string ImageViewApplicationArgs { get; set; }

		/// <summary>
		/// 編集アプリケーションのパス
		/// </summary>
		private string ImageEditApplicationPath { get; set; }

		/// <summary>
		/// 編集アプリケーションの引数
		/// </summary>
		private string ImageEditApplicationArgs { get; set; }

		/// <summary>
		/// リストカラー画像に対する回転・反転メニューの表示
		/// </summary>
		private bool EnableImageRotateMenu { get; set; }

		/// <summary>
		/// サムネイルを更新する画像のリスト
		/// </summary>
		private HashSet<ImageInfo> UpdateThumbnailList { get; set; }

		/// <summary>
		/// 『OK』ボタンを押したかどうかのフラグ
		/// </summary>
		private bool ExitOK { get; set; }

		#endregion プロパティ

		#region フィールド

		/// <summary>
		/// テクスチャ画像情報のリスト
		/// </summary>
		private List<ImageInfo> ImageInfoList;

		/// <summary>
		/// InfiPointsの監視スレッド
		/// </summary>
		private Thread IPActivateWatchThread;

		/// <summary>
		/// 監視スレッドの実行継続フラグ
		/// </summary>
		private bool RunThread;

		/// <summary>
		/// RotateFlipImageスレッドのエラー出力メッセージ
		/// </summary>
		private string RotateFlipImageThreadFuncErrorMessage = "";

		/// <summary>
		/// UpdateThumbnailスレッドの結果
		/// </summary>
		private UpdateThumbnailStatus UpdateThumbnailBaseResult = UpdateThumbnailStatus.Error_FailedToCreateThumbnail;

		/// <summary>
		/// UpdateThumbnailBase実行排他ロック用オブジェクト
		/// </summary>
		private Object UpdateThumbnailBaseLockObject = new Object();

		#endregion フィールド

		#region イベント

		/// <summary>
		/// Order matters here. A failed LoadConfig ends the process with exit code -1000 before
		/// anything else runs. The ImageList size is set before thumbnails are added. The watcher
		/// and timer start only after ImageInfoList is complete, because their handlers read it.
		/// </summary>
		public Form_ImageEditorForTexture()
		{
			// プロパティ初期化
			ImageEditApplicationPath = "";
			// ImageViewApplicationPath and the argument properties stay null unless LoadConfig
			// reads their keys. ExecuteApplication treats a null or empty path as having no
			// application set.
			EnableImageRotateMenu = false;
			UpdateThumbnailList = new HashSet<ImageInfo>();
			ExitOK = false;

			// フォームのコンポーネントを初期化します。
			InitializeComponent();

			// INIファイルのロード
			if (LoadConfig() == false)
			{
				// ロードに失敗したときは、Iniファイルチェックエラーで終了
				Environment.Exit(-1000);
			}

			// 言語対応.
			this.Text = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "Title");
			button_OK.Text = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "OkBtn");
			button_Cancel.Text = EsLib.LoadString("Standard", "Dialog", "Cancel");

			toolStripButton_LaunchViewer.Text = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ToolbarMenuViewer");
			toolStripButton_LaunchViewer.ToolTipText = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ToolbarMenuViewerTooltip");
			toolStripMenuItem_Viewer_Simple.Text = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ToolbarMenuViewerSimple");
			toolStripMenuItem_Viewer_Detail.Text = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ToolbarMenuViewerDetail");

			toolStripButton_LaunchEditor.Text = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ToolbarMenuEdit");
			toolStripButton_LaunchEditor.ToolTipText = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ToolbarMenuEditTooltip");
			toolStripMenuItem_Editor_Simple.Text = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ToolbarMenuEditSimple");
			toolStripMenuItem_Editor_Simple.ToolTipText = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ToolbarMenuEditSimpleTooltip");
			toolStripMenuItem_Editor_SimpleAndDetail.Text = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ToolbarMenuEditSimpleAndDetail");
			toolStripMenuItem_Editor_SimpleAndDetail.ToolTipText = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ToolbarMenuEditSimpleAndDetailTooltip");
			toolStripMenuItem_Editor_Detail.Text = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ToolbarMenuEditDetail");
			toolStripMenuItem_Editor_Detail.ToolTipText = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ToolbarMenuEditDetailTooltip");

			toolStripDropDownButton_Rotate.Text = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ToolbarMenuRotate");
			toolStripMenuItem_RotateRight90.Text = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ToolbarMenuRotateRight90");
			toolStripMenuItem_RotateRight90.ToolTipText = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ToolbarMenuRotateRight90Tooltip");
			toolStripMenuItem_FlipHorizontal.Text = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ToolbarMenuFlipHorizontal");
			toolStripMenuItem_FlipHorizontal.ToolTipText = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ToolbarMenuFlipHorizontalTooltip");
			toolStripMenuItem_FlipVertical.Text = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ToolbarMenuFlipVertical");
			toolStripMenuItem_FlipVertical.ToolTipText = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ToolbarMenuFlipVerticalTooltip");

			toolStripButton_Setting.Text = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ToolbarMenuSetting");

			// TextureImage情報の読み込み
			imageList_TextureImage.ImageSize = new Size(ThumbnailWidth, ThumbnailHeight);
			listView_TextureImage.LargeImageList = imageList_TextureImage;

			ImageInfoList = new List<ImageInfo>();

			int totalImageCount = 0;
			// TextureNum gives the image count; ids run from 0 to TextureNum-1, so an image's
			// ImageInfoList index equals its id.
			EsLib.ReadConfig(ConfigKey.ImageInfoSection, ConfigKey.TextureNumKey, ref totalImageCount, ImageInfoFile);
			for (int i = 0; i < totalImageCount; i++)
			{
				ImageInfoList.Add(new ImageInfo(ImageInfoFile, i, ImageDirectory));
			}
			foreach (var imageInfo in ImageInfoList)
			{
				// Each image first gets a plain white placeholder thumbnail. A failure is logged
				// and skipped so that one bad entry does not stop the dialog. That image keeps
				// ImageListThumbnailIndex -1, so its list item shows no picture.
				try
				{
					// サムネイルを作成
					Bitmap thumbnailBaseBmp = new Bitmap(ThumbnailWidth, ThumbnailHeight);
					using (var g = Graphics.FromImage(thumbnailBaseBmp))
					{
						g.FillRectangle(Brushes.White, 0, 0, ThumbnailWidth, ThumbnailHeight);   // 背景を白にする
					}
					// ThumbnailBase keeps the bare bitmap, while the ImageList gets a separate
					// copy from AddOverlayIcon. Later swaps can then dispose either one without
					// affecting the other.
					imageInfo.ThumbnailBase = thumbnailBaseBmp;

					// オーバーレイアイコンを重ねて結果を保持し、ImageListに登録
					Image thumbnailBmp = AddOverlayIcon(thumbnailBaseBmp, imageInfo);
					imageList_TextureImage.Images.Add(thumbnailBmp);
					// Slots are taken in add order, so after a skipped image the slot number and
					// the list index differ; the stored index keeps them linked.
					imageInfo.ImageListThumbnailIndex = imageList_TextureImage.Images.Count - 1;

					// フォームロード時に再作成（回転・反転画像が残っている場合にサムネイルに反映するため）
					UpdateThumbnailList.Add(imageInfo);
				}
				// アイコンは最低限の情報なので、エラーになっても続行する
				catch (Exception e)
				{
					Program.Logger.TraceEvent(TraceEventType.Warning, 0, e.ToString());
					Program.Logger.Flush();
				}
			}

			// ListViewにイメージ情報を登録
			UpdateTextureImageListViewItem();

			// ファイルウォッチャー開始
			if (!string.IsNullOrEmpty(ImageDirectory))
			{
				// Watches the whole image folder, subfolders included; an empty Filter watches
				// every file. The Changed and Created handlers then match event names against the
				// simple image file names.
				ImageFileWatcher.Path = ImageDirectory;
				ImageFileWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.LastAccess;
				ImageFileWatcher.Filter = "";
				ImageFileWatcher.IncludeSubdirectories = true;
				ImageFileWatcher.EnableRaisingEvents = true;
			}

			// The timer drives the background rotation and thumbnail work queued above, at the 10
			// ms interval set in InitializeComponent.
			timer_UpdateEvent.Enabled = true;

			// InfiPointsの監視スレッドを起動する
			RunThread = true;
			// The activation watcher polls the named event Program.IPActiveEventHandleName and
			// stops when Dispose clears RunThread.
			IPActivateWatchThread = new Thread(new ThreadStart(InfiPointsActivateWatchThread));
			IPActivateWatchThread.Start();

			// Nothing is selected yet, so selection-dependent commands start disabled; the rotate
			// menu is shown or hidden according to EnableImageRotateMenu.
			UpdateWindowState();
		}

		/// <summary>
		/// Rebuilds every ListView item from ImageInfoList. Each Tag holds the list index, which is
		/// how the handlers map a selected item back to its ImageInfo.
		/// </summary>
		private void UpdateTextureImageListViewItem()
		{
			// ListViewにテクスチャ画像情報を登録
			listView_TextureImage.Items.Clear();
			for (int i = 0; i < ImageInfoList.Count; i++)
			{
				var imageInfo = ImageInfoList[i];
				// An ImageListThumbnailIndex of -1 gives an item without a picture.
				var item = new ListViewItem(imageInfo.ImageName, imageInfo.ImageListThumbnailIndex);
				item.Tag = new ImageInfoListIndex(i);
				listView_TextureImage.Items.Add(item);
			}

			UpdateWindowState();
		}

		/// <summary>
		/// InfiPointsの監視メソッド
		/// </summary>
		private void InfiPointsActivateWatchThread()
		{
			try
			{
				// OpenExisting throws WaitHandleCannotBeOpenedException when the named event does
				// not exist. That case is logged as a warning and the thread ends, so the form
				// gets no outside activation.
				using (var waitHandle = EventWaitHandle.OpenExisting(Program.IPActiveEventHandleName))
				{
					while (RunThread)
					{
						// Waiting 100 ms per pass lets the loop notice RunThread going false
						// within about that time; Dispose relies on this when it joins this
						// thread.
						if (waitHandle.WaitOne(100))
						{
							// FormActivateThread calls Invoke, which blocks until the UI thread
							// runs it, so activation is handed to a new thread. This loop then
							// never waits on the UI thread, while Dispose joins this loop from
							// that UI thread.
							var thread = new Thread(new ThreadStart(FormActivateThread));
							thread.Start();

							// Clears the signal so the next pass waits for a new Set instead of
							// activating the form again.
							waitHandle.Reset();
						}
					}
				}
			}
			catch (WaitHandleCannotBeOpenedException handleNotFoundExce)
			{
				Program.Logger.TraceEvent(TraceEventType.Warning, 0, handleNotFoundExce.ToString());
				Program.Logger.Flush();
			}
			catch (Exception exce)
			{
				Program.Logger.TraceEvent(TraceEventType.Error, 0, exce.ToString());
				Program.Logger.Flush();
				// Other errors are logged, then rethrown on this worker thread.
				throw;
			}
		}

		private void FormActivateThread()
		{
			// First called on a worker thread, it re-enters itself on the UI thread through
			// Invoke. Errors from Invoke, such as one on an already closed form, are swallowed.
			if (this.InvokeRequired)
			{
				try
				{
					this.Invoke(new MethodInvoker(FormActivateThread));
				}
				catch
				{
				}
			}
			else
			{
				// While this flag is set, Form_ImageEditor_Activated does not signal the other
				// event, so an activation requested from outside is not echoed back.
				ActivateFromInfiPoints = true;
				Activate();

				if (WindowState == FormWindowState.Minimized)
				{
					WindowState = FormWindowState.Normal;
				}
				// Setting TopMost on and straight off raises the window above others without
				// leaving it pinned on top.
				TopMost = true;
				TopMost = false;

				ActivateFromInfiPoints = false;
			}
		}

		/// <summary>
		/// INI情報ロード
		/// </summary>
		/// <returns></returns>
		private bool LoadConfig()
		{

			// The three required values are cleared here and assigned together below, after all
			// keys have been read.
			ImageDirectory = "";
			ImageOrgDirectory = "";
			ImageInfoFile = "";

			string imageInfoFilePath = "";
			// Every setting comes from the TextureImageEdit section of the ini at
			// Program.PtCsLibIniPath.
			EsLib.ReadConfig(ConfigKey.TextureImageEditSection, ConfigKey.ImageInfoFilePathKey, ref imageInfoFilePath, Program.PtCsLibIniPath);
			string imageFolder = "";
			EsLib.ReadConfig(ConfigKey.TextureImageEditSection, ConfigKey.ImageFolderKey, ref imageFolder, Program.PtCsLibIniPath);
			string imageOrgFolder = "";
			EsLib.ReadConfig(ConfigKey.TextureImageEditSection, ConfigKey.OrgImageFolderKey, ref imageOrgFolder, Program.PtCsLibIniPath);
			string viewAppPath = "";
			// The viewer and editor paths and arguments are assigned only when ReadConfig returns
			// true; otherwise the property keeps its earlier value.
			if (EsLib.ReadConfig(ConfigKey.TextureImageEditSection, ConfigKey.ViewAppPathKey, ref viewAppPath, Program.PtCsLibIniPath))
			{
				ImageViewApplicationPath = viewAppPath;
			}
			var viewAppArgs = "";
			if (EsLib.ReadConfig(ConfigKey.TextureImageEditSection, ConfigKey.ViewAppArgsKey, ref viewAppArgs, Program.PtCsLibIniPath))
			{
				ImageViewApplicationArgs = viewAppArgs;
			}
			string editAppPath = "";
			if (EsLib.ReadConfig(ConfigKey.TextureImageEditSection, ConfigKey.EditAppPathKey, ref editAppPath, Program.PtCsLibIniPath))
			{
				ImageEditApplicationPath = editAppPath;
			}
			var editAppArgs = "";
			if (EsLib.ReadConfig(ConfigKey.TextureImageEditSection, ConfigKey.EditAppArgsKey, ref editAppArgs, Program.PtCsLibIniPath))
			{
				ImageEditApplicationArgs = editAppArgs;
			}

			var enableRotateMenu = 0;
			if (EsLib.ReadConfig(ConfigKey.TextureImageEditSection, ConfigKey.EnableRotateMenu, ref enableRotateMenu, Program.PtCsLibIniPath))
			{
				// Any nonzero integer turns the rotate menus on, and 0 turns them off. When
				// ReadConfig returns false, the constructor's false stays.
				EnableImageRotateMenu = (enableRotateMenu != 0);
			}

			ImageDirectory = imageFolder;
			ImageOrgDirectory = imageOrgFolder;
			ImageInfoFile = imageInfoFilePath;

			// The image folder and the info file are required. The backup folder is not checked
			// here; only UndoSelectedImage uses it.
			if (string.IsNullOrEmpty(ImageDirectory) || string.IsNullOrEmpty(ImageInfoFile))
			{
				return false;
			}

			return true;
		}
		#endregion イベント

		#region サムネイル作成処理

		/// <summary>
		/// サムネイルを作成する（基板画像のみ）
		/// </summary>
		/// <param name="imageInfo">作成対象テクスチャ画像の情報</param>
		/// <param name="width">サムネイル画像の幅</param>
		/// <param name="height">サムネイル画像の高さ</param>
		/// <returns>サムネイル画像</returns>
		private Image CreateThumbnail(ImageInfo imageInfo, int width, int height)
		{
			// The list thumbnail is drawn from the simple image alone; the detail image is not
			// drawn.
			var baseImagePath = imageInfo.SimpleImageFilePath;

			Bitmap result = new Bitmap(width, height);
			try
			{
				using (var g = Graphics.FromImage(result))
				{
					g.FillRectangle(Brushes.White, 0, 0, width, height);   // 背景を白にする
					// Image.FromFile throws for a missing or unreadable file. The catch below
					// disposes the half-made bitmap and rethrows, so UpdateThumbnailBase reports
					// the failure.
					using (var baseImage = Image.FromFile(baseImagePath))
					{
						int picWidth = result.Width;
						int picHeight = result.Height;
						// Clamping to the source size means images smaller than the thumbnail are
						// drawn at their own size rather than enlarged.
						if (picWidth > baseImage.Width)
						{
							picWidth = baseImage.Width;
						}
						if (picHeight > baseImage.Height)
						{
							picHeight = baseImage.Height;
						}

						// Fits the image in the box and keeps its aspect ratio: the height limits
						// when the box is relatively wider than the image, otherwise the width.
						// Examples in 64x64: 200x100 is drawn as 64x32 at (0,16), 100x200 as 32x64
						// at (16,0), and 30x20 stays 30x20 at (17,22).
						if ((double)width / (float)height > (double)baseImage.Width / (float)baseImage.Height)
						{
							picWidth = (int)(baseImage.Width * ((double)picHeight / (float)baseImage.Height));
						}
						else
						{
							picHeight = (int)(baseImage.Height * ((double)picWidth / (float)baseImage.Width));
						}

						g.DrawImage(baseImage, (width - picWidth) / 2, (height - picHeight) / 2, picWidth, picHeight);
					}
				}
			}
			catch
			{
				// 読めない画像のサムネイルは破棄する
				result.Dispose();
				throw;
			}

			return result;
		}

		/// <summary>
		/// オーバーレイのアイコンを重ねて返す
		/// </summary>
		/// <param name="baseImage">基となる画像</param>
		/// <param name="imageInfo">対象のテクスチャ画像情報</param>
		/// <returns>オーバーレイアイコン付き画像</returns>
		private Image AddOverlayIcon(Image baseImage, ImageInfo imageInfo)
		{
			// Returns a new bitmap of the same size with baseImage drawn on it. The ImageList
			// entry therefore does not share the bitmap held in ThumbnailBase, which the thumbnail
			// worker disposes when it swaps in a new one.
			var resultImage = new Bitmap(baseImage.Width, baseImage.Height);
			using (var g = Graphics.FromImage(resultImage))
			{
				g.DrawImage(baseImage, 0, 0);
			}

			return resultImage;
		}

		/// <summary>
		/// リストのサムネイルを作成する
		/// </summary>
		/// <param name="updateImageInfo">更新対象</param>
		/// <returns>執行結果</returns>
		private UpdateThumbnailStatus UpdateThumbnailBase(ImageInfo updateImageInfo)
		{
			// Imageを勝手に破棄して例外吐くので取り扱いを慎重に
			try
			{
				// Runs on the thumbnail worker thread. The slow file read happens outside the
				// lock; only the swap of ThumbnailBase and the turn below hold
				// UpdateThumbnailBaseLockObject. RotateFlipSelectImage takes the same lock on the
				// UI thread before it turns ThumbnailBase.
				var newThumbnailBase = CreateThumbnail(updateImageInfo, ThumbnailWidth, ThumbnailHeight);
				lock (UpdateThumbnailBaseLockObject)
				{
					if (updateImageInfo.ThumbnailBase != null)
					{
						// The previous base is disposed here, so any other code using
						// ThumbnailBase must hold the same lock.
						updateImageInfo.ThumbnailBase.Dispose();
						updateImageInfo.ThumbnailBase = null;
					}

					updateImageInfo.ThumbnailBase = newThumbnailBase;

					// The new thumbnail is drawn from the file as it is on disk, so it is turned
					// by the difference the file still lacks, matching the target state. Example:
					// target 90 with the file still at 0 gives Rotate90FlipNone on the thumbnail.
					if (updateImageInfo.NeedRotateFlipActualImage())
					{
						int afterRotateActualImageAngle;
						bool afterFlipActualImageState;
						var rotateFlipType = updateImageInfo.GetActualImageNeedRotateFlipType(out afterRotateActualImageAngle, out afterFlipActualImageState);
						updateImageInfo.ThumbnailBase.RotateFlip(rotateFlipType);
					}
				}
			}
			catch (Exception e)
			{
				Program.Logger.TraceEvent(TraceEventType.Warning, 0, e.ToString());
				Program.Logger.Flush();
				// Any failure, including an unreadable file from CreateThumbnail, is logged and
				// reported as Error_FailedToCreateThumbnail, and the timer then drops the image
				// from the queue.
				return UpdateThumbnailStatus.Error_FailedToCreateThumbnail;
			}
			return UpdateThumbnailStatus.Success;
		}

		/// <summary>
		/// アイコンの貼り付け直し
		/// </summary>
		/// <param name="updateImageInfo">更新対象</param>
		/// <returns>執行結果</returns>
		private UpdateThumbnailStatus UpdateThumbnailOverlayIcon(ImageInfo updateImageInfo)
		{
			Image resultThumbnail = null;
			try
			{
				// With no base thumbnail there is nothing to copy, so the ImageList slot is left
				// unchanged.
				if (updateImageInfo.ThumbnailBase == null)
				{
					return UpdateThumbnailStatus.Error_FailedToCreateThumbnail;
				}

				resultThumbnail = AddOverlayIcon(updateImageInfo.ThumbnailBase, updateImageInfo);
			}
			catch (Exception e)
			{
				Program.Logger.TraceEvent(TraceEventType.Warning, 0, e.ToString());
				Program.Logger.Flush();
				return UpdateThumbnailStatus.Error_FailedToCreateThumbnail;
			}

			// リスト上のサムネイルを入れ替えて、古い画像を破棄する
			var disposeImage = imageList_TextureImage.Images[updateImageInfo.ImageListThumbnailIndex];
			// Swaps in the new copy, disposes the image read from the slot, and invalidates the
			// ListView so the new picture is drawn. It is called from the UI thread, by the timer
			// tick and by RotateFlipSelectImage.
			imageList_TextureImage.Images[updateImageInfo.ImageListThumbnailIndex] = resultThumbnail;
			disposeImage.Dispose();

			listView_TextureImage.Invalidate();

			return UpdateThumbnailStatus.Success;
		}
		#endregion サムネイル作成処理

		#region ウィンドウ操作

		/// <summary>
		/// リスト上の選択項目で保持している回転・反転操作を実画像に反映する
		/// </summary>
		private void ExecuteRotateFlipForSelectedImage()
		{
			if (listView_TextureImage.SelectedItems.Count < 1)
			{
				return;
			}

			// 処理に時間かかるから砂時計を
			using (var cursor = new TemporaryCursorChanger(Cursors.WaitCursor))
			{
				// 回転・反転スレッドが実行中なら終了を待つ
				if (RotateFlipImageThread != null)
				{
					// Waits for a background rotation so the file is not rewritten by two threads
					// at once and the actual state read below is current. The next timer tick
					// clears the finished thread.
					RotateFlipImageThread.Join();
				}

				foreach (ListViewItem item in listView_TextureImage.SelectedItems)
				{
					ImageInfo imageInfo = null;
					try
					{
						// Tag holds the ImageInfoList index set in UpdateTextureImageListViewItem;
						// a bad tag is logged and rethrown.
						ImageInfoListIndex imageInfoListIndex = (ImageInfoListIndex)item.Tag;
						imageInfo = ImageInfoList[imageInfoListIndex.Index];
					}
					catch (Exception e)
					{
						Program.Logger.TraceEvent(TraceEventType.Error, 0, e.ToString());
						Program.Logger.Flush();
						throw;
					}

					// Applies the difference between target and actual state to both files on the
					// UI thread, so an application started next sees the turned images.
					if (imageInfo.NeedRotateFlipActualImage())
					{
						int afterRotateActualImageAngle;
						bool afterFlipActualImageState;
						var rotateFlipType = imageInfo.GetActualImageNeedRotateFlipType(out afterRotateActualImageAngle, out afterFlipActualImageState);

						// 実画像を回転・反転する
						// 失敗した時は処理を中断する
						if (RotateFlipImage(rotateFlipType, imageInfo) == false)
						{
							// Stops at the first failure, where RotateFlipImage has already shown
							// its message; later selected items still lag and are picked up by the
							// timer.
							return;
						}
						// The actual state is updated only after the files were rewritten.
						imageInfo.ActualImageRotateAngle = afterRotateActualImageAngle;
						imageInfo.ActualImageFlipState = afterFlipActualImageState;
					}
				}
			}
		}

		/// <summary>
		/// アプリケーションの実行（「%F」で対象ファイルを全て列挙)
		/// </summary>
		/// <param name="appPath">アプリケーションのパス(無指定なら既定のアプリケーションを実行）</param>
		/// <param name="appArg">引数</param>
		/// <param name="targetSimpleImage">通常カラーテクスチャ画像を起動対象に使用する場合はtrue</param>
		/// <param name="targetDetailImage">詳細カラーテクスチャ画像を起動対象に使用する場合はtrue</param>
		private void ExecuteApplication(string appPath, string appArg, bool targetSimpleImage, bool targetDetailImage)
		{
			if (listView_TextureImage.SelectedItems.Count < 1)
			{
				return;
			}

			// アプリケーション未指定の場合
			if (string.IsNullOrEmpty(appPath))
			{
				// With no application set, each chosen file is passed to Process.Start on its own
				// path. A start failure shows an error and the loop goes on with the next file.
				foreach (ListViewItem item in listView_TextureImage.SelectedItems)
				{
					ImageInfo imageInfo = null;
					try
					{
						ImageInfoListIndex imageInfoListIndex = (ImageInfoListIndex)item.Tag;
						imageInfo = ImageInfoList[imageInfoListIndex.Index];

					}
					catch (Exception e)
					{
						Program.Logger.TraceEvent(TraceEventType.Error, 0, e.ToString());
						Program.Logger.Flush();
						throw;
					}

					// Pass 0 handles the simple image and pass 1 the detail image. A continue
					// inside the switch moves on to the next pass of the for loop when that image
					// is not wanted.
					for (int i = 0; i < 2; i++)
					{
						var currentImageFilePath = "";
						switch (i)
						{
							// 通常カラーテクスチャ画像
							case 0:
								{
									if (!targetSimpleImage)
									{
										continue;
									}
									currentImageFilePath = imageInfo.SimpleImageFilePath;
									break;
								}
							// 詳細カラーテクスチャ画像
							case 1:
								{
									if (!targetDetailImage)
									{
										continue;
									}
									currentImageFilePath = imageInfo.DetailImageFilePath;
									break;
								}
						}

						// Missing files are skipped without a message.
						if (File.Exists(currentImageFilePath))
						{
							try
							{
								// The returned Process, if any, is disposed at once, and the
								// dialog does not wait for the program.
								Process.Start(currentImageFilePath)?.Dispose();
							}
							catch
							{
								string err_msg = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ErrorCannotStartApplication");
								string capt = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ErrorCaption");
								MessageBox.Show(err_msg, capt, MessageBoxButtons.OK, MessageBoxIcon.Error);
							}
						}
					}
				}
			}
			// アプリケーションを指定している場合
			else
			{
				// With an application set, one process is started for all selected files together.
				var processStartInfo = new ProcessStartInfo();
				processStartInfo.FileName = appPath;

				var fileList = "";
				// ファイルリストを作成
				Action<string> fileAdd = (filePath) =>
				{
					if (File.Exists(filePath))
					{
						// Each existing file is quoted and followed by a space, and missing files
						// are left out. Example: two files give "D\a.png" "D\b.png" with a
						// trailing space.
						fileList += "\"" + filePath + "\" ";
					}
				};

				foreach (ListViewItem item in listView_TextureImage.SelectedItems)
				{
					ImageInfo imageInfo = null;
					try
					{
						ImageInfoListIndex imageInfoListIndex = (ImageInfoListIndex)item.Tag;
						imageInfo = ImageInfoList[imageInfoListIndex.Index];
					}
					catch (Exception e)
					{
						Program.Logger.TraceEvent(TraceEventType.Error, 0, e.ToString());
						Program.Logger.Flush();
						throw;
					}

					if (targetSimpleImage)
					{
						// 文字列リスト作成
						fileAdd(imageInfo.SimpleImageFilePath);
					}
					if (targetDetailImage)
					{
						// 文字列リスト作成
						fileAdd(imageInfo.DetailImageFilePath);
					}
				}

				// Arguments keeps its default unless appArg has text.
				if (!string.IsNullOrEmpty(appArg))
				{
					// 引数が指定されている場合
					processStartInfo.Arguments = appArg;
				}

				// A %F in the arguments is replaced by the file list; without it, the list is
				// appended after a space. Example: -open %F becomes -open followed by the quoted
				// paths, while plain -open becomes -open, a space, then the paths. An empty list
				// still starts the program.
				if (processStartInfo.Arguments.Contains("%F"))
				{
					processStartInfo.Arguments = processStartInfo.Arguments.Replace("%F", fileList);
				}
				else
				{
					processStartInfo.Arguments += " " + fileList;
				}

				try
				{
					// パスを指定してexeを起動
					Process.Start(processStartInfo)?.Dispose();
				}
				catch
				{
					string err_msg = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ErrorCannotStartApplication");
					string capt = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ErrorCaption");
					MessageBox.Show(err_msg, capt, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		/// <summary>
		/// リスト上の選択項目で画像表示アプリケーションを起動
		/// </summary>
		/// <param name="target">通常／詳細カラーテクスチャ</param>
		private void ExecuteImageViewApplication(TargetImageType target)
		{
			// Pending rotations are written to disk first, so the viewer shows the files the way
			// the thumbnails do.
			ExecuteRotateFlipForSelectedImage();

			bool appliesSimpleImage = false;
			bool appliesDetailImage = false;
			// One of the two flags is set, so the viewer opens either the simple or the detail
			// images of the selection.
			if (target == TargetImageType.SimpleTextureImage)
			{
				appliesSimpleImage = true;
			}
			if (target == TargetImageType.DetailTextureImage)
			{
				appliesDetailImage = true;
			}

			ExecuteApplication(ImageViewApplicationPath, ImageViewApplicationArgs, appliesSimpleImage, appliesDetailImage);
		}

		/// <summary>
		/// カラー編集アプリケーション起動
		/// </summary>
		/// <param name="editType">編集形態</param>
		private void StartTextureImageEdit(ImageEditType editType)
		{
			if (editType == ImageEditType.Undeterminable)
			{
				return;
			}
			if (listView_TextureImage.SelectedItems.Count < 1)
			{
				return;
			}

			// 使用するカラーテクスチャ画像の内容を設定
			ExecuteRotateFlipForSelectedImage();

			// The use flags are set on each selected item before the editor starts; they reach the
			// info file only when the dialog closes with OK.
			foreach (ListViewItem item in listView_TextureImage.SelectedItems)
			{
				ImageInfo imageInfo = null;
				try
				{
					ImageInfoListIndex imageInfoListIndex = (ImageInfoListIndex)item.Tag;
					imageInfo = ImageInfoList[imageInfoListIndex.Index];
				}
				catch (Exception e)
				{
					Program.Logger.TraceEvent(TraceEventType.Error, 0, e.ToString());
					Program.Logger.Flush();
					throw;
				}

				// 使用フラグを設定する
				switch (editType)
				{
					case ImageEditType.SimpleImageOnly:
						imageInfo.UseSimpleImage = true;
						imageInfo.UseDetailImage = false;

						break;
					case ImageEditType.SimpleAndDetailImage:
						imageInfo.UseSimpleImage = true;
						imageInfo.UseDetailImage = true;

						break;
					case ImageEditType.DetailImageOnly:
						imageInfo.UseSimpleImage = false;
						imageInfo.UseDetailImage = true;

						break;
					default:
						return;
				}

				// ファイルが存在しない場合は通常カラーテクスチャ画像をコピー
				if (imageInfo.UseDetailImage == true && File.Exists(imageInfo.DetailImageFilePath) == false)
				{
					// A missing detail image is created as a copy of the simple one, so the editor
					// has a file to open. If the copy fails, the item falls back to not using the
					// detail image.
					try
					{
						File.Copy(imageInfo.SimpleImageFilePath, imageInfo.DetailImageFilePath, true);
					}
					catch (Exception e)
					{
						// 作れなかった詳細カラーテクスチャは使用しない
						imageInfo.UseDetailImage = false;
						Program.Logger.TraceEvent(TraceEventType.Error, 0, e.ToString());
						Program.Logger.Flush();
					}
				}
			}

			// 使用するカラー画像の起動
			bool simpleImage = false;
			bool detailImage = false;

			// The editor gets the same image choice as the use flags; for example,
			// SimpleAndDetailImage opens both existing files of each selected item.
			switch (editType)
			{
				case ImageEditType.SimpleImageOnly:
					simpleImage = true;
					detailImage = false;

					break;
				case ImageEditType.SimpleAndDetailImage:
					simpleImage = true;
					detailImage = true;

					break;
				case ImageEditType.DetailImageOnly:
					simpleImage = false;
					detailImage = true;

					break;
				default:
					return;
			}

			ExecuteApplication(ImageEditApplicationPath, ImageEditApplicationArgs, simpleImage, detailImage);
		}

		/// <summary>
		/// リスト上の選択項目でOrg画像をコピーして、アイテムをロードし直し
		/// </summary>
		private void UndoSelectedImage(TargetImageType target)
		{
			if (listView_TextureImage.SelectedItems.Count < 1)
			{
				return;
			}

			string message = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "UndoConfirmMessage");
			string caption = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "UndoConfirmCaption");
			// The confirmation defaults to No, so pressing Enter alone does not overwrite files.
			if (MessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
			{
				return;
			}

			foreach (ListViewItem item in listView_TextureImage.SelectedItems)
			{
				ImageInfo imageInfo = null;
				try
				{
					ImageInfoListIndex imageInfoListIndex = (ImageInfoListIndex)item.Tag;
					imageInfo = ImageInfoList[imageInfoListIndex.Index];
				}
				catch (Exception e)
				{
					Program.Logger.TraceEvent(TraceEventType.Error, 0, e.ToString());
					Program.Logger.Flush();
					throw;
				}

				// 編集対象の画像ファイルパスとファイル名
				string texturePath = "";
				switch (target)
				{
					case TargetImageType.SimpleTextureImage:
						texturePath = imageInfo.SimpleImageFilePath;
						break;
					case TargetImageType.DetailTextureImage:
						texturePath = imageInfo.DetailImageFilePath;
						break;
				}
				string textureFileName = Path.GetFileName(texturePath);

				// バックアップフォルダパスにファイルをコピーして取り消し
				// 詳細カラーテクスチャ画像がない場合は同じファイル名として通常カラーテクスチャ画像を探す
				string orgPath = ImageOrgDirectory + Path.DirectorySeparatorChar + textureFileName;
				// The backup is looked up in ImageOrgDirectory under the same file name. A detail
				// image with no backup of its own falls back to the simple image's backup,
				// matching how StartTextureImageEdit creates a missing detail image from the
				// simple one.
				if (target == TargetImageType.DetailTextureImage && (!File.Exists(orgPath)))
				{
					orgPath = ImageOrgDirectory + Path.DirectorySeparatorChar + Path.GetFileName(imageInfo.SimpleImageFilePath);
				}

				// A missing backup shows an error naming the file, and the loop moves on to the
				// next selected item.
				if (!File.Exists(orgPath))
				{
					// 存在しないときのエラー
					string errorMessage = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ErrorNotFoundInitImage") + " " + textureFileName;
					string errorCaption = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ErrorCaption");
					MessageBox.Show(errorMessage, errorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);

					continue;
				}

				try
				{
					// Overwrites the working file; a copy failure shows an error and the loop
					// moves on.
					File.Copy(orgPath, texturePath, true);
				}
				catch
				{
					// 失敗した（使用中）しているときはそれをエラーでみせる
					string errorMessage = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ErrorFailedToEdit") + " " + textureFileName;
					string errorCaption = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ErrorCaption");
					MessageBox.Show(errorMessage, errorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);

					continue;
				}
				// After restoring, both target and actual rotation are reset, since the restored
				// file carries none of the recorded turns. The thumbnail is then queued for the
				// timer to rebuild.
				imageInfo.InitializeRotateState();
				UpdateThumbnailList.Add(imageInfo);
			}
		}

		/// <summary>
		/// テクスチャ画像を操作
		/// </summary>
		/// <param name="rotateFlipType">操作タイプ</param>
		/// <param name="imageInfo">対象のテクスチャ画像情報</param>
		private bool RotateFlipImage(RotateFlipType rotateFlipType, ImageInfo imageInfo)
		{
			// Shows any error in a message box. The worker thread uses the four-argument overload
			// with showErrorMessage false, so no dialog opens off the UI thread.
			string errorMessage = "";
			return RotateFlipImage(rotateFlipType, imageInfo, true, out errorMessage);
		}
		private bool RotateFlipImage(RotateFlipType rotateFlipType, ImageInfo imageInfo, bool showErrorMessage, out string errorMessage)
		{
			errorMessage = "";
			// The simple and detail files get the same operation so they stay aligned; files that
			// do not exist are skipped.
			var imageList = new List<string>();
			imageList.Add(imageInfo.SimpleImageFilePath);
			imageList.Add(imageInfo.DetailImageFilePath);
			var rotatedImageList = new List<string>();

			foreach (string imageName in imageList)
			{
				try
				{
					if (!File.Exists(imageName))
					{
						continue;
					}

					// ファイルを掴まないようメモリから読む（コピーした Bitmap は libgdiplus では反転されない）
					Image targetImage = Image.FromStream(new MemoryStream(File.ReadAllBytes(imageName)));

					// Because the bytes were read into memory, Save can overwrite the same path;
					// the using disposes the image after saving.
					using (targetImage)
					{
						targetImage.RotateFlip(rotateFlipType);
						targetImage.Save(imageName);
					}
					// Files already rewritten are remembered so that a later failure can undo
					// them.
					rotatedImageList.Add(imageName);
				}
				catch
				{
					// 回転済みの画像を元に戻し、実画像の状態を揃える（反転を含む操作はそれ自身で戻る）
					var undoType = rotateFlipType >= RotateFlipType.RotateNoneFlipX ? rotateFlipType : (RotateFlipType)((4 - (int)rotateFlipType) % 4);
					foreach (string rotatedImageName in rotatedImageList)
					{
						using (Image rotatedImage = Image.FromStream(new MemoryStream(File.ReadAllBytes(rotatedImageName))))
						{
							rotatedImage.RotateFlip(undoType);
							rotatedImage.Save(rotatedImageName);
						}
					}

					// The message names the file that failed. Returning false tells callers to
					// leave the actual state unchanged.
					errorMessage = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ErrorFailedToEdit") + " " + imageName;
					if (showErrorMessage == true)
					{
						string errorCaption = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ErrorCaption");
						MessageBox.Show(errorMessage, errorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
					}

					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// リスト上の選択項目で回転・反転操作内容をリストのサムネイルに保持する
		/// </summary>
		private void RotateFlipSelectImage(RotateFlipType rotateFlipType)
		{
			//Imageを勝手に破棄して例外吐くのでロックしてみる
			lock (UpdateThumbnailBaseLockObject)
			{
				// Runs on the UI thread. Holding the lock stops the thumbnail worker from
				// disposing or replacing ThumbnailBase while it is being turned here.
				foreach (ListViewItem item in listView_TextureImage.SelectedItems)
				{
					ImageInfo imageInfo = null;
					try
					{
						ImageInfoListIndex imageInfoListIndex = (ImageInfoListIndex)item.Tag;
						imageInfo = ImageInfoList[imageInfoListIndex.Index];
					}
					catch (Exception e)
					{
						Program.Logger.TraceEvent(TraceEventType.Error, 0, e.ToString());
						Program.Logger.Flush();
						throw;
					}

					try
					{
						if (imageInfo.ThumbnailBase != null)
						{
							// The thumbnail is turned right away as a preview, and
							// UpdateThumbnailOverlayIcon copies it into the ImageList; the files
							// follow later.
							imageInfo.ThumbnailBase.RotateFlip(rotateFlipType);
							UpdateThumbnailOverlayIcon(imageInfo);
						}
					}
					catch
					{
						string errorMessage = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ErrorFailedToEdit") + " " + imageInfo.ImageName;
						string errorCaption = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ErrorCaption");
						MessageBox.Show(errorMessage, errorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);

						// On failure the recorded state is left as it was, so it still matches the
						// thumbnail.
						continue;
					}

					// Splits the RotateFlipType value into a flip part (4 and above) and a
					// quarter-turn count (value % 4). Flip runs before SetRotateAngle, so the
					// angle is adjusted for the new flip state. Example: Rotate180FlipX (6)
					// toggles FlipState and adds 180 either way, while Rotate90FlipNone (1) adds
					// 90, or 270 when already flipped.
					int rotate = (int)rotateFlipType;
					if (rotate >= (int)RotateFlipType.RotateNoneFlipX)
					{
						imageInfo.Flip();
					}

					imageInfo.SetRotateAngle((rotate % (int)RotateFlipType.RotateNoneFlipX) * 90);
				}
			}
		}

		/// <summary>
		/// 設定項目に表示アプリケーションのパスと引数を登録
		/// </summary>
		private void OpenSettingForm()
		{
			// Edits the viewer and editor command lines. On OK the new values take effect at once
			// and are written to the TextureImageEdit section of the PtCsLib ini; on Cancel
			// nothing changes.
			using (var form = new Form_ImageEditor_Setting())
			{
				form.StartPosition = FormStartPosition.CenterParent;

				form.ViewerAppPath = ImageViewApplicationPath;
				form.ViewerAppArgs = ImageViewApplicationArgs;
				form.EditorAppPath = ImageEditApplicationPath;
				form.EditorAppArgs = ImageEditApplicationArgs;
				if (form.ShowDialog(this) == DialogResult.OK)
				{
					ImageViewApplicationPath = form.ViewerAppPath;
					ImageViewApplicationArgs = form.ViewerAppArgs;
					ImageEditApplicationPath = form.EditorAppPath;
					ImageEditApplicationArgs = form.EditorAppArgs;

					EsLib.WriteConfig
						(ConfigKey.TextureImageEditSection, ConfigKey.ViewAppPathKey, ImageViewApplicationPath, Program.PtCsLibIniPath);
					EsLib.WriteConfig
						(ConfigKey.TextureImageEditSection, ConfigKey.ViewAppArgsKey, ImageViewApplicationArgs, Program.PtCsLibIniPath);
					EsLib.WriteConfig
						(ConfigKey.TextureImageEditSection, ConfigKey.EditAppPathKey, ImageEditApplicationPath, Program.PtCsLibIniPath);
					EsLib.WriteConfig
						(ConfigKey.TextureImageEditSection, ConfigKey.EditAppArgsKey, ImageEditApplicationArgs, Program.PtCsLibIniPath);
				}
			}
		}

		/// <summary>
		/// ウィンドウ状態を反映する
		/// </summary>
		private void UpdateWindowState()
		{
			// The viewer, editor and rotate commands need a selection. Each viewer submenu also
			// needs at least one selected item whose file of that kind exists.
			var existsSelectedImageLine = (listView_TextureImage.SelectedItems.Count > 0) ? true : false;
			toolStripButton_LaunchViewer.Enabled = existsSelectedImageLine;
			toolStripMenuItem_Viewer_Simple.Enabled = IsEnableViewImage(TargetImageType.SimpleTextureImage);
			toolStripMenuItem_Viewer_Detail.Enabled = IsEnableViewImage(TargetImageType.DetailTextureImage);
			toolStripButton_LaunchEditor.Enabled = existsSelectedImageLine;
			toolStripMenuItem_RotateRight90.Enabled = existsSelectedImageLine;
			toolStripMenuItem_FlipHorizontal.Enabled = existsSelectedImageLine;
			toolStripMenuItem_FlipVertical.Enabled = existsSelectedImageLine;

			// ツールバーの回転　反転メニューの有効化
			toolStripSeparator1.Visible = EnableImageRotateMenu;
			toolStripDropDownButton_Rotate.Visible = EnableImageRotateMenu;
		}

		#endregion ウィンドウ操作

		#region イベント

		// RotateFlipImageスレッドの結果
		private bool IsSuccessRotateFlipImageThreadFunc = false;

		/// <summary>
		/// RotateFlipImageスレッドの処理
		/// </summary>
		/// <param name="obj"></param>
		private void RotateFlipImageThreadFunc(object obj)
		{
			// 状態変数初期化
			IsSuccessRotateFlipImageThreadFunc = false;
			// These results are shared with the timer tick, which reads them after the thread has
			// stopped.
			RotateFlipImageThreadFuncErrorMessage = "";

			ImageInfo imageInfo = obj as ImageInfo;
			if (obj == null)
			{
				return;
			}

			int afterRotateActualImageAngle;
			bool afterFlipActualImageState;
			// Takes the same steps as ExecuteRotateFlipForSelectedImage for one image, without a
			// message box; the error text is kept for the timer to show on the UI thread.
			var rotateFlipType = imageInfo.GetActualImageNeedRotateFlipType(out afterRotateActualImageAngle, out afterFlipActualImageState);
			IsSuccessRotateFlipImageThreadFunc = RotateFlipImage(rotateFlipType, imageInfo, false, out RotateFlipImageThreadFuncErrorMessage);
			if (IsSuccessRotateFlipImageThreadFunc)
			{
				imageInfo.ActualImageRotateAngle = afterRotateActualImageAngle;
				imageInfo.ActualImageFlipState = afterFlipActualImageState;
			}
		}

		/// <summary>
		/// UpdateThumbnailスレッドの処理
		/// </summary>
		/// <param name="obj"></param>
		private void UpdateThumbnailBaseThreadFunc(object obj)
		{
			// デフォルトのエラー理由についてはここで設定
			UpdateThumbnailBaseResult = UpdateThumbnailStatus.Error_NotFoundUpdateThumbnail;


			// An argument that is not an ImageInfo leaves the result at
			// Error_NotFoundUpdateThumbnail.
			ImageInfo _updateImageInfo = obj as ImageInfo;
			if (_updateImageInfo == null)
			{
				return;
			}

			UpdateThumbnailBaseResult = UpdateThumbnailBase(_updateImageInfo);
		}

		/// <summary>
		/// 『OK』『キャンセル』のどちらで閉じるかはExitOKフラグで判定する
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Form_ImageEditor_FormClosing(object sender, FormClosingEventArgs e)
		{
			// ExitOKはFormClosingの最初でリセットする
			bool isExitOK = ExitOK;
			// ExitOK is cleared at once, so a later close, for example through the title bar after
			// OK was declined, is treated as Cancel.
			ExitOK = false;

			string queryMessage = "";
			string queryCaption = "";
			if (isExitOK)
			{
				queryMessage = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "OkConfirmMessage");
				queryCaption = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "OkConfirmCaption");
			}
			else
			{
				queryMessage = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "CancelConfirmMessage");
				queryCaption = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "CancelConfirmCaption");
			}

			// Answering No cancels the close either way; the OK work below runs only after Yes.
			if (MessageBox.Show(queryMessage, queryCaption, MessageBoxButtons.YesNo) != DialogResult.Yes)
			{
				e.Cancel = true;
				return;
			}

			if (isExitOK)
			{
				// 画像編集結果の反映
				using (var cursor = new TemporaryCursorChanger(Cursors.WaitCursor))
				{
					if (RotateFlipImageThread != null)
					{
						// Waits for a background rotation, so the files and their actual state are
						// settled before they are read.
						RotateFlipImageThread.Join();
					}

					foreach (var imageInfo in ImageInfoList)
					{

						// Builds the operation that takes each file from its recorded actual state
						// back to no turn and no flip. Unflipped, it is (360 - angle) / 90 quarter
						// turns; for example, 90 gives 3, Rotate270FlipNone. Flipped at 90, it
						// gives 1 + 4 = 5, Rotate90FlipX, which is its own inverse.
						int needRotateFlipValue = 0;

						// 回転して最後の状態にするための不足分を算出する
						if (imageInfo.ActualImageRotateAngle > 0)
						{
							// 回転→反転した画像は、同じ角度の回転→反転で元に戻る
							needRotateFlipValue += (imageInfo.ActualImageFlipState ? imageInfo.ActualImageRotateAngle : 360 - imageInfo.ActualImageRotateAngle) / 90;
						}
						// 反転して最後の状態にするための不足分を算出する
						if (imageInfo.ActualImageFlipState == true)
						{
							needRotateFlipValue += (int)RotateFlipType.RotateNoneFlipX;
						}
						if (needRotateFlipValue > 0)
						{
							// Images before the failing one have already been turned back and
							// reset; the rest keep their recorded state.
							if (RotateFlipImage((RotateFlipType)needRotateFlipValue, imageInfo) == false)
							{
								//　回転処理に失敗した時は、回転角度情報初期化を行わないように、閉じるのを中止する
								e.Cancel = true;
								return;
							}
						}
						// The UseSimpleImage and UseDetailImage keys of the image's section
						// receive the flags set by the edit commands.
						imageInfo.InitializeRotateState();

						// ini上の使用フラグ更新
						var section = ConfigKey.ImageSectionBase + imageInfo.ImageID.ToString();
						EsLib.WriteConfig(
							section, ConfigKey.UseSimpleImageKey, imageInfo.UseSimpleImage, ImageInfoFile);
						EsLib.WriteConfig(
							section, ConfigKey.UseDetailImageKey, imageInfo.UseDetailImage, ImageInfoFile);
					}
				}

				// Exit code 0 marks OK, and 100 marks Cancel.
				Environment.ExitCode = 0;
			}
			else
			{
				Environment.ExitCode = 100;
			}
				// The timer is stopped so that no new worker thread starts while the form closes.
				timer_UpdateEvent.Enabled = false;
		}

		private Thread RotateFlipImageThread = null;    // RotateFlipImageスレッドの実行中を知らせるためのフィールド変数
		private Thread UpdateThumbnailBaseThread = null;    // UpdateThumbnailBaseスレッドの実行中を知らせるためのフィールド変数
		private ImageInfo UpdateThumbnailBaseImageInfo = null;    // UpdateThumbnailBaseスレッドで更新中の画像

		/// <summary>
		/// Runs on the UI thread every 10 ms and starts at most one worker. If the rotation or
		/// thumbnail thread is still running, it returns at once. A finished thread's result is
		/// handled and cleared. A pending file rotation then takes priority over a thumbnail
		/// rebuild.
		/// </summary>
		private void timer_UpdateEvent_Tick(object sender, EventArgs e)
		{
			string errorTitle;

			// RotateFlipImageスレッドについてのエラー処理
			if (RotateFlipImageThread != null) // 回転画像作成中
			{
				if (RotateFlipImageThread.ThreadState != System.Threading.ThreadState.Stopped)
				{
					return;
				}

				// The timer is stopped while the message box is open, because the box's message
				// loop would otherwise keep delivering ticks into this handler.
				if (IsSuccessRotateFlipImageThreadFunc != true && string.IsNullOrEmpty(RotateFlipImageThreadFuncErrorMessage) != true) // 回転画像作成エラー
				{
					// エラー情報の消費
					timer_UpdateEvent.Enabled = false;
					errorTitle = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ErrorCaption");
					MessageBox.Show(RotateFlipImageThreadFuncErrorMessage, errorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
					timer_UpdateEvent.Enabled = true;
				}

				// 今実行した分の消費した
				RotateFlipImageThreadFuncErrorMessage = "";
				RotateFlipImageThread = null;
			}

			// UpdateThumbnailスレッドの処理
			if (UpdateThumbnailBaseThread != null) // サムネイル更新作成中
			{
				if (UpdateThumbnailBaseThread.ThreadState != System.Threading.ThreadState.Stopped)
				{
					return;
				}


				// 終了時の処理
				var updateImageInfo = UpdateThumbnailBaseImageInfo;
				// Every outcome removes the image from the queue, but only Success puts a new
				// thumbnail into the ImageList. A failed image is queued again by a file-watcher
				// event for it or by the update menu.
				if (updateImageInfo != null)
				{
					switch (UpdateThumbnailBaseResult)
					{
						case UpdateThumbnailStatus.Error_FailedToCreateThumbnail:
							// エラー通知するものないのでリスト削除のみ（ファイルが変更されたら再登録される）
							UpdateThumbnailList.Remove(updateImageInfo);
							break;
						case UpdateThumbnailStatus.Success:
							UpdateThumbnailOverlayIcon(updateImageInfo);

							UpdateThumbnailList.Remove(updateImageInfo);
							break;
						case UpdateThumbnailStatus.Error_NotFoundUpdateThumbnail:
							// サムネイル更新対象ないためリスト削除取る
							UpdateThumbnailList.Remove(updateImageInfo);
							break;
					}
				}

				// 実行終わっているので開放しとく
				UpdateThumbnailBaseThread = null;
			}



			// 回転・反転が必要な画像があればスレッドで処理する
			var NeedsRotationImageInfo = ImageInfoList.Where(value => value.NeedRotateFlipActualImage()).FirstOrDefault();
			// The first image in ImageInfoList order whose file lags its target is turned on a
			// worker; the others wait for later ticks.
			if (NeedsRotationImageInfo != null)
			{
				// 回転画像作成
				RotateFlipImageThread = new Thread(RotateFlipImageThreadFunc);

				RotateFlipImageThread.Start(NeedsRotationImageInfo);

				// 残りは次回のタイマーで処理する
				return;
			}

			// サムネイル更新対象を取得する
			var nextUpdateImageInfo = UpdateThumbnailList.FirstOrDefault();
			// HashSet enumeration order picks the next queued image. It is kept in
			// UpdateThumbnailBaseImageInfo, since the finished Thread does not expose its start
			// argument.
			if (nextUpdateImageInfo != null)
			{
				// サムネイル更新
				UpdateThumbnailBaseThread = new Thread(UpdateThumbnailBaseThreadFunc);
				UpdateThumbnailBaseImageInfo = nextUpdateImageInfo;

				UpdateThumbnailBaseThread.Start(nextUpdateImageInfo);

				return;
			}


		}

		#region ボタンイベント

		/// <summary>
		/// ExitOK tells FormClosing which confirmation to show and whether to apply the changes.
		/// </summary>
		private void button_OK_Click(object sender, EventArgs e)
		{
			ExitOK = true;
			Close();
		}

		private void button_Cancel_Click(object sender, EventArgs e)
		{
			ExitOK = false;
			Close();
		}

		private void listView_TextureImage_ItemActivate(object sender, EventArgs e)
		{
			// Activating an item opens the simple images of the selection in the viewer.
			ExecuteImageViewApplication(TargetImageType.SimpleTextureImage);
		}
		#endregion ボタンイベント

		#region コンテキストメニューイベント

		/// <summary>
		/// ListView上の選択項目で表示可能な画像種類を確認する
		/// </summary>
		/// <param name="imageType">通常／詳細カラーテクスチャ</param>
		/// <returns>生成可能可否</returns>
		private bool IsEnableViewImage(TargetImageType imageType)
		{
			if (listView_TextureImage.SelectedItems.Count <= 0)
			{
				return false;
			}

			// Returns true as soon as one selected item has the file, and false when none does.
			foreach (ListViewItem item in listView_TextureImage.SelectedItems)
			{
				ImageInfo imageInfo = null;
				try
				{
					ImageInfoListIndex imageInfoListIndex = (ImageInfoListIndex)item.Tag;
					imageInfo = ImageInfoList[imageInfoListIndex.Index];
				}
				catch (Exception e)
				{
					Program.Logger.TraceEvent(TraceEventType.Error, 0, e.ToString());
					Program.Logger.Flush();
					throw;
				}

				switch (imageType)
				{
					case TargetImageType.SimpleTextureImage:
						if (File.Exists(imageInfo.SimpleImageFilePath) == true)
						{
							return true;
						}
						break;
					case TargetImageType.DetailTextureImage:
						if (File.Exists(imageInfo.DetailImageFilePath) == true)
						{
							return true;
						}
						break;
				}
			}

			return false;
		}

		/// <summary>
		/// ListView上で選択されている項目のカラーテクスチャ画像使用形態の取得
		/// </summary>
		/// <returns>現在の編集形態</returns>
		private ImageEditType GetSelectImageCurrentEditType()
		{
			if (listView_TextureImage.SelectedItems.Count <= 0)
			{
				return ImageEditType.Undeterminable;
			}

			bool isFirst = true;
			ImageEditType resultCurrentEditType = ImageEditType.Undeterminable;
			foreach (ListViewItem item in listView_TextureImage.SelectedItems)
			{
				ImageInfo imageInfo = null;
				try
				{
					ImageInfoListIndex imageInfoListIndex = (ImageInfoListIndex)item.Tag;
					imageInfo = ImageInfoList[imageInfoListIndex.Index];
				}
				catch (Exception e)
				{
					Program.Logger.TraceEvent(TraceEventType.Error, 0, e.ToString());
					Program.Logger.Flush();
					throw;
				}

				// 現在使用している画像を調べる
				ImageEditType currentEditData = ImageEditType.Undeterminable;

				// Maps the two use flags to an edit type; an item that uses neither image makes
				// the whole selection Undeterminable.
				if (imageInfo.UseSimpleImage && !imageInfo.UseDetailImage)    // 通常カラーテクスチャ画像のみ使用と判定
				{
					currentEditData = ImageEditType.SimpleImageOnly;
				}
				else if (imageInfo.UseSimpleImage && imageInfo.UseDetailImage)    // 通常・詳細カラーテクスチャ画像を使用と判定
				{
					currentEditData = ImageEditType.SimpleAndDetailImage;
				}
				else if (!imageInfo.UseSimpleImage && imageInfo.UseDetailImage)   // 詳細カラーテクスチャ画像のみ使用と判定
				{
					currentEditData = ImageEditType.DetailImageOnly;
				}

				if (currentEditData == ImageEditType.Undeterminable)
				{
					// 使用カラーテクスチャが不定の場合
					return ImageEditType.Undeterminable;
				}

				// All selected items must share one edit type; otherwise Undeterminable is
				// returned, and the context menu shows no check mark.
				if (isFirst)
				{
					resultCurrentEditType = currentEditData;
					isFirst = false;
				}
				// 複数項目選択時、判定が一致しない使用画像がある場合
				else if (resultCurrentEditType != currentEditData)
				{
					return ImageEditType.Undeterminable;
				}
			}

			return resultCurrentEditType;
		}

		private void contextMenuStrip_TextureImageList_Opening(object sender, CancelEventArgs e)
		{
			var contextMenuStrip = sender as ContextMenuStrip;
			if (contextMenuStrip == null)
			{
				return;
			}
			// The menu is rebuilt on every opening, so enabled states and check marks match the
			// current selection and files.
			contextMenuStrip.Items.Clear();

			//--- テクスチャ画像メニュー作成ここから
			if (listView_TextureImage.SelectedItems.Count > 0)
			{

				//--- 画像表示メニュー作成
				// 親メニュー
				var itemViewImage = new ToolStripMenuItem();
				itemViewImage.Text = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ContextMenuViewImage");
				itemViewImage.ToolTipText = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ContextMenuViewImageTooltip");
				contextMenuStrip.Items.Add(itemViewImage);

				// 通常カラーテクスチャ画像
				var itemViewSimpleImage = new ToolStripMenuItem();
				itemViewSimpleImage.Text = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ContextMenuViewImageSimple");
				itemViewSimpleImage.Enabled = IsEnableViewImage(TargetImageType.SimpleTextureImage);
				itemViewSimpleImage.Click += new EventHandler(ContextMenuStrip_ViewSimpleImage_Click);
				itemViewImage.DropDownItems.Add(itemViewSimpleImage);

				// 詳細カラーテクスチャ画像
				var itemViewDetailImage = new ToolStripMenuItem();
				itemViewDetailImage.Text = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ContextMenuViewImageDetail");
				itemViewDetailImage.Enabled = IsEnableViewImage(TargetImageType.DetailTextureImage);
				itemViewDetailImage.Click += new EventHandler(ContextMenuStrip_ViewDetailImage_Click);
				itemViewImage.DropDownItems.Add(itemViewDetailImage);

				//--- 画像編集メニュー作成
				// 親メニュー
				var itemEditImage = new ToolStripMenuItem();
				itemEditImage.Text = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ContextMenuEditImage");
				itemEditImage.ToolTipText = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ContextMenuEditImageTooltip");
				contextMenuStrip.Items.Add(itemEditImage);

				// 通常のみ使用
				ImageEditType currentType = GetSelectImageCurrentEditType();
				var itemEditSimpleImage = new ToolStripMenuItem();
				itemEditSimpleImage.Text = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ContextMenuEditImageSimple");
				itemEditSimpleImage.ToolTipText = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ContextMenuEditImageSimpleTooltip");
				// The check mark shows the selection's current edit type from
				// GetSelectImageCurrentEditType.
				itemEditSimpleImage.Checked = (currentType == ImageEditType.SimpleImageOnly) ? true : false;
				itemEditSimpleImage.Click += new EventHandler(ContextMenuStrip_EditSimpleImage_Click);
				itemEditImage.DropDownItems.Add(itemEditSimpleImage);

				// 通常＋詳細を使用
				var itemEditSimpleImageAndDetailImage = new ToolStripMenuItem();
				itemEditSimpleImageAndDetailImage.Text = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ContextMenuEditImageSimpleAndDetail");
				itemEditSimpleImageAndDetailImage.ToolTipText = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ContextMenuEditImageSimpleAndDetailTooltip");
				itemEditSimpleImageAndDetailImage.Checked = (currentType == ImageEditType.SimpleAndDetailImage) ? true : false;
				itemEditSimpleImageAndDetailImage.Click += new EventHandler(ContextMenuStrip_EditSimpleAndDetailImage_Click);
				itemEditImage.DropDownItems.Add(itemEditSimpleImageAndDetailImage);

				// 詳細のみ使用
				var itemEditDetailImage = new ToolStripMenuItem();
				itemEditDetailImage.Text = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ContextMenuEditImageDetail");
				itemEditDetailImage.ToolTipText = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ContextMenuEditImageDetailTooltip");
				itemEditDetailImage.Checked = (currentType == ImageEditType.DetailImageOnly) ? true : false;
				itemEditDetailImage.Click += new EventHandler(ContextMenuStrip_EditDetailImage_Click);
				itemEditImage.DropDownItems.Add(itemEditDetailImage);


				//--- 回転・反転メニュー作成
				if (EnableImageRotateMenu)
				{
					// 親メニュー
					var itemRotateImage = new ToolStripMenuItem();
					itemRotateImage.Text = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ContextMenuRotate");
					contextMenuStrip.Items.Add(itemRotateImage);

					// 親メニュー -> 右に90度回転
					var itemRotateRight = new ToolStripMenuItem();
					itemRotateRight.Text = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ContextMenuRotateRight90");
					itemRotateRight.ToolTipText = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ContextMenuRotateRight90Tooltip");
					itemRotateRight.Image = Properties.Resources.btn_edit_color_rotate90;
					itemRotateRight.Click += new EventHandler(ContextMenuStrip_RotateRight90_Click);
					itemRotateImage.DropDownItems.Add(itemRotateRight);

					itemRotateImage.DropDownItems.Add("-");  // 区切り

					// 親メニュー -> 左右反転
					var itemFlipHorizontal = new ToolStripMenuItem();
					itemFlipHorizontal.Text = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ContextMenuFlipHorizontal");
					itemFlipHorizontal.ToolTipText = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ContextMenuFlipHorizontalTooltip");
					itemFlipHorizontal.Image = Properties.Resources.btn_edit_color_flip_horizontal;
					itemFlipHorizontal.Click += new EventHandler(ContextMenuStrip_FlipHorizontal_Click);
					itemRotateImage.DropDownItems.Add(itemFlipHorizontal);

					// 親メニュー -> 上下反転
					var itemFlipVertical = new ToolStripMenuItem();
					itemFlipVertical.Text = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ContextMenuFlipVertical");
					itemFlipVertical.ToolTipText = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ContextMenuFlipVerticalTooltip");
					itemFlipVertical.Image = Properties.Resources.btn_edit_color_flip_vertical;
					itemFlipVertical.Click += new EventHandler(ContextMenuStrip_FlipVertical_Click);
					itemRotateImage.DropDownItems.Add(itemFlipVertical);

				}
				// 画像メニュー区切り
				contextMenuStrip.Items.Add("-");  // 区切り
			}
			//--- テクスチャ画像メニュー作成ここまで

			//--- 設定表示メニュー作成
			var itemSettingVisible = new ToolStripMenuItem();
			itemSettingVisible.Text = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ContextMenuSetting");
			itemSettingVisible.ToolTipText = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ContextMenuSettingTooltip");
			itemSettingVisible.Click += new EventHandler(ContextMenuStrip_Setting_Click);
			contextMenuStrip.Items.Add(itemSettingVisible);


			//--- リスト更新メニュー作成
			var itemUpdateImageListThumbnail = new ToolStripMenuItem();
			itemUpdateImageListThumbnail.Text = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ContextMenuUpdateThumbnail");
			itemUpdateImageListThumbnail.ToolTipText = EsLib.LoadString("PointCloud", "TextureImageEditDialog", "ContextMenuUpdateThumbnailTooltip");
			itemUpdateImageListThumbnail.Click += new EventHandler(ContextMenuStrip_UpdateListViewThumbnail_Click);
			contextMenuStrip.Items.Add(itemUpdateImageListThumbnail);

			// The strip has no designer items; clearing Cancel lets it open with the items just
			// built.
			e.Cancel = false;
		}

		/// <summary>
		/// 対象の通常カラー画像を表示
		/// </summary>
		private void ContextMenuStrip_ViewSimpleImage_Click(object sender, EventArgs e)
		{
			ExecuteImageViewApplication(TargetImageType.SimpleTextureImage);
		}

		/// <summary>
		/// 対象の詳細カラー画像を表示
		/// </summary>
		private void ContextMenuStrip_ViewDetailImage_Click(object sender, EventArgs e)
		{
			ExecuteImageViewApplication(TargetImageType.DetailTextureImage);
		}

		/// <summary>
		/// テクスチャ画像編集（通常ファイルのみ）
		/// </summary>
		private void ContextMenuStrip_EditSimpleImage_Click(object sender, EventArgs e)
		{
			StartTextureImageEdit(ImageEditType.SimpleImageOnly);
		}

		/// <summary>
		/// テクスチャ画像編集（通常＋詳細ファイル）
		/// </summary>
		private void ContextMenuStrip_EditSimpleAndDetailImage_Click(object sender, EventArgs e)
		{
			StartTextureImageEdit(ImageEditType.SimpleAndDetailImage);
		}

		/// <summary>
		/// テクスチャ画像編集（詳細ファイルのみ）
		/// </summary>
		private void ContextMenuStrip_EditDetailImage_Click(object sender, EventArgs e)
		{
			StartTextureImageEdit(ImageEditType.DetailImageOnly);
		}

		/// <summary>
		/// 対象の画像を右回転
		/// </summary>
		private void ContextMenuStrip_RotateRight90_Click(object sender, EventArgs e)
		{
			RotateFlipSelectImage(RotateFlipType.Rotate90FlipNone);
		}

		/// <summary>
		/// 対象の画像を左右反転
		/// </summary>
		private void ContextMenuStrip_FlipHorizontal_Click(object sender, EventArgs e)
		{
			RotateFlipSelectImage(RotateFlipType.RotateNoneFlipX);
		}

		/// <summary>
		/// 対象の画像を上下反転
		/// </summary>
		private void ContextMenuStrip_FlipVertical_Click(object sender, EventArgs e)
		{
			// A vertical flip is expressed as Rotate180FlipX, a half turn followed by a horizontal
			// flip.
			RotateFlipSelectImage(RotateFlipType.Rotate180FlipX);
		}

		/// <summary>
		/// 通常カラー画像の取り消し
		/// </summary>
		private void ContextMenuStrip_UndoSimple_Click(object sender, EventArgs e)
		{
			UndoSelectedImage(TargetImageType.SimpleTextureImage);
		}

		/// <summary>
		/// 詳細カラー画像の取り消し
		/// </summary>
		private void ContextMenuStrip_UndoDetail_Click(object sender, EventArgs e)
		{
			UndoSelectedImage(TargetImageType.DetailTextureImage);
		}

		/// <summary>
		/// リストからの設定項目を登録
		/// </summary>
		private void ContextMenuStrip_Setting_Click(object sender, EventArgs e)
		{
			OpenSettingForm();
		}

		/// <summary>
		/// リストアイテムのサムネイルを更新（選択されていない場合は全アイテムを対象とする）
		/// </summary>
		private void ContextMenuStrip_UpdateListViewThumbnail_Click(object sender, EventArgs e)
		{
			// With a selection only those items are queued, otherwise every item. The HashSet
			// ignores images already queued, and the timer rebuilds them one at a time.
			IEnumerable targetItems = null;
			if (listView_TextureImage.SelectedItems.Count > 0)
			{
				targetItems = listView_TextureImage.SelectedItems;
			}
			else
			{
				targetItems = listView_TextureImage.Items;
			}

			foreach (ListViewItem item in targetItems)
			{
				try
				{
					ImageInfoListIndex imageInfoListIndex = (ImageInfoListIndex)item.Tag;
					ImageInfo imageInfo = ImageInfoList[imageInfoListIndex.Index];
					UpdateThumbnailList.Add(imageInfo);
				}
				catch (Exception ex)
				{
					Program.Logger.TraceEvent(TraceEventType.Error, 0, ex.ToString());
					Program.Logger.Flush();
					throw;
				}
			}
		}
		#endregion コンテキストメニューイベント

		#region ファイル変更監視処理
		/// <summary>
		/// Raised on the UI thread through SynchronizingObject. e.Name is relative to the watched
		/// folder and is compared case-insensitively with each simple image's file name; matches
		/// are queued for a thumbnail rebuild.
		/// </summary>
		private void ImageFileWatcher_Changed(object sender, FileSystemEventArgs e)
		{
			// 変更対象ファイル名取得
			string imageFileName = e.Name.ToLower();
			// 監視対象の画像リストから変更対象のものを洗い出し
			ImageInfo[] needUpdateImageInfoList = ImageInfoList.Where((value) =>
				Path.GetFileName(value.SimpleImageFilePath).ToLower() == imageFileName).ToArray();
			// リストに登録
			foreach (var imageInfo in needUpdateImageInfoList)
			{
				UpdateThumbnailList.Add(imageInfo);
			}
		}

		/// <summary>
		/// Uses the same matching as ImageFileWatcher_Changed, for a file that appears in the
		/// watched folder.
		/// </summary>
		private void ImageFileWatcher_Created(object sender, FileSystemEventArgs e)
		{
			// 変更対象ファイル名取得
			string imageFileName = e.Name.ToLower();
			// 監視対象の画像リストから変更対象のものを洗い出し
			ImageInfo[] needUpdateImageInfoList = ImageInfoList.Where((value) =>
				Path.GetFileName(value.SimpleImageFilePath).ToLower() == imageFileName).ToArray();
			// リストに登録
			foreach (var imageInfo in needUpdateImageInfoList)
			{
				UpdateThumbnailList.Add(imageInfo);
			}
		}

		private void ImageFileWatcher_Deleted(object sender, FileSystemEventArgs e)
		{
		}

		private void ImageFileWatcher_Renamed(object sender, RenamedEventArgs e)
		{
		}
		#endregion ファイル変更監視処理

		#region プロパティウィンドウアクティブ時用

		private bool ActivateFromInfiPoints = false;        // InfiPointsからのアクティベート中

		private void Form_ImageEditor_Activated(object sender, EventArgs e)
		{
			// An activation caused by FormActivateThread is not reported back.
			if (ActivateFromInfiPoints)
			{
				return;
			}
			try
			{
				// Signals the named event Program.CSActiveEventHandleName when the user activates
				// this window; a missing event is only logged.
				using (var waitHandle = EventWaitHandle.OpenExisting(Program.CSActiveEventHandleName))
				{
					waitHandle.Set();
				}
			}
			catch (WaitHandleCannotBeOpenedException exce)
			{
				Program.Logger.TraceEvent(TraceEventType.Warning, 0, exce.ToString());
				Program.Logger.Flush();
			}
		}
		#endregion プロパティウィンドウアクティブ時用

		#region ツールバーメニューイベント
		private void toolStripMenuItem_Viewer_Simple_Click(object sender, EventArgs e)
		{
			ExecuteImageViewApplication(TargetImageType.SimpleTextureImage);
		}

		private void toolStripMenuItem_Viewer_Detail_Click(object sender, EventArgs e)
		{
			ExecuteImageViewApplication(TargetImageType.DetailTextureImage);
		}

		private void toolStripMenuItem_Editor_Simple_Click(object sender, EventArgs e)
		{
			StartTextureImageEdit(ImageEditType.SimpleImageOnly);
		}

		private void toolStripMenuItem_Editor_SimpleAndDetail_Click(object sender, EventArgs e)
		{
			StartTextureImageEdit(ImageEditType.SimpleAndDetailImage);
		}

		private void toolStripMenuItem_Editor_Detail_Click(object sender, EventArgs e)
		{
			StartTextureImageEdit(ImageEditType.DetailImageOnly);
		}

		/// <summary>
		/// The toolbar rotate and flip items share the context menu handlers.
		/// </summary>
		private void toolStripMenuItem_RotateRight90_Click(object sender, EventArgs e)
		{
			ContextMenuStrip_RotateRight90_Click(sender, e);
		}

		private void toolStripMenuItem_FlipHorizontal_Click(object sender, EventArgs e)
		{
			ContextMenuStrip_FlipHorizontal_Click(sender, e);
		}

		private void toolStripMenuItem_FlipVertical_Click(object sender, EventArgs e)
		{
			ContextMenuStrip_FlipVertical_Click(sender, e);
		}

		private void toolStripButton_Setting_Click(object sender, EventArgs e)
		{
			OpenSettingForm();
		}

		private void listView_TextureImage_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Re-evaluates the toolbar enabled states on each selection change.
			UpdateWindowState();
		}
		#endregion ツールバーメニューイベント

		#endregion イベント

		#region デストラクタ処理

		// 独自のDisposeメソッド
		protected override void Dispose(bool disposing)
		{
			// The watcher stops raising events before it is disposed, so no handler runs against a
			// form being torn down.
			if (disposing && (components != null))
			{
				ImageFileWatcher.EnableRaisingEvents = false;
				ImageFileWatcher.Dispose();
				components.Dispose();
			}

			if (IPActivateWatchThread != null)
			{
				// Clearing RunThread ends the watch loop within one 100 ms wait, and Join waits
				// for that to happen.
				RunThread = false;
				IPActivateWatchThread.Join();
			}

			base.Dispose(disposing);
		}
		#endregion デストラクタ処理

		#region 制定フォーム作成メソッド

		/// <summary>
		/// Creates and lays out the controls. The watcher raises events on the UI thread through
		/// SynchronizingObject, and the timer ticks every 10 ms but is enabled only by the
		/// constructor. The 16x16 ImageList size is replaced with 64x64 in the constructor, and as
		/// CancelButton, Cancel makes Escape act as a Cancel click.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.button_OK = new System.Windows.Forms.Button();
			this.button_Cancel = new System.Windows.Forms.Button();
			this.listView_TextureImage = new System.Windows.Forms.ListView();
			this.contextMenuStrip_TextureImageList = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.imageList_TextureImage = new System.Windows.Forms.ImageList(this.components);
			this.ImageFileWatcher = new System.IO.FileSystemWatcher();
			this.timer_UpdateEvent = new System.Windows.Forms.Timer(this.components);
			this.toolStrip_ImageEdit = new System.Windows.Forms.ToolStrip();
			this.toolStripLabel_Space1 = new System.Windows.Forms.ToolStripLabel();
			this.toolStripButton_LaunchViewer = new System.Windows.Forms.ToolStripDropDownButton();
			this.toolStripMenuItem_Viewer_Simple = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_Viewer_Detail = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripButton_LaunchEditor = new System.Windows.Forms.ToolStripDropDownButton();
			this.toolStripMenuItem_Editor_Simple = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_Editor_SimpleAndDetail = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_Editor_Detail = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripLabel_Space2 = new System.Windows.Forms.ToolStripLabel();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripLabel_Space3 = new System.Windows.Forms.ToolStripLabel();
			this.toolStripDropDownButton_Rotate = new System.Windows.Forms.ToolStripDropDownButton();
			this.toolStripMenuItem_RotateRight90 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem_FlipHorizontal = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_FlipVertical = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripLabel_Space4 = new System.Windows.Forms.ToolStripLabel();
			this.toolStripButton_Setting = new System.Windows.Forms.ToolStripButton();
			this.panel1 = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.ImageFileWatcher)).BeginInit();
			this.toolStrip_ImageEdit.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// button_OK
			// 
			this.button_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button_OK.Location = new System.Drawing.Point(666, 496);
			this.button_OK.Name = "button_OK";
			this.button_OK.Size = new System.Drawing.Size(75, 23);
			this.button_OK.TabIndex = 0;
			this.button_OK.Text = "[str]Ok";
			this.button_OK.UseVisualStyleBackColor = true;
			this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
			// 
			// button_Cancel
			// 
			this.button_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_Cancel.Location = new System.Drawing.Point(747, 496);
			this.button_Cancel.Name = "button_Cancel";
			this.button_Cancel.Size = new System.Drawing.Size(75, 23);
			this.button_Cancel.TabIndex = 1;
			this.button_Cancel.Text = "[str]Cancel";
			this.button_Cancel.UseVisualStyleBackColor = true;
			this.button_Cancel.Click += new System.EventHandler(this.button_Cancel_Click);
			// 
			// listView_TextureImage
			// 
			this.listView_TextureImage.ContextMenuStrip = this.contextMenuStrip_TextureImageList;
			this.listView_TextureImage.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listView_TextureImage.HideSelection = false;
			this.listView_TextureImage.Location = new System.Drawing.Point(0, 0);
			this.listView_TextureImage.Margin = new System.Windows.Forms.Padding(3, 10, 3, 3);
			this.listView_TextureImage.Name = "listView_TextureImage";
			this.listView_TextureImage.Size = new System.Drawing.Size(810, 439);
			this.listView_TextureImage.TabIndex = 2;
			this.listView_TextureImage.UseCompatibleStateImageBehavior = false;
			this.listView_TextureImage.ItemActivate += new System.EventHandler(this.listView_TextureImage_ItemActivate);
			this.listView_TextureImage.SelectedIndexChanged += new System.EventHandler(this.listView_TextureImage_SelectedIndexChanged);
			// 
			// contextMenuStrip_TextureImageList
			// 
			this.contextMenuStrip_TextureImageList.Name = "contextMenuStrip_ScanImageList";
			this.contextMenuStrip_TextureImageList.Size = new System.Drawing.Size(61, 4);
			this.contextMenuStrip_TextureImageList.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_TextureImageList_Opening);
			// 
			// imageList_TextureImage
			// 
			this.imageList_TextureImage.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageList_TextureImage.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList_TextureImage.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// ImageFileWatcher
			// 
			this.ImageFileWatcher.EnableRaisingEvents = true;
			this.ImageFileWatcher.SynchronizingObject = this;
			this.ImageFileWatcher.Changed += new System.IO.FileSystemEventHandler(this.ImageFileWatcher_Changed);
			this.ImageFileWatcher.Created += new System.IO.FileSystemEventHandler(this.ImageFileWatcher_Created);
			this.ImageFileWatcher.Deleted += new System.IO.FileSystemEventHandler(this.ImageFileWatcher_Deleted);
			this.ImageFileWatcher.Renamed += new System.IO.RenamedEventHandler(this.ImageFileWatcher_Renamed);
			// 
			// timer_UpdateEvent
			// 
			this.timer_UpdateEvent.Interval = 10;
			this.timer_UpdateEvent.Tick += new System.EventHandler(this.timer_UpdateEvent_Tick);
			// 
			// toolStrip_ImageEdit
			// 
			this.toolStrip_ImageEdit.AutoSize = false;
			this.toolStrip_ImageEdit.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStrip_ImageEdit.ImageScalingSize = new System.Drawing.Size(24, 24);
			this.toolStrip_ImageEdit.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel_Space1,
            this.toolStripButton_LaunchViewer,
            this.toolStripButton_LaunchEditor,
            this.toolStripLabel_Space2,
            this.toolStripSeparator1,
            this.toolStripLabel_Space3,
            this.toolStripDropDownButton_Rotate,
            this.toolStripLabel_Space4,
            this.toolStripButton_Setting});
			this.toolStrip_ImageEdit.Location = new System.Drawing.Point(0, 0);
			this.toolStrip_ImageEdit.Name = "toolStrip_ImageEdit";
			this.toolStrip_ImageEdit.Size = new System.Drawing.Size(834, 48);
			this.toolStrip_ImageEdit.TabIndex = 8;
			this.toolStrip_ImageEdit.Text = "toolStrip1";
			// 
			// toolStripLabel_Space1
			// 
			this.toolStripLabel_Space1.Name = "toolStripLabel_Space1";
			this.toolStripLabel_Space1.Size = new System.Drawing.Size(19, 45);
			this.toolStripLabel_Space1.Text = "    ";
			// 
			// toolStripButton_LaunchViewer
			// 
			this.toolStripButton_LaunchViewer.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_Viewer_Simple,
            this.toolStripMenuItem_Viewer_Detail});
			this.toolStripButton_LaunchViewer.Image = global::Jp.Co.Elysium.InfiPoints.PtCsLib.Properties.Resources.btn_edit_color_viewer;
			this.toolStripButton_LaunchViewer.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButton_LaunchViewer.Name = "toolStripButton_LaunchViewer";
			this.toolStripButton_LaunchViewer.Size = new System.Drawing.Size(100, 45);
			this.toolStripButton_LaunchViewer.Text = "[str]Viewer";
			// 
			// toolStripMenuItem_Viewer_Simple
			// 
			this.toolStripMenuItem_Viewer_Simple.Name = "toolStripMenuItem_Viewer_Simple";
			this.toolStripMenuItem_Viewer_Simple.Size = new System.Drawing.Size(130, 22);
			this.toolStripMenuItem_Viewer_Simple.Text = "[str]Simple";
			this.toolStripMenuItem_Viewer_Simple.Click += new System.EventHandler(this.toolStripMenuItem_Viewer_Simple_Click);
			// 
			// toolStripMenuItem_Viewer_Detail
			// 
			this.toolStripMenuItem_Viewer_Detail.Name = "toolStripMenuItem_Viewer_Detail";
			this.toolStripMenuItem_Viewer_Detail.Size = new System.Drawing.Size(130, 22);
			this.toolStripMenuItem_Viewer_Detail.Text = "[str]Detail";
			this.toolStripMenuItem_Viewer_Detail.Click += new System.EventHandler(this.toolStripMenuItem_Viewer_Detail_Click);
			// 
			// toolStripButton_LaunchEditor
			// 
			this.toolStripButton_LaunchEditor.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_Editor_Simple,
            this.toolStripMenuItem_Editor_SimpleAndDetail,
            this.toolStripMenuItem_Editor_Detail});
			this.toolStripButton_LaunchEditor.Image = global::Jp.Co.Elysium.InfiPoints.PtCsLib.Properties.Resources.btn_edit_color_editor;
			this.toolStripButton_LaunchEditor.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButton_LaunchEditor.Name = "toolStripButton_LaunchEditor";
			this.toolStripButton_LaunchEditor.Size = new System.Drawing.Size(96, 45);
			this.toolStripButton_LaunchEditor.Text = "[str]Editor";
			// 
			// toolStripMenuItem_Editor_Simple
			// 
			this.toolStripMenuItem_Editor_Simple.Name = "toolStripMenuItem_Editor_Simple";
			this.toolStripMenuItem_Editor_Simple.Size = new System.Drawing.Size(186, 22);
			this.toolStripMenuItem_Editor_Simple.Text = "[str]Simple";
			this.toolStripMenuItem_Editor_Simple.Click += new System.EventHandler(this.toolStripMenuItem_Editor_Simple_Click);
			// 
			// toolStripMenuItem_Editor_SimpleAndDetail
			// 
			this.toolStripMenuItem_Editor_SimpleAndDetail.Name = "toolStripMenuItem_Editor_SimpleAndDetail";
			this.toolStripMenuItem_Editor_SimpleAndDetail.Size = new System.Drawing.Size(186, 22);
			this.toolStripMenuItem_Editor_SimpleAndDetail.Text = "[str]Simple and Detail";
			this.toolStripMenuItem_Editor_SimpleAndDetail.Click += new System.EventHandler(this.toolStripMenuItem_Editor_SimpleAndDetail_Click);
			// 
			// toolStripMenuItem_Editor_Detail
			// 
			this.toolStripMenuItem_Editor_Detail.Name = "toolStripMenuItem_Editor_Detail";
			this.toolStripMenuItem_Editor_Detail.Size = new System.Drawing.Size(186, 22);
			this.toolStripMenuItem_Editor_Detail.Text = "[str]Detail";
			this.toolStripMenuItem_Editor_Detail.Click += new System.EventHandler(this.toolStripMenuItem_Editor_Detail_Click);
			// 
			// toolStripLabel_Space2
			// 
			this.toolStripLabel_Space2.Name = "toolStripLabel_Space2";
			this.toolStripLabel_Space2.Size = new System.Drawing.Size(19, 45);
			this.toolStripLabel_Space2.Text = "    ";
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 48);
			// 
			// toolStripLabel_Space3
			// 
			this.toolStripLabel_Space3.Name = "toolStripLabel_Space3";
			this.toolStripLabel_Space3.Size = new System.Drawing.Size(19, 45);
			this.toolStripLabel_Space3.Text = "    ";
			// 
			// toolStripDropDownButton_Rotate
			// 
			this.toolStripDropDownButton_Rotate.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_RotateRight90,
            this.toolStripSeparator2,
            this.toolStripMenuItem_FlipHorizontal,
            this.toolStripMenuItem_FlipVertical});
			this.toolStripDropDownButton_Rotate.Image = global::Jp.Co.Elysium.InfiPoints.PtCsLib.Properties.Resources.btn_edit_color_rotate;
			this.toolStripDropDownButton_Rotate.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripDropDownButton_Rotate.Name = "toolStripDropDownButton_Rotate";
			this.toolStripDropDownButton_Rotate.Size = new System.Drawing.Size(99, 45);
			this.toolStripDropDownButton_Rotate.Text = "[str]Rotate";
			// 
			// toolStripMenuItem_RotateRight90
			// 
			this.toolStripMenuItem_RotateRight90.Image = global::Jp.Co.Elysium.InfiPoints.PtCsLib.Properties.Resources.btn_edit_color_rotate90;
			this.toolStripMenuItem_RotateRight90.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.toolStripMenuItem_RotateRight90.Name = "toolStripMenuItem_RotateRight90";
			this.toolStripMenuItem_RotateRight90.Size = new System.Drawing.Size(249, 22);
			this.toolStripMenuItem_RotateRight90.Text = "[str]Rotate 90 Degrees Clock Wise";
			this.toolStripMenuItem_RotateRight90.Click += new System.EventHandler(this.toolStripMenuItem_RotateRight90_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(246, 6);
			// 
			// toolStripMenuItem_FlipHorizontal
			// 
			this.toolStripMenuItem_FlipHorizontal.Image = global::Jp.Co.Elysium.InfiPoints.PtCsLib.Properties.Resources.btn_edit_color_flip_horizontal;
			this.toolStripMenuItem_FlipHorizontal.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.toolStripMenuItem_FlipHorizontal.Name = "toolStripMenuItem_FlipHorizontal";
			this.toolStripMenuItem_FlipHorizontal.Size = new System.Drawing.Size(249, 22);
			this.toolStripMenuItem_FlipHorizontal.Text = "[str]Flip Horizontal";
			this.toolStripMenuItem_FlipHorizontal.Click += new System.EventHandler(this.toolStripMenuItem_FlipHorizontal_Click);
			// 
			// toolStripMenuItem_FlipVertical
			// 
			this.toolStripMenuItem_FlipVertical.Image = global::Jp.Co.Elysium.InfiPoints.PtCsLib.Properties.Resources.btn_edit_color_flip_vertical;
			this.toolStripMenuItem_FlipVertical.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.toolStripMenuItem_FlipVertical.Name = "toolStripMenuItem_FlipVertical";
			this.toolStripMenuItem_FlipVertical.Size = new System.Drawing.Size(249, 22);
			this.toolStripMenuItem_FlipVertical.Text = "[str]Flip Vertical";
			this.toolStripMenuItem_FlipVertical.Click += new System.EventHandler(this.toolStripMenuItem_FlipVertical_Click);
			// 
			// toolStripLabel_Space4
			// 
			this.toolStripLabel_Space4.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.toolStripLabel_Space4.Name = "toolStripLabel_Space4";
			this.toolStripLabel_Space4.Size = new System.Drawing.Size(19, 45);
			this.toolStripLabel_Space4.Text = "    ";
			// 
			// toolStripButton_Setting
			// 
			this.toolStripButton_Setting.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.toolStripButton_Setting.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButton_Setting.Image = global::Jp.Co.Elysium.InfiPoints.PtCsLib.Properties.Resources.btn_edit_color_setting;
			this.toolStripButton_Setting.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButton_Setting.Name = "toolStripButton_Setting";
			this.toolStripButton_Setting.Size = new System.Drawing.Size(28, 45);
			this.toolStripButton_Setting.Text = "[str]Setting";
			this.toolStripButton_Setting.Click += new System.EventHandler(this.toolStripButton_Setting_Click);
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.Controls.Add(this.listView_TextureImage);
			this.panel1.Location = new System.Drawing.Point(12, 51);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(810, 439);
			this.panel1.TabIndex = 9;
			// 
			// Form_ImageEditorForTexture
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.button_Cancel;
			this.ClientSize = new System.Drawing.Size(834, 531);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.toolStrip_ImageEdit);
			this.Controls.Add(this.button_Cancel);
			this.Controls.Add(this.button_OK);
			this.MinimumSize = new System.Drawing.Size(300, 200);
			this.Name = "Form_ImageEditorForTexture";
			this.Text = "[str]Editing Image for Coloring";
			this.Activated += new System.EventHandler(this.Form_ImageEditor_Activated);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_ImageEditor_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.ImageFileWatcher)).EndInit();
			this.toolStrip_ImageEdit.ResumeLayout(false);
			this.toolStrip_ImageEdit.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// components owns the ImageList, the timer and the context menu, and is disposed in
		/// Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button button_OK;
		private System.Windows.Forms.Button button_Cancel;
		private System.Windows.Forms.ListView listView_TextureImage;
		private System.Windows.Forms.ImageList imageList_TextureImage;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip_TextureImageList;

		/// <summary>
		/// The watcher is not added to components, so Dispose disposes it separately.
		/// </summary>
		private System.IO.FileSystemWatcher ImageFileWatcher;
		private System.Windows.Forms.ToolStrip toolStrip_ImageEdit;
		private System.Windows.Forms.ToolStripLabel toolStripLabel_Space1;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButton_Rotate;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_RotateRight90;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_FlipHorizontal;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_FlipVertical;
		private System.Windows.Forms.ToolStripButton toolStripButton_Setting;
		private System.Windows.Forms.ToolStripLabel toolStripLabel_Space4;
		private System.Windows.Forms.ToolStripLabel toolStripLabel_Space2;
		private System.Windows.Forms.ToolStripLabel toolStripLabel_Space3;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Timer timer_UpdateEvent;
		private System.Windows.Forms.ToolStripDropDownButton toolStripButton_LaunchViewer;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Viewer_Simple;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Viewer_Detail;
		private System.Windows.Forms.ToolStripDropDownButton toolStripButton_LaunchEditor;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Editor_Simple;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Editor_Detail;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Editor_SimpleAndDetail;
		#endregion 制定フォーム作成メソッド
	}
}
