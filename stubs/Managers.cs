// Stand-ins for the host's online and station managers and file commands
// (ValleTia.OnlineManagement, ValleTia.StationManagement, ValleTia.Controller, ValleTia.FileCommands):
// commands they own do a plain visible action; stations are XML files holding their document
// information; RAPID and configuration files open in a plain text editor window.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using ValleTia.FileCommands;
using ValleTia.GUISupport;

namespace ValleTia.OnlineManagement
{
	/// <summary>A document window editing a text file (RAPID module or configuration file).</summary>
	public class FileTextEditorWindow : DocumentWindow
	{
		readonly TextBox _text = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, Font = new System.Drawing.Font("Monospace", 9) };

		FileTextEditorWindow(string path, string caption, string content)
		{
			FilePath = path;
			Caption = caption;
			_text.Text = content;
			Control = _text;
		}

		/// <summary>The file shown; null for a new file not saved yet.</summary>
		public string FilePath { get; private set; }

		public string Content { get { return _text.Text; } }

		internal static void Show(string path, string caption, string content)
		{
			var window = new FileTextEditorWindow(path, caption, content);
			UIEnvironment.Windows.Add(window);
			Window.ActiveWindow = window;
		}

		public static void Open(string path)
		{
			Show(path, Path.GetFileName(path), File.ReadAllText(path));
		}
	}

	public static class OnlineManager
	{
		static readonly string[] _commands =
		{
			"OnlineConnectController", "OnlineImportControllers", "ToolsOneClickConnect", "ToolsSystemBuilder",
			"ControllerConvertLicense", "ToolsInstallationManager", "ToolsTerminal", "ToolsImportAdditionalOptions",
			"AddVirtualController", "GoOffline", "OnlineMonitor", "CollisionAvoidanceHandCfg",
		};

		public static bool Initialized { get; private set; }

		/// <summary>Takes over the controller commands; without controller communication each reports that.</summary>
		public static void Initialize()
		{
			Initialized = true;
			foreach (var button in _commands.Select(CommandBarButton.FromID).Where(b => b != null))
			{
				var b = button;
				b.Implementation = () => Logger.AddMessage(new LogMessage(b.ToString() + ": no controller is connected.", "Controller", LogMessageSeverity.Warning));
			}
			var newModule = CommandBarButton.FromID("FileNewRapidModule");
			if (newModule != null)
				newModule.Implementation = () => FileTextEditorWindow.Show(null, "Module1.mod", "MODULE Module1\r\nENDMODULE\r\n");
			Logger.AddMessage(new LogMessage("Online manager started.", "Controller"));
		}

		public static void OpenTextFileFromTemplate(FileTemplate template)
		{
			FileTextEditorWindow.Show(null, template.Name + template.Extension, File.ReadAllText(template.Path));
		}

		/// <summary>Information about the active text document: its file, size and lines.</summary>
		public static Control GetRapidDocumentInfoControl()
		{
			var window = Window.ActiveWindow as FileTextEditorWindow;
			var label = new Label { AutoSize = true, Name = window?.Caption ?? "" };
			if (window != null)
				label.Text = (window.FilePath ?? window.Caption) + System.Environment.NewLine +
					window.Content.TrimEnd('\r', '\n').Split('\n').Length + " lines, " + window.Content.Length + " characters";
			return label;
		}
	}
}

namespace ValleTia.StationManagement
{
	public static class StationManager
	{
		public static bool Initialized { get; private set; }

		/// <summary>Takes over the station file commands.</summary>
		public static void Initialize()
		{
			Initialized = true;
			Implement("FileOpen", FileCommandServices.Open, () => true);
			Implement("FileSave", () => FileCommandServices.Save(false), () => Project.ActiveProject != null);
			Implement("FileSaveAs", () => FileCommandServices.Save(true), () => Project.ActiveProject != null);
			Implement("FileClose", () => Project.ActiveProject = null, () => Project.ActiveProject != null);
			Implement("FileUnpackAndWork", FileCommandServices.UnpackAndWork, () => true);
			Logger.AddMessage(new LogMessage("Station manager started."));
		}

