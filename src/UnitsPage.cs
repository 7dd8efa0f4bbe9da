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
	public class UnitsPage : UserControl, IOptionsPage
	{
		// The quantities in the order OptionsSetup applies them.
		static readonly Quantity[] _quantities =
		{
			Quantity.None, Quantity.Length, Quantity.Angle, Quantity.Time, Quantity.Area, Quantity.Volume,
			Quantity.Velocity, Quantity.AngularVelocity, Quantity.Acceleration, Quantity.AngularAcceleration,
			Quantity.Inertia, Quantity.Power, Quantity.Quaternion
		};

		private ComboBox[] _units = new ComboBox[_quantities.Length];
		private NumericUpDown[] _displayDecimals = new NumericUpDown[_quantities.Length];
		private NumericUpDown[] _editDecimals = new NumericUpDown[_quantities.Length];

		public UnitsPage()
		{
			var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 4, AutoScroll = true };
			table.Controls.Add(new Label { AutoSize = true });
			table.Controls.Add(new Label { Text = "Unit", AutoSize = true });
			table.Controls.Add(new Label { Text = "Display decimals", AutoSize = true });
			table.Controls.Add(new Label { Text = "Edit decimals", AutoSize = true });
			for (int i = 0; i < _quantities.Length; i++)
			{
				Quantity q = _quantities[i];
				table.Controls.Add(new Label { Text = MainResource.ResourceManager.GetString(q.Name) ?? q.Name, AutoSize = true, Anchor = AnchorStyles.Left });
				_units[i] = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
				_units[i].Items.AddRange(q.MeasuringUnits.Values.ToArray());
				_displayDecimals[i] = new NumericUpDown { Maximum = 10, Width = 60 };
				_editDecimals[i] = new NumericUpDown { Maximum = 10, Width = 60 };
				_units[i].SelectedIndexChanged += Control_Changed;
				_displayDecimals[i].ValueChanged += Control_Changed;
				_editDecimals[i].ValueChanged += Control_Changed;
				table.Controls.Add(_units[i]);
				table.Controls.Add(_displayDecimals[i]);
				table.Controls.Add(_editDecimals[i]);
			}
			Controls.Add(table);
			Reset();
		}

		public string Id { get { return "Units"; } }

		public string Caption { get { return MainResource.UnitsPage; } }

		public string Description { get { return MainResource.UnitsPage; } }

		public string GroupCaption { get { return MainResource.GeneralGroup; } }

		public Control PageControl { get { return this; } }

		public bool Modified { get; private set; }

		public void Apply()
		{
			for (int i = 0; i < _quantities.Length; i++)
			{
				string name = _quantities[i].Name;
				Options.SetValue("RobotStudio", name + ".Unit", ((MeasuringUnit)_units[i].SelectedItem).Key);
				Options.SetValue("RobotStudio", name + ".DisplayDecimals", (int)_displayDecimals[i].Value);
				Options.SetValue("RobotStudio", name + ".EditDecimals", (int)_editDecimals[i].Value);
			}
			Modified = false;
		}

		public void Reset()
		{
			Show(Options.GetValue);
			Modified = false;
		}

		public void SetDefault()
		{
			Show(Options.GetDefaultValue);
		}

		public bool HasErrors()
		{
			return false;
		}

		private void Show(Func<string, string, object> getValue)
		{
			for (int i = 0; i < _quantities.Length; i++)
			{
				Quantity q = _quantities[i];
				_units[i].SelectedItem = q.MeasuringUnits[(string)getValue("RobotStudio", q.Name + ".Unit")];
				_displayDecimals[i].Value = (int)getValue("RobotStudio", q.Name + ".DisplayDecimals");
				_editDecimals[i].Value = (int)getValue("RobotStudio", q.Name + ".EditDecimals");
			}
		}

		private void Control_Changed(object sender, EventArgs e)
		{
			Modified = true;
		}
	}
}
