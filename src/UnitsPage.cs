/*
 * Shows one table row per quantity, each with a unit list and two decimal counters, and moves
 * those values between the controls and the "RobotStudio" options. The constructor adds the rows
 * below the designer's header row and then calls Reset, which loads the stored values through
 * ShowValues; SetDefault loads the default values through the same method. A change reported by
 * any control sets the modified flag, which Apply (after writing the values back) and Reset clear.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;

namespace RobotStudio
{
	/// <summary>
	/// The Default Units options page: for each quantity, the unit and the numbers of decimals shown
	/// and edited. The values are the "Quantity.*" options that OptionsSetup applies.
	/// </summary>
	[DesignTimeVisible(false)]
	public partial class UnitsPage : UserControl, IOptionsPage
	{
		// The quantities in the order OptionsSetup applies them.
		static readonly Quantity[] quantities =
		{
			Quantity.None, Quantity.Length, Quantity.Angle, Quantity.Time, Quantity.Area, Quantity.Volume,
			Quantity.Velocity, Quantity.AngularVelocity, Quantity.Acceleration, Quantity.AngularAcceleration,
			Quantity.Inertia, Quantity.Power, Quantity.Quaternion
		};

		// One row per quantity: its unit and its display and edit decimals.
		ComboBox[] comboBoxUnits = new ComboBox[quantities.Length];
		NumericUpDown[] numericUpDownDisplayDecimals = new NumericUpDown[quantities.Length];
		NumericUpDown[] numericUpDownEditDecimals = new NumericUpDown[quantities.Length];

		/// <summary>
		/// True once a control has reported a change since the last Reset or Apply; read through
		/// Modified.
		/// </summary>
		bool modified;

		public UnitsPage()
		{
			InitializeComponent();

			// Row 0 holds the designer's header labels in columns 1 to 3, so quantity i goes in
			// row i + 1, with its name in column 0 looked up in the resources by the quantity's
			// Name.
			for (int i = 0; i < quantities.Length; i++)
			{
				Quantity q = quantities[i];
				comboBoxUnits[i] = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
				// The list holds the MeasuringUnit objects themselves, so Apply can cast
				// SelectedItem back to read its key.
				comboBoxUnits[i].Items.AddRange(q.MeasuringUnits.Values.ToArray());
				// Decimals range from the NumericUpDown default minimum of 0 up to 10; a stored
				// value outside that range makes the Value setter in ShowValues throw.
				numericUpDownDisplayDecimals[i] = new NumericUpDown { Maximum = 10, Width = 60 };
				numericUpDownEditDecimals[i] = new NumericUpDown { Maximum = 10, Width = 60 };
				comboBoxUnits[i].SelectedIndexChanged += control_Changed;
				numericUpDownDisplayDecimals[i].ValueChanged += control_Changed;
				numericUpDownEditDecimals[i].ValueChanged += control_Changed;
				tableLayoutPanelUnits.Controls.Add(new Label { Text = MainResource.ResourceManager.GetString(q.Name), AutoSize = true, Anchor = AnchorStyles.Left }, 0, i + 1);
				tableLayoutPanelUnits.Controls.Add(comboBoxUnits[i], 1, i + 1);
				tableLayoutPanelUnits.Controls.Add(numericUpDownDisplayDecimals[i], 2, i + 1);
				tableLayoutPanelUnits.Controls.Add(numericUpDownEditDecimals[i], 3, i + 1);
			}

			// Runs only after every row exists; loading the values fires the change handlers, and
			// Reset then clears the flag they set.
			Reset();
		}

		public bool Modified
		{
			get { return modified; }
		}

		public void Apply()
		{
			for (int i = 0; i < quantities.Length; i++)
			{
				string name = quantities[i].Name;
				// Each quantity writes three options named after it: Name + ".Unit" (the unit's
				// key), Name + ".DisplayDecimals" and Name + ".EditDecimals".
				Options.SetValue("RobotStudio", name + ".Unit", ((MeasuringUnit)comboBoxUnits[i].SelectedItem).Key);
				Options.SetValue("RobotStudio", name + ".DisplayDecimals", (int)numericUpDownDisplayDecimals[i].Value);
				Options.SetValue("RobotStudio", name + ".EditDecimals", (int)numericUpDownEditDecimals[i].Value);
			}
			modified = false;
		}

		public void Reset()
		{
			ShowValues(Options.GetValue);
			// Cleared after ShowValues because setting the controls raises their change events.
			modified = false;
		}

		public void SetDefault()
		{
			// Unlike Reset, the flag is left as the controls' events set it, so a default that
			// differs from the shown value marks the page modified until Apply or Reset.
			ShowValues(Options.GetDefaultValue);
		}

		public bool HasErrors()
		{
			// The drop-down lists and bounded counters allow only listed choices, so this page
			// reports no errors.
			return false;
		}

		private void ShowValues(Func<string, string, object> getValue)
		{
			for (int i = 0; i < quantities.Length; i++)
			{
				Quantity q = quantities[i];
				// The stored unit key picks the MeasuringUnit from the quantity's map, the same
				// object the list holds, so that entry becomes selected.
				comboBoxUnits[i].SelectedItem = q.MeasuringUnits[(string)getValue("RobotStudio", q.Name + ".Unit")];
				numericUpDownDisplayDecimals[i].Value = (int)getValue("RobotStudio", q.Name + ".DisplayDecimals");
				numericUpDownEditDecimals[i].Value = (int)getValue("RobotStudio", q.Name + ".EditDecimals");
			}
		}

		private void control_Changed(object sender, EventArgs e)
		{
			modified = true;
		}

		#region IOptionsPage Members

		public string Id
		{
			get { return "Units"; }
		}

		public string Caption
		{
			get { return MainResource.UnitsPage; }
		}

		public string Description
		{
			get { return MainResource.UnitsPage; }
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
	}
}
