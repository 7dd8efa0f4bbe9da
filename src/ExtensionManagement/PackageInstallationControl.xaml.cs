/*
 * Code-behind for a WPF list of installable packages bound to a VmPackageInstaller view model.
 * Each button or link reads its VmPackage from its own DataContext and calls the package helpers
 * to install, uninstall or cancel. On unload the view model is disposed and detached. A
 * right-click makes the package the global selection before showing its context menu.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using static DRAVEVIO.Robotics.RobotStudio.Selection;
using ValleTia.GUISupport;
using System.Windows.Interop;
using RobotStudio.API.Internal.ExtensionManagement;

namespace RobotStudio.ExtensionManagement
{
	/// <summary>
	/// Interaction logic for PackageInstallationControl.xaml
	/// </summary>
	public partial class PackageInstallationControl : UserControl
	{
		private VmPackageInstaller _viewModel = new VmPackageInstaller();

		public PackageInstallationControl()
		{
			// Setting DataContext before InitializeComponent lets bindings resolve against the
			// view model from the start.
			this.DataContext = _viewModel;
			InitializeComponent();
			this.Unloaded += PackageInstallationControl_Unloaded;
		}

		void PackageInstallationControl_Unloaded(object sender, RoutedEventArgs e)
		{
			// Clearing DataContext after disposal detaches the bindings from the disposed view
			// model.
			_viewModel.Dispose();
			_viewModel = null;
			this.DataContext = null;
		}

		private void PackageButton_Click(object sender, RoutedEventArgs e)
		{
			VmPackage package = (VmPackage)((Button)sender).DataContext;
			PackageHelper.Install(package);
		}

		private void Hyperlink_Click(object sender, RoutedEventArgs e)
		{
			VmPackage package = (VmPackage)((Hyperlink)sender).DataContext;
			PackageHelper.Install(package);
		}

		private void UninstallButton_Click(object sender, RoutedEventArgs e)
		{
			VmPackage package = (VmPackage)((Button)sender).DataContext;
			// Uninstall applies only when the package maps to an installed distribution package.
			DistributionPackage dist = package.GetInstalledDistributionPackage();
			if (dist != null)
			{
				PackageHelper.Uninstall(dist);
			}
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			VmPackage package = (VmPackage)((Button)sender).DataContext;
			// Without a token source there is nothing to cancel, so the click is ignored.
			if (package.CancellationTokenSource != null)
			{
				package.CancellationTokenSource.Cancel();
			}
		}

		private void Border_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			var package = ((FrameworkElement)sender).DataContext as VmPackage;
			if (package != null)
			{
				// The selection is replaced with this one package, so handlers that read the
				// single selected object, such as PackageDownload, act on it.
				SelectedObjects.Clear();
				SelectedObjects.Add(package);
				// The mouse position is converted to screen coordinates and truncated to ints for
				// the menu.
				var screenPoint = this.PointToScreen(e.GetPosition(this));
				UIEnvironment.ShowContextMenu(new[] { "InstallableDistributionPackage" }, (int)screenPoint.X, (int)screenPoint.Y);
			}
		}
	}
}
