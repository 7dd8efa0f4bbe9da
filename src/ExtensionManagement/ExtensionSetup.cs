/*
 * Registers the apps, install and download commands and manages a single package installation
 * window. Initialize must run before the buttons respond, because it attaches the shared execute
 * and update handlers to each id and listens for ribbon tab changes. The window is held in one
 * static field. It is created on demand, either by the apps command or when the AddIns tab becomes
 * active with the startup option on, and the field is cleared on close so the next request builds
 * a fresh window.
 */
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using static DRAVEVIO.Robotics.RobotStudio.Selection;
using DRAVEVIO.Robotics.RobotStudio.UI;
using ValleTia.GUISupport;
using RobotStudio.ExtensionManagement;
using System;
using System.Linq;

namespace RobotStudio.ExtensionManagement
{
	static class ExtensionSetup
	{
		private static PackageInstallationWindow _packageInstallationWindow;

		public static void Initialize()
		{
			RegisterCommand("RobotApps");
			RegisterCommand("PackageInstall");
			RegisterCommand("PackageDownload");

			UIEnvironment.ActiveRibbonTabChanged += UIEnvironment_ActiveRibbonTabChanged;
		}

		private static void UIEnvironment_ActiveRibbonTabChanged(object sender, EventArgs e)
		{
			// The null check stops later tab switches from opening a second window. The option
			// must hold a bool, or the cast throws.
			if (_packageInstallationWindow == null && UIEnvironment.ActiveRibbonTab != null && UIEnvironment.ActiveRibbonTab.Id == "AddIns" && (bool)Options.GetValue("RobotStudio", "ShowRobotAppsOnStartup"))
			{
				CreatePackageInstallationWindow();
			}
		}

		private static void CreatePackageInstallationWindow()
		{
			_packageInstallationWindow = new PackageInstallationWindow();
			UIEnvironment.Windows.Add(_packageInstallationWindow);
			// Closed clears the field, which lets both creation paths build a new window later.
			_packageInstallationWindow.Closed += _packageInstallationWindow_Closed;
		}

		private static void _packageInstallationWindow_Closed(object sender, EventArgs e)
		{
			_packageInstallationWindow.Closed -= _packageInstallationWindow_Closed;
			_packageInstallationWindow = null;
		}

		private static void RegisterCommand(string id)
		{
			// Each call adds the handlers again, so registering one id twice would run them twice.
			CommandBarButton.FromID(id).ExecuteCommand += ExtensionSetup_ExecuteCommand;
			CommandBarButton.FromID(id).UpdateCommandUI += ExtensionSetup_UpdateCommandUI;
		}

		private static void ExtensionSetup_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
		{
			switch (e.Id)
			{
				case "RobotApps":
				case "PackageInstall":
				case "PackageDownload":
					// These commands are enabled unconditionally.
					e.Enabled = true;
					break;
			}
		}

		private static void ExtensionSetup_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
		{
			switch (e.Id)
			{
				case "RobotApps":
					{
						if (_packageInstallationWindow == null)
						{
							CreatePackageInstallationWindow();
						}
						// Activates the window whether it was just created or already open.
						Window.ActiveWindow = _packageInstallationWindow;
						break;
					}
				case "PackageInstall":
					{
						var d = new ShellOpenFileDialog();
						d.AddPlaces(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
						// Filter order: all types, then a combined entry, then packages, then
						// manifests. The combined entry joins the pattern part of each resource.
						// For example, "A|*.a" and "B|*.b" give "*.a;*.b".
						string filter = string.Join("|", Strings.Filter_AllTypes, MainResource.PackageFilesFilter.Split('|')[1] + ";" + MainResource.ManifestFilesFilter.Split('|')[1],
															MainResource.PackageFilesFilter, MainResource.ManifestFilesFilter);
						d.SetFilter(filter);

						if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK)
						{
							// Install receives the chosen file path; a cancelled dialog installs
							// nothing.
							PackageHelper.Install(d.FileName);
						}
						break;
					}
				case "PackageDownload":
					    // Acts only when the global selection holds exactly one VmPackage, whose
					    // download URL opens through the shell.
					    VmPackage package = SelectedObjects.SingleSelectedObject as VmPackage;
						if (package != null)
						{
							System.Diagnostics.Process.Start(package.DownloadUrl);
						}
					break;
			}
		}
	}
}
