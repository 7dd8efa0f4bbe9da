/*
 * Starts the program on a fresh data folder and drives its backstage pages from step methods that
 * raise the protected mouse and click handlers of controls through reflection, then asserts on
 * what the steps recorded. Each step method hands a list of lambdas to Steps, which runs the
 * current one on each call and moves on when it returns true. Until lets a lambda wait for the
 * interface, with a deadline per step; the _step index and the recorded "deadline" carry this
 * progress between calls. Private fields are read by reflection: a command list's _items, a print
 * page's _pages and a popup's Menu. The print test starts a cupsd of its own and the help test
 * serves a news feed through HttpListener.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using RobotStudio.Backstage;
using ValleTia.FileCommands;
using ValleTia.GUISupport;
using ValleTia.Support;
using Xunit;

namespace RobotStudio.Tests
{
	/// <summary>The backstage pages, opened from the application menu of the running program.</summary>
	public class BackstageTests : ProgramScript
	{
		/// <summary>
		/// The control of a backstage tab's custom control; PreviewOutputWindow's tool lambda
		/// allows for it being null.
		/// </summary>
		static Control Page(string id) { return CommandBarCustomControl.FromID(id).Control; }

		/// <summary>
		/// The backstage is made visible before the page is selected, so the page shows in an open
		/// backstage.
		/// </summary>
		static void Show(string id)
		{
			UIEnvironment.BackstageVisible = true;
			UIEnvironment.ApplicationMenu.ActiveBackstageControl = CommandBarCustomControl.FromID(id);
		}

		/// <summary>
		/// Reads the private _items field by reflection on every call, so repeated checks under
		/// Until see the current items.
		/// </summary>
		static List<BackstageCommandListItem> Items(BackstageCommandList list)
		{
			return (List<BackstageCommandListItem>)typeof(BackstageCommandList).GetField("_items", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(list);
		}

		/// <summary>
		/// First item with that caption, or null, which lets Until wait for an item to appear or to
		/// go.
		/// </summary>
		static BackstageCommandListItem Item(BackstageCommandList list, string caption)
		{
			return Items(list).FirstOrDefault(i => i.Caption == caption);
		}

		/// <summary>
		/// Calls a protected Control handler such as OnMouseDown by name, choosing the overload
		/// whose one parameter has exactly the type of e, so the control reacts as to real input.
		/// </summary>
		static void Raise(Control control, string handler, EventArgs e)
		{
			typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
		}

		/// <summary>
		/// Each handler gets one event at x 5 and y item.Pos + 2, just inside the item's top edge.
		/// The scroll offset is not added, so ShowHelp, which scrolls, raises its click itself.
		/// </summary>
		static void Mouse(BackstageCommandList list, BackstageCommandListItem item, MouseButtons button, params string[] handlers)
		{
			foreach (var handler in handlers)
				Raise(list, handler, new MouseEventArgs(button, 1, 5, item.Pos + 2, 0));
		}

		/// <summary>The context menu on screen (Mono keeps every tool strip in a list).</summary>
		static ToolStripItem MenuItem(string text)
		{
			// The static toolstrips list holds weak references; collected entries give a null
			// Target, which OfType drops.
			var strips = (List<WeakReference>)typeof(ToolStripManager).GetField("toolstrips", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			// The last visible context menu is taken as the one just opened; First throws if it
			// has no item with that text, which fails the step.
			return strips.Select(w => w.Target).OfType<ContextMenuStrip>().Last(m => m.Visible).Items.Cast<ToolStripItem>().First(i => i.Text == text);
		}

		/// <summary>True once the condition holds; a step that waits fails after 20 seconds.</summary>
		static bool Until(Func<bool> condition)
		{
			// The deadline is set on the first wait of a step and cleared by Steps when the step
			// succeeds, so every step gets its own 20 seconds.
			if (AppDomain.CurrentDomain.GetData("deadline") == null)
				Record("deadline", DateTime.Now.AddSeconds(20));
			if (condition())
				return true;
			// Throwing stops a step that would otherwise wait forever.
			if (DateTime.Now > (DateTime)AppDomain.CurrentDomain.GetData("deadline"))
				throw new TimeoutException();
			return false;
		}

		/// <summary>
		/// Index into the list given to Steps; it only grows.
		/// </summary>
		static int _step;

		/// <summary>Runs the steps one after the other, each until it returns true.</summary>
		static bool Steps(params Func<bool>[] steps)
		{
			// Only the current step runs on a call, so the next step starts on the following call
			// even when this one succeeds at once; three steps that each succeed at once make
			// Steps return true on the third call.
			if (steps[_step]())
			{
				// Clearing the deadline lets the next step's first Until set a fresh one.
				Record("deadline", null);
				_step++;
			}
			// True once the last step has succeeded and _step equals the number of steps.
			return _step == steps.Length;
		}

		// New, then Info: the start page creates an empty station that Info describes and saves;
		// a program module from a template then turns Info into the text document's page.

		static bool CreateStationAndTextDocument(int idle)
		{
			// The New page holds both lists, found by their names: the commands on the left and
			// the templates on the right.
			var newList = All<BackstageCommandList>(Page("BackstageTabNew")).First(l => l.Name == "Backstage_New_CmdList_Left");
			var templates = All<BackstageCommandList>(Page("BackstageTabNew")).First(l => l.Name == "Backstage_Help_CmdList_Right");
			var infoTab = CommandBarCustomControl.FromID("BackstageTabInfo");
			return Steps(
				() =>
				{
					UIEnvironment.BackstageVisible = true;
					// The start page and the Info tab's state are read before any station exists;
					// the test expects New and a disabled Info.
					Record("startPage", UIEnvironment.ApplicationMenu.ActiveBackstageControl.Id);
					Record("infoBefore", infoTab.Enabled);
					return true;
				},
				() => Until(() => Item(newList, "Empty Station") != null),
				() =>
				{
					// Pressing and releasing on Empty Station selects it, then the page's only
					// BackstageButton is clicked to create the station.
					Mouse(newList, Item(newList, "Empty Station"), MouseButtons.Left, "OnMouseDown", "OnMouseUp");
					Raise(All<BackstageButton>(Page("BackstageTabNew")).Single(), "OnClick", EventArgs.Empty);
					Record("project", Project.ActiveProject?.Name);
					// The test expects creating to close the backstage, and reopening it to show
					// Info.
					Record("closedOnCreate", !UIEnvironment.BackstageVisible);
					UIEnvironment.BackstageVisible = true;
					Record("reopened", UIEnvironment.ApplicationMenu.ActiveBackstageControl.Id);
					var info = Page("BackstageTabInfo");
					Record("infoHeader", All<BackstageHeader>(info).First().Text);
					// Typing in the first text box of the info control is expected to mark the
					// project dirty and set the author that the save writes.
					All<TextBox>(All<ProjectInfoControl>(info).Single()).First().Text = "Ann";
					Record("dirty", Project.ActiveProject.IsDirty);
					// The project folder may not exist in a fresh data folder, so it is created
					// before saving.
					string path = Path.Combine(AppConfiguration.UserProjectDirectory, "Station1.rsstn");
					Directory.CreateDirectory(AppConfiguration.UserProjectDirectory);
					FileCommandServices.Save(Project.ActiveProject, path);
					// Result blocks until the document info of the saved file has been read.
					Record("savedAuthor", DocumentInfo.FromFileAsync(path).Result.Author);
					Record("dirtyAfterSave", Project.ActiveProject.IsDirty);
					// Back on New, a click on Program Module fills the template list, which the
					// next step waits for.
					Show("BackstageTabNew");
					Mouse(newList, Item(newList, "Program Module"), MouseButtons.Left, "OnMouseDown", "OnMouseUp");
					return true;
				},
				() => Until(() => Item(templates, "Program Module") != null),
				() =>
				{
					// Each template is recorded as caption:text.
					Record("templates", string.Join(",", Items(templates).Select(i => i.Caption + ":" + i.Text)));
					// Clicking System Module is expected to open an editor window named after the
					// template with .sys.
					Mouse(templates, Item(templates, "System Module"), MouseButtons.Left, "OnMouseDown", "OnMouseUp");
					Record("editor", Window.ActiveWindow.Caption);
					UIEnvironment.BackstageVisible = true;
					// With a text document active, Info is expected to be a BackstageTextDocInfo
					// page headed by the document's file name.
					Record("textInfo", infoTab.Control.GetType().Name + ":" + All<BackstageHeader>(infoTab.Control).First().Text);
					return true;
				});
		}

		[Fact]
		public void NewCreatesAStationThatInfoDescribesAndATemplateOpensATextDocument()
		{
			var run = ProgramRun.Run(ProgramRun.NewDataDirectory(), typeof(BackstageTests), nameof(StoreLicenceStatus), nameof(CreateStationAndTextDocument));

			Assert.Equal("BackstageTabNew", run.GetData("startPage"));
			Assert.False((bool)run.GetData("infoBefore"));
			Assert.Equal("Station1", run.GetData("project"));
			Assert.True((bool)run.GetData("closedOnCreate"));
			Assert.Equal("BackstageTabInfo", run.GetData("reopened"));
			// InformationAbout is a format string filled with the station's name.
			Assert.Equal(string.Format(MainResource.InformationAbout, "Station1"), run.GetData("infoHeader"));
			Assert.True((bool)run.GetData("dirty"));
			Assert.Equal("Ann", run.GetData("savedAuthor"));
			Assert.False((bool)run.GetData("dirtyAfterSave"));
			Assert.Equal("Program Module:A program module with an empty main routine.,System Module:A system module, kept on the controller when programs change.", run.GetData("templates"));
			Assert.Equal("System Module.sys", run.GetData("editor"));
			Assert.Equal("BackstageTextDocInfo:System Module.sys", run.GetData("textInfo"));
		}

		// Recent: a saved station is listed with its details and opens on a click, a missing one is
		// disabled and removed from its context menu; Info then lists the station's related items.

		static void StoreRecentStations()
		{
			StoreLicenceStatus();
			string dir = AppConfiguration.UserProjectDirectory;
			Directory.CreateDirectory(dir);
			string station = Path.Combine(dir, "Cell.rsstn");
			// A station file with document info for the details and four related items; the test
			// expects them in Info as System:Controller1, Library:Table.rslib, GeoLink:Fixture and
			// DocRef:Layout.pdf, so Table is listed by its library file and Fixture by its name.
			new XElement("Station", new XAttribute("name", "Cell"),
				new XElement("DocumentInfo", new XAttribute("Author", "Ann"), new XAttribute("Title", "Cell"), new XAttribute("Revision", "2"), new XAttribute("Comments", "")),
				new XElement("Controller", new XAttribute("name", "Controller1"), new XAttribute("systemPath", Path.Combine(dir, "Controller1"))),
				new XElement("Component", new XAttribute("name", "Table"), new XAttribute("library", Path.Combine(dir, "Table.rslib")), new XAttribute("source", "")),
				new XElement("Component", new XAttribute("name", "Fixture"), new XAttribute("library", ""), new XAttribute("source", Path.Combine(dir, "Fixture.sat"))),
				new XElement("Document", new XAttribute("type", "Reference"), new XAttribute("visible", true), new XAttribute("url", Path.Combine(dir, "Layout.pdf")))).Save(station);
			// The recent list holds the saved station and a path with no file behind it.
			AppConfiguration.SetMRUList("Project", new[] { station, Path.Combine(dir, "Missing.rsstn") });
		}

		static bool OpenRecentStation(int idle)
		{
			// The Recent page must have exactly one command list and one details control, or
			// Single fails the step.
			var list = All<BackstageCommandList>(Page("BackstageTabRecent")).Single();
			var details = All<ProjectInfoControl>(Page("BackstageTabRecent")).Single();
			return Steps(
				() =>
				{
					Show("BackstageTabRecent");
					return true;
				},
				() => Until(() => Item(list, "Missing.rsstn") != null && !Item(list, "Missing.rsstn").Enabled),
				() =>
				{
					// The list's heading is recorded too, as its first item, enabled.
					Record("recent", string.Join(",", Items(list).Select(i => i.Caption + ":" + i.Enabled)));
					// A right-button move and release over the missing station opens its context
					// menu.
					Mouse(list, Item(list, "Missing.rsstn"), MouseButtons.Right, "OnMouseMove", "OnMouseUp");
					// The Open entry is expected to be disabled for a missing file.
					Record("openMissing", MenuItem(MainResource.BackstageOpenItem).Enabled);
					// Remove is expected to take the missing station out of the list and out of
					// the recent list, which ends as Cell.rsstn alone.
					MenuItem(MainResource.BackstageRemoveItem).PerformClick();
					// Moving over Cell.rsstn with no button shows its details; the next step waits
					// for the author read from its file.
					Mouse(list, Item(list, "Cell.rsstn"), MouseButtons.None, "OnMouseMove");
					return true;
				},
				() => Until(() => details.Author == "Ann" && Item(list, "Missing.rsstn") == null),
				() =>
				{
					Record("details", details.Author + "," + details.Revision);
					// A left click on Cell.rsstn is expected to open the station with its author.
					Mouse(list, Item(list, "Cell.rsstn"), MouseButtons.Left, "OnMouseDown", "OnMouseUp");
					Record("opened", Project.ActiveProject?.Name + "," + Project.ActiveProject?.DocumentInfo.Author);
					UIEnvironment.BackstageVisible = true;
					// Info's one ListView lists related items, recorded as group:name.
					var related = All<ListView>(Page("BackstageTabInfo")).Single();
					Record("related", string.Join(",", related.Items.Cast<ListViewItem>().Select(i => i.Group.Name + ":" + i.Text)));
					Record("mru", string.Join(",", AppConfiguration.GetMRUList("Project").Select(Path.GetFileName)));
					return true;
				});
		}

		[Fact]
		public void RecentListsAndOpensStationsAndDisablesAMissingOne()
		{
			var run = ProgramRun.Run(ProgramRun.NewDataDirectory(), typeof(BackstageTests), nameof(StoreRecentStations), nameof(OpenRecentStation));

			Assert.Equal(MainResource.RecentStations + ":True,Cell.rsstn:True,Missing.rsstn:False", run.GetData("recent"));
			Assert.False((bool)run.GetData("openMissing"));
			Assert.Equal("Ann,2", run.GetData("details"));
			Assert.Equal("Cell,Ann", run.GetData("opened"));
			Assert.Equal("System:Controller1,Library:Table.rslib,GeoLink:Fixture,DocRef:Layout.pdf", run.GetData("related"));
			Assert.Equal("Cell.rsstn", run.GetData("mru"));
		}

		// Print: the Output window's rows previewed page by page on the printer of a print server
		// of the test's own.

		static bool PreviewOutputWindow(int idle)
		{
			var page = Page("BackstageTabPrint");
			// Finds a toolbar item by the start of its text, since the page item's text also holds
			// the numbers of PrintPage.
			Func<string, ToolStripItem> tool = text => page == null ? null : All<ToolBarControl>(page).SelectMany(t => t.Items.Cast<ToolStripItem>()).FirstOrDefault(i => i.Text.StartsWith(text));
			return Steps(
				() =>
				{
					// The 150 messages are meant to need more than one page; the test asserts more
					// than one.
					for (int i = 0; i < 150; i++)
						Logger.AddMessage(new LogMessage("Message " + i));
					// Output is made the active window, whose rows the Print page previews.
					Window.ActiveWindow = UIEnvironment.Windows["Output"];
					return true;
				},
				() =>
				{
					Show("BackstageTabPrint");
					Record("first", tool("Page").Text);
					// The page count comes from the private _pages array of the print page.
					Record("pages", ((Array)typeof(BackstagePrint).GetField("_pages", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page)).Length);
					// The test expects PrinterProperties to be enabled with the server's Preview
					// printer present.
					Record("printerProperties", CommandBarButton.FromID("PrinterProperties").IsEnabled);
					return true;
				},
				() => Until(() => tool("Next").Enabled),
				() =>
				{
					tool("Next").PerformClick();
					Record("second", tool("Page").Text);
					return true;
				});
		}

		[Fact]
		public void PrintPreviewsTheOutputWindowPageByPage()
		{
			string dir = ProgramRun.NewDataDirectory();
			// The server runs only for this run: it is stopped in finally even if the run throws.
			var server = StartPrintServer(dir);
			AppDomain run;
			try
			{
				run = ProgramRun.Run(dir, typeof(BackstageTests), nameof(StoreLicenceStatus), nameof(PreviewOutputWindow));
			}
			finally
			{
				// CUPS_SERVER is cleared first, since the variable holds for the whole process and
				// would point later code at a dead socket.
				Environment.SetEnvironmentVariable("CUPS_SERVER", null);
				server.Kill();
				server.WaitForExit();
			}

			// PrintPage is a format of the page number and the page count, so the first page reads
			// as PrintPage with 1 and pages.
			int pages = (int)run.GetData("pages");
			Assert.True(pages > 1);
			Assert.Equal(string.Format(MainResource.PrintPage, 1, pages), run.GetData("first"));
			Assert.True((bool)run.GetData("printerProperties"));
			Assert.Equal(string.Format(MainResource.PrintPage, 2, pages), run.GetData("second"));
		}

		/// <summary>A print server (cupsd) on a socket of its own, with one printer, for the program's printer settings.</summary>
		static Process StartPrintServer(string dir)
		{
			dir = Path.Combine(dir, "cups");
			Directory.CreateDirectory(dir);
			// The server only listens on a socket file inside the folder.
			File.WriteAllText(Path.Combine(dir, "cupsd.conf"), "Listen " + dir + "/socket\n");
			// Root, state, cache and request folders are the folder itself and the four log and
			// printcap files lie inside it, so the server touches no system folders; for example
			// the line "ErrorLog <dir>/ErrorLog".
			File.WriteAllText(Path.Combine(dir, "files.conf"), string.Join("\n", new[] { "ServerRoot", "StateDir", "CacheDir", "RequestRoot" }.Select(k => k + " " + dir)
				.Concat(new[] { "ErrorLog", "AccessLog", "PageLog", "Printcap" }.Select(k => k + " " + dir + "/" + k))) + "\n");
			// One printer, Preview, that accepts jobs and writes them to /dev/null.
			File.WriteAllText(Path.Combine(dir, "printers.conf"), "<Printer Preview>\nAccepting Yes\nDeviceURI file:///dev/null\n</Printer>\n");
			// -f keeps cupsd in the foreground, so the started process is the server that Kill
			// stops; -c and -s name the two configuration files.
			var server = Process.Start(new ProcessStartInfo("/usr/sbin/cupsd", "-f -c " + dir + "/cupsd.conf -s " + dir + "/files.conf") { UseShellExecute = false });
			// Waits up to 100 times 50 ms, 5 seconds, for the socket file to appear.
			for (int i = 0; i < 100 && !File.Exists(dir + "/socket"); i++)
				Thread.Sleep(50);
			// CUPS_SERVER tells the CUPS client, and so the run's printing, which server to use.
			Environment.SetEnvironmentVariable("CUPS_SERVER", dir + "/socket");
			return server;
		}

		// Share and Online: the start-page option opens Online first with its recent controllers,
		// which are removed from their context menu; the Limited menu always opens on Online, and
		// its Print entry has a page that activates after another page is disposed.

		static void StoreRecentControllers()
		{
			StoreLicenceStatus();
			// The start page option is expected to open the backstage on Online.
			Options.SetValue("RobotStudio", "Backstage.StartPage", "BackstageTabOnline");
			// Two recent controllers stored as XML under Controller.Recent; the test expects the
			// first to be reported as not found at its address.
			Options.SetValue("RobotStudio", "Controller.Recent", new XElement("RecentControllers",
				new XElement("Controller", new XAttribute("id", Guid.NewGuid()), new XAttribute("system", "Cell1"), new XAttribute("name", "IRC1"), new XAttribute("address", "127.0.0.2")),
				new XElement("Controller", new XAttribute("id", Guid.NewGuid()), new XAttribute("system", "Cell2"), new XAttribute("name", "IRC2"), new XAttribute("address", "127.0.0.3"))).ToString());
		}

		static bool ShareAndOnline(int idle)
		{
			// The right list of the Online page holds the recent controllers under a heading item.
			var online = All<BackstageCommandList>(Page("BackstageTabOnline")).First(l => l.Name == "Backstage_Online_CmdList_Right");
			Func<BackstageCommandList, string> captions = list => string.Join(",", Items(list).Select(i => i.Caption + ":" + i.Enabled));
			return Steps(
				() =>
				{
					UIEnvironment.BackstageVisible = true;
					Record("startPage", UIEnvironment.ApplicationMenu.ActiveBackstageControl.Id);
					// Three items: the heading and the two controllers.
					return Until(() => Items(online).Count == 3);
				},
				() =>
				{
					// Item 1 is the first controller; its Text is expected to be the not-found
					// status with its address.
					Record("controllers", captions(online) + "," + Items(online)[1].Text);
					Mouse(online, Items(online)[1], MouseButtons.Right, "OnMouseMove", "OnMouseUp");
					// Try Connect is expected to close the backstage, so Online is shown again
					// before the next context menu.
					MenuItem(MainResource.BackstageOnlineTryConnect).PerformClick();
					Record("backstageAfterConnect", UIEnvironment.BackstageVisible);
					Show("BackstageTabOnline");
					Mouse(online, Items(online)[1], MouseButtons.Right, "OnMouseMove", "OnMouseUp");
					// Remove drops the first controller, leaving the heading and Cell2.
					MenuItem(MainResource.BackstageRemoveItem).PerformClick();
					return true;
				},
				() => Until(() => Items(online).Count == 2),
				() =>
				{
					Record("remaining", captions(online));
					Show("BackstageTabShare");
					// The Share page is expected to list two commands, Unpack and Work enabled and
					// Record Application disabled.
					return Until(() => Items(All<BackstageCommandList>(Page("BackstageTabShare")).Single()).Count == 2);
				},
				() =>
				{
					Record("share", captions(All<BackstageCommandList>(Page("BackstageTabShare")).Single()));
					// The current Share page is kept so it can be disposed after the menu is
					// rebuilt.
					var replaced = Page("BackstageTabShare");
					// The menu is rebuilt at the Limited level: its controls are cleared, New is
					// set as the start page and Initialize runs again.
					AppConfiguration.FeatureLevel = FeatureLevel.Limited;
					UIEnvironment.ApplicationMenu.Controls.Clear();
					// As at a start at that level, Print has no page yet.
					CommandBarCustomControl.FromID("BackstageTabPrint").Control = null;
					Options.SetValue("RobotStudio", "Backstage.StartPage", "BackstageTabNew");
					BackstageSetup.Initialize();
					// Records the menu's ids in order and the active page; the test expects no
					// New, Recent or Share and Online active although New is the start page.
					Record("limited", string.Join(",", UIEnvironment.ApplicationMenu.Controls.Select(c => c.Id)) + ":" + UIEnvironment.ApplicationMenu.ActiveBackstageControl.Id);
					// A replaced page is disposed; the others still get their activation.
					replaced.Dispose();
					Show("BackstageTabPrint");
					// Records true only if Print now has a BackstagePrint page with at least one
					// command list.
					Record("limitedPrint", Page("BackstageTabPrint") is BackstagePrint print && All<BackstageCommandList>(print).Any());
					return true;
				});
		}

		[Fact]
		public void OnlineListsAndRemovesRecentControllersAndShareListsItsCommands()
		{
			var run = ProgramRun.Run(ProgramRun.NewDataDirectory(), typeof(BackstageTests), nameof(StoreRecentControllers), nameof(ShareAndOnline));

			Assert.Equal("BackstageTabOnline", run.GetData("startPage"));
			// ControllerNameFormat is filled with the system and the controller name.
			string cell1 = string.Format(MainResource.ControllerNameFormat, "Cell1", "IRC1");
			Assert.Equal(MainResource.RecentControllers + ":True," + cell1 + ":False," + string.Format(MainResource.ControllerNameFormat, "Cell2", "IRC2") + ":False,"
				+ string.Format(MainResource.BackstageOnlineCtrlStatus, MainResource.ControllerAvailabilityNotFound, "127.0.0.2"), run.GetData("controllers"));
			Assert.False((bool)run.GetData("backstageAfterConnect"));
			Assert.Equal(MainResource.RecentControllers + ":True," + string.Format(MainResource.ControllerNameFormat, "Cell2", "IRC2") + ":False", run.GetData("remaining"));
			Assert.Equal("Unpack and Work:True,Record Application:False", run.GetData("share"));
			Assert.Equal("FileSave,FileSaveAs,FileOpen,FileClose,BackstageTabInfo,BackstageTabPrint,BackstageTabOnline,BackstageTabHelp,Options,FileExit:BackstageTabOnline", run.GetData("limited"));
			Assert.True((bool)run.GetData("limitedPrint"));
		}

		// Help: the help commands, the About box and the news of a feed served on this machine,
		// then the same news from the cache while the feed is gone; the package documentation popup
		// opens below its item in a scrolled list.

		const string Feed = "<rss version=\"2.0\"><channel><title>News</title><item><title>Robots &amp;amp; cells</title>" +
			"<pubDate>Mon, 02 Mar 2026 12:00:00 GMT</pubDate><description>&lt;p&gt;New &lt;b&gt;release&lt;/b&gt;&lt;/p&gt;</description>" +
			"<link>http://127.0.0.1:8080/news/1</link></item></channel></rss>";

		static bool ShowHelp(int idle)
		{
			// The second step waits until a help text box shows the feed's title and the command
			// list has items.
			return Steps(
				() =>
				{
					Show("BackstageTabHelp");
					return true;
				},
				() => Until(() => All<RichTextBoxEx>(Page("BackstageTabHelp")).Any(b => b.Text.Contains("Robots")) && Items(All<BackstageCommandList>(Page("BackstageTabHelp")).Single()).Any()),
				() =>
				{
					var page = Page("BackstageTabHelp");
					// In the first run the cache says Old, so Robots shows that the feed was read;
					// in the second run it shows the cache was rewritten with the feed.
					Record("news", All<RichTextBoxEx>(page).Single(b => b.Text.Contains("Robots")).Text.Trim());
					// The About text is taken from the first rich text box of the page.
					Record("about", All<RichTextBoxEx>(page).First().Text);
					Record("commands", string.Join(",", Items(All<BackstageCommandList>(page).Single()).Select(i => i.Caption)));
					// A window 470 pixels high is meant to make the help list scroll, which the
					// next step waits for.
					UIEnvironment.MainWindow.Height = 470;
					return true;
				},
				() => Until(() => All<BackstageCommandList>(Page("BackstageTabHelp")).Single().VerticalScroll.Visible),
				() =>
				{
					// In the smaller window the list scrolls; the popup still opens right below its item.
					var list = All<BackstageCommandList>(Page("BackstageTabHelp")).Single();
					// Read back, AutoScrollPosition gives a negative Y for a scrolled panel, as
					// Windows Forms does.
					list.AutoScrollPosition = new System.Drawing.Point(0, 100);
					var item = Item(list, "Package Documentation");
					// The item's y in the visible list is Pos plus that negative offset.
					int y = item.Pos + list.AutoScrollPosition.Y;
					Raise(list, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, y + 2, 0));
					// Reads the private Menu of the gallery popup that the click opened.
					var menu = (ContextMenuStrip)typeof(CommandBarPopup).GetProperty("Menu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(CommandBarPopup.FromID("BackstageHelpGallery"));
					// Records the scroll Y and the gap from the item's bottom edge on screen to
					// the menu's top, such as "-100:0" when the full 100 pixels scroll.
					Record("popup", list.AutoScrollPosition.Y + ":" + (menu.Top - list.PointToScreen(new System.Drawing.Point(0, y + item.Height)).Y));
					menu.Close();
					return true;
				});
		}

		[Fact]
		public void HelpShowsTheAboutBoxAndTheNewsOfTheFeedAndThenOfItsCache()
		{
			string dir = ProgramRun.NewDataDirectory();
			// The cache starts with Old in place of Robots and a write time five hours back; the
			// test expects the first run to replace it with the served feed.
			string cache = Path.Combine(dir, "Common", "News.xml");
			Directory.CreateDirectory(Path.GetDirectoryName(cache));
			File.WriteAllText(cache, Feed.Replace("Robots", "Old"));
			File.SetLastWriteTime(cache, DateTime.Now.AddHours(-5));
			AppDomain first;
			// The listener serves during the first run only and is disposed before the second,
			// which must then take the news from the cache.
			using (var listener = new HttpListener())
			{
				listener.Prefixes.Add("http://127.0.0.1:8080/news/");
				listener.Start();
				// BeginGetContext is called once, so only the first request is answered.
				listener.BeginGetContext(r =>
				{
					// An ObjectDisposedException from a listener disposed before any request came
					// is caught and ignored.
					try
					{
						var response = listener.EndGetContext(r).Response;
						var body = System.Text.Encoding.UTF8.GetBytes(Feed);
						response.OutputStream.Write(body, 0, body.Length);
						response.Close();
					}
					catch (ObjectDisposedException)
					{
					}
				}, null);
				first = ProgramRun.Run(dir, typeof(BackstageTests), nameof(StoreLicenceStatus), nameof(ShowHelp));
			}
			// The same data folder and cache serve the second run, with no setup method.
			var second = ProgramRun.Run(dir, typeof(BackstageTests), null, nameof(ShowHelp));

			// The expected news: the title entity, &amp;amp; in the XML, is decoded twice to &,
			// the HTML of the description leaves "New release", and the read-more text follows.
			string news = "Robots & cells\nMonday, 02 March 2026\nNew release\n" + MainResource.NewsReadMore;
			Assert.Equal(news, ((string)first.GetData("news")).Replace("\r", ""));
			Assert.Contains("Robots", File.ReadAllText(cache));
			Assert.Equal(news, ((string)second.GetData("news")).Replace("\r", ""));
			string about = (string)first.GetData("about");
			Assert.Contains(MainResource.Version + " 7.0.0.0", about);
			Assert.Contains(MainResource.License + " " + MainResource.License_Free, about);
			Assert.Contains(MainResource.MachineId + " ", about);
			Assert.Contains(MainResource.Acknowledgements, about);
			Assert.Equal("Help Contents,Manage Licenses,Online Tutorials,Developer Center,Community,Content Sharing,Package Documentation", first.GetData("commands"));
			// A negative scroll position and a gap of exactly 0 pixels.
			Assert.Matches("^-[1-9][0-9]*:0$", (string)first.GetData("popup"));
		}
	}
}
