// Stand-in for the host API's internal services (RobotStudio.API.Internal): build configuration,
// local usage logging, DPI scaling, web addresses and downloads, file helpers, Win32 wrappers and
// the tool-control services.
using System;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using ValleTia.GUISupport;

namespace RobotStudio.API.Internal
{
	public static class ApiConfiguration
	{
		/// <summary>"Production", "Developer" or another tag, from the BuildTag app setting.</summary>
		public static string BuildTag { get { return ConfigurationManager.AppSettings["BuildTag"] ?? "Production"; } }

		/// <summary>Puts the program's folder first on the search path of native libraries.</summary>
		public static void SetInteropPath()
		{
			var path = System.Environment.GetEnvironmentVariable("PATH") ?? "";
			if (!path.Split(Path.PathSeparator).Contains(AppConfiguration.BinDirectory))
				System.Environment.SetEnvironmentVariable("PATH", AppConfiguration.BinDirectory + Path.PathSeparator + path);
		}
	}

	/// <summary>Usage events, written to a log file on this machine only.</summary>
	public static class UsageLogger
	{
		static bool _internalTags;

		static string LogFile { get { return Path.Combine(AppConfiguration.LocalAppDataDirectory, "Usage.log"); } }

		/// <summary>A random id made once for this machine's user data.</summary>
		public static string MachineId
		{
			get
			{
				var file = Path.Combine(AppConfiguration.LocalAppDataDirectory, "MachineId");
				if (!File.Exists(file))
					File.WriteAllText(file, Guid.NewGuid().ToString("N"));
				return File.ReadAllText(file).Trim();
			}
		}

		public static void Initialize(bool internalTags)
		{
			_internalTags = internalTags;
		}

		public static void Log(params string[] entry)
		{
			File.AppendAllText(LogFile, DateTime.Now.ToString("s") + (_internalTags ? "\t[tagged]\t" : "\t") + string.Join("\t", entry) + System.Environment.NewLine);
		}
	}

	public static class DpiSupport
	{
		static float? _factor;

		/// <summary>The screen's resolution relative to 96 dpi.</summary>
		public static float Factor
		{
			get
			{
				if (_factor == null)
					using (var g = Graphics.FromHwnd(IntPtr.Zero))
						_factor = g.DpiX / 96f;
				return _factor.Value;
			}
		}

		public static Size SmallImageSize { get { return Adjust(new Size(16, 16)); } }

		public static int Adjust(int value) { return (int)Math.Round(value * Factor); }

		/// <summary>Scales only when the screen's factor reaches the threshold.</summary>
		public static int Adjust(int value, float threshold) { return Factor >= threshold ? Adjust(value) : value; }

		public static Size Adjust(Size size) { return new Size(Adjust(size.Width), Adjust(size.Height)); }

		public static Size Adjust(Size size, float threshold) { return Factor >= threshold ? Adjust(size) : size; }
	}

	public class WebHelper
	{
		/// <summary>
		/// The web addresses, from the app settings "Url.&lt;name&gt;"; an address in the application
		/// domain's data under the same key comes first (a test's own service).
		/// </summary>
		public static class Url
		{
			static string Get(string name) { return AppDomain.CurrentDomain.GetData("Url." + name) as string ?? ConfigurationManager.AppSettings["Url." + name]; }

			public static string Services { get { return Get("Services"); } }
			public static string ActivationService { get { return Get("ActivationService"); } }
			public static string ManualActivation { get { return Get("ManualActivation"); } }
			public static string InternalLicense { get { return Get("InternalLicense"); } }
			public static string ABBCommunity { get { return Get("Community"); } }
			public static string DevCenter { get { return Get("DevCenter"); } }
			public static string RobotAppsWeb { get { return Get("RobotAppsWeb"); } }
			public static string RobotAppsApi { get { return Get("RobotAppsApi"); } }
			public static string OnlineTutorials { get { return Get("OnlineTutorials"); } }
			public static string Rss { get { return Get("Rss"); } }
		}

		public static bool HasInternetConnectivity
		{
			get { return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable(); }
		}

		public static async Task<XDocument> DownloadXmlDocument(string url)
		{
			using (var client = new HttpClient())
				return XDocument.Parse(await client.GetStringAsync(url));
		}
	}

	public static class FileServices
	{
		public static bool IsValidFilePath(string path, bool mustExist)
		{
			if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
				return false;
			return !mustExist || File.Exists(path);
		}

		/// <summary>Removes the downloaded-file mark (the Zone.Identifier stream) from a file.</summary>
		public static bool UnblockFile(string path)
		{
			try
			{
				var mark = path + ":Zone.Identifier";
				if (File.Exists(mark))
					File.Delete(mark);
				return File.Exists(path);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>Lets every user of the machine write the file.</summary>
		public static void AllowAllUserAccess(string path)
		{
			File.SetAttributes(path, File.GetAttributes(path) & ~FileAttributes.ReadOnly);
		}

		public static void CopyDirectory(string source, string destination, bool overwrite, bool recursive)
		{
			Directory.CreateDirectory(destination);
			foreach (var file in Directory.GetFiles(source))
				File.Copy(file, Path.Combine(destination, Path.GetFileName(file)), overwrite);
			if (recursive)
				foreach (var dir in Directory.GetDirectories(source))
					CopyDirectory(dir, Path.Combine(destination, Path.GetFileName(dir)), overwrite, true);
		}
	}

	public static class Win32
	{
		[StructLayout(LayoutKind.Sequential)]
		public struct COPYDATASTRUCT
		{
			public IntPtr dwData;
			public int cbData;
			public IntPtr lpData;
		}

		[DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

		/// <summary>Sends a string with a tag to another program's window (WM_COPYDATA).</summary>
		public static void SendString(IntPtr hWnd, int tag, string text)
		{
			var data = new COPYDATASTRUCT { dwData = new IntPtr(tag), cbData = (text.Length + 1) * 2, lpData = Marshal.StringToHGlobalUni(text) };
			try
			{
				SendMessage(hWnd, 0x4A, IntPtr.Zero, ref data);
			}
			finally
			{
				Marshal.FreeHGlobal(data.lpData);
			}
		}
	}

	public static class APIHelper
	{
		/// <summary>Licence details are read afresh on every query here, so nothing is cached to drop.</summary>
		public static void InvalidateCachedLicenseInformation() { }
	}

	/// <summary>Shows tool controls in the program's tool-control window.</summary>
	public static class ToolControlServices
	{
		internal static IToolControlWindow Window { get; set; }

		public static void CloseActiveToolControl()
		{
			Window?.CloseActiveToolControl(true);
		}

		/// <summary>Moves the active tool control into a window of its own.</summary>
		public static void TearOffActiveToolControl()
		{
			var window = Window as ToolWindow;
			var control = window?.Control?.Controls.Cast<Control>().FirstOrDefault();
			if (control == null)
				return;
			window.Control.Controls.Remove(control);
			var form = new Form { Text = control.Text, ClientSize = control.Size, FormBorderStyle = FormBorderStyle.SizableToolWindow };
			form.Controls.Add(control);
			form.FormClosed += (s, e) => CloseActiveToolControl();
			form.Show(UIEnvironment.MainWindow);
		}
	}

	public static class ToolControlServicesInternal
	{
		public static void Initialize(IToolControlWindow window)
		{
			ToolControlServices.Window = window;
		}
	}
}
