/*
 * A modal wizard that licenses the application in one of three ways: standalone activation,
 * pointing at a network license server, or checking a commuter license out of or back into that
 * server. Every path starts on the start page. From there, radio-button handlers swap whole page
 * lists in and out of the wizard through ChangeTabSet, so the pages that follow depend on what was
 * last picked. PageChanged starts the work for each page it lands on, such as online activation,
 * building a request file or installing a license file. Finish applies the server or commuter
 * choice, based on the last page in the list, and saves the usage-logging choice. RestartNeeded
 * tells the caller whether the changes take effect only after a restart.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Diagnostics;
using ValleTia.GUISupport;
using ValleTia.Wizards;
using RobotStudio.API;
using RobotStudio.API.Internal;

namespace RobotStudio.Licensing
{
  /// <summary>
  /// Owns the wizard control and the page sets it shows, and reports RestartNeeded once the dialog
  /// closes.
  /// </summary>
  public class ActivationWizard : Form
  {
    /// <summary>
    /// Read once in the constructor, so the success page can tell a license that just became
    /// Premium from one that already was.
    /// </summary>
    private bool _premiumBefore;
    private static readonly Regex _ipRegex = new Regex("^(25[0-5]|2[0-4]\\d|[01]?\\d\\d?)(\\.(25[0-5]|2[0-4]\\d|[01]?\\d\\d?)){3}$");

    /// <summary>
    /// Accepts a host name made of dot-separated labels. Each label is 1 to 63 letters, digits or
    /// hyphens and neither starts nor ends with a hyphen, so "srv-1.lan" passes and "-srv" fails.
    /// </summary>
    private static readonly Regex _hostRegex =
      new Regex("^([a-zA-Z0-9]|[a-zA-Z0-9][a-zA-Z0-9\\-]{0,61}[a-zA-Z0-9])(\\.([a-zA-Z0-9]|[a-zA-Z0-9][a-zA-Z0-9\\-]{0,61}[a-zA-Z0-9]))*$");

    /// <summary>
    /// Runs online activation. Its Activating flag blocks Next, Cancel and closing while it works,
    /// and its Fail and Success events move the wizard on.
    /// </summary>
    private OnlineActivator m_onlineActivator = new OnlineActivator();
    /// <summary>
    /// Each list holds the pages that ChangeTabSet appends after the start page for one path.
    /// pageStandaloneMode and pageEnterKey sit in more than one list, and the swap removes and
    /// re-adds them, which keeps the order right.
    /// </summary>
    private List<WizardPage> m_onlinePages = new List<WizardPage>();
    private List<WizardPage> m_requestPages = new List<WizardPage>();
    private List<WizardPage> m_licFilePages = new List<WizardPage>();
    private List<WizardPage> m_serverPages = new List<WizardPage>();
    private List<WizardPage> m_commuterPages = new List<WizardPage>();
    /// <summary>
    /// Request bytes built when pageCreateRequest is entered and written to disk by
    /// buttonSaveRequest_Click.
    /// </summary>
    private byte[] m_requestData;
    /// <summary>
    /// Set from the typed key when online activation starts, or from the installed license file,
    /// and handed to LicenseDialog.
    /// </summary>
    private string m_activationKey;
    /// <summary>
    /// The only characters textBoxActivationKey_TextChanged keeps in a key. Characters outside this
    /// set, dashes included, are dropped as the user types.
    /// </summary>
    private const string m_validKeyChars = "2345789ABCDEFHJKLMNPRSTUVWXYZ";
    /// <summary>
    /// Set by the caller before the form loads. The value "Checkin" makes OnLoad jump straight to
    /// the commuter page with check-in selected.
    /// </summary>
    public string StartPage { get; set; }
    /// <summary>
    /// True after a successful activation, a changed server URL, or a check-in of an already
    /// expired checkout.
    /// </summary>
    public bool RestartNeeded { get; private set; }
    /// <summary>
    /// The page list now appended after the start page. It starts as m_onlinePages to match the
    /// pages the constructor leaves in place.
    /// </summary>
    private List<WizardPage> m_curPageSet;
    private IContainer components;
    /// <summary>
    /// Disposes the designer container, which owns the tooltip and error provider, before the base
    /// form disposes.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private AdvancedWizard advancedWizard;
    private WizardPage pageStart;
    private WizardPage pageEnterKey;
    private TextBox textBoxActivationKey;
    private Label labelActKey;
    private WizardPage pageActivating;
    private ProgressBar activationProgressBar;
    private WizardPage pageActivateFailed;
    private WizardPage pageSelectLicFile;
    private WizardPage pageCreateRequest;
    private Label labelLicReqInstructions;
    private LinkLabel linkLabelManualActivation;
    private Label label4;
    private TextBox textBoxLicFile;
    private Button buttonBrowseLicFile;
    private OpenFileDialog openFileDialog;
    private ToolTip toolTip;
    private WizardPage pageInstallingLicense;
    private ProgressBar progressBarInstallLicense;
    private WizardPage pageActivateSuccess;

    private Label label6;
    private TextBox textBoxActivationErrorInfo;
    private Label label7;
    private LinkLabel linkSupport;
    private LinkLabel linkLabel1;
    private Button buttonLicenseInfo;
    private Label labelActCodeFormat;
    private Button buttonSaveRequest;
    private SaveFileDialog saveRequestFileDialog;
    private Label label2;
    private ComboBox comboBoxCountry;
    private Label label1;
    private TextBox textBoxEmail;
    private Label labelEmail;
    private GroupBox groupBoxUEP;
    private RadioButton radioButtonYes;
    private RadioButton radioButtonNo;
    private LinkLabel linkLabel2;
    private RadioButton radioButtonNetwork;
    private RadioButton radioButtonStandalone;
    private Label label8;
    private Label label3;
    private WizardPage pageStandaloneMode;
    private Label label9;
    private LinkLabel linkLabelURL;
    private Label label5;
    private RadioButton radioButtonRequest;
    private RadioButton radioButtonOnline;
    private RadioButton radioButtonInstall;
    private WizardPage pageCommuter;
    private RadioButton radioButtonCheckin;
    private RadioButton radioButtonCheckout;
    private WizardPage pageServer;
    private LinkLabel linkLabelDashboard;
    private TextBox textBoxServer;
    private Label label15;
    private Label label16;
    private Label labelOnline;
    private Label labelCommuter;
    private RadioButton radioButtonCommuter;
    private Label labelCheckout;
    private Label labelCheckin;
    private Label labelCheckout2;
    private NumericUpDown numericUpDownDays;
    private Label labelDays;
    private LinkLabel linkABBkey;
    private Label labelABBkey;
    private ErrorProvider errorProvider1;

    /// <summary>
    /// InitializeComponent registers all eleven pages. This then keeps only the start page and the
    /// online set (standalone mode, enter key, activating, failed) and removes the rest until a
    /// path needs them. Next starts disabled until a start-page choice enables it.
    /// </summary>
    public ActivationWizard()
    {
      InitializeComponent();

      m_onlinePages.Add(pageStandaloneMode);
      m_onlinePages.Add(pageEnterKey);
      m_onlinePages.Add(pageActivating);
      m_onlinePages.Add(pageActivateFailed);
      m_curPageSet = m_onlinePages;

      m_requestPages.Add(pageStandaloneMode);
      m_requestPages.Add(pageEnterKey);
      m_requestPages.Add(pageCreateRequest);
      advancedWizard.WizardPages.Remove(pageCreateRequest);

      m_licFilePages.Add(pageStandaloneMode);
      m_licFilePages.Add(pageSelectLicFile);
      m_licFilePages.Add(pageInstallingLicense);
      m_licFilePages.Add(pageActivateFailed);
      advancedWizard.WizardPages.Remove(pageSelectLicFile);
      advancedWizard.WizardPages.Remove(pageInstallingLicense);
      advancedWizard.WizardPages.Remove(pageActivateSuccess);

      m_serverPages.Add(pageServer);
      advancedWizard.WizardPages.Remove(pageServer);

      m_commuterPages.Add(pageCommuter);
      advancedWizard.WizardPages.Remove(pageCommuter);

      advancedWizard.NextButtonEnabled = false;

      m_onlineActivator.Fail += m_onlineActivator_Fail;
      m_onlineActivator.Success += m_onlineActivator_Success;

      // Lets shorten the URL that we show the user in case of missing internet connection
      int index = linkLabelURL.Text.IndexOf("www");
      if (index == -1)
      {
        // No www in URL, setting index to end of string
        index = linkLabelURL.Text.Length;
      }
      string text = WebHelper.Url.ManualActivation;
      linkLabelURL.Text = linkLabelURL.Text.Substring(0, index) + text;
      linkLabelURL.LinkArea = new LinkArea(index, text.Length);
      linkLabelManualActivation.Text = text;

      // Mirrors the stored usage-logging setting into the Yes/No pair. advancedWizard_Finish
      // writes the Yes state back.
      this.radioButtonYes.Checked = (bool)Options.GetValue("RobotStudio", "UsageLogger.AllowEgress");
      this.radioButtonNo.Checked = !this.radioButtonYes.Checked;

      _premiumBefore = AppConfiguration.FeatureLevel == FeatureLevel.Premium;

      // Shows the internal-license link only when the machine's domain name has the configured
      // suffix. Any failure reading network properties is swallowed, so it never stops the wizard
      // opening.
      try
      {
        IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
        if (!string.IsNullOrEmpty(properties.DomainName) &&
            properties.DomainName.EndsWith("vendor.example", StringComparison.OrdinalIgnoreCase))
        {
          labelABBkey.Visible = true;
          linkABBkey.Text = WebHelper.Url.InternalLicense;
          linkABBkey.Visible = true;
        }
      }
      catch
      {
      }

    }

    /// <summary>
    /// Checks the license server asynchronously with a 5000 ms timeout. Invoke brings the result
    /// back to the UI thread before the online label and commuter choices are updated.
    /// </summary>
    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);

      if (!string.IsNullOrEmpty(LicenseValidator.Distributor.ServerName))
      {
        LicenseValidator.Distributor.GetConnectionState(5000).ContinueWith(t =>
          Invoke(new MethodInvoker(() =>
            {
              // A faulted task makes t.Result throw. The empty catch then leaves the labels hidden
              // and the commuter options as they were.
              try
              {
                labelOnline.Text = (t.Result ? MainResource.ServerIsOnline : MainResource.ServerIsOffline);
                labelOnline.Visible = true;
                InitCommuter(t.Result);
              }
              catch
              { }
            })));
      }
      else
      {
        // Without a configured server there is nothing to check out from, so the commuter path
        // cannot be chosen.
        radioButtonCommuter.Enabled = false;
      }

      // Swaps in the commuter set before GoToPage, because pageCommuter is not in the page list
      // until then.
      if (StartPage == "Checkin")
      {
        ChangeTabSet(m_commuterPages);
        advancedWizard.GoToPage(pageCommuter);
        radioButtonCheckin.Checked = true;
      }
    }

    /// <summary>
    /// Rebuilds the key as groups of five valid characters joined by dashes, capped at 29
    /// characters (25 plus four dashes). For example, "abcde12fg" shows as "ABCDE-2FG": the text
    /// box uppercases it, and '1' is dropped.
    /// </summary>
    private void textBoxActivationKey_TextChanged(object sender, EventArgs e)
    {
      StringBuilder sb = new StringBuilder();
      string text = textBoxActivationKey.Text;
      for (int i = 0; i < text.Length; i++)
      {
        char ch = text[i];
        int len = sb.Length;
        if (len == 29)
          break;
        // The dash is added when the group is full, before the next character is checked.
        // Re-running over already formatted text therefore turns the old dash into the new one
        // instead of doubling it.
        if (len == 5 || len == 11 || len == 17 || len == 23)
          sb.Append('-');
        if (m_validKeyChars.IndexOf(ch) >= 0)
          sb.Append(ch);
      }
      string newText = sb.ToString();
      // Writing Text raises this handler again. The second pass produces the same string, so it
      // stops there, and the caret is put back at the end.
      if (newText != textBoxActivationKey.Text)
      {
        textBoxActivationKey.Text = newText;
        textBoxActivationKey.Select(newText.Length, 0);
      }

      CheckKey();
    }

    /// <summary>
    /// Saves the usage-logging choice, then acts on the path, which is identified by the last page
    /// in the list: server pages set a new URL, commuter pages check out or check in. The form
    /// closes even if that step fails.
    /// </summary>
    private void advancedWizard_Finish(object sender, EventArgs e)
    {
      DRAVEVIO.Robotics.RobotStudio.Options.SetValue("RobotStudio", "UsageLogger.AllowEgress", this.radioButtonYes.Checked);
      var page = advancedWizard.WizardPages[advancedWizard.WizardPages.Count - 1];
      if (page == pageServer)
      {
        string serverVal = textBoxServer.Text.Trim();
        if (!string.IsNullOrEmpty(serverVal))
        {
          if (!serverVal.StartsWith("http://"))
            serverVal = "http://" + serverVal;
          if (serverVal.LastIndexOf(':') == 4) // just protocol and ':'
            serverVal += ":8731";
        }
        // An empty box is still compared and can replace the stored URL. Only a real change sets
        // the URL and asks for a restart.
        if (!string.Equals(serverVal, LicenseValidator.Distributor.ServerUrl, StringComparison.OrdinalIgnoreCase))
        {
          try
          {
            LicenseValidator.Distributor.ServerUrl = serverVal;
            RestartNeeded = true;
          }
          catch (Exception ex)
          {
            MessageBox.Show(MainResource.FailedToSetServer + Environment.NewLine + MainResource.SeeOutput, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Error);
            ApplicationLogger.LogException(MainResource.FailedToSetServer, ex);
          }
        }
      }
      else if (page == pageCommuter && radioButtonCheckout.Checked)
      {
        Cursor.Current = Cursors.WaitCursor;
        try
        {
          // The day count comes from the spinner, whose value InitCommuter limits. Finish is
          // enabled only when it is above zero.
          LicenseValidator.Distributor.Checkout(TimeSpan.FromDays(Convert.ToInt32(numericUpDownDays.Value)), "Premium");
        }
        catch (Exception ex)
        {
          MessageBox.Show(MainResource.FailedCheckout + Environment.NewLine + MainResource.SeeOutput, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Error);
          ApplicationLogger.LogException(MainResource.FailedCheckout, ex);
        }
        Cursor.Current = Cursors.Default;
      }
      else if (page == pageCommuter && radioButtonCheckin.Checked)
      {
        Cursor.Current = Cursors.WaitCursor;
        try
        {
          // The expiry is read before Checkin. A restart is asked for only if that checkout had
          // already expired.
          DateTime? expirationDate = LicenseValidator.Distributor.GetCheckoutExpirationDate();
          LicenseValidator.Distributor.Checkin();
          RestartNeeded = expirationDate.HasValue && expirationDate.Value < DateTime.Now;
        }
        catch (Exception ex)
        {
          MessageBox.Show(MainResource.FailedCheckin + Environment.NewLine + MainResource.SeeOutput, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Error);
          ApplicationLogger.LogException(MainResource.FailedCheckin, ex);
        }
        Cursor.Current = Cursors.Default;
      }
      this.Close();
    }

    /// <summary>
    /// While online activation runs, the wizard cannot leave the activating page with Next.
    /// </summary>
    private void advancedWizard_Next(object sender, WizardEventArgs e)
    {
      Control oldPage = advancedWizard.WizardPages[e.CurrentTabIndex];
      Control newPage = advancedWizard.WizardPages[e.NewTabIndex];

      // Don't allow hit NEXT to skip 'Activating' page.
      if (oldPage == pageActivating && m_onlineActivator.Activating)
      {
        e.AllowPageChange = false;
      }
    }

    /// <summary>
    /// Back from the failed page is replaced with a jump to index 1. That is the first page after
    /// the start page in the current set, so the user can choose again.
    /// </summary>
    private void advancedWizard_Back(object sender, WizardEventArgs e)
    {
      Control oldPage = advancedWizard.WizardPages[e.CurrentTabIndex];

      if (oldPage == pageActivateFailed)
      {
        // Don't allow BACK when we're on the error page.
        e.AllowPageChange = false;

        // Go back to start
        advancedWizard.GoToPage(advancedWizard.WizardPages[1]);
      }
    }

    /// <summary>
    /// Starts each page's work when it appears and sets which wizard buttons are usable there.
    /// </summary>
    private void advancedWizard_PageChanged(object sender, PageChangedEventArgs e)
    {
      Control oldPage = advancedWizard.WizardPages[e.OldTabIndex];
      Control newPage = advancedWizard.WizardPages[e.TabIndex];

      if (newPage == pageEnterKey)
      {
        // Focus the activation key input field.
        textBoxActivationKey.Focus();
        CheckKey();
      }
      else if (newPage == pageActivating)
      {
        // All buttons are locked and the form repainted before Start, so the locked state is on
        // screen while activation begins. m_onlineActivator_Fail unlocks them again.
        advancedWizard.NextButtonEnabled = false;
        advancedWizard.CancelButtonEnabled = false;
        advancedWizard.BackButtonEnabled = false;
        Refresh();

        // Keep it for setting up account later (if all goes well).
        m_activationKey = textBoxActivationKey.Text;

        m_onlineActivator.Start(textBoxActivationKey.Text);
      }
      else if (newPage == pageCreateRequest)
      {
        // The request is built from the key entered on the previous page. Next stays off until
        // buttonSaveRequest_Click writes it to disk.
        m_requestData = ActivationHelper.CreateActivationRequest(textBoxActivationKey.Text);
        advancedWizard.NextButtonEnabled = false;
        advancedWizard.FinishButtonEnabled = false;
      }
      else if (newPage == pageSelectLicFile)
      {
        // Next is on while the path names an existing file; textBoxLicFile_TextChanged keeps it so.
        advancedWizard.NextButtonEnabled = File.Exists(textBoxLicFile.Text);
      }
      else if (newPage == pageInstallingLicense)
      {
        advancedWizard.NextButtonEnabled = false;
        advancedWizard.CancelButtonEnabled = false;
        advancedWizard.BackButtonEnabled = false;
        InstallLicense();
      }
      else if (newPage == pageActivateSuccess)
      {
        // Reaching this page means a license was installed, so a restart is always requested.
        RestartNeeded = true;

        LicenseInformation licInfo;
        // The usage-logging group and the expiry log entry appear only when Premium was not active
        // at construction and is now valid. ts.Days is a whole number, so 2.9 days remaining logs
        // as 2.
        if (!_premiumBefore && LicenseValidator.GetLicenseInformation("Premium", out licInfo) && licInfo.IsValid)
        {
          groupBoxUEP.Visible = true;
          TimeSpan ts = licInfo.ExpirationDate - DateTime.Now;
          Logger.AddMessage(new LogMessage(string.Format(MainResource.LicenseExpireMessage, ts.Days), LogMessageSeverity.Information));
        }
        advancedWizard.NextButtonEnabled = true;
        advancedWizard.CancelButtonEnabled = false;
        advancedWizard.BackButtonEnabled = false;
      }
      else if (newPage == pageCommuter)
      {
        // Check-in can finish at once. Checkout needs a positive day count.
        advancedWizard.FinishButtonEnabled = radioButtonCheckin.Checked || (radioButtonCheckout.Checked && numericUpDownDays.Value > 0);
      }
      else if (newPage == pageServer)
      {
        textBoxServer.Text = LicenseValidator.Distributor.ServerName;
        if (string.IsNullOrEmpty(textBoxServer.Text))
          linkLabelDashboard.Enabled = false;
      }

      // Leaving the server page sends the Finish button the same native message that
      // textBoxServer_TextChanged sends, with 0, to undo its changed-state setting.
      if (oldPage == pageServer)
      {
        Win32.SendMessage(this.advancedWizard.btnFinish.Handle, 0x160C, IntPtr.Zero, new IntPtr(0));
      }
    }

    /// <summary>
    /// Sets up the commuter page from the server state. When connected, this method only enables
    /// choices and never disables them: check-in when a checkout exists, checkout when time is
    /// available.
    /// </summary>
    private void InitCommuter(bool connected)
    {
      if (!connected)
      {
        labelCommuter.Text = MainResource.ServerIsOffline;
        labelCommuter.Visible = true;
        return;
      }
      if (LicenseValidator.Distributor.IsCheckedout)
      {
        radioButtonCheckin.Enabled = true;
        DateTime? expirationDate = LicenseValidator.Distributor.GetCheckoutExpirationDate();
        if (expirationDate.HasValue)
        {
          labelCommuter.Text = string.Format(MainResource.CommuterLicenseExpires, expirationDate.ToString());
          labelCommuter.Visible = true;
          // An expired checkout is shown in red so the user sees that check-in is still needed.
          if (expirationDate.Value < DateTime.Now)
            labelCommuter.ForeColor = Color.Red;
          else
            labelCommuter.ForeColor = SystemColors.ControlText;
        }
      }
      else
      {
        TimeSpan? availTime = LicenseValidator.Distributor.GetAvailableCheckoutTime("Execute", "Premium");
        if (availTime.HasValue)
        {
          radioButtonCheckout.Enabled = true;
          // The checkout limit is the smaller of the license's maximum checkout days (90 when the
          // license sets none) and the days the server has available. For example, a 30-day
          // license maximum with 45 days available gives 30.
          int maxTime = 90;
          LicenseInformation licInfo;
          if (LicenseValidator.GetLicenseInformation("Premium", out licInfo) && licInfo.MaxCheckoutTime != TimeSpan.Zero)
            maxTime = licInfo.MaxCheckoutTime.Days;
          int max = Math.Min(maxTime, availTime.Value.Days);
          numericUpDownDays.Maximum = max;
        }
        else
        {
          labelCommuter.Text = MainResource.NoLicenseAvailable;
          labelCommuter.Visible = true;
        }
      }
    }

    /// <summary>
    /// Next is enabled only for a full 29-character key that ActivationHelper.CheckKey also
    /// accepts. Shorter input always keeps it off.
    /// </summary>
    private void CheckKey()
    {
      string key = textBoxActivationKey.Text;
      bool valid = key.Length == 29 && ActivationHelper.CheckKey(key);

      if (valid)
        advancedWizard.NextButtonEnabled = true;
      else
        advancedWizard.NextButtonEnabled = false;
    }

    /// <summary>
    /// Undoes the button locking done on the activating page, then shows the activator's error text
    /// on the failed page.
    /// </summary>
    private void m_onlineActivator_Fail(object sender, EventArgs e)
    {
      advancedWizard.NextButtonEnabled = true;
      advancedWizard.CancelButtonEnabled = true;
      advancedWizard.BackButtonEnabled = true;

      advancedWizard.GoToPage(pageActivateFailed);
      textBoxActivationErrorInfo.Text = m_onlineActivator.ErrorInfo;
    }

    /// <summary>
    /// The success page is in no page set, so it is added to the list before the jump.
    /// </summary>
    private void m_onlineActivator_Success(object sender, EventArgs e)
    {
      advancedWizard.WizardPages.Add(pageActivateSuccess);
      advancedWizard.GoToPage(pageActivateSuccess);
    }

    /// <summary>
    /// Removes every page of the current set and appends the new set after what remains, which is
    /// the start page. A null current set leaves the pages untouched.
    /// </summary>
    private void ChangeTabSet(List<WizardPage> pageSet)
    {
      if (m_curPageSet == null)
      {
        return;
      }
      foreach (WizardPage page in m_curPageSet)
      {
        advancedWizard.WizardPages.Remove(page);
      }
      m_curPageSet = pageSet;
      foreach (WizardPage page in m_curPageSet)
      {
        advancedWizard.WizardPages.Add(page);
      }
    }

    private void radioButtonOnline_CheckedChanged(object sender, EventArgs e)
    {
      if (radioButtonOnline.Checked)
        ChangeTabSet(m_onlinePages);
    }

    private void radioButtonRequest_CheckedChanged(object sender, EventArgs e)
    {
      if (radioButtonRequest.Checked)
        ChangeTabSet(m_requestPages);
    }

    private void radioButtonInstall_CheckedChanged(object sender, EventArgs e)
    {
      if (radioButtonInstall.Checked)
        ChangeTabSet(m_licFilePages);
    }

    private void buttonBrowseLicFile_Click(object sender, EventArgs e)
    {
      DialogResult res = openFileDialog.ShowDialog(this);
      if (res == DialogResult.OK)
        textBoxLicFile.Text = openFileDialog.FileName;
    }

    private void advancedWizard_Cancel(object sender, EventArgs e)
    {
      if (m_onlineActivator.Activating)
      {
        // Can't cancel when activating online.
        return;
      }

      Close();
    }

    /// <summary>
    /// Blocks closing by any route, not just Cancel, while activation is running.
    /// </summary>
    private void ActivationWizard_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (m_onlineActivator.Activating)
      {
        // Can't cancel when activating online.
        e.Cancel = true;
      }
    }

    /// <summary>
    /// Runs only while the file page is shown. PageChanged does the same check on entry, so the
    /// path can be typed before it is shown.
    /// </summary>
    private void textBoxLicFile_TextChanged(object sender, EventArgs e)
    {
      if (advancedWizard.CurrentPage != pageSelectLicFile)
        return;

      advancedWizard.NextButtonEnabled = File.Exists(textBoxLicFile.Text);
    }

    /// <summary>
    /// The progress bar is refreshed by hand at each step because the install runs on the UI
    /// thread. On success the key from the license file replaces m_activationKey.
    /// </summary>
    private void InstallLicense()
    {
      progressBarInstallLicense.Value = 20;
      progressBarInstallLicense.Refresh();

      try
      {
        progressBarInstallLicense.Value = 40;
        progressBarInstallLicense.Refresh();

        byte[] data = File.ReadAllBytes(textBoxLicFile.Text);
        ActivationHelper.InstallLicense(data, out m_activationKey);

        progressBarInstallLicense.Value = 100;
        progressBarInstallLicense.Refresh();

        advancedWizard.WizardPages.Add(pageActivateSuccess);
        advancedWizard.GoToPage(pageActivateSuccess);
      }
      catch (Exception ex)
      {
        advancedWizard.NextButtonEnabled = true;
        advancedWizard.CancelButtonEnabled = true;
        advancedWizard.BackButtonEnabled = true;

        advancedWizard.GoToPage(pageActivateFailed);
        // Exceptions raised through reflection are unwrapped one level, so the inner message is
        // shown.
        if (ex is TargetInvocationException)
          ex = ex.InnerException;
        textBoxActivationErrorInfo.Text = ex.Message;
      }
    }

    private void linkSupport_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      try
      {
        Process.Start("mailto://support@vendor.example");
      }
      catch (Exception exc)
      {
        ApplicationLogger.LogException(MainResource.FailedLaunchEmailClient, exc, true);
      }
    }

    private void buttonLicenseInfo_Click(object sender, EventArgs e)
    {
      LicenseDialog dlg = new LicenseDialog(m_activationKey);
      dlg.ShowDialog(this);
    }

    /// <summary>
    /// The default file name contains the entered key. Next is enabled only after the request bytes
    /// are saved.
    /// </summary>
    private void buttonSaveRequest_Click(object sender, EventArgs e)
    {
      saveRequestFileDialog.FileName = "LicenseRequest_RobotStudio_" + textBoxActivationKey.Text;
      DialogResult res = saveRequestFileDialog.ShowDialog(this);
      if (res == DialogResult.OK)
      {
        File.WriteAllBytes(saveRequestFileDialog.FileName, m_requestData);
        advancedWizard.NextButtonEnabled = true;
      }
    }

    private void linkLabelManualActivation_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      try
      {
        Process.Start(WebHelper.Url.ManualActivation);
      }
      catch (Exception exc)
      {
        ApplicationLogger.LogException(exc, false);
      }
    }

    private void ActivationWizard_HelpButtonClicked(object sender, CancelEventArgs e)
    {
      HelpServices.ShowHelp("ToolsLicenseWizard");
    }

    private void advancedWizard_Help(object sender, EventArgs e)
    {
      HelpServices.ShowHelp("ToolsLicenseWizard");
    }

    private void linkLabelURL_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      try
      {
        Process.Start(WebHelper.Url.ManualActivation);
      }
      catch (Exception exc)
      {
        ApplicationLogger.LogException(exc, false);
      }
    }

    /// <summary>
    /// Opens the privacy document with its associated program, and only if the file exists in the
    /// data directory.
    /// </summary>
    private void linkLabel2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      string filePath = Path.Combine(AppConfiguration.DataDirectory, @"Help\Privacy.rtf");
      if (File.Exists(filePath))
      {
        try
        {
          Process.Start(filePath);
        }
        catch (Exception exc)
        {
          ApplicationLogger.LogException(exc, false);
        }
      }
    }

    /// <summary>
    /// Standalone shows the online set first, and the standalone mode page can switch it to another
    /// set.
    /// </summary>
    private void radioButtonStandalone_CheckedChanged(object sender, EventArgs e)
    {
      if (radioButtonStandalone.Checked)
      {
        ChangeTabSet(m_onlinePages);
        advancedWizard.NextButtonEnabled = true;
      }
    }

    private void radioButtonNetwork_CheckedChanged(object sender, EventArgs e)
    {
      if (radioButtonNetwork.Checked)
      {
        ChangeTabSet(m_serverPages);
        advancedWizard.NextButtonEnabled = true;
      }
    }

    private void radioButtonCommuter_CheckedChanged(object sender, EventArgs e)
    {
      if (radioButtonCommuter.Checked)
      {
        ChangeTabSet(m_commuterPages);
        advancedWizard.NextButtonEnabled = true;
      }
    }

    /// <summary>
    /// The days spinner and its labels are usable only while checkout is selected. Finish waits for
    /// a positive day count.
    /// </summary>
    private void radioButtonCheckout_CheckedChanged(object sender, EventArgs e)
    {
      if (radioButtonCheckout.Checked)
      {
        advancedWizard.FinishButtonEnabled = numericUpDownDays.Value > 0;
      }

      labelCheckout.Enabled = labelCheckout2.Enabled =
        numericUpDownDays.Enabled = labelDays.Enabled = radioButtonCheckout.Checked;
    }

    private void radioButtonCheckin_CheckedChanged(object sender, EventArgs e)
    {
      if (radioButtonCheckin.Checked)
      {
        advancedWizard.FinishButtonEnabled = true;
      }

      labelCheckin.Enabled = radioButtonCheckin.Checked;
    }

    private void numericUpDownDays_ValueChanged(object sender, EventArgs e)
    {
      advancedWizard.FinishButtonEnabled = numericUpDownDays.Value > 0;
    }

    /// <summary>
    /// Repeats the day-count test when a key is released in the spinner.
    /// </summary>
    private void numericUpDownDays_KeyUp(object sender, KeyEventArgs e)
    {
      advancedWizard.FinishButtonEnabled = numericUpDownDays.Value > 0;
    }

    private void linkLabelDashboard_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      string url = LicenseValidator.Distributor.ServerUrl;
      int lastindex = url.LastIndexOf(':');
      if (lastindex != -1)
        url = url.Substring(0, lastindex);
      url += ":2468/web";
      try
      {
        Process.Start(url);
      }
      catch
      { }
    }

    /// <summary>
    /// An empty box, an IPv4 address or a valid host name allows Finish. Anything else shows an
    /// error beside the box and disables Finish.
    /// </summary>
    private void textBoxServer_TextChanged(object sender, EventArgs e)
    {
      string val = textBoxServer.Text.Trim();
      if (string.IsNullOrEmpty(val) || (_ipRegex.IsMatch(val)) || (_hostRegex.IsMatch(val)))
      {
        errorProvider1.SetError(textBoxServer, null);
        advancedWizard.FinishButtonEnabled = true;
      }
      else
      {
        errorProvider1.SetError(textBoxServer, MainResource.InvalidHostName);
        advancedWizard.FinishButtonEnabled = false;
      }
      // Compared with the stored server name ignoring case. A real change sets the native flag on
      // Finish and Next (1), and no change clears it (0).
      bool changed = 0 != string.Compare(val, LicenseValidator.Distributor.ServerName, StringComparison.OrdinalIgnoreCase);

      // Both buttons are switched to system drawing before the native message is sent to them.
      advancedWizard.btnFinish.FlatStyle = FlatStyle.System;
      advancedWizard.btnNext.FlatStyle = FlatStyle.System;
      Win32.SendMessage(this.advancedWizard.btnFinish.Handle, 0x160C, IntPtr.Zero, changed ? new IntPtr(1) : new IntPtr(0));
      Win32.SendMessage(this.advancedWizard.btnNext.Handle, 0x160C, IntPtr.Zero, changed ? new IntPtr(1) : new IntPtr(0));
    }

    private void linkABBkey_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      try
      {
        Process.Start(WebHelper.Url.InternalLicense);
      }
      catch
      { }
    }
    /// <summary>
    /// Designer-built layout. It registers all eleven pages in a fixed order that the constructor
    /// then prunes, and wires the wizard and control events. The days spinner's Maximum starts at 0
    /// until InitCommuter raises it.
    /// </summary>
    private void InitializeComponent()
    {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActivationWizard));
            this.advancedWizard = new ValleTia.Wizards.AdvancedWizard();
            this.pageStart = new ValleTia.Wizards.WizardPage();
            this.labelABBkey = new System.Windows.Forms.Label();
            this.linkABBkey = new System.Windows.Forms.LinkLabel();
            this.radioButtonCommuter = new System.Windows.Forms.RadioButton();
            this.radioButtonNetwork = new System.Windows.Forms.RadioButton();
            this.radioButtonStandalone = new System.Windows.Forms.RadioButton();
            this.label8 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.pageServer = new ValleTia.Wizards.WizardPage();
            this.label15 = new System.Windows.Forms.Label();
            this.labelOnline = new System.Windows.Forms.Label();
            this.textBoxServer = new System.Windows.Forms.TextBox();
            this.linkLabelDashboard = new System.Windows.Forms.LinkLabel();
            this.label16 = new System.Windows.Forms.Label();
            this.pageCommuter = new ValleTia.Wizards.WizardPage();
            this.labelCheckout = new System.Windows.Forms.Label();
            this.labelCheckin = new System.Windows.Forms.Label();
            this.labelCheckout2 = new System.Windows.Forms.Label();
            this.numericUpDownDays = new System.Windows.Forms.NumericUpDown();
            this.labelDays = new System.Windows.Forms.Label();
            this.labelCommuter = new System.Windows.Forms.Label();
            this.radioButtonCheckout = new System.Windows.Forms.RadioButton();
            this.radioButtonCheckin = new System.Windows.Forms.RadioButton();
            this.pageActivateSuccess = new ValleTia.Wizards.WizardPage();
            this.groupBoxUEP = new System.Windows.Forms.GroupBox();
            this.linkLabel2 = new System.Windows.Forms.LinkLabel();
            this.radioButtonYes = new System.Windows.Forms.RadioButton();
            this.radioButtonNo = new System.Windows.Forms.RadioButton();
            this.buttonLicenseInfo = new System.Windows.Forms.Button();
            this.pageInstallingLicense = new ValleTia.Wizards.WizardPage();
            this.progressBarInstallLicense = new System.Windows.Forms.ProgressBar();
            this.pageSelectLicFile = new ValleTia.Wizards.WizardPage();
            this.label4 = new System.Windows.Forms.Label();
            this.textBoxLicFile = new System.Windows.Forms.TextBox();
            this.buttonBrowseLicFile = new System.Windows.Forms.Button();
            this.pageCreateRequest = new ValleTia.Wizards.WizardPage();
            this.buttonSaveRequest = new System.Windows.Forms.Button();
            this.linkLabelManualActivation = new System.Windows.Forms.LinkLabel();
            this.labelLicReqInstructions = new System.Windows.Forms.Label();
            this.pageActivateFailed = new ValleTia.Wizards.WizardPage();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.linkSupport = new System.Windows.Forms.LinkLabel();
            this.textBoxActivationErrorInfo = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.pageActivating = new ValleTia.Wizards.WizardPage();
            this.activationProgressBar = new System.Windows.Forms.ProgressBar();
            this.pageEnterKey = new ValleTia.Wizards.WizardPage();
            this.labelEmail = new System.Windows.Forms.Label();
            this.labelActKey = new System.Windows.Forms.Label();
            this.comboBoxCountry = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.labelActCodeFormat = new System.Windows.Forms.Label();
            this.textBoxEmail = new System.Windows.Forms.TextBox();
            this.textBoxActivationKey = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.pageStandaloneMode = new ValleTia.Wizards.WizardPage();
            this.label9 = new System.Windows.Forms.Label();
            this.linkLabelURL = new System.Windows.Forms.LinkLabel();
            this.label5 = new System.Windows.Forms.Label();
            this.radioButtonRequest = new System.Windows.Forms.RadioButton();
            this.radioButtonOnline = new System.Windows.Forms.RadioButton();
            this.radioButtonInstall = new System.Windows.Forms.RadioButton();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.saveRequestFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.advancedWizard.SuspendLayout();
            this.pageStart.SuspendLayout();
            this.pageServer.SuspendLayout();
            this.pageCommuter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDays)).BeginInit();
            this.pageActivateSuccess.SuspendLayout();
            this.groupBoxUEP.SuspendLayout();
            this.pageInstallingLicense.SuspendLayout();
            this.pageSelectLicFile.SuspendLayout();
            this.pageCreateRequest.SuspendLayout();
            this.pageActivateFailed.SuspendLayout();
            this.pageActivating.SuspendLayout();
            this.pageEnterKey.SuspendLayout();
            this.pageStandaloneMode.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // advancedWizard
            // 
            resources.ApplyResources(this.advancedWizard, "advancedWizard");
            this.advancedWizard.ButtonLayout = ValleTia.Wizards.ButtonLayoutKind.Default;
            this.advancedWizard.Controls.Add(this.pageStart);
            this.advancedWizard.Controls.Add(this.pageServer);
            this.advancedWizard.Controls.Add(this.pageCommuter);
            this.advancedWizard.Controls.Add(this.pageActivateSuccess);
            this.advancedWizard.Controls.Add(this.pageInstallingLicense);
            this.advancedWizard.Controls.Add(this.pageSelectLicFile);
            this.advancedWizard.Controls.Add(this.pageCreateRequest);
            this.advancedWizard.Controls.Add(this.pageActivateFailed);
            this.advancedWizard.Controls.Add(this.pageActivating);
            this.advancedWizard.Controls.Add(this.pageEnterKey);
            this.advancedWizard.Controls.Add(this.pageStandaloneMode);
            this.advancedWizard.CurrentPageIsFinishPage = false;
            this.advancedWizard.FinishButton = false;
            this.advancedWizard.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.advancedWizard.HelpButton = true;
            this.advancedWizard.Name = "advancedWizard";
            this.advancedWizard.ProcessKeys = false;
            this.advancedWizard.WizardPages.Add(this.pageStart);
            this.advancedWizard.WizardPages.Add(this.pageStandaloneMode);
            this.advancedWizard.WizardPages.Add(this.pageEnterKey);
            this.advancedWizard.WizardPages.Add(this.pageActivating);
            this.advancedWizard.WizardPages.Add(this.pageActivateFailed);
            this.advancedWizard.WizardPages.Add(this.pageCreateRequest);
            this.advancedWizard.WizardPages.Add(this.pageSelectLicFile);
            this.advancedWizard.WizardPages.Add(this.pageInstallingLicense);
            this.advancedWizard.WizardPages.Add(this.pageActivateSuccess);
            this.advancedWizard.WizardPages.Add(this.pageCommuter);
            this.advancedWizard.WizardPages.Add(this.pageServer);
            this.advancedWizard.Cancel += new System.EventHandler(this.advancedWizard_Cancel);
            this.advancedWizard.Next += new System.EventHandler<ValleTia.Wizards.WizardEventArgs>(this.advancedWizard_Next);
            this.advancedWizard.Back += new System.EventHandler<ValleTia.Wizards.WizardEventArgs>(this.advancedWizard_Back);
            this.advancedWizard.Finish += new System.EventHandler(this.advancedWizard_Finish);
            this.advancedWizard.Help += new System.EventHandler(this.advancedWizard_Help);
            this.advancedWizard.PageChanged += new System.EventHandler<ValleTia.Wizards.PageChangedEventArgs>(this.advancedWizard_PageChanged);
            // 
            // pageStart
            // 
            this.pageStart.Controls.Add(this.labelABBkey);
            this.pageStart.Controls.Add(this.linkABBkey);
            this.pageStart.Controls.Add(this.radioButtonCommuter);
            this.pageStart.Controls.Add(this.radioButtonNetwork);
            this.pageStart.Controls.Add(this.radioButtonStandalone);
            this.pageStart.Controls.Add(this.label8);
            this.pageStart.Controls.Add(this.label3);
            resources.ApplyResources(this.pageStart, "pageStart");
            this.pageStart.Header = true;
            this.pageStart.HeaderBackgroundColor = System.Drawing.Color.White;
            this.pageStart.HeaderFont = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.pageStart.HeaderImageVisible = true;
            this.pageStart.Name = "pageStart";
            this.pageStart.PreviousPage = 0;
            this.pageStart.SubTitleFont = new System.Drawing.Font("Tahoma", 8F);
            // 
            // labelABBkey
            // 
            resources.ApplyResources(this.labelABBkey, "labelABBkey");
            this.labelABBkey.Name = "labelABBkey";
            // 
            // linkABBkey
            // 
            resources.ApplyResources(this.linkABBkey, "linkABBkey");
            this.linkABBkey.Name = "linkABBkey";
            this.linkABBkey.TabStop = true;
            this.linkABBkey.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkABBkey_LinkClicked);
            // 
            // radioButtonCommuter
            // 
            resources.ApplyResources(this.radioButtonCommuter, "radioButtonCommuter");
            this.radioButtonCommuter.Name = "radioButtonCommuter";
            this.radioButtonCommuter.TabStop = true;
            this.radioButtonCommuter.UseVisualStyleBackColor = true;
            this.radioButtonCommuter.CheckedChanged += new System.EventHandler(this.radioButtonCommuter_CheckedChanged);
            // 
            // radioButtonNetwork
            // 
            resources.ApplyResources(this.radioButtonNetwork, "radioButtonNetwork");
            this.radioButtonNetwork.Name = "radioButtonNetwork";
            this.radioButtonNetwork.UseVisualStyleBackColor = true;
            this.radioButtonNetwork.CheckedChanged += new System.EventHandler(this.radioButtonNetwork_CheckedChanged);
            // 
            // radioButtonStandalone
            // 
            resources.ApplyResources(this.radioButtonStandalone, "radioButtonStandalone");
            this.radioButtonStandalone.Name = "radioButtonStandalone";
            this.radioButtonStandalone.UseVisualStyleBackColor = true;
            this.radioButtonStandalone.CheckedChanged += new System.EventHandler(this.radioButtonStandalone_CheckedChanged);
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // pageServer
            // 
            this.pageServer.Controls.Add(this.label15);
            this.pageServer.Controls.Add(this.labelOnline);
            this.pageServer.Controls.Add(this.textBoxServer);
            this.pageServer.Controls.Add(this.linkLabelDashboard);
            this.pageServer.Controls.Add(this.label16);
            resources.ApplyResources(this.pageServer, "pageServer");
            this.pageServer.Header = true;
            this.pageServer.HeaderBackgroundColor = System.Drawing.Color.White;
            this.pageServer.HeaderFont = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.pageServer.HeaderImageVisible = true;
            this.pageServer.Name = "pageServer";
            this.pageServer.PreviousPage = 0;
            this.pageServer.SubTitleFont = new System.Drawing.Font("Tahoma", 8F);
            // 
            // label15
            // 
            resources.ApplyResources(this.label15, "label15");
            this.label15.Name = "label15";
            // 
            // labelOnline
            // 
            resources.ApplyResources(this.labelOnline, "labelOnline");
            this.labelOnline.Name = "labelOnline";
            // 
            // textBoxServer
            // 
            resources.ApplyResources(this.textBoxServer, "textBoxServer");
            this.textBoxServer.Name = "textBoxServer";
            this.textBoxServer.TextChanged += new System.EventHandler(this.textBoxServer_TextChanged);
            // 
            // linkLabelDashboard
            // 
            resources.ApplyResources(this.linkLabelDashboard, "linkLabelDashboard");
            this.linkLabelDashboard.Name = "linkLabelDashboard";
            this.linkLabelDashboard.TabStop = true;
            this.linkLabelDashboard.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelDashboard_LinkClicked);
            // 
            // label16
            // 
            resources.ApplyResources(this.label16, "label16");
            this.label16.Name = "label16";
            // 
            // pageCommuter
            // 
            this.pageCommuter.Controls.Add(this.labelCheckout);
            this.pageCommuter.Controls.Add(this.labelCheckin);
            this.pageCommuter.Controls.Add(this.labelCheckout2);
            this.pageCommuter.Controls.Add(this.numericUpDownDays);
            this.pageCommuter.Controls.Add(this.labelDays);
            this.pageCommuter.Controls.Add(this.labelCommuter);
            this.pageCommuter.Controls.Add(this.radioButtonCheckout);
            this.pageCommuter.Controls.Add(this.radioButtonCheckin);
            resources.ApplyResources(this.pageCommuter, "pageCommuter");
            this.pageCommuter.Header = true;
            this.pageCommuter.HeaderBackgroundColor = System.Drawing.Color.White;
            this.pageCommuter.HeaderFont = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.pageCommuter.HeaderImageVisible = true;
            this.pageCommuter.Name = "pageCommuter";
            this.pageCommuter.PreviousPage = 0;
            this.pageCommuter.SubTitleFont = new System.Drawing.Font("Tahoma", 8F);
            // 
            // labelCheckout
            // 
            resources.ApplyResources(this.labelCheckout, "labelCheckout");
            this.labelCheckout.Name = "labelCheckout";
            // 
            // labelCheckin
            // 
            resources.ApplyResources(this.labelCheckin, "labelCheckin");
            this.labelCheckin.Name = "labelCheckin";
            // 
            // labelCheckout2
            // 
            resources.ApplyResources(this.labelCheckout2, "labelCheckout2");
            this.labelCheckout2.Name = "labelCheckout2";
            // 
            // numericUpDownDays
            // 
            resources.ApplyResources(this.numericUpDownDays, "numericUpDownDays");
            this.numericUpDownDays.Maximum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numericUpDownDays.Name = "numericUpDownDays";
            this.numericUpDownDays.ValueChanged += new System.EventHandler(this.numericUpDownDays_ValueChanged);
            this.numericUpDownDays.KeyUp += new System.Windows.Forms.KeyEventHandler(this.numericUpDownDays_KeyUp);
            // 
            // labelDays
            // 
            resources.ApplyResources(this.labelDays, "labelDays");
            this.labelDays.Name = "labelDays";
            // 
            // labelCommuter
            // 
            resources.ApplyResources(this.labelCommuter, "labelCommuter");
            this.labelCommuter.Name = "labelCommuter";
            // 
            // radioButtonCheckout
            // 
            resources.ApplyResources(this.radioButtonCheckout, "radioButtonCheckout");
            this.radioButtonCheckout.Name = "radioButtonCheckout";
            this.radioButtonCheckout.TabStop = true;
            this.radioButtonCheckout.UseVisualStyleBackColor = true;
            this.radioButtonCheckout.CheckedChanged += new System.EventHandler(this.radioButtonCheckout_CheckedChanged);
            // 
            // radioButtonCheckin
            // 
            resources.ApplyResources(this.radioButtonCheckin, "radioButtonCheckin");
            this.radioButtonCheckin.Name = "radioButtonCheckin";
            this.radioButtonCheckin.TabStop = true;
            this.radioButtonCheckin.UseVisualStyleBackColor = true;
            this.radioButtonCheckin.CheckedChanged += new System.EventHandler(this.radioButtonCheckin_CheckedChanged);
            // 
            // pageActivateSuccess
            // 
            this.pageActivateSuccess.Controls.Add(this.groupBoxUEP);
            this.pageActivateSuccess.Controls.Add(this.buttonLicenseInfo);
            resources.ApplyResources(this.pageActivateSuccess, "pageActivateSuccess");
            this.pageActivateSuccess.Header = true;
            this.pageActivateSuccess.HeaderBackgroundColor = System.Drawing.Color.White;
            this.pageActivateSuccess.HeaderFont = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.pageActivateSuccess.HeaderImageVisible = true;
            this.pageActivateSuccess.Name = "pageActivateSuccess";
            this.pageActivateSuccess.PreviousPage = 0;
            this.pageActivateSuccess.SubTitleFont = new System.Drawing.Font("Tahoma", 8F);
            // 
            // groupBoxUEP
            // 
            this.groupBoxUEP.Controls.Add(this.linkLabel2);
            this.groupBoxUEP.Controls.Add(this.radioButtonYes);
            this.groupBoxUEP.Controls.Add(this.radioButtonNo);
            resources.ApplyResources(this.groupBoxUEP, "groupBoxUEP");
            this.groupBoxUEP.Name = "groupBoxUEP";
            this.groupBoxUEP.TabStop = false;
            // 
            // linkLabel2
            // 
            resources.ApplyResources(this.linkLabel2, "linkLabel2");
            this.linkLabel2.Name = "linkLabel2";
            this.linkLabel2.TabStop = true;
            this.linkLabel2.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel2_LinkClicked);
            // 
            // radioButtonYes
            // 
            resources.ApplyResources(this.radioButtonYes, "radioButtonYes");
            this.radioButtonYes.Checked = true;
            this.radioButtonYes.Name = "radioButtonYes";
            this.radioButtonYes.TabStop = true;
            this.radioButtonYes.UseVisualStyleBackColor = true;
            // 
            // radioButtonNo
            // 
            resources.ApplyResources(this.radioButtonNo, "radioButtonNo");
            this.radioButtonNo.Name = "radioButtonNo";
            this.radioButtonNo.UseVisualStyleBackColor = true;
            // 
            // buttonLicenseInfo
            // 
            resources.ApplyResources(this.buttonLicenseInfo, "buttonLicenseInfo");
            this.buttonLicenseInfo.Name = "buttonLicenseInfo";
            this.buttonLicenseInfo.UseVisualStyleBackColor = true;
            this.buttonLicenseInfo.Click += new System.EventHandler(this.buttonLicenseInfo_Click);
            // 
            // pageInstallingLicense
            // 
            this.pageInstallingLicense.Controls.Add(this.progressBarInstallLicense);
            resources.ApplyResources(this.pageInstallingLicense, "pageInstallingLicense");
            this.pageInstallingLicense.Header = true;
            this.pageInstallingLicense.HeaderBackgroundColor = System.Drawing.Color.White;
            this.pageInstallingLicense.HeaderFont = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.pageInstallingLicense.HeaderImageVisible = true;
            this.pageInstallingLicense.Name = "pageInstallingLicense";
            this.pageInstallingLicense.PreviousPage = 0;
            this.pageInstallingLicense.SubTitleFont = new System.Drawing.Font("Tahoma", 8F);
            // 
            // progressBarInstallLicense
            // 
            resources.ApplyResources(this.progressBarInstallLicense, "progressBarInstallLicense");
            this.progressBarInstallLicense.Name = "progressBarInstallLicense";
            // 
            // pageSelectLicFile
            // 
            this.pageSelectLicFile.Controls.Add(this.label4);
            this.pageSelectLicFile.Controls.Add(this.textBoxLicFile);
            this.pageSelectLicFile.Controls.Add(this.buttonBrowseLicFile);
            resources.ApplyResources(this.pageSelectLicFile, "pageSelectLicFile");
            this.pageSelectLicFile.Header = true;
            this.pageSelectLicFile.HeaderBackgroundColor = System.Drawing.Color.White;
            this.pageSelectLicFile.HeaderFont = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.pageSelectLicFile.HeaderImageVisible = true;
            this.pageSelectLicFile.Name = "pageSelectLicFile";
            this.pageSelectLicFile.PreviousPage = 0;
            this.pageSelectLicFile.SubTitleFont = new System.Drawing.Font("Tahoma", 8F);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // textBoxLicFile
            // 
            resources.ApplyResources(this.textBoxLicFile, "textBoxLicFile");
            this.textBoxLicFile.Name = "textBoxLicFile";
            this.textBoxLicFile.TextChanged += new System.EventHandler(this.textBoxLicFile_TextChanged);
            // 
            // buttonBrowseLicFile
            // 
            resources.ApplyResources(this.buttonBrowseLicFile, "buttonBrowseLicFile");
            this.buttonBrowseLicFile.Name = "buttonBrowseLicFile";
            this.buttonBrowseLicFile.UseVisualStyleBackColor = true;
            this.buttonBrowseLicFile.Click += new System.EventHandler(this.buttonBrowseLicFile_Click);
            // 
            // pageCreateRequest
            // 
            this.pageCreateRequest.Controls.Add(this.buttonSaveRequest);
            this.pageCreateRequest.Controls.Add(this.linkLabelManualActivation);
            this.pageCreateRequest.Controls.Add(this.labelLicReqInstructions);
            resources.ApplyResources(this.pageCreateRequest, "pageCreateRequest");
            this.pageCreateRequest.Header = true;
            this.pageCreateRequest.HeaderBackgroundColor = System.Drawing.Color.White;
            this.pageCreateRequest.HeaderFont = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.pageCreateRequest.HeaderImageVisible = true;
            this.pageCreateRequest.Name = "pageCreateRequest";
            this.pageCreateRequest.PreviousPage = 0;
            this.pageCreateRequest.SubTitleFont = new System.Drawing.Font("Tahoma", 8F);
            // 
            // buttonSaveRequest
            // 
            resources.ApplyResources(this.buttonSaveRequest, "buttonSaveRequest");
            this.buttonSaveRequest.Name = "buttonSaveRequest";
            this.buttonSaveRequest.UseVisualStyleBackColor = true;
            this.buttonSaveRequest.Click += new System.EventHandler(this.buttonSaveRequest_Click);
            // 
            // linkLabelManualActivation
            // 
            resources.ApplyResources(this.linkLabelManualActivation, "linkLabelManualActivation");
            this.linkLabelManualActivation.Name = "linkLabelManualActivation";
            this.linkLabelManualActivation.TabStop = true;
            this.linkLabelManualActivation.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelManualActivation_LinkClicked);
            // 
            // labelLicReqInstructions
            // 
            resources.ApplyResources(this.labelLicReqInstructions, "labelLicReqInstructions");
            this.labelLicReqInstructions.Name = "labelLicReqInstructions";
            // 
            // pageActivateFailed
            // 
            this.pageActivateFailed.Controls.Add(this.linkLabel1);
            this.pageActivateFailed.Controls.Add(this.linkSupport);
            this.pageActivateFailed.Controls.Add(this.textBoxActivationErrorInfo);
            this.pageActivateFailed.Controls.Add(this.label6);
            this.pageActivateFailed.Controls.Add(this.label7);
            resources.ApplyResources(this.pageActivateFailed, "pageActivateFailed");
            this.pageActivateFailed.Header = true;
            this.pageActivateFailed.HeaderBackgroundColor = System.Drawing.Color.White;
            this.pageActivateFailed.HeaderFont = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.pageActivateFailed.HeaderImageVisible = true;
            this.pageActivateFailed.Name = "pageActivateFailed";
            this.pageActivateFailed.PreviousPage = 0;
            this.pageActivateFailed.SubTitleFont = new System.Drawing.Font("Tahoma", 8F);
            // 
            // linkLabel1
            // 
            resources.ApplyResources(this.linkLabel1, "linkLabel1");
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.TabStop = true;
            // 
            // linkSupport
            // 
            resources.ApplyResources(this.linkSupport, "linkSupport");
            this.linkSupport.Name = "linkSupport";
            this.linkSupport.TabStop = true;
            this.linkSupport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkSupport_LinkClicked);
            // 
            // textBoxActivationErrorInfo
            // 
            resources.ApplyResources(this.textBoxActivationErrorInfo, "textBoxActivationErrorInfo");
            this.textBoxActivationErrorInfo.Name = "textBoxActivationErrorInfo";
            this.textBoxActivationErrorInfo.ReadOnly = true;
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // pageActivating
            // 
            this.pageActivating.Controls.Add(this.activationProgressBar);
            resources.ApplyResources(this.pageActivating, "pageActivating");
            this.pageActivating.Header = true;
            this.pageActivating.HeaderBackgroundColor = System.Drawing.Color.White;
            this.pageActivating.HeaderFont = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.pageActivating.HeaderImageVisible = true;
            this.pageActivating.Name = "pageActivating";
            this.pageActivating.PreviousPage = 0;
            this.pageActivating.SubTitleFont = new System.Drawing.Font("Tahoma", 8F);
            // 
            // activationProgressBar
            // 
            resources.ApplyResources(this.activationProgressBar, "activationProgressBar");
            this.activationProgressBar.Name = "activationProgressBar";
            this.activationProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            // 
            // pageEnterKey
            // 
            this.pageEnterKey.Controls.Add(this.labelEmail);
            this.pageEnterKey.Controls.Add(this.labelActKey);
            this.pageEnterKey.Controls.Add(this.comboBoxCountry);
            this.pageEnterKey.Controls.Add(this.label1);
            this.pageEnterKey.Controls.Add(this.labelActCodeFormat);
            this.pageEnterKey.Controls.Add(this.textBoxEmail);
            this.pageEnterKey.Controls.Add(this.textBoxActivationKey);
            this.pageEnterKey.Controls.Add(this.label2);
            resources.ApplyResources(this.pageEnterKey, "pageEnterKey");
            this.pageEnterKey.Header = true;
            this.pageEnterKey.HeaderBackgroundColor = System.Drawing.Color.White;
            this.pageEnterKey.HeaderFont = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.pageEnterKey.HeaderImageVisible = true;
            this.pageEnterKey.Name = "pageEnterKey";
            this.pageEnterKey.PreviousPage = 0;
            this.pageEnterKey.SubTitleFont = new System.Drawing.Font("Tahoma", 8F);
            // 
            // labelEmail
            // 
            resources.ApplyResources(this.labelEmail, "labelEmail");
            this.labelEmail.Name = "labelEmail";
            // 
            // labelActKey
            // 
            resources.ApplyResources(this.labelActKey, "labelActKey");
            this.labelActKey.Name = "labelActKey";
            // 
            // comboBoxCountry
            // 
            this.comboBoxCountry.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxCountry, "comboBoxCountry");
            this.comboBoxCountry.Name = "comboBoxCountry";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // labelActCodeFormat
            // 
            resources.ApplyResources(this.labelActCodeFormat, "labelActCodeFormat");
            this.labelActCodeFormat.Name = "labelActCodeFormat";
            // 
            // textBoxEmail
            // 
            resources.ApplyResources(this.textBoxEmail, "textBoxEmail");
            this.textBoxEmail.Name = "textBoxEmail";
            // 
            // textBoxActivationKey
            // 
            this.textBoxActivationKey.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            resources.ApplyResources(this.textBoxActivationKey, "textBoxActivationKey");
            this.textBoxActivationKey.Name = "textBoxActivationKey";
            this.textBoxActivationKey.TextChanged += new System.EventHandler(this.textBoxActivationKey_TextChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // pageStandaloneMode
            // 
            this.pageStandaloneMode.Controls.Add(this.label9);
            this.pageStandaloneMode.Controls.Add(this.linkLabelURL);
            this.pageStandaloneMode.Controls.Add(this.label5);
            this.pageStandaloneMode.Controls.Add(this.radioButtonRequest);
            this.pageStandaloneMode.Controls.Add(this.radioButtonOnline);
            this.pageStandaloneMode.Controls.Add(this.radioButtonInstall);
            resources.ApplyResources(this.pageStandaloneMode, "pageStandaloneMode");
            this.pageStandaloneMode.Header = true;
            this.pageStandaloneMode.HeaderBackgroundColor = System.Drawing.Color.White;
            this.pageStandaloneMode.HeaderFont = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.pageStandaloneMode.HeaderImageVisible = true;
            this.pageStandaloneMode.Name = "pageStandaloneMode";
            this.pageStandaloneMode.PreviousPage = 0;
            this.pageStandaloneMode.SubTitleFont = new System.Drawing.Font("Tahoma", 8F);
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // linkLabelURL
            // 
            resources.ApplyResources(this.linkLabelURL, "linkLabelURL");
            this.linkLabelURL.Name = "linkLabelURL";
            this.linkLabelURL.TabStop = true;
            this.linkLabelURL.UseCompatibleTextRendering = true;
            this.linkLabelURL.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelURL_LinkClicked);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // radioButtonRequest
            // 
            resources.ApplyResources(this.radioButtonRequest, "radioButtonRequest");
            this.radioButtonRequest.Name = "radioButtonRequest";
            this.radioButtonRequest.UseVisualStyleBackColor = true;
            this.radioButtonRequest.CheckedChanged += new System.EventHandler(this.radioButtonRequest_CheckedChanged);
            // 
            // radioButtonOnline
            // 
            resources.ApplyResources(this.radioButtonOnline, "radioButtonOnline");
            this.radioButtonOnline.Checked = true;
            this.radioButtonOnline.Name = "radioButtonOnline";
            this.radioButtonOnline.TabStop = true;
            this.radioButtonOnline.UseVisualStyleBackColor = true;
            this.radioButtonOnline.CheckedChanged += new System.EventHandler(this.radioButtonOnline_CheckedChanged);
            // 
            // radioButtonInstall
            // 
            resources.ApplyResources(this.radioButtonInstall, "radioButtonInstall");
            this.radioButtonInstall.Name = "radioButtonInstall";
            this.radioButtonInstall.UseVisualStyleBackColor = true;
            this.radioButtonInstall.CheckedChanged += new System.EventHandler(this.radioButtonInstall_CheckedChanged);
            // 
            // openFileDialog
            // 
            this.openFileDialog.DefaultExt = "bin";
            resources.ApplyResources(this.openFileDialog, "openFileDialog");
            // 
            // saveRequestFileDialog
            // 
            this.saveRequestFileDialog.DefaultExt = "licreqx";
            resources.ApplyResources(this.saveRequestFileDialog, "saveRequestFileDialog");
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // ActivationWizard
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.advancedWizard);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ActivationWizard";
            this.ShowInTaskbar = false;
            this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.ActivationWizard_HelpButtonClicked);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ActivationWizard_FormClosing);
            this.advancedWizard.ResumeLayout(false);
            this.pageStart.ResumeLayout(false);
            this.pageStart.PerformLayout();
            this.pageServer.ResumeLayout(false);
            this.pageServer.PerformLayout();
            this.pageCommuter.ResumeLayout(false);
            this.pageCommuter.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDays)).EndInit();
            this.pageActivateSuccess.ResumeLayout(false);
            this.groupBoxUEP.ResumeLayout(false);
            this.groupBoxUEP.PerformLayout();
            this.pageInstallingLicense.ResumeLayout(false);
            this.pageSelectLicFile.ResumeLayout(false);
            this.pageSelectLicFile.PerformLayout();
            this.pageCreateRequest.ResumeLayout(false);
            this.pageCreateRequest.PerformLayout();
            this.pageActivateFailed.ResumeLayout(false);
            this.pageActivateFailed.PerformLayout();
            this.pageActivating.ResumeLayout(false);
            this.pageEnterKey.ResumeLayout(false);
            this.pageEnterKey.PerformLayout();
            this.pageStandaloneMode.ResumeLayout(false);
            this.pageStandaloneMode.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);

    }
  }
}
