// Stand-in for the host UI shell's command bar model (DRAVEVIO.Robotics.RobotStudio.Environment):
// buttons, popups, galleries, button groups, custom controls and the command pipeline
// (ExecutingCommand, ExecuteCommand, ExecutedCommand; UpdateCommandUI and TrackCommandBarControl).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudio.Environment
{
	/// <summary>
	/// Models the shell's command bar in memory. A control given a non-empty id registers itself in
	/// UIEnvironment.CommandBarControls as it is constructed, and collections that add a control by
	/// id resolve it through that registry. A button's enabled state is worked out on request: it
	/// starts from DefaultEnabled, or from having handlers when it has an id, then passes through
	/// its own UpdateCommandUI handlers, the global ones, and the track handlers, whose disabled
	/// reason turns it off. A handler that throws is passed to the host's exception callback, and
	/// that step leaves the state as it was. RaiseExecuteCommandAsync hands only enabled buttons to
	/// UIEnvironment.RunCommand and returns a task that is already finished. When a button group is
	/// asked for its items, it wires each of its buttons that has no handler of its own to the
	/// group's ExecuteCommand, passing that button's tag.
	/// </summary>
	public delegate void ExecuteCommandEventHandler(object sender, ExecuteCommandEventArgs e);
	public delegate void UpdateCommandUIEventHandler(object sender, UpdateCommandUIEventArgs e);
	public delegate void TrackCommandBarControlEventHandler(object sender, TrackCommandBarControlEventArgs e);
	public delegate void DisplayCommandGroupEventHandler(object sender, DisplayCommandGroupEventArgs e);
	public delegate void CommandGroupExecuteCommandEventHandler(object sender, CommandGroupExecuteCommandEventArgs e);
	public delegate void ExecutingCommandEventHandler(object sender, ExecutingCommandEventArgs e);
	public delegate void ExecutedCommandEventHandler(object sender, ExecutedCommandEventArgs e);

	public class ExecuteCommandEventArgs : EventArgs
	{
		public ExecuteCommandEventArgs(string id) { Id = id; }
		public string Id { get; private set; }
	}

	public class UpdateCommandUIEventArgs : EventArgs
	{
		public UpdateCommandUIEventArgs(string id, bool enabled) { Id = id; Enabled = enabled; }
		public string Id { get; private set; }
		public bool Enabled { get; set; }
		public bool Checked { get; set; }
	}

	public class TrackCommandBarControlEventArgs : EventArgs
	{
		public TrackCommandBarControlEventArgs(string id) { Id = id; }
		public string Id { get; private set; }
		public string DisabledReason { get; set; }
	}

	public class DisplayCommandGroupEventArgs : EventArgs
	{
		internal readonly List<CommandBarControl> Items = new List<CommandBarControl>();

		/// <summary>Adds an item that runs the group's ExecuteCommand with the given tag.</summary>
		public void AddItem(string caption, object tag)
		{
			Items.Add(new CommandBarButton(null, caption) { Tag = tag, DefaultEnabled = true });
		}

		public void AddItem(CommandBarButton button)
		{
			Items.Add(button);
		}
	}

	public class CommandGroupExecuteCommandEventArgs : EventArgs
	{
		public CommandGroupExecuteCommandEventArgs(object tag) { Tag = tag; }
		public object Tag { get; private set; }
		public Task CompletionTask { get; set; }
	}

	public class ExecutingCommandEventArgs : CancelEventArgs
	{
		public ExecutingCommandEventArgs(CommandBarControl control) { Control = control; }
		public CommandBarControl Control { get; private set; }
	}

	public class ExecutedCommandEventArgs : EventArgs
	{
		public ExecutedCommandEventArgs(CommandBarControl control, Exception exception) { Control = control; Exception = exception; }
		public CommandBarControl Control { get; private set; }
		public Exception Exception { get; private set; }
	}

	public enum GalleryTextPosition { Right, Bottom }

	public enum CommandBarPopupEnableMode { Auto, Always }

	public abstract class CommandBarControl
	{
		protected CommandBarControl(string id, string caption)
		{
			Id = string.IsNullOrEmpty(id) ? null : id;
			Caption = caption;
			Visible = true;
			if (Id != null)
				UIEnvironment.CommandBarControls.Register(this);
		}

		string _caption;

		public string Id { get; private set; }

		public string Caption
		{
			get { return _caption; }
			set { _caption = value; CaptionChanged?.Invoke(this, EventArgs.Empty); }
		}

		internal event EventHandler CaptionChanged;
		public string HelpText { get; set; }
		public string HelpId { get; set; }
		public object Tag { get; set; }
		public Image Image { get; set; }
		public Image LargeImage { get; set; }
		public bool Visible { get; set; }
		public override string ToString() { return (Caption ?? Id ?? "").Replace("&", ""); }
	}

	public class CommandBarSeparator : CommandBarControl
	{
		public CommandBarSeparator() : base(null, null) { }
	}

	public class CommandBarHeader : CommandBarControl
	{
		public CommandBarHeader(string caption) : base(null, caption) { }
	}

	public class CommandBarButton : CommandBarControl
	{
		public CommandBarButton(string id) : this(id, id) { }
		public CommandBarButton(string id, string caption) : base(id, caption) { }

		public static CommandBarButton FromID(string id) { return UIEnvironment.CommandBarControls[id] as CommandBarButton; }

		public bool DefaultEnabled { get; set; }
		public string LicenseFeature { get; set; }

		public event ExecuteCommandEventHandler ExecuteCommand;
		public event UpdateCommandUIEventHandler UpdateCommandUI;
		public event TrackCommandBarControlEventHandler TrackCommandBarControl;

		/// <summary>
		/// The plain work of a command whose own implementation lives in the host (a manager's
		/// command); it runs when the button has no ExecuteCommand handler of its own.
		/// </summary>
		internal Action Implementation { get; set; }

		/// <summary>The button group whose item this button is; the group runs through the pipeline for it.</summary>
		internal CommandBarButtonGroup Group { get; set; }

		/// <summary>Enabled as the shell shows it: the default, the button's own handlers, then the global ones.</summary>
		public bool IsEnabled
		{
			get { bool enabled, isChecked; EventDispatcher.UpdateState(this, out enabled, out isChecked); return enabled; }
		}

		/// <summary>Runs the command's handlers (or its implementation) directly.</summary>
		public void Execute()
		{
			if (ExecuteCommand != null)
				ExecuteCommand(this, new ExecuteCommandEventArgs(Id));
			else
				Implementation?.Invoke();
		}

		internal bool HasHandlers { get { return ExecuteCommand != null || Implementation != null; } }

		internal void RaiseUpdate(UpdateCommandUIEventArgs e) { UpdateCommandUI?.Invoke(this, e); }

		internal void RaiseTrack(TrackCommandBarControlEventArgs e) { TrackCommandBarControl?.Invoke(this, e); }
	}

	public class CommandBarPopup : CommandBarControl
	{
		public CommandBarPopup(string id) : this(id, id) { }
		public CommandBarPopup(string id, string caption) : base(id, caption) { Controls = new CommandBarControlCollection(); }

		public static CommandBarPopup FromID(string id) { return UIEnvironment.CommandBarControls[id] as CommandBarPopup; }

		public CommandBarControlCollection Controls { get; private set; }
		public CommandBarPopupEnableMode Enabled { get; set; }

		/// <summary>Raised each time before the popup shows its content.</summary>
		public event EventHandler UpdateContent;

		internal void RaiseUpdateContent() { UpdateContent?.Invoke(this, EventArgs.Empty); }

		internal virtual IEnumerable<CommandBarControl> ShownControls { get { return Controls; } }

		/// <summary>Shows the popup as a context menu at the given screen position.</summary>
		public void Show(int x, int y)
		{
			RaiseUpdateContent();
			Menu?.Dispose();
			Menu = new ContextMenuStrip();
			ShellMenus.Fill(Menu.Items, ShownControls);
			Menu.Show(new Point(x, y));
		}

		/// <summary>The menu shown last by Show; it is disposed when the popup shows again.</summary>
		internal ContextMenuStrip Menu { get; private set; }
	}

	public class CommandBarGalleryPopup : CommandBarPopup
	{
		public CommandBarGalleryPopup(string id) : this(id, id) { }
		public CommandBarGalleryPopup(string id, string caption) : base(id, caption) { GalleryControls = new CommandBarControlCollection(); }

		public static new CommandBarGalleryPopup FromID(string id) { return UIEnvironment.CommandBarControls[id] as CommandBarGalleryPopup; }

		public CommandBarControlCollection GalleryControls { get; private set; }
		public GalleryTextPosition GalleryTextPosition { get; set; }
		public Size GalleryItemSize { get; set; }
		public bool ShowDisabledItems { get; set; }

		public bool HasEnabledItems
		{
			get { return GalleryControls.OfType<CommandBarButton>().Any(b => b.IsEnabled); }
		}

		internal override IEnumerable<CommandBarControl> ShownControls
		{
			get
			{
				var gallery = ShowDisabledItems ? GalleryControls : GalleryControls.Where(c => !(c is CommandBarButton) || ((CommandBarButton)c).IsEnabled);
				return gallery.Concat(Controls);
			}
		}
	}

	public class CommandBarButtonGroup : CommandBarControl
	{
		public CommandBarButtonGroup(string id, string caption) : base(id, caption) { }

		public static CommandBarButtonGroup FromID(string id) { return UIEnvironment.CommandBarControls[id] as CommandBarButtonGroup; }

		public event DisplayCommandGroupEventHandler DisplayCommandGroup;
		public event CommandGroupExecuteCommandEventHandler ExecuteCommand;

		/// <summary>The items the group shows now, each running the group's ExecuteCommand with its tag.</summary>
		internal IEnumerable<CommandBarControl> GetItems()
		{
			var e = new DisplayCommandGroupEventArgs();
			DisplayCommandGroup?.Invoke(this, e);
			foreach (var item in e.Items.OfType<CommandBarButton>().Where(b => !b.HasHandlers))
			{
				var tag = item.Tag;
				item.Group = this;
				item.ExecuteCommand += (s, a) => ExecuteCommand?.Invoke(this, new CommandGroupExecuteCommandEventArgs(tag));
			}
			return e.Items;
		}
	}

	public class CommandBarComboBox : CommandBarControl
	{
		public CommandBarComboBox(string id, string caption) : base(id, caption) { }
	}

	public class CommandBarCustomControl : CommandBarControl
	{
		public CommandBarCustomControl(string id, string caption) : base(id, caption) { Enabled = true; }

		public static CommandBarCustomControl FromID(string id) { return UIEnvironment.CommandBarControls[id] as CommandBarCustomControl; }

		public Control Control { get; set; }
		public bool Enabled { get; set; }
	}

	/// <summary>Controls of a menu, toolbar or group; ids are looked up among all defined controls.</summary>
	public class CommandBarControlCollection : IEnumerable<CommandBarControl>
	{
		readonly List<CommandBarControl> _list = new List<CommandBarControl>();

		public event EventHandler Changed;

		public CommandBarControl this[string id] { get { return _list.FirstOrDefault(c => c.Id == id); } }

		public void Add(CommandBarControl control)
		{
			_list.Add(control);
			Changed?.Invoke(this, EventArgs.Empty);
		}

		public void Add(string id)
		{
			var control = UIEnvironment.CommandBarControls[id];
			if (control == null)
				throw new ArgumentException("Unknown command bar control '" + id + "'");
			Add(control);
		}

		public void Remove(CommandBarControl control)
		{
			if (_list.Remove(control))
				Changed?.Invoke(this, EventArgs.Empty);
		}

		public void Remove(string id)
		{
			var control = this[id];
			if (control == null)
				throw new ArgumentException("No control '" + id + "' here");
			Remove(control);
		}

		public bool Contains(CommandBarControl control) { return _list.Contains(control); }

		public void Clear()
		{
			_list.Clear();
			Changed?.Invoke(this, EventArgs.Empty);
		}

		public IEnumerator<CommandBarControl> GetEnumerator() { return _list.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return _list.GetEnumerator(); }
	}

	/// <summary>Every control that has an id, by id.</summary>
	public class CommandBarControlRegistry : IEnumerable<CommandBarControl>
	{
		readonly Dictionary<string, CommandBarControl> _byId = new Dictionary<string, CommandBarControl>();

		public CommandBarControl this[string id]
		{
			get { CommandBarControl c; return id != null && _byId.TryGetValue(id, out c) ? c : null; }
		}

		/// <summary>The first control made with an id keeps it; a later one of the same id is not found by id.</summary>
		internal void Register(CommandBarControl control)
		{
			if (this[control.Id] == null)
				_byId[control.Id] = control;
		}

		public void Remove(CommandBarControl control)
		{
			if (control.Id != null && this[control.Id] == control)
				_byId.Remove(control.Id);
		}

		public IEnumerator<CommandBarControl> GetEnumerator() { return _byId.Values.ToList().GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class CommandBar
	{
		public CommandBar() { Controls = new CommandBarControlCollection(); }
		public CommandBarControlCollection Controls { get; private set; }
	}

	public class RibbonGroup
	{
		internal RibbonGroup(string id, string caption) { Id = id; Caption = caption; Controls = new CommandBarControlCollection(); }
		public string Id { get; private set; }
		public string Caption { get; private set; }
		public CommandBarControlCollection Controls { get; private set; }
	}

	public class RibbonGroupCollection : IEnumerable<RibbonGroup>
	{
		readonly List<RibbonGroup> _list = new List<RibbonGroup>();
		public RibbonGroup this[string id] { get { return _list.First(g => g.Id == id); } }
		internal void Add(RibbonGroup group) { _list.Add(group); }
		public IEnumerator<RibbonGroup> GetEnumerator() { return _list.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return _list.GetEnumerator(); }
	}

	public class RibbonTab
	{
		bool _visible = true;

		internal RibbonTab(string id, string caption) { Id = id; Caption = caption; Groups = new RibbonGroupCollection(); }
		public string Id { get; private set; }
		public string Caption { get; private set; }
		public RibbonGroupCollection Groups { get; private set; }

		public bool Visible
		{
			get { return _visible; }
			set { _visible = value; VisibleChanged?.Invoke(this, EventArgs.Empty); }
		}

		internal event EventHandler VisibleChanged;
	}

	public class RibbonTabCollection : IEnumerable<RibbonTab>
	{
		readonly List<RibbonTab> _list = new List<RibbonTab>();
		public RibbonTab this[int index] { get { return _list[index]; } }
		public RibbonTab this[string id] { get { return _list.FirstOrDefault(t => t.Id == id); } }
		internal void Add(RibbonTab tab) { _list.Add(tab); }
		public IEnumerator<RibbonTab> GetEnumerator() { return _list.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return _list.GetEnumerator(); }
	}

	/// <summary>Raises the command pipeline for a control, as a click in the shell does.</summary>
	public static class EventDispatcher
	{
		/// <summary>
		/// Works out Enabled and Checked: the default, the button's handlers, then the global
		/// handlers; a failing handler is logged once and leaves the state as it found it. A button
		/// with a disabled reason is disabled; one made at run time without an id (a backstage list
		/// item) starts from DefaultEnabled alone.
		/// </summary>
		internal static void UpdateState(CommandBarButton button, out bool enabled, out bool isChecked)
		{
			var e = new UpdateCommandUIEventArgs(button.Id, button.DefaultEnabled || (button.Id != null && button.HasHandlers));
			Guard(() => { button.RaiseUpdate(e); return null; });
			Guard(() => { UIEnvironment.RaiseUpdateCommandUI(button, e); return null; });
			enabled = e.Enabled && Guard(() => GetDisabledReason(button)) == null;
			isChecked = e.Checked;
		}

		internal static string Guard(Func<string> action)
		{
			try
			{
				return action();
			}
			catch (Exception ex)
			{
				ValleTia.StudioAppFramework.StudioAppFrameworkHost.OnExceptionOnce?.Invoke(ex, false);
				return null;
			}
		}

		public static void RaiseUpdateUI(CommandBarButton button, out bool enabled, out bool visible)
		{
			bool isChecked;
			UpdateState(button, out enabled, out isChecked);
			visible = button.Visible;
		}

		/// <summary>The reason a control is disabled, from its own and the global track handlers.</summary>
		internal static string GetDisabledReason(CommandBarControl control)
		{
			var e = new TrackCommandBarControlEventArgs(control.Id);
			(control as CommandBarButton)?.RaiseTrack(e);
			UIEnvironment.RaiseTrackCommandBarControl(control, e);
			return e.DisabledReason;
		}

		public static Task RaiseExecuteCommandAsync(CommandBarButton button)
		{
			if (button.IsEnabled)
				UIEnvironment.RunCommand(button);
			return Task.FromResult(0);
		}
	}
}
