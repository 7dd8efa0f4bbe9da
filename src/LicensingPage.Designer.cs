namespace RobotStudio
{
	partial class LicensingPage
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicensingPage));
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.buttonActivation = new ValleTia.GUISupport.CommandLink();
			this.buttonView = new ValleTia.GUISupport.CommandLink();
			this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.radioButtonYes = new System.Windows.Forms.RadioButton();
			this.radioButtonNo = new System.Windows.Forms.RadioButton();
			this.checkDisableLicensing = new System.Windows.Forms.CheckBox();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// groupBox2
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Controls.Add(this.buttonActivation);
			this.groupBox2.Controls.Add(this.buttonView);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// buttonActivation
			resources.ApplyResources(this.buttonActivation, "buttonActivation");
			this.buttonActivation.Name = "buttonActivation";
			this.buttonActivation.UseVisualStyleBackColor = true;
			this.buttonActivation.Click += new System.EventHandler(this.buttonActivation_Click);
			// buttonView
			resources.ApplyResources(this.buttonView, "buttonView");
			this.buttonView.Name = "buttonView";
			this.buttonView.UseVisualStyleBackColor = true;
			this.buttonView.Click += new System.EventHandler(this.buttonView_Click);
			// errorProvider1
			this.errorProvider1.ContainerControl = this;
			// groupBox3
			resources.ApplyResources(this.groupBox3, "groupBox3");
			this.groupBox3.Controls.Add(this.linkLabel1);
			this.groupBox3.Controls.Add(this.radioButtonYes);
			this.groupBox3.Controls.Add(this.radioButtonNo);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.TabStop = false;
			// linkLabel1
			resources.ApplyResources(this.linkLabel1, "linkLabel1");
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.TabStop = true;
			this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
			// radioButtonYes
			resources.ApplyResources(this.radioButtonYes, "radioButtonYes");
			this.radioButtonYes.Checked = true;
			this.radioButtonYes.Name = "radioButtonYes";
			this.radioButtonYes.TabStop = true;
			this.radioButtonYes.UseVisualStyleBackColor = true;
			this.radioButtonYes.CheckedChanged += new System.EventHandler(this.control_changed);
			// radioButtonNo
			resources.ApplyResources(this.radioButtonNo, "radioButtonNo");
			this.radioButtonNo.Name = "radioButtonNo";
			this.radioButtonNo.UseVisualStyleBackColor = true;
			this.radioButtonNo.CheckedChanged += new System.EventHandler(this.control_changed);
			// checkDisableLicensing
			resources.ApplyResources(this.checkDisableLicensing, "checkDisableLicensing");
			this.checkDisableLicensing.Name = "checkDisableLicensing";
			this.checkDisableLicensing.UseVisualStyleBackColor = true;
			this.checkDisableLicensing.CheckedChanged += new System.EventHandler(this.checkDisableLicensing_CheckedChanged);
			// $this
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.checkDisableLicensing);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox2);
			this.Name = "LicensingPage";
			this.groupBox2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private ValleTia.GUISupport.CommandLink buttonView;
		private System.Windows.Forms.GroupBox groupBox2;
		private ValleTia.GUISupport.CommandLink buttonActivation;
		private System.Windows.Forms.ErrorProvider errorProvider1;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.RadioButton radioButtonYes;
		private System.Windows.Forms.RadioButton radioButtonNo;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.Windows.Forms.CheckBox checkDisableLicensing;
	}
}
