/*
 * Code-behind for a WPF user control whose constructor only loads the control's markup.
 */
using System.Windows;
using System.Windows.Controls;
using ValleTia.GUISupport;

namespace RobotStudio {
    /// <summary>
    /// Interaction logic for Acknowledgements.xaml
    /// </summary>
    public partial class Acknowledgements : UserControl {
        public Acknowledgements() {
            InitializeComponent();
        }
    }
}
