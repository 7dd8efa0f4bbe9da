/*
 * Options page holding the usage-data choice and the licensing switch, with buttons that open the
 * license list and the activation wizard. OnLoad calls Reset to load the two stored options.
 * Control events set Modified, which Apply and Reset clear after writing or reading those options.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows.Forms;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Diagnostics;

namespace RobotStudio
{
	[DesignTimeVisible(false)]
	public partial class LicensingPage : UserControl, DRAVEVIO.Robotics.RobotStudio.Environment.IOptionsPage
	{
		public LicensingPage()
		{
			InitializeComponent();

			// The usage-data group appears only at the StudioFull feature level, and the license
			// buttons stay disabled until the license validator is initialized.
			groupBox3.Visible = ValleTia.GUISupport.AppConfiguration.FeatureLevel == ValleTia.GUISupport.FeatureLevel.StudioFull;

			if (!DRAVEVIO.Robotics.RobotStudio.LicenseValidator.Initialized)
			{
				groupBox2.Enabled = false;
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			this.Reset();
		}

		public string Id
		{
			get { return "Licensing"; }
		}

		public string Caption
		{
			get { return MainResource.LicensingPage; }
		}

		public string Description
		{
			get { return MainResource.LicensingPage; }
		}

		public string GroupCaption
		{
			get { return MainResource.GeneralGroup; }
		}

		public Control PageControl
		{
			get
			{
				return this;
			}
		}

		public bool Modified { get; private set; }

		public void Apply()
		{
			Options.SetValue("RobotStudio", "UsageLogger.AllowEgress", radioButtonYes.Checked);
			Options.SetValue("RobotStudio", "Licensing.Disable", checkDisableLicensing.Checked);
			this.Modified = false;
		}

		public void Reset()
		{
			this.radioButtonYes.Checked = (bool)DRAVEVIO.Robotics.RobotStudio.Options.GetValue("RobotStudio", "UsageLogger.AllowEgress");
			// Both radio buttons are set explicitly, so the pair always matches the stored flag.
			this.radioButtonNo.Checked = !this.radioButtonYes.Checked;
			checkDisableLicensing.Checked = (bool)DRAVEVIO.Robotics.RobotStudio.Options.GetValue("RobotStudio", "Licensing.Disable");
			// Cleared last, since the assignments above fire control_changed.
			this.Modified = false;
		}

		/// <summary>
		/// Loads defaults without saving them; any control that changes marks the page modified
		/// through its handler.
		/// </summary>
		public void SetDefault()
		{
			this.radioButtonYes.Checked = (bool)DRAVEVIO.Robotics.RobotStudio.Options.GetDefaultValue("RobotStudio", "UsageLogger.AllowEgress");
			this.radioButtonNo.Checked = !this.radioButtonYes.Checked;
			checkDisableLicensing.Checked = (bool)DRAVEVIO.Robotics.RobotStudio.Options.GetDefaultValue("RobotStudio", "Licensing.Disable");
		}

		public bool HasErrors()
		{
			return false;
		}

		private void buttonView_Click(object sender, EventArgs e)
		{
			new LicenseDialog().ShowDialog(this);
		}

		private void buttonActivation_Click(object sender, EventArgs e)
		{
			// Rereads the usage-data flag after the wizard closes; if it changed, the radio
			// handlers mark the page modified.
			Program.ShowActivationWizard(null);

			// The user may have changed the diagnostics setting.
			this.radioButtonYes.Checked = (bool)DRAVEVIO.Robotics.RobotStudio.Options.GetValue("RobotStudio", "UsageLogger.AllowEgress");
			this.radioButtonNo.Checked = !this.radioButtonYes.Checked;
		}

		private void control_changed(object sender, EventArgs e)
		{
			this.Modified = true;
		}

		private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Opens Help\Privacy.rtf under the data directory with its associated program; nothing
			// happens if the file is missing, and a failed launch is logged, not thrown.
			string privacyStatement = Path.Combine(ValleTia.GUISupport.AppConfiguration.DataDirectory, "Help\\Privacy.rtf");
			if (File.Exists(privacyStatement))
			{
				try
				{
					System.Diagnostics.Process.Start(privacyStatement);
				}
				catch (Exception ex)
				{
					ApplicationLogger.LogException(ex, false);
				}
			}
		}

		private void checkDisableLicensing_CheckedChanged(object sender, EventArgs e)
		{
			// Every change of this box also sets the shared restart flag, in addition to Modified.
			DRAVEVIO.Robotics.RobotStudio.Options.RestartRequired = true;
			this.Modified = true;
		}
	}
}
