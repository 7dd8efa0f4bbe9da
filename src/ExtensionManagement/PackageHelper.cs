/*
 * Installs and uninstalls extension distribution packages in response to UI actions.
 * Install(string) picks a path by file extension: a .rspak is wrapped in a VmPackage with a file
 * URL and passed to Install(VmPackage), while an .rmf is validated, checked against installed
 * components and copied into a new package folder. Install(VmPackage) either downloads and
 * installs through ExtensionManager and then unpacks robot compilation components of packages that
 * newly appeared, or opens the URL. Progress goes through ProgressPane, and the async void entry
 * points catch and log every exception. Uninstall deletes component files before asking
 * ExtensionManager to remove the package.
 */
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Diagnostics;
using ValleTia.GUISupport;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using RobotStudio.API.Internal;
using RobotStudio.API.Internal.ExtensionManagement;
using RobotStudio.Services.Systems.Gandalf;

namespace RobotStudio.ExtensionManagement
{
	internal static class PackageHelper
	{
		public static void Uninstall(DistributionPackage dp)
		{
			// If the user answers No, nothing is changed and the cursor is left alone.
			DialogResult dialogResult = ShellTaskDialog.ShowQuestionYesNo(MainResource.UninstallPackageQuestion);
			if (dialogResult == DialogResult.Yes)
			{
				Cursor.Current = Cursors.WaitCursor;

				//first try to remove files
				var robotCompilationComponents = dp.Components.Where(c => c.ComponentType == PackageComponentType.DOTNETRobotCompilation);
				// Component files are deleted before the package is uninstalled; on failure the
				// package stays registered and the cursor is reset here because the reset at the
				// end is not reached.
				if (!RpkInstallDelete.TryDeleteComponents(robotCompilationComponents))
				{
					//failed to remove files, it is probably used - e.g. RobotStudio is still running
					Logger.AddMessage(new LogMessage(String.Format(MainResource.PackageFailedDeleteFilesInUse, dp.Title), LogMessageSeverity.Error));
					Cursor.Current = Cursors.Default;
					return;
				}

				//remove components from distribution folder
				var result = ExtensionManager.Instance.UninstallPackage(dp);
				// RestartRequired logs an informational message, Error logs an error, and Success
				// or any other value logs nothing.
				switch (result)
				{
					case PackageUninstallationResult.Success:
						break;
					case PackageUninstallationResult.RestartRequired:
						Logger.AddMessage(
							string.Format(MainResource.PackageRemovedOnRestart,
										  dp.Title));
						break;
					case PackageUninstallationResult.Error:
						Logger.AddMessage(new LogMessage(
											String.Format(MainResource.PackageFailedDelete,
														   dp.Title),
											LogMessageSeverity.Error));
						break;
					default:
						break;
				}

				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Installs from file
		/// </summary>
		public static async void Install(string filePath)
		{
			// Callers cannot await an async void method, so exceptions, including the
			// ArgumentException for unsupported extensions, are caught and logged here.
			try
			{
				var extension = Path.GetExtension(filePath);
				switch (extension)
				{
					case ".rspak":
						// The file length becomes Size so the download progress fraction has a
						// denominator.
						VmPackage vpak = new VmPackage
						{
							DownloadUrl = "file://" + filePath,
							Size = new FileInfo(filePath).Length,
							IsDistributionPackage = true,
						};
						// Returning here skips the ProductImported message and UpdatePackages,
						// which run only for an .rmf.
						Install(vpak);
						return;
					case ".rmf":
						ProgressPane.OverrideProgressBar(MainResource.ImportingProduct, true);

						try
						{
							// An .rmf counts as valid only if an .rpk file sits in the same
							// folder.
							if (!IsRmfValidForPackaging(filePath))
							{
								MessageBox.Show(MainResource.InvalidForPackaging,
												MainResource.ImportingProduct,
												MessageBoxButtons.OK,
												MessageBoxIcon.Error);
								return;
							}

							if (await IsRmfAlreadyInstalled(filePath))
								return;

							await CreateDistributionPackageFromRmf(filePath);
						}
						finally
						{
							// Runs on every exit, including the early returns for invalid or
							// already installed files.
							ProgressPane.ResetProgressBar();
						}
						break;
					default:
						throw new ArgumentException("Unsupported format: " + Path.GetFileName(filePath));
				}

				Logger.AddMessage(MainResource.ProductImported);
				ExtensionManager.Instance.UpdatePackages();
			}
			catch (Exception e)
			{
				ApplicationLogger.LogException(e);
			}
		}

		public static async void Install(VmPackage pak)
		{
			try
			{
				if (pak.IsDistributionPackage)
					await InstallDistributionPackage(pak);
				else
					Process.Start(pak.DownloadUrl); //open landing page instead
			}
			catch (Exception e)
			{
				ApplicationLogger.LogException(e);
			}
		}

		/// <summary>
		/// Installs a package and any packages that may be embedded in it
		/// </summary>
		private static async Task InstallDistributionPackage(VmPackage pak)
		{
			// Snapshot taken before installing, so packages added by the install can be found
			// afterwards with Except.
			var packagesBefore = ExtensionManager.Instance.Packages;

			// manager has already checked for dependencies, just downloads and installs
			var result = await Download(pak);
			// A server contact failure gets its own message; any other non-success result is
			// logged by its enum name.
			if (result == PackageInstallationResult.ContactServerFailed)
			{
				Logger.AddMessage(new LogMessage(MainResource.PackageInstallationFailed + ": " + MainResource.PackageInstallationFailedContactServer, LogMessageSeverity.Error));
				return;
			}
			if (result != PackageInstallationResult.Success)
			{
				Logger.AddMessage(new LogMessage(MainResource.PackageInstallationFailed + ": " + result.ToString(), LogMessageSeverity.Error));
				return;
			}

			var newPackages = ExtensionManager.Instance.Packages.Except(packagesBefore);
			if (!newPackages.Any())
				return; // no extra packages installed

			//Install any embedded Robot packages should only be 1 package anyway.
			foreach (var package in newPackages)
				await Unpack(package);

			Logger.AddMessage(string.Format(MainResource.InstalledX, pak));
		}

		/// <summary>
		/// Downloads the package
		/// Installation is started automatically when download is 100%
		/// </summary>
		private static async Task<PackageInstallationResult> Download(VmPackage pak)
		{
			try
			{
				ProgressPane.SetupProgressBar(MainResource.DownloadingPackage, false);
				pak.IsDownloading = true;
				pak.CancellationTokenSource = new System.Threading.CancellationTokenSource();
				pak.Update();

				Action<long> progress = n =>
				{
					// Because 0.95 * n is a double, the division is not integer division; with n =
					// 500 and Size = 1000 the bar shows 0.475, staying below full until
					// InstallPackage returns.
					var fraction = 0.95 * n / pak.Size; //NB! dont complete progress
					ProgressPane.OnProgress(fraction);
				};
				var result = await ExtensionManager.Instance.InstallPackage(pak.DownloadUrl, pak.CancellationTokenSource.Token, progress);
				// The bar is completed only after installation has finished.
				ProgressPane.OnProgress(1);
				return result;
			}
			catch (Exception e)
			{
				ApplicationLogger.LogException(e);
				// Any exception becomes Failed, which the caller logs as a generic installation
				// failure.
				return PackageInstallationResult.Failed;
			}
			finally
			{
				// Clears the downloading flag and token source on every path, so cancellation is
				// only possible while the download runs.
				pak.IsDownloading = false;
				pak.CancellationTokenSource = null;
				pak.Update();
				ProgressPane.RemoveProgressBar();
			}
		}

		private static async Task Unpack(DistributionPackage distributionPackage)
		{
			// Only DOTNETRobotCompilation components are unpacked, each under its own progress
			// bar.
			foreach (var package in distributionPackage.Components.Where(c => c.ComponentType == PackageComponentType.DOTNETRobotCompilation))
			{
				try
				{
					ProgressPane.SetupProgressBar(MainResource.InstallingPackage, false);
					var rpkInfo = new RpkInfo {PackageComponent = package};
					// Unpack progress callbacks are posted to the context captured here instead of
					// running directly on the thread that reports them.
					var ctx = System.Threading.SynchronizationContext.Current;
					Action<double> progress = val =>
					{
						ctx.Post(obj => ProgressPane.OnProgress(val), null);
					};
					//unpacking is needed for controllers that at startup loads addins, i.e. ScreenMaker.
					await RpkInstallDelete.Unpack(rpkInfo, progress, null, null);
				}
				catch (Exception e)
				{
					// A failure on one component is logged and the loop moves on to the next.
					ApplicationLogger.LogException(e);				
				}
				finally
				{
					ProgressPane.RemoveProgressBar();
				}
			}
		}

		private static bool IsRmfValidForPackaging(string path)
		{
			var dir = Path.GetDirectoryName(path);

			// A missing directory throws, and Install(string) catches and logs it.
			if (!Directory.Exists(dir))
				throw new DirectoryNotFoundException(dir);

			var files = Directory.EnumerateFiles(dir);
			foreach (var file in files)
			{
				var ext = Path.GetExtension(file);
				// The comparison is case-sensitive, so a file ending in ".RPK" does not match.
				if (ext == ".rpk")
					return true;
			}

			return false;
		}

		private static async Task<bool> IsRmfAlreadyInstalled(string path)
		{
			string guid, version;
			RmfHelper.GetRmfInfo(path, out guid, out version);
			// Refreshes the package list first so the check sees current installations.
			await ExtensionManager.Instance.UpdatePackagesAsync();
			// Matches the Name of installed robot compilation components; for example guid "abc"
			// and version "1.0" give "abc_1.0".
			var uniqueId = guid + "_" + version;
			var isAlreadyInstalled = ExtensionManager.Instance.Packages
														 .SelectMany(p => p.Components)
														 .Any(c => c.ComponentType == PackageComponentType.DOTNETRobotCompilation && c.Name == uniqueId);
			if (isAlreadyInstalled)
			{
				MessageBox.Show(MainResource.ProductAlreadyInstalled + " " + uniqueId,
								MainResource.ImportingProduct,
								MessageBoxButtons.OK,
								MessageBoxIcon.Error);
			}
			return isAlreadyInstalled;
		}

		/// <summary>
		/// A non-standard rmf will be packaged into its own package distribution
		/// </summary>
		/// <param name="path">rmf path</param>
		private static async Task<DirectoryInfo> CreateDistributionPackageFromRmf(string path)
		{
			string guid, version;
			RmfHelper.GetRmfInfo(path, out guid, out version);

			//create packaging from rmf
			string distributionPackagePath = Path.Combine(ExtensionManager.Instance.PerMachineLocation, guid + "-" + version);
			var targetDir = RobotwarePackageComponentScanner.GetRobotPackageDirectory(distributionPackagePath);

			// The name of the folder holding the .rmf is kept, and that whole folder is copied
			// beneath the target directory.
			string productFolder = Path.GetFileName(Path.GetDirectoryName(path));
			string productDestinationpath = Path.Combine(targetDir, productFolder);

			// An existing folder throws before anything is created or copied; Install(string) logs
			// the exception.
			if (Directory.Exists(distributionPackagePath))
				throw new ApplicationException("Package directory already exists");

			//copy files to the robot package directory of the distribution package
			Directory.CreateDirectory(distributionPackagePath);
			Directory.CreateDirectory(targetDir);
			// The copy runs on the thread pool so the awaiting UI method is not blocked.
			await Task.Run(() =>
						   {
							   FileServices.CopyDirectory(Path.GetDirectoryName(path), productDestinationpath, false, true);
						   });
			return new DirectoryInfo(distributionPackagePath);
		}
	}
}
