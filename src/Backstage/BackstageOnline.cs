/*
 * Shows the Online backstage page: the commands of the "BackstageOnline" popup on the left, and
 * recently used controllers on the right. The first activation initializes the online manager,
 * builds the recent list and subscribes to RecentControllersChanged. A change that arrives while
 * another page is showing only sets _recentListInvalidated, and the next activation rebuilds the
 * list. Clicking a recent entry, or the connect item in its context menu, goes through
 * ConnectRecentController. The start-page checkbox writes the same "Backstage.StartPage" option
 * that the Recent page writes and that BackstageSetup reads.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Controllers;
using ValleTia.GUISupport;


namespace RobotStudio.Backstage
{
	internal class BackstageOnline : BackstageBase
	{
		private bool _initialized;
		private BackstageCommandList _commandListBox;
		private BackstageCommandList _recentListBox;
		private CheckBox _cbAlwaysShow;
		private bool _recentListInvalidated;
		/// <summary>
		/// The constructor hands this same list instance to _recentListBox. RebuildRecent clears
		/// and refills it in place and then calls NeedRebuild, rather than assigning a new list.
		/// </summary>
		private List<CommandBarControl> _recentCmds = new List<CommandBarControl>();

		public BackstageOnline()
		{
			_leftPaneMinWidth = API.Internal.DpiSupport.Adjust(250);
			_rightPaneMaxWidth = API.Internal.DpiSupport.Adjust(600);

			_commandListBox = new BackstageCommandList(CommandBarPopup.FromID("BackstageOnline").Controls, false);
			_commandListBox.CommandListStyle = BackstageCommandListStyle.Separator;
			_commandListBox.Dock = DockStyle.Fill;
			_commandListBox.Name = "Backstage_Online_CmdList_Left";
			_leftPane.Controls.Add(_commandListBox);

			_recentListBox = new BackstageCommandList(_recentCmds, false);
			_recentListBox.Dock = DockStyle.Fill;
			_recentListBox.Name = "Backstage_Online_CmdList_Right";
			_rightPane.Controls.Add(_recentListBox);
			_recentListBox.MouseUp += _recentListBox_MouseUp;

			// At the Limited feature level no checkbox is created, so _cbAlwaysShow stays null and
			// OnBackstageTabActivated skips its height and option handling.
			if (AppConfiguration.FeatureLevel != FeatureLevel.Limited)
			{
				_cbAlwaysShow = new CheckBox();
				_cbAlwaysShow.AutoSize = true;
				_cbAlwaysShow.Text = MainResource.ShowPageOnStartup;
				_cbAlwaysShow.Dock = DockStyle.Bottom;
				// Unchecking writes nothing, so the box is disabled once it is checked. The start
				// page changes only when another page, such as Recent, writes its own ID to the
				// option.
				_cbAlwaysShow.Click += (s, e) =>
				{
					if (_cbAlwaysShow.Checked)
					{
						_cbAlwaysShow.Enabled = false;
						Options.SetValue("RobotStudio","Backstage.StartPage", "BackstageTabOnline");
					}
				};
				_leftPane.Controls.Add(_cbAlwaysShow);
			}

			Name = "Backstage_Online";
		}


		private void _recentListBox_MouseUp(object sender, MouseEventArgs e)
		{
			// Only a right-click over an item tagged with a RecentControllerInfo opens a menu;
			// other rows are ignored.
			if (e.Button == MouseButtons.Right
				&& _recentListBox.TrackedItemTag is RecentControllerInfo)
			{
				var rci = (RecentControllerInfo)_recentListBox.TrackedItemTag;
				var popup = new CommandBarPopup(null);
				// YesLegacy entries get only Remove. Yes gets the plain connect text and every
				// other availability gets the try-connect text, so the menu offers a connection
				// attempt even where the list button is disabled.
				if (rci.Availability != RecentControllerAvailability.YesLegacy)
				{
					var connectCmdText = rci.Availability == RecentControllerAvailability.Yes
						? MainResource.BackstageOnlineConnect
						: MainResource.BackstageOnlineTryConnect;
					var connectCmd = new CommandBarButton(null, connectCmdText) { DefaultEnabled = true };
					connectCmd.ExecuteCommand += (s1, e1) => { ConnectRecentController(rci); };
					popup.Controls.Add(connectCmd);
				}
				popup.Controls.Add(new CommandBarSeparator());
				var removeCmd = new CommandBarButton(null, MainResource.BackstageRemoveItem) { DefaultEnabled = true };
				removeCmd.ExecuteCommand += (s2, e2) => { ControllerManager.RecentControllers.Remove(rci.SystemId); };
				popup.Controls.Add(removeCmd);
			var mousePos = _recentListBox.PointToScreen(e.Location);
				popup.Show(mousePos.X, mousePos.Y);
			}
		}

		protected override void OnBackstageTabActivated()
		{
			base.OnBackstageTabActivated();
			// On the first activation only, this initializes the online manager before
			// RebuildRecent reads ControllerManager.RecentControllers. It subscribes afterwards,
			// so later changes are tracked.
			if (!_initialized)
			{
				RobotStudioInit.InitializeOnlineManager();
				_initialized = true;
				RebuildRecent();
				ControllerManager.RecentControllers.RecentControllersChanged += RecentControllers_ControllersChanged;
			}
			_minHeight = _commandListBox.GetPreferredHeight();
			if (_cbAlwaysShow != null)
			{
				_minHeight += _cbAlwaysShow.Height;
				var cfgval = (string)Options.GetValue("RobotStudio", "Backstage.StartPage");
				var showAtStart = cfgval == "BackstageTabOnline";
				_cbAlwaysShow.Checked = showAtStart;
				_cbAlwaysShow.Enabled = !showAtStart;
			}
			if (_recentListInvalidated)
			{
				RebuildRecent();
			}
		}

		private void RecentControllers_ControllersChanged(object sender, EventArgs e)
		{
			// Rebuilds at once only when the backstage is open with the Online tab active;
			// otherwise it defers the work to the next activation.
			if (UIEnvironment.BackstageVisible
				&& UIEnvironment.ApplicationMenu.ActiveBackstageControl.Id == "BackstageTabOnline")
			{
				RebuildRecent();
			}
			else
			{
				_recentListInvalidated = true;
			}
		}

		private void RebuildRecent()
		{
			_recentListInvalidated = false;
			var connIco = UIEnvironment.CommandBarControls["OnlineConnectController"].LargeImage;
			_recentCmds.Clear();

			_recentCmds.Add(new CommandBarHeader(MainResource.RecentControllers));
			foreach (var rci in ControllerManager.RecentControllers)
			{
				var strName = String.Format(MainResource.ControllerNameFormat, rci.SystemName, rci.ControllerName);
				var strIP = rci.IPAddress.ToString();
				string avail;
				switch (rci.Availability)
				{
					case RecentControllerAvailability.Yes:
						avail = MainResource.ControllerAvailable; break;
					case RecentControllerAvailability.YesLegacy:
						avail = MainResource.Controller; break;
					default:
						avail = MainResource.ControllerAvailabilityNotFound; break;
				}
				if (rci.LowBandwidthConnection)
					strIP += String.Format(" ({0})", MainResource.LowBandwidthConnection);
				var info = String.Format(MainResource.BackstageOnlineCtrlStatus, avail, strIP);
				var btn = new CommandBarButton(null, strName);
				btn.HelpText = info;
				btn.LargeImage = rci.LowBandwidthConnection ? Images.ConnectControllerLowBW : connIco;
				btn.Tag = rci;
				// Only Availability Yes enables the button. YesLegacy rows are labelled
				// MainResource.Controller and the rest get the not-found text, but both stay
				// disabled, leaving the context menu for them.
				btn.DefaultEnabled = rci.Availability == RecentControllerAvailability.Yes;
				btn.ExecuteCommand += (s, e) =>
				{
					ConnectRecentController((s as CommandBarButton).Tag as RecentControllerInfo);
				};
				_recentCmds.Add(btn);
			}
			_recentListBox.NeedRebuild();
		}

		private void ConnectRecentController(RecentControllerInfo rci)
		{
			RobotStudio.API.Internal.UsageLogger.Log("ExecutingCommand", "BackstageRecentController", "Activated");
			UIEnvironment.ActiveRibbonTab = UIEnvironment.RibbonTabs["Controller"];
			UIEnvironment.BackstageVisible = false;
			RobotStudioInit.InitializeOnlineManager();
			RobotStudio.UI.Controller.Commands.ConnectController.TryConnect(rci.SystemId, rci);
			RobotStudio.API.Internal.UsageLogger.Log("ExecutedCommand", "BackstageRecentController");
		}
	}
}
