using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using RobotStudio.API.Internal;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RobotStudio
{
	/// <summary>
	/// Holds at most one tool control at a time inside a docked window that cannot be closed by the
	/// user.
	/// </summary>
	internal class ToolControlWindow : ToolWindow, IToolControlWindow
	{
		private Control _toolControl;

		private string _helpID = null;

		/// <summary>
		/// Gets help ID for context sensitive help
		/// </summary>
		public override string HelpId
		{
			get { return _helpID; }
		}

		internal ToolControlWindow() : base("ToolControlWindow")
		{
			// add the "Tear Off Window" command to the drop-down menu
			CommandBarButton button = new CommandBarButton("ToolControlTearOff", MainResource.ToolControlTearOff);
			button.DefaultEnabled = true;
			Menu.Controls.Add(button);
			button.ExecuteCommand += new ExecuteCommandEventHandler(btnTearOff_ExecuteCommand);

			ContainerControl container = new ContainerControl();
			Control = container;
			SetThemedBackColor();
			UIEnvironment.VisualStyle.ThemeChanged += VisualStyle_ThemeChanged;

			// this window cannot be closed by the user, only programmatically
			this.VisibleLocked = true;

			// if the window is closed, close the active tool control
			this.VisibleChanged += new EventHandler(ToolControlWindow_VisibleChanged);

			// when RobotStudio is exiting the window will be closed
			UIEnvironment.Exiting += new CancelEventHandler(UIEnvironment_Exiting);
		}

		public void ShowToolControl(Control toolControl, string helpID, string[] tabVisibility)
		{
			// The previous control is neither removed nor disposed here; callers close it first
			// through CloseActiveToolControl.
			this._toolControl = toolControl;
			this._helpID = helpID;
			Caption = toolControl.Text;
			_toolControl.TextChanged += new EventHandler(_toolControl_TextChanged);
			_toolControl.SizeChanged += new EventHandler(_toolControl_SizeChanged);

			// check if the minimum size has been set
			if (_toolControl.MinimumSize == new Size(0, 0))
			{
				_toolControl.MinimumSize = new Size(80, _toolControl.Height);
			}

			// check if the maximum size has been set
			if (_toolControl.MaximumSize == new Size(0, 0))
			{
				_toolControl.MaximumSize = new Size(500, _toolControl.Height);
			}

			// make sure it's docked, as the size might change
			toolControl.Dock = DockStyle.Fill;
			Size size = PreferredSize;

			// take width from the prefered size and height from tool control
			size = new Size(size.Width, Math.Max(_toolControl.Height, _toolControl.MinimumSize.Height));
			Control.Controls.Add(toolControl);
			PreferredSize = size;
			Visible = true;
		}

		public void CloseActiveToolControl(bool hideWindow)
		{
			if (_toolControl == null)
				return;
			
			// The control is removed before disposing it so the container keeps no reference to a
			// disposed child.
			Control.Controls.Clear();
			_toolControl.Dispose();
			_toolControl = null;
			// Hiding fires VisibleChanged, but _toolControl is already null, so close is not
			// requested twice.
			if (hideWindow && this.Visible)
				this.Visible = false;
		}

		/// <summary>
		/// When the "TearOffToolControl" button is pressed, move the tool control to a separate window
		/// </summary>
		private void btnTearOff_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
		{
			ToolControlServices.TearOffActiveToolControl();
		}

		/// <summary>
		/// Method for closing tool control in RobotStudio.Exiting event
		/// </summary>
		private void UIEnvironment_Exiting(object sender, CancelEventArgs e)
		{
			// just close, don't ask to close the tool control
			Visible = false;
		}

		/// <summary>
		/// Method for handling VisibleChanged
		/// if window is closed close the control
		/// </summary>
		private void ToolControlWindow_VisibleChanged(object sender, EventArgs e)
		{
			// Hiding the window in any way, including at exit, closes the active tool control
			// through the services layer.
			if (!Visible && _toolControl != null)
				ToolControlServices.CloseActiveToolControl();
		}

		/// <summary>
		/// Method for setting the background color of tool control window
		/// </summary>
		private void SetThemedBackColor()
		{
			Control.BackColor = UIEnvironment.VisualStyle.GetThemeColor(ThemeColor.Background);
		}

		/// <summary>
		/// Method for handling the theme change
		/// </summary>
		private void VisualStyle_ThemeChanged(object sender, EventArgs e)
		{
			SetThemedBackColor();
		}

		/// <summary>
		/// Method for updating the size when the control has a new size
		/// </summary>
		private void _toolControl_SizeChanged(object sender, EventArgs e)
		{
			// The window follows every resize of the hosted control, in both width and height.
			this.PreferredSize = this._toolControl.Size;
		}

		/// <summary>
		/// Method for updating the caption when the control has new name
		/// </summary>
		private void _toolControl_TextChanged(object sender, EventArgs e)
		{			
			this.Caption = ((Control)sender).Text;
		}
	}
}
