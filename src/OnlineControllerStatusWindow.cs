using System.Windows.Forms;
using DRAVEVIO.Robotics.RobotStudio.Environment;


namespace RobotStudio
{
    /// <summary>
    /// Represents the online container window.
    /// </summary>
    public class OnlineControllerStatusWindow : ToolWindow
    {
        /// <summary>
        /// Initializes a new instance of the OnlineControllerStatusWindow class
        /// </summary>
        public OnlineControllerStatusWindow() : base("OnlineControllerStatusWindow")
        {
            Caption = MainResource.ControllerStatusWindow;
            // Control is a plain, empty Control, so the window shows a blank panel; status content
            // would have to be added to it as child controls.
            Control = new Control();
            // The Window system colour keeps the blank panel matching the user's Windows colour
            // scheme.
            Control.BackColor = System.Drawing.SystemColors.Window;               
            
        }
    }
}
