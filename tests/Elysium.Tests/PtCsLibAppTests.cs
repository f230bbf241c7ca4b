/*
 * Drives the image tool's WinForms forms inside the test process and checks what they write back,
 * then starts the executable in a separate process to check its start-up errors. Each instance
 * gets a temp folder, a settings ini path and a shell script that saves the arguments it is
 * started with. Run sets the program's static settings and shows a form. Two timers then work on
 * it: one answers pop-up windows, the other performs the fact's steps in order, until the form
 * closes or an error or timeout disposes it. Image helpers paint a red corner and test pixels, so
 * rotations and flips can be seen in files and thumbnails.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Jp.Co.Elysium.InfiPoints.PtCsLib;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Elysium.Tests
{
	/// <summary>007 PtCsLibApp: each form driven under Xvfb in this process, the program's own start checks in a process of its own.</summary>
	public class PtCsLibAppTests : IDisposable
	{
		/// <summary>
		/// The tool's assembly, reached through one of its form types, so types that are not
		/// referenced directly can be looked up by name.
		/// </summary>
		static readonly Assembly App = typeof(Form_ImageSelector).Assembly;
		/// <summary>
		/// Only ProgramStartErrors starts this executable, which is expected to sit beside the test
		/// binaries.
		/// </summary>
		static readonly string ExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PtCsLibApp.exe");
		readonly string dir = Path.Combine(Path.GetTempPath(), "ptcslib-" + Guid.NewGuid().ToString("N"));
		readonly string ini, recorder;
		/// <summary>
		/// The first exception from the UI thread or from a step. Run rethrows it once the message
		/// loop has ended.
		/// </summary>
		Exception uiError;

		public PtCsLibAppTests()
		{
			Directory.CreateDirectory(dir);
			ini = Path.Combine(dir, "settings.ini");
			// Stand-in viewer/editor app: writes the arguments it got, one a line
			recorder = Path.Combine(dir, "recorder.sh");
			// The arguments go one per line into $0.tmp, which is then renamed to $0.args, so
			// Recorded never reads a half-written list.
			File.WriteAllText(recorder, "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$0.tmp\" && mv \"$0.tmp\" \"$0.args\"\n");
			// Waits for chmod to finish, so the script can be executed before any form tries to
			// start it.
			Process.Start("chmod", "+x " + recorder).WaitForExit();
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		string P(string name) { return Path.Combine(dir, name); }

		/// <summary>An image with a red top-left corner on white, to see rotations and flips.</summary>
		string MakeImage(string name, int w = 100, int h = 60)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(P(name)));
			using (var b = new Bitmap(w, h))
			{
				// Red fills the top-left third in each direction: for 100x60 that is x 0–32 and y
				// 0–19, and the rest is white. The file is always PNG data, whatever extension the
				// name has.
				using (var g = Graphics.FromImage(b)) { g.Clear(Color.White); g.FillRectangle(Brushes.Red, 0, 0, w / 3, h / 3); }
				b.Save(P(name), System.Drawing.Imaging.ImageFormat.Png);
			}
			return P(name);
		}

		static bool RedAt(Image image, int x, int y)
		{
			// Red means R > 200 with G and B below 80, which still holds on scaled thumbnails.
			// Copying into a Bitmap lets GetPixel read any Image.
			using (var b = new Bitmap(image)) { var c = b.GetPixel(x, y); return c.R > 200 && c.G < 80 && c.B < 80; }
		}

		static bool FileRedAt(string path, int x, int y)
		{
			// The bytes are read into memory first, so the file is not held open while the form
			// may rewrite it.
			using (var s = new MemoryStream(File.ReadAllBytes(path))) using (var i = Image.FromStream(s)) { return RedAt(i, x, y); }
		}

		/// <summary>The recorder's arguments once it has run (then cleared), else null.</summary>
		string[] Recorded()
		{
			var path = recorder + ".args";
			// Null until the script has run, so a step can return false and be tried again.
			if (!File.Exists(path)) return null;
			var args = File.ReadAllLines(path);
			// Deleted after reading, so the next check only sees a later launch.
			File.Delete(path);
			return args;
		}

		static object Field(Form form, string name)
		{
			// Reads a private instance field by name. A wrong name gives a null FieldInfo, and
			// GetValue then throws.
			return form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
		}

		static void Click(Form form, string name)
		{
			var item = Field(form, name);
			// Tool-strip items and buttons both have PerformClick but share no type that declares
			// it, hence the type check; any other control fails the Button cast.
			if (item is ToolStripItem) ((ToolStripItem)item).PerformClick(); else ((Button)item).PerformClick();
		}

		static void Select(Form form, string listView, params int[] indices)
		{
			var list = (ListView)Field(form, listView);
			// Every item is set, so items not named are deselected: indices {0, 1} select exactly
			// the first two items.
			foreach (ListViewItem item in list.Items) item.Selected = indices.Contains(item.Index);
		}

		/// <summary>
		/// Starts the form of T on the settings as Program.Main does, then does the steps one after another (each is tried again until
		/// it returns true), answering Yes to every question and handing any other dialog to <paramref name="dialog"/>. Returns the exit code.
		/// </summary>
		int Run<T>(string settings, Action<Form> dialog, params Func<Form, bool>[] steps) where T : Form
		{
			// The settings are written to the same path that is then handed to the program's
			// PtCsLibIniPath property.
			File.WriteAllText(ini, settings);
			var program = App.GetType("Jp.Co.Elysium.InfiPoints.PtCsLib.Program");
			program.GetProperty("PtCsLibIniPath").SetValue(null, ini);
			program.GetProperty("Logger").SetValue(null, new TraceSource("PtCsLib Log"));
			var esLib = App.GetType("Jp.Co.Elysium.InfiPoints.PtCsLib.Util.EsLib");
			Action<string, string> call = (name, arg) => esLib.GetMethod(name).Invoke(null, new object[] { arg });
			// The base path is the folder above the test binaries, and the config path is its
			// config sub-folder.
			string basePath = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory + @"\..\");
			call("SetBasePath", basePath);
			call("SetDefaultConfigPath", Path.GetFullPath(basePath + @".\config"));
			call("SetApplicationConfigFileName", "InfiPoints.ini");
			call("SetStringPoolDefaultLanguage", "ENG");
			call("SetStringPoolLanguage", "ENG");

			// Reset so an exit code left by an earlier form does not carry over, since Run returns
			// whatever the form sets.
			Environment.ExitCode = 0;
			uiError = null;
			var form = (Form)Activator.CreateInstance(typeof(T));
			int step = 0, ticks = 0;
			// Keeps only the first error; later ones are dropped.
			System.Threading.ThreadExceptionEventHandler onError = (s, e) => { uiError = uiError ?? e.Exception; };
			Application.ThreadException += onError;
			using (var answerer = new Timer { Interval = 50 })
			using (var stepper = new Timer { Interval = 100 })
			{
				answerer.Tick += (s, e) =>
				{
					// ToList takes a snapshot, because answering a window can close it. Message
					// boxes get Yes and every other visible window goes to dialog, so facts that
					// pass null expect no other window.
					foreach (var open in Application.OpenForms.Cast<Form>().Where(f => f != form && f.Visible).ToList())
					{
						if (open.GetType().Name == "MessageBoxForm") open.DialogResult = DialogResult.Yes; else dialog(open);
					}
					// 1200 ticks of 50 ms come to about 60 s. A timeout or a recorded error
					// disposes the main form, which ends Application.Run.
					if (++ticks > 1200 || uiError != null) { uiError = uiError ?? new TimeoutException("step " + step); form.Dispose(); }
				};
				stepper.Tick += (s, e) =>
				{
					// A step that returns false is tried again on the next 100 ms tick. After the
					// last step the stepper does nothing until the form closes.
					try { if (step < steps.Length && steps[step](form)) step++; }
					catch (Exception x) { uiError = x; }
				};
				// The timers start only once the form is shown, so the steps act on a loaded form.
				form.Shown += (s, e) => { answerer.Start(); stepper.Start(); };
				Application.Run(form);
			}
			// The handler is removed so that later facts do not write errors into this instance.
			Application.ThreadException -= onError;
			if (uiError != null) throw new Exception("UI failed", uiError);
			return Environment.ExitCode;
		}

		/// <summary>
		/// Every line, the last one included, ends in \n, matching how the written files are
		/// compared.
		/// </summary>
		static string Ini(params string[] lines) { return string.Join("\n", lines) + "\n"; }

		[Fact]
		public void TextureEditorEditsFlipsAndOkWritesUseFlags()
		{
			string t0 = MakeImage("tex/t0.png"), t1 = MakeImage("tex/t1.png"), t0d = P("tex/t0d.png");
			// info.ini lists two textures. t0d.png is made later by the editor step; t1d.png is
			// never created.
			File.WriteAllText(P("info.ini"), Ini("[ImageInfo]", "TextureNum=2", "[Image_0]", "SimpleImagePath=t0.png", "DetailImagePath=t0d.png",
				"[Image_1]", "SimpleImagePath=t1.png", "DetailImagePath=t1d.png"));
			var settings = Ini("[TextureImageEdit]", "ImageInfoFilePath=" + P("info.ini"), "ImageFolder=" + P("tex"), "OrgImageFolder=" + P("org"),
				"ViewAppPath=" + recorder, "ViewAppArgs=", "EditAppPath=" + recorder, "EditAppArgs=-e %F", "EnableRotateMenu=1");
			var imageList = (Func<Form, ImageList>)(f => (ImageList)Field(f, "imageList_TextureImage"));
			// The steps list the images, open the editor on both images, flip one, open the viewer
			// after changing settings, rotate and flip the second image, then press OK. The step
			// that reads t1 catches ArgumentException and tries again, since the file may be read
			// while it is still being rewritten.
			int code = Run<Form_ImageEditorForTexture>(settings,
				d => { ((Form_ImageEditor_Setting)d).ViewerAppArgs = "-view %F"; d.DialogResult = DialogResult.OK; },
				f =>
				{
					// Thumbnails and list items follow the index order of info.ini.
					var items = ((ListView)Field(f, "listView_TextureImage")).Items.Cast<ListViewItem>().Select(i => i.Text);
					Assert.Equal(new[] { "t0.png", "t1.png" }, items);
					Select(f, "listView_TextureImage", 0);
					Click(f, "toolStripMenuItem_Editor_SimpleAndDetail");
					return true;
				},
				// the detail image is made from the simple one, both go to the editor
				f => { var a = Recorded(); if (a != null) Assert.Equal(new[] { "-e", t0, t0d }, a); return a != null; },
				f => { Assert.True(File.Exists(t0d)); Click(f, "toolStripMenuItem_FlipHorizontal"); return true; },
				// the file and its thumbnail (64x38 at y 13) show the flip
				f => !FileRedAt(t0, 1, 1) && FileRedAt(t0, 98, 1) && !RedAt(imageList(f).Images[0], 1, 15) && RedAt(imageList(f).Images[0], 62, 15),
				f => { Click(f, "toolStripButton_Setting"); Click(f, "toolStripMenuItem_Viewer_Simple"); return true; },
				f => { var a = Recorded(); if (a != null) Assert.Equal(new[] { "-view", t0 }, a); return a != null; },
				// the second image turned right, then flipped (red corner back at the top left of a 60x100 image)
				f => { Select(f, "listView_TextureImage", 1); Click(f, "toolStripMenuItem_RotateRight90"); Click(f, "toolStripMenuItem_FlipHorizontal"); return true; },
				f => { try { using (var s = new MemoryStream(File.ReadAllBytes(t1))) using (var i = Image.FromStream(s)) return i.Width == 60 && RedAt(i, 1, 1); } catch (ArgumentException) { return false; } },
				f => { Click(f, "button_OK"); return true; });
			// OK exits with 0.
			Assert.Equal(0, code);
			Assert.Contains("ViewAppArgs=-view %F", File.ReadAllText(ini));
			// UseDetailImage is True only where the detail file exists: t0d.png was made by the
			// editor step, t1d.png never was.
			Assert.Equal(Ini("[ImageInfo]", "TextureNum=2", "[Image_0]", "SimpleImagePath=t0.png", "DetailImagePath=t0d.png", "UseSimpleImage=True",
				"UseDetailImage=True", "[Image_1]", "SimpleImagePath=t1.png", "DetailImagePath=t1d.png", "UseSimpleImage=True", "UseDetailImage=False"),
				File.ReadAllText(P("info.ini")));
			// OK puts the images back as they were
			Assert.True(FileRedAt(t0, 1, 1) && FileRedAt(t0d, 1, 1));
			// Red at the top left and white at the bottom right again shows t1 back in its
			// unrotated 100x60 form.
			Assert.True(FileRedAt(t1, 1, 1) && !FileRedAt(t1, 98, 58));
		}

		[Fact]
		public void TextureEditorGoesOnPastImagesItCannotRead()
		{
			// Only t1 is a real image: t0.png is never made, and t1d.png holds text.
			string t1 = MakeImage("tex/t1.png");
			File.WriteAllText(P("tex/t1d.png"), "not an image");
			File.WriteAllText(P("info.ini"), Ini("[ImageInfo]", "TextureNum=2", "[Image_0]", "SimpleImagePath=t0.png",
				"[Image_1]", "SimpleImagePath=t1.png", "DetailImagePath=t1d.png"));
			var settings = Ini("[TextureImageEdit]", "ImageInfoFilePath=" + P("info.ini"), "ImageFolder=" + P("tex"), "OrgImageFolder=" + P("org"),
				"ViewAppPath=" + recorder, "ViewAppArgs=", "EditAppPath=", "EditAppArgs=", "EnableRotateMenu=1");
			// No dialog action is given, so only message boxes are expected.
			int code = Run<Form_ImageEditorForTexture>(settings, null,
				// the first image is missing: the second one's thumbnail (64x38 at y 13) is still drawn
				f => RedAt(((ImageList)Field(f, "imageList_TextureImage")).Images[1], 1, 15),
				// its detail image can't be read: the rotation, tried once as the viewer starts, leaves both as they were
				f =>
				{
					((Timer)Field(f, "timer_UpdateEvent")).Enabled = false;
					// The second item is selected before the rotate and viewer clicks, so both act
					// on the image whose detail file cannot be read.
					Select(f, "listView_TextureImage", 1);
					Click(f, "toolStripMenuItem_RotateRight90");
					Click(f, "toolStripMenuItem_Viewer_Simple");
					return true;
				},
				f => Recorded() != null,
				f => { Click(f, "button_Cancel"); return true; });
			// Cancel exits with 100, and t1 is left unrotated.
			Assert.Equal(100, code);
			Assert.True(FileRedAt(t1, 1, 1) && !FileRedAt(t1, 98, 58));
		}

		[Fact]
		public void ImageEditorListsFolderImagesViewsEditsAndSavesSetting()
		{
			// b.jpg is 50x80 PNG data. notes.txt is expected to stay out of the list.
			string a = MakeImage("img/a.png"), b = MakeImage("img/b.jpg", 50, 80);
			File.WriteAllText(P("img/notes.txt"), "not an image");
			var settings = Ini("[ImageEdit]", "ImageFolder=" + P("img"), "ViewAppPath=" + recorder, "ViewAppArgs=-v %F -x", "EditAppPath=", "EditAppArgs=");
			int code = Run<Form_ImageEditor>(settings,
				d =>
				{
					var setting = (Form_ImageEditor_Setting)d;
					Assert.Equal("-v %F -x", setting.ViewerAppArgs);
					setting.EditorAppPath = recorder;
					setting.EditorAppArgs = "-e";
					d.DialogResult = DialogResult.OK;
				},
				f =>
				{
					Assert.Equal(new[] { "a.png", "b.jpg" }, ((ListView)Field(f, "listView_Image")).Items.Cast<ListViewItem>().Select(i => i.Text));
					// With both images selected, %F in "-v %F -x" is expected to become both
					// paths: "-v a b -x".
					Select(f, "listView_Image", 0, 1);
					Click(f, "toolStripButton_LaunchViewer");
					return true;
				},
				f => { var r = Recorded(); if (r != null) Assert.Equal(new[] { "-v", a, b, "-x" }, r); return r != null; },
				f => { Click(f, "toolStripButton_Setting"); Click(f, "toolStripButton_LaunchEditor"); return true; },
				// no %F: the files come after the arguments
				f => { var r = Recorded(); if (r != null) Assert.Equal(new[] { "-e", a, b }, r); return r != null; },
				f => { Click(f, "button_OK"); return true; });
			Assert.Equal(0, code);
			// The ini is rewritten in the same key order, now with the editor values.
			Assert.Equal(Ini("[ImageEdit]", "ImageFolder=" + P("img"), "ViewAppPath=" + recorder, "ViewAppArgs=-v %F -x", "EditAppPath=" + recorder,
				"EditAppArgs=-e"), File.ReadAllText(ini));
		}

		[Theory]
		[InlineData(1)]
		[InlineData(2)]
		public void EditorsCancelExits100(int mode)
		{
			// One settings file serves both modes: mode 1 runs the plain editor and mode 2 the
			// texture editor.
			MakeImage("img/t0.png");
			File.WriteAllText(P("info.ini"), Ini("[ImageInfo]", "TextureNum=1", "[Image_0]", "SimpleImagePath=t0.png"));
			var settings = Ini("[ImageEdit]", "ImageFolder=" + P("img"), "[TextureImageEdit]", "ImageInfoFilePath=" + P("info.ini"), "ImageFolder=" + P("img"));
			Func<Form, bool> cancel = f => { Click(f, "button_Cancel"); return true; };
			int code = mode == 1 ? Run<Form_ImageEditor>(settings, null, cancel) : Run<Form_ImageEditorForTexture>(settings, null, cancel);
			Assert.Equal(100, code);
			// After Cancel, info.ini still has no Use keys.
			Assert.DoesNotContain("Use", File.ReadAllText(P("info.ini")));
		}

		string SelectorJson(bool[] use, string[] ready)
		{
			// JObject keeps insertion order, so the keys, which are image paths, follow the index
			// order; flipY is true only for index 1.
			var o = new JObject();
			for (int i = 0; i < use.Length; i++)
			{
				// Each image is 100x60 with the red corner.
				o[MakeImage("sel/" + i + ".png")] = new JObject { ["flipY"] = i == 1, ["useImage"] = use[i], ["readyFile"] = ready[i] };
			}
			File.WriteAllText(P("images.json"), o.ToString());
			return P("images.json");
		}

		[Fact]
		public void InpaintSelectorOkRewritesUseFlags()
		{
			// Only the "ready" file exists; "notready" is never created.
			File.WriteAllText(P("ready"), "");
			// the fourth image is not ready: it is not shown, and its entry stays as it was
			var json = SelectorJson(new[] { true, false, true, true }, new[] { P("ready"), P("ready"), P("ready"), P("notready") });
			int code = Run<Form_ImageSelector>(Ini("[ImageSelect]", "SelectorMode=1", "ImageInfoFilePath=" + json), null,
				f =>
				{
					var check = (CheckBox)Field(f, "checkBox_useImage");
					Select(f, "listView_SelectImage", 1);
					Assert.False(check.Checked);
					// the second image is shown flipped as its flipY asks
					var shown = ((PictureBox)Field(f, "pictureBox_SelectedImage")).Image;
					// Red near the bottom left and not at the top left means the image is shown
					// upside down, as its flipY asks.
					Assert.True(RedAt(shown, 3, shown.Height - 4) && !RedAt(shown, 3, 3));
					// Turns the second image on and the first image off.
					check.Checked = true;
					Select(f, "listView_SelectImage", 0);
					check.Checked = false;
					Click(f, "button_OK");
					return true;
				});
			Assert.Equal(0, code);
			var result = JObject.Parse(File.ReadAllText(json));
			// Worked through: input [T, F, T, T] becomes [F, T, T, T] — the first turned off, the
			// second turned on, the third untouched, the fourth never shown. flipY is unchanged.
			Assert.Equal(new[] { false, true, true, true }, result.Properties().Select(p => (bool)p.Value["useImage"]));
			Assert.Equal(new[] { false, true, false, false }, result.Properties().Select(p => (bool)p.Value["flipY"]));
			// The entry that was not shown keeps its readyFile.
			Assert.Equal(P("notready"), (string)result[P("sel/3.png")]["readyFile"]);
			Assert.Equal(P("sel/0.png"), result.Properties().First().Name);
		}

		[Fact]
		public void TextureSelectorTakesArrivingImagesAndOkAppliesToAll()
		{
			// Only ready0 exists at the start, so one item shows. The first step then writes
			// ready1, and the next step waits until the list has two items.
			var json = SelectorJson(new[] { false, false }, new[] { P("ready0"), P("ready1") });
			File.WriteAllText(P("ready0"), "");
			var list = (Func<Form, ListView>)(f => (ListView)Field(f, "listView_SelectImage"));
			int code = Run<Form_ImageSelector>(Ini("[ImageSelect]", "SelectorMode=2", "MultiPlaneMode=True", "ImageInfoFilePath=" + json), null,
				f => { Assert.Single(list(f).Items); File.WriteAllText(P("ready1"), ""); return true; },
				f => list(f).Items.Count == 2,
				f =>
				{
					// Item labels count from 1.
					Assert.Equal("Image 2", list(f).Items[1].Text);
					Select(f, "listView_SelectImage", 1);
					((CheckBox)Field(f, "checkBox_ApplyAll")).Checked = true;
					Click(f, "button_OK");
					return true;
				});
			Assert.Equal(0, code);
			Assert.Equal(new[] { false, true }, JObject.Parse(File.ReadAllText(json)).Properties().Select(p => (bool)p.Value["useImage"]));
			// The ini is expected to end with ApplyToAll and the selected index 1.
			Assert.EndsWith(Ini("ApplyToAll=True", "SelectIndexForApplyToAll=1"), File.ReadAllText(ini));
		}

		[Theory]
		[InlineData("button_Skip", "SkipSelect")]
		[InlineData("button_Retry", "Retry")]
		public void TextureSelectorSkipAndRetryWriteTheirKey(string button, string key)
		{
			File.WriteAllText(P("ready"), "");
			var json = SelectorJson(new[] { true }, new[] { P("ready") });
			int code = Run<Form_ImageSelector>(Ini("[ImageSelect]", "SelectorMode=2", "MultiPlaneMode=True", "ImageInfoFilePath=" + json), null,
				f => { Click(f, button); return true; });
			Assert.Equal(0, code);
			// Each button writes its own key as True at the end of the ini, and the JSON keeps its
			// readyFile entries.
			Assert.EndsWith(key + "=True\n", File.ReadAllText(ini));
			Assert.Contains("readyFile", File.ReadAllText(json));
		}

		[Fact]
		public void SingleImagePreviewerShowsTheImageFittedAndClosesWith0()
		{
			var image = MakeImage("one.png", 300, 200);
			int code = Run<Form_SingleImagePreviewer>(Ini("[SingleImagePreview]", "ImageFilePath=" + image), null,
				f =>
				{
					var box = (PictureBox)Field(f, "pictureBox_Image");
					Assert.Equal(new Size(300, 200), box.Image.Size);
					Assert.Equal(PictureBoxSizeMode.Zoom, box.SizeMode);
					// The box is expected to fill the client area in Zoom mode with the full
					// 300x200 image, and the title is the file name. Close gives exit code 0.
					Assert.Equal(f.ClientSize, box.Size);
					Assert.Equal("one.png", f.Text);
					f.Close();
					return true;
				});
			Assert.Equal(0, code);
		}

		[Theory]
		[InlineData(null, -100)]
		[InlineData("missing.ini", -200)]
		[InlineData("settings.ini", -1000)]
		public void ProgramStartErrors(string settings, int expected)
		{
			// mode 2 without the keys it requires
			File.WriteAllText(ini, Ini("[PtCsLibBase]", "ExecuteMode=2", "StringPoolLang=ENG", "[TextureImageEdit]", "ImageFolder=" + dir));
			// The executable runs through mono in a separate process. The settings path is quoted
			// as one argument: the null case passes none, "missing.ini" is never created, and
			// "settings.ini" is the file written just above.
			var start = new ProcessStartInfo("mono", "\"" + ExePath + "\"" + (settings == null ? "" : " \"" + P(settings) + "\"")) { UseShellExecute = false };
			using (var p = Process.Start(start))
			{
				try
				{
					// Waits at most 60 s.
					Assert.True(p.WaitForExit(60000));
					// Process exit codes keep only 8 bits on Unix, so only the low bytes are
					// compared: -100 → 156, -200 → 56, -1000 → 24.
					Assert.Equal(expected & 0xFF, p.ExitCode & 0xFF);
				}
				finally
				{
					// Kills the process if it is still running, so a failed assert does not leave
					// it behind.
					if (!p.HasExited) p.Kill();
				}
			}
		}
	}
}
