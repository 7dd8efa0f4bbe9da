using DRAVEVIO.Robotics.RobotStudio.Environment;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace RobotStudio.ExtensionManagement
{
    /// <summary>
    /// Document window hosting the WPF package catalogue through a Windows Forms ElementHost.
    /// </summary>
    class PackageInstallationWindow : DocumentWindow
    {
        public PackageInstallationWindow()
            : base()
        {
            Caption = "RobotApps";
            DefaultTabVisibility = false;
            // Only the AddIns tab stays visible while this window is active.
            SetTabVisibility("AddIns", true);

            // The package catalogue is a WPF control; it is left out where WPF can't be loaded.
            if (Program.IsWpfAvailable)
                CreateControl();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateControl()
        {
            this.Control = new ElementHost() { Child = new PackageInstallationControl() };
        }
    }
}
