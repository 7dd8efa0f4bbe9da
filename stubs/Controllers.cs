// Stand-ins for the host's controller services (DRAVEVIO.Robotics.RobotStudio.Controllers,
// RobotStudio.UI.Controller.Commands, RobotStudio.Services.RobApi): the list of recent
// controllers, kept in the options; no controller communication takes place.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using ValleTia.GUISupport;

namespace DRAVEVIO.Robotics.RobotStudio.Controllers
{
	public enum RecentControllerAvailability { Yes, YesLegacy, No }

	public class RecentControllerInfo
	{
		public Guid SystemId { get; set; }
		public string SystemName { get; set; }
		public string ControllerName { get; set; }
		public IPAddress IPAddress { get; set; }
		public RecentControllerAvailability Availability { get; set; }
		public bool LowBandwidthConnection { get; set; }
	}

	/// <summary>The controllers connected to lately, most recent first, stored in the options.</summary>
	public class RecentControllerCollection : IEnumerable<RecentControllerInfo>
	{
		public event EventHandler RecentControllersChanged;

		List<RecentControllerInfo> Read()
		{
			var xml = Options.GetValue("RobotStudio", "Controller.Recent") as string;
			if (string.IsNullOrEmpty(xml))
				return new List<RecentControllerInfo>();
			return XElement.Parse(xml).Elements("Controller").Select(e => new RecentControllerInfo
			{
				SystemId = Guid.Parse((string)e.Attribute("id")),
				SystemName = (string)e.Attribute("system"),
				ControllerName = (string)e.Attribute("name"),
				IPAddress = IPAddress.Parse((string)e.Attribute("address")),
				Availability = RecentControllerAvailability.No,
			}).ToList();
		}

		public void Remove(Guid systemId)
		{
			var list = Read();
			list.RemoveAll(c => c.SystemId == systemId);
			Options.SetValue("RobotStudio", "Controller.Recent", new XElement("RecentControllers", list.Select(c =>
				new XElement("Controller", new XAttribute("id", c.SystemId), new XAttribute("system", c.SystemName ?? ""),
					new XAttribute("name", c.ControllerName ?? ""), new XAttribute("address", c.IPAddress)))).ToString());
			RecentControllersChanged?.Invoke(this, EventArgs.Empty);
		}

		public IEnumerator<RecentControllerInfo> GetEnumerator() { return Read().GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public static class ControllerManager
	{
		public static readonly RecentControllerCollection RecentControllers = new RecentControllerCollection();

		/// <summary>Opens a RAPID module, system module or configuration file in a text editor window.</summary>
		public static bool ShowControllerUserInterface(string file)
		{
			if (!File.Exists(file))
				return false;
			switch (Path.GetExtension(file).ToLowerInvariant())
			{
				case ".mod":
				case ".sys":
				case ".cfg":
					ValleTia.OnlineManagement.FileTextEditorWindow.Open(file);
					return true;
				default:
					return false;
			}
		}
	}
}

namespace RobotStudio.UI.Controller.Commands
{
	using DRAVEVIO.Robotics.RobotStudio.Controllers;

	public static class ConnectController
	{
		/// <summary>No controller communication: the attempt is reported as failed in the output window.</summary>
		public static Task TryConnect(Guid systemId, RecentControllerInfo info, bool silent = false, object credentials = null, object options = null)
		{
			Logger.AddMessage(new LogMessage("Could not connect to controller " + (info?.ControllerName ?? systemId.ToString()) + " (" + info?.IPAddress + ").", "Controller", LogMessageSeverity.Warning));
			return Task.FromResult(0);
		}

		public static void FillRecentControllersMenu(DisplayCommandGroupEventArgs e)
		{
			foreach (var info in ControllerManager.RecentControllers)
				e.AddItem(info.SystemName + " (" + info.ControllerName + ")", info);
		}
	}

	/// <summary>The command that resets a controller's user authorization: no controller is connected.</summary>
	public class UASReset
	{
		public void Register(string id)
		{
			var button = CommandBarButton.FromID(id);
			if (button != null)
				button.Implementation = () => Logger.AddMessage(new LogMessage(button.Caption + ": no controller is connected.", "Controller", LogMessageSeverity.Warning));
		}
	}
}

namespace RobotStudio.Services.RobApi
{
	public enum RobCtrlType { RealController, VirtualController }

	public class RobControllerInfo
	{
		public Guid SystemId { get; set; }
		public RobCtrlType Type { get; set; }
		public string VCSystemPath { get; set; }
	}

	public static class RobApiSettings
	{
		public static bool TraceRobComCtrlServer { get; set; }
	}

	/// <summary>
	/// No network scan: the controllers found are the local virtual controllers, the systems in
	/// the Systems folder of the data folder (one folder each, its id made from its name).
	/// </summary>
	public static class RobNetscan
	{
		public static Task<IEnumerable<RobControllerInfo>> GetAllControllersAsync(bool includeVirtual)
		{
			var dir = Path.Combine(AppConfiguration.LocalAppDataDirectory, "Systems");
			var systems = includeVirtual && Directory.Exists(dir) ? Directory.GetDirectories(dir) : new string[0];
			using (var md5 = MD5.Create())
				return Task.FromResult<IEnumerable<RobControllerInfo>>(systems.Select(d => new RobControllerInfo
				{
					SystemId = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(Path.GetFileName(d)))),
					Type = RobCtrlType.VirtualController,
					VCSystemPath = d,
				}).ToList());
		}
	}

	public static class RobVcFactory
	{
		/// <summary>Stops a local virtual controller: its system is marked stopped (a Stopped file in its folder); its process is ended by the caller.</summary>
		public static async Task StopVC(Guid systemId, bool force)
		{
			foreach (var system in (await RobNetscan.GetAllControllersAsync(true)).Where(c => c.SystemId == systemId))
			{
				File.WriteAllText(Path.Combine(system.VCSystemPath, "Stopped"), DateTime.Now.ToString("o"));
				Logger.AddMessage(new LogMessage("Virtual controller " + Path.GetFileName(system.VCSystemPath) + " stopped.", "Controller"));
			}
		}
	}
}

namespace RobotStudio.Services.RobApi.Desktop
{
	public static class RobPlatformDesktopInit
	{
		public static void Initialize() { }
	}
}
