/*
 * Drives the activation wizard and the licence dialogs of a running program, one idle event at a
 * time, and checks what they show, send and save. Each test names a setup method, which records
 * settings such as the activation service address or the keepWizard flag, and an idle method that
 * hands a fixed list of steps to Script. Script keeps its place in the static _step between idle
 * calls, so a step that waits for a dialog or page just returns false until it appears. Small
 * helpers find controls by their designer names, press wizard buttons by their visible text and
 * answer message boxes, and the assertions then read back what the steps recorded.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using RobotStudio.Licensing;
using Xunit;

namespace RobotStudio.Tests
{
	/// <summary>
	/// The activation wizard that the first start opens, and the licence list, driven on the
	/// program's idle events against the licensing stand-ins, which refuse.
	/// </summary>
	public class LicensingTests : ProgramScript
	{
		/// <summary>
		/// The full activation key typed in the online and manual flows; the tests compare it
		/// against the request the wizard sends or saves.
		/// </summary>
		const string Key = "ABCDE-FHJKL-MNPRS-TUVWX-YZ234";

		/// <summary>
		/// Index of the next action Script runs; it has to live outside Script because each idle
		/// call builds the action array anew.
		/// </summary>
		static int _step;

		/// <summary>
		/// Runs one action an idle; one that returns false is tried again on the next idle. An action
		/// that opens a modal dialog leaves the next actions to the idles of that dialog. The script
		/// ends once only the main window is left and the wizard's call has returned.
		/// </summary>
		static bool Script(params Func<bool>[] actions)
		{
			// With five actions, _step 0 to 4 picks the action to run; at 5 the list is exhausted
			// and Script only waits for the end condition.
			int at = _step;
			if (at == actions.Length)
				return Application.OpenForms.Count == 1 && ProgramRun.ProgramField("m_activationWizard") == null;
			// The index moves on before the action runs, so when the action opens a modal dialog,
			// the nested idle calls made by that dialog continue with the next action instead of
			// repeating this one.
			_step = at + 1;
			if (!actions[at]())
				_step = at;
			return false;
		}

		static Control Find(string name, string form = "ActivationWizard")
		{
			// Searches the whole control tree of the named open form; FirstOrDefault gives null
			// when no control has that name.
			return OpenForm(form).Controls.Find(name, true).FirstOrDefault();
		}

		static bool OnPage(string page)
		{
			// The form check comes first, so a step waiting for a page returns false rather than
			// throwing while the wizard is not open.
			return OpenForm("ActivationWizard") != null && ((ValleTia.Wizards.AdvancedWizard)Find("advancedWizard")).CurrentPage.Name == page;
		}

		static Button WizardButton(string text)
		{
			// The buttons sit inside the wizard control's child containers, one level down; only a
			// visible button with exactly this text matches, and First throws when there is none.
			return Find("advancedWizard").Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<Button>()).First(b => b.Text == text && b.Visible);
		}

		static bool Press(string text)
		{
			var button = WizardButton(text);
			// A disabled button leaves the step unfinished, so Script tries it again on the next
			// idle until the button is enabled.
			if (!button.Enabled)
				return false;
			button.PerformClick();
			return true;
		}

		static bool Choose(string radioButton)
		{
			((RadioButton)Find(radioButton)).Checked = true;
			return true;
		}

		static bool Type(string textBox, string text)
		{
			Find(textBox).Text = text;
			return true;
		}

		static bool Answer(DialogResult result)
		{
			// Returns false until the program's message box is open; setting DialogResult on the
			// modal box closes it with that answer.
			var box = OpenForm("MessageBoxForm");
			if (box == null)
				return false;
			Record("question", true);
			box.DialogResult = result;
			return true;
		}

		static void KeepWizard()
		{
			Record("keepWizard", true);
		}

		/// <summary>Points the program's activation service address at a free port of this machine.</summary>
		static string PointActivationServiceAtAFreePort()
		{
			KeepWizard();
			// Port 0 makes the system choose a free port; the probe listener is stopped at once,
			// so nothing listens there unless StartActivationService binds the same address.
			var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			string address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			// The recorded value is the service endpoint under the base address, while the base
			// address itself is returned for use as an HTTP listener prefix.
			Record("Url.ActivationService", address + "ActivationWS.asmx");
			return address;
		}

		static void NoActivationService()
		{
			// Nothing listens on the chosen port, so the wizard's connectivity test fails, which
			// OnlineActivationWithoutAServiceShowsTheConnectivityFailure asserts.
			PointActivationServiceAtAFreePort();
		}

		/// <summary>
		/// Before the start: an activation service at the program's address answers the connectivity
		/// probe and refuses the activation.
		/// </summary>
		static void StartActivationService()
		{
			string address = PointActivationServiceAtAFreePort();
			var listener = new HttpListener();
			listener.Prefixes.Add(address);
			listener.Start();
			// The listener runs on a background thread, so the program can start while it waits
			// and the thread does not keep the process alive.
			new Thread(() =>
			{
				// Exactly two requests are served, the probe and then the activation call, after
				// which the listener is closed.
				for (int i = 0; i < 2; i++)
				{
					var context = listener.GetContext();
					string body = new StreamReader(context.Request.InputStream).ReadToEnd();
					string answer = "<wsdl:definitions xmlns:wsdl=\"http://schemas.xmlsoap.org/wsdl/\"/>";
					// Any request other than a POST gets an empty WSDL definitions element; a POST
					// is taken as the activation call and its body is recorded.
					if (context.Request.HttpMethod == "POST")
					{
						Record("activationRequest", body);
						// The refusal is a SOAP fault with status 500; its fault string is what
						// the first online test finds in the wizard's failure text.
						context.Response.StatusCode = 500;
						answer = "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><soap:Fault>" +
							"<faultcode>soap:Client</faultcode><faultstring>The activation key is not known.</faultstring><detail/></soap:Fault></soap:Body></soap:Envelope>";
					}
					context.Response.ContentType = "text/xml; charset=utf-8";
					byte[] bytes = Encoding.UTF8.GetBytes(answer);
					context.Response.OutputStream.Write(bytes, 0, bytes.Length);
					context.Response.Close();
				}
				listener.Close();
			}) { IsBackground = true }.Start();
		}

		static bool ActivateOnline(int idle)
		{
			// Steps: choose standalone, pass the next page, type a partial key, type the full key
			// and go on, then record the failure page text and finish. The partial key
			// ABCDE-FH0JKLM is expected back as ABCDE-FHJKL-M with Next disabled, so the box drops
			// that character and regroups the rest in fives.
			return Script(
				() => Choose("radioButtonStandalone") && Press("Next >"),
				() => Press("Next >"),
				() => Type("textBoxActivationKey", "ABCDE-FH0JKLM") && Record("partialKey", Find("textBoxActivationKey").Text) &&
					Record("nextOnPartialKey", WizardButton("Next >").Enabled),
				() => Type("textBoxActivationKey", Key) && Press("Next >"),
				() => OnPage("pageActivateFailed") && Record("failure", Find("textBoxActivationErrorInfo").Text) && Press("Finish"));
		}

		[Fact]
		public void OnlineActivationSendsTheFormattedKeyAndShowsTheRefusal()
		{
			var run = ProgramRun.Run(ProgramRun.NewDataDirectory(), typeof(LicensingTests), nameof(StartActivationService), nameof(ActivateOnline));

			Assert.Equal("ABCDE-FHJKL-M", run.GetData("partialKey"));
			Assert.False((bool)run.GetData("nextOnPartialKey"));
			// The recorded POST body is SOAP XML whose request element holds Base64 text; decoded
			// as UTF-8, it must carry the key attribute with the full key.
			var request = XElement.Parse((string)run.GetData("activationRequest")).Descendants().First(e => e.Name.LocalName == "request");
			Assert.Contains("key=\"" + Key + "\"", Encoding.UTF8.GetString(Convert.FromBase64String(request.Value)));
			// The failure text starts with the wizard's prefix and the failed stage: Activation
			// here, Connectivity Test when no service answers.
			Assert.StartsWith("Online activation failed:Activation", (string)run.GetData("failure"));
			Assert.Contains("The activation key is not known.", (string)run.GetData("failure"));
		}

		[Fact]
		public void OnlineActivationWithoutAServiceShowsTheConnectivityFailure()
		{
			var run = ProgramRun.Run(ProgramRun.NewDataDirectory(), typeof(LicensingTests), nameof(NoActivationService), nameof(ActivateOnline));

			Assert.StartsWith("Online activation failed:Connectivity Test", (string)run.GetData("failure"));
		}

		static bool ActivateManually(int idle)
		{
			// The variable is read inside the running program; the test loads the file from its
			// own data directory, so both must point to the same place.
			string request = Path.Combine(Environment.GetEnvironmentVariable("STUDIO_DATA_DIR"), "request.licreqx");
			// Steps: standalone, request, key; record that Finish is off; save the request file;
			// wait for the file and record that Finish is on; back twice; install the saved
			// request as a licence file and record the refusal; back and forward again; then check
			// Next on the file page and cancel.
			return Script(
				() => Choose("radioButtonStandalone") && Press("Next >"),
				() => Choose("radioButtonRequest") && Press("Next >"),
				() => Type("textBoxActivationKey", Key) && Press("Next >"),
				() => Record("finishBeforeSave", WizardButton("Finish").Enabled),
				() =>
				{
					// The save dialog is a private field of the wizard, read by reflection, so its
					// initial folder can be set before the button opens it.
					var dialog = (FileDialog)typeof(ActivationWizard).GetField("saveRequestFileDialog", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(OpenForm("ActivationWizard"));
					dialog.InitialDirectory = Path.GetDirectoryName(request);
					((Button)Find("buttonSaveRequest")).PerformClick();
					return true;
				},
				() =>
				{
					// The save dialog shows as a form named DialogForm; until it is open this step
					// returns false and is tried again.
					var dialog = OpenForm("DialogForm");
					if (dialog == null)
						return false;
					// The file name box is the combo box whose proposed name starts with the
					// request prefix and the key; replacing its text with the full path makes the
					// save land in the data directory.
					dialog.Controls.OfType<ComboBox>().First(c => c.Text.StartsWith("LicenseRequest_RobotStudio_" + Key)).Text = request;
					((Button)dialog.AcceptButton).PerformClick();
					return true;
				},
				() => File.Exists(request) && Record("finishAfterSave", WizardButton("Finish").Enabled) && Press("< Back"),
				() => Press("< Back"),
				() => Choose("radioButtonInstall") && Press("Next >"),
				() => Type("textBoxLicFile", request) && Press("Next >"),
				() => OnPage("pageActivateFailed") && Record("failure", Find("textBoxActivationErrorInfo").Text) && Press("< Back"),
				() => Press("Next >"),
				() => OnPage("pageSelectLicFile") && Record("nextOnReturn", WizardButton("Next >").Enabled) && Press("Cancel"));
		}

		[Fact]
		public void ManualActivationSavesTheRequestAndTheLicenceFileIsRefused()
		{
			string data = ProgramRun.NewDataDirectory();
			var run = ProgramRun.Run(data, typeof(LicensingTests), nameof(KeepWizard), nameof(ActivateManually));

			Assert.False((bool)run.GetData("finishBeforeSave"));
			Assert.True((bool)run.GetData("finishAfterSave"));
			// The saved request is XML whose key attribute holds the key exactly as typed.
			Assert.Equal(Key, XElement.Load(Path.Combine(data, "request.licreqx")).Attribute("key").Value);
			Assert.Equal("The licence data is not valid.", run.GetData("failure"));
			Assert.True((bool)run.GetData("nextOnReturn"));
		}

		static bool SetServer(int idle)
		{
			// Steps: choose network, enter a bad server name and record the error and Finish,
			// enter the loopback address and finish, answer No to the question, then record the
			// server URL that was set.
			return Script(
				() => Choose("radioButtonNetwork") && Press("Next >"),
				() =>
				{
					// The name with an underscore is expected to get the invalid host name error;
					// the error provider is a private wizard field, read by reflection.
					Type("textBoxServer", "bad_name");
					var errors = (ErrorProvider)typeof(ActivationWizard).GetField("errorProvider1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(OpenForm("ActivationWizard"));
					return Record("nameError", errors.GetError(Find("textBoxServer"))) && Record("finishOnBadName", WizardButton("Finish").Enabled);
				},
				() => Type("textBoxServer", "127.0.0.1") && Press("Finish"),
				() => Answer(DialogResult.No),
				() => Record("server", LicenseValidator.Distributor.ServerUrl));
		}

		static bool CheckIn(int idle)
		{
			// Steps: open the wizard in check-in mode, record the commuter label once it is
			// visible and press Finish, confirm the message, then wait for the wizard to close and
			// look for a log message starting with the failed check-in text.
			return Script(
				() => { Program.ShowActivationWizard("Checkin"); return true; },
				() => Find("labelCommuter").Visible && Record("commuter", Find("labelCommuter").Text) && Press("Finish"),
				() => Answer(DialogResult.OK),
				() => OpenForm("ActivationWizard") == null && Record("logged", Logger.GetMessages().Any(m => m.Text.StartsWith(MainResource.FailedCheckin))));
		}

		[Fact]
		public void TheServerAddressIsCheckedAndKeptAndCheckInIsRefused()
		{
			string data = ProgramRun.NewDataDirectory();
			// Both runs share one data directory, so the server set and answered in the first run
			// is still in place when the second run checks in.
			var first = ProgramRun.Run(data, typeof(LicensingTests), nameof(KeepWizard), nameof(SetServer));

			Assert.Equal(MainResource.InvalidHostName, first.GetData("nameError"));
			Assert.False((bool)first.GetData("finishOnBadName"));
			Assert.True((bool?)first.GetData("question"));
			// Typing only the loopback address gives a server URL with the http scheme and a port
			// added.
			Assert.Equal("http://127.0.0.1:8731", first.GetData("server"));

			var second = ProgramRun.Run(data, typeof(LicensingTests), nameof(KeepWizard), nameof(CheckIn));
			Assert.False((bool)second.GetData("tray"));
			Assert.Equal(MainResource.ServerIsOffline, second.GetData("commuter"));
			Assert.True((bool)second.GetData("logged"));
		}

		static string[] Rows()
		{
			// Each row becomes its sub-items after the first joined by "|", which the test expects
			// as feature, type, expiry, state and key.
			return ((ListView)Find("listView1", "LicenseDialog")).Items.Cast<ListViewItem>()
				.Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Skip(1).Select(s => s.Text))).ToArray();
		}

		static bool ListLicences(int idle)
		{
			return Script(
				() =>
				{
					// Two licences are added to the installed list before the dialog opens: an
					// expired trial with two features and a permanent floating one. The trial with
					// Premium and Execute is expected as one row naming only Premium.
					LicenseValidator.Installed.Add(new LicenseInformation { ActivationKey = "AAAAA", Features = new[] { "Premium", "Execute" }, IsTrial = true, ExpirationDate = new DateTime(2020, 1, 31), State = "Expired" });
					LicenseValidator.Installed.Add(new LicenseInformation { ActivationKey = "BBBBB", Features = new[] { "Power_Pac" }, Type = LicenseType.Floating, IsPermanent = true, State = "Valid" });
					// The command opens the options dialog; its View button, pressed in the next
					// step, opens the licence dialog.
					CommandBarButton.FromID("ManageLicenses").Execute();
					return true;
				},
				() => { ((Button)Find("buttonView", "OptionsDialog")).PerformClick(); return true; },
				() => OpenForm("LicenseDialog") != null && Rows().Length > 0 && Record("rows", Rows()) && Record("removeEnabled", Find("buttonRemoveExpired", "LicenseDialog").Enabled),
				() => { ((Button)Find("buttonRemoveExpired", "LicenseDialog")).PerformClick(); return true; },
				() => Answer(DialogResult.Yes),
				() => Rows().Length == 1 && Record("rowsAfterRemoval", Rows()),
				() => { OpenForm("LicenseDialog").Close(); return true; },
				() => { OpenForm("OptionsDialog").Close(); return true; });
		}

		[Fact]
		public void TheLicenceListShowsAFeatureARowAndRemovesTheExpiredLicences()
		{
			var run = ProgramRun.Run(ProgramRun.NewDataDirectory(), typeof(LicensingTests), nameof(StoreLicenceStatus), nameof(ListLicences));

			// The expected rows are built from the program's resource strings, and the date is
			// formatted with the current culture's short date pattern, so they match in the UI
			// language of the run.
			Assert.Equal(new[]
			{
				MainResource.Feature_Premium + "|" + MainResource.License_Trial + "|" + new DateTime(2020, 1, 31).ToShortDateString() + "|Expired|AAAAA",
				"Power Pac|" + MainResource.License_Floating + "|" + MainResource.Never + "|" + MainResource.License_Valid + "|BBBBB",
			}, run.GetData("rows"));
			Assert.True((bool)run.GetData("removeEnabled"));
			// Removing the expired licences after answering Yes leaves the floating licence alone
			// in the list.
			Assert.EndsWith("|BBBBB", Assert.Single((string[])run.GetData("rowsAfterRemoval")));
		}
	}
}
