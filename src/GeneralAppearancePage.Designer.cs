namespace RobotStudio
{
	partial class GeneralAppearancePage
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GeneralAppearancePage));
            this.checkBoxPositionRGB = new System.Windows.Forms.CheckBox();
            this.comboBoxAppLanguage = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.comboTheme = new System.Windows.Forms.ComboBox();
            this.checkBoxScreenTips = new System.Windows.Forms.CheckBox();
            this.checkBoxRestoreDialogs = new System.Windows.Forms.CheckBox();
            this.checkBoxDocMultiLine = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tbZoom = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.tbZoom)).BeginInit();
            this.SuspendLayout();
            // 
            // checkBoxPositionRGB
            // 
            resources.ApplyResources(this.checkBoxPositionRGB, "checkBoxPositionRGB");
            this.checkBoxPositionRGB.Name = "checkBoxPositionRGB";
            this.checkBoxPositionRGB.CheckedChanged += new System.EventHandler(this.checkBoxPositionRGB_CheckedChanged);
            // 
            // comboBoxAppLanguage
            // 
            this.comboBoxAppLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAppLanguage.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxAppLanguage, "comboBoxAppLanguage");
            this.comboBoxAppLanguage.Name = "comboBoxAppLanguage";
            this.comboBoxAppLanguage.SelectedIndexChanged += new System.EventHandler(this.comboBoxAppLanguage_SelectedIndexChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // comboTheme
            // 
            this.comboTheme.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboTheme.FormattingEnabled = true;
            this.comboTheme.Items.AddRange(new object[] {
            resources.GetString("comboTheme.Items"),
            resources.GetString("comboTheme.Items1"),
            resources.GetString("comboTheme.Items2")});
            resources.ApplyResources(this.comboTheme, "comboTheme");
            this.comboTheme.Name = "comboTheme";
            this.comboTheme.SelectedIndexChanged += new System.EventHandler(this.comboTheme_SelectedIndexChanged);
            // 
            // checkBoxScreenTips
            // 
            resources.ApplyResources(this.checkBoxScreenTips, "checkBoxScreenTips");
            this.checkBoxScreenTips.Name = "checkBoxScreenTips";
            this.checkBoxScreenTips.UseVisualStyleBackColor = true;
            this.checkBoxScreenTips.CheckedChanged += new System.EventHandler(this.checkBoxScreenTips_CheckedChanged);
            // 
            // checkBoxRestoreDialogs
            // 
            resources.ApplyResources(this.checkBoxRestoreDialogs, "checkBoxRestoreDialogs");
            this.checkBoxRestoreDialogs.Name = "checkBoxRestoreDialogs";
            this.checkBoxRestoreDialogs.UseVisualStyleBackColor = true;
            this.checkBoxRestoreDialogs.CheckedChanged += new System.EventHandler(this.checkBoxRestoreDialogs_CheckedChanged);
            // 
            // checkBoxDocMultiLine
            // 
            resources.ApplyResources(this.checkBoxDocMultiLine, "checkBoxDocMultiLine");
            this.checkBoxDocMultiLine.Name = "checkBoxDocMultiLine";
            this.checkBoxDocMultiLine.UseVisualStyleBackColor = true;
            this.checkBoxDocMultiLine.CheckedChanged += new System.EventHandler(this.checkBoxDocMultiLine_CheckedChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // tbZoom
            // 
            this.tbZoom.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
            resources.ApplyResources(this.tbZoom, "tbZoom");
            this.tbZoom.Maximum = new decimal(new int[] {
            400,
            0,
            0,
            0});
            this.tbZoom.Minimum = new decimal(new int[] {
            25,
            0,
            0,
            0});
            this.tbZoom.Name = "tbZoom";
            this.tbZoom.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.tbZoom.ValueChanged += new System.EventHandler(this.tbZoom_ValueChanged);
            // 
            // GeneralAppearancePage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tbZoom);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.checkBoxDocMultiLine);
            this.Controls.Add(this.checkBoxRestoreDialogs);
            this.Controls.Add(this.checkBoxScreenTips);
            this.Controls.Add(this.comboTheme);
            this.Controls.Add(this.comboBoxAppLanguage);
            this.Controls.Add(this.checkBoxPositionRGB);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Name = "GeneralAppearancePage";
            ((System.ComponentModel.ISupportInitialize)(this.tbZoom)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

		#endregion

		private System.Windows.Forms.CheckBox checkBoxPositionRGB;
		private System.Windows.Forms.ComboBox comboBoxAppLanguage;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox comboTheme;
		private System.Windows.Forms.CheckBox checkBoxScreenTips;
		private System.Windows.Forms.CheckBox checkBoxRestoreDialogs;
		private System.Windows.Forms.CheckBox checkBoxDocMultiLine;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.NumericUpDown tbZoom;
	}
}
