// Stand-in for the host's package management (RobotStudio.API.Internal.ExtensionManagement):
// distribution packages are folders under the per-user Packages folder, each described by a
// package.xml manifest (or, when made from a product manifest, a robot package folder); a .rspak
// file is a zip of such a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using RobotStudio.Services.Systems.Gandalf;
using ValleTia.GUISupport;

namespace RobotStudio.API.Internal.ExtensionManagement
{
	public enum PackageComponentType { AddinWithRsAddin, DOTNETRobotCompilation, Library, Other }

	public enum PackageInstallationResult { Success, Failed, ContactServerFailed, AlreadyInstalled, Cancelled }

	public enum PackageUninstallationResult { Success, RestartRequired, Error }

	public class PackageDocument
	{
		public string Title { get; set; }
		public string Path { get; set; }
		public string Description { get; set; }
		public string DocumentType { get; set; }
	}

	public class PackageComponent
	{
		public DistributionPackage Package { get; set; }
		public PackageComponentType ComponentType { get; set; }
		public string Name { get; set; }
		public string FullPath { get; set; }
		public override string ToString() { return Name; }
	}

	public class DistributionPackage
	{
		public string PackageId { get; private set; }
		public Version Version { get; private set; }
		public string Title { get; private set; }
		public string Description { get; private set; }
		public string Directory { get; private set; }
		public string Information { get; private set; }
		public List<PackageDocument> Documents { get; private set; }
		public List<PackageComponent> Components { get; private set; }

		/// <summary>Marked for removal: its folder could not be deleted yet.</summary>
		public bool IsDeleted { get { return File.Exists(System.IO.Path.Combine(Directory, ExtensionManager.DeletedMark)); } }

		public PackageDocument Manual { get { return Documents.FirstOrDefault(d => d.DocumentType == "Manual"); } }
		public PackageDocument ReleaseNotes { get { return Documents.FirstOrDefault(d => d.DocumentType == "ReleaseNotes"); } }

		/// <summary>
		/// Reads a package folder's manifest. A folder made from a product manifest (.rmf) has none:
		/// it is named "id-version", and its products lie in its robot package folder.
		/// </summary>
		internal static DistributionPackage Load(string directory)
		{
			string manifest = System.IO.Path.Combine(directory, ExtensionManager.ManifestName);
			string name = System.IO.Path.GetFileName(directory);
			var root = File.Exists(manifest) ? XElement.Load(manifest) : new XElement("Package",
				new XAttribute("id", name.Substring(0, name.LastIndexOf('-'))), new XAttribute("version", name.Substring(name.LastIndexOf('-') + 1)));
			Func<string, string> full = p => System.IO.Path.Combine(directory, p ?? "");
			var package = new DistributionPackage
			{
				PackageId = (string)root.Attribute("id"),
				Version = Version.Parse((string)root.Attribute("version")),
				Title = (string)root.Attribute("title") ?? (string)root.Attribute("id"),
				Description = (string)root.Element("Description"),
				Directory = directory,
				Information = (string)root.Attribute("information"),
			};
			package.Documents = root.Elements("Document").Select(d => new PackageDocument
			{
				Title = (string)d.Attribute("title"),
				Path = full((string)d.Attribute("path")),
				Description = (string)d.Attribute("description"),
				DocumentType = (string)d.Attribute("type"),
			}).ToList();
			package.Components = root.Elements("Component").Select(c => new PackageComponent
			{
				Package = package,
				ComponentType = (PackageComponentType)Enum.Parse(typeof(PackageComponentType), (string)c.Attribute("type")),
				Name = (string)c.Attribute("name"),
				FullPath = full((string)c.Attribute("path")),
			}).ToList();
			string products = RobotwarePackageComponentScanner.GetRobotPackageDirectory(directory);
			if (System.IO.Directory.Exists(products))
				foreach (var rmf in System.IO.Directory.GetFiles(products, "*.rmf", SearchOption.AllDirectories))
				{
					string guid, version;
					RmfHelper.GetRmfInfo(rmf, out guid, out version);
					package.Components.Add(new PackageComponent
					{
						Package = package,
						ComponentType = PackageComponentType.DOTNETRobotCompilation,
						Name = guid + "_" + version,
						FullPath = System.IO.Directory.GetFiles(System.IO.Path.GetDirectoryName(rmf), "*.rpk").FirstOrDefault() ?? rmf,
					});
				}
			return package;
		}

		public override string ToString() { return Title + " " + Version; }
	}

	public class ExtensionManager
	{
		internal const string ManifestName = "package.xml";
		internal const string DeletedMark = "package.deleted";

		public static readonly ExtensionManager Instance = new ExtensionManager();

		List<DistributionPackage> _packages = new List<DistributionPackage>();

		public event EventHandler Updated;

		/// <summary>The folder installed packages live in.</summary>
		public string PerMachineLocation { get { return Path.Combine(AppConfiguration.LocalAppDataDirectory, "Packages"); } }

		/// <summary>A snapshot: later installs and uninstalls leave it as it is.</summary>
		public IEnumerable<DistributionPackage> Packages { get { return _packages.ToArray(); } }

		/// <summary>Of each package id, the highest version.</summary>
		public IEnumerable<DistributionPackage> PackagesLatestVersion
		{
			get { return _packages.GroupBy(p => p.PackageId, StringComparer.OrdinalIgnoreCase).Select(g => g.OrderBy(p => p.Version).Last()); }
		}

