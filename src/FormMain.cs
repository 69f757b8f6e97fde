/*
 * A Windows Forms dialog that edits the settings.ini file next to the executable and previews the
 * chosen skin. On Load, loadSettings works out a skin folder from the primary screen size, fills
 * the skin list from that folder's .ini files, reads each setting with a default, and writes them
 * all straight back. Picking a skin or resizing the picture box calls createPreview, which draws
 * the skin's images onto a full-size bitmap through a device context and then scales it into the
 * picture box. Two link labels switch between the config and preview panels, and OnKeyDown
 * replaces Up/Down with a fixed focus cycle. saveSettings needs the ini field that loadSettings
 * sets.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using Gajatko.IniFiles;
using SetVolume;

namespace SetVolumeConfig
{
	public class FormMain : System.Windows.Forms.Form
	{
		#region Fields

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.Panel panelHideApplication;
		private System.Windows.Forms.Panel panelSkin;
		private System.Windows.Forms.Panel panelAfterTimeout;
		private System.Windows.Forms.Panel panelSwitchToMute;
		private System.Windows.Forms.MenuItem menuItemSave;
		private System.Windows.Forms.MenuItem menuItemExit;
		private System.Windows.Forms.PictureBox pictureBoxPreview;
		private System.Windows.Forms.Label labelSwitchToMute1;
		private System.Windows.Forms.Label labelSwitchToMute2;
		private System.Windows.Forms.Label labelHideAppliation2;
		private System.Windows.Forms.Label labelHideAppliation1;
		private System.Windows.Forms.Label labelHideOrClose2;
		private System.Windows.Forms.ComboBox comboBoxHideOrClose;
		private System.Windows.Forms.Label labelHideOrClose;
		private System.Windows.Forms.ComboBox comboBoxSkin;
		private System.Windows.Forms.Label labelSkin;
		private System.Windows.Forms.Panel panelConfig;
		private System.Windows.Forms.CheckBox checkBoxPlaySound;
		private System.Windows.Forms.CheckBox checkBoxHookVolumeIcon;
		private System.Windows.Forms.CheckBox checkBoxHookVolumeKeys;
		private System.Windows.Forms.CheckBox checkBoxAbsolutPath;
		private System.Windows.Forms.CheckBox checkBoxDebugSkin;
		private System.Windows.Forms.Panel panelPreview;
		private System.Windows.Forms.Panel panelTab;
		private System.Windows.Forms.LinkLabel linkLabelPreview;
		private System.Windows.Forms.LinkLabel linkLabelConfig;
		private System.Windows.Forms.TextBox textBoxSwitchToMute;
		private System.Windows.Forms.TextBox textBoxHideApplication;
		private System.Windows.Forms.Panel panelCheckBoxes;

		/// <summary>
		/// The settings.ini document; created in loadSettings and written out by saveSettings.
		/// </summary>
		private IniFile ini;
		/// <summary>
		/// The selected skin's own ini, reloaded on every createPreview call.
		/// </summary>
		private IniFile iniSkin;
		/// <summary>
		/// Full-size composition of the skin at the background image's native size; disposed at the
		/// end of each createPreview.
		/// </summary>
		private Bitmap bPreview;
		/// <summary>
		/// Scaled copy handed to the picture box; it is disposed only when a later preview replaces
		/// it.
		/// </summary>
		private Bitmap bPreviewResized;
		private Graphics gPreview;
		private Graphics gPreviewResized;
		/// <summary>
		/// Folder name under skins, larger screen side first, so both orientations of one screen
		/// share a folder: 240x320 and 320x240 both give "320x240".
		/// </summary>
		private string resolutionDir;
		/// <summary>
		/// Recomputed by loadSettings and createPreview; selects the "L"-suffixed location keys and
		/// the scaling rule in getScaledImageDimensions.
		/// </summary>
		private bool landScape;
		/// <summary>
		/// Created in FormMain_Load; every image in createPreview is loaded through it.
		/// </summary>
		private IImagingFactory iImagingFactory;

		#endregion Fields

		#region Constructor

		public FormMain()
		{
			InitializeComponent();

			// The icon comes from a resource embedded in the assembly rather than from a file on
			// disk.
			this.Icon = new System.Drawing.Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("SetVolumeConfig.SetVolume.ico"));

			// With KeyPreview set, the form's OnKeyDown sees arrow keys before the focused control
			// does, which the custom Up/Down navigation depends on.
			this.KeyPreview = true;
		} //FormMain

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion Constructor

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuItemSave = new System.Windows.Forms.MenuItem();
			this.menuItemExit = new System.Windows.Forms.MenuItem();
			this.panelSwitchToMute = new System.Windows.Forms.Panel();
			this.textBoxSwitchToMute = new System.Windows.Forms.TextBox();
			this.labelSwitchToMute1 = new System.Windows.Forms.Label();
			this.labelSwitchToMute2 = new System.Windows.Forms.Label();
			this.panelHideApplication = new System.Windows.Forms.Panel();
			this.textBoxHideApplication = new System.Windows.Forms.TextBox();
			this.labelHideAppliation2 = new System.Windows.Forms.Label();
			this.labelHideAppliation1 = new System.Windows.Forms.Label();
			this.panelAfterTimeout = new System.Windows.Forms.Panel();
			this.comboBoxHideOrClose = new System.Windows.Forms.ComboBox();
			this.labelHideOrClose2 = new System.Windows.Forms.Label();
			this.labelHideOrClose = new System.Windows.Forms.Label();
			this.panelSkin = new System.Windows.Forms.Panel();
			this.comboBoxSkin = new System.Windows.Forms.ComboBox();
			this.labelSkin = new System.Windows.Forms.Label();
			this.pictureBoxPreview = new System.Windows.Forms.PictureBox();
			this.panelConfig = new System.Windows.Forms.Panel();
			this.panelCheckBoxes = new System.Windows.Forms.Panel();
			this.checkBoxAbsolutPath = new System.Windows.Forms.CheckBox();
			this.checkBoxHookVolumeKeys = new System.Windows.Forms.CheckBox();
			this.checkBoxHookVolumeIcon = new System.Windows.Forms.CheckBox();
			this.checkBoxPlaySound = new System.Windows.Forms.CheckBox();
			this.checkBoxDebugSkin = new System.Windows.Forms.CheckBox();
			this.panelPreview = new System.Windows.Forms.Panel();
			this.panelTab = new System.Windows.Forms.Panel();
			this.linkLabelConfig = new System.Windows.Forms.LinkLabel();
			this.linkLabelPreview = new System.Windows.Forms.LinkLabel();
			this.panelSwitchToMute.SuspendLayout();
			this.panelHideApplication.SuspendLayout();
			this.panelAfterTimeout.SuspendLayout();
			this.panelSkin.SuspendLayout();
			this.panelConfig.SuspendLayout();
			this.panelCheckBoxes.SuspendLayout();
			this.panelPreview.SuspendLayout();
			this.panelTab.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.Add(this.menuItemSave);
			this.mainMenu.MenuItems.Add(this.menuItemExit);
			// 
			// menuItemSave
			// 
			this.menuItemSave.Text = "Save";
			this.menuItemSave.Click += new System.EventHandler(this.menuItemSave_Click);
			// 
			// menuItemExit
			// 
			this.menuItemExit.Text = "Exit";
			this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
			// 
			// panelSwitchToMute
			// 
			this.panelSwitchToMute.Controls.Add(this.textBoxSwitchToMute);
			this.panelSwitchToMute.Controls.Add(this.labelSwitchToMute1);
			this.panelSwitchToMute.Controls.Add(this.labelSwitchToMute2);
			this.panelSwitchToMute.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelSwitchToMute.Location = new System.Drawing.Point(0, 144);
			this.panelSwitchToMute.Name = "panelSwitchToMute";
			this.panelSwitchToMute.Size = new System.Drawing.Size(169, 24);
			// 
			// textBoxSwitchToMute
			// 
			this.textBoxSwitchToMute.Location = new System.Drawing.Point(128, 2);
			this.textBoxSwitchToMute.MaxLength = 5;
			this.textBoxSwitchToMute.Name = "textBoxSwitchToMute";
			this.textBoxSwitchToMute.Size = new System.Drawing.Size(67, 22);
			this.textBoxSwitchToMute.TabIndex = 0;
			this.textBoxSwitchToMute.Text = "1000";
			// 
			// labelSwitchToMute1
			// 
			this.labelSwitchToMute1.Location = new System.Drawing.Point(201, 3);
			this.labelSwitchToMute1.Name = "labelSwitchToMute1";
			this.labelSwitchToMute1.Size = new System.Drawing.Size(36, 18);
			this.labelSwitchToMute1.Text = "ms";
			// 
			// labelSwitchToMute2
			// 
			this.labelSwitchToMute2.Location = new System.Drawing.Point(0, 3);
			this.labelSwitchToMute2.Name = "labelSwitchToMute2";
			this.labelSwitchToMute2.Size = new System.Drawing.Size(124, 18);
			this.labelSwitchToMute2.Text = "Switch to Mute after";
			// 
			// panelHideApplication
			// 
			this.panelHideApplication.Controls.Add(this.textBoxHideApplication);
			this.panelHideApplication.Controls.Add(this.labelHideAppliation2);
			this.panelHideApplication.Controls.Add(this.labelHideAppliation1);
			this.panelHideApplication.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelHideApplication.Location = new System.Drawing.Point(0, 168);
			this.panelHideApplication.Name = "panelHideApplication";
			this.panelHideApplication.Size = new System.Drawing.Size(169, 24);
			// 
			// textBoxHideApplication
			// 
			this.textBoxHideApplication.Location = new System.Drawing.Point(128, 0);
			this.textBoxHideApplication.MaxLength = 5;
			this.textBoxHideApplication.Name = "textBoxHideApplication";
			this.textBoxHideApplication.Size = new System.Drawing.Size(67, 22);
			this.textBoxHideApplication.TabIndex = 0;
			this.textBoxHideApplication.Text = "1000";
			// 
			// labelHideAppliation2
			// 
			this.labelHideAppliation2.Location = new System.Drawing.Point(201, 3);
			this.labelHideAppliation2.Name = "labelHideAppliation2";
			this.labelHideAppliation2.Size = new System.Drawing.Size(36, 18);
			this.labelHideAppliation2.Text = "ms";
			// 
			// labelHideAppliation1
			// 
			this.labelHideAppliation1.Location = new System.Drawing.Point(0, 3);
			this.labelHideAppliation1.Name = "labelHideAppliation1";
			this.labelHideAppliation1.Size = new System.Drawing.Size(124, 18);
			this.labelHideAppliation1.Text = "Hide Application after";
			// 
			// panelAfterTimeout
			// 
			this.panelAfterTimeout.Controls.Add(this.comboBoxHideOrClose);
			this.panelAfterTimeout.Controls.Add(this.labelHideOrClose2);
			this.panelAfterTimeout.Controls.Add(this.labelHideOrClose);
			this.panelAfterTimeout.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelAfterTimeout.Location = new System.Drawing.Point(0, 122);
			this.panelAfterTimeout.Name = "panelAfterTimeout";
			this.panelAfterTimeout.Size = new System.Drawing.Size(169, 22);
			// 
			// comboBoxHideOrClose
			// 
			this.comboBoxHideOrClose.Items.Add("hide");
			this.comboBoxHideOrClose.Items.Add("close");
			this.comboBoxHideOrClose.Location = new System.Drawing.Point(81, 0);
			this.comboBoxHideOrClose.Name = "comboBoxHideOrClose";
			this.comboBoxHideOrClose.Size = new System.Drawing.Size(66, 22);
			this.comboBoxHideOrClose.TabIndex = 0;
			// 
			// labelHideOrClose2
			// 
			this.labelHideOrClose2.Location = new System.Drawing.Point(147, 3);
			this.labelHideOrClose2.Name = "labelHideOrClose2";
			this.labelHideOrClose2.Size = new System.Drawing.Size(93, 18);
			this.labelHideOrClose2.Text = "the Application";
			// 
			// labelHideOrClose
			// 
			this.labelHideOrClose.Location = new System.Drawing.Point(0, 3);
			this.labelHideOrClose.Name = "labelHideOrClose";
			this.labelHideOrClose.Size = new System.Drawing.Size(81, 18);
			this.labelHideOrClose.Text = "After Timeout";
			// 
			// panelSkin
			// 
			this.panelSkin.Controls.Add(this.comboBoxSkin);
			this.panelSkin.Controls.Add(this.labelSkin);
			this.panelSkin.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelSkin.Location = new System.Drawing.Point(0, 0);
			this.panelSkin.Name = "panelSkin";
			this.panelSkin.Size = new System.Drawing.Size(169, 22);
			// 
			// comboBoxSkin
			// 
			this.comboBoxSkin.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.comboBoxSkin.Location = new System.Drawing.Point(81, 0);
			this.comboBoxSkin.Name = "comboBoxSkin";
			this.comboBoxSkin.Size = new System.Drawing.Size(88, 22);
			this.comboBoxSkin.TabIndex = 0;
			this.comboBoxSkin.SelectedIndexChanged += new System.EventHandler(this.comboBoxSkin_SelectedIndexChanged);
			// 
			// labelSkin
			// 
			this.labelSkin.Location = new System.Drawing.Point(0, 3);
			this.labelSkin.Name = "labelSkin";
			this.labelSkin.Size = new System.Drawing.Size(81, 18);
			this.labelSkin.Text = "Choose Skin:";
			// 
			// pictureBoxPreview
			// 
			this.pictureBoxPreview.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pictureBoxPreview.Location = new System.Drawing.Point(0, 0);
			this.pictureBoxPreview.Name = "pictureBoxPreview";
			this.pictureBoxPreview.Size = new System.Drawing.Size(176, 160);
			this.pictureBoxPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pictureBoxPreview.Resize += new System.EventHandler(this.pictureBoxPreview_Resize);
			// 
			// panelConfig
			// 
			this.panelConfig.AutoScroll = true;
			this.panelConfig.Controls.Add(this.panelHideApplication);
			this.panelConfig.Controls.Add(this.panelSwitchToMute);
			this.panelConfig.Controls.Add(this.panelAfterTimeout);
			this.panelConfig.Controls.Add(this.panelCheckBoxes);
			this.panelConfig.Controls.Add(this.panelSkin);
			this.panelConfig.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelConfig.Location = new System.Drawing.Point(0, 0);
			this.panelConfig.Name = "panelConfig";
			this.panelConfig.Size = new System.Drawing.Size(176, 160);
			// 
			// panelCheckBoxes
			// 
			this.panelCheckBoxes.Controls.Add(this.checkBoxAbsolutPath);
			this.panelCheckBoxes.Controls.Add(this.checkBoxHookVolumeKeys);
			this.panelCheckBoxes.Controls.Add(this.checkBoxHookVolumeIcon);
			this.panelCheckBoxes.Controls.Add(this.checkBoxPlaySound);
			this.panelCheckBoxes.Controls.Add(this.checkBoxDebugSkin);
			this.panelCheckBoxes.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelCheckBoxes.Location = new System.Drawing.Point(0, 22);
			this.panelCheckBoxes.Name = "panelCheckBoxes";
			this.panelCheckBoxes.Size = new System.Drawing.Size(169, 100);
			// 
			// checkBoxAbsolutPath
			// 
			this.checkBoxAbsolutPath.Dock = System.Windows.Forms.DockStyle.Top;
			this.checkBoxAbsolutPath.Location = new System.Drawing.Point(0, 80);
			this.checkBoxAbsolutPath.Name = "checkBoxAbsolutPath";
			this.checkBoxAbsolutPath.Size = new System.Drawing.Size(169, 20);
			this.checkBoxAbsolutPath.TabIndex = 4;
			this.checkBoxAbsolutPath.Text = "use absolut path for skin file";
			// 
			// checkBoxHookVolumeKeys
			// 
			this.checkBoxHookVolumeKeys.Dock = System.Windows.Forms.DockStyle.Top;
			this.checkBoxHookVolumeKeys.Location = new System.Drawing.Point(0, 60);
			this.checkBoxHookVolumeKeys.Name = "checkBoxHookVolumeKeys";
			this.checkBoxHookVolumeKeys.Size = new System.Drawing.Size(169, 20);
			this.checkBoxHookVolumeKeys.TabIndex = 3;
			this.checkBoxHookVolumeKeys.Text = "hook volume keys";
			// 
			// checkBoxHookVolumeIcon
			// 
			this.checkBoxHookVolumeIcon.Dock = System.Windows.Forms.DockStyle.Top;
			this.checkBoxHookVolumeIcon.Location = new System.Drawing.Point(0, 40);
			this.checkBoxHookVolumeIcon.Name = "checkBoxHookVolumeIcon";
			this.checkBoxHookVolumeIcon.Size = new System.Drawing.Size(169, 20);
			this.checkBoxHookVolumeIcon.TabIndex = 2;
			this.checkBoxHookVolumeIcon.Text = "hook volume icon";
			// 
			// checkBoxPlaySound
			// 
			this.checkBoxPlaySound.Dock = System.Windows.Forms.DockStyle.Top;
			this.checkBoxPlaySound.Location = new System.Drawing.Point(0, 20);
			this.checkBoxPlaySound.Name = "checkBoxPlaySound";
			this.checkBoxPlaySound.Size = new System.Drawing.Size(169, 20);
			this.checkBoxPlaySound.TabIndex = 1;
			this.checkBoxPlaySound.Text = "play sound notification";
			// 
			// checkBoxDebugSkin
			// 
			this.checkBoxDebugSkin.Dock = System.Windows.Forms.DockStyle.Top;
			this.checkBoxDebugSkin.Location = new System.Drawing.Point(0, 0);
			this.checkBoxDebugSkin.Name = "checkBoxDebugSkin";
			this.checkBoxDebugSkin.Size = new System.Drawing.Size(169, 20);
			this.checkBoxDebugSkin.TabIndex = 0;
			this.checkBoxDebugSkin.Text = "show polygons for skin debugging";
			// 
			// panelPreview
			// 
			this.panelPreview.AutoScroll = true;
			this.panelPreview.Controls.Add(this.pictureBoxPreview);
			this.panelPreview.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelPreview.Location = new System.Drawing.Point(0, 0);
			this.panelPreview.Name = "panelPreview";
			this.panelPreview.Size = new System.Drawing.Size(176, 160);
			this.panelPreview.Visible = false;
			// 
			// panelTab
			// 
			this.panelTab.Controls.Add(this.linkLabelConfig);
			this.panelTab.Controls.Add(this.linkLabelPreview);
			this.panelTab.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelTab.Location = new System.Drawing.Point(0, 160);
			this.panelTab.Name = "panelTab";
			this.panelTab.Size = new System.Drawing.Size(176, 20);
			// 
			// linkLabelConfig
			// 
			this.linkLabelConfig.Dock = System.Windows.Forms.DockStyle.Left;
			this.linkLabelConfig.Location = new System.Drawing.Point(0, 0);
			this.linkLabelConfig.Name = "linkLabelConfig";
			this.linkLabelConfig.Size = new System.Drawing.Size(87, 20);
			this.linkLabelConfig.TabIndex = 0;
			this.linkLabelConfig.Text = "Config";
			this.linkLabelConfig.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.linkLabelConfig.Click += new System.EventHandler(this.linkLabelConfig_Click);
			// 
			// linkLabelPreview
			// 
			this.linkLabelPreview.BackColor = System.Drawing.Color.LightGray;
			this.linkLabelPreview.Dock = System.Windows.Forms.DockStyle.Right;
			this.linkLabelPreview.Location = new System.Drawing.Point(87, 0);
			this.linkLabelPreview.Name = "linkLabelPreview";
			this.linkLabelPreview.Size = new System.Drawing.Size(89, 20);
			this.linkLabelPreview.TabIndex = 1;
			this.linkLabelPreview.Text = "Preview";
			this.linkLabelPreview.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.linkLabelPreview.Click += new System.EventHandler(this.linkLabelPreview_Click);
			// 
			// FormMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.panelConfig);
			this.Controls.Add(this.panelPreview);
			this.Controls.Add(this.panelTab);
			this.Menu = this.mainMenu;
			this.Name = "FormMain";
			this.Text = "SetVolume Config";
			this.Load += new System.EventHandler(this.FormMain_Load);
			this.panelSwitchToMute.ResumeLayout(false);
			this.panelHideApplication.ResumeLayout(false);
			this.panelAfterTimeout.ResumeLayout(false);
			this.panelSkin.ResumeLayout(false);
			this.panelConfig.ResumeLayout(false);
			this.panelCheckBoxes.ResumeLayout(false);
			this.panelPreview.ResumeLayout(false);
			this.panelTab.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion Windows Form Designer generated code


		#region Form Event Handlers

		private void FormMain_Load(object sender, System.EventArgs e) {
			// This must come before loadSettings: setting comboBoxSkin.SelectedItem there can
			// raise SelectedIndexChanged, which runs createPreview and uses this factory.
			iImagingFactory = new ImagingFactory();

			loadSettings();

			comboBoxSkin.Focus();
		}

		private void menuItemExit_Click(object sender, System.EventArgs e) {
			Application.Exit();
		}

		private void menuItemSave_Click(object sender, System.EventArgs e) {
			saveSettings();
		}

		private void comboBoxSkin_SelectedIndexChanged(object sender, System.EventArgs e) {
			createPreview();
		}

		private void pictureBoxPreview_Resize(object sender, System.EventArgs e) {
			createPreview();
		}

		#endregion Form Event Handlers

		#region Functions

		/// <summary>
		/// Loads skins\&lt;resolutionDir&gt;\&lt;skin&gt;.ini and draws the images it names from
		/// the skins\&lt;resolutionDir&gt;\&lt;skin&gt; folder in this order: background, thumb,
		/// plus, minus, phone icon, then the close icon if its key is non-empty, and the mute and
		/// vibrate buttons only if use_extra_buttons is "1". Any exception, such as a missing file
		/// or a malformed location, is swallowed and leaves the previous preview on screen.
		/// </summary>
		private void createPreview() {
			// check landscape or portrait orientation
			Rectangle s = Screen.PrimaryScreen.Bounds;
			if (s.Height > s.Width) {
				landScape = false;
			} else {
				landScape = true;
			}

			IntPtr hDC = IntPtr.Zero;

			try {
				// load the ini file
				iniSkin = IniFile.FromFile(AppPath() + "\\skins\\" + resolutionDir + "\\" + comboBoxSkin.SelectedItem + ".ini", false);

				if (iniSkin != null) {
					// load the background
					IImage iImageBackground;
					if (landScape) {
						iImagingFactory.CreateImageFromFile(AppPath() + "\\skins\\" + resolutionDir + "\\" + comboBoxSkin.SelectedItem + "\\" + iniSkin["images"]["image_bgL"], out iImageBackground);
					} else {
						iImagingFactory.CreateImageFromFile(AppPath() + "\\skins\\" + resolutionDir + "\\" + comboBoxSkin.SelectedItem + "\\" + iniSkin["images"]["image_bg"], out iImageBackground);
					}
					IImage iImage;
					ImageInfo imageInfo;
					iImageBackground.GetImageInfo(out imageInfo);
					// The bitmap takes the background's native size, so every skin location below
					// is in the skin's own pixel coordinates.
					bPreview = new Bitmap((int)imageInfo.Width, (int)imageInfo.Height);

					gPreview = Graphics.FromImage(bPreview);
					// the Graphics can't be used while its device context is held, so clear first
					gPreview.Clear(Color.White);
					// Between GetHdc and ReleaseHdc the Graphics object must not be used directly;
					// all drawing goes through hDC.
					hDC = gPreview.GetHdc();

					// draw the background
					string location;
					// Origin is 0,0 here, so the width and height also equal the right and bottom
					// edges.
					Rectangle rect = new Rectangle(0, 0, bPreview.Width, bPreview.Height);
					iImageBackground.Draw(hDC, ref rect, IntPtr.Zero);

					// draw the ui thumb/slider
					iImagingFactory.CreateImageFromFile(AppPath() + "\\skins\\" + resolutionDir + "\\" + comboBoxSkin.SelectedItem + "\\" + iniSkin["images"]["image_80"], out iImage);
					iImage.GetImageInfo(out imageInfo);
					if (landScape) {
						location = iniSkin["images"]["image_80_locationL"];
					} else {
						location = iniSkin["images"]["image_80_location"];
					}
					// A location has the form "x,y". The third and fourth values are x plus the
					// image width and y plus the image height, which are the right and bottom
					// edges rather than sizes. For example, "10,20" with a 30x40 image gives
					// 10,20,40,60. A location without a comma throws here and aborts the whole
					// preview.
					rect = new Rectangle(Convert.ToInt32(location.Split(",".ToCharArray())[0]), Convert.ToInt32(location.Split(",".ToCharArray())[1]), (int)imageInfo.Width + Convert.ToInt32(location.Split(",".ToCharArray())[0]), (int)imageInfo.Height + Convert.ToInt32(location.Split(",".ToCharArray())[1]));
					iImage.Draw(hDC, ref rect, IntPtr.Zero);
					iImage = null; // release


					// draw the ui plus
					iImagingFactory.CreateImageFromFile(AppPath() + "\\skins\\" + resolutionDir + "\\" + comboBoxSkin.SelectedItem + "\\" + iniSkin["images"]["image_plus"], out iImage);
					iImage.GetImageInfo(out imageInfo);
					if (landScape) {
						location = iniSkin["images"]["image_plus_locationL"];
					} else {
						location = iniSkin["images"]["image_plus_location"];
					}
					// Same location rule as the thumb, using the plus image's size.
					rect = new Rectangle(Convert.ToInt32(location.Split(",".ToCharArray())[0]), Convert.ToInt32(location.Split(",".ToCharArray())[1]), (int)imageInfo.Width + Convert.ToInt32(location.Split(",".ToCharArray())[0]), (int)imageInfo.Height + Convert.ToInt32(location.Split(",".ToCharArray())[1]));
					iImage.Draw(hDC, ref rect, IntPtr.Zero);
					iImage = null; // release

					// draw the ui minus
					iImagingFactory.CreateImageFromFile(AppPath() + "\\skins\\" + resolutionDir + "\\" + comboBoxSkin.SelectedItem + "\\" + iniSkin["images"]["image_minus"], out iImage);
					iImage.GetImageInfo(out imageInfo);
					if (landScape) {
						location = iniSkin["images"]["image_minus_locationL"];
					} else {
						location = iniSkin["images"]["image_minus_location"];
					}
					rect = new Rectangle(Convert.ToInt32(location.Split(",".ToCharArray())[0]), Convert.ToInt32(location.Split(",".ToCharArray())[1]), (int)imageInfo.Width + Convert.ToInt32(location.Split(",".ToCharArray())[0]), (int)imageInfo.Height + Convert.ToInt32(location.Split(",".ToCharArray())[1]));
					iImage.Draw(hDC, ref rect, IntPtr.Zero);
					iImage = null; // release

					// draw the phone icon
					iImagingFactory.CreateImageFromFile(AppPath() + "\\skins\\" + resolutionDir + "\\" + comboBoxSkin.SelectedItem + "\\" + iniSkin["images"]["image_mode_phone"], out iImage);
					iImage.GetImageInfo(out imageInfo);
					if (landScape) {
						location = iniSkin["images"]["image_mode_phone_locationL"];
					} else {
						location = iniSkin["images"]["image_mode_phone_location"];
					}
					rect = new Rectangle(Convert.ToInt32(location.Split(",".ToCharArray())[0]), Convert.ToInt32(location.Split(",".ToCharArray())[1]), (int)imageInfo.Width + Convert.ToInt32(location.Split(",".ToCharArray())[0]), (int)imageInfo.Height + Convert.ToInt32(location.Split(",".ToCharArray())[1]));
					iImage.Draw(hDC, ref rect, IntPtr.Zero);
					iImage = null; // release

					// draw the tap to close icon if exists
					if (iniSkin["images"]["image_close"] != "") {
						iImagingFactory.CreateImageFromFile(AppPath() + "\\skins\\" + resolutionDir + "\\" + comboBoxSkin.SelectedItem + "\\" + iniSkin["images"]["image_close"], out iImage);
						iImage.GetImageInfo(out imageInfo);
						if (landScape) {
							location = iniSkin["images"]["image_close_locationL"];
						} else {
							location = iniSkin["images"]["image_close_location"];
						}
						rect = new Rectangle(Convert.ToInt32(location.Split(",".ToCharArray())[0]), Convert.ToInt32(location.Split(",".ToCharArray())[1]), (int)imageInfo.Width + Convert.ToInt32(location.Split(",".ToCharArray())[0]), (int)imageInfo.Height + Convert.ToInt32(location.Split(",".ToCharArray())[1]));
						iImage.Draw(hDC, ref rect, IntPtr.Zero);
						iImage = null; // release
					}

					// draw the vibrate & mute buttons
					if (iniSkin["main"]["use_extra_buttons"] == "1") {
						// the mute button
						iImagingFactory.CreateImageFromFile(AppPath() + "\\skins\\" + resolutionDir + "\\" + comboBoxSkin.SelectedItem + "\\" + iniSkin["images"]["image_mute_button"], out iImage);
						iImage.GetImageInfo(out imageInfo);
						if (landScape) {
							location = iniSkin["images"]["image_mute_button_locationL"];
						} else {
							location = iniSkin["images"]["image_mute_button_location"];
						}
						rect = new Rectangle(Convert.ToInt32(location.Split(",".ToCharArray())[0]), Convert.ToInt32(location.Split(",".ToCharArray())[1]), (int)imageInfo.Width + Convert.ToInt32(location.Split(",".ToCharArray())[0]), (int)imageInfo.Height + Convert.ToInt32(location.Split(",".ToCharArray())[1]));
						iImage.Draw(hDC, ref rect, IntPtr.Zero);
						iImage = null; // release

						// the vibrate button
						iImagingFactory.CreateImageFromFile(AppPath() + "\\skins\\" + resolutionDir + "\\" + comboBoxSkin.SelectedItem + "\\" + iniSkin["images"]["image_vibrate_button"], out iImage);
						iImage.GetImageInfo(out imageInfo);
						if (landScape) {
							location = iniSkin["images"]["image_vibrate_button_locationL"];
						} else {
							location = iniSkin["images"]["image_vibrate_button_location"];
						}
						rect = new Rectangle(Convert.ToInt32(location.Split(",".ToCharArray())[0]), Convert.ToInt32(location.Split(",".ToCharArray())[1]), (int)imageInfo.Width + Convert.ToInt32(location.Split(",".ToCharArray())[0]), (int)imageInfo.Height + Convert.ToInt32(location.Split(",".ToCharArray())[1]));
						iImage.Draw(hDC, ref rect, IntPtr.Zero);
						iImage = null; // release
					}

					// release the device context, so the drawing is in the bitmap before it is copied
					gPreview.ReleaseHdc(hDC);
					// Zeroing the handle stops the finally block from releasing it a second time.
					hDC = IntPtr.Zero;

					// now resize the image and create a bitmap for it
					Size dimensions = getScaledImageDimensions(bPreview.Width, bPreview.Height, pictureBoxPreview.ClientSize.Width, pictureBoxPreview.ClientSize.Height);
					// The target size comes from the picture box's current client size, which is
					// why a resize triggers a rebuild.
					bPreviewResized = new Bitmap(dimensions.Width, dimensions.Height);
					gPreviewResized = Graphics.FromImage(bPreviewResized);
					// The full composition is copied scaled into the smaller bitmap; source and
					// destination rectangles cover each image whole.
					gPreviewResized.DrawImage(bPreview, new Rectangle(0, 0, bPreviewResized.Width, bPreviewResized.Height), new Rectangle(0, 0, bPreview.Width, bPreview.Height), GraphicsUnit.Pixel);

					// The new image is installed before the old one is disposed, so the picture
					// box never holds a disposed image.
					Image oldPreview = pictureBoxPreview.Image;
					pictureBoxPreview.Image = bPreviewResized;
					if (oldPreview != null) {
						oldPreview.Dispose();
					}
				}
			} catch (Exception) {
				// do nothing

			} finally {
				// A non-zero handle here means an exception struck while the device context was
				// held, so it is released before disposal.
				if (hDC != IntPtr.Zero) {
					gPreview.ReleaseHdc(hDC);
				}
				// These are fields, so these calls dispose whatever the most recent assignments
				// left in them.
				if (gPreview != null) {
					gPreview.Dispose();
				}
				if (gPreviewResized != null) {
					gPreviewResized.Dispose();
				}
				if (bPreview != null) {
					bPreview.Dispose();
				}
			}
		} //createPreview

		/// <summary>
		/// Fills the form from settings.ini and rewrites the file, or warns and exits when the
		/// resolution folder is missing or has no skins.
		/// </summary>
		private void loadSettings() {
			// check the resolution
			Rectangle s = Screen.PrimaryScreen.Bounds;
			if (s.Height > s.Width) {
				// Portrait 240x320 gives "320x240"; the larger side always comes first.
				resolutionDir = s.Height + "x" + s.Width;
				landScape = false;
			} else {
				resolutionDir = s.Width + "x" + s.Height;
				landScape = true;
			}

			// check if a skin exists
			DirectoryInfo di = new DirectoryInfo(AppPath() + "\\skins\\" + resolutionDir);

			if (di.Exists) {
				// add skins to the combobox
				foreach (FileInfo fi in di.GetFiles("*.ini")) {
					// A file named just ".ini" would give an empty skin name, so it is skipped.
					// Replace removes every ".ini" in the name, not only the extension.
					if (fi.Name != ".ini") {
						comboBoxSkin.Items.Add(fi.Name.Replace(".ini", ""));
					}
				}
				if (comboBoxSkin.Items.Count < 1) {
					MessageBox.Show("No skins found for your resolution.", "SetVolume - Error", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

					// Application.Exit only ends the message loop; the return stops the rest of
					// the settings from loading.
					Application.Exit();
					return;
				}

				// load, and create defaults if not existing
				ini = IniFile.FromFile(AppPath() + "\\settings.ini", true);

				// Each indexer read supplies a default for a missing key. Setting the skin selects
				// a matching list entry, which fires SelectedIndexChanged and so draws the first
				// preview.
				comboBoxSkin.SelectedItem = ini["main"]["skin", "diamond"];
				// Flags are stored as "1"/"0"; any value other than "1" reads as unchecked.
				checkBoxDebugSkin.Checked = ini["main"]["debug_skin", "0"] == "1";
				checkBoxAbsolutPath.Checked = ini["main"]["absolut_skin_path", "0"] == "1";
				checkBoxHookVolumeKeys.Checked = ini["main"]["hook_volume_keys", "1"] == "1";
				checkBoxHookVolumeIcon.Checked = ini["main"]["hook_volume_icon", "1"] == "1";
				checkBoxPlaySound.Checked = ini["main"]["play_sound", "1"] == "1";
				comboBoxHideOrClose.SelectedItem = ini["main"]["hide_or_close", "hide"];
				// Timer values are copied as raw text with no numeric check; the text boxes only
				// cap typed input at five characters.
				textBoxHideApplication.Text = ini["timer"]["hide", "3000"];
				textBoxSwitchToMute.Text = ini["timer"]["mute", "1500"];

				// Saving at once writes every default that was missing back into settings.ini.
				saveSettings();
			} else {
				MessageBox.Show("No skins found for your resolution.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

				Application.Exit();
			}
		}

		/// <summary>
		/// Writes every control back under the same sections and keys loadSettings reads, with
		/// flags as "1"/"0", then saves to the executable's folder.
		/// </summary>
		private void saveSettings() {
			ini["main"]["skin"] = (string)comboBoxSkin.SelectedItem;
			ini["main"]["debug_skin"] = checkBoxDebugSkin.Checked ? "1" : "0";
			ini["main"]["absolut_skin_path"] = checkBoxAbsolutPath.Checked ? "1" : "0";
			ini["main"]["hook_volume_keys"] = checkBoxHookVolumeKeys.Checked ? "1" : "0";
			ini["main"]["hook_volume_icon"] = checkBoxHookVolumeIcon.Checked ? "1" : "0";
			ini["main"]["play_sound"] = checkBoxPlaySound.Checked ? "1" : "0";
			ini["main"]["hide_or_close"] = (string)comboBoxHideOrClose.SelectedItem;
			ini["timer"]["hide"] = textBoxHideApplication.Text;
			ini["timer"]["mute"] = textBoxSwitchToMute.Text;

			ini.Format(false);

			ini.Save(AppPath() + "\\settings.ini");
		}

		private string AppPath() {
			// CodeBase is a URI, so it goes through Uri.LocalPath to get a file-system path before
			// the directory is taken.
			return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
		}

		/// <summary>
		/// Gives the size that fits the image into the desired box. Landscape divides the smaller
		/// desired side by the smaller image side; portrait divides the larger by the larger.
		/// Landscape example: 320x240 into 176x160 gives 160/240 ≈ 0.667, so 213x160. Portrait
		/// example: 240x320 into 176x160 gives 176/320 = 0.55, so 132x176. The int casts truncate.
		/// </summary>
		private Size getScaledImageDimensions(int currentImageWidth, int currentImageHeight, int desiredImageWidth, int desiredImageHeight) {
			double resizePercent = 1;
			if (landScape) {
				resizePercent = Math.Min((double)desiredImageWidth, (double)desiredImageHeight) / Math.Min((double)currentImageWidth, (double)currentImageHeight);
			} else {
				resizePercent = Math.Max((double)desiredImageWidth, (double)desiredImageHeight) / Math.Max((double)currentImageWidth, (double)currentImageHeight);
			}
			int resizedWidth = (int)(currentImageWidth * resizePercent);
			int resizedHeight = (int)(currentImageHeight * resizePercent);
			return new Size(resizedWidth, resizedHeight);
		}

		#endregion Functions


		#region Tab Panel

		private void linkLabelConfig_Click(object sender, System.EventArgs e) {
			// Enabled is switched together with Visible because OnKeyDown picks its focus cycle
			// from panelConfig.Enabled.
			panelConfig.Visible = true;
			panelPreview.Visible = false;

			linkLabelConfig.BackColor = Color.White;
			linkLabelPreview.BackColor = Color.LightGray;

			panelConfig.Enabled = true;
			panelPreview.Enabled = false;
		}

		private void linkLabelPreview_Click(object sender, System.EventArgs e) {
			// Disabling panelConfig moves OnKeyDown to the two-link cycle used for the preview
			// tab.
			panelPreview.Visible = true;
			panelConfig.Visible = false;

			linkLabelPreview.BackColor = Color.White;
			linkLabelConfig.BackColor = Color.LightGray;

			panelPreview.Enabled = true;
			panelConfig.Enabled = false;
		}

		#endregion Tab Panel

		#region Navigation

		// intercept up/down arrow keys to do our own tab navigation
		protected override void OnKeyDown(KeyEventArgs e) {
			// Only Up and Down are intercepted; all other keys fall through to the base handler
			// unchanged.
			switch (e.KeyCode) {
				case Keys.Up:
				case Keys.Down:
					Control ctrl = Navigation.FindFocusedControl(this);

					if (ctrl != null) { // just in case ;-)
						if (panelConfig.Enabled) {
							if (e.KeyCode == Keys.Down) {
								// The focus cycle matches on control Name strings, so renaming a
								// control in the designer silently drops it from the cycle. Down
								// moves through the skin list, the five check boxes, the
								// hide/close list, both timer boxes and both links, then wraps
								// back to the skin list.
								switch (ctrl.Name) {
									case "comboBoxSkin":
										checkBoxDebugSkin.Focus();
										break;
									case "checkBoxDebugSkin":
										checkBoxPlaySound.Focus();
										break;
									case "checkBoxPlaySound":
										checkBoxHookVolumeIcon.Focus();
										break;
									case "checkBoxHookVolumeIcon":
										checkBoxHookVolumeKeys.Focus();
										break;
									case "checkBoxHookVolumeKeys":
										checkBoxAbsolutPath.Focus();
										break;
									case "checkBoxAbsolutPath":
										comboBoxHideOrClose.Focus();
										break;
									case "comboBoxHideOrClose":
										textBoxSwitchToMute.Focus();
										break;
									case "textBoxSwitchToMute":
										textBoxHideApplication.Focus();
										break;
									case "textBoxHideApplication":
										linkLabelConfig.Focus();
										break;
									case "linkLabelConfig":
										linkLabelPreview.Focus();
										break;
									case "linkLabelPreview":
										comboBoxSkin.Focus();
										break;
								}
							} else if (e.KeyCode == Keys.Up) {
								// Up runs the same cycle in reverse, wrapping from the skin list
								// to the Preview link.
								switch (ctrl.Name) {
									case "comboBoxSkin":
										linkLabelPreview.Focus();
										break;
									case "checkBoxDebugSkin":
										comboBoxSkin.Focus();
										break;
									case "checkBoxPlaySound":
										checkBoxDebugSkin.Focus();
										break;
									case "checkBoxHookVolumeIcon":
										checkBoxPlaySound.Focus();
										break;
									case "checkBoxHookVolumeKeys":
										checkBoxHookVolumeIcon.Focus();
										break;
									case "checkBoxAbsolutPath":
										checkBoxHookVolumeKeys.Focus();
										break;
									case "comboBoxHideOrClose":
										checkBoxAbsolutPath.Focus();
										break;
									case "textBoxSwitchToMute":
										comboBoxHideOrClose.Focus();
										break;
									case "textBoxHideApplication":
										textBoxSwitchToMute.Focus();
										break;
									case "linkLabelConfig":
										textBoxHideApplication.Focus();
										break;
									case "linkLabelPreview":
										linkLabelConfig.Focus();
										break;
								}
							}
						} else if (panelPreview.Enabled) {
							// On the preview tab only the two links are reachable, and Up and Down
							// both just toggle between them.
							switch (ctrl.Name) {
								case "linkLabelConfig":
									linkLabelPreview.Focus();
									break;
								case "linkLabelPreview":
									linkLabelConfig.Focus();
									break;
							}
						}

						// OK, we had the key and did something with it
						e.Handled = true;
					}
					break;
			}

			// The base call still runs for every key, so KeyDown subscribers see it even when
			// Handled was set.
			base.OnKeyDown(e);
		}

		#endregion Navigation
	}
}
