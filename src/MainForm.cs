/*
 * A Windows Forms window that edits the shared settings held in the static Options class and
 * starts either a driver package action or the removal of device entries. It has three tabs: log
 * file settings, the DIFx action with its option checkboxes, and device removal by vendor ID. Text
 * boxes and checkboxes write into Options as soon as they change, and SetOption keeps the enabled
 * checkboxes in step with the chosen action. OK rebuilds DifxFlags from the boxes that are both
 * enabled and checked, then calls DIFxInst.DoInstall. Remove checks the vendor ID, calls
 * DeviceRemove.DoRemove and reports a negative result.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;

namespace Wdkdi {
	public class MainForm : System.Windows.Forms.Form {
		/// <summary>
		/// Each flag is a distinct bit, so the checkbox handlers can set or clear one without
		/// touching the others; Force plus Silent, for example, gives 0x04 | 0x02 = 0x06.
		/// </summary>
		private const uint DRIVER_PACKAGE_REPAIR = 0x01;
		private const uint DRIVER_PACKAGE_SILENT = 0x02;
		private const uint DRIVER_PACKAGE_FORCE = 0x04;
		private const uint DRIVER_PACKAGE_ONLY_IF_DEVICE_PRESENT = 0x08;
		private const uint DRIVER_PACKAGE_LEGACY_MODE = 0x10;
		private const uint DRIVER_PACKAGE_DELETE_FILES = 0x20;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.RadioButton actUninstall;
		private System.Windows.Forms.RadioButton actInstall;
		private System.Windows.Forms.RadioButton actPreinstall;
		private System.Windows.Forms.Label actLabel;
		private System.Windows.Forms.CheckBox optErase;
		private System.Windows.Forms.CheckBox optForce;
		private System.Windows.Forms.CheckBox optPresent;
		private System.Windows.Forms.CheckBox optRepair;
		private System.Windows.Forms.CheckBox optSilent;
		private System.Windows.Forms.CheckBox optUnsigned;
		private System.Windows.Forms.Label optLabel;
		private System.Windows.Forms.Button butOk;
		private System.Windows.Forms.Button butCancel;
		private System.Windows.Forms.TextBox guiDriverPath;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Button selectDriver;
		/// <summary>
		/// The tab control holding the log, DIFx and removal pages.
		/// </summary>
		private System.Windows.Forms.TabControl Wdkdi;
		private System.Windows.Forms.TabPage tabDif;
		private System.Windows.Forms.TabPage tabRem;
		private System.Windows.Forms.TabPage tabLog;
		private System.Windows.Forms.Button selectLogfile;
		private System.Windows.Forms.CheckBox optAppend;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox guiLogfilePath;
		private System.Windows.Forms.TextBox textBox2;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.RadioButton remOther;
		private System.Windows.Forms.RadioButton remZte;
		private System.Windows.Forms.RadioButton remNovatel;
		private System.Windows.Forms.RadioButton remOption;
		private System.Windows.Forms.RadioButton remHuawei;
		private System.Windows.Forms.Label label3;
		/// <summary>
		/// Holds the four hex digits that follow "VID_". The preset radio buttons fill it in and
		/// lock it; Other lets the user type.
		/// </summary>
		private System.Windows.Forms.TextBox vid;
		private System.Windows.Forms.Button butRemove;
		private System.Windows.Forms.RadioButton remRndis;
		
		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Enables only the options that apply to the current action, then shows the stored flag
		/// bits. Setting Checked raises the option handlers, but they write back the same bits, so
		/// DifxFlags stays unchanged.
		/// </summary>
		private void SetOption() {
			// Any value other than 'i', 'p' or 'd' leaves the Enabled states as they were.
			switch (Options.DifxFunction) {
				case 'i':
					this.optErase.Enabled = false;
					this.optForce.Enabled  = true;
					this.optPresent.Enabled  = true;
					this.optRepair.Enabled = true;
					this.optSilent.Enabled  = true;
					this.optUnsigned.Enabled  = true;
					break;
				case 'p':
					this.optErase.Enabled = false;
					this.optForce.Enabled  = true;
					this.optPresent.Enabled  = false;
					this.optRepair.Enabled = true;
					this.optSilent.Enabled  = true;
					this.optUnsigned.Enabled  = true;
					break;
				case 'd':
					this.optErase.Enabled = true;
					this.optForce.Enabled  = true;
					this.optPresent.Enabled  = false;
					this.optRepair.Enabled = false;
					this.optSilent.Enabled  = true;
					this.optUnsigned.Enabled  = false;
					break;
			}
			
			// The checked state is restored even for disabled boxes, so a disabled box can appear
			// ticked; butOk_Click ignores such boxes.
			this.optErase.Checked = (0 != (Options.DifxFlags & DRIVER_PACKAGE_DELETE_FILES));
			this.optForce.Checked = (0 != (Options.DifxFlags & DRIVER_PACKAGE_FORCE));
			this.optPresent.Checked = (0 != (Options.DifxFlags & DRIVER_PACKAGE_ONLY_IF_DEVICE_PRESENT));
			this.optRepair.Checked = (0 != (Options.DifxFlags & DRIVER_PACKAGE_REPAIR));
			this.optSilent.Checked = (0 != (Options.DifxFlags & DRIVER_PACKAGE_SILENT));
			this.optUnsigned.Checked = (0 != (Options.DifxFlags & DRIVER_PACKAGE_LEGACY_MODE));
		}		
		
		private void Wdkdi_Load(object sender, System.EventArgs e)
		{
			// Assigning Text raises guiDriverPath_TextChanged, which writes the same value back
			// into Options.DriverPath.
			this.guiDriverPath.Text = Options.DriverPath;
			if (string.IsNullOrEmpty(Options.LogPath)) {
				// GetTempPath ends with a separator, so plain concatenation gives a full file path
				// inside the temp folder. Appending is switched on only when this default is
				// chosen.
				Options.LogPath = Path.GetTempPath() + "preinstlog.txt";
				Options.LogAppend = true;
			}
			this.guiLogfilePath.Text = Options.LogPath;
			this.optAppend.Checked = Options.LogAppend;
			
			// Checking a radio button raises its CheckedChanged handler, which calls SetOption.
			// The handler only runs if the checked state actually changes, so Preinstall, checked
			// from the start, gets its options set below.
			switch (Options.DifxFunction) {
				case 'i':
					this.actInstall.Checked = true;
					break;
				case 'p':
					this.actPreinstall.Checked = true;
					SetOption();
					break;
				case 'd':
					this.actUninstall.Checked = true;
					break;
			}
		}
		
		private void guiDriverPath_TextChanged(object sender, System.EventArgs e)
		{
			Options.DriverPath = this.guiDriverPath.Text;
		}

		private void selectDriver_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog fbd = new FolderBrowserDialog();
			fbd.Description = "Select the directory that contains the drivers to installed or uninstalled";
			fbd.ShowNewFolderButton = false;
			// With no path set yet, the dialog opens at a directory read from the registry, or at
			// an empty path if that value is absent.
			if (string.IsNullOrEmpty(Options.DriverPath)) {
				fbd.SelectedPath = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Galrotro\\VMB", "DriverDirectory", string.Empty);
			} else {
				fbd.SelectedPath = Options.DriverPath;
			}
			
			DialogResult dr = fbd.ShowDialog();
			if (dr == DialogResult.OK) {
				Options.DriverPath = fbd.SelectedPath;
				// This also raises the TextChanged handler, which stores the same path again.
				this.guiDriverPath.Text = Options.DriverPath;
			}
			fbd.Dispose();
		}

		private void guiLogfilePath_TextChanged(object sender, System.EventArgs e)
		{
			Options.LogPath = this.guiLogfilePath.Text;
		}

		private void optAppend_CheckedChanged(object sender, System.EventArgs e)
		{
			Options.LogAppend = this.optAppend.Checked;
		}

		private void selectLogfile_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			// Mirrors the default chosen in Wdkdi_Load: the temp folder and preinstlog.txt.
			if (string.IsNullOrEmpty(Options.LogPath)) {
				ofd.InitialDirectory = Path.GetTempPath();
				ofd.FileName = "preinstlog.txt";
			} else {
				ofd.InitialDirectory = Path.GetDirectoryName(Options.LogPath);
				ofd.FileName = Path.GetFileName(Options.LogPath);
			}
			ofd.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
			// FilterIndex is 1-based, so 2 preselects "All files".
			ofd.FilterIndex = 2;
			ofd.RestoreDirectory = true;
			// The chosen log file does not have to exist yet, so a new file name is accepted.
			ofd.CheckFileExists = false;

			if (ofd.ShowDialog() == DialogResult.OK) {
				Options.LogPath = ofd.FileName;
				this.guiLogfilePath.Text = Options.LogPath;
			} else {
				// Cancel keeps the log file the path box shows.
				Options.LogPath = this.guiLogfilePath.Text;
			}
			ofd.Dispose();
		}

		/// <summary>
		/// CheckedChanged fires on the button that loses the check as well as the one that gains
		/// it. The Checked test means only the newly selected action updates DifxFunction and the
		/// checkboxes.
		/// </summary>
		private void actPreinstall_CheckedChanged(object sender, System.EventArgs e)
		{
			if (actPreinstall.Checked) {
				Options.DifxFunction = 'p';
				SetOption();
			}
		}

		private void actInstall_CheckedChanged(object sender, System.EventArgs e)
		{
			if (actInstall.Checked) {
				Options.DifxFunction = 'i';
				SetOption();
			}
		}

		private void actUninstall_CheckedChanged(object sender, System.EventArgs e)
		{
			if (actUninstall.Checked) {
				Options.DifxFunction = 'd';
				SetOption();
			}
		}
		
		/// <summary>
		/// Each option handler sets or clears a single bit. ~ on the uint gives a mask with every
		/// other bit set; for example, clearing 0x20 from 0x26 leaves 0x06.
		/// </summary>
		private void optErase_CheckedChanged(object sender, System.EventArgs e)
		{
			if (optErase.Checked) {
				Options.DifxFlags |= DRIVER_PACKAGE_DELETE_FILES;
			} else {
				Options.DifxFlags &= ~DRIVER_PACKAGE_DELETE_FILES;
			}
		}

		private void optForce_CheckedChanged(object sender, System.EventArgs e)
		{
			if (optForce.Checked) {
				Options.DifxFlags |= DRIVER_PACKAGE_FORCE;
			} else {
				Options.DifxFlags &= ~DRIVER_PACKAGE_FORCE;
			}
		}

		private void optPresent_CheckedChanged(object sender, System.EventArgs e)
		{
			if (optPresent.Checked) {
				Options.DifxFlags |= DRIVER_PACKAGE_ONLY_IF_DEVICE_PRESENT;
			} else {
				Options.DifxFlags &= ~DRIVER_PACKAGE_ONLY_IF_DEVICE_PRESENT;
			}
		}

		private void optRepair_CheckedChanged(object sender, System.EventArgs e)
		{
			if (optRepair.Checked) {
				Options.DifxFlags |= DRIVER_PACKAGE_REPAIR;
			} else {
				Options.DifxFlags &= ~DRIVER_PACKAGE_REPAIR;
			}
		}

		private void optSilent_CheckedChanged(object sender, System.EventArgs e)
		{
			if (optSilent.Checked) {
				Options.DifxFlags |= DRIVER_PACKAGE_SILENT;
			} else {
				Options.DifxFlags &= ~DRIVER_PACKAGE_SILENT;
			}
		}

		private void optUnsigned_CheckedChanged(object sender, System.EventArgs e)
		{
			if (optUnsigned.Checked) {
				Options.DifxFlags |= DRIVER_PACKAGE_LEGACY_MODE;
			} else {
				Options.DifxFlags &= ~DRIVER_PACKAGE_LEGACY_MODE;
			}
		}

		private void butOk_Click(object sender, System.EventArgs e)
		{
			// The flags are rebuilt from zero using only enabled, checked boxes, so options that
			// do not apply to the action are dropped. For example, Uninstall with Erase and Force
			// checked gives 0x20 | 0x04 = 0x24.
			Options.DifxFlags = 0;
			if ((optErase.Enabled) && (optErase.Checked)) {
				Options.DifxFlags |= DRIVER_PACKAGE_DELETE_FILES;
			}
			if ((optForce.Enabled) && (optForce.Checked)) {
				Options.DifxFlags |= DRIVER_PACKAGE_FORCE;
			}
			if ((optPresent.Enabled) && (optPresent.Checked)) {
				Options.DifxFlags |= DRIVER_PACKAGE_ONLY_IF_DEVICE_PRESENT;
			}
			if ((optRepair.Enabled) && (optRepair.Checked)) {
				Options.DifxFlags |= DRIVER_PACKAGE_REPAIR;
			}
			if ((optSilent.Enabled) && (optSilent.Checked)) {
				Options.DifxFlags |= DRIVER_PACKAGE_SILENT;
			}
			if ((optUnsigned.Enabled) && (optUnsigned.Checked)) {
				Options.DifxFlags |= DRIVER_PACKAGE_LEGACY_MODE;
			}
			
			// The wait cursor covers the synchronous DoInstall call and is reset when it returns.
			Cursor.Current = Cursors.WaitCursor;
			
			DIFxInst.DoInstall(true);
			
			Cursor.Current = Cursors.Default;
		}

		private void butCancel_Click(object sender, System.EventArgs e)
		{
			// If the removal tab is not in the tab control, it is added back before the form
			// closes.
			if (this.Wdkdi.Controls.IndexOf(this.tabRem) < 0) {
				this.Wdkdi.Controls.Add(this.tabRem);
			}
			Close();
		}
		
		/// <summary>
		/// Each vendor preset writes a fixed ID into the box and locks it, so the length check in
		/// butRemove_Click passes.
		/// </summary>
		private void remHuawei_CheckedChanged(object sender, System.EventArgs e)
		{
			this.vid.Text = "12D1";
			this.vid.Enabled = false;
		}

		private void remNovatel_CheckedChanged(object sender, System.EventArgs e)
		{
			this.vid.Text = "1410";
			this.vid.Enabled = false;
		}

		private void remOption_CheckedChanged(object sender, System.EventArgs e)
		{
			this.vid.Text = "0AF0";
			this.vid.Enabled = false;
		}
		
		private void remZte_CheckedChanged(object sender, System.EventArgs e)
		{
			this.vid.Text = "19D2";
			this.vid.Enabled = false;
		}
		
		private void remRndis_CheckedChanged(object sender, System.EventArgs e)
		{
			// Rndis removal takes no vendor ID, so the box is cleared and locked.
			this.vid.Text = string.Empty;
			this.vid.Enabled = false;
		}
		
		private void remOther_CheckedChanged(object sender, System.EventArgs e)
		{
			// Only unlocks the box; whatever ID a preset left there stays as the starting text.
			this.vid.Enabled = true;
		}
		
		private void vid_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{	
			char keyChar = e.KeyChar;
			// Lowercase hex digits are accepted here, and the box's upper-case CharacterCasing
			// converts them.
			if ((keyChar >= '0' && keyChar <= '9') || (keyChar >= 'A' && keyChar <= 'F') || (keyChar >= 'a' && keyChar <= 'f')) {
				// ok -- do nothing
			} else if (e.KeyChar != (char)8) {
				// neither a hexdigit nor backspace: not ok
				e.Handled = true; 
			}
		}
		
		private void butRemove_Click(object sender, System.EventArgs e)
		{
			int result;
			
			// The Rndis branch skips the vendor ID check completely.
			if (this.remRndis.Checked) {
				Cursor.Current = Cursors.WaitCursor;
				result = DeviceRemove.DoRemove(true, Options.RemoveEnum.Rndis, string.Empty);
			} else {
				string device = this.vid.Text;
				// MaxLength caps the ID at four characters, but a shorter one is still possible.
				// For example, "12D" is refused here, before the wait cursor is set.
				if (device.Length != 4) {
					MessageBox.Show("A four hexadecimal digit vendor ID is needed.", "Wdkdi - Device Remove", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				Cursor.Current = Cursors.WaitCursor;
				// For example, the ZTE preset gives the argument "VID_19D2".
				result = DeviceRemove.DoRemove(true, Options.RemoveEnum.UseVid, "VID_" + device);
			}
			// A negative result is the only case reported; other values pass without a message.
			if (result < 0) {
				MessageBox.Show("Error(s) occurred, please check the log file.", "Wdkdi - Device Remove", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			
			Cursor.Current = Cursors.Default;
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only managed disposal releases the components container; the base class is disposed
			// in both cases.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Creates and places every control and wires its handlers. actPreinstall and remOther are
		/// set to Checked before their CheckedChanged handlers are attached, so no handler runs for
		/// these defaults. The local butDrCancel on the removal tab shares butCancel_Click with the
		/// DIFx tab's End button. The log tab is added first and SelectedIndex is 0, so the form
		/// opens on the log tab.
		/// </summary>
		private void InitializeComponent()
		{
			this.panel1 = new System.Windows.Forms.Panel();
			this.actLabel = new System.Windows.Forms.Label();
			this.actInstall = new System.Windows.Forms.RadioButton();
			this.actPreinstall = new System.Windows.Forms.RadioButton();
			this.actUninstall = new System.Windows.Forms.RadioButton();
			this.optErase = new System.Windows.Forms.CheckBox();
			this.optForce = new System.Windows.Forms.CheckBox();
			this.optPresent = new System.Windows.Forms.CheckBox();
			this.optRepair = new System.Windows.Forms.CheckBox();
			this.optSilent = new System.Windows.Forms.CheckBox();
			this.optUnsigned = new System.Windows.Forms.CheckBox();
			this.optLabel = new System.Windows.Forms.Label();
			this.butOk = new System.Windows.Forms.Button();
			this.butCancel = new System.Windows.Forms.Button();
			this.guiDriverPath = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.panel2 = new System.Windows.Forms.Panel();
			this.selectDriver = new System.Windows.Forms.Button();
			this.Wdkdi = new System.Windows.Forms.TabControl();
			this.tabLog = new System.Windows.Forms.TabPage();
			this.selectLogfile = new System.Windows.Forms.Button();
			this.optAppend = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.guiLogfilePath = new System.Windows.Forms.TextBox();
			this.tabDif = new System.Windows.Forms.TabPage();
			this.tabRem = new System.Windows.Forms.TabPage();
			this.butRemove = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.vid = new System.Windows.Forms.TextBox();
			this.panel3 = new System.Windows.Forms.Panel();
			this.remOther = new System.Windows.Forms.RadioButton();
			this.remZte = new System.Windows.Forms.RadioButton();
			this.remNovatel = new System.Windows.Forms.RadioButton();
			this.remOption = new System.Windows.Forms.RadioButton();
			this.remHuawei = new System.Windows.Forms.RadioButton();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.textBox2 = new System.Windows.Forms.TextBox();
			this.remRndis = new System.Windows.Forms.RadioButton();
			System.Windows.Forms.Button butDrCancel = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.Wdkdi.SuspendLayout();
			this.tabLog.SuspendLayout();
			this.tabDif.SuspendLayout();
			this.tabRem.SuspendLayout();
			this.panel3.SuspendLayout();
			this.SuspendLayout();
			// 
			// butDrCancel
			// 
			butDrCancel.Location = new System.Drawing.Point(333, 334);
			butDrCancel.Name = "butDrCancel";
			butDrCancel.Size = new System.Drawing.Size(75, 23);
			butDrCancel.TabIndex = 32;
			butDrCancel.Text = "End";
			butDrCancel.UseVisualStyleBackColor = true;
			butDrCancel.Click += new System.EventHandler(this.butCancel_Click);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.actLabel);
			this.panel1.Controls.Add(this.actInstall);
			this.panel1.Controls.Add(this.actPreinstall);
			this.panel1.Controls.Add(this.actUninstall);
			this.panel1.Location = new System.Drawing.Point(15, 68);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(128, 100);
			this.panel1.TabIndex = 101;
			// 
			// actLabel
			// 
			this.actLabel.AutoSize = true;
			this.actLabel.Location = new System.Drawing.Point(-3, 0);
			this.actLabel.Name = "actLabel";
			this.actLabel.Size = new System.Drawing.Size(37, 13);
			this.actLabel.TabIndex = 10;
			this.actLabel.Text = "Action";
			// 
			// actInstall
			// 
			this.actInstall.AutoSize = true;
			this.actInstall.Location = new System.Drawing.Point(17, 44);
			this.actInstall.Name = "actInstall";
			this.actInstall.Size = new System.Drawing.Size(52, 17);
			this.actInstall.TabIndex = 12;
			this.actInstall.Text = "Install";
			this.actInstall.UseVisualStyleBackColor = true;
			this.actInstall.CheckedChanged += new System.EventHandler(this.actInstall_CheckedChanged);
			// 
			// actPreinstall
			// 
			this.actPreinstall.AutoSize = true;
			this.actPreinstall.Checked = true;
			this.actPreinstall.Location = new System.Drawing.Point(17, 21);
			this.actPreinstall.Name = "actPreinstall";
			this.actPreinstall.Size = new System.Drawing.Size(67, 17);
			this.actPreinstall.TabIndex = 11;
			this.actPreinstall.TabStop = true;
			this.actPreinstall.Text = "Preinstall";
			this.actPreinstall.UseVisualStyleBackColor = true;
			this.actPreinstall.CheckedChanged += new System.EventHandler(this.actPreinstall_CheckedChanged);
			// 
			// actUninstall
			// 
			this.actUninstall.AutoSize = true;
			this.actUninstall.Location = new System.Drawing.Point(17, 67);
			this.actUninstall.Name = "actUninstall";
			this.actUninstall.Size = new System.Drawing.Size(65, 17);
			this.actUninstall.TabIndex = 13;
			this.actUninstall.Text = "Uninstall";
			this.actUninstall.UseVisualStyleBackColor = true;
			this.actUninstall.CheckedChanged += new System.EventHandler(this.actUninstall_CheckedChanged);
			// 
			// optErase
			// 
			this.optErase.AutoSize = true;
			this.optErase.Location = new System.Drawing.Point(17, 21);
			this.optErase.Name = "optErase";
			this.optErase.Size = new System.Drawing.Size(53, 17);
			this.optErase.TabIndex = 21;
			this.optErase.Text = "Erase";
			this.optErase.UseVisualStyleBackColor = true;
			this.optErase.CheckedChanged += new System.EventHandler(this.optErase_CheckedChanged);
			// 
			// optForce
			// 
			this.optForce.AutoSize = true;
			this.optForce.Location = new System.Drawing.Point(17, 44);
			this.optForce.Name = "optForce";
			this.optForce.Size = new System.Drawing.Size(53, 17);
			this.optForce.TabIndex = 22;
			this.optForce.Text = "Force";
			this.optForce.UseVisualStyleBackColor = true;
			this.optForce.CheckedChanged += new System.EventHandler(this.optForce_CheckedChanged);
			// 
			// optPresent
			// 
			this.optPresent.AutoSize = true;
			this.optPresent.Location = new System.Drawing.Point(17, 67);
			this.optPresent.Name = "optPresent";
			this.optPresent.Size = new System.Drawing.Size(93, 17);
			this.optPresent.TabIndex = 23;
			this.optPresent.Text = "Only if present";
			this.optPresent.UseVisualStyleBackColor = true;
			this.optPresent.CheckedChanged += new System.EventHandler(this.optPresent_CheckedChanged);
			// 
			// optRepair
			// 
			this.optRepair.AutoSize = true;
			this.optRepair.Location = new System.Drawing.Point(17, 90);
			this.optRepair.Name = "optRepair";
			this.optRepair.Size = new System.Drawing.Size(57, 17);
			this.optRepair.TabIndex = 24;
			this.optRepair.Text = "Repair";
			this.optRepair.UseVisualStyleBackColor = true;
			this.optRepair.CheckedChanged += new System.EventHandler(this.optRepair_CheckedChanged);
			// 
			// optSilent
			// 
			this.optSilent.AutoSize = true;
			this.optSilent.Location = new System.Drawing.Point(17, 113);
			this.optSilent.Name = "optSilent";
			this.optSilent.Size = new System.Drawing.Size(52, 17);
			this.optSilent.TabIndex = 25;
			this.optSilent.Text = "Silent";
			this.optSilent.UseVisualStyleBackColor = true;
			this.optSilent.CheckedChanged += new System.EventHandler(this.optSilent_CheckedChanged);
			// 
			// optUnsigned
			// 
			this.optUnsigned.AutoSize = true;
			this.optUnsigned.Location = new System.Drawing.Point(17, 136);
			this.optUnsigned.Name = "optUnsigned";
			this.optUnsigned.Size = new System.Drawing.Size(97, 17);
			this.optUnsigned.TabIndex = 26;
			this.optUnsigned.Text = "Allow unsigned";
			this.optUnsigned.UseVisualStyleBackColor = true;
			this.optUnsigned.CheckedChanged += new System.EventHandler(this.optUnsigned_CheckedChanged);
			// 
			// optLabel
			// 
			this.optLabel.AutoSize = true;
			this.optLabel.Location = new System.Drawing.Point(-3, 0);
			this.optLabel.Name = "optLabel";
			this.optLabel.Size = new System.Drawing.Size(43, 13);
			this.optLabel.TabIndex = 20;
			this.optLabel.Text = "Options";
			// 
			// butOk
			// 
			this.butOk.Location = new System.Drawing.Point(15, 334);
			this.butOk.Name = "butOk";
			this.butOk.Size = new System.Drawing.Size(75, 23);
			this.butOk.TabIndex = 30;
			this.butOk.Text = "OK";
			this.butOk.UseVisualStyleBackColor = true;
			this.butOk.Click += new System.EventHandler(this.butOk_Click);
			// 
			// butCancel
			// 
			this.butCancel.Location = new System.Drawing.Point(333, 334);
			this.butCancel.Name = "butCancel";
			this.butCancel.Size = new System.Drawing.Size(75, 23);
			this.butCancel.TabIndex = 31;
			this.butCancel.Text = "End";
			this.butCancel.UseVisualStyleBackColor = true;
			this.butCancel.Click += new System.EventHandler(this.butCancel_Click);
			// 
			// guiDriverPath
			// 
			this.guiDriverPath.Location = new System.Drawing.Point(15, 29);
			this.guiDriverPath.Name = "guiDriverPath";
			this.guiDriverPath.Size = new System.Drawing.Size(363, 20);
			this.guiDriverPath.TabIndex = 2;
			this.guiDriverPath.TextChanged += new System.EventHandler(this.guiDriverPath_TextChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 13);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(75, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "Driver location";
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.optLabel);
			this.panel2.Controls.Add(this.optErase);
			this.panel2.Controls.Add(this.optForce);
			this.panel2.Controls.Add(this.optPresent);
			this.panel2.Controls.Add(this.optRepair);
			this.panel2.Controls.Add(this.optSilent);
			this.panel2.Controls.Add(this.optUnsigned);
			this.panel2.Location = new System.Drawing.Point(234, 68);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(144, 157);
			this.panel2.TabIndex = 20;
			this.panel2.TabStop = true;
			// 
			// selectDriver
			// 
			this.selectDriver.Location = new System.Drawing.Point(384, 26);
			this.selectDriver.Name = "selectDriver";
			this.selectDriver.Size = new System.Drawing.Size(24, 23);
			this.selectDriver.TabIndex = 3;
			this.selectDriver.Text = "...";
			this.selectDriver.UseVisualStyleBackColor = true;
			this.selectDriver.Click += new System.EventHandler(this.selectDriver_Click);
			// 
			// Wdkdi
			// 
			this.Wdkdi.Controls.Add(this.tabLog);
			this.Wdkdi.Controls.Add(this.tabDif);
			this.Wdkdi.Controls.Add(this.tabRem);
			this.Wdkdi.Location = new System.Drawing.Point(12, 7);
			this.Wdkdi.Name = "Wdkdi";
			this.Wdkdi.SelectedIndex = 0;
			this.Wdkdi.Size = new System.Drawing.Size(432, 397);
			this.Wdkdi.TabIndex = 102;
			// 
			// tabLog
			// 
			this.tabLog.Controls.Add(this.selectLogfile);
			this.tabLog.Controls.Add(this.optAppend);
			this.tabLog.Controls.Add(this.label2);
			this.tabLog.Controls.Add(this.guiLogfilePath);
			this.tabLog.Location = new System.Drawing.Point(4, 22);
			this.tabLog.Name = "tabLog";
			this.tabLog.Padding = new System.Windows.Forms.Padding(3);
			this.tabLog.Size = new System.Drawing.Size(424, 371);
			this.tabLog.TabIndex = 2;
			this.tabLog.Text = "Log File";
			this.tabLog.UseVisualStyleBackColor = true;
			// 
			// selectLogfile
			// 
			this.selectLogfile.Location = new System.Drawing.Point(384, 26);
			this.selectLogfile.Name = "selectLogfile";
			this.selectLogfile.Size = new System.Drawing.Size(24, 23);
			this.selectLogfile.TabIndex = 10;
			this.selectLogfile.Text = "...";
			this.selectLogfile.UseVisualStyleBackColor = true;
			this.selectLogfile.Click += new System.EventHandler(this.selectLogfile_Click);
			// 
			// optAppend
			// 
			this.optAppend.AutoSize = true;
			this.optAppend.Location = new System.Drawing.Point(18, 70);
			this.optAppend.Name = "optAppend";
			this.optAppend.Size = new System.Drawing.Size(104, 17);
			this.optAppend.TabIndex = 11;
			this.optAppend.Text = "Append log data";
			this.optAppend.UseVisualStyleBackColor = true;
			this.optAppend.CheckedChanged += new System.EventHandler(this.optAppend_CheckedChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 13);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(38, 13);
			this.label2.TabIndex = 8;
			this.label2.Text = "Logfile";
			// 
			// guiLogfilePath
			// 
			this.guiLogfilePath.Location = new System.Drawing.Point(15, 29);
			this.guiLogfilePath.Name = "guiLogfilePath";
			this.guiLogfilePath.Size = new System.Drawing.Size(363, 20);
			this.guiLogfilePath.TabIndex = 9;
			this.guiLogfilePath.TextChanged += new System.EventHandler(this.guiLogfilePath_TextChanged);
			// 
			// tabDif
			// 
			this.tabDif.Controls.Add(this.panel1);
			this.tabDif.Controls.Add(this.butOk);
			this.tabDif.Controls.Add(this.selectDriver);
			this.tabDif.Controls.Add(this.butCancel);
			this.tabDif.Controls.Add(this.guiDriverPath);
			this.tabDif.Controls.Add(this.label1);
			this.tabDif.Controls.Add(this.panel2);
			this.tabDif.Location = new System.Drawing.Point(4, 22);
			this.tabDif.Name = "tabDif";
			this.tabDif.Padding = new System.Windows.Forms.Padding(3);
			this.tabDif.Size = new System.Drawing.Size(424, 371);
			this.tabDif.TabIndex = 0;
			this.tabDif.Text = "DIFxInstaller";
			this.tabDif.UseVisualStyleBackColor = true;
			// 
			// tabRem
			// 
			this.tabRem.Controls.Add(butDrCancel);
			this.tabRem.Controls.Add(this.butRemove);
			this.tabRem.Controls.Add(this.label3);
			this.tabRem.Controls.Add(this.vid);
			this.tabRem.Controls.Add(this.panel3);
			this.tabRem.Controls.Add(this.textBox1);
			this.tabRem.Controls.Add(this.textBox2);
			this.tabRem.ForeColor = System.Drawing.SystemColors.ControlText;
			this.tabRem.Location = new System.Drawing.Point(4, 22);
			this.tabRem.Name = "tabRem";
			this.tabRem.Padding = new System.Windows.Forms.Padding(3);
			this.tabRem.Size = new System.Drawing.Size(424, 371);
			this.tabRem.TabIndex = 1;
			this.tabRem.Text = "DeviceRemove";
			this.tabRem.UseVisualStyleBackColor = true;
			// 
			// butRemove
			// 
			this.butRemove.Location = new System.Drawing.Point(15, 334);
			this.butRemove.Name = "butRemove";
			this.butRemove.Size = new System.Drawing.Size(134, 23);
			this.butRemove.TabIndex = 31;
			this.butRemove.Text = "Remove device entries";
			this.butRemove.UseVisualStyleBackColor = true;
			this.butRemove.Click += new System.EventHandler(this.butRemove_Click);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(16, 235);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(86, 13);
			this.label3.TabIndex = 4;
			this.label3.Text = "VendorId:   VID_";
			// 
			// vid
			// 
			this.vid.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.vid.Location = new System.Drawing.Point(100, 232);
			this.vid.MaxLength = 4;
			this.vid.Name = "vid";
			this.vid.Size = new System.Drawing.Size(43, 20);
			this.vid.TabIndex = 3;
			this.vid.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.vid_KeyPress);
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.remRndis);
			this.panel3.Controls.Add(this.remOther);
			this.panel3.Controls.Add(this.remZte);
			this.panel3.Controls.Add(this.remNovatel);
			this.panel3.Controls.Add(this.remOption);
			this.panel3.Controls.Add(this.remHuawei);
			this.panel3.Location = new System.Drawing.Point(19, 125);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(384, 88);
			this.panel3.TabIndex = 2;
			// 
			// remOther
			// 
			this.remOther.AutoSize = true;
			this.remOther.Checked = true;
			this.remOther.Location = new System.Drawing.Point(17, 60);
			this.remOther.Name = "remOther";
			this.remOther.Size = new System.Drawing.Size(51, 17);
			this.remOther.TabIndex = 4;
			this.remOther.TabStop = true;
			this.remOther.Text = "Other";
			this.remOther.UseVisualStyleBackColor = true;
			this.remOther.CheckedChanged += new System.EventHandler(this.remOther_CheckedChanged);
			// 
			// remZte
			// 
			this.remZte.AutoSize = true;
			this.remZte.Location = new System.Drawing.Point(223, 37);
			this.remZte.Name = "remZte";
			this.remZte.Size = new System.Drawing.Size(46, 17);
			this.remZte.TabIndex = 3;
			this.remZte.TabStop = true;
			this.remZte.Text = "ZTE";
			this.remZte.UseVisualStyleBackColor = true;
			this.remZte.CheckedChanged += new System.EventHandler(this.remZte_CheckedChanged);
			// 
			// remNovatel
			// 
			this.remNovatel.AutoSize = true;
			this.remNovatel.Location = new System.Drawing.Point(223, 14);
			this.remNovatel.Name = "remNovatel";
			this.remNovatel.Size = new System.Drawing.Size(62, 17);
			this.remNovatel.TabIndex = 2;
			this.remNovatel.TabStop = true;
			this.remNovatel.Text = "Novatel";
			this.remNovatel.UseVisualStyleBackColor = true;
			this.remNovatel.CheckedChanged += new System.EventHandler(this.remNovatel_CheckedChanged);
			// 
			// remOption
			// 
			this.remOption.AutoSize = true;
			this.remOption.Location = new System.Drawing.Point(17, 37);
			this.remOption.Name = "remOption";
			this.remOption.Size = new System.Drawing.Size(56, 17);
			this.remOption.TabIndex = 1;
			this.remOption.TabStop = true;
			this.remOption.Text = "Option";
			this.remOption.UseVisualStyleBackColor = true;
			this.remOption.CheckedChanged += new System.EventHandler(this.remOption_CheckedChanged);
			// 
			// remHuawei
			// 
			this.remHuawei.AutoSize = true;
			this.remHuawei.Location = new System.Drawing.Point(17, 14);
			this.remHuawei.Name = "remHuawei";
			this.remHuawei.Size = new System.Drawing.Size(61, 17);
			this.remHuawei.TabIndex = 0;
			this.remHuawei.TabStop = true;
			this.remHuawei.Text = "Huawei";
			this.remHuawei.UseVisualStyleBackColor = true;
			this.remHuawei.CheckedChanged += new System.EventHandler(this.remHuawei_CheckedChanged);
			// 
			// textBox1
			// 
			this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBox1.Cursor = System.Windows.Forms.Cursors.Default;
			this.textBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.textBox1.ForeColor = System.Drawing.SystemColors.InfoText;
			this.textBox1.Location = new System.Drawing.Point(19, 27);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.Size = new System.Drawing.Size(384, 26);
			this.textBox1.TabIndex = 1;
			this.textBox1.Text = "CAUTION";
			this.textBox1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// textBox2
			// 
			this.textBox2.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBox2.Cursor = System.Windows.Forms.Cursors.Default;
			this.textBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.textBox2.ForeColor = System.Drawing.SystemColors.InfoText;
			this.textBox2.Location = new System.Drawing.Point(19, 59);
			this.textBox2.Multiline = true;
			this.textBox2.Name = "textBox2";
			this.textBox2.ReadOnly = true;
			this.textBox2.Size = new System.Drawing.Size(384, 60);
			this.textBox2.TabIndex = 0;
			this.textBox2.Text = "This feature may leave your system in an inconsistent state!\r\nPlease make a image copy of your system, or at least a backup of all important data before continuing.\r\n";
			this.textBox2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// remRndis
			// 
			this.remRndis.AutoSize = true;
			this.remRndis.Location = new System.Drawing.Point(223, 60);
			this.remRndis.Name = "remRndis";
			this.remRndis.Size = new System.Drawing.Size(52, 17);
			this.remRndis.TabIndex = 5;
			this.remRndis.TabStop = true;
			this.remRndis.Text = "Rndis";
			this.remRndis.UseVisualStyleBackColor = true;
			this.remRndis.CheckedChanged += new System.EventHandler(this.remRndis_CheckedChanged);
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(459, 417);
			this.Controls.Add(this.Wdkdi);
			this.Name = "MainForm";
			this.Text = "Wdkdi";
			this.Load += new System.EventHandler(this.Wdkdi_Load);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.Wdkdi.ResumeLayout(false);
			this.tabLog.ResumeLayout(false);
			this.tabLog.PerformLayout();
			this.tabDif.ResumeLayout(false);
			this.tabDif.PerformLayout();
			this.tabRem.ResumeLayout(false);
			this.tabRem.PerformLayout();
			this.panel3.ResumeLayout(false);
			this.panel3.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
