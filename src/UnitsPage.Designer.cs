namespace RobotStudio
{
	partial class UnitsPage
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UnitsPage));
			this.tableLayoutPanelUnits = new System.Windows.Forms.TableLayoutPanel();
			this.labelUnit = new System.Windows.Forms.Label();
			this.labelDisplayDecimals = new System.Windows.Forms.Label();
			this.labelEditDecimals = new System.Windows.Forms.Label();
			this.tableLayoutPanelUnits.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanelUnits
			// 
			resources.ApplyResources(this.tableLayoutPanelUnits, "tableLayoutPanelUnits");
			this.tableLayoutPanelUnits.ColumnCount = 4;
			this.tableLayoutPanelUnits.Controls.Add(this.labelUnit, 1, 0);
			this.tableLayoutPanelUnits.Controls.Add(this.labelDisplayDecimals, 2, 0);
			this.tableLayoutPanelUnits.Controls.Add(this.labelEditDecimals, 3, 0);
			this.tableLayoutPanelUnits.Name = "tableLayoutPanelUnits";
			// 
			// labelUnit
			// 
			resources.ApplyResources(this.labelUnit, "labelUnit");
			this.labelUnit.Name = "labelUnit";
			// 
			// labelDisplayDecimals
			// 
			resources.ApplyResources(this.labelDisplayDecimals, "labelDisplayDecimals");
			this.labelDisplayDecimals.Name = "labelDisplayDecimals";
			// 
			// labelEditDecimals
			// 
			resources.ApplyResources(this.labelEditDecimals, "labelEditDecimals");
			this.labelEditDecimals.Name = "labelEditDecimals";
			// 
			// UnitsPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanelUnits);
			this.Name = "UnitsPage";
			this.tableLayoutPanelUnits.ResumeLayout(false);
			this.tableLayoutPanelUnits.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel tableLayoutPanelUnits;
		private System.Windows.Forms.Label labelUnit;
		private System.Windows.Forms.Label labelDisplayDecimals;
		private System.Windows.Forms.Label labelEditDecimals;
	}
}
