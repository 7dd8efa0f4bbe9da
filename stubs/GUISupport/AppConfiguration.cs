// Stand-in for the host's application configuration (ValleTia.GUISupport.AppConfiguration): the
// feature level worked out from the licences, versions, and the folders, all under one per-user
// data folder that the STUDIO_DATA_DIR environment variable can move.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DRAVEVIO.Robotics.RobotStudio;

namespace ValleTia.GUISupport
{
	public enum FeatureLevel { Viewer, Online, Limited, StudioLite, Basic, BasicPlus, StudioFull, Advanced, Premium, Custom, Developer, Internal }

	public enum FolderType { Projects, Compare }

	public static class AppConfiguration
	{
		static Version ProgramVersion { get { return Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0); } }

		/// <summary>Unlicensed programs run at Basic; only a test's own call sets another level.</summary>
		public static FeatureLevel FeatureLevel { get; internal set; } = FeatureLevel.Basic;

		public static bool InternalUse { get; private set; }

		public static string ApplicationName { get { return Assembly.GetEntryAssembly()?.GetName().Name ?? "Studio"; } }

		public static string FullVersion { get { return ProgramVersion.ToString(); } }
		public static string FriendlyVersion { get { return ProgramVersion.ToString(2); } }
		public static string ServicePack { get { return ProgramVersion.Build > 0 ? "SP" + ProgramVersion.Build : ""; } }

		public static string BinDirectory { get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar); } }
		public static string Bin32Directory { get { return BinDirectory; } }

		/// <summary>The program's own data (schemas, templates, help), shipped beside it.</summary>
		public static string DataDirectory { get { return BinDirectory; } }

		/// <summary>The per-user data folder: STUDIO_DATA_DIR, or the local application data folder.</summary>
		public static string LocalAppDataDirectory
		{
			get
			{
				var dir = System.Environment.GetEnvironmentVariable("STUDIO_DATA_DIR");
				if (string.IsNullOrEmpty(dir))
					dir = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), ApplicationName);
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static string CommonAppDataDirectory { get { return Path.Combine(LocalAppDataDirectory, "Common"); } }
		public static string UserRobotStudioDirectory { get { return Path.Combine(LocalAppDataDirectory, "Documents"); } }
		public static string UserProjectDirectory { get { return Path.Combine(UserRobotStudioDirectory, "Projects"); } }

		public static IEnumerable<string> AddinDirectories
		{
			get { return new[] { Path.Combine(BinDirectory, "Addins"), Path.Combine(UserRobotStudioDirectory, "Addins") }; }
		}

		public static string GetDocumentFolder(FolderType type, bool create)
		{
			var dir = Path.Combine(UserRobotStudioDirectory, type.ToString());
			if (create)
				Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>A file of this version's own, e.g. Layout → &lt;data&gt;/7.0/Layout.xml.</summary>
		public static string GetVersionedAppDataPath(string name, string extension)
		{
			var dir = Path.Combine(LocalAppDataDirectory, FriendlyVersion);
			Directory.CreateDirectory(dir);
			return Path.Combine(dir, name + extension);
		}

		/// <summary>Works out the feature level from the licences: a valid Premium licence gives Premium, none gives Basic.</summary>
		public static void LateInitialize()
		{
			FeatureLevel = LicenseValidator.IsValidLicenseAvailable("Premium") ? FeatureLevel.Premium : FeatureLevel.Basic;
			InternalUse = LicenseValidator.IsValidLicenseAvailable("Internal");
		}

		public static void UpdateMainWindowCaption()
		{
			var form = ValleTia.StudioAppFramework.StudioAppFrameworkHost.MainForm;
			var project = Project.ActiveProject;
			form.Text = project == null ? ApplicationName : project.Name + " - " + ApplicationName;
		}

		/// <summary>Creates the user's folders on a first start or after an upgrade.</summary>
		public static void CopyFilesToUser()
		{
			Directory.CreateDirectory(UserProjectDirectory);
			Directory.CreateDirectory(CommonAppDataDirectory);
		}

		public static IEnumerable<string> GetMRUList(string name)
		{
			var value = Options.GetValue("MRU", name) as string;
			return string.IsNullOrEmpty(value) ? new string[0] : value.Split('\n');
		}

		public static void SetMRUList(string name, IEnumerable<string> items)
		{
			Options.SetValue("MRU", name, string.Join("\n", items));
		}

		public static string GetLastUsedPath(string key)
		{
			return Options.GetValue("LastUsedPath", key) as string ?? UserProjectDirectory;
		}

		public static void SetLastUsedPath(string key, string path)
		{
			Options.SetValue("LastUsedPath", key, path);
		}
	}
}