		static void Implement(string id, Action action, Func<bool> enabled)
		{
			var button = CommandBarButton.FromID(id);
			if (button == null)
				return;
			button.Implementation = action;
			button.UpdateCommandUI += (s, e) => e.Enabled = enabled();
		}
	}
}

namespace ValleTia.Controller
{
	public static class ControllerStatusBarPane
	{
		public static void Init()
		{
			UIEnvironment.StatusBar.Text = "No controller connected";
		}
	}
}

namespace ValleTia.FileCommands
{
	[Flags]
	public enum ProjectFileTypes { Station = 1, Solution = 2, Library = 4, RemoteProject = 8, RapidModule = 16 }

	public class ShellOpenProjectDialog : ShellOpenFileDialog
	{
		public ShellOpenProjectDialog(ProjectFileTypes types)
		{
			var filters = new List<string>();
			if ((types & ProjectFileTypes.Station) != 0) filters.Add("Stations|*.rsstn");
			if ((types & ProjectFileTypes.Solution) != 0) filters.Add("Solutions|*.rssln");
			if ((types & ProjectFileTypes.Library) != 0) filters.Add("Libraries|*.rslib");
			if ((types & ProjectFileTypes.RemoteProject) != 0) filters.Add("Configuration files|*.cfg");
			if ((types & ProjectFileTypes.RapidModule) != 0) filters.Add("RAPID modules|*.mod;*.sys");
			SetFilter(string.Join("|", filters));
		}
	}

	/// <summary>A template of a new text file: a file in the Templates folder of the program's data.</summary>
	public class FileTemplate
	{
		public string Name { get; set; }
		public string Extension { get; set; }
		public string Path { get; set; }
		public string HelpText { get; set; }
		public Version StartVersion { get; set; }
		public Version EndVersion { get; set; }
	}

	public class FileType
	{
		public IEnumerable<FileTemplate> Templates { get; set; }
	}

	public static class FileTemplateManager
	{
		/// <summary>The templates of an extension: Templates/*.&lt;ext&gt;; a first line "! text" is the help text.</summary>
		public static FileType GetFileType(string extension, object controller, object options)
		{
			var dir = Path.Combine(AppConfiguration.DataDirectory, "Templates");
			var files = Directory.Exists(dir) ? Directory.GetFiles(dir, "*" + extension) : new string[0];
			return new FileType
			{
				Templates = files.OrderBy(f => f).Select(f =>
				{
					var first = File.ReadLines(f).FirstOrDefault() ?? "";
					return new FileTemplate
					{
						Name = Path.GetFileNameWithoutExtension(f),
						Extension = extension,
						Path = f,
						HelpText = first.StartsWith("!") ? first.TrimStart('!').Trim() : null,
					};
				}).ToList(),
			};
		}
	}

	public static class FileCommandServices
	{
		const string StationFilter = "Stations|*.rsstn";

		/// <summary>A new, empty station becomes the active project.</summary>
		public static void CreateStation()
		{
			Project.ActiveProject = new Station("Station" + (AppConfiguration.GetMRUList("Project").Count() + 1));
		}

		public static void OpenStation(string path, bool addToRecent, bool readOnly)
		{
			var root = XElement.Load(path);
			var station = new Station((string)root.Attribute("name") ?? Path.GetFileNameWithoutExtension(path)) { FileInfo = new FileInfo(path) };
			var info = root.Element("DocumentInfo");
			if (info != null)
			{
				station.DocumentInfo.Author = (string)info.Attribute("Author");
				station.DocumentInfo.Title = (string)info.Attribute("Title");
				station.DocumentInfo.Revision = (string)info.Attribute("Revision");
				station.DocumentInfo.Comments = (string)info.Attribute("Comments");
			}
			station.Irc5Controllers.AddRange(root.Elements("Controller").Select(e => new Irc5Controller { Name = (string)e.Attribute("name"), SystemPath = (string)e.Attribute("systemPath") }));
			// Components of one library share its library object.
			Func<XElement, string> library = e => (string)e.Attribute("library") ?? "";
			var libraries = root.Elements("Component").Select(library).Where(l => l != "").Distinct().ToDictionary(l => l, l => new GraphicComponentLibrary { FileInfo = new FileInfo(l) });
			station.Objects.AddRange(root.Elements("Component").Select(e => new Part
			{
				Name = (string)e.Attribute("name"),
				Library = libraries.ContainsKey(library(e)) ? libraries[library(e)] : null,
				Source = (string)e.Attribute("source"),
			}));
			station.Documents.AddRange(root.Elements("Document").Select(e => new ProjectDocument
			{
				Type = (ProjectDocumentType)Enum.Parse(typeof(ProjectDocumentType), (string)e.Attribute("type")),
				UIVisible = (bool)e.Attribute("visible"),
				Url = (string)e.Attribute("url"),
			}));
			Project.ActiveProject = station;
			if (addToRecent)
				AddRecentStation(path);
		}

