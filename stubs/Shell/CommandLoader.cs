// Stand-in for the host's command-definition loader (DRAVEVIO.Robotics.RobotStudio.Environment):
// reads the program's embedded command definitions, or an add-in's Ribbon folder of definition
// files in the same format, and creates the tabs, groups and controls they describe.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace DRAVEVIO.Robotics.RobotStudio.Environment
{
	public static class CommandLoader
	{
		/// <summary>Loads the definitions embedded in the assembly as "&lt;name&gt;.Commands.xml".</summary>
		public static void Load(Assembly assembly, string name, string imageResourceName, bool internalUse)
		{
			using (var stream = assembly.GetManifestResourceStream(name + ".Commands.xml"))
			{
				if (stream == null)
					throw new ApplicationException("No command definitions '" + name + ".Commands.xml' in " + assembly.GetName().Name);
				Load(XDocument.Load(stream).Root, internalUse, new List<CommandBarControl>());
			}
		}

		/// <summary>Loads every definition file of a folder; the controls made are added to the list.</summary>
		public static void Load(string directory, List<CommandBarControl> controls)
		{
			foreach (var file in Directory.GetFiles(directory, "*.xml"))
			{
				XDocument doc;
				try
				{
					doc = XDocument.Load(file);
				}
				catch (System.Xml.XmlException ex)
				{
					throw new ApplicationException("Invalid command definitions in " + file, ex);
				}
				Load(doc.Root, false, controls);
			}
		}

		static void Load(XElement root, bool internalUse, List<CommandBarControl> created)
		{
			if (root.Name != "CommandDefinitions")
				throw new ApplicationException("Command definitions must have the root element CommandDefinitions");
			foreach (var tabElement in root.Elements("Tab"))
			{
				string id = Required(tabElement, "id");
				var tab = UIEnvironment.RibbonTabs[id];
				if (tab == null)
					UIEnvironment.RibbonTabs.Add(tab = new RibbonTab(id, (string)tabElement.Attribute("caption") ?? id));
				foreach (var groupElement in tabElement.Elements("Group"))
				{
					string groupId = Required(groupElement, "id");
					var group = tab.Groups.FirstOrDefault(g => g.Id == groupId);
					if (group == null)
						tab.Groups.Add(group = new RibbonGroup(groupId, (string)groupElement.Attribute("caption") ?? groupId));
					AddChildren(groupElement, group.Controls, internalUse, created);
				}
			}
			foreach (var controls in root.Elements("Controls"))
				AddChildren(controls, null, internalUse, created);
			foreach (var menu in root.Elements("ContextMenu"))
				UIEnvironment.AddContextMenu(Required(menu, "type"), menu.Elements().Select(e => Required(e, "ref")).ToList());
		}

		static void AddChildren(XElement parent, CommandBarControlCollection target, bool internalUse, List<CommandBarControl> created)
		{
			foreach (var element in parent.Elements())
			{
				if ((bool?)element.Attribute("internal") == true && !internalUse)
					continue;
				var control = Create(element, internalUse, created);
				if (target != null)
					target.Add(control);
			}
		}

		static CommandBarControl Create(XElement e, bool internalUse, List<CommandBarControl> created)
		{
			var reference = (string)e.Attribute("ref");
			if (reference != null)
			{
				var existing = UIEnvironment.CommandBarControls[reference];
				if (existing == null)
					throw new ApplicationException("Unknown command bar control '" + reference + "'");
				return existing;
			}
			if (e.Name == "Separator")
				return new CommandBarSeparator();
			string id = Required(e, "id");
			if (UIEnvironment.CommandBarControls[id] != null)
				throw new ApplicationException("Command bar control '" + id + "' is defined twice");
			string caption = (string)e.Attribute("caption") ?? id;
			CommandBarControl control;
			switch (e.Name.LocalName)
			{
				case "Button":
					control = new CommandBarButton(id, caption)
					{
						LicenseFeature = (string)e.Attribute("licenseFeature"),
						DefaultEnabled = (bool?)e.Attribute("defaultEnabled") ?? false,
					};
					break;
				case "Popup":
					var popup = new CommandBarPopup(id, caption);
					AddChildren(e, popup.Controls, internalUse, created);
					control = popup;
					break;
				case "GalleryPopup":
					var gallery = new CommandBarGalleryPopup(id, caption);
					AddChildren(e, gallery.GalleryControls, internalUse, created);
					control = gallery;
					break;
				case "ButtonGroup":
					control = new CommandBarButtonGroup(id, caption);
					break;
				case "CustomControl":
					control = new CommandBarCustomControl(id, caption);
					break;
				case "ComboBox":
					control = new CommandBarComboBox(id, caption);
					break;
				default:
					throw new ApplicationException("Unknown command definition element '" + e.Name + "'");
			}
			control.HelpText = (string)e.Attribute("helpText");
			control.Tag = (string)e.Attribute("tag");
			created.Add(control);
			return control;
		}

		static string Required(XElement e, string attribute)
		{
			var value = (string)e.Attribute(attribute);
			if (string.IsNullOrEmpty(value))
				throw new ApplicationException("Command definition element '" + e.Name + "' needs the attribute '" + attribute + "'");
			return value;
		}
	}
}
