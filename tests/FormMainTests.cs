/*
 * Tests that drive a FormMain built exactly as Program builds it, through its controls, menu,
 * simulated clicks and key presses, and that check settings.ini beside the exe. Each test creates
 * new skin files under skins/320x240 and removes them afterwards. Tests also delete settings.ini
 * before and after running, so every start sees default settings. The tests share that file and
 * that skin folder, which is why parallel runs are turned off. Private helpers find controls by
 * name and check the pixels of the preview against the rectangles each skin declares.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SetVolumeConfig;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SetVolumeConfig.Tests
{
	/// <summary>
	/// Each test starts FormMain as Program does and drives it through its controls and menu. The
	/// screen must be 240x320 or 320x240, so the skins come from skins/320x240 beside the exe.
	/// </summary>
	public class FormMainTests : IDisposable
	{
		/// <summary>
		/// CodeBase is a file URI, so it goes through Uri to get a local folder path for the
		/// assembly that holds FormMain.
		/// </summary>
		private static readonly string appDir = Path.GetDirectoryName(new Uri(typeof(FormMain).Assembly.CodeBase).LocalPath);
		private static readonly string settingsPath = Path.Combine(appDir, "settings.ini");
		private static readonly string skinDir = Path.Combine(appDir, "skins", "320x240");

		private FormMain form;

		/// <summary>
		/// xUnit creates a new instance for each test, so this deletion runs before every test.
		/// </summary>
		public FormMainTests() {
			File.Delete(settingsPath);
		}

		public void Dispose() {
			if (form != null) {
				form.Dispose();
			}
			File.Delete(settingsPath);
		}

		private void Start() {
			form = new FormMain();
			form.Show();
		}

		private T Find<T>(string name) where T : Control {
			// Searches all nested controls; Single throws if the name matches no control or more
			// than one.
			return (T)form.Controls.Find(name, true).Single();
		}

		private void ClickMenu(string text) {
			// Only top-level menu items are searched.
			form.Menu.MenuItems.Cast<MenuItem>().Single(m => m.Text == text).PerformClick();
		}

		/// <summary>
		/// Raises a control's Click as the framework does, through its protected OnClick.
		/// </summary>
		private static void Click(Control control) {
			// OnClick is protected, so reflection is the only way to raise Click without a real
			// mouse message.
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
		}

		/// <summary>
		/// Delivers a key press to the focused control as the message loop does: PreProcessMessage
		/// first, then the control's own WM_KEYDOWN.
		/// </summary>
		private void Press(Keys key) {
			Control focused = form.ActiveControl;
			Message m = Message.Create(focused.Handle, 0x100, (IntPtr)key, IntPtr.Zero);
			// A true result means the control consumed the key, for example as navigation, so its
			// WndProc must not see it too.
			if (!focused.PreProcessMessage(ref m)) {
				typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(focused, new object[] { m });
			}
		}

		private string[] Settings() {
			return File.ReadAllLines(settingsPath);
		}

		[Fact]
		public void StartListsSkinsSelectsDiamondAndWritesDefaults() {
			// Both files only need to exist while the form loads its list, so the finally block
			// deletes them even if Start throws.
			File.WriteAllText(Path.Combine(skinDir, ".ini"), "");
			File.WriteAllText(Path.Combine(skinDir, "other.ini"), "");
			try {
				Start();
			} finally {
				File.Delete(Path.Combine(skinDir, ".ini"));
				File.Delete(Path.Combine(skinDir, "other.ini"));
			}

			ComboBox skins = Find<ComboBox>("comboBoxSkin");
			// Sorted because the test does not fix the list order; a file named only ".ini" must
			// not appear.
			Assert.Equal(new[] { "diamond", "other" }, skins.Items.Cast<string>().OrderBy(s => s));
			Assert.Equal("diamond", skins.SelectedItem);
			Assert.False(Find<CheckBox>("checkBoxDebugSkin").Checked);
			Assert.False(Find<CheckBox>("checkBoxAbsolutPath").Checked);
			Assert.True(Find<CheckBox>("checkBoxHookVolumeKeys").Checked);
			Assert.True(Find<CheckBox>("checkBoxHookVolumeIcon").Checked);
			Assert.True(Find<CheckBox>("checkBoxPlaySound").Checked);
			Assert.Equal("hide", Find<ComboBox>("comboBoxHideOrClose").SelectedItem);
			Assert.Equal("3000", Find<TextBox>("textBoxHideApplication").Text);
			Assert.Equal("1500", Find<TextBox>("textBoxSwitchToMute").Text);
			// These defaults appear on disk after a plain start, with no Save, in exactly this
			// line order.
			Assert.Equal(new[] { "[main]", "skin=diamond", "debug_skin=0", "absolut_skin_path=0", "hook_volume_keys=1", "hook_volume_icon=1", "play_sound=1", "hide_or_close=hide", "[timer]", "hide=3000", "mute=1500" }, Settings());
		}

		[Fact]
		public void SaveWritesTheControlsAndAStartShowsThemAgain() {
			Start();
			Find<CheckBox>("checkBoxDebugSkin").Checked = true;
			Find<CheckBox>("checkBoxPlaySound").Checked = false;
			Find<ComboBox>("comboBoxHideOrClose").SelectedItem = "close";
			Find<TextBox>("textBoxHideApplication").Text = "4000";
			Find<TextBox>("textBoxSwitchToMute").Text = "250";
			ClickMenu("Save");

			Assert.Contains("debug_skin=1", Settings());
			Assert.Contains("play_sound=0", Settings());
			Assert.Contains("hide_or_close=close", Settings());
			Assert.Contains("hide=4000", Settings());
			Assert.Contains("mute=250", Settings());

			// A fresh form has to read back what Save wrote.
			form.Dispose();
			Start();
			Assert.True(Find<CheckBox>("checkBoxDebugSkin").Checked);
			Assert.False(Find<CheckBox>("checkBoxPlaySound").Checked);
			Assert.Equal("close", Find<ComboBox>("comboBoxHideOrClose").SelectedItem);
			Assert.Equal("4000", Find<TextBox>("textBoxHideApplication").Text);
			Assert.Equal("250", Find<TextBox>("textBoxSwitchToMute").Text);
		}

		[Fact]
		public void ExitClosesTheWindow() {
			Start();
			ClickMenu("Exit");

			Assert.False(form.Visible);
		}

		[Fact]
		public void TabLabelsSwitchThePanels() {
			Start();
			Panel config = Find<Panel>("panelConfig");
			Panel preview = Find<Panel>("panelPreview");
			LinkLabel configLabel = Find<LinkLabel>("linkLabelConfig");
			LinkLabel previewLabel = Find<LinkLabel>("linkLabelPreview");

			// The active tab's label turns white and its panel becomes visible and enabled; the
			// other label turns light gray and its panel is hidden and disabled.
			Click(previewLabel);
			Assert.True(preview.Visible && preview.Enabled);
			Assert.False(config.Visible || config.Enabled);
			Assert.Equal(Color.White, previewLabel.BackColor);
			Assert.Equal(Color.LightGray, configLabel.BackColor);

			Click(configLabel);
			Assert.True(config.Visible && config.Enabled);
			Assert.False(preview.Visible || preview.Enabled);
			Assert.Equal(Color.White, configLabel.BackColor);
			Assert.Equal(Color.LightGray, previewLabel.BackColor);
		}

		[Fact]
		public void UpAndDownStepThroughTheRingOfTheActiveTab() {
			string[] ring = { "comboBoxSkin", "checkBoxDebugSkin", "checkBoxPlaySound", "checkBoxHookVolumeIcon", "checkBoxHookVolumeKeys", "checkBoxAbsolutPath", "comboBoxHideOrClose", "textBoxSwitchToMute", "textBoxHideApplication", "linkLabelConfig", "linkLabelPreview" };
			Start();
			Assert.Equal(ring[0], form.ActiveControl.Name);
			// The loop runs ring.Length times, and i % ring.Length wraps around. With 11 entries,
			// the last Down goes from linkLabelPreview back to ring[0].
			for (int i = 1; i <= ring.Length; i++) {
				Press(Keys.Down);
				Assert.Equal(ring[i % ring.Length], form.ActiveControl.Name);
			}
			// The first Up from comboBoxSkin wraps to ring[10], then the loop walks backward to
			// ring[0].
			for (int i = ring.Length - 1; i >= 0; i--) {
				Press(Keys.Up);
				Assert.Equal(ring[i], form.ActiveControl.Name);
			}

			// On the preview tab the ring holds only the two labels, so Down and Up just alternate
			// between them.
			Click(Find<LinkLabel>("linkLabelPreview"));
			Find<LinkLabel>("linkLabelPreview").Focus();
			Press(Keys.Down);
			Assert.Equal("linkLabelConfig", form.ActiveControl.Name);
			Press(Keys.Up);
			Assert.Equal("linkLabelPreview", form.ActiveControl.Name);
		}

		/// <summary>
		/// Writes skins/320x240/name.ini and a solid PNG in skins/320x240/name/ for each part; parts
		/// are "key=colour@x,y,width,height", or "key=" for an empty value.
		/// </summary>
		private static void WriteSkin(string name, string main, params string[] parts) {
			Directory.CreateDirectory(Path.Combine(skinDir, name));
			string ini = "[main]\n" + main + "\n[images]\n";
			foreach (string part in parts) {
				string key = part.Split('=')[0];
				// For "image_80=Red@100,140,40,40" the key is image_80 and spec is Red plus
				// 100,140,40,40. A value with no '@', such as missing.png, is written as it stands
				// and gets no image file.
				string[] spec = part.Split('=')[1].Split('@');
				if (spec.Length == 2) {
					int[] r = spec[1].Split(',').Select(int.Parse).ToArray();
					// r holds x, y, width and height; only width and height size the bitmap.
					using (Bitmap b = new Bitmap(r[2], r[3])) {
						using (Graphics g = Graphics.FromImage(b)) {
							g.Clear(Color.FromName(spec[0]));
						}
						b.Save(Path.Combine(skinDir, name, key + ".png"), ImageFormat.Png);
					}
					// The ini refers to the PNG by file name and stores its top-left corner under
					// key_location.
					ini += key + "=" + key + ".png\n" + key + "_location=" + r[0] + "," + r[1] + "\n";
				} else {
					ini += key + "=" + spec[0] + "\n";
				}
			}
			File.WriteAllText(Path.Combine(skinDir, name + ".ini"), ini);
		}

		/// <summary>
		/// Whether the preview shows colour over the middle of the background rectangle x,y,w,h.
		/// </summary>
		private bool Shows(string colour, int x, int y, int w, int h) {
			Bitmap preview = (Bitmap)Find<PictureBox>("pictureBoxPreview").Image;
			// Skin coordinates are on a 240-wide portrait screen. For a 120-pixel-wide preview the
			// scale is 0.5, so the centre of 100,140,40,40, which is (120,160), is sampled at
			// (60,80).
			double scale = preview.Width / 240.0;
			// The ARGB values are compared because Color equality also compares names.
			return preview.GetPixel((int)((x + w / 2) * scale), (int)((y + h / 2) * scale)).ToArgb() == Color.FromName(colour).ToArgb();
		}

		[Fact]
		public void ChoosingASkinDrawsItsPartsScaledIntoThePreview() {
			// testfull turns on extra buttons and has a close image. testplain turns them off and
			// leaves close empty. testbroken points close at a file that is never written.
			string[] always = { "image_bg=White@0,0,240,320", "image_80=Red@100,140,40,40", "image_plus=Lime@180,60,40,20", "image_minus=Blue@20,60,40,20", "image_mode_phone=Yellow@100,10,30,30" };
			string[] extras = { "image_mute_button=Cyan@20,200,60,30", "image_vibrate_button=Black@100,260,60,30" };
			try {
				WriteSkin("testfull", "use_extra_buttons=1", always.Concat(extras).Concat(new[] { "image_close=Magenta@180,260,40,40" }).ToArray());
				WriteSkin("testplain", "use_extra_buttons=0", always.Concat(extras).Concat(new[] { "image_close=" }).ToArray());
				WriteSkin("testbroken", "use_extra_buttons=0", always.Concat(new[] { "image_close=missing.png" }).ToArray());
				Start();
				ComboBox skins = Find<ComboBox>("comboBoxSkin");

				skins.SelectedItem = "testfull";
				Image full = Find<PictureBox>("pictureBoxPreview").Image;
				// The preview keeps the 240:320 aspect ratio of the screen.
				Assert.Equal((int)(320 * full.Width / 240.0), full.Height);
				Assert.True(Shows("Red", 100, 140, 40, 40) && Shows("Lime", 180, 60, 40, 20) && Shows("Blue", 20, 60, 40, 20) && Shows("Yellow", 100, 10, 30, 30));
				Assert.True(Shows("Magenta", 180, 260, 40, 40) && Shows("Cyan", 20, 200, 60, 30) && Shows("Black", 100, 260, 60, 30));
				// 140,180,40,40 is covered by no part, so the background must show there.
				Assert.True(Shows("White", 140, 180, 40, 40));

				skins.SelectedItem = "testplain";
				Assert.True(Shows("Red", 100, 140, 40, 40) && Shows("Yellow", 100, 10, 30, 30));
				// With extras off and close empty, the areas for the mute, vibrate and close
				// buttons stay background white.
				Assert.True(Shows("White", 180, 260, 40, 40) && Shows("White", 20, 200, 60, 30) && Shows("White", 100, 260, 60, 30));

				Image plain = Find<PictureBox>("pictureBoxPreview").Image;
				skins.SelectedItem = "testbroken";
				// A skin whose image cannot be loaded leaves the same preview Image instance in
				// place.
				Assert.Same(plain, Find<PictureBox>("pictureBoxPreview").Image);
			} finally {
				foreach (string name in new[] { "testfull", "testplain", "testbroken" }) {
					File.Delete(Path.Combine(skinDir, name + ".ini"));
					Directory.Delete(Path.Combine(skinDir, name), true);
				}
			}
		}

		[Fact]
		public void NoSkinWarnsAndEnds() {
			// Moving diamond.ini aside takes away the skin the form selects by default.
			string diamond = Path.Combine(skinDir, "diamond.ini");
			File.Move(diamond, diamond + ".away");
			string warning = null;
			// The Forms timer ticks on the UI thread while the error box runs its own message
			// loop. It records the title of the first open form that is not FormMain, then closes
			// it.
			Timer closer = new Timer();
			closer.Tick += delegate {
				Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is FormMain));
				if (box != null) {
					warning = box.Text;
					box.Close();
				}
			};
			try {
				closer.Start();
				// Under Mono, showing a form that Application.Exit disposed during Load throws.
				Record.Exception(() => Start());
			} finally {
				// The finally block puts diamond.ini back so later tests still find it.
				closer.Dispose();
				File.Move(diamond + ".away", diamond);
			}
			Assert.Equal("SetVolume - Error", warning);
			// After the warning is closed, the form has been disposed instead of being shown.
			Assert.True(form.IsDisposed);
		}
	}
}
