/*
 * Lists the images in a folder named in the INI file as 64×64 thumbnails and opens the selected
 * ones in a configured viewer or editor. The constructor loads the ImageEdit section, exits the
 * process with -1000 when the folder setting is empty or missing, and adds a list item only for
 * files that load as images. ExecuteApplication builds one command line from the selected paths,
 * or opens each file with its default application when no program path is set. The settings dialog
 * edits the four application values and writes them back to the INI. Closing asks for
 * confirmation, and ExitOK, set by the OK and Cancel buttons before Close, picks the question and
 * the exit code.
 */
using Jp.Co.Elysium.InfiPoints.PtCsLib.Util;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Jp.Co.Elysium.InfiPoints.PtCsLib
{
	/// <summary>
	/// 画像エディタ（ImageFolder の画像を一覧し、外部アプリケーションで表示・編集する）
	/// </summary>
	public class Form_ImageEditor : Form
	{
		/// <summary>
		/// サムネイルの幅
		/// </summary>
		private const int ThumbnailWidth = 64;

		/// <summary>
		/// サムネイルの高さ
		/// </summary>
		private const int ThumbnailHeight = 64;

		/// <summary>
		/// 設定ファイルのセクション・キー定義
		/// </summary>
		private static class ConfigKey
		{
			public const string ImageEditSection = "ImageEdit";
			public const string ImageFolderKey = "ImageFolder";
			public const string ViewAppPathKey = "ViewAppPath";
			public const string ViewAppArgsKey = "ViewAppArgs";
			public const string EditAppPathKey = "EditAppPath";
			public const string EditAppArgsKey = "EditAppArgs";
		}

		/// <summary>
		/// 画像が格納されているフォルダパス
		/// </summary>
		private string ImageDirectory { get; set; }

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
		/// 『OK』ボタンを押したかどうかのフラグ
		/// </summary>
		private bool ExitOK { get; set; }

		/// <summary>
		/// Environment.Exit here ends the process before the form is ever shown.
		/// </summary>
		public Form_ImageEditor()
		{
			InitializeComponent();

			// INIファイルのロード
			if (LoadConfig() == false)
			{
				// ロードに失敗したときは、Iniファイルチェックエラーで終了
				Environment.Exit(-1000);
			}

			// 言語対応.
			this.Text = EsLib.LoadString("PointCloud", "EditPointCloudColor", "Title");
			button_OK.Text = EsLib.LoadString("Standard", "Dialog", "Ok");
			button_Cancel.Text = EsLib.LoadString("Standard", "Dialog", "Cancel");
			toolStripButton_LaunchViewer.Text = EsLib.LoadString("PointCloud", "EditPointCloudColor", "ToolbarMenuViewer");
			toolStripButton_LaunchViewer.ToolTipText = EsLib.LoadString("PointCloud", "EditPointCloudColor", "ToolbarMenuViewerTooltip");
			toolStripButton_LaunchEditor.Text = EsLib.LoadString("PointCloud", "EditPointCloudColor", "ToolbarMenuEdit");
			toolStripButton_LaunchEditor.ToolTipText = EsLib.LoadString("PointCloud", "EditPointCloudColor", "ToolbarMenuEditTooltip");
			toolStripButton_Setting.Text = EsLib.LoadString("PointCloud", "EditPointCloudColor", "ToolbarMenuSetting");

			// フォルダの画像をサムネイルで一覧する（画像として読めないファイルは除く）
			imageList_Image.ImageSize = new Size(ThumbnailWidth, ThumbnailHeight);
			// Only files directly in the folder are listed, of any extension, in case-insensitive
			// order: "b.png" and "A.png" list as A.png, then b.png.
			foreach (var imagePath in Directory.GetFiles(ImageDirectory).OrderBy(path => path, StringComparer.OrdinalIgnoreCase))
			{
				try
				{
					// A file that cannot be read as an image throws here. It is logged and
					// skipped, adding neither a thumbnail nor an item.
					imageList_Image.Images.Add(CreateThumbnail(imagePath));
				}
				catch (Exception e)
				{
					Program.Logger.TraceEvent(TraceEventType.Warning, 0, e.ToString());
					Program.Logger.Flush();
					continue;
				}
				// Count - 1 is the thumbnail just added. This holds only because a failed file
				// adds nothing to either list.
				var item = new ListViewItem(Path.GetFileName(imagePath), imageList_Image.Images.Count - 1);
				// The full path in Tag is what ExecuteApplication later launches.
				item.Tag = imagePath;
				listView_Image.Items.Add(item);
			}

			// Nothing is selected yet, so the viewer and editor buttons start disabled.
			UpdateWindowState();
		}

		/// <summary>
		/// INI情報ロード
		/// </summary>
		/// <returns></returns>
		private bool LoadConfig()
		{
			// Each setting starts empty and is filled by reference from the same INI section.
			string imageFolder = "";
			EsLib.ReadConfig(ConfigKey.ImageEditSection, ConfigKey.ImageFolderKey, ref imageFolder, Program.PtCsLibIniPath);
			string viewAppPath = "";
			EsLib.ReadConfig(ConfigKey.ImageEditSection, ConfigKey.ViewAppPathKey, ref viewAppPath, Program.PtCsLibIniPath);
			string viewAppArgs = "";
			EsLib.ReadConfig(ConfigKey.ImageEditSection, ConfigKey.ViewAppArgsKey, ref viewAppArgs, Program.PtCsLibIniPath);
			string editAppPath = "";
			EsLib.ReadConfig(ConfigKey.ImageEditSection, ConfigKey.EditAppPathKey, ref editAppPath, Program.PtCsLibIniPath);
			string editAppArgs = "";
			EsLib.ReadConfig(ConfigKey.ImageEditSection, ConfigKey.EditAppArgsKey, ref editAppArgs, Program.PtCsLibIniPath);

			ImageDirectory = imageFolder;
			ImageViewApplicationPath = viewAppPath;
			ImageViewApplicationArgs = viewAppArgs;
			ImageEditApplicationPath = editAppPath;
			ImageEditApplicationArgs = editAppArgs;

			// Only the image folder is required. Empty application paths are allowed and mean the
			// default application.
			return !string.IsNullOrEmpty(ImageDirectory) && Directory.Exists(ImageDirectory);
		}

		/// <summary>
		/// サムネイルを作成する（白地に縦横比を保って中央に描く）
		/// </summary>
		/// <param name="imagePath">画像ファイルパス</param>
		/// <returns>サムネイル画像</returns>
		private static Image CreateThumbnail(string imagePath)
		{
			// Every thumbnail has the same fixed size as the ImageList, whatever the source size.
			Bitmap result = new Bitmap(ThumbnailWidth, ThumbnailHeight);
			try
			{
				using (var g = Graphics.FromImage(result))
				using (var baseImage = Image.FromFile(imagePath))
				{
					g.Clear(Color.White);
					// Never enlarges. A 200×100 image gives scale min(1, 0.32, 0.64) = 0.32, drawn
					// at 64×32 at (0, 16). A 32×16 image keeps scale 1 and is drawn at 32×16 at
					// (16, 24).
					double scale = Math.Min(1.0, Math.Min((double)ThumbnailWidth / baseImage.Width, (double)ThumbnailHeight / baseImage.Height));
					int picWidth = (int)(baseImage.Width * scale);
					int picHeight = (int)(baseImage.Height * scale);
					g.DrawImage(baseImage, (ThumbnailWidth - picWidth) / 2, (ThumbnailHeight - picHeight) / 2, picWidth, picHeight);
				}
			}
			catch
			{
				// 読めない画像のサムネイルは破棄する
				result.Dispose();
				// The exception is rethrown so the constructor skips the file.
				throw;
			}
			return result;
		}

		/// <summary>
		/// アプリケーションの実行（「%F」で対象ファイルを全て列挙)
		/// </summary>
		/// <param name="appPath">アプリケーションのパス(無指定なら既定のアプリケーションを実行）</param>
		/// <param name="appArg">引数</param>
		private void ExecuteApplication(string appPath, string appArg)
		{
			// Selected files deleted since the listing are dropped. If none remain, nothing is
			// started.
			var files = listView_Image.SelectedItems.Cast<ListViewItem>().Select(item => (string)item.Tag).Where(File.Exists).ToList();
			if (files.Count < 1)
			{
				return;
			}

			try
			{
				// アプリケーション未指定の場合は既定のアプリケーションで開く
				if (string.IsNullOrEmpty(appPath))
				{
					// With no program set, each file is opened separately by the shell.
					files.ForEach(file => Process.Start(file)?.Dispose());
					return;
				}

				// Every path is quoted and followed by a space: "a.png" "b.png" with a trailing
				// space.
				var fileList = string.Concat(files.Select(file => "\"" + file + "\" "));
				var arguments = appArg ?? "";
				// Every "%F" is replaced by the list, so "-open %F" becomes -open "a.png" "b.png".
				// Without %F the list is appended after a space, which gives a leading space when
				// there are no arguments.
				arguments = arguments.Contains("%F") ? arguments.Replace("%F", fileList) : arguments + " " + fileList;
				Process.Start(new ProcessStartInfo(appPath, arguments))?.Dispose();
			}
			catch
			{
				// Any failure to start shows one generic error message.
				string err_msg = EsLib.LoadString("PointCloud", "EditPointCloudColor", "ErrorCannotStartApplication");
				string capt = EsLib.LoadString("PointCloud", "EditPointCloudColor", "ErrorCaption");
				MessageBox.Show(err_msg, capt, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// 設定項目に表示・編集アプリケーションのパスと引数を登録
		/// </summary>
		private void OpenSettingForm()
		{
			using (var form = new Form_ImageEditor_Setting())
			{
				form.StartPosition = FormStartPosition.CenterParent;

				form.ViewerAppPath = ImageViewApplicationPath;
				form.ViewerAppArgs = ImageViewApplicationArgs;
				form.EditorAppPath = ImageEditApplicationPath;
				form.EditorAppArgs = ImageEditApplicationArgs;
				// Edits in the dialog are kept, and written to the INI, only when it closes with
				// OK. The ImageFolder key is never rewritten.
				if (form.ShowDialog(this) == DialogResult.OK)
				{
					ImageViewApplicationPath = form.ViewerAppPath;
					ImageViewApplicationArgs = form.ViewerAppArgs;
					ImageEditApplicationPath = form.EditorAppPath;
					ImageEditApplicationArgs = form.EditorAppArgs;

					EsLib.WriteConfig(ConfigKey.ImageEditSection, ConfigKey.ViewAppPathKey, ImageViewApplicationPath, Program.PtCsLibIniPath);
					EsLib.WriteConfig(ConfigKey.ImageEditSection, ConfigKey.ViewAppArgsKey, ImageViewApplicationArgs, Program.PtCsLibIniPath);
					EsLib.WriteConfig(ConfigKey.ImageEditSection, ConfigKey.EditAppPathKey, ImageEditApplicationPath, Program.PtCsLibIniPath);
					EsLib.WriteConfig(ConfigKey.ImageEditSection, ConfigKey.EditAppArgsKey, ImageEditApplicationArgs, Program.PtCsLibIniPath);
				}
			}
		}

		/// <summary>
		/// ウィンドウ状態を反映する
		/// </summary>
		private void UpdateWindowState()
		{
			// The viewer and editor buttons are enabled only while at least one item is selected.
			var existsSelectedImage = listView_Image.SelectedItems.Count > 0;
			toolStripButton_LaunchViewer.Enabled = existsSelectedImage;
			toolStripButton_LaunchEditor.Enabled = existsSelectedImage;
		}

		private void button_OK_Click(object sender, EventArgs e)
		{
			// ExitOK must be set before Close, because FormClosing reads it. A title-bar close
			// leaves it false and is handled as cancel.
			ExitOK = true;
			Close();
		}

		private void button_Cancel_Click(object sender, EventArgs e)
		{
			ExitOK = false;
			Close();
		}

		private void toolStripButton_LaunchViewer_Click(object sender, EventArgs e)
		{
			ExecuteApplication(ImageViewApplicationPath, ImageViewApplicationArgs);
		}

		private void toolStripButton_LaunchEditor_Click(object sender, EventArgs e)
		{
			ExecuteApplication(ImageEditApplicationPath, ImageEditApplicationArgs);
		}

		private void toolStripButton_Setting_Click(object sender, EventArgs e)
		{
			OpenSettingForm();
		}

		private void listView_Image_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateWindowState();
		}

		/// <summary>
		/// 『OK』『キャンセル』のどちらで閉じるかはExitOKフラグで判定する
		/// </summary>
		private void Form_ImageEditor_FormClosing(object sender, FormClosingEventArgs e)
		{
			// ExitOKはFormClosingの最初でリセットする
			bool isExitOK = ExitOK;
			// If the user declines, a later title-bar close asks the cancel question instead of
			// reusing OK.
			ExitOK = false;

			string queryKey = isExitOK ? "OkConfirm" : "CancelConfirm";
			string queryMessage = EsLib.LoadString("PointCloud", "EditPointCloudColor", queryKey + "Message");
			string queryCaption = EsLib.LoadString("PointCloud", "EditPointCloudColor", queryKey + "Caption");
			if (MessageBox.Show(queryMessage, queryCaption, MessageBoxButtons.YesNo) != DialogResult.Yes)
			{
				// Answering No keeps the form open.
				e.Cancel = true;
				return;
			}

			// Records 0 for OK and 100 for cancel in Environment.ExitCode.
			Environment.ExitCode = isExitOK ? 0 : 100;
		}

		/// <summary>
		/// Activating a list item, such as by double-clicking it, runs the viewer handler.
		/// HideSelection is false so the selection stays visible while the toolbar has focus.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.button_OK = new Button();
			this.button_Cancel = new Button();
			this.listView_Image = new ListView();
			this.imageList_Image = new ImageList(this.components);
			this.toolStrip_ImageEdit = new ToolStrip();
			this.toolStripButton_LaunchViewer = new ToolStripButton();
			this.toolStripButton_LaunchEditor = new ToolStripButton();
			this.toolStripButton_Setting = new ToolStripButton();
			this.toolStrip_ImageEdit.SuspendLayout();
			this.SuspendLayout();
			this.button_OK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.button_OK.Location = new Point(666, 496);
			this.button_OK.Size = new Size(75, 23);
			this.button_OK.Click += new EventHandler(this.button_OK_Click);
			this.button_Cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.button_Cancel.Location = new Point(747, 496);
			this.button_Cancel.Size = new Size(75, 23);
			this.button_Cancel.Click += new EventHandler(this.button_Cancel_Click);
			this.listView_Image.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.listView_Image.HideSelection = false;
			this.listView_Image.LargeImageList = this.imageList_Image;
			this.listView_Image.Location = new Point(12, 51);
			this.listView_Image.Size = new Size(810, 439);
			this.listView_Image.ItemActivate += new EventHandler(this.toolStripButton_LaunchViewer_Click);
			this.listView_Image.SelectedIndexChanged += new EventHandler(this.listView_Image_SelectedIndexChanged);
			this.imageList_Image.ColorDepth = ColorDepth.Depth32Bit;
			this.toolStrip_ImageEdit.AutoSize = false;
			this.toolStrip_ImageEdit.GripStyle = ToolStripGripStyle.Hidden;
			this.toolStrip_ImageEdit.ImageScalingSize = new Size(24, 24);
			this.toolStrip_ImageEdit.Items.AddRange(new ToolStripItem[] {
			this.toolStripButton_LaunchViewer,
			this.toolStripButton_LaunchEditor,
			this.toolStripButton_Setting});
			this.toolStrip_ImageEdit.Size = new Size(834, 48);
			this.toolStripButton_LaunchViewer.Image = Properties.Resources.btn_edit_color_viewer;
			this.toolStripButton_LaunchViewer.Click += new EventHandler(this.toolStripButton_LaunchViewer_Click);
			this.toolStripButton_LaunchEditor.Image = Properties.Resources.btn_edit_color_editor;
			this.toolStripButton_LaunchEditor.Click += new EventHandler(this.toolStripButton_LaunchEditor_Click);
			this.toolStripButton_Setting.Alignment = ToolStripItemAlignment.Right;
			this.toolStripButton_Setting.Image = Properties.Resources.btn_edit_color_setting;
			this.toolStripButton_Setting.Click += new EventHandler(this.toolStripButton_Setting_Click);
			this.AutoScaleDimensions = new SizeF(6F, 12F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(834, 531);
			this.Controls.Add(this.listView_Image);
			this.Controls.Add(this.toolStrip_ImageEdit);
			this.Controls.Add(this.button_Cancel);
			this.Controls.Add(this.button_OK);
			this.MinimumSize = new Size(300, 200);
			this.FormClosing += new FormClosingEventHandler(this.Form_ImageEditor_FormClosing);
			this.toolStrip_ImageEdit.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Owns imageList_Image, which is disposed through it in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private Button button_OK;
		private Button button_Cancel;
		private ListView listView_Image;
		private ImageList imageList_Image;
		private ToolStrip toolStrip_ImageEdit;
		private ToolStripButton toolStripButton_LaunchViewer;
		private ToolStripButton toolStripButton_LaunchEditor;
		private ToolStripButton toolStripButton_Setting;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
