/*
 * Hosts a WPF tree of add-ins and installed packages inside a Windows Forms control, and drives
 * the commands shown for the selected node. The constructor connects a WpfTreeView to an
 * AddinBrowserModel, which supplies the nodes and keeps the selection. Every handler below asks
 * that model for the single selected object and acts only when it is an Addin or a
 * DistributionPackage. OnUpdateCommand sets enabled and checked states, and OnExecuteCommand
 * performs the action for the same command ids. Documents_DisplayCommandGroup builds one button
 * per document of a selected package each time that group is displayed.
 */
using DRAVEVIO.Robotics.RobotStudio.UI;
using System;
using System.Windows.Forms;
using RobotStudio.API.Internal.ExtensionManagement;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using ValleTia.GUISupport;

namespace RobotStudio.ExtensionManagement
{
    public class AddinBrowser : System.Windows.Forms.Integration.ElementHost, IDelayLoadedWindowControl
    {
        private WpfTreeView _treeView;
        /// <summary>
        /// This is the only source of the current selection for every handler in this class.
        /// </summary>
        private AddinBrowserModel _model;

        static AddinBrowser()
        {
        }

        public AddinBrowser()
        {
            _treeView = new WpfTreeView();
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Child = _treeView;
            _model = new AddinBrowserModel();
            // The view works through the model's overrides, so selection made in the tree lands in
            // _model's selection set, which the command handlers read.
            _treeView.TreeModel = _model;

            // At the Developer feature level, pending Windows messages are pumped and then the
            // station manager is initialized; at any other level only the online manager is
            // initialized.
            if (AppConfiguration.FeatureLevel == FeatureLevel.Developer)
            {
                Application.DoEvents();
                RobotStudioInit.InitializeStationManager();

            }
            else
            {
                RobotStudioInit.InitializeOnlineManager();
            }

            this.Name = "AddinBrowser";

			// Because it subscribes here, each display of the group rebuilds its document buttons
			// from whatever is selected at that moment.
			CommandBarButtonGroup cbg = CommandBarButtonGroup.FromID("PackageDocumentsGroup");
			cbg.DisplayCommandGroup += new DisplayCommandGroupEventHandler(Documents_DisplayCommandGroup);
		}

		/// <summary>
		/// Returns without adding buttons when nothing is selected, several objects are selected,
		/// or the selection is not a package. An id joins package id, version and a running index.
		/// For example, package "X" version "1.0" gives "X1.0__0" and "X1.0__1" for its first two
		/// documents, so ids stay distinct within one package.
		/// </summary>
		private void Documents_DisplayCommandGroup(object sender, DisplayCommandGroupEventArgs e)
		{
			var distributionPackage = _model.GetSingleSelectedObject() as DistributionPackage;
			if (distributionPackage == null)
				return;

			int docIndex = 0;
			foreach (var docElement in distributionPackage.Documents)
			{
				string id = distributionPackage.PackageId + distributionPackage.Version + "__" + docIndex++;
				CommandBarButton button = new CommandBarButton(id, docElement.Title);
				button.Tag = docElement.Path;
				button.HelpText = docElement.Description;
				button.Image = Images.Help32;
				button.DefaultEnabled = true;
				// foreach gives each iteration its own docElement, so each button's lambda opens
				// the path of its own document.
				button.ExecuteCommand += (s, ee) =>
				{
					HelpServices.ShowHelpFile(docElement.Path);
				};
				e.AddItem(button);
			}
		}
		#region IDelayLoadedWindowControl Members

		/// <summary>
		/// Both OnUpdateCommand and OnExecuteCommand switch over these same strings, so a new
		/// command needs matching entries there. PackageDocumentsGroup is filled by
		/// Documents_DisplayCommandGroup instead of by the switches.
		/// </summary>
		public string[] GetSubscribedCommands()
        {
            return new string[] {
				"PowerPacLoadOnStartup",
                "PowerPacLoad",
                "PackageUninstall",
				"PackageOpenFolder",
                "PowerPacActivateOnStartup",
                "LocateAddin",
				"PackageViewDocumentation",
				"PackageViewInformation",
				"PackageViewReleaseNotes",
				"PackageDocumentsGroup"
            };
        }

