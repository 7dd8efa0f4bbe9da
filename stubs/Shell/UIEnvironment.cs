// Stand-in for the host UI shell's environment (DRAVEVIO.Robotics.RobotStudio.Environment.UIEnvironment):
// ribbon tabs, quick-access toolbar, application menu with backstage pages and options pages, status
// bar, windows, context menus and the global command events. The form that shows it is ShellForm.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace DRAVEVIO.Robotics.RobotStudio.Environment
{
	public enum Theme { Blue, Silver, Black }

	public enum ThemeColor { Background }

	public class VisualStyle
	{
		Theme _theme;

		public event EventHandler ThemeChanged;

		public Theme Theme
		{
			get { return _theme; }
			set { _theme = value; ThemeChanged?.Invoke(this, EventArgs.Empty); }
		}

		public Color GetThemeColor(ThemeColor color)
		{
			switch (_theme)
			{
				case Theme.Black: return Color.FromArgb(83, 83, 83);
				case Theme.Silver: return Color.FromArgb(233, 236, 238);
				default: return Color.FromArgb(213, 228, 242);
			}
		}
	}

	public class StatusBar
	{
		string _text;
		internal event EventHandler TextChanged;

		public string Text
		{
			get { return _text; }
			set { _text = value; TextChanged?.Invoke(this, EventArgs.Empty); }
		}
	}

	public interface IOptionsPage
	{
		string Id { get; }
		string Caption { get; }
		string Description { get; }
		string GroupCaption { get; }
		Control PageControl { get; }
		bool Modified { get; }
		void Apply();
		void Reset();
		void SetDefault();
		bool HasErrors();
	}

	public delegate void LaunchingOptionsPageEventHandler(object sender, LaunchingOptionsPageEventArgs e);

	public class LaunchingOptionsPageEventArgs : EventArgs
	{
		public LaunchingOptionsPageEventArgs(string pageId) { PageId = pageId; }
		public string PageId { get; private set; }
	}

	public class ApplicationMenu
	{
		CommandBarControl _activeBackstageControl;

		internal ApplicationMenu()
		{
			Controls = new CommandBarControlCollection();
			OptionsPages = new List<Type>();
		}

		public CommandBarControlCollection Controls { get; private set; }
		public List<Type> OptionsPages { get; private set; }

		public event EventHandler ActiveBackstageControlChanged;
		public event LaunchingOptionsPageEventHandler LaunchingOptionsPage;

		/// <summary>The backstage page (a custom control of the menu) shown on the backstage.</summary>
		public CommandBarControl ActiveBackstageControl
		{
			get { return _activeBackstageControl; }
			set
			{
				if (_activeBackstageControl == value)
					return;
				_activeBackstageControl = value;
				ActiveBackstageControlChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>Opens the options dialog on the page with the given id.</summary>
		public void LaunchOptionsPage(string pageId)
		{
			LaunchingOptionsPage?.Invoke(this, new LaunchingOptionsPageEventArgs(pageId));
			using (var dialog = new OptionsDialog(OptionsPages, pageId))
				dialog.ShowDialog(UIEnvironment.MainWindow);
		}
	}

	public static class UIEnvironment
	{
		static RibbonTab _activeRibbonTab;
		static bool _backstageVisible;
		static readonly Dictionary<string, List<string>> _contextMenus = new Dictionary<string, List<string>>();

		public static readonly CommandBarControlRegistry CommandBarControls = new CommandBarControlRegistry();
		public static readonly RibbonTabCollection RibbonTabs = new RibbonTabCollection();
		public static readonly CommandBar QuickAccessToolBar = new CommandBar();
		public static readonly List<string> QuickAccessCandidates = new List<string>();
		public static readonly ApplicationMenu ApplicationMenu = new ApplicationMenu();
		public static readonly WindowCollection Windows = new WindowCollection();
		public static readonly VisualStyle VisualStyle = new VisualStyle();
		public static readonly StatusBar StatusBar = new StatusBar();

		public static event EventHandler ActiveRibbonTabChanged;
		public static event EventHandler BackstageVisibleChanged;
		public static event EventHandler Idle;
		public static event CancelEventHandler Exiting;
		public static event EventHandler Exited;
		public static event UpdateCommandUIEventHandler UpdateCommandUI;
		public static event TrackCommandBarControlEventHandler TrackCommandBarControl;
		public static event ExecutingCommandEventHandler ExecutingCommand;
		public static event ExecutedCommandEventHandler ExecutedCommand;

		public static bool ShowScreenTips { get; set; }
		public static bool GroupDocumentWindows { get; set; }
		public static double DefaultWindowZoom { get; set; }

		/// <summary>The type name of the selected objects, for ribbon controls that depend on it.</summary>
		public static string RibbonSelectionType { get; set; }

		public static Form MainWindow { get { return ValleTia.StudioAppFramework.StudioAppFrameworkHost.MainForm; } }

		public static RibbonTab ActiveRibbonTab
		{
			get { return _activeRibbonTab; }
			set
			{
				if (_activeRibbonTab == value)
					return;
				_activeRibbonTab = value;
				Windows.Refresh();
				ActiveRibbonTabChanged?.Invoke(null, EventArgs.Empty);
			}
		}

		public static bool BackstageVisible
		{
			get { return _backstageVisible; }
			set
			{
				if (_backstageVisible == value)
					return;
				_backstageVisible = value;
				BackstageVisibleChanged?.Invoke(null, EventArgs.Empty);
			}
		}

		internal static void RaiseUpdateCommandUI(CommandBarButton button, UpdateCommandUIEventArgs e)
		{
			UpdateCommandUI?.Invoke(button, e);
		}

		internal static void RaiseTrackCommandBarControl(CommandBarControl control, TrackCommandBarControlEventArgs e)
		{
			TrackCommandBarControl?.Invoke(control, e);
		}

		internal static void RaiseIdle() { Idle?.Invoke(null, EventArgs.Empty); }

		/// <summary>True when the program may close: no Exiting handler cancelled.</summary>
		internal static bool RaiseExiting()
		{
			var e = new CancelEventArgs();
			Exiting?.Invoke(null, e);
			return !e.Cancel;
		}

		internal static void RaiseExited() { Exited?.Invoke(null, EventArgs.Empty); }

		/// <summary>
		/// Runs a command as a click does: ExecutingCommand (which may cancel it), the command,
		/// then ExecutedCommand with any exception the command threw. An item of a button group
		/// runs as its group.
		/// </summary>
		internal static void RunCommand(CommandBarButton button)
		{
			var control = (CommandBarControl)button.Group ?? button;
			var executing = new ExecutingCommandEventArgs(control);
			ExecutingCommand?.Invoke(null, executing);
			if (executing.Cancel)
				return;
			Exception exception = null;
			try
			{
				button.Execute();
			}
			catch (Exception ex)
			{
				exception = ex;
			}
			ExecutedCommand?.Invoke(null, new ExecutedCommandEventArgs(control, exception));
		}

		internal static void AddContextMenu(string type, List<string> ids) { _contextMenus[type] = ids; }

		/// <summary>Shows the context menu defined for the first of the given types (or type names) that has one.</summary>
		public static void ShowContextMenu(object[] selectionTypes, int x, int y)
		{
			foreach (var t in selectionTypes)
			{
				var name = t is Type ? ((Type)t).Name : Convert.ToString(t);
				List<string> ids;
				if (name != null && _contextMenus.TryGetValue(name, out ids))
				{
					var menu = new ContextMenuStrip();
					ShellMenus.Fill(menu.Items, ids.Select(id => CommandBarControls[id]).Where(c => c != null));
					menu.Show(new Point(x, y));
					return;
				}
			}
		}

		/// <summary>Writes the main window's bounds, the dock panel sizes and each tool window's visibility.</summary>
		public static void SaveWindowConfiguration(TextWriter writer)
		{
			var form = (ShellForm)MainWindow;
			var bounds = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
			new XElement("WindowConfiguration",
				new XAttribute("bounds", string.Join(",", bounds.X, bounds.Y, bounds.Width, bounds.Height)),
				new XAttribute("maximized", form.WindowState == FormWindowState.Maximized),
				form.GroupSizes().Select(s => new XElement("Group", new XAttribute("index", s.Key), new XAttribute("size", s.Value))),
				Windows.OfType<ToolWindow>().Select(w => new XElement("Window", new XAttribute("id", Convert.ToString(w.Id)), new XAttribute("visible", w.Visible))))
				.Save(writer);
		}

		public static void LoadWindowConfiguration(TextReader reader)
		{
			var root = XElement.Load(reader);
			var form = (ShellForm)MainWindow;
			var b = ((string)root.Attribute("bounds")).Split(',').Select(int.Parse).ToArray();
			form.StartPosition = FormStartPosition.Manual;
			form.Bounds = new Rectangle(b[0], b[1], b[2], b[3]);
			if ((bool)root.Attribute("maximized"))
				form.WindowState = FormWindowState.Maximized;
			foreach (var g in root.Elements("Group"))
				form.SetGroupSize((int)g.Attribute("index"), (int)g.Attribute("size"));
			foreach (var w in root.Elements("Window"))
			{
				var window = Windows[(string)w.Attribute("id")] as ToolWindow;
				if (window != null && !window.VisibleLocked)
					window.Visible = (bool)w.Attribute("visible");
			}
		}
	}
}
