using System;
using System.IO;
using System.Linq;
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
		private static readonly string appDir = Path.GetDirectoryName(new Uri(typeof(FormMain).Assembly.CodeBase).LocalPath);
		private static readonly string settingsPath = Path.Combine(appDir, "settings.ini");
		private static readonly string skinDir = Path.Combine(appDir, "skins", "320x240");

		private FormMain form;

		public FormMainTests() {
			File.Delete(settingsPath);
		}

		public void Dispose() {
			if (form != null) {
				form.Dispose();
			}
			File.Delete(settingsPath);
		}

		private FormMain Start() {
			form = new FormMain();
			form.Show();
			return form;
		}

		private T Find<T>(string name) where T : Control {
			return (T)form.Controls.Find(name, true).Single();
		}

		private void ClickMenu(string text) {
			form.Menu.MenuItems.Cast<MenuItem>().Single(m => m.Text == text).PerformClick();
		}

		private string[] Settings() {
			return File.ReadAllLines(settingsPath);
		}

		[Fact]
		public void StartListsSkinsSelectsDiamondAndWritesDefaults() {
			File.WriteAllText(Path.Combine(skinDir, ".ini"), "");
			File.WriteAllText(Path.Combine(skinDir, "other.ini"), "");
			try {
				Start();
			} finally {
				File.Delete(Path.Combine(skinDir, ".ini"));
				File.Delete(Path.Combine(skinDir, "other.ini"));
			}

			ComboBox skins = Find<ComboBox>("comboBoxSkin");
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
	}
}
