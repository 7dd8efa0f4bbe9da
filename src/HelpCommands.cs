/*
 * Routes Help menu buttons and the application framework's help requests to HelpServices. Register
 * hooks each command-bar button whose Id starts with "Help" and whose Tag is a string. On
 * execution the Id chooses the action, and any other hooked Id opens the file named in its Tag.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using ValleTia.GUISupport;
using StudioAppFramework = ValleTia.StudioAppFramework.StudioAppFrameworkHost;

namespace RobotStudio
{
	/// <summary>
	/// Handles the Help menu commands
	/// </summary>
	internal class HelpCommands
	{
		/// <summary>
		/// Register commands
		/// </summary>
		internal static void Register()
		{
			// Buttons without a string Tag are not hooked, which the default case below relies on.
			foreach (CommandBarButton b in UIEnvironment.CommandBarControls.OfType<CommandBarButton>().Where(b => b.Tag is string && b.Id.StartsWith("Help")))
			{
				b.UpdateCommandUI += new UpdateCommandUIEventHandler(cmd_UpdateCommandUI);
				b.ExecuteCommand += new ExecuteCommandEventHandler(cmd_ExecuteCommand);
			}

			StudioAppFramework.CanShowHelp += new EventHandler<StudioAppFramework.HelpEventArgs>(StudioAppFrameworkHost_CanShowHelp);
			StudioAppFramework.ShowHelp += new EventHandler<StudioAppFramework.HelpEventArgs>(StudioAppFrameworkHost_ShowHelp);
		}

		static void StudioAppFrameworkHost_CanShowHelp(object sender, StudioAppFramework.HelpEventArgs e)
		{
			e.IdExists = HelpServices.CanShowHelp(e.HelpId);
		}

		static void StudioAppFrameworkHost_ShowHelp(object sender, StudioAppFramework.HelpEventArgs e)
		{
			HelpServices.ShowHelp(e.HelpId);
		}

		static void cmd_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
		{
			// Hooked help buttons are always enabled.
			e.Enabled = true;
		}

		static void cmd_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
		{
			switch (e.Id)
			{
				case "Help":
					UIEnvironment.BackstageVisible = true;
					UIEnvironment.ApplicationMenu.ActiveBackstageControl =
						CommandBarCustomControl.FromID("BackstageTabHelp");
					break;

				case "HelpHelp":
					// Does nothing while a form other than the main window is active.
					if (Form.ActiveForm != null && Form.ActiveForm.Handle != UIEnvironment.MainWindow.Handle)
					{
						return;
					}
					// Tries the window's HelpId, then its Id if that is a string, then its type
					// name; with no active window an empty id is passed.
					string helpId = "";
					var activeWindow = Window.ActiveWindow;
					if (activeWindow != null)
					{
						helpId = activeWindow.HelpId;
						if (string.IsNullOrEmpty(helpId))
						{
							helpId = activeWindow.Id as string;
						}
						if (string.IsNullOrEmpty(helpId))
						{
							helpId = activeWindow.GetType().Name;
						}
					}
					HelpServices.ShowHelp(helpId);
					break;

				case "HelpAPIHelp":
					HelpServices.ShowHelpFile(HelpServices.ApiHelpLocation);
					break;

				default:
				{
					// Hooked buttons always carry a string Tag, used here as the help file path.
					var button = CommandBarButton.FromID(e.Id);

					HelpServices.ShowHelpFile(button.Tag as string);
					break;
				}
			}
		}
	}
}
