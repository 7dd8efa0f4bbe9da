// Stand-in for the host UI shell's windows (DRAVEVIO.Robotics.RobotStudio.Environment): tool
// windows docked and tabbed around the main form, document windows in its centre area.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudio.Environment
{
	public abstract class Window
	{
		static Window _activeWindow;
		readonly Dictionary<string, bool> _tabVisibility = new Dictionary<string, bool>();
		Control _control;
		bool _visible = true;
		string _caption;

		protected Window(object id)
		{
			Id = id;
			DefaultTabVisibility = true;
			Page = new TabPage { Tag = this };
			// The window's menu shows as a tool strip at its top once it holds controls.
			var menuBar = new ToolBarControl { Dock = DockStyle.Top, Visible = false };
			Menu = menuBar.CommandBar;
			Menu.Controls.Changed += (s, e) => menuBar.Visible = menuBar.Items.Count > 0;
			Page.Controls.Add(menuBar);
		}

		public static event EventHandler ActiveWindowChanged;

		/// <summary>The window of the tab the user selected last.</summary>
		public static Window ActiveWindow
		{
			get { return _activeWindow; }
			set
			{
				if (value != null && value.Group != null)
					value.ActiveTab = true;
				SetActiveWindow(value);
			}
		}

		internal static void SetActiveWindow(Window window)
		{
			if (_activeWindow == window)
				return;
			_activeWindow = window;
			ActiveWindowChanged?.Invoke(window, EventArgs.Empty);
		}

		/// <summary>The tab page that shows the window in its dock group.</summary>
		internal TabPage Page { get; private set; }

		/// <summary>The dock group that holds the window.</summary>
		internal WindowGroup Group { get; set; }

		public object Id { get; private set; }
		public virtual string HelpId { get { return null; } }
		public CommandBar Menu { get; private set; }
		public Size PreferredSize { get; set; }
		public bool DefaultTabVisibility { get; set; }

		public string Caption
		{
			get { return _caption; }
			set { _caption = value; Page.Text = value; }
		}

		public Control Control
		{
			get { return _control; }
			set
			{
				if (_control != null)
					Page.Controls.Remove(_control);
				_control = value;
				if (value != null)
				{
					value.Dock = DockStyle.Fill;
					Page.Controls.Add(value);
					value.BringToFront();
				}
				OnControlChanged();
			}
		}

		protected virtual void OnControlChanged() { }

		public bool Visible
		{
			get { return _visible; }
			set
			{
				if (_visible == value)
					return;
				_visible = value;
				Group?.Refresh();
				VisibleChanged?.Invoke(this, EventArgs.Empty);
				if (!value && this is DocumentWindow)
					Close();
			}
		}

		public event EventHandler VisibleChanged;
		public event EventHandler Closed;

		/// <summary>True when this window's tab is the selected one in its group.</summary>
		public bool ActiveTab
		{
			get { return Group != null && Group.Tabs.SelectedTab == Page; }
			set
			{
				if (value && Group != null)
				{
					Visible = true;
					Group.Refresh();
					if (Group.Tabs.TabPages.Contains(Page))
						Group.Tabs.SelectedTab = Page;
				}
			}
		}

		public void SetTabVisibility(string ribbonTabId, bool visible)
		{
			_tabVisibility[ribbonTabId] = visible;
		}

		/// <summary>Shown on the active ribbon tab: its own setting for that tab, else the default.</summary>
		internal bool ShownOn(RibbonTab tab)
		{
			bool visible;
			if (tab != null && _tabVisibility.TryGetValue(tab.Id, out visible))
				return visible;
			return DefaultTabVisibility;
		}

		internal void Close()
		{
			Group?.Remove(this);
			UIEnvironment.Windows.Remove(this);
			Closed?.Invoke(this, EventArgs.Empty);
		}
	}

	public class ToolWindow : Window
	{
		public ToolWindow(string id) : base(id) { }

		/// <summary>The user cannot close the window; only the program hides it.</summary>
		public bool VisibleLocked { get; set; }
	}

	/// <summary>A tool window whose content is made by the host when first shown: here a placeholder.</summary>
	public class DelayLoadedWindow : ToolWindow
	{
		public DelayLoadedWindow(string id, string caption) : base(id)
		{
			Caption = caption;
			Control = new Label { Text = caption, TextAlign = ContentAlignment.MiddleCenter, BackColor = SystemColors.Window };
		}

		/// <summary>A control that takes commands gets them routed to it.</summary>
		protected override void OnControlChanged()
		{
			var target = Control as IDelayLoadedWindowControl;
			if (target == null)
				return;
			foreach (var button in target.GetSubscribedCommands().Select(CommandBarButton.FromID).Where(b => b != null))
			{
				button.UpdateCommandUI += (s, e) => target.OnUpdateCommand(e);
				button.ExecuteCommand += (s, e) => target.OnExecuteCommand(e);
			}
		}
	}

	public class DocumentWindow : Window
	{
		public DocumentWindow() : base(null) { }

		public static DocumentWindow ActiveDocumentWindow
		{
			get { return UIEnvironment.Windows.DocumentGroup.Tabs.SelectedTab?.Tag as DocumentWindow; }
		}
	}

	public interface IDelayLoadedWindowControl
	{
		string[] GetSubscribedCommands();
		void OnUpdateCommand(UpdateCommandUIEventArgs e);
		void OnExecuteCommand(ExecuteCommandEventArgs e);
	}

	public interface IToolControlWindow
	{
		void ShowToolControl(Control toolControl, string helpID, string[] tabVisibility);
		void CloseActiveToolControl(bool hideWindow);
	}

	public interface IPrintableWindow
	{
		System.Drawing.Printing.PrintDocument GetPrintDocument();
	}

	/// <summary>A docked panel of tabbed windows, each tab shown while its window is visible on the active ribbon tab.</summary>
	internal class WindowGroup
	{
		readonly List<Window> _windows = new List<Window>();

		public WindowGroup(DockStyle dock)
		{
			Dock = dock;
			Tabs = new TabControl { Dock = DockStyle.Fill };
			Tabs.SelectedIndexChanged += (s, e) =>
			{
				if (Tabs.SelectedTab != null)
					Window.SetActiveWindow((Window)Tabs.SelectedTab.Tag);
			};
		}

		public DockStyle Dock { get; private set; }
		public TabControl Tabs { get; private set; }
		public IEnumerable<Window> Windows { get { return _windows; } }
		public event EventHandler Changed;

		public void Add(Window window)
		{
			window.Group = this;
			_windows.Add(window);
			Refresh();
		}

		public void Remove(Window window)
		{
			_windows.Remove(window);
			Tabs.TabPages.Remove(window.Page);
			window.Group = null;
			Refresh();
		}

		/// <summary>Shows the tabs of the windows that are visible on the active ribbon tab, in their order.</summary>
		public void Refresh()
		{
			var tab = UIEnvironment.ActiveRibbonTab;
			var shown = _windows.Where(w => w.Visible && w.ShownOn(tab)).Select(w => w.Page).ToArray();
			if (!shown.SequenceEqual(Tabs.TabPages.Cast<TabPage>()))
			{
				var selected = Tabs.SelectedTab;
				Tabs.TabPages.Clear();
				Tabs.TabPages.AddRange(shown);
				if (selected != null && shown.Contains(selected))
					Tabs.SelectedTab = selected;
			}
			Changed?.Invoke(this, EventArgs.Empty);
		}
	}

	public class WindowCollection : IEnumerable<Window>
	{
		readonly List<Window> _windows = new List<Window>();
		internal readonly List<WindowGroup> Groups = new List<WindowGroup>();
		internal readonly WindowGroup DocumentGroup = new WindowGroup(DockStyle.Fill);

		internal event EventHandler<WindowGroup> GroupAdded;

		public Window this[string id] { get { return _windows.FirstOrDefault(w => Equals(w.Id, id)); } }

		/// <summary>The window that shows the given control.</summary>
		public Window this[Control control] { get { return _windows.FirstOrDefault(w => w.Control == control); } }

		public void AddDocked(ToolWindow window, DockStyle dock)
		{
			var group = new WindowGroup(dock);
			Groups.Add(group);
			GroupAdded?.Invoke(this, group);
			Insert(window, group);
		}

		/// <summary>Docks the window on the given side of the group that holds another window.</summary>
		public void AddDocked(ToolWindow window, DockStyle dock, ToolWindow relativeTo)
		{
			var group = new WindowGroup(dock);
			Groups.Insert(Groups.IndexOf(relativeTo.Group) + 1, group);
			GroupAdded?.Invoke(relativeTo.Group, group);
			Insert(window, group);
		}

		public void AddTabbed(ToolWindow window, ToolWindow tabbedWith)
		{
			Insert(window, tabbedWith.Group);
		}

		public void AddDockedOrTabbed(ToolWindow window, DockStyle dock)
		{
			var group = Groups.FirstOrDefault(g => g.Dock == dock);
			if (group == null)
				AddDocked(window, dock);
			else
				Insert(window, group);
		}

		/// <summary>Adds a document window to the centre area and shows it at the default zoom.</summary>
		public void Add(DocumentWindow window)
		{
			if (window.Control != null)
				window.Control.Font = new Font(window.Control.Font.FontFamily, window.Control.Font.Size * (float)UIEnvironment.DefaultWindowZoom);
			Insert(window, DocumentGroup);
			window.ActiveTab = true;
		}

		void Insert(Window window, WindowGroup group)
		{
			_windows.Add(window);
			group.Add(window);
		}

		internal void Remove(Window window) { _windows.Remove(window); }

		internal void Refresh()
		{
			foreach (var group in Groups.Concat(new[] { DocumentGroup }))
				group.Refresh();
		}

		public IEnumerator<Window> GetEnumerator() { return _windows.ToList().GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}
