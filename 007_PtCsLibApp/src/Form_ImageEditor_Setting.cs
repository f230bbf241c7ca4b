/*
 * A modal dialog for choosing an image viewer program and an image editor program, each with
 * optional launch arguments. The constructor builds the controls and then replaces their "[str]"
 * placeholder captions with localized strings. The four public properties read and write the text
 * boxes directly, so a caller sets them before showing the dialog and reads them back afterwards.
 * The two browse buttons fill the matching path box from a file picker. OK and Cancel close the
 * dialog through their DialogResult, and are also the accept and cancel buttons, so Enter and
 * Escape do the same.
 */
namespace Jp.Co.Elysium.InfiPoints.PtCsLib
{
	using System;
	using System.Drawing;
	using System.IO;
	using System.Windows.Forms;
	using Jp.Co.Elysium.InfiPoints.PtCsLib.Util;

	/// <summary>
	/// 画像エディタ設定ダイアログ
	/// </summary>
	public class Form_ImageEditor_Setting : Form
	{
		private System.ComponentModel.IContainer components;

		#region Controls

		/// <summary>ビューアアプリケーションのパスラベル [View Controls]</summary>
		private System.Windows.Forms.Label label_ViewerApp;

		/// <summary>ビューアアプリケーションのパステキストボックス [View Controls]</summary>
		private System.Windows.Forms.TextBox textBox_ViewerApp;

		/// <summary>編集アプリケーションのパスラベル [View Controls]</summary>
		private System.Windows.Forms.Label label_EditorApp;

		/// <summary>編集アプリケーションのパステキストボックス [View Controls]</summary>
		private System.Windows.Forms.TextBox textBox_EditorApp;

		/// <summary>ビューアアプリケーションの参照ボタン [View Controls]</summary>
		private System.Windows.Forms.Button button_ReferenceViewerApp;

		/// <summary>編集アプリケーションの参照ボタン [View Controls]</summary>
		private System.Windows.Forms.Button button_ReferenceEditorApp;

		/// <summary>OKボタン [View Controls]</summary>
		private System.Windows.Forms.Button button_OK;

		/// <summary>キャンセルボタン [View Controls]</summary>
		private System.Windows.Forms.Button button_Cancel;

		/// <summary>ビューアアプリケーションの起動引数項目 [View Controls]</summary>
		private System.Windows.Forms.Label label_ViewerAppArgs;
		/// <summary>ビューアアプリケーションの起動引数 [View Controls]</summary>
		private System.Windows.Forms.TextBox textBox_ViewerAppArgs;
		/// <summary>ビューアアプリケーションの起動引数の説明 [View Controls]</summary>
		private System.Windows.Forms.Label label_ViewerAppArgsDesc;
		/// <summary>編集アプリケーションの起動引数の説明 [View Controls]</summary>
		private System.Windows.Forms.Label label_EditorAppArgsDesc;
		/// <summary>編集アプリケーションの起動引数 [View Controls]</summary>
		private System.Windows.Forms.TextBox textBox_EditorAppArgs;
		/// <summary>編集アプリケーションの起動引数項目 [View Controls]</summary>
		private System.Windows.Forms.Label label_EditorAppArgs;

		#endregion

		#region constructor destructor

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public Form_ImageEditor_Setting()
		{
			// InitializeComponent must run first: it creates every control whose Text is set
			// below, so any caption line placed before it would throw NullReferenceException.
			this.InitializeComponent();

			// Most captions come from this base and class section. OK and Cancel use the shared
			// "Standard"/"Dialog" section. The keys "ReferenceBtn", "Arguments" and
			// "ArgumentsDesc" are used for both rows, so the viewer and editor rows show identical
			// button and argument text.
			string baseName = "PointCloud";
			string className = "EditPointCloudColor";

			// 編集画像設定ダイアログタイトル
			this.Text = EsLib.LoadString(baseName, className, "EditImageSettingDlgTitle");

			// OKボタン
			this.button_OK.Text = EsLib.LoadString("Standard", "Dialog", "Ok");

			// キャンセルボタン
			this.button_Cancel.Text = EsLib.LoadString("Standard", "Dialog", "Cancel");

			// 画像ビューアアプリケーション
			this.label_ViewerApp.Text = EsLib.LoadString(baseName, className, "ViewerApplication");

			// ビューアアプリケーション参照
			this.button_ReferenceViewerApp.Text = EsLib.LoadString(baseName, className, "ReferenceBtn");

			// ビューアアプリケーション起動引数
			this.label_ViewerAppArgs.Text = EsLib.LoadString(baseName, className, "Arguments");

			// ビューアアプリケーション起動引数の説明
			this.label_ViewerAppArgsDesc.Text = EsLib.LoadString(baseName, className, "ArgumentsDesc");


			// 画像編集アプリケーション
			this.label_EditorApp.Text = EsLib.LoadString(baseName, className, "EditorApplication");

			// 編集アプリケーション参照
			this.button_ReferenceEditorApp.Text = EsLib.LoadString(baseName, className, "ReferenceBtn");

			// エディタアプリケーション起動引数
			this.label_EditorAppArgs.Text = EsLib.LoadString(baseName, className, "Arguments");

			// エディタアプリケーション起動引数の説明
			this.label_EditorAppArgsDesc.Text = EsLib.LoadString(baseName, className, "ArgumentsDesc");
		}

