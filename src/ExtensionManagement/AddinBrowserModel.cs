/*
 * Supplies the tree behind the add-in browser. An invisible root holds two folder nodes: one for
 * add-ins, split into PowerPac and general subfolders, and one for installed packages, whose
 * children are their components. The four folder nodes are bare object instances matched by
 * reference, so each override tests them first and then falls back to type checks on Addin,
 * DistributionPackage and PackageComponent. Events from the add-in and extension managers
 * invalidate the affected nodes so the view queries them again. Selection is held in a set owned
 * here and read back through GetSingleSelectedObject by the browser's command handlers and the
 * context menu.
 */
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.UI;
using ValleTia.GUISupport;
using RobotStudio.API.Internal;
using RobotStudio.API.Internal.ExtensionManagement;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Windows.Media;

namespace RobotStudio.ExtensionManagement
{
    internal class AddinBrowserModel : TreeModel
    {
        /// <summary>
        /// Order is not kept, so GetSingleSelectedObject gives a meaningful answer only when
        /// exactly one item is present.
        /// </summary>
        private HashSet<object> _selection = new HashSet<object>();
        /// <summary>
        /// These folder nodes carry no data and are identified only by reference equality with
        /// these exact instances.
        /// </summary>
        private object _addinsNode;
        private object _packagesNode;
		private object _powerpacNode;
		private object _generalNode;
		private bool _showInternalAddins;

		public AddinBrowserModel()
        {
            _addinsNode = new object();
            _packagesNode = new object();
			_powerpacNode = new object();
			_generalNode = new object();
            // Package updates refresh the packages folder, added add-ins refresh both add-in
            // subfolders, and a loaded add-in refreshes only its own node so its icon updates.
            AddinManager.AddinAdded += AddinManager_AddinAdded;
            Addin.AddinLoaded += Addin_AddinLoaded;
            ExtensionManager.Instance.Updated += ExtensionManager_Updated;

			string showInternalAddins = ConfigurationManager.AppSettings["ShowInternalAddins"];
			// Any value other than "true" in any casing, including a missing key, leaves internal
			// add-ins hidden.
			_showInternalAddins = string.Equals(showInternalAddins, "true", StringComparison.OrdinalIgnoreCase);
        }

        private void ExtensionManager_Updated(object sender, EventArgs e)
        {
            InvalidateNodeChildren(_packagesNode);
        }

        private void Addin_AddinLoaded(object sender, EventArgs e)
        {
            // sender is passed as the node, so the Addin raising the event must be the same
            // instance that the tree shows.
            InvalidateNode(sender);
        }

        void AddinManager_AddinAdded(object sender, EventArgs e)
        {
			// A new add-in may be of either kind, so both subfolders are invalidated.
			InvalidateNodeChildren(_generalNode);
			InvalidateNodeChildren(_powerpacNode);
		}

        /// <summary>
        /// null stands for the root. Packages are ordered by PackageId using the UI's natural-order
        /// sorter. Any other object, including an Addin or a PackageComponent, yields an empty
        /// array.
        /// </summary>
        protected override IEnumerable<object> GetNodeChildren(object obj)
        {
            if (obj == null)
            {
                return new object[] { _addinsNode,_packagesNode };
            }
			if (obj == _addinsNode)
			{
				return (new List<object> { _powerpacNode, _generalNode }).ToArray();
			}
			if (obj == _packagesNode)
            {
                return ExtensionManager.Instance.Packages.OrderBy(p => p.PackageId, UIServices.NaturalOrderSorter);
            }
            if (obj == _powerpacNode)
            {
				return AddinManager.GetPowerPacs();
			}
			if (obj == _generalNode)
			{
				// HasNodeChildren repeats this filter. The two must stay identical, or the general
				// folder can show an expander with no children or hide real ones.
				return AddinManager.Addins.Where(a => a.AddInType == AddInType.General || (a.AddInType == AddInType.Internal && _showInternalAddins));
			}

			DistributionPackage package = obj as DistributionPackage;
			if (package != null)
				return package.Components;

			return new object[0];
        }

        /// <summary>
        /// Folder captions come from resources, add-ins use DisplayName, components use Name, and
        /// anything else, including a DistributionPackage, uses ToString().
        /// </summary>
        protected override string GetNodeText(object obj)
        {
            if (obj == _addinsNode)
            {
                return MainResource.AddInBrowser;
            }
            if (obj == _packagesNode)
            {
                return MainResource.InstalledPackages;
            }
			if (obj == _powerpacNode)
			{
				return MainResource.PowerPacNode;
			}
			if (obj == _generalNode)
			{
				return MainResource.GeneralAddinNode;
			}
			if (obj is Addin)
            {
                Addin addin = (Addin)obj;
                return addin.DisplayName;
            }
            if (obj is PackageComponent)
            {
                PackageComponent comp = (PackageComponent)obj;
                return comp.Name;
            }
            return obj.ToString();
        }

        /// <summary>
        /// Deleted packages are drawn in gray; every other node uses the base brush.
        /// </summary>
        protected override Brush GetNodeTextBrush(object obj)
        {
            DistributionPackage p = obj as DistributionPackage;
            if (p != null && p.IsDeleted)
            {
                return Brushes.Gray;
            }
            return base.GetNodeTextBrush(obj);
        }

