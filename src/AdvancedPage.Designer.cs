namespace RobotStudio
{
    partial class AdvancedPage
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdvancedPage));
            this.label1 = new System.Windows.Forms.Label();
            this.numericUpDownUndo = new System.Windows.Forms.NumericUpDown();
            this.checkBoxConfirmDeleteTarget = new System.Windows.Forms.CheckBox();
            this.checkBoxConfirmDelete = new System.Windows.Forms.CheckBox();
            this.checkVCWarning = new System.Windows.Forms.CheckBox();
            this.checkBoxActivateOnError = new System.Windows.Forms.CheckBox();
            this.buttonEditCfg = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownUndo)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // numericUpDownUndo
            // 
            resources.ApplyResources(this.numericUpDownUndo, "numericUpDownUndo");
            this.numericUpDownUndo.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numericUpDownUndo.Name = "numericUpDownUndo";
            this.numericUpDownUndo.ValueChanged += new System.EventHandler(this.numericUpDownUndo_ValueChanged);
            this.numericUpDownUndo.KeyUp += new System.Windows.Forms.KeyEventHandler(this.numericUpDownUndo_KeyUp);
            // 
            // checkBoxConfirmDeleteTarget
            // 
            resources.ApplyResources(this.checkBoxConfirmDeleteTarget, "checkBoxConfirmDeleteTarget");
            this.checkBoxConfirmDeleteTarget.Name = "checkBoxConfirmDeleteTarget";
            this.checkBoxConfirmDeleteTarget.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            // 
            // checkBoxConfirmDelete
            // 
            resources.ApplyResources(this.checkBoxConfirmDelete, "checkBoxConfirmDelete");
            this.checkBoxConfirmDelete.Name = "checkBoxConfirmDelete";
            this.checkBoxConfirmDelete.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            // 
            // checkVCWarning
            // 
            resources.ApplyResources(this.checkVCWarning, "checkVCWarning");
            this.checkVCWarning.Name = "checkVCWarning";
            this.checkVCWarning.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            // 
            // checkBoxActivateOnError
            // 
            resources.ApplyResources(this.checkBoxActivateOnError, "checkBoxActivateOnError");
            this.checkBoxActivateOnError.Name = "checkBoxActivateOnError";
            this.checkBoxActivateOnError.CheckedChanged += new System.EventHandler(this.checkBoxActivateOnError_CheckedChanged);
            // 
            // buttonEditCfg
            // 
            resources.ApplyResources(this.buttonEditCfg, "buttonEditCfg");
            this.buttonEditCfg.Name = "buttonEditCfg";
            this.buttonEditCfg.UseVisualStyleBackColor = true;
            this.buttonEditCfg.Click += new System.EventHandler(this.buttonEditCfg_Click);
            // 
            // AdvancedPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonEditCfg);
            this.Controls.Add(this.checkBoxActivateOnError);
            this.Controls.Add(this.checkVCWarning);
            this.Controls.Add(this.checkBoxConfirmDeleteTarget);
            this.Controls.Add(this.checkBoxConfirmDelete);
            this.Controls.Add(this.numericUpDownUndo);
            this.Controls.Add(this.label1);
            this.Name = "AdvancedPage";
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownUndo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown numericUpDownUndo;
        private System.Windows.Forms.CheckBox checkBoxConfirmDeleteTarget;
        private System.Windows.Forms.CheckBox checkBoxConfirmDelete;
        private System.Windows.Forms.CheckBox checkVCWarning;
        private System.Windows.Forms.CheckBox checkBoxActivateOnError;
        private System.Windows.Forms.Button buttonEditCfg;
    }
}
