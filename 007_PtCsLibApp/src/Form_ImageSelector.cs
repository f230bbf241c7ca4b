/*
 * Shows the images listed in a JSON image-info file so the user can choose which ones to use, then
 * reports the choice through the INI file, the rewritten image-info file and the process exit
 * code. The constructor reads the mode and file path from the INI file, loads images in file order
 * up to the first entry whose ready file is missing or whose image fails to load, and fills the
 * list view. A ModeInterface instance (Inpaint or Texture) decides which controls are shown,
 * whether use flags are per-image check boxes or a single selection, and how thumbnails and labels
 * look. In Texture mode a timer keeps loading images as their ready files appear. FormClosing
 * handles every exit: it confirms the choice, writes the Skip, Retry or ApplyToAll keys and the
 * image-info file, and sets the exit code.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using System.IO;
using System.Windows.Forms;

using Newtonsoft.Json.Linq;
using Jp.Co.Elysium.InfiPoints.PtCsLib.Util;

namespace Jp.Co.Elysium.InfiPoints.PtCsLib
{
    public partial class Form_ImageSelector : Form
    {
        public Form_ImageSelector()
        {
            this.ExitOK = false;
            InitializeComponent();
            // LoadConfig must run first because it creates Mode and sets ImageInfoFile, which
            // LoadImageInfoFile and every later step read. If it fails, the process ends at once
            // with code -1000 and the form is never shown.
            if (!this.LoadConfig())
            {
                Environment.Exit(-1000);
            }

            // Fails when the JSON object is empty or when not even the first image could be
            // loaded. The steps below read LoadedImages[0] and LoadedUseImage[0], so they must not
            // run with empty lists.
            if (!LoadImageInfoFile())
            {
                Environment.Exit(-1000);
            }

            // The title and the cancel caption depend on the mode, and Texture uses the AbortBtn
            // string. The other captions come from fixed resource keys.
            this.Text = this.Mode.GetTitleText();
            this.button_OK.Text = EsLib.LoadString("PointCloud", "ImageSelectDialog", "OkBtn");
            this.button_Skip.Text = EsLib.LoadString("PointCloud", "ImageSelectDialog", "SkipBtn");
            this.button_Cancel.Text = this.Mode.GetCancelText();
            this.button_Retry.Text = EsLib.LoadString("PointCloud", "ImageSelectDialog", "RetryBtn");
            this.checkBox_useImage.Text = EsLib.LoadString("PointCloud", "ImageSelectDialog", "CheckBoxUseThisImage");
            this.button_Previous.Text = EsLib.LoadString("Standard", "Dialog", "Previous");
            this.button_Next.Text = EsLib.LoadString("Standard", "Dialog", "Next");
            this.label_Loading.Text = EsLib.LoadString("PointCloud", "ImageSelectDialog", "Loading");
            this.checkBox_ApplyAll.Text = EsLib.LoadString("PointCloud", "ImageSelectDialog", "CheckBoxApplyToAll");

            // Needs Mode and the loaded lists. SelectedImageIndex is still 0 here, so the first
            // image is previewed.
            InitializeForm();

            // 常に最前面
            this.TopMost = true;

            // 初期化
            UpdateWindowState();
        }

        /// <summary>
        /// Section and key names in the INI file at Program.PtCsLibIniPath. SelectorMode,
        /// ImageInfoFilePath and MultiPlaneMode are read, while SkipSelect, Retry, ApplyToAll and
        /// SelectIndexForApplyToAll are written when the form closes.
        /// </summary>
        private static class ConfigKey
        {
            public const string ImageSelectSection = "ImageSelect";
            public const string ImageInfoFilePath = "ImageInfoFilePath";
            public const string ImageSelectorMode = "SelectorMode";

            public const string MultiPlaneMode = "MultiPlaneMode";

            public const string SkipSelect = "SkipSelect";
            public const string Retry = "Retry";

            public const string ApplyToAll = "ApplyToAll";
            public const string SelectIndexForApplyToAll = "SelectIndexForApplyToAll";
        }

        /// <summary>
        /// Integer stored under SelectorMode. LoadConfig returns false for any other value.
        /// </summary>
        public enum ImageSelectorMode
        {
            SelectorForInpaint = 1,
            SelectorForTexture = 2,
        };

        // モード切替インターフェース
        // モードインターフェースの実装クラスでは, リストボックスの表示と, listViewで選択した画像の保存先を切り替えて利用する.
        private interface ModeInterface
        {
            bool IsEnableTimer(int LoadedImageCount);
            bool IsVisibleLabel_Loading(int LoadedImageCount);

            bool IsVisibleCheckBox_useImage();
            bool IsVisibleCheckBox_ApplyAll();

            bool IsVisibleSkipButton();

            bool IsVisibleRetryButton();

            string GetTitleText();
            string GetCancelText();
            string GetOKConfirmMessage();
            string GetCancelConfirmMessage();

            void CheckMultiPlaneMode();

            void UpdateUseList(List<bool> Uselist, int SelectedIndex);

            Image ResizeImageForImageList(Image image);
            ListViewItem CreateListViewItem(int item);
        }

        /// <summary>
        /// The user sets each image's use flag through the visible check box. The timer never runs,
        /// so only images ready at startup are ever shown, and Skip, Retry and Apply-to-all stay
        /// hidden.
        /// </summary>
        public class Inpaint : ModeInterface
        {
            public bool IsEnableTimer(int LoadedImageCount)
            {
                return false;
            }

            public bool IsVisibleLabel_Loading(int LoadedImageCount)
            {
                return false;
            }

            public bool IsVisibleCheckBox_useImage()
            {
                return true;
            }

            public bool IsVisibleCheckBox_ApplyAll()
            {
                return false;
            }

            public bool IsVisibleSkipButton()
            {
                return false;
            }

            public bool IsVisibleRetryButton()
            {
                return false;
            }

            public string GetTitleText()
            {
                return EsLib.LoadString("PointCloud", "ImageSelectDialog", "Title");
            }

            public string GetCancelText()
            {
                return EsLib.LoadString("Standard", "Dialog", "Cancel");
            }

            public string GetOKConfirmMessage()
            {
                return EsLib.LoadString("PointCloud", "ImageSelectDialog", "OkConfirmMessage");
            }

            public string GetCancelConfirmMessage()
            {
                return EsLib.LoadString("PointCloud", "ImageSelectDialog", "CancelConfirmMessage");
            }

            public void CheckMultiPlaneMode()
            {
                // nop: ModeForInpaintではMultiPlaneModeのチェックを行わない
            }

            public void UpdateUseList(List<bool> Uselist, int SelectedIndex)
            {
                // nop: ModeForInpaintでは何もしない
            }

            public Image ResizeImageForImageList(Image image)
            {
                return image;       // nop: ModeForInpaintでは何もしない
            }

            public ListViewItem CreateListViewItem(int item)
            {
                // The label is the 1-based position (item 0 shows "1"). The image index stays
                // 0-based to match the order in which InitializeForm and AdditionalLoading fill
                // the ImageList.
                return new ListViewItem(String.Format("{0}", item + 1), item); // インデックスは加算の必要なし
            }
        }

        /// <summary>
        /// Exactly one image ends up marked as used: the flag follows the current selection and the
        /// check box is hidden. The timer keeps polling until 11 images are loaded, and Skip, Retry
        /// and Apply-to-all appear only when MultiPlaneMode is on.
        /// </summary>
        public class Texture : ModeInterface
        {
            /// <summary>
            /// Loaded count at which the timer and the loading label switch off. While the count
            /// differs from this value, UpdateWindowState keeps both on.
            /// </summary>
            private const int MaxImageNumForTexture = 11;

            private bool bMultiPlaneMode;

            public bool IsEnableTimer(int LoadedImageCount)
            {
                return LoadedImageCount != MaxImageNumForTexture;
            }

            public bool IsVisibleLabel_Loading(int LoadedImageCount)
            {
                return LoadedImageCount != MaxImageNumForTexture;
            }

            public bool IsVisibleCheckBox_useImage()
            {
                return false;
            }

            public bool IsVisibleCheckBox_ApplyAll()
            {
                return this.bMultiPlaneMode;
            }

            public bool IsVisibleSkipButton()
            {
                return this.bMultiPlaneMode;
            }

            public bool IsVisibleRetryButton()
            {
                return this.bMultiPlaneMode;
            }

            public string GetTitleText()
            {
                return EsLib.LoadString("PointCloud", "ImageSelectDialog", "TitleForTexture");
            }

            public string GetCancelText()
            {
                return EsLib.LoadString("PointCloud", "ImageSelectDialog", "AbortBtn");
            }

            public string GetOKConfirmMessage()
            {
                return EsLib.LoadString("PointCloud", "ImageSelectDialog", "OkConfirmMessageForTexture");
            }

            public string GetCancelConfirmMessage()
            {
                return EsLib.LoadString("PointCloud", "ImageSelectDialog", "CancelConfirmMessageForTexture");
            }

            public void CheckMultiPlaneMode()
            {
                string buf = "";
                if (EsLib.ReadConfig(
                    Form_ImageSelector.ConfigKey.ImageSelectSection,
                    Form_ImageSelector.ConfigKey.MultiPlaneMode,
                    ref buf,
                    Program.PtCsLibIniPath)
                )
                {
                    // Only the exact text "True" turns the mode on. If the key cannot be read, the
                    // field keeps its default of false.
                    this.bMultiPlaneMode = buf == Boolean.TrueString;
                }
            }

            /// <summary>
            /// Clears every flag and then sets the selected one, so after each UpdateWindowState
            /// exactly one loaded image is marked as used. SelectedIndex must be a valid index into
            /// Uselist.
            /// </summary>
            public void UpdateUseList(List<bool> Uselist, int SelectedIndex)
            {
                for (int i = 0; i < Uselist.Count; i++)
                {
                    Uselist[i] = false;
                }
                Uselist[SelectedIndex] = true;
            }

            public Image ResizeImageForImageList(Image image)
            {
                // ListViewItemImageSize通りの100pixel以下の幅と高さを持つ画像を生成する
                // 実際にリストビューに表示されるのは100pixel*100pixelの正方形の部分で, アスペクト比が1: 1でない画像を渡された場合は, 描画エリアの中央近くに画像が表示されて見た目が変になるためリサイズする.
                Size orgSize = new Size(image.Size.Width, image.Size.Height);
                // The scale factor is the longer side divided by 100. A 400x200 image gives ratio
                // 4.0 and is drawn at 100x50 at offset (0, 25), leaving white bands above and
                // below. A 50x25 image gives ratio 0.5 and is enlarged to 100x50 in the same way.
                double ratio = (orgSize.Width > orgSize.Height) ? (orgSize.Width / 100.0) : (orgSize.Height / 100.0);
                Point scalingOffset = new Point((100 - (int)((image.Size.Width / ratio))) / 2, (100 - (int)((image.Size.Height / ratio))) / 2);
                Bitmap resizedImage = new Bitmap(100, 100);
                // This copy is drawn from and disposed here. The caller's image is left as it is,
                // and the returned bitmap is a new object.
                Bitmap originalImage = new Bitmap(image);
                using (Graphics gp = Graphics.FromImage(resizedImage))
                {
                    gp.Clear(Color.White);

                    gp.DrawImage(originalImage, scalingOffset.X, scalingOffset.Y, (int)(image.Size.Width / ratio), (int)(image.Size.Height / ratio));
                }
                originalImage.Dispose();
                return resizedImage;
            }

            public ListViewItem CreateListViewItem(int item)
            {
                // The label text comes from resource keys Item1, Item2 and so on, so each position
                // shown needs its own resource entry.
                return new ListViewItem(EsLib.LoadString("PointCloud", "ImageSelectDialog", "Item" + String.Format("{0}", item + 1)), item); // インデックスは加算の必要なし
            }
        }

        /// <summary>
        /// Path of the JSON image-info file taken from the INI file. It is read at startup and
        /// overwritten only on a confirmed OK.
        /// </summary>
        private string ImageInfoFile { get; set; }
        /// <summary>
        /// LoadedImagePaths, LoadedImages and LoadedUseImage grow together and hold a leading run
        /// of the entries in ImagePaths, so index i in them is entry i of the file.
        /// </summary>
        private List<string> LoadedImagePaths { get; set; }
        private List<Image> LoadedImages { get; set; }
        private List<bool> LoadedUseImage { get; set; }         // 使用、非使用の管理は画像パスではなくインデックスから取る
        /// <summary>
        /// ImagePaths, ReadyFilePaths, UseImage and FlipY hold every entry of the JSON file in file
        /// order, loaded or not, with the values as read at startup.
        /// </summary>
        private List<string> ImagePaths { get; set; }         // 追加の読み込み確認用
        private List<string> ReadyFilePaths { get; set; }         // 追加の読み込み確認用
        private List<bool> UseImage { get; set; }           // 追加の読み込み確認用
        private List<bool> FlipY { get; set; }           // 追加の読み込み確認用
        /// <summary>
        /// Mirrors the apply-to-all check box. It is written to the INI file only on a confirmed
        /// OK.
        /// </summary>
        private bool ApplyForAll { get; set; }


        /// <summary>
        /// Set by the OK button and read once in FormClosing.
        /// </summary>
        private bool ExitOK { get; set; }
        /// <summary>
        /// Set once in LoadConfig. All behavior that differs by mode goes through this instance.
        /// </summary>
        private ModeInterface Mode { get; set; }

        /// <summary>
        /// Returns false when the mode is neither 1 nor 2 or when the image-info path is empty. On
        /// success, Mode is set and, for Texture, its MultiPlaneMode flag has been read.
        /// </summary>
        private bool LoadConfig()
        {
            string selectorMode = "";
            EsLib.ReadConfig(
                Form_ImageSelector.ConfigKey.ImageSelectSection,
                Form_ImageSelector.ConfigKey.ImageSelectorMode, ref selectorMode, Program.PtCsLibIniPath);

            // ここでTextureかInpaintのIf-elseを書いてインスタンスを生成し,
            // Modeに代入する.
            // 以後はModeを経由してImageSelectorの表示, listView_SelectImage.SelectedIndexChanged,
            // button_OK_Click, button_Cancel_Click の処理を使い分ける.
            ImageSelectorMode mode = (ImageSelectorMode)int.Parse(selectorMode);
            if (mode == ImageSelectorMode.SelectorForInpaint)
            {
                this.Mode = new Inpaint();
            }
            else if (mode == ImageSelectorMode.SelectorForTexture)
            {
                this.Mode = new Texture();
            }
            else
            {
                return false;
            }

            this.ImageInfoFile = "";
            string buffer_ImageInfoFile = "";
            EsLib.ReadConfig(
                Form_ImageSelector.ConfigKey.ImageSelectSection,
                Form_ImageSelector.ConfigKey.ImageInfoFilePath,
                ref buffer_ImageInfoFile,
                Program.PtCsLibIniPath
            );
            this.ImageInfoFile = buffer_ImageInfoFile;
            if (String.IsNullOrEmpty(this.ImageInfoFile))
            {
                return false;
            }
            // Must come after Mode is created. Inpaint ignores the call.
            this.Mode.CheckMultiPlaneMode();
            return true;
        }

        private Bitmap CreateBitMapForDialog(Image tempImage)
        {
            // pictureBoxはアスペクト比を維持して画像を描画する.
            // 大きすぎる画像を渡すとダイアログからはみ出てしまう.
            // そのような画像を無理やり圧縮してはみ出さないように描画すると正しく見えない.

            // あまりにも大きい画像はここでリサイズする.
            // 描画エリアは420 * 436 なので, それに納まるようなサイズにアスペクト比を維持して変更する
            if (tempImage.Height <= 0 || tempImage.Width <= 0)
            {
                // 異常な画像のエラーはのちに処理する.
                return new Bitmap(tempImage);
            }

            // Width and height factors that would make the image fill the 420x436 picture box.
            double scaling = (double)pictureBox_SelectedImage.Width / tempImage.Width;
            double scaling_h = (double)pictureBox_SelectedImage.Height / tempImage.Height;

            int width;
            int height;
            // The smaller factor is used so both sides fit. For 840x436 the width factor is 0.5
            // and the height factor 1.0, giving 420x218. Small images are enlarged the same way,
            // so 210x109 becomes 420x218.
            if (scaling <= scaling_h)
            {
                width = (int)(tempImage.Width * scaling);
                height = (int)(tempImage.Height * scaling);
            }
            else
            {
                width = (int)(tempImage.Width * scaling_h);
                height = (int)(tempImage.Height * scaling_h);
            }
            // Returns a new bitmap so the caller can dispose the source image right away.
            return new Bitmap(tempImage, width, height);
        }

        /// <summary>
        /// Expects a JSON object keyed by image path whose values hold flipY, useImage and
        /// readyFile. Other keys are ignored, and keys not present leave false or an empty path.
        /// Every entry goes into the full lists, but images are decoded only up to the first entry
        /// whose ready file is missing or whose image fails to load, leaving the rest for
        /// AdditionalLoading. With three entries and no ready file for the second, one image loads
        /// while ImagePaths holds three.
        /// </summary>
        private bool LoadImageInfoFile()
        {
            this.LoadedImagePaths = new List<string>();
            this.LoadedImages = new List<Image>();
            this.LoadedUseImage = new List<bool>();
            this.ImagePaths = new List<string>();
            this.ReadyFilePaths = new List<string>();
            this.UseImage = new List<bool>();
            this.FlipY = new List<bool>();
            this.ApplyForAll = false;

            using (StreamReader file = File.OpenText(this.ImageInfoFile))
            using (var reader = new Newtonsoft.Json.JsonTextReader(file))
            {
                JObject o = (JObject)JToken.ReadFrom(reader);
                // An empty object returns false, and the constructor then exits the process.
                if (o.Count < 1)
                {
                    return false;
                }
                bool bLoadErrorOccurred = false;
                foreach (KeyValuePair<string, JToken> property in o)
                {
                    string imagePath = property.Key;
                    bool flipY = false; // 読まなくても初期化されているようだが念のため
                    bool useImage = false; // 読まなくても初期化されているようだが念のため
                    string readyFilePath = @"";
                    foreach (KeyValuePair<string, JToken> value_obj in property.Value.ToObject<JObject>())
                    {
                        switch (value_obj.Key)
                        {
                            case "flipY":
                                flipY = value_obj.Value.ToObject<bool>();
                                break;
                            case "useImage":
                                useImage = value_obj.Value.ToObject<bool>();
                                break;
                            case "readyFile":
                                readyFilePath = value_obj.Value.ToObject<string>();
                                break;
                            default:
                                break;
                        }
                    }
                    this.ImagePaths.Add(imagePath);
                    this.ReadyFilePaths.Add(readyFilePath);
                    this.UseImage.Add(useImage);
                    this.FlipY.Add(flipY);

                    // Once an error has occurred, later entries are only recorded, not loaded.
                    // This keeps the loaded entries a leading run of the file.
                    if (!bLoadErrorOccurred)
                    {
                        if (!File.Exists(readyFilePath))
                        {
                            // 次に読むべきファイルが存在しない
                            // 読み込むべきファイルが書かれていないのは意図しない形式なので
                            // 致命的エラーとして判断する。
                            bLoadErrorOccurred = true;
                        }
                        else
                        {
                            try
                            {
                                // FileShare.ReadWrite lets the image be opened even while another
                                // process still holds it open for writing.
                                using (FileStream fs = new FileStream(imagePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                                using (Image tempImage = Image.FromStream(fs))
                                {
                                    if (flipY)
                                    {
                                        // The flip is applied before scaling, so both the preview
                                        // and the thumbnail are flipped. The file on disk is not
                                        // changed.
                                        tempImage.RotateFlip(RotateFlipType.RotateNoneFlipY);
                                    }
                                    this.LoadedImages.Add(CreateBitMapForDialog(tempImage));
                                }
                            }
                            catch (Exception)
                            {
                                // テキストだけ読めて、バイナリ(画像)が読めないのは参照ミスとして、正常とみなさずエラー終了させる
                                bLoadErrorOccurred = true;
                                // Nothing has been added to the loaded lists for this entry yet,
                                // so skipping here keeps the three lists the same length.
                                continue;
                            }
                            // Added only after the image is stored, keeping the path and flag at
                            // the same index as the image.
                            this.LoadedImagePaths.Add(imagePath);
                            this.LoadedUseImage.Add(useImage);
                        }
                    }
                }
                // True when the first entry itself could not be loaded.
                if (this.LoadedImages.Count < 1) // ファイル名と内容が不整合の場合
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the whole JSON object in the original entry order, keeping flipY and readyFile
        /// as read. Because loaded entries are a leading run, any index below LoadedUseImage.Count
        /// takes the flag edited in the dialog. It overwrites ImageInfoFile and is called only on a
        /// confirmed OK.
        /// </summary>
        private void WriteToImageInfoFile()
        {
            JObject o = new JObject();
            for (int i = 0; i < ImagePaths.Count; i++)
            {
                // 読み込んだ画像(先頭から順)は選択した使用フラグ、まだの画像は読んだままの使用フラグ
                o.Add(ImagePaths[i], new JObject
                {
                    { "flipY", FlipY[i] },
                    { "useImage", i < LoadedUseImage.Count ? LoadedUseImage[i] : UseImage[i] },
                    { "readyFile", ReadyFilePaths[i] },
                });
            }
            File.WriteAllText(this.ImageInfoFile, o.ToString());
        }

        private void InitializeForm()
        {
            // Thumbnails are 100x100. The ImageList indices match LoadedImages, and list items
            // refer to them by position.
            ImageList imageList = new ImageList();
            imageList.ImageSize = new Size(100, 100);

            foreach (Image image in this.LoadedImages)
            {
                // Inpaint passes each image unchanged and lets the ImageList scale it to 100x100,
                // while Texture pads it to a white square first.
                imageList.Images.Add(this.Mode.ResizeImageForImageList(image));
            }
            this.listView_SelectImage.LargeImageList = imageList;

            for (int i = 0; i < this.LoadedImages.Count; i++)
            {
                this.listView_SelectImage.Items.Add(this.Mode.CreateListViewItem(i));
            }

            // SelectedImageIndex is 0 here, and LoadedImages holds at least one image.
            pictureBox_SelectedImage.Image = this.LoadedImages[this.SelectedImageIndex];

            this.button_Skip.Visible = this.Mode.IsVisibleSkipButton();
            if (!this.Mode.IsVisibleSkipButton()) // スキップボタンが非表示の場合
            {
                // OK Buttonの出力座標をずらす。
                this.button_OK.Location = this.button_Skip.Location;
            }

            this.button_Retry.Visible = this.Mode.IsVisibleRetryButton();

            // Setting Checked can raise CheckedChanged, which writes the same value back into
            // LoadedUseImage.
            this.checkBox_useImage.Checked = this.LoadedUseImage[this.SelectedImageIndex];
            this.checkBox_useImage.Visible = this.Mode.IsVisibleCheckBox_useImage();

            this.checkBox_ApplyAll.Visible = this.Mode.IsVisibleCheckBox_ApplyAll();
        }
        /// <summary>
        /// Position, within the loaded lists, of the image being previewed. It starts at 0, and the
        /// handlers below keep it within 0 to LoadedImages.Count - 1.
        /// </summary>
        private int SelectedImageIndex;

        private void listView_SelectImage_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listView_SelectImage.SelectedIndices.Count > 0) // 非表示ファイルリストは選択していないときでもイベント発火
            {
                // Only the first selected index is used.
                int selectedItemIndex = listView_SelectImage.SelectedIndices[0];
                Image imageFile = LoadedImages[selectedItemIndex];
                pictureBox_SelectedImage.Image = imageFile;
                // Stored before UpdateWindowState, which reads it to set the use flags, the check
                // box and the Previous/Next buttons.
                SelectedImageIndex = selectedItemIndex;
                UpdateWindowState();
            }
        }

        /// <summary>
        /// Changing the index in code also moves the list selection, which raises
        /// SelectedIndexChanged again with the same index.
        /// </summary>
        private void button_Previous_Click(object sender, EventArgs e)
        {
            // 前のをプレビュー表示
            if (SelectedImageIndex > 0)
            {
                SelectedImageIndex -= 1;
                Image image = LoadedImages[SelectedImageIndex];
                pictureBox_SelectedImage.Image = image;
                SelectTheClickedItem(listView_SelectImage, SelectedImageIndex);
                UpdateWindowState();
            }
        }

        private void button_Next_Click(object sender, EventArgs e)
        {
            // 次のをプレビュー表示
            if (SelectedImageIndex < LoadedImages.Count - 1)
            {
                SelectedImageIndex += 1;
                Image image = LoadedImages[SelectedImageIndex];
                pictureBox_SelectedImage.Image = image;
                SelectTheClickedItem(listView_SelectImage, SelectedImageIndex);
                UpdateWindowState();
            }
        }

        /// <summary>
        /// Deselects every item except the given one so only that index stays selected. Each change
        /// can raise SelectedIndexChanged.
        /// </summary>
        private void SelectTheClickedItem(ListView list, int index)
        {
            for (int i = 0; i < list.Items.Count; i++)
            {
                if (i == index)
                {
                    list.Items[i].Selected = true;
                }
                else
                {
                    list.Items[i].Selected = false;
                }
            }
        }

        /// <summary>
        /// Called after startup, on each selection change and on each timer tick. It re-evaluates
        /// the timer and the loading label from the loaded count, lets the mode rewrite the use
        /// flags, shows the current flag in the check box, and enables Previous and Next except at
        /// the ends. With a single image, both buttons are disabled.
        /// </summary>
        private void UpdateWindowState()
        {
            // In Texture mode, this is what stops polling once 11 images are loaded. In Inpaint
            // mode the timer never starts.
            timer_AdditionalLoading.Enabled = this.Mode.IsEnableTimer(LoadedImages.Count);

            this.label_Loading.Visible = this.Mode.IsVisibleLabel_Loading(LoadedImages.Count);

            // In Texture mode this overwrites any earlier flags, so the flag written back on OK
            // marks only the image selected at closing.
            this.Mode.UpdateUseList(this.LoadedUseImage, this.SelectedImageIndex);

            checkBox_useImage.Checked = this.LoadedUseImage[this.SelectedImageIndex];

            if (SelectedImageIndex == 0)
            {
                this.button_Previous.Enabled = false;
            }
            else
            {
                this.button_Previous.Enabled = true;
            }

            if (SelectedImageIndex == this.LoadedImages.Count - 1)
            {
                this.button_Next.Enabled = false;
            }
            else
            {
                this.button_Next.Enabled = true;
            }
        }

        /// <summary>
        /// In Inpaint mode each image keeps its own flag. In Texture mode the box is hidden and
        /// UpdateUseList overrides the flags.
        /// </summary>
        private void checkBox_useImage_CheckedChanged(object sender, EventArgs e)
        {
            this.LoadedUseImage[SelectedImageIndex] = this.checkBox_useImage.Checked;
        }

        private void checkBox_ApplyAll_CheckedChanged(object sender, EventArgs e)
        {
            this.ApplyForAll = this.checkBox_ApplyAll.Checked;
        }

        /// <summary>
        /// Only records that OK was pressed. The confirmation and all writing happen in
        /// FormClosing.
        /// </summary>
        private void button_OK_Click(object sender, EventArgs e)
        {
            this.ExitOK = true;
            this.Close();
        }

        /// <summary>
        /// Read in FormClosing. When set, the form closes without a confirmation prompt and the
        /// image-info file is left unchanged.
        /// </summary>
        private bool bRetry = false;
        /// <summary>
        /// In Texture mode the Skip and Retry buttons are both shown exactly when bMultiPlaneMode
        /// is on, and Inpaint shows neither. Checking Skip visibility here therefore matches the
        /// Retry button.
        /// </summary>
        private void button_Retry_Click(object sender, EventArgs e)
        {
            // スキップが不可能な場合(インペイントモードの場合)はスキップボタンが非表示。
            if (this.Mode.IsVisibleSkipButton())
            {
                string msg = EsLib.LoadString("PointCloud", "ImageSelectDialog", "RetryConfirmMessage");
                string cap = EsLib.LoadString("PointCloud", "ImageSelectDialog", "RetryConfirmCaption");
                if (MessageBox.Show(msg,
                                 cap,
                                MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    // Answering No keeps the form open and leaves the flag unset.
                    return;
                }
                this.bRetry = true;
                this.Close();
            }
        }


        /// <summary>
        /// Like bRetry, when set it makes FormClosing write its own INI key and return without
        /// prompting.
        /// </summary>
        private bool bSkip = false;
        private void button_Skip_Click(object sender, EventArgs e)
        {
            // スキップが不可能な場合(インペイントモードの場合)はスキップボタンが非表示。
            if (this.Mode.IsVisibleSkipButton())
            {
                string msg = EsLib.LoadString("PointCloud", "ImageSelectDialog", "SkipConfirmMessage");
                string cap = EsLib.LoadString("PointCloud", "ImageSelectDialog", "SkipConfirmCaption");
                if (MessageBox.Show(msg,
                                 cap,
                                MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    return;
                }
                this.bSkip = true;
                this.Close();
            }
        }

        /// <summary>
        /// With ExitOK false, FormClosing shows the cancel confirmation. Closing from the title bar
        /// takes the same path, and Escape presses this button because it is the form's
        /// CancelButton.
        /// </summary>
        private void button_Cancel_Click(object sender, EventArgs e)
        {
            this.ExitOK = false;
            this.Close();
        }

        /// <summary>
        /// Skip or Retry writes its INI flag and exit code 0, with no further prompt. Otherwise the
        /// user confirms OK or cancel, and answering No cancels the close. A confirmed OK writes
        /// ApplyToAll, the selected index if that option is on, and the rewritten image-info file,
        /// then sets exit code 0. A confirmed cancel only sets exit code 100.
        /// </summary>
        private void Form_ImageSelector_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // スキップは1C側が終了コード≠0を見て、Configのフラグ確認処理が必要なので、専用フラグ。
            //シーケンス情報のSkipフラグなど、他系統から取ると正確じゃないかも
            if (this.bSkip)
            {
                EsLib.WriteConfig(
                    Form_ImageSelector.ConfigKey.ImageSelectSection,
                    Form_ImageSelector.ConfigKey.SkipSelect,
                    true,
                    Program.PtCsLibIniPath
                );
                Environment.ExitCode = 0;
                return; // それ以降の処理は無意味
            }
            else if (this.bRetry)
            {
                EsLib.WriteConfig(
                    Form_ImageSelector.ConfigKey.ImageSelectSection,
                    Form_ImageSelector.ConfigKey.Retry,
                    true,
                    Program.PtCsLibIniPath
                );
                Environment.ExitCode = 0;
                return; // それ以降の処理は無意味
            }
            bool isExitOK = this.ExitOK;
            // Reset before asking, so that if the user answers No, a later close by any other
            // route is treated as a cancel.
            this.ExitOK = false;
            // フォームを閉じるときに確認ダイアログを表示する
            string msg = "";
            string cap = "";
            if (isExitOK)
            {
                cap = EsLib.LoadString("PointCloud", "ImageSelectDialog", "OkConfirmCaption");
                msg = this.Mode.GetOKConfirmMessage();
            }
            else
            {
                cap = EsLib.LoadString("PointCloud", "ImageSelectDialog", "CancelConfirmCaption");
                msg = this.Mode.GetCancelConfirmMessage();
            }
            if (MessageBox.Show(msg,
                                cap,
                                MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                //「いいえ」が選択された時
                // 閉じようとした時の処理をキャンセルすれば, フォームを閉じない。
                e.Cancel = true;
                return;
            }
            if (isExitOK)
            {
                EsLib.WriteConfig(
                    Form_ImageSelector.ConfigKey.ImageSelectSection,
                    Form_ImageSelector.ConfigKey.ApplyToAll,
                    this.ApplyForAll,
                    Program.PtCsLibIniPath
                );
                if (this.ApplyForAll)
                {
                    // The index is 0-based within the loaded images, so choosing the second
                    // thumbnail writes "1".
                    EsLib.WriteConfig(
                        Form_ImageSelector.ConfigKey.ImageSelectSection,
                        Form_ImageSelector.ConfigKey.SelectIndexForApplyToAll,
                        this.SelectedImageIndex.ToString(),
                        Program.PtCsLibIniPath
                    );
                }
                // ImageInfo.txtに書いてある項目のうち使用フラグを変更して書き直す。
                WriteToImageInfoFile();
                Environment.ExitCode = 0;
                return;
            }
            // Reached only after a confirmed cancel. No INI keys are written and the image-info
            // file is left unchanged.
            Environment.ExitCode = 100;
        }

        /// <summary>
        /// Runs every 1000 ms while enabled, which happens only in Texture mode until 11 images are
        /// loaded.
        /// </summary>
        private void timer_AdditionalLoading_Tick(object sender, EventArgs e)
        {
            // 時間経過でリストビュー項目を更新
            AdditionalLoading();
            // 重複した画像の読み込みを止める
            UpdateWindowState();
        }

        /// <summary>
        /// Resumes at the first unloaded entry and loads in order, stopping at the first entry
        /// whose ready file is still missing or whose image cannot be read. That entry is tried
        /// again on the next tick. With 3 of 5 loaded and only the fourth ready, one image is added
        /// and a fourth list item is appended.
        /// </summary>
        private void AdditionalLoading()
        {
            for (int i = LoadedImages.Count; i < ImagePaths.Count; i++)
            {
                // ReadyFileにはファイルはない状態で始まる
                // リンクファイルが無ければ次にロードすべきファイルの準備もできていない
                if (!File.Exists(this.ReadyFilePaths[i]))
                {
                    break;
                }
                try
                {
                    using (FileStream fs = new FileStream(this.ImagePaths[i], FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (Image tempImage = Image.FromStream(fs))
                    {
                        if (this.FlipY[i])
                        {
                            tempImage.RotateFlip(RotateFlipType.RotateNoneFlipY);
                        }
                        LoadedImages.Add(CreateBitMapForDialog(tempImage));
                    }
                }
                catch (Exception)
                {
                    // Fileが開けなかったり、ストリームがぶっ壊れてたら止める
                    break;
                }
                // Added only after the image is stored, keeping the three loaded lists aligned
                // with ImagePaths.
                LoadedImagePaths.Add(this.ImagePaths[i]);
                LoadedUseImage.Add(this.UseImage[i]);
            }

            // The ImageList is rebuilt from all loaded images on every call, even when none were
            // added, so thumbnail indices keep matching LoadedImages.
            ImageList imageList = new ImageList();
            imageList.ImageSize = new Size(100, 100);

            foreach (Image image in LoadedImages)
            {
                imageList.Images.Add(this.Mode.ResizeImageForImageList(image));
            }
            this.listView_SelectImage.LargeImageList = imageList;

            // Starts from the current item count, so existing items are kept and only the new
            // images get list items.
            for (int i = listView_SelectImage.Items.Count; i < LoadedImages.Count; i++)
            {
                this.listView_SelectImage.Items.Add(this.Mode.CreateListViewItem(i));
            }
        }
    }
}