		public IEnumerable<PackageComponent> GetComponentsByType(PackageComponentType type)
		{
			return _packages.Where(p => !p.IsDeleted).SelectMany(p => p.Components).Where(c => c.ComponentType == type);
		}

		/// <summary>
		/// Reads the package folders again; folders marked for removal are deleted first. A package
		/// read before stays the same object, so snapshots can be compared.
		/// </summary>
		public void UpdatePackages()
		{
			var packages = new List<DistributionPackage>();
			if (Directory.Exists(PerMachineLocation))
			{
				foreach (var dir in Directory.GetDirectories(PerMachineLocation))
				{
					if (File.Exists(Path.Combine(dir, DeletedMark)) && TryDelete(dir))
						continue;
					if (File.Exists(Path.Combine(dir, ManifestName)) || Directory.Exists(RobotwarePackageComponentScanner.GetRobotPackageDirectory(dir)))
						packages.Add(_packages.FirstOrDefault(p => p.Directory == dir) ?? DistributionPackage.Load(dir));
				}
			}
			_packages = packages;
			Updated?.Invoke(this, EventArgs.Empty);
		}

		public Task UpdatePackagesAsync()
		{
			UpdatePackages();
			return Task.FromResult(0);
		}

		/// <summary>Downloads a .rspak (file:// or http) and unpacks it into the packages folder.</summary>
		public async Task<PackageInstallationResult> InstallPackage(string url, CancellationToken cancel, Action<long> progress)
		{
			byte[] data;
			try
			{
				var uri = new Uri(url);
				if (uri.IsFile)
					data = File.ReadAllBytes(uri.LocalPath);
				else
					using (var client = new HttpClient())
						data = await (await client.GetAsync(uri, cancel)).EnsureSuccessStatusCode().Content.ReadAsByteArrayAsync();
			}
			catch (HttpRequestException)
			{
				return PackageInstallationResult.ContactServerFailed;
			}
			catch (OperationCanceledException)
			{
				return PackageInstallationResult.Cancelled;
			}
			progress(data.Length);
			string temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			try
			{
				using (var zip = new ZipArchive(new MemoryStream(data)))
					zip.ExtractToDirectory(temp);
				var package = DistributionPackage.Load(temp);
				string target = Path.Combine(PerMachineLocation, package.PackageId + "-" + package.Version);
				if (Directory.Exists(target))
					return PackageInstallationResult.AlreadyInstalled;
				Directory.CreateDirectory(PerMachineLocation);
				Directory.Move(temp, target);
			}
			catch (Exception ex) when (ex is InvalidDataException || ex is FileNotFoundException || ex is FormatException || ex is ArgumentNullException)
			{
				return PackageInstallationResult.Failed;
			}
			finally
			{
				if (Directory.Exists(temp))
					Directory.Delete(temp, true);
			}
			UpdatePackages();
			return PackageInstallationResult.Success;
		}

		/// <summary>Deletes the package's folder, or marks it for removal at the next start when files are in use.</summary>
		public PackageUninstallationResult UninstallPackage(DistributionPackage package)
		{
			PackageUninstallationResult result;
			if (TryDelete(package.Directory))
				result = PackageUninstallationResult.Success;
			else
			{
				try
				{
					File.WriteAllText(Path.Combine(package.Directory, DeletedMark), "");
					result = PackageUninstallationResult.RestartRequired;
				}
				catch (IOException)
				{
					result = PackageUninstallationResult.Error;
				}
			}
			UpdatePackages();
			return result;
		}

		static bool TryDelete(string dir)
		{
			try
			{
				Directory.Delete(dir, true);
				return true;
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
				return false;
			}
		}
	}

	/// <summary>A robot-controller software package (.rpk) of a distribution package.</summary>
	public class RpkInfo
	{
		public PackageComponent PackageComponent { get; set; }
	}

	/// <summary>Unpacks and deletes the robot-software components of packages.</summary>
	public static class RpkInstallDelete
	{
		/// <summary>Unpacks an .rpk (a zip) beside itself, into a folder of its name.</summary>
		public static Task Unpack(RpkInfo info, Action<double> progress, object options, CancellationToken? cancel)
		{
			return Task.Run(() =>
			{
				var rpk = info.PackageComponent.FullPath;
				var target = Path.Combine(Path.GetDirectoryName(rpk), Path.GetFileNameWithoutExtension(rpk));
				if (!Directory.Exists(target))
					ZipFile.ExtractToDirectory(rpk, target);
				progress(1.0);
			});
		}

		/// <summary>Deletes the unpacked folders of the components; false when one is in use.</summary>
		public static bool TryDeleteComponents(IEnumerable<PackageComponent> components)
		{
			foreach (var c in components)
			{
				var dir = Path.Combine(Path.GetDirectoryName(c.FullPath), Path.GetFileNameWithoutExtension(c.FullPath));
				try
				{
					if (Directory.Exists(dir))
						Directory.Delete(dir, true);
				}
				catch (IOException)
				{
					return false;
				}
			}
			return true;
		}
	}

	public static class RobotwarePackageComponentScanner
	{
		/// <summary>The folder of a distribution package that holds its robot-software products.</summary>
		public static string GetRobotPackageDirectory(string distributionPackagePath)
		{
			return Path.Combine(distributionPackagePath, "RobotPackages");
		}
	}
}
