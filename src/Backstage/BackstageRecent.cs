/*
 * Fills the Recent page with a header and one button per path in the "Project" MRU list, then
 * checks in the background which files still exist and disables the buttons for missing ones.
 * Tracking an entry loads its DocumentInfo, cached per path, into the right-hand
 * ProjectInfoControl. That control is hidden when the tracked item is not an existing file.
 * Executing a button, or Open in the right-click menu, switches to the Home ribbon tab and loads
 * .rsstn and .rssln files through RecentStationsCommandHandler. Remove drops the path from the MRU
 * list and runs Build again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Diagnostics;
using ValleTia.GUISupport;
using ValleTia.FileCommands;
using System.Threading.Tasks;
using RobotStudio.Services.RobApi.Packages;

namespace RobotStudio.Backstage
{
	internal class BackstageRecent : BackstageBase
	{
		/// <summary>
		/// Caches DocumentInfo by file path and is filled by _recentListBox_TrackedItemChanged.
		/// _oldestCacheEntry holds the time the first entry went into an empty cache; any tracked
		/// file written later than that clears the whole cache.
		/// </summary>
		private Dictionary<string, DocumentInfo> _cachedDocInfo = new Dictionary<string, DocumentInfo>();
		private DateTime _oldestCacheEntry = DateTime.Now;

		private BackstageCommandList _recentListBox;
		private ProjectInfoControl _projInfoCtrl;
		private Image _recentStationImg;
		private CheckBox _cbAlwaysShow;

		public BackstageRecent()
		{
			_leftPaneMinWidth = API.Internal.DpiSupport.Adjust(240);

			_projInfoCtrl = new ProjectInfoControl(true);
			_projInfoCtrl.Dock = DockStyle.Fill;
			_rightPane.Controls.Add(_projInfoCtrl);

			_recentStationImg = Images.Station_Large;

			_recentListBox = new BackstageCommandList(Enumerable.Empty<CommandBarControl>(), false);
			_recentListBox.IgnoreMnemonics = true;
			_recentListBox.ItemPadding = 2;
			_recentListBox.SingleLineText = true;
			_recentListBox.CommandListStyle = BackstageCommandListStyle.Separator;
			_recentListBox.Dock = DockStyle.Fill;
			_recentListBox.CommandListStyle = BackstageCommandListStyle.ArrowTracked;
			_recentListBox.TrackedItemChanged += new EventHandler(_recentListBox_TrackedItemChanged);
			_recentListBox.Name = "Backstage_Recent_CmdList";
			_leftPane.Controls.Add(_recentListBox);

			_cbAlwaysShow = new CheckBox();
			_cbAlwaysShow.AutoSize = true;
			_cbAlwaysShow.Text = MainResource.ShowPageOnStartup;
			_cbAlwaysShow.Dock = DockStyle.Bottom;
			_cbAlwaysShow.Click += (s, e) =>
			{
				if (_cbAlwaysShow.Checked)
				{
					_cbAlwaysShow.Enabled = false;
					Options.SetValue("RobotStudio", "Backstage.StartPage", "BackstageTabRecent");
				}
			};
			_leftPane.Controls.Add(_cbAlwaysShow);

			_recentListBox.MouseUp += _recentListBox_MouseUp;

			_projInfoCtrl.Visible = false;

			Name = "Backstage_Recent";
		}

		protected override void OnBackstageTabActivated()
		{
			base.OnBackstageTabActivated();
			// Build runs on every activation, so MRU changes show up each time the page opens.
			// Being async void, it returns at its first await, so the checkbox below is set before
			// the existence check finishes.
			Build();
			var cfgval = (string)Options.GetValue("RobotStudio", "Backstage.StartPage");
			var showAtStart = cfgval == "BackstageTabRecent";
			_cbAlwaysShow.Checked = showAtStart;
			_cbAlwaysShow.Enabled = !showAtStart;
		}

		async private void Build()
		{
            try
            {
                var cmds = new List<CommandBarControl>();

                cmds.Add(new CommandBarHeader(MainResource.RecentStations));
                foreach (var fileName in AppConfiguration.GetMRUList("Project"))
                {
                    string caption;
                    string text;
                    // GetFileName and GetDirectoryName can throw PathTooLongException, and such
                    // entries are skipped. CheckRecentFilesExistence still tests them and simply
                    // finds no matching button.
                    try
                    {
                        caption = Path.GetFileName(fileName);
                        text = Path.GetDirectoryName(fileName);
                    }
                    catch (PathTooLongException)
                    {
                        continue; // Don't add to list.
                    }
                    Image icon = null;
                    var ext = Path.GetExtension(fileName).ToLowerInvariant();
                    switch (ext)
                    {
                        case ".rsstn":
                            icon = _recentStationImg; break;
                    }
                    var btn = new CommandBarButton(null, caption);
                    btn.HelpText = text;
                    btn.LargeImage = icon;
                    btn.Tag = fileName;
                    btn.DefaultEnabled = true;
                    btn.ExecuteCommand += new ExecuteCommandEventHandler(btn_ExecuteCommand);
                    cmds.Add(btn);
                }
                // The buttons are shown before the existence check so the list appears at once;
                // buttons for missing files are disabled afterwards.
                _recentListBox.CommandBarControls = cmds;
                await CheckRecentFilesExistence(cmds);
            }
            catch (Exception exc)
            {
                DRAVEVIO.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(exc);
            }
        }

        async private Task CheckRecentFilesExistence(List<CommandBarControl> ctls)
        {
            var pathExistMap = new Dictionary<string, bool>();
            // File.Exists runs inside Task.Run so slow paths do not hold up the caller. The code
            // after the await then disables buttons and calls NeedRebuild, and only when some path
            // was missing.
            await Task.Run(() =>
            {
                foreach(string p in AppConfiguration.GetMRUList("Project"))
                {
                    bool exists = File.Exists(p);
                    pathExistMap.Add(p, exists);
                }
            });
            var notFoundPaths = pathExistMap.Where(kv => !kv.Value).Select(kv => kv.Key).ToArray();
            if (notFoundPaths.Any())
            {
                foreach (var stn in notFoundPaths)
                {
                    // Buttons are matched by their Tag, which holds the full path; a path with no
                    // button yields null and is skipped.
                    var ctl = ctls.FirstOrDefault(c => c.Tag as string == stn) as CommandBarButton;
                    if (ctl != null)
                    {
                        ctl.DefaultEnabled = false;
                    }
                }
                _recentListBox.NeedRebuild();
            }
        }

		private void btn_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
		{
			RobotStudio.API.Internal.UsageLogger.Log("ExecutingCommand", "BackstageRecentStation", "Activated");
			var btn = (CommandBarButton)sender;
			UIEnvironment.ActiveRibbonTab = UIEnvironment.RibbonTabs["Home"];
			var fileName = (string)btn.Tag;
			var ext = Path.GetExtension(fileName).ToLowerInvariant();
			if (ext == ".rsstn" || ext == ".rssln")
			{
				LoadStationOrSolution(fileName);
			}
			RobotStudio.API.Internal.UsageLogger.Log("ExecutedCommand", "BackstageRecentStation");
		}

		private void LoadStationOrSolution(string fileName)
		{
			RobotStudioInit.InitializeStationManager();
			RecentStationsCommandHandler.LoadRecentStationOrSolution(fileName);
		}

		async void _recentListBox_TrackedItemChanged(object sender, EventArgs e)
		{
			try
			{
				string fileName = (string)_recentListBox.TrackedItemTag;
				if (fileName != null && File.Exists(fileName))
				{
					var fi = new FileInfo(fileName);
					var fileWriteTime = fi.LastWriteTime;
					// Example: if the cache got its first entry at time T and the tracked file was
					// saved after T, the whole cache is cleared, not just that file, and the next
					// insert restarts T.
					if (fileWriteTime > _oldestCacheEntry) _cachedDocInfo.Clear();  // Someone updated the file in the meantime
					DocumentInfo di = null;
					if (!_cachedDocInfo.TryGetValue(fileName, out di))
					{
						// Clears the pane while the load is awaited, so details of the previously
						// tracked file are not left showing.
						_projInfoCtrl.Clear();
						di = await DRAVEVIO.Robotics.RobotStudio.DocumentInfo.FromFileAsync(fileName);
						if (di != null)
						{
							if (!_cachedDocInfo.Any()) _oldestCacheEntry = DateTime.Now;
							_cachedDocInfo[fileName] = di;
							// The result is cached even when the user has moved to another entry
							// meanwhile; only the display is skipped.
							if (fileName != (string)_recentListBox.TrackedItemTag) return;   // User tracked another file in the meantime
						}
						else
						{
							// A null result leaves the pane cleared without changing its
							// visibility.
							return;
						}
					}
					// The await can finish after the page is torn down, so a disposed control is
					// not touched.
					if (_projInfoCtrl.IsDisposed) return;
					_projInfoCtrl.Update(di, fi);
					_projInfoCtrl.Visible = true;
				}
				else
				{
					_projInfoCtrl.Clear();
					_projInfoCtrl.Visible = false;
				}
			}
			catch (Exception exc)
			{
				ApplicationLogger.LogException(exc);
			}
		}

		private void _recentListBox_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right
				&& _recentListBox.TrackedItemTag is string)
			{
				string fileName = (string)_recentListBox.TrackedItemTag;
				var popup = new CommandBarPopup(null);

				// Open is disabled when the file is missing at the moment of the right-click. It
				// reuses btn_ExecuteCommand, which reads the path from Tag.
				var openBtn = new CommandBarButton(null, MainResource.BackstageOpenItem) { DefaultEnabled = System.IO.File.Exists(fileName) };
				openBtn.Tag = fileName;
				openBtn.ExecuteCommand += new ExecuteCommandEventHandler(btn_ExecuteCommand);
				popup.Controls.Add(openBtn);

				popup.Controls.Add(new CommandBarSeparator());

				var removeBtn = new CommandBarButton(null, MainResource.BackstageRemoveItem) { DefaultEnabled = true };
				removeBtn.ExecuteCommand += (s1, e1) => { FileCommandServices.RemoveRecentStation(fileName); Build();  };
				popup.Controls.Add(removeBtn);

				var mousePos = _recentListBox.PointToScreen(e.Location);
				popup.Show(mousePos.X, mousePos.Y);
			}
		}
	}
}
