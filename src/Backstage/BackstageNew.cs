/*
 * Builds the backstage tab for creating new items: a command list on the left, and on the right a
 * panel that matches the selected entry. That panel is a dialog page with an apply button, a list
 * of file templates, or the apply button alone. Choosing an entry in the left list rebuilds the
 * right pane. The three station pages are created on first selection and then reused. Applying
 * runs through TryApply, which is reached from the apply button, from a page's Activated event, or
 * from the three station commands' ExecuteCommand handlers. TryApply starts the station or online
 * manager before applying, and it logs any exception instead of letting it escape. Template
 * buttons open a text file from their template through the online manager.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using ValleTia.EnvironmentAPI;
using ValleTia.FileCommands;
using ValleTia.GUISupport;
using ValleTia.OnlineManagement;
using RobotStudio.API.Internal;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using System.Threading.Tasks;
using DRAVEVIO.Robotics.RobotStudio.Diagnostics;
using API_Environment = ValleTia.EnvironmentAPI.Environment;

namespace RobotStudio.Backstage
{
    class BackstageNew : BackstageBase
    {
        private BackstageCommandList _commandListBox;
        private BackstageCommandList _rightPaneCommandListBox;
        /// <summary>
        /// The three page fields start null and are filled on first selection. TryApply compares
        /// the current page against them by reference to choose which manager to start.
        /// </summary>
        private IDialogPageAsync _solutionWithStationAndCtrl;
        private IDialogPage _solutionWithStation;
        private IDialogPage _emptyStation;
        /// <summary>
        /// Holds the page currently shown in the right pane, or null when the selected entry has no
        /// page. Its Activated and CanApplyChanged handlers are attached only while it is the
        /// selected page.
        /// </summary>
        private IDialogPageBase _selectedItemControl;
        private BackstageButton _selectedItemApplyButton;
        private CheckBox _cbAlwaysShow;
        private BackstageHeader _selectedItemHeader;

        public BackstageNew()
        {
            this.SetStyle(ControlStyles.UserMouse, true);

            // The left list is filled from the "BackstageNewItem" popup's controls. Each item's
            // SelectedItemTag is later read as a command ID string.
            _commandListBox = new BackstageCommandList(CommandBarPopup.FromID("BackstageNewItem").Controls, false);
            _commandListBox.CommandListStyle = BackstageCommandListStyle.ArrowSelected;
            _commandListBox.Dock = DockStyle.Fill;
            _commandListBox.Name = "Backstage_New_CmdList_Left";

            _leftPane.Controls.Add(_commandListBox);

            _leftPaneMinWidth = DpiSupport.Adjust(250);
            _rightPaneMaxWidth = DpiSupport.Adjust(600);
            _rightPaneMinWidth = DpiSupport.Adjust(250);

            // Only the three station commands get OnExecuteCommand. Running one of them applies
            // whatever page is currently selected, and does nothing if there is no page or it
            // cannot apply.
            CommandBarButton.FromID("FileNewSolutionWithStation").DefaultEnabled = true;
            CommandBarButton.FromID("FileNewSolutionWithStationAndCtrl").DefaultEnabled = true;
            CommandBarButton.FromID("FileNewEmptyStation").DefaultEnabled = true;
            CommandBarButton.FromID("FileNewRapidModule").DefaultEnabled = true;
            CommandBarButton.FromID("FileNewConfigurationFile").DefaultEnabled = true;

            CommandBarButton.FromID("FileNewSolutionWithStation").ExecuteCommand += OnExecuteCommand;
            CommandBarButton.FromID("FileNewSolutionWithStationAndCtrl").ExecuteCommand += OnExecuteCommand;
            CommandBarButton.FromID("FileNewEmptyStation").ExecuteCommand += OnExecuteCommand;

            _selectedItemApplyButton = new BackstageButton() { Text = MainResource.Create, Image = Images.NewDocument, Dock = DockStyle.Top };
            // Caps the button at its initial size, so docking it to the top or bottom does not
            // stretch it across the pane.
            _selectedItemApplyButton.MaximumSize = _selectedItemApplyButton.Size;
            _rightPane.Controls.Add(_selectedItemApplyButton);

            // Starts empty and hidden. BuildFileTemplateMenu fills it only for the RAPID module
            // and configuration file entries.
            _rightPaneCommandListBox = new BackstageCommandList(Enumerable.Empty<CommandBarControl>(), true);
            _rightPaneCommandListBox.ItemPadding = 2;
            _rightPaneCommandListBox.Dock = DockStyle.Fill;
            _rightPaneCommandListBox.CommandListStyle = BackstageCommandListStyle.Default;
            _rightPaneCommandListBox.Visible = false;
            _rightPaneCommandListBox.Name = "Backstage_Help_CmdList_Right";

            _rightPane.Controls.Add(_rightPaneCommandListBox);

            // Starts with the empty-station caption. Each selection change replaces it with the
            // caption of the selected command.
            _selectedItemHeader = new BackstageHeader(UIEnvironment.CommandBarControls["FileNewEmptyStation"].Caption, 10, true) { Dock = DockStyle.Top };
            _rightPane.Controls.Add(_selectedItemHeader);

            _commandListBox.SelectedItemChanged += _commandListBox_SelectedItemChanged;
            _selectedItemApplyButton.Click += _selectedItemApplyButton_Click;
            // The template list comes first in tab order, then the page (which gets TabIndex 1
            // when added), then the apply button.
            _rightPaneCommandListBox.TabIndex = 0;
            _selectedItemApplyButton.TabIndex = 2;

            // The check box controlling the behavior is placed here.
            _cbAlwaysShow = new CheckBox()
            {
                AutoSize = true,
                Text = MainResource.ShowPageOnStartup,
                Dock = DockStyle.Bottom
            };
            // Acts only when the box becomes checked. It stores this tab as the startup page and
            // disables the box, so it cannot be unchecked here. OnBackstageTabActivated re-reads
            // both settings from the option.
            _cbAlwaysShow.Click += (s, e) =>
            {
                if (_cbAlwaysShow.Checked)
                {
                    _cbAlwaysShow.Enabled = false;
                    Options.SetValue("RobotStudio", "Backstage.StartPage", "BackstageTabNew");
                }
            };
            _leftPane.Controls.Add(_cbAlwaysShow);

            Name = "Backstage_New";
        }

        protected override void OnBackstageTabActivated()
        {
            base.OnBackstageTabActivated();

            // Leaves room for every left-list item plus the check box.
            _minHeight = _commandListBox.GetPreferredHeight() + _cbAlwaysShow.Height;

            // Compared against the same string the check box handler writes. Any other stored
            // value leaves the box unchecked and enabled.
            bool alwaysDispPage = (string)Options.GetValue("RobotStudio", "Backstage.StartPage") == "BackstageTabNew";
            _cbAlwaysShow.Checked = alwaysDispPage;
            _cbAlwaysShow.Enabled = !alwaysDispPage;
        }

        /// <summary>
        /// With a page selected, the button applies that page. Otherwise the selected item's tag is
        /// used as a command ID and that command is raised asynchronously.
        /// </summary>
        async void _selectedItemApplyButton_Click(object sender, EventArgs e)
        {
            if (_selectedItemControl != null)
            {
                await TryApply();
            }
            else
            {
                CommandBarButton button = CommandBarButton.FromID((string)_commandListBox.SelectedItemTag);
                await EventDispatcher.RaiseExecuteCommandAsync(button);
            }
        }

        private void _commandListBox_SelectedItemChanged(object sender, EventArgs e)
        {
            // Detaches the previous page before replacing it, so a hidden page can no longer
            // trigger TryApply or toggle the button. The page object stays in its field for reuse.
            if (_selectedItemControl != null)
            {
                _selectedItemControl.Activated -= SelectedItemControl_Activated;
                _selectedItemControl.CanApplyChanged -= SelectedItemControl_CanApplyChanged;
                _rightPane.Controls.Remove((Control)_selectedItemControl);
            }

            _selectedItemControl = null;

            string selItemId = _commandListBox.SelectedItemTag as string;
            // With no string tag, the page is already removed, but the header and the button
            // visibility keep their previous state.
            if (selItemId == null)
            {
                return;
            }

            _selectedItemHeader.Text = UIEnvironment.CommandBarControls[selItemId].Caption;
            _selectedItemHeader.Invalidate();

            // For example, "FileNewRapidModule" lists the templates of the .mod and .sys file
            // types, shows them with that command's image, and hides the apply button.
            if (selItemId == "FileNewRapidModule")
            {
                BuildFileTemplateMenu(new string[] { ".mod", ".sys" }, selItemId);
                _rightPaneCommandListBox.Visible = true;
                _selectedItemApplyButton.Visible = false;
            }
            else if (selItemId == "FileNewConfigurationFile")
            {
                BuildFileTemplateMenu(new string[] { ".cfg" }, selItemId);
                _rightPaneCommandListBox.Visible = true;
                _selectedItemApplyButton.Visible = false;
            }
            else
            {
                _rightPaneCommandListBox.Visible = false;
                _selectedItemApplyButton.Visible = true;
            }

            // Only these three IDs map to pages. Every other ID leaves _selectedItemControl null.
            if (selItemId == "FileNewSolutionWithStation")
            {
                if (_solutionWithStation == null)
                {
                    _solutionWithStation = new SolutionWithStationPage();
                }
                _selectedItemControl = _solutionWithStation;
            }
            else if (selItemId == "FileNewSolutionWithStationAndCtrl")
            {
                if (_solutionWithStationAndCtrl == null)
                {
                    _solutionWithStationAndCtrl = new SolutionWithTemplatePage();
                }
                _selectedItemControl = _solutionWithStationAndCtrl;
            }
            else if (selItemId == "FileNewEmptyStation")
            {
                if (_emptyStation == null)
                {
                    _emptyStation = new EmptyStationPage();
                }
                _selectedItemControl = _emptyStation;
            }

            // BringToFront gives the page the lowest z-order index. WinForms therefore docks it
            // last, so its Fill takes the space left by the header and the bottom-docked button.
            if (_selectedItemControl != null)
            {
                ((Control)_selectedItemControl).Dock = DockStyle.Fill;

                _selectedItemControl.Activated += SelectedItemControl_Activated;
                _selectedItemControl.CanApplyChanged += SelectedItemControl_CanApplyChanged;

                // The button's enabled state follows the page's CanApply from here on, through
                // SelectedItemControl_CanApplyChanged.
                _selectedItemApplyButton.Enabled = _selectedItemControl.CanApply;
                _selectedItemApplyButton.Dock = DockStyle.Bottom;
                _rightPane.Controls.Add((Control)_selectedItemControl);
                ((Control)_selectedItemControl).BringToFront();
                ((Control)_selectedItemControl).TabIndex = 1;
            }
            else
            {
                // Without a page, the button only raises the selected command, so it is always
                // enabled and sits at the top under the header.
                _selectedItemApplyButton.Enabled = true;
                _selectedItemApplyButton.Dock = DockStyle.Top;
            }
        }

        /// <summary>
        /// Creates one button per template of each extension's file type, in extension order and
        /// then template order, and replaces the right list's controls with them. imageId is a
        /// command ID whose large image every button reuses.
        /// </summary>
        private void BuildFileTemplateMenu(IEnumerable<string> fileExtensions, string imageId)
        {
            var ctrls = new List<CommandBarControl>();

            var fileTypes = fileExtensions.Select(t => FileTemplateManager.GetFileType(t, null, null));

            foreach (var fileType in fileTypes)
            {
                foreach (var template in fileType.Templates)
                {
                    var button = new CommandBarButton(null);
                    button.DefaultEnabled = true;
                    button.Caption = template.Name;

                    // Example: start 6.8 with no end gives the version label plus "6.08 - ". An
                    // end of 6.10 gives "6.08 - 6.10", and an end equal to the start gives "6.08"
                    // alone. A non-empty template help text is then appended after ". ".
                    if (template.StartVersion != null)
                    {
                        string helpText = MainResource.Version + " " + string.Format("{0}.{1:00}", template.StartVersion.Major, template.StartVersion.Minor);
                        if (template.EndVersion == null)
                        {
                            helpText += " - ";
                        }
                        else if (template.EndVersion.Major != template.StartVersion.Major || template.EndVersion.Minor != template.StartVersion.Minor)
                        {
                            helpText += " - " + string.Format("{0}.{1:00}", template.EndVersion.Major, template.EndVersion.Minor);
                        }
                        if (!string.IsNullOrEmpty(template.HelpText))
                        {
                            helpText += ". " + template.HelpText;
                        }
                        button.HelpText = helpText;
                    }
                    else
                    {
                        button.HelpText = template.HelpText;
                    }
                    button.LargeImage = UIEnvironment.CommandBarControls[imageId].LargeImage;

                    // The tag carries the template so NewTextFile_ExecuteCommand can get it back
                    // from the sender.
                    button.Tag = template;

                    button.ExecuteCommand += NewTextFile_ExecuteCommand;

                    ctrls.Add(button);
                }
            }

            _rightPaneCommandListBox.CommandBarControls = ctrls;
        }

        private void NewTextFile_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            var ccb = (CommandBarButton)sender;

            // The online manager is initialized before the template is opened through it.
            RobotStudioInit.InitializeOnlineManager();

            var template = ((FileTemplate)ccb.Tag);
            OnlineManager.OpenTextFileFromTemplate(template);
        }

        void SelectedItemControl_CanApplyChanged(object sender, EventArgs e)
        {
            // Reads the currently selected page rather than the sender. This works because the
            // handler is detached whenever the selection changes.
            _selectedItemApplyButton.Enabled = _selectedItemControl.CanApply;
        }

        async void SelectedItemControl_Activated(object sender, EventArgs e)
        {
            await TryApply();
        }

        /// <summary>
        /// Does nothing when there is no page or the page cannot apply. The three station pages
        /// start the station manager, and any other page starts the online manager.
        /// </summary>
        private async Task TryApply()
        {
            if (_selectedItemControl != null && _selectedItemControl.CanApply)
            {
                if (_selectedItemControl == _solutionWithStation || _selectedItemControl == _solutionWithStationAndCtrl || _selectedItemControl == _emptyStation)
                {
                    RobotStudioInit.InitializeStationManager();
                }
                else
                {
                    RobotStudioInit.InitializeOnlineManager();
                }

                try
                {
                    // Async pages are awaited. Every other page is cast to IDialogPage and applied
                    // synchronously.
                    if (_selectedItemControl is IDialogPageAsync)
                    {
                        await ((IDialogPageAsync)_selectedItemControl).ApplyAsync();
                    }
                    else
                    {
                        ((IDialogPage)_selectedItemControl).Apply();
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged, not rethrown, so the async void callers never receive
                    // them.
                    ApplicationLogger.LogException(ex);
                }
            }
        }

        private async void OnExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            await TryApply();
        }
    }
}
