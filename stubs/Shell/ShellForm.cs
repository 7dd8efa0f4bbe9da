// Stand-in for the host UI shell's main form: a plain Windows Forms window with a quick-access
// tool strip, a tab strip for the ribbon tabs (each showing its groups' controls), docked panels of
// tabbed tool windows, a centre area for documents, a backstage panel and a status bar.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudio.Environment
{
	/// <summary>Turns command bar controls into tool strip items that run them.</summary>
	internal static class ShellMenus
	{
		/// <summary>Buttons on screen, whose state is refreshed while the program is idle.</summary>
		internal static readonly List<KeyValuePair<ToolStripItem, CommandBarButton>> Shown = new List<KeyValuePair<ToolStripItem, CommandBarButton>>();

		internal static void Fill(ToolStripItemCollection items, IEnumerable<CommandBarControl> controls, bool inMenu = true)
		{
			foreach (var control in controls.Where(c => c.Visible))
				items.AddRange(CreateItems(control, inMenu).ToArray());
		}

		internal static IEnumerable<ToolStripItem> CreateItems(CommandBarControl control, bool inMenu)
		{
			var items = CreateItemsOf(control, inMenu).ToList();
			if (items.Count == 1 && !inMenu)
			{
				EventHandler update = (s, e) => items[0].Text = control.ToString();
				control.CaptionChanged += update;
				items[0].Disposed += (s, e) => control.CaptionChanged -= update;
			}
			return items;
		}

		static IEnumerable<ToolStripItem> CreateItemsOf(CommandBarControl control, bool inMenu)
		{
			if (control is CommandBarSeparator)
				return new ToolStripItem[] { new ToolStripSeparator() };
			if (control is CommandBarHeader)
				return new ToolStripItem[] { new ToolStripLabel(control.Caption) { Font = new Font(Control.DefaultFont, FontStyle.Bold) } };
			var group = control as CommandBarButtonGroup;
			if (group != null)
			{
				if (inMenu)
					return group.GetItems().SelectMany(c => CreateItems(c, true)).ToList();
				var drop = new ToolStripDropDownButton(control.ToString());
				drop.DropDownItems.Add(new ToolStripSeparator());
				drop.DropDownOpening += (s, e) => { drop.DropDownItems.Clear(); Fill(drop.DropDownItems, group.GetItems()); };
				return new ToolStripItem[] { drop };
			}
			var popup = control as CommandBarPopup;
			if (popup != null)
			{
				ToolStripDropDownItem drop = inMenu ? (ToolStripDropDownItem)new ToolStripMenuItem(popup.ToString()) : new ToolStripDropDownButton(popup.ToString());
				drop.Image = popup.Image;
				var reason = EventDispatcher.Guard(() => EventDispatcher.GetDisabledReason(popup));
				if (reason != null)
				{
					drop.Enabled = false;
					drop.ToolTipText = reason;
				}
				drop.DropDownItems.Add(new ToolStripSeparator());
				drop.DropDownOpening += (s, e) =>
				{
					popup.RaiseUpdateContent();
					drop.DropDownItems.Clear();
					Fill(drop.DropDownItems, popup.ShownControls);
				};
				return new ToolStripItem[] { drop };
			}
			var custom = control as CommandBarCustomControl;
			if (custom != null)
				return custom.Control == null ? new ToolStripItem[0] : new ToolStripItem[] { new ToolStripControlHost(custom.Control) { AutoSize = false, Width = 180 } };
			var button = control as CommandBarButton;
			if (button == null)
				return new ToolStripItem[0];
			ToolStripItem item = inMenu ? (ToolStripItem)new ToolStripMenuItem(button.ToString()) : new ToolStripButton(button.ToString());
			item.Image = button.Image;
			item.Click += (s, e) => UIEnvironment.RunCommand(button);
			Refresh(item, button);
			if (!inMenu)
				Shown.Add(new KeyValuePair<ToolStripItem, CommandBarButton>(item, button));
			return new[] { item };
		}

		/// <summary>The screen tip: the help text, and the reason when the control is disabled.</summary>
		static string ToolTip(CommandBarButton button, bool enabled)
		{
			string reason = null;
			if (!enabled)
				reason = EventDispatcher.Guard(() => EventDispatcher.GetDisabledReason(button));
			return string.Join("\n", new[] { button.HelpText ?? button.ToString(), reason }.Where(t => !string.IsNullOrEmpty(t)));
		}

		internal static void Refresh(ToolStripItem item, CommandBarButton button)
		{
			bool enabled, isChecked;
			EventDispatcher.UpdateState(button, out enabled, out isChecked);
			item.Enabled = enabled;
			item.ToolTipText = ToolTip(button, enabled);
			var check = item as ToolStripButton;
			if (check != null)
				check.Checked = isChecked;
			var menuItem = item as ToolStripMenuItem;
			if (menuItem != null)
				menuItem.Checked = isChecked;
		}
	}

	internal class ShellForm : Form
	{
		readonly ToolStrip _quickAccess = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
		readonly TabControl _ribbon = new TabControl { Dock = DockStyle.Top, Height = 96 };
		readonly Panel _content = new Panel { Dock = DockStyle.Fill };
		readonly Panel _backstage = new Panel { Dock = DockStyle.Fill, Visible = false, BackColor = Color.White };
		readonly FlowLayoutPanel _backstageMenu = new FlowLayoutPanel { Dock = DockStyle.Left, Width = 170, FlowDirection = FlowDirection.TopDown, BackColor = SystemColors.ControlDark };
		readonly Panel _backstagePage = new Panel { Dock = DockStyle.Fill };
		readonly ToolStripStatusLabel _status = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
		readonly Dictionary<WindowGroup, Control> _groupHosts = new Dictionary<WindowGroup, Control>();
		readonly Timer _refreshTimer = new Timer { Interval = 300 };
		bool _selectingTab;

		public ShellForm(string caption, Icon icon)
		{
			Text = caption;
			Icon = icon;
			Size = new Size(1200, 800);
			KeyPreview = true;

			var documents = UIEnvironment.Windows.DocumentGroup;
			_content.Controls.Add(documents.Tabs);
			UIEnvironment.Windows.GroupAdded += (s, g) => AddGroup(s as WindowGroup, g);

			var backstageButton = new ToolStripButton("File") { Font = new Font(Control.DefaultFont, FontStyle.Bold) };
			backstageButton.Click += (s, e) => UIEnvironment.BackstageVisible = !UIEnvironment.BackstageVisible;
			_quickAccess.Items.Add(backstageButton);

			var statusStrip = new StatusStrip();
			statusStrip.MinimumSize = new Size(0, 22);
			statusStrip.Items.Add(_status);

			_backstage.Controls.Add(_backstagePage);
			_backstage.Controls.Add(_backstageMenu);

			Controls.Add(_content);
			Controls.Add(_backstage);
			Controls.Add(_ribbon);
			Controls.Add(_quickAccess);
			Controls.Add(statusStrip);

			_ribbon.SelectedIndexChanged += (s, e) =>
			{
				if (!_selectingTab && _ribbon.SelectedTab != null)
					UIEnvironment.ActiveRibbonTab = (RibbonTab)_ribbon.SelectedTab.Tag;
			};
			UIEnvironment.ActiveRibbonTabChanged += (s, e) => SelectRibbonPage();
			UIEnvironment.BackstageVisibleChanged += (s, e) => ShowBackstage();
			UIEnvironment.ApplicationMenu.ActiveBackstageControlChanged += (s, e) => ShowBackstagePage();
			UIEnvironment.ApplicationMenu.Controls.Changed += (s, e) => BuildBackstageMenu();
			// A station or document that opens (from a backstage page, too) is shown at once.
			Project.ActiveProjectChanged += (s, e) => { if (Project.ActiveProject != null) UIEnvironment.BackstageVisible = false; };
			Window.ActiveWindowChanged += (s, e) => { if (s is DocumentWindow) UIEnvironment.BackstageVisible = false; };
			UIEnvironment.QuickAccessToolBar.Controls.Changed += (s, e) => BuildQuickAccess();
			UIEnvironment.StatusBar.TextChanged += (s, e) => _status.Text = UIEnvironment.StatusBar.Text;
			UIEnvironment.VisualStyle.ThemeChanged += (s, e) => ApplyTheme();

			_refreshTimer.Tick += (s, e) => RefreshStates();
			Application.Idle += (s, e) => UIEnvironment.RaiseIdle();
		}

		/// <summary>Builds the ribbon and the backstage from the loaded command definitions.</summary>
		internal void BuildRibbon()
		{
			foreach (var tab in UIEnvironment.RibbonTabs)
			{
				var page = new TabPage(tab.Caption) { Tag = tab };
				var groups = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false, AutoScroll = true };
				page.Controls.Add(groups);
				foreach (var group in tab.Groups)
				{
					var box = new GroupBox { Text = group.Caption, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, MinimumSize = new Size(60, 66) };
					var strip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.None, Location = new Point(4, 18), AutoSize = true, CanOverflow = false };
					box.Controls.Add(strip);
					groups.Controls.Add(box);
					var g = group;
					Action fill = () =>
					{
						strip.Items.Clear();
						ShellMenus.Fill(strip.Items, g.Controls, false);
					};
					g.Controls.Changed += (s, e) => fill();
					fill();
				}
				tab.VisibleChanged += (s, e) => ShowRibbonPages();
				_ribbonPages.Add(page);
			}
			ShowRibbonPages();
			ApplyTheme();
			BuildQuickAccess();
			BuildBackstageMenu();
			_refreshTimer.Start();
		}

		readonly List<TabPage> _ribbonPages = new List<TabPage>();

		/// <summary>Colours the ribbon and the quick-access toolbar after the theme.</summary>
		void ApplyTheme()
		{
			var color = UIEnvironment.VisualStyle.GetThemeColor(ThemeColor.Background);
			_ribbon.BackColor = _quickAccess.BackColor = color;
			foreach (var page in _ribbonPages)
				page.BackColor = color;
		}

		void ShowRibbonPages()
		{
			_selectingTab = true;
			_ribbon.TabPages.Clear();
			foreach (var page in _ribbonPages.Where(p => ((RibbonTab)p.Tag).Visible))
				_ribbon.TabPages.Add(page);
			_selectingTab = false;
			SelectRibbonPage();
		}

		void SelectRibbonPage()
		{
			var page = _ribbonPages.FirstOrDefault(p => p.Tag == UIEnvironment.ActiveRibbonTab);
			if (page != null && _ribbon.TabPages.Contains(page) && _ribbon.SelectedTab != page)
			{
				_selectingTab = true;
				_ribbon.SelectedTab = page;
				_selectingTab = false;
			}
		}

		void BuildQuickAccess()
		{
			while (_quickAccess.Items.Count > 1)
				_quickAccess.Items.RemoveAt(1);
			ShellMenus.Fill(_quickAccess.Items, UIEnvironment.QuickAccessToolBar.Controls, false);
			var customize = new ToolStripDropDownButton("\u25be") { ToolTipText = "Customize Quick Access Toolbar" };
			customize.DropDownItems.Add(new ToolStripSeparator());
			customize.DropDownOpening += (s, e) =>
			{
				customize.DropDownItems.Clear();
				foreach (var control in UIEnvironment.QuickAccessCandidates.Select(id => UIEnvironment.CommandBarControls[id]).Where(c => c != null))
				{
					var item = new ToolStripMenuItem(control.ToString()) { Checked = UIEnvironment.QuickAccessToolBar.Controls.Contains(control) };
					item.Click += (s2, e2) =>
					{
						if (UIEnvironment.QuickAccessToolBar.Controls.Contains(control))
							UIEnvironment.QuickAccessToolBar.Controls.Remove(control);
						else
							UIEnvironment.QuickAccessToolBar.Controls.Add(control);
					};
					customize.DropDownItems.Add(item);
				}
			};
			_quickAccess.Items.Add(customize);
			var search = UIEnvironment.CommandBarControls["QuickAccess"] as CommandBarCustomControl;
			if (search != null && search.Control != null)
				_quickAccess.Items.Add(new ToolStripControlHost(search.Control) { Alignment = ToolStripItemAlignment.Right, AutoSize = false, Width = 180 });
		}

		void BuildBackstageMenu()
		{
			_backstageMenu.Controls.Clear();
			var back = new Button { Text = "\u2190", Width = 40 };
			back.Click += (s, e) => UIEnvironment.BackstageVisible = false;
			_backstageMenu.Controls.Add(back);
			foreach (var control in UIEnvironment.ApplicationMenu.Controls)
			{
				var button = new Button { Text = control.ToString(), Width = 160, Height = 32, TextAlign = ContentAlignment.MiddleLeft, FlatStyle = FlatStyle.Flat, Tag = control };
				var c = control;
				button.Click += (s, e) =>
				{
					if (c is CommandBarCustomControl)
						UIEnvironment.ApplicationMenu.ActiveBackstageControl = c;
					else if (c is CommandBarButton)
					{
						UIEnvironment.BackstageVisible = false;
						UIEnvironment.RunCommand((CommandBarButton)c);
					}
				};
				_backstageMenu.Controls.Add(button);
			}
		}

		void ShowBackstage()
		{
			_backstage.Visible = UIEnvironment.BackstageVisible;
			if (UIEnvironment.BackstageVisible)
			{
				_backstage.BringToFront();
				ShowBackstagePage();
			}
		}

		void ShowBackstagePage()
		{
			var page = (UIEnvironment.ApplicationMenu.ActiveBackstageControl as CommandBarCustomControl)?.Control;
			if (_backstagePage.Controls.Count == 1 && _backstagePage.Controls[0] == page)
				return;
			_backstagePage.Controls.Clear();
			if (page != null)
			{
				page.Dock = DockStyle.Fill;
				_backstagePage.Controls.Add(page);
			}
		}

		/// <summary>Docks a new group of tool windows, beside another group or at the side of the centre area.</summary>
		void AddGroup(WindowGroup relativeTo, WindowGroup group)
		{
			Control parent = relativeTo != null ? _groupHosts[relativeTo] : _content;
			var host = new Panel { Dock = group.Dock, Size = new Size(250, 200) };
			var splitter = new Splitter { Dock = group.Dock };
			host.Controls.Add(group.Tabs);
			group.Changed += (s, e) => host.Visible = splitter.Visible = group.Tabs.TabPages.Count > 0;
			group.Changed += (s, e) => SizeGroup(group, host);
			parent.Controls.Add(splitter);
			parent.Controls.Add(host);
			(relativeTo != null ? relativeTo.Tabs : UIEnvironment.Windows.DocumentGroup.Tabs).BringToFront();
			_groupHosts[group] = host;
		}

		/// <summary>A group starts at the preferred size of its first window.</summary>
		void SizeGroup(WindowGroup group, Control host)
		{
			if (host.Tag != null)
				return;
			var window = group.Windows.FirstOrDefault();
			if (window == null || window.PreferredSize.IsEmpty)
				return;
			host.Tag = window;
			if (group.Dock == DockStyle.Left || group.Dock == DockStyle.Right)
				host.Width = window.PreferredSize.Width;
			else
				host.Height = window.PreferredSize.Height;
		}

		internal IEnumerable<KeyValuePair<int, int>> GroupSizes()
		{
			var groups = UIEnvironment.Windows.Groups;
			return groups.Select((g, i) => new KeyValuePair<int, int>(i, IsVertical(g) ? _groupHosts[g].Width : _groupHosts[g].Height));
		}

		internal void SetGroupSize(int index, int size)
		{
			var groups = UIEnvironment.Windows.Groups;
			if (index >= groups.Count)
				return;
			var host = _groupHosts[groups[index]];
			host.Tag = this;
			if (IsVertical(groups[index]))
				host.Width = size;
			else
				host.Height = size;
		}

		static bool IsVertical(WindowGroup g) { return g.Dock == DockStyle.Left || g.Dock == DockStyle.Right; }

		/// <summary>Refreshes the enabled and checked state of the controls on screen.</summary>
		void RefreshStates()
		{
			ShellMenus.Shown.RemoveAll(kv => kv.Key.IsDisposed || kv.Key.Owner == null);
			foreach (var kv in ShellMenus.Shown.ToList())
			{
				kv.Key.Owner.ShowItemToolTips = UIEnvironment.ShowScreenTips;
				if (kv.Key.Owner.Visible)
					ShellMenus.Refresh(kv.Key, kv.Value);
			}
			foreach (Button button in _backstageMenu.Controls.OfType<Button>().Where(b => b.Tag is CommandBarCustomControl))
				button.Enabled = ((CommandBarCustomControl)button.Tag).Enabled;
			UIEnvironment.Windows.DocumentGroup.Tabs.Multiline = UIEnvironment.GroupDocumentWindows;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.KeyCode == Keys.F1)
			{
				e.Handled = ValleTia.StudioAppFramework.StudioAppFrameworkHost.ForwardHelp();
			}
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (!e.Cancel)
				e.Cancel = !UIEnvironment.RaiseExiting();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			_refreshTimer.Stop();
			UIEnvironment.RaiseExited();
			base.OnFormClosed(e);
		}

		protected override void WndProc(ref Message m)
		{
			const int WM_COPYDATA = 0x4A;
			if (m.Msg == WM_COPYDATA && ValleTia.StudioAppFramework.StudioAppFrameworkHost.OnCopyData != null)
				ValleTia.StudioAppFramework.StudioAppFrameworkHost.OnCopyData(m.LParam);
			base.WndProc(ref m);
		}
	}

	/// <summary>The options dialog: the registered pages in a tree of their groups, with OK, Cancel and Defaults.</summary>
	internal class OptionsDialog : Form
	{
		readonly List<IOptionsPage> _pages;
		readonly TreeView _tree = new TreeView { Dock = DockStyle.Left, Width = 200, HideSelection = false };
		readonly Panel _pagePanel = new Panel { Dock = DockStyle.Fill, AutoScroll = true };

		public OptionsDialog(IEnumerable<Type> pageTypes, string pageId)
		{
			Text = "Options";
			Size = new Size(780, 560);
			StartPosition = FormStartPosition.CenterParent;
			_pages = pageTypes.Select(t => (IOptionsPage)Activator.CreateInstance(t)).ToList();
			foreach (var page in _pages)
			{
				page.Reset();
				var group = _tree.Nodes[page.GroupCaption] ?? _tree.Nodes.Add(page.GroupCaption, page.GroupCaption);
				group.Nodes.Add(new TreeNode(page.Caption) { Tag = page });
			}
			_tree.ExpandAll();
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40 };
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var ok = new Button { Text = "OK" };
			var defaults = new Button { Text = "Defaults" };
			ok.Click += (s, e) => Apply();
			defaults.Click += (s, e) => SelectedPage?.SetDefault();
			buttons.Controls.AddRange(new Control[] { cancel, ok, defaults });
			AcceptButton = ok;
			CancelButton = cancel;
			Controls.Add(_pagePanel);
			Controls.Add(_tree);
			Controls.Add(buttons);
			_tree.AfterSelect += (s, e) => ShowPage();
			SelectPage(_pages.FirstOrDefault(p => p.Id == pageId) ?? _pages.FirstOrDefault());
		}

		internal IOptionsPage SelectedPage { get { return _tree.SelectedNode?.Tag as IOptionsPage; } }

		internal void SelectPage(IOptionsPage page)
		{
			_tree.SelectedNode = _tree.Nodes.Cast<TreeNode>().SelectMany(g => g.Nodes.Cast<TreeNode>()).FirstOrDefault(n => n.Tag == page);
		}

		void ShowPage()
		{
			_pagePanel.Controls.Clear();
			if (SelectedPage != null)
			{
				SelectedPage.PageControl.Dock = DockStyle.Fill;
				_pagePanel.Controls.Add(SelectedPage.PageControl);
			}
		}

		/// <summary>Applies the modified pages and closes, unless a page has errors.</summary>
		internal void Apply()
		{
			var failing = _pages.FirstOrDefault(p => p.HasErrors());
			if (failing != null)
			{
				SelectPage(failing);
				return;
			}
			foreach (var page in _pages.Where(p => p.Modified))
				page.Apply();
			DialogResult = DialogResult.OK;
		}
	}
}
