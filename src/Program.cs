using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Markup;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Diagnostics;
using DRAVEVIO.Robotics.RobotStudio.RapidModel;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Services;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.UI;
using ValleTia.EnvironmentAPI;
using ValleTia.GUISupport;
using ValleTia.OutputWindow;
using ValleTia.StudioAppFramework;
using RobotStudio.API.Core;
using RobotStudio.API.Internal;
using RobotStudio.ExtensionManagement;
using RobotStudio.Licensing;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Systems;
using RobotStudio.Services.RobApi.Desktop;
using RobotStudio.Backstage;
using RobotStudio.Controls;
using RobotStudio.StationManagement;
using FeatureLevel = ValleTia.GUISupport.FeatureLevel;
using RobotStudio.API.Internal.ExtensionManagement;

namespace RobotStudio
{
	public class Program
	{
		private static NotifyIcon m_notifyIcon;
		private static ActivationWizard m_activationWizard;
		private static bool updateRibbonSelection;

		// This is need to prevent exeptions when using double type with some operatations in combination with Intel Performance primitives by Intel.
		// (See HT5634).
		[DllImport("msvcrt.dll")]
		public static extern int _controlfp(int IN_New, int IN_Mask);
		private static Assembly GetAssembly()
		{
			return Assembly.GetExecutingAssembly();
		}

