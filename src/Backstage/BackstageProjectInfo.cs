/*
 * Shows the active project's properties in an editable info control on the right, and a grouped
 * tile list of its related files on the left. The tab follows ActiveProjectChanged and moves its
 * Saving and Saved handlers to each newly active project. Edits in the control mark the project
 * dirty. The author, title, revision and comments are copied back into DocumentInfo when the tab
 * is deactivated and before each save, and a save also stores a fresh screenshot preview. Each
 * activation of the tab refreshes the preview and the related-file list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using ValleTia.GUISupport;
using ValleTia.OnlineManagement;
using RobotStudio.API.Internal;
using DRAVEVIO.Robotics.RobotStudio;

namespace RobotStudio.Backstage
{
    class BackstageProjectInfo : BackstageBase
    {
        private ProjectInfoControl _projInfoCtrl;
        /// <summary>
        /// The project currently displayed. Its Saving and Saved handlers are attached only while
        /// it is stored here.
        /// </summary>
        private DRAVEVIO.Robotics.RobotStudio.Project _activeProject;
        private ListView _listRelated;
        private BackstageHeader _leftHeader;

        public BackstageProjectInfo()
        {
            _leftPaneMinWidth = DpiSupport.Adjust(300);
            _leftPaneMaxWidth = DpiSupport.Adjust(500);
            _rightPaneMinWidth = DpiSupport.Adjust(280);
            _rightPaneMaxWidth = DpiSupport.Adjust(400);

            _projInfoCtrl = new ProjectInfoControl(false);
            _projInfoCtrl.Dock = DockStyle.Fill;
            _projInfoCtrl.InfoChanged += _projInfoCtrl_InfoChanged;

            _rightPane.Controls.Add(_projInfoCtrl);
            _rightPane.Controls.Add(new BackstageHeader(MainResource.Properties) { Dock = DockStyle.Top });

            _listRelated = new ListView();
            _listRelated.BorderStyle = BorderStyle.None;
            _listRelated.View = View.Tile;
            // These group keys are the ones UpdateRelated uses to place each item.
            _listRelated.Groups.Add("System", MainResource.RobotSystems);
            _listRelated.Groups.Add("Library", MainResource.LibraryFiles);
            _listRelated.Groups.Add("GeoLink", MainResource.LinkedGeometry);
            _listRelated.Groups.Add("DocRef", MainResource.FileReferences);

            _listRelated.Columns.Add("Name");
            _listRelated.Columns.Add("Path");

            _listRelated.Dock = DockStyle.Fill;
            _listRelated.SizeChanged += _listRelated_SizeChanged;
            // Clears any selection at once, so the list acts as display only.
            _listRelated.SelectedIndexChanged += (s, e) => { _listRelated.SelectedIndices.Clear(); };

            _leftPane.Controls.Add(_listRelated);

            _leftHeader = new BackstageHeader(MainResource.Information) { Dock = DockStyle.Top };
            _leftPane.Controls.Add(_leftHeader);

            // Called once up front so a project that is already active appears at construction,
            // before any change event arrives.
            Project_ActiveProjectChanged(null, EventArgs.Empty);
            DRAVEVIO.Robotics.RobotStudio.Project.ActiveProjectChanged += Project_ActiveProjectChanged;
        }

        private void _projInfoCtrl_InfoChanged(object sender, EventArgs e)
        {
            // With no active project, an edit marks nothing dirty.
            if (_activeProject != null)
            {
                _activeProject.IsDirty = true;
            }
        }

        private void _listRelated_SizeChanged(object sender, EventArgs e)
        {
            // Skips zero widths, such as while the list is collapsed, so tiles always get a
            // positive width. Tile height is fixed at 30 pixels.
            if (_listRelated.ClientRectangle.Width > 0)
            {
                _listRelated.TileSize = new Size(_listRelated.ClientRectangle.Width, 30);
            }
        }

        void Project_ActiveProjectChanged(object sender, EventArgs e)
        {
            // Unsubscribes from the previous project first, so its saves no longer touch this tab.
            if (_activeProject != null)
            {
                _activeProject.Saving -= _activeProject_Saving;
                _activeProject.Saved -= _activeProject_Saved;
            }

            // Resets everything before fetching the new project. With no active project, the tab
            // stays cleared under the generic header.
            _projInfoCtrl.Clear();
            _listRelated.Items.Clear();
            _leftHeader.Text = MainResource.Information;
            _activeProject = DRAVEVIO.Robotics.RobotStudio.Project.ActiveProject;

            if (_activeProject == null)
            {
                return;
            }

            _activeProject.Saving += _activeProject_Saving;
            _activeProject.Saved += _activeProject_Saved;

            _projInfoCtrl.Update(_activeProject.DocumentInfo, _activeProject.FileInfo);
            UpdateCaption();
        }

        /// <summary>
        /// Copies the edited fields and a fresh preview into DocumentInfo before the save, so the
        /// saved project carries them.
        /// </summary>
        void _activeProject_Saving(object sender, SavingProjectEventArgs e)
        {
            _activeProject.DocumentInfo.Author = _projInfoCtrl.Author;
            _activeProject.DocumentInfo.Title = _projInfoCtrl.Title;
            _activeProject.DocumentInfo.Revision = _projInfoCtrl.Revision;
            _activeProject.DocumentInfo.Comments = _projInfoCtrl.Comments;

            // The preview is replaced only when the active graphic view shows this project.
            // Otherwise the previous preview is written.
            UpdatePreview();
            _activeProject.DocumentInfo.Preview = _projInfoCtrl.Preview;
        }

        void _activeProject_Saved(object sender, EventArgs e)
        {
            // Reloads the control from the saved project's document and file info, and refreshes
            // the header.
            _projInfoCtrl.Update(_activeProject.DocumentInfo, _activeProject.FileInfo);
            UpdateCaption();
        }

        protected override void OnBackstageTabActivated()
        {
            base.OnBackstageTabActivated();

            if (_activeProject != null)
            {
                UpdatePreview();
                UpdateRelated();
            }
        }

        protected override void OnBackstageTabDeactivated()
        {
            // Writes back the four text fields on leaving the tab, but not the preview.
            if (_activeProject != null)
            {
                _activeProject.DocumentInfo.Author = _projInfoCtrl.Author;
                _activeProject.DocumentInfo.Title = _projInfoCtrl.Title;
                _activeProject.DocumentInfo.Revision = _projInfoCtrl.Revision;
                _activeProject.DocumentInfo.Comments = _projInfoCtrl.Comments;
            }
        }

        private void UpdateCaption()
        {
            // Example: a project named "Cell1" gets InformationAbout formatted with "Cell1". A
            // null or empty name falls back to plain Information.
            _leftHeader.Text = _activeProject != null && !string.IsNullOrEmpty(_activeProject.Name) ? string.Format(MainResource.InformationAbout, _activeProject.Name) : MainResource.Information;
        }

        private void UpdatePreview()
        {
            var gctrl = DRAVEVIO.Robotics.RobotStudio.Stations.Forms.GraphicControl.ActiveGraphicControl;
            if (gctrl != null && gctrl.RootObject == _activeProject)
            {
                // Takes a 200 by 150 screenshot of the active graphic view.
                _projInfoCtrl.Preview = gctrl.ScreenShot(200, 150);
            }
        }

        /// <summary>
        /// Only a Station project gets entries. They are added in this order: controllers,
        /// libraries, geometry-linked parts, then visible file references.
        /// </summary>
        private void UpdateRelated()
        {
            _listRelated.Items.Clear();

            var station = _activeProject as DRAVEVIO.Robotics.RobotStudio.Stations.Station;
            if (station != null)
            {
                foreach (var ctrl in station.Irc5Controllers)
                {
                    _listRelated.Items.Add(new ListViewItem(new string[] { ctrl.Name, ctrl.SystemPath }, _listRelated.Groups["System"]));
                }

                var libs = new List<DRAVEVIO.Robotics.RobotStudio.Stations.GraphicComponentLibrary>();
                var geoLinkedParts = new List<DRAVEVIO.Robotics.RobotStudio.Stations.Part>();

                // Covers every graphic component in the station, as returned by GetAllObjects.
                foreach (var gobj in station.GetAllObjects().Where((po) => po is DRAVEVIO.Robotics.RobotStudio.Stations.GraphicComponent)
                    .Select(c => (DRAVEVIO.Robotics.RobotStudio.Stations.GraphicComponent)c))
                {
                    if (gobj.Library != null)
                    {
                        libs.Add(gobj.Library);
                    }
                    var part = gobj as DRAVEVIO.Robotics.RobotStudio.Stations.Part;
                    // Parts with a non-empty Source are listed as linked geometry, with no removal
                    // of duplicates.
                    if (part != null && !string.IsNullOrEmpty(part.Source))
                    {
                        geoLinkedParts.Add(part);
                    }
                }

                // Sorts by full path. Distinct then drops repeated entries for a library used by
                // several components, under the type's default equality, and keeps the sorted
                // order.
                libs.Sort((a, b) => a.FileInfo.FullName.CompareTo(b.FileInfo.FullName));
                foreach (var lib in libs.Distinct())
                {
                    _listRelated.Items.Add(new ListViewItem(new string[] { lib.FileInfo.Name, lib.FileInfo.DirectoryName }, _listRelated.Groups["Library"]));
                }

                foreach (var part in geoLinkedParts)
                {
                    _listRelated.Items.Add(new ListViewItem(new string[] { part.Name, part.Source }, _listRelated.Groups["GeoLink"]));
                }

                foreach (var doc in station.Documents)
                {
                    // Lists only reference documents marked UIVisible, splitting each Url into
                    // file name and directory.
                    if (doc.Type == DRAVEVIO.Robotics.RobotStudio.ProjectDocumentType.Reference && doc.UIVisible)
                    {
                        _listRelated.Items.Add(new ListViewItem(new string[] { System.IO.Path.GetFileName(doc.Url), System.IO.Path.GetDirectoryName(doc.Url) },
                            _listRelated.Groups["DocRef"]));
                    }
                }
            }
        }
    }
}