		#endregion

		#region propaty

		/// <summary>
		/// ビューアアプリケーションのパス
		/// </summary>
		public string ViewerAppPath
		{
			// This getter returns the raw box text with no trimming or validation. It still holds
			// whatever was typed after Cancel, so the caller can tell OK from Cancel only by the
			// result of ShowDialog.
			get
			{
				return this.textBox_ViewerApp.Text;
			}
			set
			{
				this.textBox_ViewerApp.Text = value;
			}
		}

		/// <summary>
		/// ビューアアプリケーションの起動引数 
		/// </summary>
		public string ViewerAppArgs
		{
			get
			{
				return this.textBox_ViewerAppArgs.Text;
			}
			set
			{
				this.textBox_ViewerAppArgs.Text = value;
			}
		}

		/// <summary>
		/// 編集アプリケーションのパス
		/// </summary>
		public string EditorAppPath
		{
			get
			{
				return this.textBox_EditorApp.Text;
			}
			set
			{
				this.textBox_EditorApp.Text = value;
			}
		}

		/// <summary>
		/// 編集アプリケーションの起動引数 
		/// </summary>
		public string EditorAppArgs
		{
			get
			{
				return this.textBox_EditorAppArgs.Text;
			}
			set
			{
				this.textBox_EditorAppArgs.Text = value;
			}
		}

		#endregion

		#region event

		/// <summary>
		/// ビューアアプリケーションの参照ボタンクリック
		/// </summary>
		private void button_ReferenceViewerApp_Click(object sender, EventArgs e)
		{
			// The picker starts where the current text points. For an existing file such as
			// C:\Tools\view.exe it opens in C:\Tools. Any other text, whether a folder path or an
			// empty string, is passed through unchanged as the initial directory.
			OpenFileDialog openFileDialog = new OpenFileDialog();

			// 初期ディレクトリ
			openFileDialog.InitialDirectory = File.Exists(this.textBox_ViewerApp.Text) ? Path.GetDirectoryName(this.textBox_ViewerApp.Text) : this.textBox_ViewerApp.Text;

			// タイトル
			openFileDialog.Title = EsLib.LoadString("PointCloud", "EditPointCloudColor", "SelectViewerAppDesc");

			// フィルタ
			openFileDialog.Filter = "Executable file (*.exe)|*.exe|All Files (*.*)|*.*";

			// The path box is overwritten only when the user confirms a file, so cancelling the
			// picker keeps the previous path. Browsing never touches the arguments box.
			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				this.textBox_ViewerApp.Text = openFileDialog.FileName;
			}
		}