		[STAThread]
		public static void Main(string[] args)
		{
			Trace.WriteLine("************* RobotStudio Start *************");

			// check if we have an already existing RobotStudio instance that can just open the file for us
			if (1 == args.Length && CommandHandlers.OpenInExistingInstance(args[0])) return;

			///////////////////////////////////////////////////////////////////////
			// WinForms setup for new Application
			Application.SetCompatibleTextRenderingDefault(false);
			// For some reason .NET installs a default WinForms synchronization context handler when
			// WinForms timers are used. We want to be in control of that by installing it always (and first).
			WindowsFormsSynchronizationContext.AutoInstall = false;
			// Installed before any WinForms timer or control exists, so every later Post and await
			// on this thread uses this context.
			WindowsFormsSynchronizationContext winGUISyncContext = new WindowsFormsSynchronizationContext();
			SynchronizationContext.SetSynchronizationContext(winGUISyncContext);
			Thread.CurrentThread.Name = "MainGUIThread";

			// Holding Ctrl during startup skips the configured language and keeps the operating
			// system UI culture.
			if(Control.ModifierKeys != Keys.Control)
			{
				// A culture the runtime does not know keeps the system UI culture too.
				try
				{
					CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(DRAVEVIO.Robotics.RobotStudio.Options.Language);
				}
				catch(CultureNotFoundException)
				{
				}
			}

			// WPF setup: FrameworkElement.Language default uses XmlLanguage and for that we need the culture.
			// Overriding it at application level here suffices for RobotStudio
			if (IsWpfAvailable)
				SetWpfLanguage();

			// Requests for RobotStudio.Services.RobApi of any version are redirected to the
			// version matching this executable.
			AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

			// RobotStudio API
			try
			{
				// Framework errors and usage events are routed into the application's own loggers
				// before the framework is initialized, so errors during initialization are
				// captured too.
				StudioAppFrameworkHost.OnException = (ex, toOutput) => ApplicationLogger.LogException(ex, toOutput);
				StudioAppFrameworkHost.OnExceptionOnce = (ex, toOutput) => ApplicationLogger.LogExceptionOnce(ex.Message, ex, toOutput);
				StudioAppFrameworkHost.OnLogInformation = s => UsageLogger.Log("StudioAppFramework", s);

				StudioAppFrameworkHost.Initialize(AppConfiguration.ApplicationName, Images.App);

				AppConfiguration.UpdateMainWindowCaption();

				RobotStudioAPI.Initialize();
				// API calls from other threads are marshalled through the main form, so the form
				// must exist, which Initialize above ensures.
				RobotStudioAPI.SynchronizeInvoke = StudioAppFrameworkHost.MainForm;

				// Check if license management has been disabled by a config option
				Options.SetDefaultValue("RobotStudio", "Licensing.Disable", false);
				// The default set just above guarantees the option exists, so the cast to bool
				// cannot see null.
				if (!(bool)Options.GetValue("RobotStudio", "Licensing.Disable"))
				{
					LicenseValidator.Initialize();
				}

				// Now when we have the license options, find out what fatures are licensed.
				AppConfiguration.LateInitialize();
			}
			catch (Microsoft.Licensing.NotLicensedException)
			{
				// Without a licence the wizard is the only UI shown, and the application exits
				// once it closes.
				ShowActivationWizard();
				return;
			}
			catch (Exception ex)
			{
				// Any other startup failure is fatal and is shown in a plain message box, because
				// the application's own UI is not yet usable.
				System.Windows.Forms.MessageBox.Show(ex.ToString(), "RobotStudio - fatal error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
				return;
			}

			ApiConfiguration.SetInteropPath();
			ErrorHandler.Initialize();

			ApplicationLogger.LogInfo("FeatureLevel: " + AppConfiguration.FeatureLevel.ToString());

			SetupLogger();

			if (System.Diagnostics.Debugger.IsAttached)
			{
				Logger.AddMessage(new LogMessage("Debugger detected", "Debug"));
			}

			OptionsSetup.Initialize();

			// Tagged usage logging is on for the Premium level, or when the user allowed it
			// through the egress option.
			bool internalTags = AppConfiguration.FeatureLevel == FeatureLevel.Premium ||
				(bool)Options.GetValue("RobotStudio", "UsageLogger.AllowEgress");

			UsageLogger.Initialize(internalTags);

			SafUsage.OnLogEntryAdded += (logArgs) => UsageLogger.Log(logArgs);

			// Studio stuff

			CommandLoader.Load(GetAssembly(), "RobotStudio", "RobotStudio.CommandImages", AppConfiguration.InternalUse);

			// Setup buttons for the Quick Access Toolbar

			BuildQuickAccessToolbar();

			// Must follow CommandLoader.Load, because the Help command has to be registered before
			// it can be looked up by ID.
			StudioAppFrameworkHost.HelpCommand = CommandBarButton.FromID("Help");

			CreateWindows();
			// Docked above ObjectBrowser, so it has to come after CreateWindows, which creates
			// that window.
			ToolControlWindow toolControlWindow = new ToolControlWindow();
			UIEnvironment.Windows.AddDocked(toolControlWindow, DockStyle.Top, (ToolWindow)UIEnvironment.Windows["ObjectBrowser"]);
			toolControlWindow.Visible = false;

			ToolControlServicesInternal.Initialize(toolControlWindow);

			CommandHandlers.RegisterCommandHandlers();
			HelpCommands.Register();
			EditUndoCommands.Register();
			QuickAccess.Init();
			new UndoGuard();

			// Customization

			RobotStudio.ExtensionManagement.ExtensionSetup.Initialize();
			ExtensionManager.Instance.UpdatePackages();

			AddinManager.Initialize();
			BackstageSetup.Initialize();

			//Enable hardware render fallback to software render. WPF is using HW rendering from version 4 (though not guaranteed).
			//Boot time for Robot Studio is downgraded 28 % with default HW rendering.
			if (string.Equals(ConfigurationManager.AppSettings["ForceWpfSoftwareRendering"], "true", StringComparison.OrdinalIgnoreCase))
			{
				// Opt-in through app.config. Only a case-insensitive "true" switches WPF to
				// software rendering.
				if (IsWpfAvailable)
					SetWpfSoftwareRendering();
			}

			// Initialization is done when we reach this point...

			StudioAppFrameworkHost.InitialCommandSetupDone();
			// The default layout is applied first, so a saved layout file can override it and a
			// missing file leaves the default in place.
			StudioAppFrameworkHost.SetDefaultLayout();

			// NOTE: if the layout file is defect for some reason the application will not start!!
			string filePath = AppConfiguration.GetVersionedAppDataPath("Layout", ".xml");
			// A damaged layout file throws here, outside any try block, and startup stops.
			if (File.Exists(filePath))
				using (StreamReader reader = new StreamReader(filePath))
				{
					UIEnvironment.LoadWindowConfiguration(reader);
				}

			filePath = AppConfiguration.GetVersionedAppDataPath("CommandCustomizations", ".xml");
			if (File.Exists(filePath))
				using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(filePath))
				{
					StudioAppFrameworkHost.LoadCommandCustomizations(reader);
				}

			// The Viewer level keeps only the Controller, RAPID and AddIns tabs.
			if (AppConfiguration.FeatureLevel == FeatureLevel.Viewer)
				HideNonOnlineUI();
			// Show the main Form - jobbar
			StudioAppFrameworkHost.ShowMainForm();

			UIEnvironment.Exited += UIEnvironment_Exited;
			UIEnvironment.Idle += UIEnvironment_Idle;

			StudioAppFrameworkHost.OnCopyData = CommandHandlers.OnCopyData;

			// Runs after ShowMainForm because it may open a dialog owned by the main form or put
			// up a tray icon.
			ShowLicenseInformation();

			UpdateNotification.CheckForUpdates();

			string oldVersion = Options.GetValue("RobotStudio", "CurrentVersion") as string;
			string newVersion = GetAssembly().GetName().Version.ToString();
			// The level is stored as an int; Mono unboxes a boxed int only to int? (not to FeatureLevel?).
			FeatureLevel? oldFeatureLevel = (FeatureLevel?)(int?)Options.GetValue("RobotStudio", "CurrentFeatureLevel");
			Options.SetValue("RobotStudio", "CurrentVersion", newVersion);
			Options.SetValue("RobotStudio", "CurrentFeatureLevel", (int)AppConfiguration.FeatureLevel);
			// A first run has no stored version, so it always copies. If no feature level was
			// stored, the lifted comparison is false and only a version change triggers the copy.
			if (newVersion != oldVersion || AppConfiguration.FeatureLevel > oldFeatureLevel)
			{
				AppConfiguration.CopyFilesToUser();
			}

			// Runs after ShowMainForm, so this instance already has a main window and is not
			// killed as an orphan.
			KillOrphanedRobotStudioProcess();
			HandleRunningLocalVirtualControllers();

			Selection.SelectedObjects.ObjectAdded += SelectedObjects_ObjectAdded;
			Selection.SelectedObjects.ObjectRemoved += SelectedObjects_ObjectRemoved;

			try
			{
				if (args.Length > 0) CommandHandlers.HandleCommandLine(args);
			}
			catch (Exception e)
			{
				MessageBox.Show($"{e.GetType().FullName}: {e.Message}", "Problem using the command line argument!");
			}
			
			// Initialize Power and Pac
			SynchronizationContext.Current.Post(_ => AddinManager.ActivateDefaultPowerPac(), null);

			// A WPF Application object is needed for WPF content in the WinForms host.
			// OnExplicitShutdown stops it from ending the process when WPF windows close.
			if (IsWpfAvailable)
				CreateWpfApplication();

			ProcessDebugListener.Start();
			StudioAppFrameworkHost.Run();
			ProcessDebugListener.Stop();

			if(m_notifyIcon != null)
			{
				m_notifyIcon.Visible = false;
				m_notifyIcon.Dispose();
				// Pumps messages so the tray icon is actually removed before the process ends.
				Application.DoEvents();
			}

			try
			{
				RobotStudioAPI.Shutdown();
			}
			catch(InvalidOperationException e)
			{
				// this is a bit nasty but for now we need to filter out a specific exception we
				// can get during shutdown because it's apparently not fit for API design apparently...
				// this was the culprit in space ticket 645-8303
				if(string.IsNullOrEmpty(e.Message) ||
					!e.Message.StartsWith("Shutdown while in Undo step:", StringComparison.OrdinalIgnoreCase))
					ApplicationLogger.LogException(e, false);
			}
			catch(Exception e)
			{
				ApplicationLogger.LogException(e, false);
			}
		}

