/*
 * An options page that loads five settings of the "RobotStudio" option group into its controls,
 * writes them back on Apply, and reports unsaved edits through the Modified flag. Reset reads the
 * stored values and SetDefault reads the defaults. Every control change handler sets the flag, and
 * Apply and Reset clear it. Some controls are hidden depending on the feature level and build tag,
 * and one button opens the application's config file through an external process.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using RobotStudio.API.Internal;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using ValleTia.GUISupport;
using System.Configuration;

namespace RobotStudio
{
    [DesignTimeVisible(false)]
    public partial class AdvancedPage : UserControl, IOptionsPage
    {
        /// <summary>
        /// Set by the change handlers below and cleared only by Apply and Reset, so SetDefault
        /// marks the page modified only when a default differs from the value shown.
        /// </summary>
        bool modified;

        public AdvancedPage()
        {
            InitializeComponent();

            // Below the Internal feature level, the undo size and both delete confirmations are
            // hidden but still loaded and saved.
            if (AppConfiguration.FeatureLevel != FeatureLevel.Internal)
            {
                numericUpDownUndo.Visible = false;
                label1.Visible = false;

                checkBoxConfirmDelete.Visible = false;
                checkBoxConfirmDeleteTarget.Visible = false;
            }

            if (ApiConfiguration.BuildTag == "Production")
            {
                buttonEditCfg.Visible = false;
            }

            // Runs after InitializeComponent because loading values raises the change handlers;
            // Reset clears the flag afterwards so a freshly opened page is not modified.
            Reset();
        }

        public bool Modified
        {
            get
            {
                return modified;
            }
        }

        public void Apply()
        {
            // The designer limits the control to 0–10, so the decimal always converts to an int in
            // that range.
            Options.SetValue("RobotStudio", "Undo.QueueSize", Convert.ToInt32(numericUpDownUndo.Value));
            Options.SetValue("RobotStudio", "Clipboard.ConfirmDelete", checkBoxConfirmDelete.Checked);
            Options.SetValue("RobotStudio", "Clipboard.AckDeleteTargetDialog", checkBoxConfirmDeleteTarget.Checked);
            Options.SetValue("RobotStudio", "Controller.VCWarning", checkVCWarning.Checked);
            Options.SetValue("RobotStudio", "OutputWindow.ActivateOnError", checkBoxActivateOnError.Checked);
            modified = false;
        }

        public void Reset()
        {
            // Unboxing needs a stored int, and a value outside 0–10 makes the NumericUpDown throw.
            numericUpDownUndo.Value = (int)Options.GetValue("RobotStudio", "Undo.QueueSize");
            checkBoxConfirmDelete.Checked = (bool)Options.GetValue("RobotStudio", "Clipboard.ConfirmDelete");
            checkBoxConfirmDeleteTarget.Checked = (bool)Options.GetValue("RobotStudio", "Clipboard.AckDeleteTargetDialog");
            string showDialog = ConfigurationManager.AppSettings["ShutDownVCsOnRobotStudioStartup"];
            // Disabled only when the app setting is present and equals "true" in any casing, e.g.
            // "TRUE"; the box is still filled from the stored option.
            checkVCWarning.Enabled = (showDialog == null || showDialog.ToLowerInvariant() != "true");
            checkVCWarning.Checked = (bool)Options.GetValue("RobotStudio", "Controller.VCWarning");
            checkBoxActivateOnError.Checked = (bool)Options.GetValue("RobotStudio", "OutputWindow.ActivateOnError");
            // Cleared last, because each assignment above may have set the flag through its change
            // handler.
            modified = false;
        }

        public void SetDefault()
        {
            numericUpDownUndo.Value = (int)Options.GetDefaultValue("RobotStudio", "Undo.QueueSize");
            checkBoxConfirmDelete.Checked = (bool)Options.GetDefaultValue("RobotStudio", "Clipboard.ConfirmDelete");
            checkBoxConfirmDeleteTarget.Checked = (bool)Options.GetDefaultValue("RobotStudio", "Clipboard.AckDeleteTargetDialog");
            // Leaves the Enabled state chosen in Reset unchanged.
            checkVCWarning.Checked = (bool)Options.GetDefaultValue("RobotStudio", "Controller.VCWarning");
            checkBoxActivateOnError.Checked = (bool)Options.GetDefaultValue("RobotStudio", "OutputWindow.ActivateOnError");
        }

        public bool HasErrors()
        {
            return false;
        }

        private void numericUpDownUndo_ValueChanged(object sender, EventArgs e)
        {
            modified = true;
        }

        // Workaround for errors in .NET (Caused by UI Problems with RS5.1)), suggested on
        // http://www.codeproject.com/KB/vb/NumericUpDownKeyUpBug.aspx
        private void numericUpDownUndo_KeyUp(object sender, EventArgs e)
        {
            // Calls Focus only while the control already has focus, so focus never moves here from
            // another control.
            if (numericUpDownUndo.Focused)
            {
                numericUpDownUndo.Focus();
            }
        }

        private void checkBox_CheckedChanged(object sender, EventArgs e)
        {
            modified = true;
        }

        #region IOptionsPage Members

        public string Id
        {
            get { return "Advanced"; }
        }

        public string Caption
        {
            get { return MainResource.AdvancedPage; }
        }

        public string Description
        {
            // Returns the same resource string as Caption.
            get { return MainResource.AdvancedPage; }
        }

        public string GroupCaption
        {
            get { return MainResource.GeneralGroup; }
        }

        public Control PageControl
        {
            get { return this; }
        }
        #endregion

        private void checkBoxActivateOnError_CheckedChanged(object sender, EventArgs e)
        {            
            modified = true;
        }

        private void buttonEditCfg_Click(object sender, EventArgs e)
        {
            var configFile = System.IO.Path.Combine(AppConfiguration.BinDirectory, "RobotStudio.exe.config");

            try
            {
                // The quotes keep a config path with spaces as one argument; any exception while
                // starting the process is caught and ignored, so the click then has no visible
                // effect.
                Process.Start("RobotStudio.Installer.exe", string.Format("Run Notepad.exe \"{0}\"", configFile));
            }
            catch
            {
            }
        }
    }
}
