/*
 * Registers the application's option defaults, applies the stored unit, undo and appearance
 * settings to the running environment, and keeps them in step as options change. Initialize is the
 * single entry point: it writes every default through SetupDefaultOptions, then pushes three
 * sections into the live objects through UpdateOptions, then subscribes to section changes so
 * later edits run the same UpdateOptions path. It also adds the options pages to the application
 * menu and hooks page launching so that the online and station managers are set up before a page
 * shows. No state is held in the class itself; everything is read from and written to the shared
 * Options store and UIEnvironment.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using static DRAVEVIO.Robotics.RobotStudio.Project;

namespace RobotStudio {
	/// <summary>
	/// Stateless static helper. Every value it handles lives in the Options store or on
	/// UIEnvironment, and quantity and undo objects are changed in place.
	/// </summary>
	internal static class OptionsSetup {
		
		#region Setup

		/// <summary>
		/// The order matters. Defaults are registered first so the GetValue reads in UpdateOptions
		/// have a value to fall back on. The three sections are then applied once by hand, because
		/// no SectionChanged event fires for values already stored at startup. Only after that is
		/// the handler attached.
		/// </summary>
		public static void Initialize() {
			SetupDefaultOptions();
			// The section names passed here must match the exact strings UpdateOptions compares
			// against; a differently spelled name would silently apply nothing.
			UpdateOptions("RobotStudio.Quantity");
			UpdateOptions("RobotStudio.Undo");
			UpdateOptions("RobotStudio.Appearance");
			// From here on, any change to a section re-enters UpdateOptions with that section's
			// name. Sections other than the three handled there fall through with no effect.
			Options.SectionChanged += new SectionChangedEventHandler(Options_SectionChanged);
			// Pages are registered by type, in the order they are added here.
			UIEnvironment.ApplicationMenu.OptionsPages.Add(typeof(GeneralAppearancePage));
			UIEnvironment.ApplicationMenu.OptionsPages.Add(typeof(LicensingPage));
			UIEnvironment.ApplicationMenu.OptionsPages.Add(typeof(UnitsPage));
			UIEnvironment.ApplicationMenu.OptionsPages.Add(typeof(AdvancedPage));
			UIEnvironment.ApplicationMenu.OptionsPages.Add(typeof(AutoSavePage));
			// Runs on every launch of an options page, not once, so both manager initializations
			// below are reached each time the options dialog opens.
			UIEnvironment.ApplicationMenu.LaunchingOptionsPage += ApplicationMenu_LaunchingOptionsPage;
		}

		/// <summary>
		/// The online manager is initialized in every case. The station manager is initialized only
		/// when the application's feature level is anything other than Viewer.
		/// </summary>
		private static void ApplicationMenu_LaunchingOptionsPage(object sender, LaunchingOptionsPageEventArgs e) {
			RobotStudioInit.InitializeOnlineManager();
			if (ValleTia.GUISupport.AppConfiguration.FeatureLevel != ValleTia.GUISupport.FeatureLevel.Viewer) {
				RobotStudioInit.InitializeStationManager();
			}
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Forwards the changed section name unchanged, so the runtime path and the startup path in
		/// Initialize share one implementation.
		/// </summary>
		private static void Options_SectionChanged(object sender, SectionChangedEventArgs e) {
			UpdateOptions(e.Section);
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Three independent ifs compare the section name with case-sensitive string equality. A
		/// name matches at most one block, and any unknown or null section does nothing.
		/// </summary>
		private static void UpdateOptions(string section) {
			if (section == "RobotStudio.Quantity") {
				// Each quantity is refreshed from its own three stored keys. The list is explicit,
				// so a quantity left out here keeps whatever active unit and decimals it had.
				UpdateQuantity(Quantity.None);
				UpdateQuantity(Quantity.Length);
				UpdateQuantity(Quantity.Angle);
				UpdateQuantity(Quantity.Time);
				UpdateQuantity(Quantity.Area);
				UpdateQuantity(Quantity.Volume);
				UpdateQuantity(Quantity.Velocity);
				UpdateQuantity(Quantity.AngularVelocity);
				UpdateQuantity(Quantity.Acceleration);
				UpdateQuantity(Quantity.AngularAcceleration);
				UpdateQuantity(Quantity.Inertia);
				UpdateQuantity(Quantity.Power);
				UpdateQuantity(Quantity.Quaternion);
			}
			if (section == "RobotStudio.Undo") {
				// The unboxing cast requires the stored value to be an int; the default registered
				// later in SetupDefaultOptions is the int 10.
				int queueSize = (int)Options.GetValue("RobotStudio", "Undo.QueueSize");
				// The queue size is assigned only when it differs from the current value, so
				// re-applying an unchanged section leaves UndoContext untouched.
				if (queueSize != UndoContext.QueueSize) {
					UndoContext.QueueSize = queueSize;
				}
			}
			if (section == "RobotStudio.Appearance") {
				// Enum.Parse is case-sensitive here and throws ArgumentException if the stored
				// string is not a Theme member name. The default stored for this key is "Blue".
				Theme theme = (Theme)Enum.Parse(typeof(Theme), (string)Options.GetValue("RobotStudio", "Appearance.ColorTheme"));
				UIEnvironment.VisualStyle.Theme = theme;
				UIEnvironment.ShowScreenTips = (bool)Options.GetValue("RobotStudio", "Appearance.ShowScreenTips");
				UIEnvironment.GroupDocumentWindows = (bool)Options.GetValue("RobotStudio", "Appearance.GroupDocumentWindows");
				// The setting is kept as an integer percentage and converted to a factor.
				int zoom = (int)Options.GetValue("RobotStudio", "Appearance.DefaultWindowZoomPercent");
				// The cast to double happens before the division, so fractional factors survive:
				// 150 gives 1.5 and 100 gives 1.0. With integer division, 150 / 100 would yield 1.
				UIEnvironment.DefaultWindowZoom = (double)zoom / 100;
			}
		}

		/// <summary>
		/// Option keys are built by appending a suffix to q.Name. For example, if Name were
		/// "Quantity.Length", the unit would be read from "Quantity.Length.Unit", matching the
		/// defaults registered below.
		/// </summary>
		private static void UpdateQuantity(Quantity q) {
			// The stored unit name is used as a key into the quantity's MeasuringUnits. This must
			// run before the next two lines, because they set decimals on whichever unit is active
			// at that moment.
			q.ActiveMeasuringUnit = q.MeasuringUnits[(string)Options.GetValue("RobotStudio", q.Name + ".Unit")];
			// Display and edit precision are set separately on the unit object just made active,
			// so switching units does not carry the previous unit's decimals over.
			q.ActiveMeasuringUnit.DisplayDecimals = (int)Options.GetValue("RobotStudio", q.Name + ".DisplayDecimals");
			q.ActiveMeasuringUnit.EditDecimals = (int)Options.GetValue("RobotStudio", q.Name + ".EditDecimals");
		}

		/// <summary>
		/// Registers a default for each option key, mostly in the application's main section, with
		/// a few in separate sections. Defaults that depend on the machine, such as registry
		/// values, user folders and an app-configuration flag, are computed at call time. The
		/// method finishes by migrating a legacy user-list file into the MRU store.
		/// </summary>
		private static void SetupDefaultOptions() {
			string mediaPool = null;
			// Reads the media pool location from a LocalMachine registry key. The subkey path is
			// chosen by Environment.Is64BitProcess, so the lookup differs between 64-bit and
			// 32-bit processes.
			Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
				(Environment.Is64BitProcess) ? @"SOFTWARE\Wow6432Node\ABB\Robotics IT\RobotWareOS" : @"SOFTWARE\ABB\Robotics IT\RobotWareOS");
			// OpenSubKey returns null when the key does not exist. In that case nothing is read
			// and mediaPool stays null, which the next block handles.
			if (key != null) {
				// The as-cast yields null if the value is missing or is not a string, and that
				// also sends execution to the fallback.
				mediaPool = key.GetValue("MediaPool") as string;
				// The key is disposed right after the single read, releasing the registry handle.
				key.Dispose();
			}
			// Both a null and an empty registry value fall back to a fixed folder under the 32-bit
			// Program Files directory.
			if (string.IsNullOrEmpty(mediaPool)) {
				mediaPool = System.IO.Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
					@"ABB Industrial IT\Robotics IT\MediaPool");
			}
			// This one default goes into a section of its own rather than the main one.
			Options.SetDefaultValue("SystemBuilder", "MediaPool", mediaPool);

			// Global
			Options.SetDefaultValue("RobotStudio", "Global.LastLicenseStatus", -1);

			// Quantities
			Options.SetDefaultValue("RobotStudio", "Quantity.None.Unit", "Unit.none");
			// Every quantity gets the same three keys: Unit, DisplayDecimals and EditDecimals.
			// UpdateQuantity reads all three, so a quantity added there needs all three defaults
			// here too.
			Options.SetDefaultValue("RobotStudio", "Quantity.None.DisplayDecimals", 2);
			Options.SetDefaultValue("RobotStudio", "Quantity.None.EditDecimals", 3);

			Options.SetDefaultValue("RobotStudio", "Quantity.Length.Unit", "Unit.millimeter");
			Options.SetDefaultValue("RobotStudio", "Quantity.Length.DisplayDecimals", 2);
			Options.SetDefaultValue("RobotStudio", "Quantity.Length.EditDecimals", 3);

			Options.SetDefaultValue("RobotStudio", "Quantity.Angle.Unit", "Unit.degrees");
			Options.SetDefaultValue("RobotStudio", "Quantity.Angle.DisplayDecimals", 2);
			Options.SetDefaultValue("RobotStudio", "Quantity.Angle.EditDecimals", 3);

			Options.SetDefaultValue("RobotStudio", "Quantity.Time.Unit", "Unit.second");
			// Time is the one quantity whose display precision differs from its siblings, at 1
			// decimal instead of 2.
			Options.SetDefaultValue("RobotStudio", "Quantity.Time.DisplayDecimals", 1);
			Options.SetDefaultValue("RobotStudio", "Quantity.Time.EditDecimals", 3);

			Options.SetDefaultValue("RobotStudio", "Quantity.Area.Unit", "Unit.millimeter2");
			Options.SetDefaultValue("RobotStudio", "Quantity.Area.DisplayDecimals", 2);
			Options.SetDefaultValue("RobotStudio", "Quantity.Area.EditDecimals", 3);

			Options.SetDefaultValue("RobotStudio", "Quantity.Volume.Unit", "Unit.millimeter3");
			Options.SetDefaultValue("RobotStudio", "Quantity.Volume.DisplayDecimals", 2);
			Options.SetDefaultValue("RobotStudio", "Quantity.Volume.EditDecimals", 3);

			Options.SetDefaultValue("RobotStudio", "Quantity.Velocity.Unit", "Unit.millimeterPerSecond");
			Options.SetDefaultValue("RobotStudio", "Quantity.Velocity.DisplayDecimals", 2);
			Options.SetDefaultValue("RobotStudio", "Quantity.Velocity.EditDecimals", 3);

			Options.SetDefaultValue("RobotStudio", "Quantity.AngularVelocity.Unit", "Unit.degreePerSecond");
			Options.SetDefaultValue("RobotStudio", "Quantity.AngularVelocity.DisplayDecimals", 2);
			Options.SetDefaultValue("RobotStudio", "Quantity.AngularVelocity.EditDecimals", 3);

			Options.SetDefaultValue("RobotStudio", "Quantity.Acceleration.Unit", "Unit.millimeterPerSecond2");
			Options.SetDefaultValue("RobotStudio", "Quantity.Acceleration.DisplayDecimals", 2);
			Options.SetDefaultValue("RobotStudio", "Quantity.Acceleration.EditDecimals", 3);

			Options.SetDefaultValue("RobotStudio", "Quantity.AngularAcceleration.Unit", "Unit.degreePerSecond2");
			Options.SetDefaultValue("RobotStudio", "Quantity.AngularAcceleration.DisplayDecimals", 2);
			Options.SetDefaultValue("RobotStudio", "Quantity.AngularAcceleration.EditDecimals", 3);

			Options.SetDefaultValue("RobotStudio", "Quantity.Inertia.Unit", "Unit.kgmeter2");
			Options.SetDefaultValue("RobotStudio", "Quantity.Inertia.DisplayDecimals", 2);
			Options.SetDefaultValue("RobotStudio", "Quantity.Inertia.EditDecimals", 3);

			Options.SetDefaultValue("RobotStudio", "Quantity.Power.Unit", "Unit.watt");
			Options.SetDefaultValue("RobotStudio", "Quantity.Power.DisplayDecimals", 2);
			Options.SetDefaultValue("RobotStudio", "Quantity.Power.EditDecimals", 3);

			Options.SetDefaultValue("RobotStudio", "Quantity.Quaternion.Unit", "Unit.QuarternionRotation");
			// Quaternion components default to 5 decimals for both display and editing, unlike the
			// 2 and 3 used for the other quantities.
			Options.SetDefaultValue("RobotStudio", "Quantity.Quaternion.DisplayDecimals", 5);
			Options.SetDefaultValue("RobotStudio", "Quantity.Quaternion.EditDecimals", 5);

			Options.SetDefaultValue("RobotStudio", "Orientation.AsQuaternions", false);

			// Graphics
			Options.SetDefaultValue("RobotStudio", "Graphics.MultiSampleCount", 4);
			Options.SetDefaultValue("RobotStudio", "Graphics.DefaultFont", "Consolas");
			Options.SetDefaultValue("RobotStudio", "Graphics.AdvancedLighting", false);
			Options.SetDefaultValue("RobotStudio", "Graphics.Projection", 0);
			Options.SetDefaultValue("RobotStudio", "Graphics.BackgroundTheme", true);
			// This overload takes explicit red, green and blue values and is fully opaque. The
			// floor and selection colors below use the single-int overload, which packs alpha in
			// the top byte.
			Options.SetDefaultValue("RobotStudio", "Graphics.BackgroundColor", System.Drawing.Color.FromArgb(209, 211, 214));
			Options.SetDefaultValue("RobotStudio", "Graphics.ShowFloor", true);
			Options.SetDefaultValue("RobotStudio", "Graphics.FloorColor", System.Drawing.Color.FromArgb(0x66cccccc));
			Options.SetDefaultValue("RobotStudio", "Graphics.ShowUCSFrame", true);
			Options.SetDefaultValue("RobotStudio", "Graphics.ShowUCSGrid", true);
			Options.SetDefaultValue("RobotStudio", "Graphics.GridSpace", 1.0);
			Options.SetDefaultValue("RobotStudio", "Graphics.ShowCSys", true);
			Options.SetDefaultValue("RobotStudio", "Graphics.ShowControls", true);
			Options.SetDefaultValue("RobotStudio", "Graphics.DetailLevel", -2);
			Options.SetDefaultValue("RobotStudio", "Graphics.BackFaceCulling", true);
			Options.SetDefaultValue("RobotStudio", "Graphics.ScreenSizeCulling", 2.0);
			Options.SetDefaultValue("RobotStudio", "Graphics.ShadowTextureSize", 2048);
			Options.SetDefaultValue("RobotStudio", "Graphics.NavigationSensitivity", 1.0);
			Options.SetDefaultValue("RobotStudio", "Graphics.Navigation.ZoomState", "Middle|Control + Right");
			Options.SetDefaultValue("RobotStudio", "Graphics.Navigation.RotateState", "Left,Middle|Right,Middle|Control,Shift + Left");
			Options.SetDefaultValue("RobotStudio", "Graphics.Navigation.TranslateState", "Control + Left");
			Options.SetDefaultValue("RobotStudio", "Graphics.Navigation.ZoomRectState", "Shift + Right");
			Options.SetDefaultValue("RobotStudio", "Graphics.Navigation.PickRectState", "Shift + Left");
			Options.SetDefaultValue("RobotStudio", "Graphics.SelectionRadius", 5.0);
			Options.SetDefaultValue("RobotStudio", "Graphics.SelectionColor", System.Drawing.Color.FromArgb(0x400000ff));
			Options.SetDefaultValue("RobotStudio", "Graphics.SelectionPreview", true);
			Options.SetDefaultValue("RobotStudio", "Graphics.ShowLocalCSys", true);
			Options.SetDefaultValue("RobotStudio", "Graphics.FrameSize.Current", 0.05);
			Options.SetDefaultValue("RobotStudio", "Graphics.ShowTargetNames", false);
			Options.SetDefaultValue("RobotStudio", "Graphics.ShowFrameNames", false);
			Options.SetDefaultValue("RobotStudio", "Graphics.ShowPathNames", false);

			Options.SetDefaultValue("RobotStudio", "Graphics.Rift.Mirror", true);
			Options.SetDefaultValue("RobotStudio", "Graphics.Rift.Quality", 100);

			Options.SetDefaultValue("RobotStudio", "Graphics.Stereo.DisableAA", true);

			// Physics
			Options.SetDefaultValue("RobotStudio", "Physics.CollisionGeometryQuality", 1);

			// Geometry
			Options.SetDefaultValue("RobotStudio", "Geometry.DetailFine.Enabled", false);
			// Normal tolerances are given in degrees and stored in radians. For example, 10° ×
			// π/180 ≈ 0.1745; the medium and coarse levels below convert 22.5° and 45° the same
			// way.
			Options.SetDefaultValue("RobotStudio", "Geometry.DetailFine.NormalTolerance", 10.0 * (Math.PI / 180));
			Options.SetDefaultValue("RobotStudio", "Geometry.DetailFine.SurfaceTolerance", 0.002);
			Options.SetDefaultValue("RobotStudio", "Geometry.DetailFine.CurveTolerance", 0.0002);
			Options.SetDefaultValue("RobotStudio", "Geometry.DetailFine.MaxFacetEdgeLength", 0.0);
			// The medium level is the only detail level enabled by default. Fine and coarse both
			// start disabled.
			Options.SetDefaultValue("RobotStudio", "Geometry.DetailMedium.Enabled", true);
			Options.SetDefaultValue("RobotStudio", "Geometry.DetailMedium.NormalTolerance", 22.5 * (Math.PI / 180));
			Options.SetDefaultValue("RobotStudio", "Geometry.DetailMedium.SurfaceTolerance", 0.01);
			Options.SetDefaultValue("RobotStudio", "Geometry.DetailMedium.CurveTolerance", 0.001);
			Options.SetDefaultValue("RobotStudio", "Geometry.DetailCoarse.Enabled", false);
			Options.SetDefaultValue("RobotStudio", "Geometry.DetailCoarse.NormalTolerance", 45.0 * (Math.PI / 180));
			Options.SetDefaultValue("RobotStudio", "Geometry.DetailCoarse.SurfaceTolerance", 0.05);
			Options.SetDefaultValue("RobotStudio", "Geometry.DetailCoarse.CurveTolerance", 0.005);
			Options.SetDefaultValue("RobotStudio", "Geometry.JoinCurves.Tolerance", 0.0);
			Options.SetDefaultValue("RobotStudio", "Geometry.SurfaceModel", false);
			// These three converter flags are stored in a separate section from the geometry keys
			// around them.
			Options.SetDefaultValue("CAD Converter", "TranslateHidden", false);
			Options.SetDefaultValue("CAD Converter", "TranslateAttributes", true);
			Options.SetDefaultValue("CAD Converter", "Healing", false);

			Options.SetDefaultValue("RobotStudio", "Geometry.AutoPath.MaxGap", 0.0001);
			Options.SetDefaultValue("RobotStudio", "Geometry.AutoPath.MinDist", 0.003);
			Options.SetDefaultValue("RobotStudio", "Geometry.AutoPath.ConstantDist", 0.010);
			Options.SetDefaultValue("RobotStudio", "Geometry.AutoPath.ChoordDev", 0.005);
			Options.SetDefaultValue("RobotStudio", "Geometry.AutoPath.MaxRadius", 100.0);

			// Collision Detection
			Options.SetDefaultValue("RobotStudio", "Collision.Mode", 1);
			Options.SetDefaultValue("RobotStudio", "Collision.StopSimulation", false);
			Options.SetDefaultValue("RobotStudio", "Collision.LogToOutput", true);
			Options.SetDefaultValue("RobotStudio", "Collision.LogToFile", false);
			Options.SetDefaultValue("RobotStudio", "Collision.LogFile", "");
			Options.SetDefaultValue("RobotStudio", "Collision.FastCheck", false);

			// Clipboard
			Options.SetDefaultValue("RobotStudio", "Clipboard.ConfirmDelete", false);
			Options.SetDefaultValue("RobotStudio", "Clipboard.AckDeleteTargetDialog", true);

			// Program
			Options.SetDefaultValue("RobotStudio", "Rapid.ShowWarningGlobalWorkobject", true);
			Options.SetDefaultValue("RobotStudio", "Rapid.NotificationDefaultDataUsage", true);
			Options.SetDefaultValue("RobotStudio", "Program.ShowSyncDialogAfterLoad", true);
			Options.SetDefaultValue("RobotStudio", "Synchronization.ShowDefaultSyncSettingNotification", true);
			Options.SetDefaultValue("RobotStudio", "Synchronization.UseDefaultSyncSettings", true);

			// Operator Window
			Options.SetDefaultValue("RobotStudio", "Rapid.ShowOperatorWindow", false);
			Options.SetDefaultValue("RobotStudio", "OperatorWindow.BringToFront", true);

			// Creation tools
			Options.SetDefaultValue("RobotStudio", "CreateWorkObjectTool.WobjStorageType", 2);
			Options.SetDefaultValue("RobotStudio", "CreateToolDataTool.ToolStorageType", 2);
			Options.SetDefaultValue("RobotStudio", "CreateJointTargetTool.JointTargetStorageType", 0);
			Options.SetDefaultValue("RobotStudio", "CreateToolDataTool.SetToolAsActive", true);
			Options.SetDefaultValue("RobotStudio", "CreateWorkObjectTool.SetWorkobjectAsActive", true);

			// Sync in Data
			Options.SetDefaultValue("RobotStudio", "SyncDataPath.ModuleName", "Module1");
			Options.SetDefaultValue("RobotStudio", "SyncDataTarget.ModuleName", "Module1");
			Options.SetDefaultValue("RobotStudio", "SyncDataToolData.ModuleName", "CalibData");
			Options.SetDefaultValue("RobotStudio", "SyncDataWorkObject.ModuleName", "CalibData");

			// Jog
			Options.SetDefaultValue("RobotStudio", "LinearJogTool.StepSize", 1.0);
			Options.SetDefaultValue("RobotStudio", "JointJogTool.StepSize", 1.0);

			// Appearance
			Options.SetDefaultValue("RobotStudio", "Appearance.PositionBackgroundRGB", true);
			Options.SetDefaultValue("RobotStudio", "Appearance.ColorTheme", "Blue");
			Options.SetDefaultValue("RobotStudio", "Appearance.ShowScreenTips", true);
			Options.SetDefaultValue("RobotStudio", "Appearance.GroupDocumentWindows", true);
			Options.SetDefaultValue("RobotStudio", "OutputWindow.ActivateOnError", true);
			Options.SetDefaultValue("RobotStudio", "Appearance.DefaultWindowZoomPercent", 100);

			// RobotApps
			Options.SetDefaultValue("RobotStudio", "ShowRobotAppsOnStartup", true);

			// Flex Pendant Viewer
			Options.SetDefaultValue("RobotStudio", "VFP.AlwaysOnTop", false);
			Options.SetDefaultValue("RobotStudio", "VFP.EnableTransperancy", true);
			Options.SetDefaultValue("RobotStudio", "VFP.ShowOWWarning", true);
			Options.SetDefaultValue("RobotStudio", "Controller.LogToFile", false);
			Options.SetDefaultValue("RobotStudio", "Controller.LogToConsole", false);

			// Sync
			Options.SetDefaultValue("RobotStudio", "SyncToVC.ShowAdvanced", false);

			// Advanced Options
			// ----------------
			Options.SetDefaultValue("RobotStudio", "ModifyCurve.ModifyMode", 0);
			Options.SetDefaultValue("RobotStudio", "Mechanism.ApproachVector", 2);
			Options.SetDefaultValue("RobotStudio", "Mechanism.TravelVector", 0);
			Options.SetDefaultValue("RobotStudio", "Mechanism.JumpCheckConfig", true);

			// File Operations
			Options.SetDefaultValue("RobotStudio", "Files.AutoSaveEnabled", true);
			// Unlike the other numeric defaults, the autosave interval is stored as the string
			// "20". Code that reads it must parse a string rather than unbox an int.
			Options.SetDefaultValue("RobotStudio", "Files.AutoSaveInterval", "20");
			Options.SetDefaultValue("RobotStudio", "Files.AutoStationBackup", true);
			Options.SetDefaultValue("RobotStudio", "Files.NumberOfStationBackups", 3);
			Options.SetDefaultValue("RobotStudio", "Files.ShowWarningStationLoadGeometry", true);

			// Controller
			Options.SetDefaultValue("RobotStudio", "Controller.VCWarning", true);

			// VC panel old
			Options.SetDefaultValue("RobotStudio", "Controller.VCPanelOld", false);

			// The default is not a constant. It follows the application configuration's
			// InternalUse flag as read when this method runs.
			Options.SetDefaultValue("RobotStudio", "Controller.ShowVirtualControllers", ValleTia.GUISupport.AppConfiguration.InternalUse);

			// Backup
			Options.SetDefaultValue("RobotStudio", "Backup.Zip", false);

			// Auto backup
			Options.SetDefaultValue("RobotStudio", "Controller.AutoBackup", true);

			// VC language
			Options.SetDefaultValue("RobotStudio", "Controller.UseControllerLanguage", false);
			Options.SetValue("RobotStudio", "Controller.LoadParams.FileOp", 2);
			
			// Modelling
			Options.SetDefaultValue("RobotStudio", "Modeling.ShowGroups", true);
			Options.SetDefaultValue("RobotStudio", "Modeling.ShowBodies", true);
			Options.SetDefaultValue("RobotStudio", "Modeling.ShowFaces", false);

			// Simulator
			Options.SetDefaultValue("RobotStudio", "Simulator.Resolution", 24.0);
			Options.SetDefaultValue("RobotStudio", "Simulator.Speed", 1.0);
			Options.SetDefaultValue("RobotStudio", "Simulator.FullSpeed", false);

			// Screenshot
			Options.SetDefaultValue("RobotStudio", "ScreenShot.CaptureAll", true);
			Options.SetDefaultValue("RobotStudio", "ScreenShot.Clipboard", true);
			Options.SetDefaultValue("RobotStudio", "ScreenShot.SaveFile", true);
			// The screenshot folder defaults to the current user's Pictures folder, resolved at
			// startup.
			Options.SetDefaultValue("RobotStudio", "ScreenShot.FileLocation", Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
			Options.SetDefaultValue("RobotStudio", "ScreenShot.FileName", "RobotStudio");
			Options.SetDefaultValue("RobotStudio", "ScreenShot.FileFormat", "JPG");

			// Recorder
			Options.SetDefaultValue("RobotStudio", "Recorder.FrameRate", 20);
			Options.SetDefaultValue("RobotStudio", "Recorder.LimitResolution", false);
			Options.SetDefaultValue("RobotStudio", "Recorder.MaxWidth", 800);
			Options.SetDefaultValue("RobotStudio", "Recorder.MaxHeight", 600);

			// The path is built as a sibling of the user's Documents folder and normalized by
			// GetFullPath. For example, C:\Users\name\Documents combined with ..\Videos resolves
			// to C:\Users\name\Videos.
			string defaultRecorderPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"..\Videos"));
			// If that Videos folder does not exist, the recorder default falls back to the
			// Documents folder itself, so the default always names an existing folder when it is
			// computed.
			if (!System.IO.Directory.Exists(defaultRecorderPath))
				defaultRecorderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			Options.SetDefaultValue("RobotStudio", "Recorder.FileLocation", defaultRecorderPath);
			Options.SetDefaultValue("RobotStudio", "Recorder.FileName", "RobotStudio");
			Options.SetDefaultValue("RobotStudio", "Recorder.FileFormat", "");
			Options.SetDefaultValue("RobotStudio", "Recorder.Compression", "");
			Options.SetDefaultValue("RobotStudio", "Recorder.StartTime", 0.5);
			Options.SetDefaultValue("RobotStudio", "Recorder.StopTime", 0.0);
			Options.SetDefaultValue("RobotStudio", "Recorder.IncludeMouseCursor", true);

			// Text editor
			Options.SetDefaultValue("RobotStudio", "TextEditor.WrapLines", false);
			Options.SetDefaultValue("RobotStudio", "TextEditor.ShowLineNumbers", true);
			Options.SetDefaultValue("RobotStudio", "TextEditor.ShowRuler", false);
			Options.SetDefaultValue("RobotStudio", "TextEditor.ShowWhitespace", false);
			Options.SetDefaultValue("RobotStudio", "TextEditor.TabsToSpaces", true);
			Options.SetDefaultValue("RobotStudio", "TextEditor.TabSize", 4);
			Options.SetDefaultValue("RobotStudio", "TextEditor.CompletionMode", true);
			// RAPID editor
			Options.SetDefaultValue("RobotStudio", "RapidEditor.Style.Default.ForeColor", System.Drawing.Color.Black.ToArgb());
			Options.SetDefaultValue("RobotStudio", "RapidEditor.Style.InstalledIdentifier.ForeColor", System.Drawing.Color.FromArgb(255, 30, 110, 145).ToArgb());
			Options.SetDefaultValue("RobotStudio", "RapidEditor.Style.OtherIdentifier.ForeColor", System.Drawing.Color.Black.ToArgb());
			Options.SetDefaultValue("RobotStudio", "RapidEditor.Style.ReservedWord.ForeColor", System.Drawing.Color.FromArgb(255, 0, 0, 255).ToArgb());
			Options.SetDefaultValue("RobotStudio", "RapidEditor.Style.Comment.ForeColor", System.Drawing.Color.FromArgb(255, 0, 128, 0).ToArgb());
			Options.SetDefaultValue("RobotStudio", "RapidEditor.Style.String.ForeColor", System.Drawing.Color.FromArgb(255, 128, 0, 0).ToArgb());
			Options.SetDefaultValue("RobotStudio", "RapidEditor.Style.Number.ForeColor", System.Drawing.Color.Black.ToArgb());
			Options.SetDefaultValue("RobotStudio", "RapidEditor.Style.Placeholder.ForeColor", System.Drawing.Color.FromArgb(255, 200, 0, 0).ToArgb());
			Options.SetDefaultValue("RobotStudio", "RapidEditor.Style.Placeholder.BackColor", System.Drawing.Color.FromArgb(255, 200, 240, 210).ToArgb());
			Options.SetDefaultValue("RobotStudio", "RapidEditor.Style.Placeholder.Italic", true);
			Options.SetDefaultValue("RobotStudio", "RapidEditor.AutoSave", true);

			// RAPID profiler
			Options.SetDefaultValue("RobotStudio", "RapidProfiler.SpyFileName.AlwaysAsk", true);
			Options.SetDefaultValue("RobotStudio", "RapidProfiler.SpyFileName", "spy.log");
			Options.SetDefaultValue("RobotStudio", "RapidProfiler.AutoAnalyze", true);

			// Flex Pendant viewer
			Options.SetDefaultValue("RobotStudio", "FlexPendantViewer.AutoReload", false);
			Options.SetDefaultValue("RobotStudio", "FlexPendantViewer.ReloadInterval", 10);

			// Undo queue size
			Options.SetDefaultValue("RobotStudio", "Undo.QueueSize", 10);

			// Unlike most version-like values, this is stored as a string, so it is compared as
			// text wherever it is read.
			Options.SetDefaultValue("RobotStudio", "SafeMoveVersion", "1.1");

			// Misc add-in configurations
			Options.SetDefaultValue("RobotStudio", "GeneralAddins.IntegratedVision.AutoLoad", false);

			#region UsageLogger
			// Set defaultvalues for usage logger
			Options.SetDefaultValue("RobotStudio", "UsageLogger.AllowEgress", true);
			#endregion

			Options.SetDefaultValue("RobotStudio", "Backstage.StartPage", "BackstageTabNew");
			Options.SetDefaultValue("RobotStudio", "Directories.DownloadPacksToCustomLocation", false);
			Options.SetDefaultValue("RobotStudio", "Directories.UnpackPacksToCustomLocation", false);
			Options.SetDefaultValue("RobotStudio", "Unpack.ToSolution", false);

			#region CompareTool

			// Importing configuration for the defaultvalue in the compare control.
			Options.SetDefaultValue("RobotStudio", "CompareMainControl.IgnoreComments", true);
			Options.SetDefaultValue("RobotStudio", "CompareMainControl.IgnorePersVariables", true);
			Options.SetDefaultValue("RobotStudio", "CompareMainControl.IgnoreWhiteSpace", false);
			Options.SetDefaultValue("RobotStudio", "CompareMainControl.IgnoreBackInfo", true);
			Options.SetDefaultValue("RobotStudio", "CompareMainControl.IgnoreCase", false);
			// All four compare defaults, left and right folder and file alike, resolve to the same
			// document folder from a single GetDocumentFolder call pattern.
			Options.SetDefaultValue("RobotStudio", "CompareMainControl.DefaultPathFolderLeft", ValleTia.GUISupport.AppConfiguration.GetDocumentFolder(ValleTia.GUISupport.FolderType.Compare, false));
			Options.SetDefaultValue("RobotStudio", "CompareMainControl.DefaultPathFolderRight", ValleTia.GUISupport.AppConfiguration.GetDocumentFolder(ValleTia.GUISupport.FolderType.Compare, false));
			Options.SetDefaultValue("RobotStudio", "CompareMainControl.DefaultPathFileLeft", ValleTia.GUISupport.AppConfiguration.GetDocumentFolder(ValleTia.GUISupport.FolderType.Compare, false));
			Options.SetDefaultValue("RobotStudio", "CompareMainControl.DefaultPathFileRight", ValleTia.GUISupport.AppConfiguration.GetDocumentFolder(ValleTia.GUISupport.FolderType.Compare, false));

			#endregion

			// A legacy user-list file in the local app-data directory is converted once into the
			// MRU list and then deleted, so later startups skip this block.
			string uasFile = System.IO.Path.Combine(ValleTia.GUISupport.AppConfiguration.LocalAppDataDirectory, "uasusers.xml");
			if (System.IO.File.Exists(uasFile)) {
				// Failures in loading, reading or deleting are all swallowed, so startup
				// continues. If the failure happens before Delete, the file stays in place and the
				// migration is attempted again on the next call.
				try {
					XDocument uasDocument = XDocument.Load(uasFile);
					// Takes the text of the UserName child from each UASUser element under the
					// root's UASUsers element, in document order. A missing UASUsers or UserName
					// element causes an exception that the empty catch absorbs.
					ValleTia.GUISupport.AppConfiguration.SetMRUList("UASUsers", uasDocument.Root.Element("UASUsers").Elements("UASUser").Select(e => e.Element("UserName").Value));
					// The file is deleted only after SetMRUList returns, so the names are stored
					// before the source is removed.
					System.IO.File.Delete(uasFile);
				}
				catch { }
			}
		}

		#endregion
	}
}
