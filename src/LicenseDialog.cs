/*
 * Shows one row for each feature of the installed licenses, limited to a single license when an
 * activation key is given, and can uninstall expired licenses. OnLoad and the removal handler both
 * post UpdateLicenseList to the UI synchronization context, so it runs after the current handler
 * returns.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DRAVEVIO.Robotics.RobotStudio;

namespace RobotStudio
{
	public partial class LicenseDialog : Form
	{
		/// <summary>
		/// When set, only the license with this activation key is listed, and the list never
		/// enables the remove-expired button.
		/// </summary>
		private string _key;

		public LicenseDialog(string key = null)
		{
			InitializeComponent();

			ValleTia.GUISupport.WinFormsUtils.ScaleColumns(this.listView1);

			_key = key;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			listView1.CheckBoxes = false;

			System.Threading.SynchronizationContext.Current.Post(_ => { UpdateLicenseList(); }, null);
		}

		private void UpdateLicenseList()
		{
			Cursor.Current = Cursors.WaitCursor;

			listView1.Items.Clear();
			foreach (LicenseInformation license in LicenseValidator.GetInstalledLicenses())
			{
				if (!string.IsNullOrEmpty(_key) && !string.Equals(license.ActivationKey, _key, StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}

				// Premium sorts as "00" and Internal as "01", ahead of other names; features Base,
				// Internal and Premium are listed as Premium, Internal, Base.
				foreach (var feature in license.Features.OrderBy(f => (f == "Premium") ? "00" : (f == "Internal") ? "01" : f))
				{
					// Execute rows appear only for permanent licenses.
					if (feature == "Execute" && !license.IsPermanent)
					{
						continue;
					}
					ListViewItem item = new ListViewItem();
					// Needed so the state cell can keep its own red color.
					item.UseItemStyleForSubItems = false;
					item.Tag = license;
					item.SubItems.Add(FeatureName(feature));
					string type = license.IsTrial
									  ? MainResource.License_Trial
									  : license.Type == LicenseType.Floating ? MainResource.License_Floating : MainResource.License_Standalone;
					if (license.Type == LicenseType.Floating && LicenseValidator.Distributor.IsCheckedout)
					{
						type += " (" + MainResource.License_Checkedout + ")";
					}
					item.SubItems.Add(type);
					string expiration = license.IsPermanent ? MainResource.Never : license.ExpirationDate.ToShortDateString();
					item.SubItems.Add(expiration);
					// Only "Valid" is replaced by localized text; other states stay as stored and
					// are shown in red, which keeps the "Expired" test below working.
					string state = license.State;
					Color stateColor = item.ForeColor;
					if (state == "Valid")
					{
						state = MainResource.License_Valid;
					}
					else
					{
						stateColor = Color.Red;
					}
					if (state == "Expired" && string.IsNullOrEmpty(_key))
					{
						this.buttonRemoveExpired.Enabled = true;
					}
					item.SubItems.Add(state, stateColor, item.BackColor, item.Font);
					item.SubItems.Add(license.ActivationKey ?? string.Empty);
					listView1.Items.Add(item);
				}

			}
			Cursor.Current = Cursors.Default;
		}

		private void buttonClose_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Uses the "Feature_" resource text when it exists, otherwise the raw name with
		/// underscores as spaces, so "Foo_Bar" becomes "Foo Bar".
		/// </summary>
		private string FeatureName(string feature)
		{
			return MainResource.ResourceManager.GetString("Feature_" + feature) ?? feature.Replace('_', ' ');
		}

		private void buttonRemoveExpired_Click(object sender, EventArgs e)
		{
			if (ValleTia.GUISupport.ShellTaskDialog.ShowQuestionYesNo(MainResource.AreYouSure) != DialogResult.Yes)
			{
				return;
			}

			buttonRemoveExpired.Enabled = false;
			// ToArray collects the licenses before any is uninstalled, so uninstalling does not
			// alter the sequence being walked; licenses without a key are skipped.
			LicenseInformation[] licenses = LicenseValidator.GetInstalledLicenses().Where(l => l.State == "Expired" && !string.IsNullOrEmpty(l.ActivationKey)).ToArray();
			foreach (var license in licenses)
			{
				LicenseValidator.UninstallLicense(license.ActivationKey);
			}
			System.Threading.SynchronizationContext.Current.Post(_ => { UpdateLicenseList(); }, null);
		}
	}
}
