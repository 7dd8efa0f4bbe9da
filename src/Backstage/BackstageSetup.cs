/*
 * Wires up the backstage at startup: attaches page controls to their tab IDs, fills the
 * application menu in the order listed, and picks the initial tab. At the Limited feature level
 * the menu is shorter and Online is made active; otherwise the "Backstage.StartPage" option
 * chooses the tab. UpdateInfoTab drives the Info tab on every active project or window change.
 * Whenever the backstage opens, Info is preferred if it is enabled.
 */
using System;
using System.Windows.Forms;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using ValleTia.GUISupport;

namespace RobotStudio.Backstage
{
	internal static class BackstageSetup
	{
		/// <summary>
		/// The Info-tab controls are created on first need and then reused, swapped into the tab as
		/// the active window changes.
		/// </summary>
		static BackstageProjectInfo _projectInfoCtl;
		static BackstageTextDocInfo _textDocInfoCtl;



		public static void Initialize()
		{
			var limitedMenu = AppConfiguration.FeatureLevel == FeatureLevel.Limited;
			var appMenu = UIEnvironment.ApplicationMenu;
			// At the limited level the Recent and New pages get no control; they are not in the
			// limited menu, while Print is.
			if (!limitedMenu) CommandBarCustomControl.FromID("BackstageTabRecent").Control = new BackstageRecent();
			if (!limitedMenu) CommandBarCustomControl.FromID("BackstageTabNew").Control = new BackstageNew();
			CommandBarCustomControl.FromID("BackstageTabPrint").Control = new BackstagePrint();
			CommandBarCustomControl.FromID("BackstageTabShare").Control = new BackstageShare();
			CommandBarCustomControl.FromID("BackstageTabOnline").Control = new BackstageOnline();
			CommandBarCustomControl.FromID("BackstageTabHelp").Control = new BackstageHelp();
			// Info starts disabled; UpdateInfoTab enables it once a project or a text-editor
			// window is active.
			CommandBarCustomControl.FromID("BackstageTabInfo").Enabled = false;
			Project.ActiveProjectChanged += (s, e) => { UpdateInfoTab(); };
			Window.ActiveWindowChanged += (s, e) => { UpdateInfoTab(); };
			UIEnvironment.BackstageVisibleChanged += new EventHandler(UIEnvironment_BackstageVisibleChanged);

			// Specify controls.
			if (limitedMenu)
			{
				appMenu.Controls.Add("FileSave");
				appMenu.Controls.Add("FileSaveAs");
				appMenu.Controls.Add("FileOpen");
				appMenu.Controls.Add("FileClose");
				appMenu.Controls.Add("BackstageTabInfo");
				appMenu.Controls.Add("BackstageTabPrint");
				appMenu.Controls.Add("BackstageTabOnline");
				appMenu.Controls.Add("BackstageTabHelp");
				appMenu.Controls.Add("Options");
				appMenu.Controls.Add("FileExit");
				UIEnvironment.ApplicationMenu.ActiveBackstageControl = CommandBarCustomControl.FromID("BackstageTabOnline");
			}
			else
			{
				appMenu.Controls.Add("FileSave");
				appMenu.Controls.Add("FileSaveAs");
				appMenu.Controls.Add("FileOpen");
				appMenu.Controls.Add("FileClose");
				appMenu.Controls.Add("BackstageTabInfo");
				appMenu.Controls.Add("BackstageTabRecent");
				appMenu.Controls.Add("BackstageTabNew");
				appMenu.Controls.Add("BackstageTabPrint");
				appMenu.Controls.Add("BackstageTabShare");
				appMenu.Controls.Add("BackstageTabOnline");
				appMenu.Controls.Add("BackstageTabHelp");
				appMenu.Controls.Add("Options");
				appMenu.Controls.Add("FileExit");
				SetDefaultBackstageTab();
			}      
        }

		private static void SetDefaultBackstageTab()
		{
			// The option value is passed as-is to FromID; the Recent and Online pages store their
			// own tab IDs there.
			UIEnvironment.ApplicationMenu.ActiveBackstageControl = CommandBarCustomControl.FromID((string)Options.GetValue("RobotStudio", "Backstage.StartPage"));
		}

		static void UIEnvironment_BackstageVisibleChanged(object sender, EventArgs e)
		{
			// Whenever we open the backstage, select info (if available)
			if (UIEnvironment.BackstageVisible)
			{
				var infoTab = CommandBarCustomControl.FromID("BackstageTabInfo");
				if (infoTab.Enabled)
				{
					UIEnvironment.ApplicationMenu.ActiveBackstageControl = infoTab;
				}
				else
				{
					SetDefaultBackstageTab();
				}
			}
		}

		static void UpdateInfoTab()
		{
			var infoTab = CommandBarCustomControl.FromID("BackstageTabInfo");
			// The match is on the runtime type name, so a text-editor window takes precedence over
			// an open project.
			if (Window.ActiveWindow != null && Window.ActiveWindow.GetType().Name == "FileTextEditorWindow")
			{
				if (_textDocInfoCtl == null) _textDocInfoCtl = new BackstageTextDocInfo();
				infoTab.Control = _textDocInfoCtl;
				infoTab.Enabled= true;
				// The text-document view is refreshed immediately only when the backstage is
				// already showing.
				if (UIEnvironment.BackstageVisible)
				{
					_textDocInfoCtl.UpdateContent();
				}
			}
			else
			{
				if (Project.ActiveProject != null)
				{
					if (_projectInfoCtl == null) _projectInfoCtl = new BackstageProjectInfo();
					infoTab.Control = _projectInfoCtl;
					infoTab.Enabled = true;
				}
				else
				{
					// Auto-close info-tab if currently visible.
					if (UIEnvironment.ApplicationMenu.ActiveBackstageControl == infoTab) SetDefaultBackstageTab();
					// Leaving the tab happens before it is disabled and its control detached, so
					// the backstage does not stay on a tab with no control.
					infoTab.Enabled = false;
					infoTab.Control = null;
				}

			}
		}
	}
}