		/// <summary>
		/// 編集アプリケーションの参照ボタンクリック
		/// </summary>
		private void button_ReferenceEditorApp_Click(object sender, EventArgs e)
		{
			// This handler mirrors the viewer handler, but it reads and writes the editor path box
			// and uses the "SelectEditorAppDesc" title.
			OpenFileDialog openFileDialog = new OpenFileDialog();

			// 初期ディレクトリ
			openFileDialog.InitialDirectory = File.Exists(this.textBox_EditorApp.Text) ? Path.GetDirectoryName(this.textBox_EditorApp.Text) : this.textBox_EditorApp.Text;

			// タイトル
			openFileDialog.Title = EsLib.LoadString("PointCloud", "EditPointCloudColor", "SelectEditorAppDesc");

			// フィルタ
			openFileDialog.Filter = "Executable file (*.exe)|*.exe|All Files (*.*)|*.*";

			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				this.textBox_EditorApp.Text = openFileDialog.FileName;
			}
		}
		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The container is disposed only when disposing is true, that is, from an explicit
			// Dispose call and not from finalization.
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			// The base Form disposal releases the child controls that were added to the Controls
			// collection.
			base.Dispose(disposing);
		}


		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label_ViewerApp = new System.Windows.Forms.Label();
			this.textBox_ViewerApp = new System.Windows.Forms.TextBox();
			this.label_EditorApp = new System.Windows.Forms.Label();
			this.textBox_EditorApp = new System.Windows.Forms.TextBox();
			this.button_ReferenceViewerApp = new System.Windows.Forms.Button();
			this.button_ReferenceEditorApp = new System.Windows.Forms.Button();
			this.button_OK = new System.Windows.Forms.Button();
			this.button_Cancel = new System.Windows.Forms.Button();
			this.label_ViewerAppArgs = new System.Windows.Forms.Label();
			this.textBox_ViewerAppArgs = new System.Windows.Forms.TextBox();
			this.label_ViewerAppArgsDesc = new System.Windows.Forms.Label();
			this.label_EditorAppArgsDesc = new System.Windows.Forms.Label();
			this.textBox_EditorAppArgs = new System.Windows.Forms.TextBox();
			this.label_EditorAppArgs = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label_ViewerApp
			// 
			this.label_ViewerApp.AutoSize = true;
			this.label_ViewerApp.Location = new System.Drawing.Point(12, 11);
			this.label_ViewerApp.Name = "label_ViewerApp";
			this.label_ViewerApp.Size = new System.Drawing.Size(64, 12);
			this.label_ViewerApp.TabIndex = 2;
			this.label_ViewerApp.Text = "[str]Viewer:";
			// 
			// textBox_ViewerApp
			// 
			this.textBox_ViewerApp.Location = new System.Drawing.Point(82, 8);
			this.textBox_ViewerApp.Name = "textBox_ViewerApp";
			this.textBox_ViewerApp.Size = new System.Drawing.Size(281, 19);
			this.textBox_ViewerApp.TabIndex = 3;
			// 
			// label_EditorApp
			// 
			this.label_EditorApp.AutoSize = true;
			this.label_EditorApp.Location = new System.Drawing.Point(12, 83);
			this.label_EditorApp.Name = "label_EditorApp";
			this.label_EditorApp.Size = new System.Drawing.Size(59, 12);
			this.label_EditorApp.TabIndex = 8;
			this.label_EditorApp.Text = "[str]Editor:";
			// 
			// textBox_EditorApp
			// 
			this.textBox_EditorApp.Location = new System.Drawing.Point(82, 80);
			this.textBox_EditorApp.Name = "textBox_EditorApp";
			this.textBox_EditorApp.Size = new System.Drawing.Size(281, 19);
			this.textBox_EditorApp.TabIndex = 9;
			// 
			// button_ReferenceViewerApp
			// 
			this.button_ReferenceViewerApp.Location = new System.Drawing.Point(381, 6);
			this.button_ReferenceViewerApp.Name = "button_ReferenceViewerApp";
			this.button_ReferenceViewerApp.Size = new System.Drawing.Size(75, 23);
			this.button_ReferenceViewerApp.TabIndex = 4;
			this.button_ReferenceViewerApp.Text = "[str]ref...";
			this.button_ReferenceViewerApp.UseVisualStyleBackColor = true;
			this.button_ReferenceViewerApp.Click += new System.EventHandler(this.button_ReferenceViewerApp_Click);
			// 
			// button_ReferenceEditorApp
			// 
			this.button_ReferenceEditorApp.Location = new System.Drawing.Point(381, 78);
			this.button_ReferenceEditorApp.Name = "button_ReferenceEditorApp";
			this.button_ReferenceEditorApp.Size = new System.Drawing.Size(75, 23);
			this.button_ReferenceEditorApp.TabIndex = 10;
			this.button_ReferenceEditorApp.Text = "[str]ref...";
			this.button_ReferenceEditorApp.UseVisualStyleBackColor = true;
			this.button_ReferenceEditorApp.Click += new System.EventHandler(this.button_ReferenceEditorApp_Click);
			// 
			// button_OK
			// 
			this.button_OK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button_OK.Location = new System.Drawing.Point(301, 153);
			this.button_OK.Name = "button_OK";
			this.button_OK.Size = new System.Drawing.Size(75, 23);
			this.button_OK.TabIndex = 0;
			this.button_OK.Text = "[str]OK";
			this.button_OK.UseVisualStyleBackColor = true;
			// 
			// button_Cancel
			// 
			this.button_Cancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_Cancel.Location = new System.Drawing.Point(382, 153);
			this.button_Cancel.Name = "button_Cancel";
			this.button_Cancel.Size = new System.Drawing.Size(75, 23);
			this.button_Cancel.TabIndex = 1;
			this.button_Cancel.Text = "[str]Cancel";
			this.button_Cancel.UseVisualStyleBackColor = true;
			// 
			// label_ViewerAppArgs
			// 
			this.label_ViewerAppArgs.AutoSize = true;
			this.label_ViewerAppArgs.Location = new System.Drawing.Point(35, 36);
			this.label_ViewerAppArgs.Name = "label_ViewerAppArgs";
			this.label_ViewerAppArgs.Size = new System.Drawing.Size(125, 12);
			this.label_ViewerAppArgs.TabIndex = 5;
			this.label_ViewerAppArgs.Text = "[str]Arguments (option)";
			// 
			// textBox_ViewerAppArgs
			// 
			this.textBox_ViewerAppArgs.Location = new System.Drawing.Point(147, 33);
			this.textBox_ViewerAppArgs.Name = "textBox_ViewerAppArgs";
			this.textBox_ViewerAppArgs.Size = new System.Drawing.Size(309, 19);
			this.textBox_ViewerAppArgs.TabIndex = 6;
			// 
			// label_ViewerAppArgsDesc
			// 
			this.label_ViewerAppArgsDesc.AutoSize = true;
			this.label_ViewerAppArgsDesc.Location = new System.Drawing.Point(145, 55);
			this.label_ViewerAppArgsDesc.Name = "label_ViewerAppArgsDesc";
			this.label_ViewerAppArgsDesc.Size = new System.Drawing.Size(138, 12);
			this.label_ViewerAppArgsDesc.TabIndex = 7;
			this.label_ViewerAppArgsDesc.Text = "[str](%F = Image file path)";
			// 
			// label_EditorAppArgsDesc
			// 
			this.label_EditorAppArgsDesc.AutoSize = true;
			this.label_EditorAppArgsDesc.Location = new System.Drawing.Point(145, 127);
			this.label_EditorAppArgsDesc.Name = "label_EditorAppArgsDesc";
			this.label_EditorAppArgsDesc.Size = new System.Drawing.Size(138, 12);
			this.label_EditorAppArgsDesc.TabIndex = 13;
			this.label_EditorAppArgsDesc.Text = "[str](%F = Image file path)";
			// 
			// textBox_EditorAppArgs
			// 
			this.textBox_EditorAppArgs.Location = new System.Drawing.Point(147, 105);
			this.textBox_EditorAppArgs.Name = "textBox_EditorAppArgs";
			this.textBox_EditorAppArgs.Size = new System.Drawing.Size(309, 19);
			this.textBox_EditorAppArgs.TabIndex = 12;
			// 
			// label_EditorAppArgs
			// 
			this.label_EditorAppArgs.AutoSize = true;
			this.label_EditorAppArgs.Location = new System.Drawing.Point(35, 108);
			this.label_EditorAppArgs.Name = "label_EditorAppArgs";
			this.label_EditorAppArgs.Size = new System.Drawing.Size(125, 12);
			this.label_EditorAppArgs.TabIndex = 11;
			this.label_EditorAppArgs.Text = "[str]Arguments (option)";
			// 
			// Form_ImageEditor_Setting
			// 
			this.AcceptButton = this.button_OK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.button_Cancel;
			this.ClientSize = new System.Drawing.Size(469, 188);
			this.Controls.Add(this.label_EditorAppArgsDesc);
			this.Controls.Add(this.textBox_EditorAppArgs);
			this.Controls.Add(this.label_EditorAppArgs);
			this.Controls.Add(this.label_ViewerAppArgsDesc);
			this.Controls.Add(this.textBox_ViewerAppArgs);
			this.Controls.Add(this.label_ViewerAppArgs);
			this.Controls.Add(this.button_Cancel);
			this.Controls.Add(this.button_OK);
			this.Controls.Add(this.button_ReferenceEditorApp);
			this.Controls.Add(this.button_ReferenceViewerApp);
			this.Controls.Add(this.textBox_EditorApp);
			this.Controls.Add(this.label_EditorApp);
			this.Controls.Add(this.textBox_ViewerApp);
			this.Controls.Add(this.label_ViewerApp);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Form_ImageEditor_Setting";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "[str]Setting";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
