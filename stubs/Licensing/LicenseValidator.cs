// Stand-in for the host's licence validator (DRAVEVIO.Robotics.RobotStudio.LicenseValidator): it
// initializes, but installs no licence: its store stays empty, and installing, checking out and
// checking in always fail. The network licence server setting is kept in the options.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace DRAVEVIO.Robotics.RobotStudio
{
	public enum LicenseType { Standalone, Network, Floating }

	public class LicenseInformation
	{
		public string ActivationKey { get; set; }
		public IEnumerable<string> Features { get; set; }
		public bool IsValid { get; set; }
		public bool IsTrial { get; set; }
		public bool IsPermanent { get; set; }
		public LicenseType Type { get; set; }
		public DateTime ExpirationDate { get; set; }
		public string State { get; set; }
		public string VendorInfo { get; set; }
		public TimeSpan MaxCheckoutTime { get; set; }
	}

	/// <summary>The network licence server: the address is stored; it hands out no licence.</summary>
	public class LicenseDistributor
	{
		public string ServerUrl
		{
			get { return Options.GetValue("Licensing", "ServerUrl") as string ?? ""; }
			set { Options.SetValue("Licensing", "ServerUrl", value); Options.Save(); }
		}

		public string ServerName
		{
			get
			{
				Uri uri;
				return Uri.TryCreate(ServerUrl, UriKind.Absolute, out uri) ? uri.Host : "";
			}
		}

		public bool IsCheckedout { get { return false; } }

		/// <summary>Whether the server answers on its port within the time given.</summary>
		public Task<bool> GetConnectionState(int timeoutMs)
		{
			return Task.Run(() =>
			{
				Uri uri;
				if (!Uri.TryCreate(ServerUrl, UriKind.Absolute, out uri))
					return false;
				using (var client = new TcpClient())
				{
					try
					{
						return client.ConnectAsync(uri.Host, uri.Port).Wait(timeoutMs) && client.Connected;
					}
					catch (AggregateException)
					{
						return false;
					}
				}
			});
		}

		public void Checkout(TimeSpan duration, string feature)
		{
			throw new Microsoft.Licensing.NotLicensedException("The licence server did not lend '" + feature + "'.");
		}

		public void Checkin()
		{
			throw new Microsoft.Licensing.NotLicensedException("No licence is checked out.");
		}

		public DateTime? GetCheckoutExpirationDate() { return null; }

		public TimeSpan? GetAvailableCheckoutTime(string feature, string product) { return null; }
	}

	public static class LicenseValidator
	{
		static string _lastError = "";

		public static bool Initialized { get; private set; }

		public static readonly LicenseDistributor Distributor = new LicenseDistributor();

		/// <summary>The product version licences are issued for, "major.minor".</summary>
		public static string CurrentVersion { get { return ValleTia.GUISupport.AppConfiguration.FriendlyVersion; } }

		public static void Initialize()
		{
			Initialized = true;
		}

		public static bool IsValidLicenseAvailable(string feature)
		{
			return GetInstalledLicenses().Any(l => l.IsValid && l.Features.Contains(feature));
		}

		public static bool GetLicenseInformation(string feature, out LicenseInformation information)
		{
			information = GetInstalledLicenses().FirstOrDefault(l => l.Features.Contains(feature));
			return information != null;
		}

		/// <summary>The licence store: nothing installs into it, so it stays empty; only a test's own call adds to it.</summary>
		internal static readonly List<LicenseInformation> Installed = new List<LicenseInformation>();

		public static LicenseInformation[] GetInstalledLicenses()
		{
			return Installed.ToArray();
		}

		public static bool InstallLicense(byte[] data, out LicenseInformation information, bool trial)
		{
			information = null;
			_lastError = "The licence data is not valid.";
			return false;
		}

		public static void UninstallLicense(string activationKey)
		{
			if (Installed.RemoveAll(l => l.ActivationKey == activationKey) == 0)
				_lastError = "No licence with the key '" + activationKey + "' is installed.";
		}

		public static string GetLastError() { return _lastError; }
	}
}