        /// <summary>
        /// All four folders use "Folder". An add-in's key reflects its state: loaded gives "AddIn",
        /// otherwise enabled gives "AddInUnloaded", otherwise "AddInDisabled". Other nodes use
        /// their runtime type name, so a DistributionPackage looks up "DistributionPackage".
        /// </summary>
        protected override ImageSource GetNodeImage(object obj)
        {
            string imageKey = null;
            if (obj == _addinsNode)
            {
                imageKey = "Folder";
            }
            else if (obj == _packagesNode)
            {
                imageKey = "Folder";
            }
			else if (obj == _powerpacNode)
			{
				imageKey = "Folder";
			}
			else if (obj == _generalNode)
			{
				imageKey = "Folder";
			}
			else if (obj is Addin)
            {
                Addin addin = (Addin)obj;
                imageKey = addin.Loaded ? "AddIn" : addin.Enabled ? "AddInUnloaded" : "AddInDisabled";
            }
            else
            {
                imageKey = obj.GetType().Name;
            }
            if (imageKey == null)
            {
                return null;
            }
            return TreeImageHelper.GetImage(imageKey);
        }

        /// <summary>
        /// This must agree with GetNodeChildren: any add-in that is not PowerPac, including
        /// internal ones, is placed under the general folder. The two top folders and unknown
        /// objects return null.
        /// </summary>
        protected override object GetNodeParent(object obj)
        {
			if (obj == _powerpacNode || obj == _generalNode)
			{
				return _addinsNode;
			}
			if (obj is Addin)
			{
				if (((Addin)obj).AddInType != AddInType.PowerPac)
				{
					return _generalNode;
				}
				return _powerpacNode;
			}

			if (obj is DistributionPackage)
			{
				return _packagesNode;
			}
			if (obj is PackageComponent)
			{
				return ((PackageComponent)obj).Package;
			}
			return null;
        }

        /// <summary>
        /// An add-in's tip holds its name and version, then the disabled reason on its own line
        /// when it is disabled, then the assembly path. A package's tip holds its description, a
        /// deleted note, then its directory. Library components get a fixed description, other
        /// components use ToString(), and any other node gets an empty string.
        /// </summary>
        protected override string GetNodeToolTip(object obj)
        {
            Addin addin = obj as Addin;
            if (addin != null)
            {
                string toolTip = addin.DisplayName + " " + addin.DisplayVersion;
                if (!addin.Enabled)
                {
                    toolTip +=  Environment.NewLine + addin.DisabledReason;
                }
                toolTip += Environment.NewLine + addin.AssemblyPath;
                return toolTip;
            }
            DistributionPackage package = obj as DistributionPackage;
            if (package != null)
            {
                string toolTip = !string.IsNullOrEmpty(package.Description) ? package.Description + "\n" : "";
                if (package.IsDeleted)
                {
                    toolTip += MainResource.PackageDeleted + "\n";
                }
                toolTip += package.Directory;
                return toolTip;
            }
            PackageComponent component = obj as PackageComponent;
            if (component != null)
            {
                switch (component.ComponentType)
                {
                    case PackageComponentType.Library:
                        return MainResource.LibraryComponentDescription;
                    default:
                        return obj.ToString();
                }
            }
            return "";
        }

        protected override bool HasNodeChildren(object obj)
        {
			// The add-ins folder always shows an expander; packages and other nodes defer to the
			// base.
			if (obj == _addinsNode) return true;
			if (obj == _powerpacNode) return AddinManager.GetPowerPacs().Count() > 0;
			if (obj == _generalNode) return AddinManager.Addins.Where(a => a.AddInType == AddInType.General || (a.AddInType == AddInType.Internal && _showInternalAddins)).Any();
			return base.HasNodeChildren(obj);
        }

        /// <summary>
        /// HashSet ignores adding an object already selected and removing one that is absent.
        /// </summary>
        protected override void SetNodeSelected(object obj, bool selected)
        {
            if (selected)
            {
                _selection.Add(obj);
            }
            else
            {
                _selection.Remove(obj);
            }
        }

        protected override void ClearSelection()
        {
            _selection.Clear();
        }

        /// <summary>
        /// Returns the live set itself, so enumerating it while the selection changes throws.
        /// </summary>
        public override IEnumerable<object> GetSelectedObjects()
        {
            return _selection;
        }

        /// <summary>
        /// Returns null for zero or several selected nodes, which every caller treats as having no
        /// target.
        /// </summary>
        public object GetSingleSelectedObject()
        {
            if (_selection.Count != 1)
            {
                return null;
            }
            return _selection.First();
        }

        protected override bool IsNodeSelected(object obj)
        {
            return _selection.Contains(obj);
        }

        /// <summary>
        /// The menu group is "PackagesFolder" for the packages folder and "PowerPac" for PowerPac
        /// add-ins. Otherwise it is the runtime type name, so a plain Addin gives "Addin" and the
        /// add-ins folder gives "Object". No menu appears unless exactly one node is selected.
        /// </summary>
        protected override void ContextMenu(int x, int y)
        {
            var selObj = GetSingleSelectedObject();
            if (selObj != null)
            {
                string componentGroupId;
                if (selObj == _packagesNode)
                {
                    componentGroupId = "PackagesFolder";
                }
                else if(selObj is Addin && ((Addin)selObj).AddInType == AddInType.PowerPac)
                {
                    componentGroupId = "PowerPac";
                }
                else
                {
                    componentGroupId = selObj.GetType().Name;
                }

                UIEnvironment.ShowContextMenu(new[] { componentGroupId }, x, y);
            }
        }
    }
}
