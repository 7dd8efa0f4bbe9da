/*
 * Runs the one-time startup of the online and station managers, each guarded by its own flag so
 * later calls return early. Station startup first makes sure online startup has run, then tells
 * add-ins that both dependencies are loaded.
 */
using System.Runtime.CompilerServices;
using RobotStudio.ExtensionManagement;
using ValleTia.StationManagement;
using ValleTia.OnlineManagement;
using ValleTia.GUISupport;
using ValleTia.Controller;

namespace RobotStudio
{
	internal static class RobotStudioInit
	{
		private static bool _onlineInitialized;
		private static bool _stationInitialized;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void InitializeStationManager()
		{
			if (_stationInitialized)
			{
				return;
			}
			InitializeOnlineManager();
			// The flag is set before StationManager.Initialize, so a nested call during it returns
			// early.
			_stationInitialized = true;
			StationManager.Initialize();
			AddinManager.DependenciesLoaded(AddinDependencies.Station | AddinDependencies.Online);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void InitializeOnlineManager()
		{
			if (_onlineInitialized)
			{
				return;
			}
			_onlineInitialized = true;
			OnlineManager.Initialize();
			// Any failure here is swallowed so add-ins are still told the online dependencies are
			// loaded.
			try
			{
				InitializeStationStuffForOnline();
			}
			catch
			{
			}
			AddinManager.DependenciesLoaded(AddinDependencies.Online);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void InitializeStationStuffForOnline()
		{
			// The status bar pane is only set up when StationManagement.dll is present in the bin
			// directory.
			if (System.IO.File.Exists(System.IO.Path.Combine(AppConfiguration.BinDirectory, "StationManagement.dll")))
			{
				ControllerStatusBarPane.Init();
			}
		}
	}
}
