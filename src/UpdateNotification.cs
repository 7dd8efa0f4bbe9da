/*
 * Checks a web service for a newer release and, if one exists, logs a clickable message and shows
 * a task dialog with download, remind and hide choices. It runs only at the Advanced feature level
 * with a service URL and connectivity, and every failure is swallowed. The current version comes
 * from the executing assembly or from the "FakeUpgradeVersion" setting. The dialog is skipped once
 * the user has downloaded or hidden that display version.
 */
using DRAVEVIO.Robotics.RobotStudio;
using ValleTia.GUISupport;
using Microsoft.WindowsAPICodePack.Dialogs;

using System;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Xml.Linq;

using DRAVEVIO.Robotics.RobotStudio.Environment;

using RobotStudio.API.Internal;

namespace RobotStudio
{
	internal static class UpdateNotification
	{
		public static async void CheckForUpdates()
		{
			if (AppConfiguration.FeatureLevel != ValleTia.GUISupport.FeatureLevel.Advanced)
				return;

			try
			{
				string baseUrl = WebHelper.Url.Services;

				if (!string.IsNullOrEmpty(baseUrl) && WebHelper.HasInternetConnectivity)
				{
					XDocument infoDoc = await WebHelper.DownloadXmlDocument($"{baseUrl}/Product/Info/RobotStudio");
					XElement productEl = infoDoc.Root.Element("Product");

					if (productEl != null)
					{
						// A missing element or an unparsable version throws, and the outer catch
						// silently ends the check.
						var latestVer = System.Version.Parse(productEl.Element("Version").Value);
						var currVer = Assembly.GetExecutingAssembly().GetName().Version;
						var faked = ConfigurationManager.AppSettings["FakeUpgradeVersion"];
						// For example, "1.0" makes any published version above 1.0 count as newer,
						// while an unparsable value ends the check.
						if (!string.IsNullOrEmpty(faked) && !System.Version.TryParse(faked, out currVer))
							return;

						if (latestVer > currVer)
						{
							string dlUrl = productEl.Element("DownloadUrl").Value;
							string displayVer = productEl.Element("DisplayVersion").Value;

							// Only absolute http or https URLs go on to Process.Start.
							if (!IsWebUrl(dlUrl))
								return;

							var msg = new LogMessage(string.Format(MainResource.NewerVersionAvailable, displayVer));

							// The handler reacts only to this specific message, opening the
							// download when that message is activated.
							Logger.MessageActivated += (s, e) =>
							{
								try
								{
									if (e.Message == msg)
									{
										Process.Start(dlUrl);
									}
								}
								catch
								{
								}
							};

							Logger.AddMessage(msg);

							ShowUpdateDialog(false, displayVer, dlUrl);
						}
					}
				}
			}
			catch
			{
				// ignore.
			}
		}

		private static bool IsWebUrl(string url)
		{
			Uri uri;
			return Uri.TryCreate(url, UriKind.Absolute, out uri)
				&& (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
		}

		private static void ShowUpdateDialog(bool forceDisplay, string displayVer, string dlUrl)
		{
			if (!forceDisplay)
			{
				// If the stored version equals the offered one, the dialog is not shown.
				string currentVer = Options.GetValue("RobotStudio", "UpdateDialogAppVersion") as string;

				if (currentVer == displayVer)
					return;
			}

			var dlg = new TaskDialog();
			dlg.Cancelable = true;
			dlg.Text = string.Format(MainResource.UpdateNotificationDialogHeader, displayVer);
			dlg.InstructionText = MainResource.UpdateNotificationDialogDesc;
			dlg.Caption = MainResource.UpdateNotificationDialogCaption;

			var cmdDownload = new TaskDialogCommandLink("cmdDownload", MainResource.UpdateNotificationDownload);
			cmdDownload.Instruction = MainResource.UpdateNotificationDownloadDesc;
			dlg.Controls.Add(cmdDownload);
			cmdDownload.Click += (s, e) =>
			{
				try
				{
					Process.Start(dlUrl);
					// If Process.Start throws, the version is not stored and the dialog stays
					// open.
					Options.SetValue("RobotStudio", "UpdateDialogAppVersion", displayVer);
					dlg.Close();
				}
				catch
				{
				}
			};

			var cmdRemind = new TaskDialogCommandLink("cmdRemind", MainResource.UpdateNotificationRemindLater);
			cmdRemind.Instruction = MainResource.UpdateNotificationRemindLaterDesc;
			dlg.Controls.Add(cmdRemind);
			cmdRemind.Click += (s, e) =>
			{
				// Nothing is stored here, so the dialog appears again on the next check.
				dlg.Close();
			};

			var cmdHide = new TaskDialogCommandLink("cmdHide", MainResource.UpdateNotificationDoNotShowAgain);
			cmdHide.Instruction = MainResource.UpdateNotificationDoNotShowAgainDesc;
			dlg.Controls.Add(cmdHide);
			cmdHide.Click += (s, e) =>
			{
				Options.SetValue("RobotStudio", "UpdateDialogAppVersion", displayVer);
				dlg.Close();
			};

			dlg.ExpansionMode = TaskDialogExpandedDetailsLocation.ExpandFooter;
			dlg.DetailsExpanded = false;
			dlg.HyperlinksEnabled = true;
			// The URL is shown as a link in the collapsed footer, and clicking it opens the
			// download.
			dlg.DetailsExpandedText = $"{MainResource.UpdateNotificationDownloadLoc}\n<a href=\"{dlUrl}\">{dlUrl}</a>";
			dlg.HyperlinkClick += (s, e) =>
			{
				Process.Start(dlUrl);
			};

			dlg.StandardButtons = TaskDialogStandardButtons.Cancel;
			dlg.OwnerWindowHandle = UIEnvironment.MainWindow.Handle;

			dlg.Show();
			// The dialog is disposed right after Show.
			dlg.Dispose();
		}
	}
}
