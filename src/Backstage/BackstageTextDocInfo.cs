/*
 * Shows the RAPID document info control in the left pane of an Info backstage tab under a header.
 * Each activation clears the host, adds a fresh control from OnlineManager docked to fill, and
 * shows that control's Name in the header.
 */
using System.ComponentModel.Design;
using System.Windows.Forms;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using ValleTia.GUISupport;
using ValleTia.UI.Internal;
using ValleTia.OnlineManagement;
using ValleTia.StudioAppFramework;

namespace RobotStudio.Backstage
{
	/// <summary>
	/// Info tab for RAPID documents
	/// </summary>
	internal class BackstageTextDocInfo : BackstageBase
	{
		public BackstageTextDocInfo()
		{
			_leftHeader = new BackstageHeader("") { Dock = DockStyle.Top };
			_infoControlHost = new Control() { BackColor = this.BackColor, Dock = DockStyle.Fill, Name = "InfoControlHost" };

			_leftPane.Controls.Add(_infoControlHost);
			// The header, added last, is docked first and takes the top edge, and the host fills
			// the space below it.
			_leftPane.Controls.Add(_leftHeader);

			this.Name = "Backstage_Info";
		}

		/// <summary>
		/// Updates contents when the tab is activated
		/// </summary>
		protected override void OnBackstageTabActivated()
		{
			base.OnBackstageTabActivated();
			UpdateContent();
		}

		/// <summary>
		/// Updates contents
		/// </summary>
		internal void UpdateContent()
		{
			_infoControlHost.Controls.Clear();

			Control control = OnlineManager.GetRapidDocumentInfoControl();
			control.Dock = DockStyle.Fill;
			_infoControlHost.Controls.Add(control);
			_leftHeader.Text = control.Name;
		}

		#region Fields

		BackstageHeader _leftHeader;
		Control _infoControlHost;

		#endregion

	}
}
