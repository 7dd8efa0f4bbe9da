/*
 * Binds the auto-save and backup options to the checkboxes and numeric fields on an options page.
 * Reset loads stored values and SetDefault loads default values into the controls. Apply writes
 * the control values back under the "RobotStudio" group. Change handlers mark the page as
 * modified, enable each numeric field only while its checkbox is ticked, and can flag that a
 * restart is needed. The controls are built in InitializeComponent.
 */
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace RobotStudio
{
	public class AutoSavePage : UserControl, IOptionsPage
	{
		private IContainer components;
		private Label labelNumBackups;
		private NumericUpDown numericUpDownNumberOfStationBackups;
		private CheckBox checkBoxAutoStationBackup;
		private Label label3;
		private NumericUpDown numericUpDownInterval;
		private CheckBox checkBoxAutoSave;
		private CheckBox checkBoxAutoSaveRapid;
		private Panel panelStations;
		private CheckBox checkBoxAutoBackup;

		public string Caption => MainResource.Autosave;

		public string Description => MainResource.Autosave;

		public string GroupCaption => MainResource.GeneralGroup;

		public string Id => "AutoSave";

		/// <summary>
		/// Set to true by every control change handler; cleared only by Apply and Reset.
		/// </summary>
		public bool Modified { get; private set; }

		public Control PageControl => this;

		public AutoSavePage()
		{
			InitializeComponent();
			// Below the Advanced feature level only the RAPID checkbox stays visible, but Apply
			// still writes the values of the hidden controls.
			if (ValleTia.GUISupport.AppConfiguration.FeatureLevel != ValleTia.GUISupport.FeatureLevel.Advanced)
			{
				panelStations.Visible = false;
			}
		}

		public void Apply()
		{
			Options.SetValue("RobotStudio", "RapidEditor.AutoSave", checkBoxAutoSaveRapid.Checked);
			Options.SetValue("RobotStudio", "Files.AutoSaveEnabled", checkBoxAutoSave.Checked);
			// The control's Text is stored as a string, and Reset reads it back through
			// Convert.ToInt32, which accepts a string or a number.
			Options.SetValue("RobotStudio", "Files.AutoSaveInterval", numericUpDownInterval.Text);
			Options.SetValue("RobotStudio", "Files.AutoStationBackup", checkBoxAutoStationBackup.Checked);
			Options.SetValue("RobotStudio", "Files.NumberOfStationBackups", numericUpDownNumberOfStationBackups.Text);
			Options.SetValue("RobotStudio", "Controller.AutoBackup", checkBoxAutoBackup.Checked);
			Modified = false;
		}

		public bool HasErrors()
		{
			return false;
		}

		public void Reset()
		{
			checkBoxAutoSaveRapid.Checked = (bool)Options.GetValue("RobotStudio", "RapidEditor.AutoSave");
			checkBoxAutoSave.Checked = (bool)Options.GetValue("RobotStudio", "Files.AutoSaveEnabled");
			// The stored interval must lie between 1 and 120, because assigning a Value outside
			// the control's Minimum and Maximum throws.
			numericUpDownInterval.Value = Convert.ToInt32(Options.GetValue("RobotStudio", "Files.AutoSaveInterval"));
			checkBoxAutoStationBackup.Checked = (bool)Options.GetValue("RobotStudio", "Files.AutoStationBackup");
			numericUpDownNumberOfStationBackups.Value = Convert.ToInt32(Options.GetValue("RobotStudio", "Files.NumberOfStationBackups"));
			checkBoxAutoBackup.Checked = (bool)Options.GetValue("RobotStudio", "Controller.AutoBackup");
			// The assignments above fire the change handlers, which set Modified, so it has to be
			// cleared after them.
			Modified = false;
		}

		/// <summary>
		/// Modified is not cleared here, so any default that differs from the current value stays
		/// pending until Apply or Reset.
		/// </summary>
		public void SetDefault()
		{
			checkBoxAutoSaveRapid.Checked = (bool)Options.GetDefaultValue("RobotStudio", "RapidEditor.AutoSave");
			checkBoxAutoSave.Checked = (bool)Options.GetDefaultValue("RobotStudio", "Files.AutoSaveEnabled");
			numericUpDownInterval.Value = Convert.ToInt32(Options.GetDefaultValue("RobotStudio", "Files.AutoSaveInterval"));
			checkBoxAutoStationBackup.Checked = (bool)Options.GetDefaultValue("RobotStudio", "Files.AutoStationBackup");
			numericUpDownNumberOfStationBackups.Value = Convert.ToInt32(Options.GetDefaultValue("RobotStudio", "Files.NumberOfStationBackups"));
			checkBoxAutoBackup.Checked = (bool)Options.GetDefaultValue("RobotStudio", "Controller.AutoBackup");
		}

		private void checkBoxAutoSave_CheckedChanged(object sender, EventArgs e)
		{
			// The interval can be edited only while auto-save is ticked, and the same holds for
			// the backup count.
			numericUpDownInterval.Enabled = checkBoxAutoSave.Checked;
			Modified = true;
		}

		private void checkBoxAutoStationBackup_CheckedChanged(object sender, EventArgs e)
		{
			numericUpDownNumberOfStationBackups.Enabled = checkBoxAutoStationBackup.Checked;
			Modified = true;
		}

		private void Control_Changed(object sender, EventArgs e)
		{
			Modified = true;
		}

		private void checkBoxAutoSaveRapid_CheckedChanged(object sender, EventArgs e)
		{
			Modified = true;
			// The restart flag is raised only when the box differs from the stored value. Setting
			// the box back does not clear the flag, and Reset or SetDefault also raise it when
			// they change the box.
			if (checkBoxAutoSaveRapid.Checked != (bool)Options.GetValue("RobotStudio", "RapidEditor.AutoSave"))
			{
				Options.RestartRequired = true;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(AutoSavePage));
			labelNumBackups = new Label();
			numericUpDownNumberOfStationBackups = new NumericUpDown();
			checkBoxAutoStationBackup = new CheckBox();
			label3 = new Label();
			numericUpDownInterval = new NumericUpDown();
			checkBoxAutoSave = new CheckBox();
			checkBoxAutoSaveRapid = new CheckBox();
			panelStations = new Panel();
			checkBoxAutoBackup = new CheckBox();
			((ISupportInitialize)numericUpDownNumberOfStationBackups).BeginInit();
			((ISupportInitialize)numericUpDownInterval).BeginInit();
			panelStations.SuspendLayout();
			SuspendLayout();
			// 
			// labelNumBackups
			// 
			resources.ApplyResources(labelNumBackups, "labelNumBackups");
			labelNumBackups.Name = "labelNumBackups";
			// 
			// numericUpDownNumberOfStationBackups
			// 
			resources.ApplyResources(numericUpDownNumberOfStationBackups, "numericUpDownNumberOfStationBackups");
			numericUpDownNumberOfStationBackups.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			numericUpDownNumberOfStationBackups.Name = "numericUpDownNumberOfStationBackups";
			numericUpDownNumberOfStationBackups.Value = new decimal(new int[] { 3, 0, 0, 0 });
			numericUpDownNumberOfStationBackups.ValueChanged += new EventHandler(Control_Changed);
			// 
			// checkBoxAutoStationBackup
			// 
			resources.ApplyResources(checkBoxAutoStationBackup, "checkBoxAutoStationBackup");
			checkBoxAutoStationBackup.Name = "checkBoxAutoStationBackup";
			checkBoxAutoStationBackup.UseVisualStyleBackColor = true;
			checkBoxAutoStationBackup.CheckedChanged += new EventHandler(checkBoxAutoStationBackup_CheckedChanged);
			// 
			// label3
			// 
			resources.ApplyResources(label3, "label3");
			label3.Name = "label3";
			// 
			// numericUpDownInterval
			// 
			resources.ApplyResources(numericUpDownInterval, "numericUpDownInterval");
			numericUpDownInterval.Increment = new decimal(new int[] { 5, 0, 0, 0 });
			numericUpDownInterval.Maximum = new decimal(new int[] { 120, 0, 0, 0 });
			numericUpDownInterval.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			numericUpDownInterval.Name = "numericUpDownInterval";
			numericUpDownInterval.Value = new decimal(new int[] { 1, 0, 0, 0 });
			numericUpDownInterval.ValueChanged += new EventHandler(Control_Changed);
			// 
			// checkBoxAutoSave
			// 
			resources.ApplyResources(checkBoxAutoSave, "checkBoxAutoSave");
			checkBoxAutoSave.Name = "checkBoxAutoSave";
			checkBoxAutoSave.UseVisualStyleBackColor = true;
			checkBoxAutoSave.CheckedChanged += new EventHandler(checkBoxAutoSave_CheckedChanged);
			// 
			// checkBoxAutoSaveRapid
			// 
			resources.ApplyResources(checkBoxAutoSaveRapid, "checkBoxAutoSaveRapid");
			checkBoxAutoSaveRapid.Name = "checkBoxAutoSaveRapid";
			checkBoxAutoSaveRapid.UseVisualStyleBackColor = true;
			checkBoxAutoSaveRapid.CheckedChanged += new EventHandler(checkBoxAutoSaveRapid_CheckedChanged);
			// 
			// panelStations
			// 
			resources.ApplyResources(panelStations, "panelStations");
			panelStations.Controls.Add(checkBoxAutoBackup);
			panelStations.Controls.Add(checkBoxAutoSave);
			panelStations.Controls.Add(numericUpDownInterval);
			panelStations.Controls.Add(labelNumBackups);
			panelStations.Controls.Add(label3);
			panelStations.Controls.Add(numericUpDownNumberOfStationBackups);
			panelStations.Controls.Add(checkBoxAutoStationBackup);
			panelStations.Name = "panelStations";
			// 
			// checkBoxAutoBackup
			// 
			resources.ApplyResources(checkBoxAutoBackup, "checkBoxAutoBackup");
			checkBoxAutoBackup.Name = "checkBoxAutoBackup";
			checkBoxAutoBackup.UseVisualStyleBackColor = true;
			checkBoxAutoBackup.CheckedChanged += new EventHandler(Control_Changed);
			// 
			// AutoSavePage
			// 
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(panelStations);
			Controls.Add(checkBoxAutoSaveRapid);
			Name = "AutoSavePage";
			((ISupportInitialize)numericUpDownNumberOfStationBackups).EndInit();
			((ISupportInitialize)numericUpDownInterval).EndInit();
			panelStations.ResumeLayout(false);
			panelStations.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
