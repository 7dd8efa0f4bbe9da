/*
 * Builds small add-in assemblies, manifests and package files in a fresh data folder, starts the
 * program on it through ProgramRun.Run and asserts on the values that a step method of this class
 * recorded inside that run. The add-ins are all compiled from one source, so each logs its own
 * assembly name followed by loaded, activated or ran, and the tests read these lines from the log.
 * A step method gets an idle count and returns false while it still waits. Its progress is kept in
 * the idle value, in static fields or in values already recorded, because each call starts afresh.
 * Installing and importing are posted to the main window with BeginInvoke, so later calls can
 * answer the dialogs these open.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using RobotStudio.API.Internal.ExtensionManagement;
using RobotStudio.ExtensionManagement;
using ValleTia.GUISupport;
using Xunit;

namespace RobotStudio.Tests
{
	/// <summary>Add-ins and packages placed in the user's folders before the program starts.</summary>
	public class AddinTests : ProgramScript
	{
		/// <summary>The test add-in: a general add-in through AddinMain, a PowerPac through its class.</summary>
		const string Source = @"using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
public class Sample : HostedAddInBase
{
	static string Name { get { return typeof(Sample).Assembly.GetName().Name; } }
	static void AddinMain()
	{
		Logger.AddMessage(Name + "" loaded"");
		var button = CommandBarButton.FromID(Name + ""Command"");
		if (button != null)
			button.ExecuteCommand += (s, e) => Logger.AddMessage(Name + "" ran"");
	}
	protected override bool OnActivate() { Logger.AddMessage(Name + "" activated""); return true; }
}";

		/// <summary>
		/// Joins every logged message's text with newlines, so an assertion can look for an order
		/// such as "Routed loaded\nRouted ran".
		/// </summary>
		static string Log() { return string.Join("\n", Logger.GetMessages().Select(m => m.Text)); }

		/// <summary>Compiles the test add-in as name.dll into dir, with a manifest when one is given.</summary>
		static string AddIn(string dir, string name, string manifest)
		{
			// The folder may already exist, as the Addins root does when Bare is placed there
			// after Sample's subfolder.
			Directory.CreateDirectory(dir);
			// The output file is name.dll, so the Name property of the compiled class gives that
			// name and Pac.dll logs "Pac activated"; the only references are System.dll and the
			// assembly that holds Logger.
			var result = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(
				new CompilerParameters(new[] { "System.dll", typeof(Logger).Assembly.Location }, Path.Combine(dir, name + ".dll")), Source);
			// A compile error fails the test here, with all errors joined into the message,
			// instead of later as an add-in that never appears.
			Assert.False(result.Errors.HasErrors, string.Join("\n", result.Errors.Cast<CompilerError>()));
			// A null manifest leaves a bare assembly, which discovery is expected to find without
			// one.
			if (manifest != null)
				File.WriteAllText(Path.Combine(dir, name + ".rsaddin"), manifest);
			// Returns dir, so a caller can put more files beside the assembly, as RoutedAddIn does
			// with its Ribbon folder.
			return dir;
		}

		/// <summary>
		/// Builds the manifest XML with the assembly file name, an Entrypoint naming Sample only
		/// for type PowerPac, then Platform, Dependencies and AddInType, and inserts more unchanged
		/// before the closing tag; for example Manifest("Pac", "&lt;DisplayName&gt;Sample
		/// Pac&lt;/DisplayName&gt;", "PowerPac") names Pac.dll, entry point Sample and display name
		/// Sample Pac.
		/// </summary>
		static string Manifest(string name, string more = "", string type = "General", string dependencies = "None", string autoLoad = "true")
		{
			return "<RobotStudioAddIn autoLoad='" + autoLoad + "'><Assembly><FileName>" + name + ".dll</FileName>" + (type == "PowerPac" ? "<Entrypoint>Sample</Entrypoint>" : "") +
				"</Assembly><Platform>Any</Platform><Dependencies>" + dependencies + "</Dependencies><AddInType>" + type + "</AddInType>" + more + "</RobotStudioAddIn>";
		}

		/// <summary>
		/// Documents/Addins under the given data folder, where every test here places its add-ins.
		/// </summary>
		static string Addins(string data) { return Path.Combine(data, "Documents", "Addins"); }

		/// <summary>
		/// Records everything on its first call and returns true: the log, the add-ins and the
		/// captions in the PowerPacs group of the AddIns tab.
		/// </summary>
		static bool RecordDiscovery(int idle)
		{
			Record("log", Log());
			// Each add-in is its display name, then + when loaded and - when disabled, sorted
			// ordinally; so a known add-in that is disabled and not loaded reads "Old-", and
			// "Sample" sorts before "Sample Pac".
			Record("addins", string.Join(",", AddinManager.Addins.OrderBy(a => a.DisplayName, StringComparer.Ordinal).Select(a => a.DisplayName + (a.Loaded ? "+" : "") + (a.Enabled ? "" : "-"))));
			Record("powerPacButtons", string.Join(",", UIEnvironment.RibbonTabs["AddIns"].Groups["PowerPacs"].Controls.Select(c => c.Caption)));
			return true;
		}

		[Fact]
		public void DiscoveryFindsManifestsAndBareAssembliesRefusesBadManifestsAndDisablesDuplicates()
		{
			// A 64-bit process takes an add-in assembly without a manifest only from a Bin64 path.
			string data = Path.Combine(ProgramRun.NewDataDirectory(), "Bin64");
			string addins = Addins(data);
			// Sample, Pac, Old and New each get a subfolder and a manifest, while Bare sits in the
			// root with no manifest.
			AddIn(Path.Combine(addins, "Sample"), "Sample", Manifest("Sample"));
			AddIn(addins, "Bare", null);
			AddIn(Path.Combine(addins, "Pac"), "Pac", Manifest("Pac", "<DisplayName>Sample Pac</DisplayName>", "PowerPac"));
			// Old and New share ApplicationId sample with versions 1.0 and 2.0; the test expects
			// New loaded and Old disabled without loading.
			AddIn(Path.Combine(addins, "Old"), "Old", Manifest("Old", "<ApplicationId>sample</ApplicationId><DisplayVersion>1.0</DisplayVersion>"));
			AddIn(Path.Combine(addins, "New"), "New", Manifest("New", "<ApplicationId>sample</ApplicationId><DisplayVersion>2.0</DisplayVersion>"));
			// Unlike Manifest's output, this manifest gives a path with a subfolder as its file
			// name and has no Platform or Dependencies; the test expects the log to report it as
			// failed.
			File.WriteAllText(Path.Combine(addins, "Bad.rsaddin"), "<RobotStudioAddIn autoLoad='true'><Assembly><FileName>Sample\\Sample.dll</FileName></Assembly><AddInType>General</AddInType></RobotStudioAddIn>");

			var run = ProgramRun.Run(data, typeof(AddinTests), nameof(StoreLicenceStatus), nameof(RecordDiscovery));

			var log = (string)run.GetData("log");
			// Sample Pac carries neither mark, so the PowerPac is enabled but not loaded at start.
			Assert.Equal("Bare+,New+,Old-,Sample+,Sample Pac", run.GetData("addins"));
			Assert.Contains("Sample loaded", log);
			Assert.Contains("Bare loaded", log);
			Assert.DoesNotContain("Old loaded", log);
			Assert.Contains("Failed to load Bad.rsaddin", log);
			Assert.Contains("Application ID: sample", log);
			Assert.Equal("Sample Pac", run.GetData("powerPacButtons"));
		}

		/// <summary>A later start: no activation wizard.</summary>
		static void DefaultPowerPac()
		{
			StoreLicenceStatus();
			// Names the Pac manifest as the default PowerPac, which ActivateAndDeactivate expects
			// to start once the feature level is raised.
			Options.SetValue("RobotStudio", "PowerPac.Default", "Pac.rsaddin");
		}

		/// <summary>
		/// Works in two calls. With idle 0 it records whether a PowerPac is active at the starting
		/// level, raises the level to BasicPlus, activates the default and returns false. The next
		/// call checks the active pac and its close button on the quick access toolbar, runs that
		/// button, checks that everything is gone, then runs the one PowerPacs button and records
		/// the result.
		/// </summary>
		static bool ActivateAndDeactivate(int idle)
		{
			var quickAccess = UIEnvironment.QuickAccessToolBar.Controls;
			var close = CommandBarButton.FromID("DeactivatePowerPac");
			if (idle == 0)
			{
				Record("activeAtBasic", AddinManager.ActivePowerPac != null);
				AppConfiguration.FeatureLevel = FeatureLevel.BasicPlus;
				AddinManager.ActivateDefaultPowerPac();
				return false;
			}
			Record("active", AddinManager.ActivePowerPac?.DisplayName + "," + (quickAccess.Contains(close) ? close.Caption : null));
			// The records right after this call read the state at once, so the test expects
			// deactivation to be complete when it returns.
			EventDispatcher.RaiseExecuteCommandAsync(close);
			// Closed means no active pac, no close button on the toolbar and a hidden Physics tab.
			Record("closed", AddinManager.ActivePowerPac == null && !quickAccess.Contains(close) && !UIEnvironment.RibbonTabs["Physics"].Visible);
			// Single fails the step unless the PowerPacs group holds exactly one control.
			EventDispatcher.RaiseExecuteCommandAsync((CommandBarButton)UIEnvironment.RibbonTabs["AddIns"].Groups["PowerPacs"].Controls.Single());
			Record("again", AddinManager.ActivePowerPac?.DisplayName);
			Record("log", Log());
			return true;
		}

		[Fact]
		public void ThePowerPacButtonActivatesItTheQuickAccessButtonClosesItAndTheDefaultStartsAboveBasic()
		{
			string data = ProgramRun.NewDataDirectory();
			AddIn(Path.Combine(Addins(data), "Pac"), "Pac", Manifest("Pac", "<DisplayName>Sample Pac</DisplayName>", "PowerPac"));

			var run = ProgramRun.Run(data, typeof(AddinTests), nameof(DefaultPowerPac), nameof(ActivateAndDeactivate));

			Assert.False((bool)run.GetData("activeAtBasic"));
			Assert.Equal("Sample Pac,Close Sample Pac", run.GetData("active"));
			Assert.True((bool)run.GetData("closed"));
			Assert.Equal("Sample Pac", run.GetData("again"));
			// "Pac activated" is logged by OnActivate of the compiled add-in.
			Assert.Contains("Pac activated", (string)run.GetData("log"));
		}

		/// <summary>
		/// Records the log before anything is clicked, switches to the Controller tab, runs
		/// Routed's command, deletes Gone's assembly and runs Gone's command, then records the log
		/// again.
		/// </summary>
		static bool LoadOnDependencyAndFirstClick(int idle)
		{
			Record("logAtStart", Log());
			// The log at start must hold no "loaded", so Online, whose dependency is Online, is
			// expected to load only after this tab switch.
			UIEnvironment.ActiveRibbonTab = UIEnvironment.RibbonTabs["Controller"];
			EventDispatcher.RaiseExecuteCommandAsync(CommandBarButton.FromID("RoutedCommand"));
			// The assembly is deleted after discovery, so Gone's first click is expected to log
			// "Add-In file not found".
			File.Delete(AddinManager.Addins.Single(a => a.DisplayName == "Gone").AssemblyPath);
			EventDispatcher.RaiseExecuteCommandAsync(CommandBarButton.FromID("GoneCommand"));
			Record("log", Log());
			return true;
		}

		/// <summary>
		/// Builds an add-in with autoLoad false plus Ribbon/Commands.xml defining a button
		/// nameCommand in a group of that name on the AddIns tab. AddinMain of the compiled source
		/// hooks that button's ExecuteCommand, so the test expects one click to log "loaded" and
		/// then "ran".
		/// </summary>
		static void RoutedAddIn(string addins, string name)
		{
			var dir = AddIn(Path.Combine(addins, name), name, Manifest(name, autoLoad: "false"));
			Directory.CreateDirectory(Path.Combine(dir, "Ribbon"));
			File.WriteAllText(Path.Combine(dir, "Ribbon", "Commands.xml"),
				"<CommandDefinitions><Tab id='AddIns'><Group id='" + name + "'><Button id='" + name + "Command' defaultEnabled='true' /></Group></Tab></CommandDefinitions>");
		}

		[Fact]
		public void AddInsLoadWhenTheirManagerStartsOrOnTheFirstClickOfTheirCommand()
		{
			string data = ProgramRun.NewDataDirectory();
			// Autoload stays true and the dependency is Online, unlike Routed and Gone, which wait
			// for a click.
			AddIn(Path.Combine(Addins(data), "Online"), "Online", Manifest("Online", dependencies: "Online"));
			RoutedAddIn(Addins(data), "Routed");
			RoutedAddIn(Addins(data), "Gone");

			var run = ProgramRun.Run(data, typeof(AddinTests), nameof(StoreLicenceStatus), nameof(LoadOnDependencyAndFirstClick));

			Assert.DoesNotContain("loaded", (string)run.GetData("logAtStart"));
			var log = (string)run.GetData("log");
			Assert.Contains("Online loaded", log);
			Assert.Contains("Routed loaded\nRouted ran", log);
			Assert.Contains("Gone: Add-In file not found", log);
		}

		/// <summary>
		/// Shared by InstallAndUninstall and ImportTwice, each of which creates the timer when idle
		/// is 0.
		/// </summary>
		static Timer _timer;
		/// <summary>
		/// Null until the log reports an installation; after that it selects between the uninstall
		/// branch and the final check.
		/// </summary>
		static DistributionPackage _installed;
		/// <summary>
		/// False until the file dialog has been handled once: the first visit enters the local app
		/// data folder, every later one enters Sample.rspak.
		/// </summary>
		static bool _inDataFolder;

		/// <summary>
		/// Each call finds the message box and the file dialog by type name and takes the first
		/// branch that fits: start the install command, drive the file dialog, answer a message box
		/// with Yes, uninstall once installed, or finish once no package is left. Install and
		/// uninstall are posted with BeginInvoke, so this call returns and later calls can answer
		/// the modal dialogs they open.
		/// </summary>
		static bool InstallAndUninstall(int idle)
		{
			var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
			var dialog = OpenForm("DialogForm");
			if (idle == 0)
			{
				// Keeps idle events coming while the installation runs.
				_timer = new Timer { Interval = 50, Enabled = true };
				UIEnvironment.MainWindow.BeginInvoke(new Action(() => UIEnvironment.RunCommand(CommandBarButton.FromID("PackageInstall"))));
			}
			else if (dialog != null)
			{
				// The file dialog: to the data folder first, then the package, listed by the combined entry.
				Record("listed", All<ListView>(dialog).Single().Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());
				// The combo box with DropDown style is the file name box; the test writes its
				// files in the data folder, which the run reaches as LocalAppDataDirectory.
				All<ComboBox>(dialog).First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = _inDataFolder ? "Sample.rspak" : AppConfiguration.LocalAppDataDirectory;
				// The list is recorded on every visit, so the value the test reads is the listing
				// of the last visit.
				_inDataFolder = true;
				All<Button>(dialog).First(b => b.Text == "Open").PerformClick();
			}
			else if (box != null)
				box.DialogResult = DialogResult.Yes;
			else if (_installed == null && Log().Contains("Installed: "))
			{
				// Single fails the step if the installation produced no package or more than one.
				_installed = ExtensionManager.Instance.Packages.Single();
				// The package's string form, expected as Sample 1.0, and whether its folder holds
				// the Robot component unpacked from Robot.rpk.
				Record("installed", _installed + "," + Directory.Exists(Path.Combine(_installed.Directory, "Robot")));
				UIEnvironment.MainWindow.BeginInvoke(new Action(() => PackageHelper.Uninstall(_installed)));
			}
			else if (_installed != null && !ExtensionManager.Instance.Packages.Any())
			{
				// Finishes once the package list is empty, recording whether the package folder is
				// gone too.
				Record("uninstalled", !Directory.Exists(_installed.Directory));
				return true;
			}
			return false;
		}

		[Fact]
		public void APackageFileIsInstalledWithItsRobotSoftwareAndUninstalled()
		{
			string data = ProgramRun.NewDataDirectory();
			// Builds Sample.rspak: Robot.rpk zips a folder holding product.rmf, package.xml lists
			// it as a component, and the Package folder holding both is zipped.
			var content = Directory.CreateDirectory(Path.Combine(data, "Package", "Robot")).FullName;
			File.WriteAllText(Path.Combine(content, "product.rmf"), "<Product id='robot' version='1.0' />");
			// The path leads up out of the Robot folder, so Robot.rpk lands beside it in Package
			// and is not part of its own archive.
			ZipFile.CreateFromDirectory(content, Path.Combine(content, "..", "Robot.rpk"));
			// Only the zipped copy is kept, so a Robot folder found after installation must come
			// from unpacking.
			Directory.Delete(content, true);
			File.WriteAllText(Path.Combine(data, "Package", "package.xml"), "<Package id='Sample' version='1.0'><Component type='DOTNETRobotCompilation' name='Robot' path='Robot.rpk' /></Package>");
			ZipFile.CreateFromDirectory(Path.Combine(data, "Package"), Path.Combine(data, "Sample.rspak"));

			var run = ProgramRun.Run(data, typeof(AddinTests), nameof(StoreLicenceStatus), nameof(InstallAndUninstall));

			// Only listed names that are files in the data folder pass the filter, so folders drop
			// out and Sample.rspak must be the only file shown.
			Assert.Equal("Sample.rspak", string.Join(",", ((string[])run.GetData("listed")).Where(n => File.Exists(Path.Combine(data, n)))));
			Assert.Equal("Sample 1.0,True", run.GetData("installed"));
			Assert.True((bool)run.GetData("uninstalled"));
		}

		/// <summary>
		/// Counts Install calls that have returned; the step finishes at 2.
		/// </summary>
		static int _imports;

		/// <summary>
		/// Imports data/Robot/product.rmf, records the resulting packages and components once the
		/// log says imported, then imports the same file again. The second import is expected to
		/// bring up a message box, whose caption and the package count are recorded before it is
		/// closed with OK.
		/// </summary>
		static bool ImportTwice(int idle)
		{
			var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
			// Counted once Install returns, so the step ends outside the message box's modal loop.
			Action import = () => { PackageHelper.Install(Path.Combine(AppConfiguration.LocalAppDataDirectory, "Robot", "product.rmf")); _imports++; };
			if (idle == 0)
			{
				_timer = new Timer { Interval = 50, Enabled = true };
				UIEnvironment.MainWindow.BeginInvoke(import);
			}
			else if (box != null)
			{
				// The count must still be 1, since the refused import adds no package.
				Record("refused", box.Text + "," + ExtensionManager.Instance.Packages.Count());
				// Setting DialogResult on a modal form closes it with that result.
				box.DialogResult = DialogResult.OK;
			}
			else if (_imports == 2)
				return true;
			else if (AppDomain.CurrentDomain.GetData("imported") == null && Log().Contains("imported"))
			{
				// This branch is guarded by the recorded "imported" value, so the second import is
				// posted only once; each component is recorded as package:name.
				Record("imported", string.Join(",", ExtensionManager.Instance.Packages.SelectMany(p => p.Components).Select(c => c.Package + ":" + c.Name)));
				UIEnvironment.MainWindow.BeginInvoke(import);
			}
			return false;
		}

		[Fact]
		public void AProductManifestBecomesAPackageOfItsOwnAndIsRefusedOnceInstalled()
		{
			string data = ProgramRun.NewDataDirectory();
			// A Robot folder with product.rmf and an empty Robot.rpk but no package.xml, so the
			// product manifest alone has to become a package.
			Directory.CreateDirectory(Path.Combine(data, "Robot"));
			File.WriteAllText(Path.Combine(data, "Robot", "product.rmf"), "<Product id='robot' version='1.0' />");
			File.WriteAllText(Path.Combine(data, "Robot", "Robot.rpk"), "");

			var run = ProgramRun.Run(data, typeof(AddinTests), nameof(StoreLicenceStatus), nameof(ImportTwice));

			// Expects one package, robot 1.0, whose single component is named robot_1.0.
			Assert.Equal("robot 1.0:robot_1.0", run.GetData("imported"));
			Assert.Equal("Importing product,1", run.GetData("refused"));
		}
	}
}