		/// <summary>
		/// True where WPF and its Windows Forms integration load; under Mono they do not, and the
		/// statements that name their types are skipped.
		/// </summary>
		internal static bool IsWpfAvailable
		{
			get { return _isWpfAvailable.Value; }
		}

		private static readonly Lazy<bool> _isWpfAvailable = new Lazy<bool>(() =>
		{
			try
			{
				Assembly.Load("PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
				Assembly.Load("WindowsFormsIntegration, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
				return true;
			}
			catch (IOException)
			{
				return false;
			}
		});

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void SetWpfLanguage()
		{
			System.Windows.FrameworkElement.LanguageProperty.OverrideMetadata(typeof(System.Windows.FrameworkElement),
				new System.Windows.FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void SetWpfSoftwareRendering()
		{
			System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void CreateWpfApplication()
		{
			if(System.Windows.Application.Current == null)
			{
				System.Windows.Application app = new System.Windows.Application();
				app.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
			}
		}

		private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			// The comma limits the match to that exact simple name, not to longer names that share
			// the prefix.
			if(args.Name.StartsWith("RobotStudio.Services.RobApi,"))
			{
				string assemblyName = string.Format("RobotStudio.Services.RobApi, Version={0}, Culture=neutral, PublicKeyToken=178af1c865f2330b", Assembly.GetExecutingAssembly().GetName().Version);
				return Assembly.Load(assemblyName);
			}
			// Null lets the runtime go on with its normal failure for every other assembly.
			return null;
		}

		private static void SetupLogger()
		{
			Logger.CategoryCaptions.Add("", MainResource.LogCategoryGeneral);
			Logger.CategoryCaptions.Add("Rapid", MainResource.LogCategoryRapid);
			Logger.CategoryCaptions.Add("Controller", MainResource.LogCategoryControllers);
			Logger.CategoryCaptions.Add("Simulation", MainResource.LogCategorySimulation);
			Logger.CategoryCaptions.Add("EventLog", MainResource.EventLog);
		}

		// Called if user opens activation wizard using balloontip in systray
		private static void m_notifyIcon_Click(object sender, EventArgs e)
		{
			ShowActivationWizard();
		}

		// Called if user opens activation wizard using balloontip in systray
		private static void m_notifyIcon_BalloonTipClicked(object sender, EventArgs e)
		{
			ShowActivationWizard();
		}

		/// <summary>
		/// Hides every ribbon tab except Controller, RAPID and AddIns, as well as the add-in
		/// browser.
		/// </summary>
		private static void HideNonOnlineUI()
		{
			UIEnvironment.Windows["AddInBrowser"].Visible = false;

			foreach (RibbonTab tab in UIEnvironment.RibbonTabs)
			{
				if (tab.Id != "Controller" && tab.Id != "RAPID" && tab.Id != "AddIns")
					tab.Visible = false;
			}

			UIEnvironment.BackstageVisible = true;
		}

		/// <summary>
		/// Any other RobotStudio process without a main window counts as orphaned. Failures to kill one,
		/// such as denied access or a process that already exited, are ignored.
		/// </summary>
		private static void KillOrphanedRobotStudioProcess()
		{
			Process[] processes = Process.GetProcessesByName("RobotStudio");
			int currentId = Process.GetCurrentProcess().Id;
			foreach(Process p in processes)
			{
				if(p.Id != currentId && p.MainWindowHandle == IntPtr.Zero)
				{
					try { p.Kill(); }
					catch { }
				}
			}
		}

		/// <summary>
		/// VCs are killed without asking when ShutDownVCsOnRobotStudioStartup is "true", in any
		/// case. Otherwise the user is asked only if the VC warning option is on and no other
		/// RobotStudio or legacy controller host might own the VCs. Any exception means nothing is
		/// done.
		/// </summary>
		private static void HandleRunningLocalVirtualControllers()
		{
			try
			{
				if(!IsVirtualControllerProcessRunning())
					return;

				string virtualControllerShutdownConfigValue = ConfigurationManager.AppSettings["ShutDownVCsOnRobotStudioStartup"];
				bool shutdownTurnedOn = virtualControllerShutdownConfigValue != null && virtualControllerShutdownConfigValue.ToLowerInvariant() == "true";

				if(!shutdownTurnedOn)
				{
					// If the auto-shutdown config option isn't set, then check if a VC is already running which would constitute a possible "zombie" process that needs to be cleaned up.
					if(!IsCheckForRunningVirtualControllerOptionSet())
						return;

					if(IsVirtualControllerPossiblyStartedByOtherProcess())
						return;

					if(!IsUserAgreeingToKillRunningVirtualControllers())
						return;
				}

				KillVirtualControllers();
			}
			catch
			{
			}
		}

		private static bool IsCheckForRunningVirtualControllerOptionSet()
		{
			return (bool)Options.GetValue("RobotStudio", "Controller.VCWarning");
		}

		private static bool IsVirtualControllerProcessRunning()
		{
			Process[] processes = Process.GetProcessesByName("RobVC");
			return processes.Any();
		}

		private static bool IsVirtualControllerPossiblyStartedByOtherProcess()
		{
			// Checking for other RS instances or the old VCC instances. 
			if(Process.GetProcessesByName("RobotStudio").Length > 1 || Process.GetProcessesByName("VirtualIRC5").Length > 0 || Process.GetProcessesByName("Virtual Controller Console").Length > 0)
				return true;

			return false;
		}

		private static bool IsUserAgreeingToKillRunningVirtualControllers()
		{
			DialogResult result = ShellTaskDialog.ShowQuestionYesNo(MainResource.RunningVCWarning);
			return result == DialogResult.Yes;
		}

		/// <summary>
		/// Being async void, the caller returns at the first await, and the rest runs later on the
		/// UI context. All exceptions are swallowed.
		/// </summary>
		private static async void KillVirtualControllers()
		{
			Process[] vcProcesses = null;
			try
			{
				// The process list is taken before the controllers are stopped. Processes that
				// exit from the graceful stop simply finish their wait below.
				vcProcesses = Process.GetProcessesByName("RobVC");

				IEnumerable<RobControllerInfo> vcIds = await GetLocalVirtualControllers();
				if(vcIds.Any())
				{
					// Every controller is asked to stop in parallel before any process is killed.
					await Task.WhenAll(vcIds.Select(x => RobVcFactory.StopVC(x.SystemId, false)));
				}
			}
			catch { }
			
			try
			{
				if(vcProcesses != null && vcProcesses.Any())
				{
					await Task.WhenAll(vcProcesses.Select(p => KillProcessAsync(p)));
				}
			}
			catch { }
		}

		private async static Task<IEnumerable<RobControllerInfo>> GetLocalVirtualControllers()
		{
			RobPlatformDesktopInit.Initialize();
			var controllers = await RobNetscan.GetAllControllersAsync(true);

			// Keeps only virtual controllers whose system folder still exists on disk.
			return controllers.Where(x => x.Type == RobCtrlType.VirtualController && x.VCSystemPath != null && Directory.Exists(x.VCSystemPath));
		}

		private static Task KillProcessAsync(Process proc)
		{
			return Task.Factory.StartNew(() =>
			{
				// Each process gets up to 1000 ms to exit after the stop request before it is
				// killed.
				if (!proc.WaitForExit(1000))
					proc.Kill();
			});
		}

		private static void ShowLicenseInformation()
		{
			// Skipped when licensing is turned off by the Licensing.Disable option.
			if (!LicenseValidator.Initialized)
				return;

			LicenseInformation licenseInformation;

			bool didFindProLicense = LicenseValidator.GetLicenseInformation(
				"Premium", out licenseInformation) && licenseInformation.IsValid;

			bool isPhysgLicensed = false;
			try
			{
				// Reading the checkout state may throw, and in that case it is treated as not
				// checked out.
				isPhysgLicensed = LicenseValidator.Distributor != null ? LicenseValidator.Distributor.IsCheckedout : false;
			}
			catch
			{
			}

			bool hasFloatingLicenseServer = LicenseValidator.Distributor != null &&
				!string.IsNullOrEmpty(LicenseValidator.Distributor.ServerUrl);

			// A permanent licence keeps MaxValue, so the "10 days or less" checks below never fire
			// for it.
			TimeSpan timeToExpire = TimeSpan.MaxValue;

			if (didFindProLicense)
			{
				if (!licenseInformation.IsPermanent && timeToExpire.Days >= 0 && AppConfiguration.FeatureLevel != FeatureLevel.Viewer)
				{
					// For example, an expiry 7.5 days from now gives Days = 7, so a warning is
					// logged unless the licence is checked out.
					timeToExpire = licenseInformation.ExpirationDate - DateTime.Now;

					Logger.AddMessage(new LogMessage(
						string.Format(MainResource.LicenseExpireMessage, timeToExpire.Days),
							timeToExpire.Days <= 10 && !isPhysgLicensed ? LogMessageSeverity.Warning : LogMessageSeverity.Information));
				}
				if (!String.IsNullOrEmpty(licenseInformation.VendorInfo))
				{
					Logger.AddMessage(new LogMessage(string.Format(MainResource.LicenseInformation +
						licenseInformation.VendorInfo.Replace('_', ' '))));
				}
			}

			int lastStatus = (int)Options.GetValue("RobotStudio", "Global.LastLicenseStatus");
			// 0 means no Premium licence, 1 a trial, and 2 a full licence. The value persists
			// between runs so that only a change fires the wizard.
			int nowStatus = didFindProLicense ? (licenseInformation.IsTrial ? 1 : 2) : 0;
			Options.SetValue("RobotStudio", "Global.LastLicenseStatus", nowStatus);

			bool triggerTrialEnd = nowStatus == 1 && lastStatus != nowStatus;
			bool triggerLicenseRemoved = nowStatus == 0 && lastStatus != nowStatus;

			// With no Premium licence but a borrowed or floating one, no reminder is shown. Only a
			// checked-out licence opens the wizard at its Checkin page.
			if (!didFindProLicense && (isPhysgLicensed || hasFloatingLicenseServer))
			{
				if (isPhysgLicensed)
					ShowActivationWizard("Checkin");
			}
			else
			{
				if (AppConfiguration.FeatureLevel == FeatureLevel.Viewer)
					return;

				// The wizard opens on the first start after a trial begins or a licence
				// disappears. Later starts fall back to the tray reminder.
				if (triggerTrialEnd || triggerLicenseRemoved)
				{
					ShowActivationWizard();
				}
				else if (!didFindProLicense || licenseInformation.IsTrial ||
						(timeToExpire.Days <= 10 && !isPhysgLicensed))
				{
					m_notifyIcon = new NotifyIcon();
					m_notifyIcon.Icon = StudioAppFrameworkHost.MainForm.Icon;
					m_notifyIcon.Text = MainResource.ActivateRobotStudio;

					m_notifyIcon.Visible = true;

					// Days of 0 or less means already expired, so the activation text is shown
					// instead of the renewal one.
					if (!didFindProLicense || licenseInformation.IsTrial || timeToExpire.Days <= 0)
						m_notifyIcon.ShowBalloonTip(6000, MainResource.ActivateRobotStudio,
							MainResource.ActivationBalloon, ToolTipIcon.Info);
					else
						m_notifyIcon.ShowBalloonTip(6000, MainResource.ActivateRobotStudio,
							String.Format(MainResource.RenewalBalloon, timeToExpire.Days), ToolTipIcon.Info);

					m_notifyIcon.BalloonTipClicked += m_notifyIcon_BalloonTipClicked;
					m_notifyIcon.Click += m_notifyIcon_Click;
				}
			}
		}

		/// <summary>
		/// Re-entry is ignored while a wizard is open. This covers both tray events and the startup
		/// call.
		/// </summary>
		internal static void ShowActivationWizard(string startPage = null)
		{
			// For the time being, just make sure we only ever have a single activation wizard instance
			if (m_activationWizard != null)
				return;

			// To make sure progress dialog's won't block us (yet)
			if(StudioAppFrameworkHost.MainForm.IsDisposed)
				return;

			// Get the feature out before creating the dialog because of possible AppRefresh
			FeatureLevel startingFeatureLevel = FeatureLevel.Custom;
			try
			{
				// Reading the feature level may throw when unlicensed, and Custom is then kept.
				startingFeatureLevel = AppConfiguration.FeatureLevel;
			}
			catch (Microsoft.Licensing.NotLicensedException)
			{
			}
			m_activationWizard = new ActivationWizard();
			// With no active form to own it, the wizard is shown in the taskbar so the user can
			// find it.
			if (Form.ActiveForm is null)
				m_activationWizard.ShowInTaskbar = true;
		
			m_activationWizard.StartPage = startPage;

			m_activationWizard.ShowDialog(Form.ActiveForm);

			if (m_activationWizard.RestartNeeded)
			{
				DialogResult result = ShellTaskDialog.ShowQuestionYesNo(MainResource.MsgLicenseRestart);
				if (result == DialogResult.Yes)
				{
					Options.Save();

					CommandBarButton closeCommand = CommandBarButton.FromID("FileClose");
					// Closing the station may be cancelled by the user, so a restart happens only
					// if no project is still open.
					closeCommand.Execute();

					// Only restart when no project is left open
					if (Project.ActiveProject == null)
					{
						// Application.Restart would pass on the original arguments and reopen the
						// file, so a start without arguments is used instead.
						if (Environment.GetCommandLineArgs().Length <= 1)
							Application.Restart();
						else
						{
							System.Diagnostics.Process.Start(Application.ExecutablePath);
							Application.Exit();
						}
					}
				}
			}

			// Prevent memory leaks
			m_activationWizard = null;
		}

		/// <summary>
		/// Saved on exit to the same versioned paths that Main reads at startup. Errors are logged,
		/// not shown.
		/// </summary>
		private static void UIEnvironment_Exited(object sender, EventArgs e)
		{
			try
			{
				string filePath = AppConfiguration.GetVersionedAppDataPath("Layout", ".xml");
				using (StreamWriter writer = new StreamWriter(filePath))
				{
					UIEnvironment.SaveWindowConfiguration(writer);
				}

				filePath = AppConfiguration.GetVersionedAppDataPath("CommandCustomizations", ".xml");
				System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(filePath);
				StudioAppFrameworkHost.SaveCommandCustomizations(xmlWriter);
				xmlWriter.Close();
			}
			catch (Exception ex)
			{
				ApplicationLogger.LogException("Failed to save options", ex, false);
			}
		}

		private static void BuildQuickAccessToolbar()
		{
			CommandBar quickAccessToolbar = UIEnvironment.QuickAccessToolBar;

			quickAccessToolbar.Controls.Add("FileSave");
			quickAccessToolbar.Controls.Add("EditUndoPopup");
			quickAccessToolbar.Controls.Add("EditRedoPopup");

			UIEnvironment.QuickAccessCandidates.Add("FileSave");
			UIEnvironment.QuickAccessCandidates.Add("FilePrint");
			UIEnvironment.QuickAccessCandidates.Add("EditUndoPopup");
			UIEnvironment.QuickAccessCandidates.Add("EditRedoPopup");
			UIEnvironment.QuickAccessCandidates.Add("FileScreenshot");
			// TagMenu is offered only at the Premium level.
			if (AppConfiguration.FeatureLevel == FeatureLevel.Premium)
			{
				quickAccessToolbar.Controls.Add("TagMenu");
				UIEnvironment.QuickAccessCandidates.Add("TagMenu");
			}
		}

		private static void CreateWindows()
		{
			Size normalSize = DpiSupport.Adjust(new Size(248, 600));
			Size smallSize = DpiSupport.Adjust(new Size(600, 150));

			// Object browser window btm left

			ToolWindow window;
			// All left-side browsers are tabbed onto ObjectBrowser. With DefaultTabVisibility off,
			// each one shows only on the ribbon tabs listed for it.
			window = new DelayLoadedWindow("ObjectBrowser", MainResource.ObjectBrowser);
			window.PreferredSize = normalSize;
			window.DefaultTabVisibility = false;
			window.SetTabVisibility("Home", true);
			window.SetTabVisibility("Modeling", true);
			window.SetTabVisibility("Simulation", true);
			window.SetTabVisibility("GraphicsView", true);
			window.SetTabVisibility("GraphicsEdit", true);
			window.SetTabVisibility("Physics", true);
			window.Menu.Controls.Add("BrowserCollapse");
			window.Menu.Controls.Add("BrowserShowHidden");
			UIEnvironment.Windows.AddDocked(window, DockStyle.Left);

			var objectBrowser = window;

			// Element Browser window (tabbed with objectbrowser)

			window = new DelayLoadedWindow("ElementBrowser", MainResource.ElementBrowser);
			window.PreferredSize = normalSize;
			window.DefaultTabVisibility = false;
			window.SetTabVisibility("Home", true);
			window.SetTabVisibility("Simulation", true);
			window.Menu.Controls.Add("BrowserCollapse");
			window.Menu.Controls.Add("BrowserShowHidden");
			UIEnvironment.Windows.AddTabbed(window, objectBrowser);

			// Model Browser window (tabbed with objectbrowser)

			window = new DelayLoadedWindow("ModelingBrowser", MainResource.ModelingBrowser);
			window.PreferredSize = normalSize;
			window.DefaultTabVisibility = false;
			window.SetTabVisibility("Modeling", true);
			window.Menu.Controls.Add("BrowserCollapse");
			window.Menu.Controls.Add("BrowserShowHidden");
			window.Menu.Controls.Add(new CommandBarSeparator());
			window.Menu.Controls.Add("ViewModelingFilter_ShowGroups");
			window.Menu.Controls.Add("ViewModelingFilter_ShowBodies");
			window.Menu.Controls.Add("ViewModelingFilter_ShowFaces");
			UIEnvironment.Windows.AddTabbed(window, objectBrowser);

			// Controller browser window (tabbed with objectbrowser)

			window = new DelayLoadedWindow("ControllerBrowser", MainResource.ControllerBrowser);
			window.PreferredSize = normalSize;
			window.DefaultTabVisibility = false;
			window.SetTabVisibility("Controller", true);
			window.SetTabVisibility("RAPID", true);
			window.Menu.Controls.Add("BrowserCollapse");
			UIEnvironment.Windows.AddTabbed(window, objectBrowser);

			// File Browser window (tabbed with objectbrowser)

			window = new DelayLoadedWindow("FileBrowser", MainResource.RapidFileBrowser);
			window.PreferredSize = normalSize;
			window.DefaultTabVisibility = false;
			window.SetTabVisibility("RAPID", true);
			window.Menu.Controls.Add("BrowserCollapse");
			UIEnvironment.Windows.AddTabbed(window, objectBrowser);

			// AddIns window (tabbed with objectbrowser)

			window = new DelayLoadedWindow("AddInBrowser", MainResource.AddInBrowser);
			window.PreferredSize = normalSize;
			window.DefaultTabVisibility = false;
			window.SetTabVisibility("AddIns", true);
			UIEnvironment.Windows.AddTabbed(window, objectBrowser);

			// Graphic Browser window (tabbed with objectbrowser)

			window = new DelayLoadedWindow("GraphicBrowser", MainResource.GraphicBrowser);
			window.PreferredSize = normalSize;
			window.DefaultTabVisibility = false;
			window.SetTabVisibility("GraphicsView", true);
			window.SetTabVisibility("GraphicsEdit", true);
			UIEnvironment.Windows.AddTabbed(window, objectBrowser);

			// TagBrowser window (tabbed with objectbrowser)

			window = new DelayLoadedWindow("TagBrowser", MainResource.TagBrowser);
			window.PreferredSize = normalSize;
			window.DefaultTabVisibility = false;
			window.SetTabVisibility("Home", true);
			window.SetTabVisibility("Modeling", true);
			window.SetTabVisibility("Simulation", true);
			window.Menu.Controls.Add("BrowserCollapse");
			UIEnvironment.Windows.AddTabbed(window, objectBrowser);

			// Physics Browser window
			string agxEnableString = ConfigurationManager.AppSettings["EnableAgxPhysics"];
			// The physics browser exists only when app.config enables it. A missing setting counts
			// as off.
			if(String.Equals(agxEnableString,"true",StringComparison.OrdinalIgnoreCase))
			{
				window = new DelayLoadedWindow("PhysicsBrowser", MainResource.PhysicsBrowser);
				window.PreferredSize = normalSize;
				window.DefaultTabVisibility = false;
				window.SetTabVisibility("Physics", true);
				UIEnvironment.Windows.AddTabbed(window, objectBrowser);
			}

			// Add output window and ControllerStatus (tabbed) to the bottom.
			DelayLoadedWindow statusWindow = new DelayLoadedWindow("ControllerStatus", MainResource.ControllerStatusWindow);
			statusWindow.PreferredSize = smallSize;
			statusWindow.DefaultTabVisibility = false;
			statusWindow.SetTabVisibility("Controller", true);
			statusWindow.SetTabVisibility("RAPID", true);

			UIEnvironment.Windows.AddDocked(statusWindow, DockStyle.Bottom);

			OutputViewWindow outputWindow = new OutputViewWindow();
			outputWindow.PreferredSize = smallSize;

			outputWindow.Menu.Controls.Add("MenuOutputWindowFilter");
			outputWindow.Menu.Controls.Add(new CommandBarSeparator());
			outputWindow.Menu.Controls.Add("OutputWindowClear");
			outputWindow.Menu.Controls.Add("OutputWindowSaveToFile");

			UIEnvironment.Windows.AddTabbed(outputWindow, statusWindow);


			// Initialized on if Premium mode window
			if (AppConfiguration.FeatureLevel == FeatureLevel.Premium)
			{
				// RapidWatch window (tabbed with status window)

				window = new DelayLoadedWindow("RapidWatch", MainResource.RapidWatch);
				window.PreferredSize = smallSize;
				window.DefaultTabVisibility = false;
				window.SetTabVisibility("RAPID", true);
				UIEnvironment.Windows.AddTabbed(window, outputWindow);


				// SimulationWatch window (tabbed with output and controller status window)
				window = new DelayLoadedWindow("SimulationWatch", MainResource.SimulationWatch);
				window.PreferredSize = smallSize;
				window.DefaultTabVisibility = false;
				window.SetTabVisibility("Simulation", true);
				window.SetTabVisibility("RAPID", true);
				UIEnvironment.Windows.AddTabbed(window, outputWindow);

				// Callstack window (tabbed with output and controller status window)

				window = new DelayLoadedWindow("RapidCallStack", MainResource.RapidCallStack);
				window.PreferredSize = smallSize;
				window.DefaultTabVisibility = false;
				window.SetTabVisibility("RAPID", true);
				UIEnvironment.Windows.AddTabbed(window, outputWindow);

				// Breakpoint window (tabbed with output and controller status window)

				window = new DelayLoadedWindow("RapidBreakpoints", MainResource.RapidBreakpoints);
				window.PreferredSize = smallSize;
				window.DefaultTabVisibility = false;
				window.SetTabVisibility("RAPID", true);
				UIEnvironment.Windows.AddTabbed(window, outputWindow);
			}

			// Search Results window

			window = new DelayLoadedWindow("SearchResults", MainResource.SearchResultsWindow);
			window.PreferredSize = smallSize;
			window.DefaultTabVisibility = false;
			window.SetTabVisibility("RAPID", true);
			UIEnvironment.Windows.AddTabbed(window, outputWindow);

			// Selects the first ribbon tab so a tab is active before any visibility or change
			// handlers run.
			UIEnvironment.ActiveRibbonTab = UIEnvironment.RibbonTabs[0];
			UIEnvironment.BackstageVisible = true;

			if (AppConfiguration.FeatureLevel == FeatureLevel.Premium)
			{
				// Only enable the Document Manager window for premium feature level

				window = new DelayLoadedWindow("DocumentManager", MainResource.Documents);
				window.DefaultTabVisibility = false;
				window.SetTabVisibility("Home", true);
				window.SetTabVisibility("Modeling", true);

				UIEnvironment.Windows.AddDockedOrTabbed(window, DockStyle.Right);
			}
			// Hooked after all windows exist, because the handlers look windows up by name.
			UIEnvironment.ActiveRibbonTabChanged += UIEnvironment_ActiveRibbonTabChanged;
			Window.ActiveWindowChanged += Window_ActiveWindowChanged;

			// We need to check if the user is activating the file browser. 
			// If he did start reading the fnct.cnfg file, otherwise stop it.
			UIEnvironment.BackstageVisibleChanged += UIEnvironment_BackstageVisibleChanged;
		}

		private static void InitFileBrowser()
		{
			// Only if we activate the tab (and not when we start) and the backstage is 
			// not visible should we start reading the fnct.cnfg file.
			if(UIEnvironment.ActiveRibbonTab.Id == "RAPID" && UIEnvironment.Windows["FileBrowser"].ActiveTab && !UIEnvironment.BackstageVisible)
			{
				// These are unsubscribed so that initialization runs once. The ribbon handler
				// stays attached, and calling it again is guarded by the unhooked events'
				// condition.
				Window.ActiveWindowChanged -= Window_ActiveWindowChanged;
				UIEnvironment.BackstageVisibleChanged -= UIEnvironment_BackstageVisibleChanged;
				RobotStudioInit.InitializeOnlineManager();
			}
		}

		private static void UIEnvironment_BackstageVisibleChanged(object sender, EventArgs e)
		{
			InitFileBrowser();
		}

		private static void Window_ActiveWindowChanged(object sender, EventArgs e)
		{
			// We need to check if the user is activating the file browser. 
			// If he did start reading the fnct.cnfg file, otherwise stop it.
			InitFileBrowser();
		}

		private static void UIEnvironment_ActiveRibbonTabChanged(object sender, EventArgs e)
		{
			if (UIEnvironment.ActiveRibbonTab.Id == "AddIns")
			{
				// The placeholder is swapped for the real add-in browser only the first time the
				// AddIns tab is opened.
				UIEnvironment.ActiveRibbonTabChanged -= UIEnvironment_ActiveRibbonTabChanged;

				// Replace the Addin browser with a real one
				//
				Window window = UIEnvironment.Windows["AddInBrowser"];
				if (window != null && IsWpfAvailable)
				{
					ShowAddinBrowser(window);
				}
			}

			// We need to check if the user is activating the file browser. 
			// If he did start reading the fnct.cnfg file, otherwise stop it.
			InitFileBrowser();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ShowAddinBrowser(Window window)
		{
			window.Control = new RobotStudio.ExtensionManagement.AddinBrowser();
		}

		/// <summary>
		/// Selection changes only set a flag. The ribbon is recomputed once on the next idle, not
		/// for every object.
		/// </summary>
		static void SelectedObjects_ObjectRemoved(object sender, SelectionEventArgs e)
		{
			updateRibbonSelection = true;
		}

		static void SelectedObjects_ObjectAdded(object sender, SelectionEventArgs e)
		{
			updateRibbonSelection = true;
		}

		private static void UIEnvironment_Idle(object sender, EventArgs e)
		{
			// Change notifications are held back while an undo step is open and are sent on a
			// later idle.
			if (!Project.UndoContext.IsInUndoStep)
			{
				ChangeNotificationManager.SendPendingChangeNotifications();
			}

			if (updateRibbonSelection)
			{
				// The ribbon gets a type name only when every selected object has the same type.
				// For example, two objects of one type give that type's name, while mixed types or
				// an empty selection give null.
				Type type = null;
				foreach(object item in Selection.SelectedObjects)
				{
					if(type == null)
						type = item.GetType();
					else if(type != item.GetType())
					{
						type = null;
						break;
					}
				}

				UIEnvironment.RibbonSelectionType = type != null ? type.Name : null;
				updateRibbonSelection = false;
			}
		}
	}
}