		/// <summary>A solution is a folder whose Stations folder holds its station.</summary>
		public static void OpenSolution(string path, bool addToRecent)
		{
			var station = Directory.GetFiles(Path.Combine(Path.GetDirectoryName(path), "Stations"), "*.rsstn").First();
			OpenStation(station, false);
			if (addToRecent)
				AddRecentStation(path);
		}

		static void OpenStation(string path, bool addToRecent) { OpenStation(path, addToRecent, false); }

		/// <summary>A library adds a component to the active station.</summary>
		public static void LoadLibrary(string path)
		{
			var station = (Station)Project.ActiveProject;
			station.Objects.Add(new GraphicComponent { Name = Path.GetFileNameWithoutExtension(path), Library = new GraphicComponentLibrary { FileInfo = new FileInfo(path) } });
		}

		public static void RemoveRecentStation(string path)
		{
			AppConfiguration.SetMRUList("Project", AppConfiguration.GetMRUList("Project").Where(p => !string.Equals(p, path, StringComparison.OrdinalIgnoreCase)).ToList());
		}

		static void AddRecentStation(string path)
		{
			AppConfiguration.SetMRUList("Project", new[] { path }.Concat(AppConfiguration.GetMRUList("Project").Where(p => !string.Equals(p, path, StringComparison.OrdinalIgnoreCase))).Take(10).ToList());
		}

		internal static void Open()
		{
			var dialog = new ShellOpenProjectDialog(ProjectFileTypes.Station | ProjectFileTypes.Solution);
			if (dialog.ShowDialog(UIEnvironment.MainWindow) != DialogResult.OK)
				return;
			if (Path.GetExtension(dialog.FileName) == ".rssln")
				OpenSolution(dialog.FileName, true);
			else
				OpenStation(dialog.FileName, true, false);
		}

		/// <summary>A packed station (.rspag) holds a station file: it opens as a station, not listed as recent.</summary>
		internal static void UnpackAndWork()
		{
			var dialog = new ShellOpenFileDialog();
			dialog.SetFilter("Pack and Go|*.rspag");
			if (dialog.ShowDialog(UIEnvironment.MainWindow) == DialogResult.OK)
				OpenStation(dialog.FileName, false, false);
		}

		/// <summary>Writes the active station, its document information and related items to its file.</summary>
		internal static void Save(bool saveAs)
		{
			var project = Project.ActiveProject;
			string path = project.FileInfo?.FullName;
			if (saveAs || path == null)
			{
				using (var dialog = new SaveFileDialog { Filter = StationFilter, FileName = project.Name + ".rsstn", InitialDirectory = AppConfiguration.UserProjectDirectory })
				{
					if (dialog.ShowDialog(UIEnvironment.MainWindow) != DialogResult.OK)
						return;
					path = dialog.FileName;
				}
			}
			Save(project, path);
			AddRecentStation(path);
		}

