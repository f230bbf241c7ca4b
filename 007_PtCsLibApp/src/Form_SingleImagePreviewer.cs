/*
 * Shows the single image named by ImageFilePath in the INI file's SingleImagePreview section. The
 * image fills the window and scales with it, and the window title is the file's name. An image
 * that cannot be read is logged, and the process exits with -1000.
 */
using Jp.Co.Elysium.InfiPoints.PtCsLib.Util;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Jp.Co.Elysium.InfiPoints.PtCsLib
{
	/// <summary>
	/// 単一画像プレビューア（[SingleImagePreview] ImageFilePath の画像をウィンドウに合わせて表示する）
	/// </summary>
	public class Form_SingleImagePreviewer : Form
	{
		/// <summary>
		/// 設定ファイルのセクション・キー定義
		/// </summary>
		private static class ConfigKey
		{
			public const string SingleImagePreviewSection = "SingleImagePreview";
			public const string ImageFilePathKey = "ImageFilePath";
		}

		/// <summary>画像表示 [View Controls]</summary>
		private PictureBox pictureBox_Image;

		public Form_SingleImagePreviewer()
		{
			InitializeComponent();

			string imageFilePath = "";
			EsLib.ReadConfig(ConfigKey.SingleImagePreviewSection, ConfigKey.ImageFilePathKey, ref imageFilePath, Program.PtCsLibIniPath);
			try
			{
				// 表示中もファイルを掴まないように複製して保持する
				using (var fs = new FileStream(imageFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				using (var image = Image.FromStream(fs))
				{
					// The copy stays valid after the stream is closed. FileShare.ReadWrite lets
					// other programs keep writing the file while it is being read.
					pictureBox_Image.Image = new Bitmap(image);
				}
			}
			catch (Exception e)
			{
				// 画像が読めないのは設定エラーとして終了する
				Program.Logger.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, e.ToString());
				Program.Logger.Flush();
				// The same exit code the image editor uses when its INI settings are unusable.
				Environment.Exit(-1000);
			}
			this.Text = Path.GetFileName(imageFilePath);
		}

		/// <summary>
		/// Fill docking and Zoom mode scale the image with the window while keeping its aspect
		/// ratio.
		/// </summary>
		private void InitializeComponent()
		{
			this.pictureBox_Image = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox_Image)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBox_Image
			// 
			this.pictureBox_Image.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pictureBox_Image.Name = "pictureBox_Image";
			this.pictureBox_Image.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			// 
			// Form_SingleImagePreviewer
			// 
			this.ClientSize = new System.Drawing.Size(640, 480);
			this.Controls.Add(this.pictureBox_Image);
			this.Name = "Form_SingleImagePreviewer";
			((System.ComponentModel.ISupportInitialize)(this.pictureBox_Image)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
