namespace Jp.Co.Elysium.InfiPoints.PtCsLib
{
    public partial class Form_ImageSelector
    {
        private System.ComponentModel.IContainer components = null;

        /// <param name="disposing"> true マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.listView_SelectImage = new System.Windows.Forms.ListView();
            this.pictureBox_SelectedImage = new System.Windows.Forms.PictureBox();
            this.button_Previous = new System.Windows.Forms.Button();
            this.button_Next = new System.Windows.Forms.Button();
            this.checkBox_useImage = new System.Windows.Forms.CheckBox();
            this.button_OK = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.label_Line = new System.Windows.Forms.Label();
            this.timer_AdditionalLoading = new System.Windows.Forms.Timer(this.components);
            this.label_Loading = new System.Windows.Forms.Label();
            this.button_Skip = new System.Windows.Forms.Button();
            this.checkBox_ApplyAll = new System.Windows.Forms.CheckBox();
            this.button_Retry = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_SelectedImage)).BeginInit();
            this.SuspendLayout();
            // 
            // listView_SelectImage
            // 
            this.listView_SelectImage.HideSelection = false;
            this.listView_SelectImage.Location = new System.Drawing.Point(12, 12);
            this.listView_SelectImage.Name = "listView_SelectImage";
            this.listView_SelectImage.Size = new System.Drawing.Size(181, 465);
            this.listView_SelectImage.TabIndex = 0;
            this.listView_SelectImage.UseCompatibleStateImageBehavior = false;
            this.listView_SelectImage.SelectedIndexChanged += new System.EventHandler(this.listView_SelectImage_SelectedIndexChanged);
            // 
            // pictureBox_SelectedImage
            // 
            this.pictureBox_SelectedImage.Location = new System.Drawing.Point(214, 12);
            this.pictureBox_SelectedImage.Name = "pictureBox_SelectedImage";
            this.pictureBox_SelectedImage.Size = new System.Drawing.Size(420, 436);
            this.pictureBox_SelectedImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox_SelectedImage.TabIndex = 1;
            this.pictureBox_SelectedImage.TabStop = false;
            // 
            // button_Previous
            // 
            this.button_Previous.Location = new System.Drawing.Point(333, 454);
            this.button_Previous.Name = "button_Previous";
            this.button_Previous.Size = new System.Drawing.Size(75, 23);
            this.button_Previous.TabIndex = 2;
            this.button_Previous.Text = "Previous";
            this.button_Previous.UseVisualStyleBackColor = true;
            this.button_Previous.Click += new System.EventHandler(this.button_Previous_Click);
            // 
            // button_Next
            // 
            this.button_Next.Location = new System.Drawing.Point(414, 454);
            this.button_Next.Name = "button_Next";
            this.button_Next.Size = new System.Drawing.Size(75, 23);
            this.button_Next.TabIndex = 3;
            this.button_Next.Text = "Next";
            this.button_Next.UseVisualStyleBackColor = true;
            this.button_Next.Click += new System.EventHandler(this.button_Next_Click);
            // 
            // checkBox_useImage
            // 
            this.checkBox_useImage.AutoSize = true;
            this.checkBox_useImage.Location = new System.Drawing.Point(520, 457);
            this.checkBox_useImage.Name = "checkBox_useImage";
            this.checkBox_useImage.Size = new System.Drawing.Size(101, 16);
            this.checkBox_useImage.TabIndex = 4;
            this.checkBox_useImage.Text = "Use this image";
            this.checkBox_useImage.UseVisualStyleBackColor = true;
            this.checkBox_useImage.CheckedChanged += new System.EventHandler(this.checkBox_useImage_CheckedChanged);
            // 
            // button_OK
            // 
            this.button_OK.Location = new System.Drawing.Point(416, 496);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(75, 23);
            this.button_OK.TabIndex = 5;
            this.button_OK.Text = "OK";
            this.button_OK.UseVisualStyleBackColor = true;
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // button_Cancel
            // 
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.Location = new System.Drawing.Point(570, 496);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(75, 23);
            this.button_Cancel.TabIndex = 6;
            this.button_Cancel.Text = "Cancel";
            this.button_Cancel.UseVisualStyleBackColor = true;
            this.button_Cancel.Click += new System.EventHandler(this.button_Cancel_Click);
            // 
            // label_Line
            // 
            this.label_Line.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label_Line.Location = new System.Drawing.Point(10, 490);
            this.label_Line.Name = "label_Line";
            this.label_Line.Size = new System.Drawing.Size(640, 2);
            this.label_Line.TabIndex = 7;
            // 
            // timer_AdditionalLoading
            // 
            this.timer_AdditionalLoading.Interval = 1000;
            this.timer_AdditionalLoading.Tick += new System.EventHandler(this.timer_AdditionalLoading_Tick);
            // 
            // label_Loading
            // 
            this.label_Loading.AutoSize = true;
            this.label_Loading.Location = new System.Drawing.Point(199, 465);
            this.label_Loading.Name = "label_Loading";
            this.label_Loading.Size = new System.Drawing.Size(117, 12);
            this.label_Loading.TabIndex = 8;
            this.label_Loading.Text = "Creating the preview...";
            this.label_Loading.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label_Loading.Visible = false;
            // 
            // button_Skip
            // 
            this.button_Skip.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Skip.Location = new System.Drawing.Point(493, 496);
            this.button_Skip.Name = "button_Skip";
            this.button_Skip.Size = new System.Drawing.Size(75, 23);
            this.button_Skip.TabIndex = 9;
            this.button_Skip.Text = "Skip";
            this.button_Skip.UseVisualStyleBackColor = true;
            this.button_Skip.Click += new System.EventHandler(this.button_Skip_Click);
            // 
            // checkBox_ApplyAll
            // 
            this.checkBox_ApplyAll.AutoSize = true;
            this.checkBox_ApplyAll.Location = new System.Drawing.Point(12, 500);
            this.checkBox_ApplyAll.Name = "checkBox_ApplyAll";
            this.checkBox_ApplyAll.Size = new System.Drawing.Size(190, 16);
            this.checkBox_ApplyAll.TabIndex = 10;
            this.checkBox_ApplyAll.Text = "Apply this selection to all future";
            this.checkBox_ApplyAll.UseVisualStyleBackColor = true;
            this.checkBox_ApplyAll.CheckedChanged += new System.EventHandler(this.checkBox_ApplyAll_CheckedChanged);
            // 
            // button_Retry
            // 
            this.button_Retry.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Retry.Location = new System.Drawing.Point(339, 496);
            this.button_Retry.Name = "button_Retry";
            this.button_Retry.Size = new System.Drawing.Size(75, 23);
            this.button_Retry.TabIndex = 11;
            this.button_Retry.Text = "Retry";
            this.button_Retry.UseVisualStyleBackColor = true;
            this.button_Retry.Click += new System.EventHandler(this.button_Retry_Click);
            // 
            // Form_ImageSelector
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button_Cancel;
            this.ClientSize = new System.Drawing.Size(654, 524);
            this.Controls.Add(this.button_Retry);
            this.Controls.Add(this.checkBox_ApplyAll);
            this.Controls.Add(this.button_Skip);
            this.Controls.Add(this.label_Loading);
            this.Controls.Add(this.label_Line);
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.checkBox_useImage);
            this.Controls.Add(this.button_Next);
            this.Controls.Add(this.button_Previous);
            this.Controls.Add(this.pictureBox_SelectedImage);
            this.Controls.Add(this.listView_SelectImage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "Form_ImageSelector";
            this.Text = "Check Images to adopt";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_ImageSelector_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_SelectedImage)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ListView listView_SelectImage;
        private System.Windows.Forms.PictureBox pictureBox_SelectedImage;
        private System.Windows.Forms.Button button_Previous;
        private System.Windows.Forms.Button button_Next;
        private System.Windows.Forms.CheckBox checkBox_useImage;
        private System.Windows.Forms.Button button_OK;
        private System.Windows.Forms.Button button_Cancel;
        private System.Windows.Forms.Label label_Line;
        private System.Windows.Forms.Timer timer_AdditionalLoading;
        private System.Windows.Forms.Label label_Loading;
        private System.Windows.Forms.Button button_Skip;
        private System.Windows.Forms.CheckBox checkBox_ApplyAll;
        private System.Windows.Forms.Button button_Retry;
    }
}