		internal static void Save(Project project, string path)
		{
			project.RaiseSaving();
			var info = project.DocumentInfo;
			var station = project as Station ?? new Station(project.Name);
			new XElement("Station", new XAttribute("name", project.Name),
				new XElement("DocumentInfo", new XAttribute("Author", info.Author ?? ""), new XAttribute("Title", info.Title ?? ""),
					new XAttribute("Revision", info.Revision ?? ""), new XAttribute("Comments", info.Comments ?? "")),
				station.Irc5Controllers.Select(c => new XElement("Controller", new XAttribute("name", c.Name ?? ""), new XAttribute("systemPath", c.SystemPath ?? ""))),
				station.GetAllObjects().OfType<GraphicComponent>().Select(c => new XElement("Component", new XAttribute("name", c.Name ?? ""),
					new XAttribute("library", c.Library?.FileInfo.FullName ?? ""), new XAttribute("source", (c as Part)?.Source ?? ""))),
				station.Documents.Select(d => new XElement("Document", new XAttribute("type", d.Type), new XAttribute("visible", d.UIVisible), new XAttribute("url", d.Url ?? "")))).Save(path);
			project.FileInfo = new FileInfo(path);
			project.IsDirty = false;
			project.RaiseSaved();
		}
	}

	public static class RecentStationsCommandHandler
	{
		public static void LoadRecentStationOrSolution(string path)
		{
			if (Path.GetExtension(path).ToLowerInvariant() == ".rssln")
				FileCommandServices.OpenSolution(path, true);
			else
				FileCommandServices.OpenStation(path, true, false);
		}
	}

	/// <summary>Creates a new, empty station.</summary>
	public class EmptyStationPage : UserControl, IDialogPage
	{
		public EmptyStationPage()
		{
			Controls.Add(new Label { Text = "Creates a new, empty station.", AutoSize = true });
		}

		public bool CanApply { get { return true; } }
		public event EventHandler CanApplyChanged { add { } remove { } }
		public event EventHandler Activated { add { } remove { } }

		public void Apply() { FileCommandServices.CreateStation(); }
	}

	/// <summary>Creates a solution: a folder with a Stations folder holding a new station.</summary>
	public class SolutionWithStationPage : UserControl, IDialogPage
	{
		protected readonly TextBox NameBox = new TextBox { Text = "Solution1", Width = 300 };
		protected readonly TextBox LocationBox = new TextBox { Text = AppConfiguration.UserProjectDirectory, Width = 300 };

		public SolutionWithStationPage()
		{
			var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
			table.Controls.Add(new Label { Text = "Solution name", AutoSize = true });
			table.Controls.Add(NameBox);
			table.Controls.Add(new Label { Text = "Location", AutoSize = true });
			table.Controls.Add(LocationBox);
			Controls.Add(table);
			NameBox.TextChanged += (s, e) => CanApplyChanged?.Invoke(this, EventArgs.Empty);
			LocationBox.TextChanged += (s, e) => CanApplyChanged?.Invoke(this, EventArgs.Empty);
			NameBox.KeyDown += (s, e) => { if (e.KeyCode == Keys.Return) Activated?.Invoke(this, EventArgs.Empty); };
		}

		public bool CanApply
		{
			get { return NameBox.Text.Trim().Length > 0 && NameBox.Text.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && Directory.Exists(LocationBox.Text); }
		}

		public event EventHandler CanApplyChanged;
		public event EventHandler Activated;

		public void Apply()
		{
			string name = NameBox.Text.Trim();
			string solutionDir = Path.Combine(LocationBox.Text, name);
			Directory.CreateDirectory(Path.Combine(solutionDir, "Stations"));
			var station = new Station(name);
			FileCommandServices.Save(station, Path.Combine(solutionDir, "Stations", name + ".rsstn"));
			string solution = Path.Combine(solutionDir, name + ".rssln");
			File.WriteAllText(solution, new XElement("Solution", new XAttribute("name", name)).ToString());
			FileCommandServices.OpenSolution(solution, true);
		}
	}

	/// <summary>Creates a solution whose station is to hold a controller made from a template.</summary>
	public class SolutionWithTemplatePage : SolutionWithStationPage, IDialogPageAsync
	{
		public Task ApplyAsync()
		{
			Apply();
			Logger.AddMessage(new LogMessage("No controller template is available: the station has no controller.", "Controller", LogMessageSeverity.Warning));
			return Task.FromResult(0);
		}
	}
}
