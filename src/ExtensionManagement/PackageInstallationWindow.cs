using DRAVEVIO.Robotics.RobotStudio.Environment;
using System.Windows.Forms.Integration;
using System.Windows.Forms;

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

            this.Control = new ElementHost() { Child = new PackageInstallationControl() };
        }
    }
}