        /// <summary>
        /// An Addin selection is checked before a package selection, and ids that the active switch
        /// does not match leave e unchanged. All three load and startup commands need the Developer
        /// level. LoadOnStartup applies only to enabled add-ins that are not PowerPac,
        /// ActivateOnStartup only to PowerPac add-ins, and both show AutoLoad as their checked
        /// state.
        /// </summary>
        public void OnUpdateCommand(UpdateCommandUIEventArgs e)
        {
            Addin selAddin = _model.GetSingleSelectedObject() as Addin;
            DistributionPackage selPackage = _model.GetSingleSelectedObject() as DistributionPackage;

            if (selAddin != null)
            {
                switch (e.Id)
                {
                    case "PowerPacLoadOnStartup":
                        e.Enabled = selAddin.AddInType != AddInType.PowerPac && selAddin.Enabled && AppConfiguration.FeatureLevel == FeatureLevel.Developer;
                        e.Checked = selAddin.AutoLoad;
                        break;
                    case "PowerPacActivateOnStartup":
                        e.Enabled = selAddin.AddInType == AddInType.PowerPac && AppConfiguration.FeatureLevel == FeatureLevel.Developer;
                        e.Checked = selAddin.AutoLoad;
                        break;
                    case "PowerPacLoad":
                        e.Enabled = !selAddin.Loaded && selAddin.Enabled && AppConfiguration.FeatureLevel == FeatureLevel.Developer;
                        break;
                    case "LocateAddin":
                        // Enabled only when the assembly file exists, because OnExecuteCommand
                        // opens its directory.
                        e.Enabled = System.IO.File.Exists(selAddin.AssemblyPath);
                        break;
                }
            }
			else if (selPackage != null)
			{
				switch (e.Id)
				{
					// A package marked deleted disables every package command; the document
					// commands also need their document to be set.
					case "PackageUninstall":
						e.Enabled = !selPackage.IsDeleted;
						break;
					case "PackageOpenFolder":
						e.Enabled = !selPackage.IsDeleted;
						break;
					case "PackageViewDocumentation":
						e.Enabled = !selPackage.IsDeleted && selPackage.Manual != null;
						break;
					case "PackageViewInformation":
						e.Enabled = !selPackage.IsDeleted && selPackage.Information != null;
						break;
					case "PackageViewReleaseNotes":
						e.Enabled = !selPackage.IsDeleted && selPackage.ReleaseNotes != null;
						break;
				}
			}
		}

        /// <summary>
        /// Uses the same selection lookup and ids as OnUpdateCommand, whose enabled checks guard
        /// these actions. For example, PackageViewDocumentation is enabled only when Manual is not
        /// null.
        /// </summary>
        public void OnExecuteCommand(ExecuteCommandEventArgs e)
        {
            Addin selAddin = _model.GetSingleSelectedObject() as Addin;
			DistributionPackage selPackage = _model.GetSingleSelectedObject() as DistributionPackage;

			if (selAddin != null)
            {
                switch (e.Id)
                {
                    case "PowerPacLoadOnStartup":
                    case "PowerPacActivateOnStartup":
                        // Both startup commands share this single AutoLoad toggle.
                        selAddin.AutoLoad = !selAddin.AutoLoad;
                        break;
                    case "PowerPacLoad":
                        selAddin.TryLoad();
                        break;
                    case "LocateAddin":
                        // Opens the folder that holds the add-in assembly through the shell.
                        System.Diagnostics.Process.Start(System.IO.Path.GetDirectoryName(selAddin.AssemblyPath));
                        break;
                }
            }
            else if (selPackage != null)
            {
                switch (e.Id)
                {
                    case "PackageUninstall":
                        PackageHelper.Uninstall(selPackage);
                        break;
					case "PackageOpenFolder":
						System.Diagnostics.Process.Start(selPackage.Directory);
						break;
					case "PackageViewDocumentation":
						System.Diagnostics.Process.Start(selPackage.Manual.Path);
						break;
					case "PackageViewReleaseNotes":
						System.Diagnostics.Process.Start(selPackage.ReleaseNotes.Path);
						break;
					case "PackageViewInformation":
						// Information is handed to Process.Start directly, whereas Manual and
						// ReleaseNotes supply their Path.
						System.Diagnostics.Process.Start(selPackage.Information);
						break;
                }
            }
        }

        #endregion
    }
}
