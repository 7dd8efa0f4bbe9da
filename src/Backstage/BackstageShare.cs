/*
 * Shows the commands of the "BackstageShare" popup in the left pane with the right pane collapsed
 * to zero width; each activation asks the list to rebuild before taking its preferred height as
 * the minimum.
 */
using System.Windows.Forms;
using DRAVEVIO.Robotics.RobotStudio.Environment;


namespace RobotStudio.Backstage
{
	internal class BackstageShare : BackstageBase
	{
		private BackstageCommandList _commandListBox;

		public BackstageShare()
		{
			_commandListBox = new BackstageCommandList(CommandBarPopup.FromID("BackstageShare").Controls, false);
			_commandListBox.Dock = DockStyle.Fill;
			_commandListBox.Name = "Backstage_Share_CmdList";
			_leftPane.Controls.Add(_commandListBox);
			_rightPaneMinWidth = _rightPaneMaxWidth = 0;
		}

		protected override void OnBackstageTabActivated()
		{
			_commandListBox.NeedRebuild();
			base.OnBackstageTabActivated();
			_minHeight = _commandListBox.GetPreferredHeight();
		}
	}
}
