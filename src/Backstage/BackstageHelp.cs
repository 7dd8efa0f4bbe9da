/*
 * Builds the Help tab of the backstage view on its first activation. The left pane holds a command
 * list taken from the help popup. The right pane holds an about box and a news box, and the help
 * gallery gets entries for installed package documents. News loads on a background thread, from a
 * cache file under four hours old or otherwise from the web feed. It is rendered on the UI thread
 * through Invoke, or later in OnHandleCreated if no handle existed yet. Package document entries
 * are tracked in a list so they can be removed and rebuilt whenever the extension manager raises
 * Updated.
 */
using System;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Xml;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using ValleTia.GUISupport;
using ValleTia.StudioAppFramework;
using ValleTia.Support;
using RobotStudio.API.Internal;
using static RobotStudio.API.Internal.WebHelper;
using System.Xml.Serialization;
using System.Threading;
using RobotStudio.ExtensionManagement;
using RobotStudio.API.Internal.ExtensionManagement;
using System.Linq;
using System.Reflection;
using System.Globalization;

namespace RobotStudio.Backstage
{
	internal class BackstageHelp : BackstageBase
	{
		public BackstageHelp()
		{
			this.Name = "Backstage_Help";
			this.AutoScroll = false;
		}

		/// <summary>
		/// Content is built only on the first activation; the _initialized flag keeps later
		/// activations from adding the commands, panes and Updated handler a second time.
		/// </summary>
		protected override void OnBackstageTabActivated()
		{
			if (!_initialized)
			{
				_initialized = true;
				CreateContent();
			}
			base.OnBackstageTabActivated();
		}

		#region Content

		/// <summary>
		/// Headers and buttons added to the help gallery for package documents, kept so
		/// CreatePackagesContent can remove them from the gallery and from
		/// UIEnvironment.CommandBarControls before rebuilding.
		/// </summary>
		List<CommandBarControl> _packageDocuments = new List<CommandBarControl>();

		void CreateContent()
		{
			// Pane widths and the minimum left width are scaled to the current DPI before any
			// child control is added.
			_leftPaneMaxWidth = DpiSupport.Adjust(450);
			_rightPaneMaxWidth = DpiSupport.Adjust(500);
			_leftPaneMinWidth = DpiSupport.Adjust(250);
			_newsTitleFont = new Font(this.Font.FontFamily, 10, FontStyle.Bold);

			CommandBarPopup helpPopup = CommandBarPopup.FromID("BackstageHelp");
			CommandBarGalleryPopup helpGallery = CommandBarGalleryPopup.FromID("BackstageHelpGallery");

			// The online feature level drops the API help and license management commands;
			// otherwise the API help command stays only when its help file exists on disk.
			if (AppConfiguration.FeatureLevel == FeatureLevel.Online)
			{
				// Online feature level, remove controls
				helpPopup.Controls.Remove("HelpAPIHelp");
				helpPopup.Controls.Remove("ManageLicenses");
			}
			else
			{
				// Remove APIHelp link if file doesn't exist
				if (!System.IO.File.Exists(HelpServices.ApiHelpLocation))
				{
					helpPopup.Controls.Remove("HelpAPIHelp");
				}
			}

			// Use help images for the help commands
			foreach (CommandBarControl control in helpPopup.Controls.Cast<CommandBarControl>().Concat(helpGallery.GalleryControls.Cast<CommandBarControl>()).Where(c => c.Id != null && c.Id.StartsWith("Help")))
			{
				// Every control whose Id starts with Help, from both the popup and the gallery,
				// gets a large image: HelpHelp gets Images.Help and all others Images.Help32.
				control.LargeImage = control.Id == "HelpHelp" ? Images.Help : Images.Help32;
			}

			// If Developer build, instantiate Help IDs export button
			if (ApiConfiguration.BuildTag == "Developer")
			{
				// Developer builds get two extra commands that write the help IDs and the command
				// list to files in the user directory.
				CommandBarButton exportIds = new CommandBarButton("ExportHelpIDs", "[Dev] Export Help IDs");
				helpPopup.Controls.Add(exportIds);
				exportIds.DefaultEnabled = true;
				exportIds.ExecuteCommand +=
					delegate(object s, ExecuteCommandEventArgs e)
					{
						string idsFile = System.IO.Path.Combine(AppConfiguration.UserRobotStudioDirectory, "RobotStudioHelpIDs.txt");
						CommandHandlers.ExportHelpIDs(idsFile);
					};

				// If Developer build, instantiate Export Commands button
				CommandBarButton exportCommands = new CommandBarButton("DebugExportCommands", "[Dev] Export Commands");
				helpPopup.Controls.Add(exportCommands);
				exportCommands.DefaultEnabled = true;
				exportCommands.ExecuteCommand +=
					delegate(object s, ExecuteCommandEventArgs e)
					{
						// Export to user folder
						string commandsFile = System.IO.Path.Combine(AppConfiguration.UserRobotStudioDirectory, "RobotStudioCommands.xml");
						CommandHandlers.ExportCommands(commandsFile);
						DRAVEVIO.Robotics.RobotStudio.Logger.AddMessage("[Dev] Exported " + commandsFile);
					};

			}

			// The command list is built from the popup's controls, so the removals and developer
			// additions above are done before it.
			_cmdList = new BackstageCommandList(helpPopup.Controls, true);
			_cmdList.CommandListStyle = BackstageCommandListStyle.Separator;
			_cmdList.Dock = DockStyle.Fill;
			_cmdList.Name = "Backstage_Help_CmdList";
			_leftPane.Controls.Add(_cmdList);

			{
				// The right pane stacks logo, about header, about box, news header and news box as
				// rows of a table layout that grows by adding rows.
				TableLayoutPanel about = new TableLayoutPanel
				{
					Dock = DockStyle.Fill,
					GrowStyle = TableLayoutPanelGrowStyle.AddRows
				};
				_rightPane.Controls.Add(about);

				about.Controls.Add(new PictureBox { Image = Images.RobotStudioLogo, SizeMode = PictureBoxSizeMode.StretchImage, Size = DpiSupport.Adjust(Images.RobotStudioLogo.Size) });

				about.Controls.Add(new BackstageHeader(MainResource.AboutRS) { Dock = DockStyle.Fill });
				about.Controls.Add(CreateAboutBox());
				about.Controls.Add(new BackstageHeader(MainResource.RobotStudioNews) { Dock = DockStyle.Fill });
				about.Controls.Add(CreateNewsBox());

				// Package entries are refreshed on every extension update through this handler;
				// CreatePackagesContent is also called once below for the current state.
				ExtensionManager.Instance.Updated += Instance_Updated;
			}

			CreatePackagesContent();
		}

		/// <summary>
		/// First removes the previous package entries from the gallery and the global control
		/// registry. Then, for each latest-version package with documents, it adds a header
		/// followed by one button per Manual or ReleaseNotes document.
		/// </summary>
		void CreatePackagesContent()
		{
			CommandBarGalleryPopup helpGallery = CommandBarGalleryPopup.FromID("BackstageHelpGallery");

			// Remove old page documents
			foreach (CommandBarControl oldControl in _packageDocuments)
			{
				helpGallery.GalleryControls.Remove(oldControl);
				UIEnvironment.CommandBarControls.Remove(oldControl);
			}
			_packageDocuments.Clear();

			// Create a dynamic menu header and corresponding buttons for the installed page packages
			foreach (var package in ExtensionManager.Instance.PackagesLatestVersion)
			{
				// A header is added whenever the package has any documents, so a package whose
				// documents are all of other types gets a header with no buttons.
				if (package.Documents.Count > 0)
				{
					CommandBarHeader packageHeader = new CommandBarHeader(package.Title);
					helpGallery.GalleryControls.Add(packageHeader);
					_packageDocuments.Add(packageHeader);

					int pageId = 0;
					foreach (var document in package.Documents.Where(d => d.DocumentType == "Manual" || d.DocumentType == "ReleaseNotes"))
					{
						// Button IDs join package ID, version and a per-package counter, so
						// package P version 1.0 yields P1.0_0, P1.0_1 and so on; the counter
						// restarts at zero for each package.
						string buttonId = package.PackageId + package.Version + "_" + pageId++;
						CommandBarButton packageButton = new CommandBarButton(buttonId, document.Title);
						// The document path is stored in Tag; the click handler finds the button
						// again by the event's Id and passes its Tag to ShowHelpFile.
						packageButton.Tag = document.Path;
						packageButton.HelpText = document.Description;
						helpGallery.GalleryControls.Add(packageButton);
						_packageDocuments.Add(packageButton);

						packageButton.Image = Images.Help32;
						packageButton.DefaultEnabled = true;
						packageButton.ExecuteCommand +=
							delegate(object s, ExecuteCommandEventArgs e)
							{
								CommandBarControl sender = CommandBarButton.FromID(e.Id);
								HelpServices.ShowHelpFile(sender.Tag as string);
							};
					}
				}
			}
		}

		void Instance_Updated(object sender, EventArgs e)
		{
			CreatePackagesContent();
		}

		#region AboutBox

		/// <summary>
		/// Builds a read-only rich text box with version, license, expiry, machine ID, an
		/// acknowledgements link and installed power pacs, then fixes its height from the measured
		/// text.
		/// </summary>
		Control CreateAboutBox()
		{
			RichTextBoxEx aboutBox = new RichTextBoxEx
			{
				Dock = DockStyle.Fill, //First fill it so it takes up the space we want
				BorderStyle = BorderStyle.None,
				Font = new Font(ThemeManager.Font.FontFamily, 10),
				ScrollBars = RichTextBoxScrollBars.None,
				ReadOnly = true,
				BackColor = Color.White
			};
			// expiresOn stays empty unless Premium license information is found, and the Expires
			// line is written only when it is non-empty.
			string expiresOn = string.Empty;
			string license = string.Empty;

			switch (AppConfiguration.FeatureLevel)
			{
				case FeatureLevel.Online:
					license = MainResource.License_Online;
					break;
				case FeatureLevel.Basic:
					license = MainResource.License_Free;
					break;
				case FeatureLevel.Premium:
					// Premium starts as the full license text; found license information can
					// replace it with the trial text, then append network and vendor details, with
					// underscores in the vendor text turned into spaces.
					license = MainResource.License_Full;
					// check if its an advanced license
					LicenseInformation advancedInfo;
					if (LicenseValidator.GetLicenseInformation("Premium", out advancedInfo))
					{
						if (advancedInfo.IsTrial)
						{
							license = MainResource.License_Trial;
						}
						if (advancedInfo.Type == LicenseType.Network)
						{
							license += ", " + MainResource.NetworkLicense;
						}
						if (!String.IsNullOrEmpty(advancedInfo.VendorInfo))
						{
							license += " " + "(" + advancedInfo.VendorInfo.Replace('_', ' ') + ")";
						}
						if (advancedInfo.IsPermanent)
						{
							expiresOn = MainResource.Never;
						}
						else
						{
							expiresOn = advancedInfo.ExpirationDate.ToShortDateString();
						}
					}
					break;
			}

			// Internal use appends its marker to whatever license text was chosen, including the
			// empty text when no feature level case matched.
			if (AppConfiguration.InternalUse)
			{
				license += ", " + MainResource.Licence_Internal;
			}

			// Each suffix is empty when it does not apply, so a production 32-bit process with no
			// service pack shows only the friendly version on the first line.
			string servicePack = String.IsNullOrEmpty(AppConfiguration.ServicePack) ?
				""
				: " " + AppConfiguration.ServicePack;
			string arch = Environment.Is64BitProcess ? String.Format(" ({0})", MainResource.Native64bit) : "";
			string buildTag = (ApiConfiguration.BuildTag != "Production") ?
				String.Format(" - {0} build", ApiConfiguration.BuildTag)
				: "";

			aboutBox.AppendText("RobotStudio " + AppConfiguration.FriendlyVersion + servicePack + arch + Environment.NewLine);
			aboutBox.AppendText(MainResource.Version + " " + AppConfiguration.FullVersion + buildTag + Environment.NewLine);
			aboutBox.AppendText(MainResource.Copyright + Environment.NewLine);
			aboutBox.AppendText(MainResource.License + " " + license + Environment.NewLine);
			if (!String.IsNullOrEmpty(expiresOn))
				aboutBox.AppendText(MainResource.Expires + " " + expiresOn + Environment.NewLine);
			aboutBox.AppendText(MainResource.MachineId + " " + UsageLogger.MachineId);
			aboutBox.AppendText("\n");

			aboutBox.InsertLink(MainResource.Acknowledgements);
			// The handler compares the clicked link text with the acknowledgements label, so only
			// that link opens the dialog.
			aboutBox.LinkClicked += delegate(object s, LinkClickedEventArgs e)
			{
				if (e.LinkText == MainResource.Acknowledgements)
				{
					ShowAcknowledgements();
				}
			};

			// Show installed power pacs
			var pacList = AddinManager.GetPowerPacs();
			if (pacList.Length > 0)
			{
				aboutBox.AppendText(Environment.NewLine + Environment.NewLine + MainResource.InstalledPowerPacs);
				foreach (Addin pac in pacList)
				{
					aboutBox.AppendText(Environment.NewLine + pac.DisplayName);
				}
			}

			// The box fills its cell, so its height is set from the text measured in its own font
			// plus half a font height as a bottom margin; text measuring 120 px with a 16 px font
			// gives 128.
			using (Graphics g = aboutBox.CreateGraphics())
			{
				SizeF size = g.MeasureString(aboutBox.Text, aboutBox.Font);
				aboutBox.Height = (int)size.Height + aboutBox.Font.Height / 2;
			}

			return aboutBox;
		}

		/// <summary>
		/// Shows the acknowledgements in a modal 800 by 800 WPF tool window centered on its owner
		/// and returns only when it is closed.
		/// </summary>
		private void ShowAcknowledgements()
		{
			System.Windows.Window window = new System.Windows.Window();
			window.Content = new Acknowledgements();
			window.WindowStyle = System.Windows.WindowStyle.ToolWindow;
			window.Width = 800;
			window.Height = 800;
			window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
			window.ShowInTaskbar = false;
			window.ShowActivated = true;
			window.Title = MainResource.Acknowledgements;
			WpfUtils.SetOwner(window, null);
			window.ShowDialog();
		}

		#endregion

		#region NewsBox

		/// <summary>
		/// Wraps the news box in a padded panel with a DPI-scaled maximum size and starts the
		/// loading thread; the panel is returned at once and filled once loading completes.
		/// </summary>
		Control CreateNewsBox()
		{
			Panel panel = new Panel
			{
				Dock = DockStyle.Fill,
				MaximumSize = new Size(DpiSupport.Adjust(500), DpiSupport.Adjust(450)),
				Padding = new Padding(10, 10, 10, 10),
			};
			panel.Paint += new PaintEventHandler(panel_Paint);

			_newsBox = new RichTextBoxEx();

			_newsBox.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(_newsBox_LinkClicked);

			_newsBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			_newsBox.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
			_newsBox.ReadOnly = true;
			_newsBox.Multiline = true;
			_newsBox.Font = Font;
			_newsBox.BackColor = Color.White;
			_newsBox.ForeColor = Color.FromArgb(80, 80, 80);
			_newsBox.Dock = DockStyle.Fill;
			_newsBox.BackColor = Color.FromArgb(245, 245, 245);
			panel.Controls.Add(_newsBox);

			// Start loading news
			Thread thread = new Thread(NewsThreadMain);
			thread.Name = "BackstageNewsThread";
			// As a background thread it does not keep the process alive if the feed request is
			// still running at exit.
			thread.IsBackground = true;
			thread.Start();

			return panel;
		}

		/// <summary>
		/// The URL is taken from the link text after the first '#' and opened only when it starts
		/// with http; any exception, such as link text without '#', is swallowed so the click does
		/// nothing.
		/// </summary>
		void _newsBox_LinkClicked(object sender, System.Windows.Forms.LinkClickedEventArgs e)
		{
			try
			{
				string url = e.LinkText.Split('#')[1];
				if (url.StartsWith("http"))
				{
					System.Diagnostics.Process.Start(url);
				}
			}
			catch { }
		}

		/// <summary>
		/// Fills the panel's path in the news background color and outlines it in light gray; the
		/// rectangle is shrunk by one pixel in width and height so the right and bottom outline
		/// stay inside the client area.
		/// </summary>
		void panel_Paint(object sender, PaintEventArgs e)
		{
			System.Drawing.Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			Rectangle rect = ((Panel)sender).ClientRectangle;
			rect.Width--;
			rect.Height--;
			using GraphicsPath path = Draw.GetRectPath(rect);
			using (Brush brush = new SolidBrush(Color.FromArgb(245, 245, 245)))
				g.FillPath(brush, path);
			g.DrawPath(Pens.LightGray, path);
		}

		/// <summary>
		/// Written by the news thread and read on the UI thread; the load state becomes Loaded only
		/// after the document is fully parsed.
		/// </summary>
		XmlDocument m_xmlNewsDoc;
		NewsLoadState m_newsLoadState;
		RichTextBoxEx _newsBox;
		Font _newsTitleFont;

		/// <summary>
		/// Runs on the background thread and returns without changing the load state when no feed
		/// URL is set or there is no connectivity; any exception sets the state to Error.
		/// </summary>
		void NewsThreadMain()
		{
			try
			{
				m_xmlNewsDoc = new XmlDocument();
				// A null XmlResolver keeps the parser from fetching external resources such as
				// DTDs referenced by the file or feed.
				m_xmlNewsDoc.XmlResolver = null;

				// First, try to load cached news
				string cachedNewsFile = System.IO.Path.Combine(AppConfiguration.CommonAppDataDirectory, "News.xml");
				// A cache written 3.5 hours ago is reused; one written 5 hours ago, or a missing
				// file, triggers a download that then rewrites the cache.
				if (System.IO.File.Exists(cachedNewsFile) &&
					DateTime.Now.Subtract(System.IO.File.GetLastWriteTime(cachedNewsFile)).TotalHours < 4)
				{
					// Load cached news
					m_xmlNewsDoc.Load(cachedNewsFile);
				}
				else
				{
					// Load news from the Web
					string feedSource = WebHelper.Url.Rss;
					if (String.IsNullOrEmpty(feedSource))
					{
						// wrong or empty url
						return;
					}

					// check if there is connectivity
					if (!WebHelper.HasInternetConnectivity)
					{
						return;
					}

					System.Net.WebRequest request = System.Net.WebRequest.Create(feedSource);
					using System.Net.WebResponse response = request.GetResponse();
					System.IO.Stream stream = response.GetResponseStream();
					using System.IO.StreamReader reader = new System.IO.StreamReader(stream);

					string rssContent = reader.ReadToEnd();
					response.Close();
					reader.Close();
					// A fresh document replaces the one created above before the downloaded text
					// is parsed.
					m_xmlNewsDoc = new XmlDocument();
					m_xmlNewsDoc.XmlResolver = null;
					m_xmlNewsDoc.LoadXml(rssContent);

					// Cache news
					m_xmlNewsDoc.Save(cachedNewsFile);
					FileServices.AllowAllUserAccess(cachedNewsFile);
				}

				m_newsLoadState = NewsLoadState.Loaded;
				// Without a handle Invoke cannot marshal to the UI thread; because the state is
				// already Loaded, OnHandleCreated fills the box later instead.
				if (IsHandleCreated)
				{
					Invoke(new MethodInvoker(NewsLoaded));
				}
			}
			catch
			{
				m_newsLoadState = NewsLoadState.Error;
			}

		}

		/// <summary>
		/// Handles news that finished loading before the handle existed; the empty-text check keeps
		/// the items from being appended twice.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);

			if (m_newsLoadState == NewsLoadState.Loaded && String.IsNullOrEmpty(_newsBox.Text))
			{
				FillNewsBox();
			}
		}

		/// <summary>
		/// Runs on the UI thread through Invoke: repaints this control and its parent, clears the
		/// news box and appends every item again.
		/// </summary>
		void NewsLoaded()
		{
			Invalidate();
			if (Parent != null)
			{
				Parent.Invalidate();
			}
			_newsBox.Text = "";
			FillNewsBox();
		}

		/// <summary>
		/// Appends each item element as a bold title, an optional italic date, a description cut to
		/// 300 characters and an optional read-more link. Each child is looked up without a
		/// namespace first, then in the RSS 1.0 namespace, so both item layouts are read.
		/// </summary>
		void FillNewsBox()
		{
			XmlNodeList nodeList = m_xmlNewsDoc.DocumentElement.GetElementsByTagName("item");

			// Add namespace manager for interpreting extra rss tags
			var nsManager = new XmlNamespaceManager(m_xmlNewsDoc.NameTable);
			nsManager.AddNamespace("rss", "http://purl.org/rss/1.0/");

			// Iterate over all items
			foreach (XmlNode xNode in nodeList)
			{
				XmlNode xTitle = xNode.SelectSingleNode("title");
				if (xTitle == null) xTitle = xNode.SelectSingleNode("rss:title", nsManager);
				XmlNode xDesc = xNode.SelectSingleNode("description");
				if (xDesc == null) xDesc = xNode.SelectSingleNode("rss:description", nsManager);
				XmlNode xPubDate = xNode.SelectSingleNode("pubDate");
				if (xPubDate == null) xPubDate = xNode.SelectSingleNode("rss:pubDate", nsManager);
				XmlNode xLink = xNode.SelectSingleNode("link");
				if (xLink == null) xLink = xNode.SelectSingleNode("rss:link", nsManager);

				string title = xTitle != null ? xTitle.InnerText : "Unknown title";
				string description = xDesc != null ? xDesc.InnerText : "";
				string pubDate = xPubDate != null ? xPubDate.InnerText : "";
				string link = xLink != null ? xLink.InnerText : null;

				// Strip out html and spaces
				description = StripHtmlTags(description);

				// Reparse title to remove html
				title = System.Net.WebUtility.HtmlDecode(title);

				// A 450-character description keeps its first 300 characters followed by '...'.
				if (description.Length > 300)
				{
					description = description.Substring(0, 300) + "...";
				}

				// Bold title
				_newsBox.SelectionFont = new Font(Font, FontStyle.Bold);
				_newsBox.AppendText(title);
				if (!String.IsNullOrEmpty(pubDate))
				{
					DateTime dateTime;
					// Dates that parse under the invariant culture are reformatted with its long
					// date pattern; any other date text is shown unchanged.
					if (DateTime.TryParse(pubDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
					{
						pubDate = dateTime.ToString(CultureInfo.InvariantCulture.DateTimeFormat.LongDatePattern, CultureInfo.InvariantCulture);
					}
					_newsBox.SelectionFont = new Font(Font, FontStyle.Italic);
					_newsBox.AppendText("\r\n" + pubDate);
				}

				// The font is reset to regular so the description and link do not keep the italic
				// date style.
				_newsBox.SelectionFont = Font;
				if (!String.IsNullOrEmpty(description))
				{
					_newsBox.AppendText("\r\n" + description);
				}

				if (link != null)
				{
					_newsBox.AppendText("\r\n");
					_newsBox.InsertLink(MainResource.NewsReadMore, link);
				}
				_newsBox.AppendText(" \r\n\r\n"); // Extra whitespace at the end helps make it space between items
			}
		}

		/// <summary>
		/// Removes every tag with a non-greedy match across lines, trims, turns CRLF into LF and
		/// collapses blank-line runs to one newline; &lt;p&gt;A&lt;/p&gt;, two line breaks,
		/// &lt;p&gt;B&lt;/p&gt; becomes A, one newline, B.
		/// </summary>
		private string StripHtmlTags(string text)
		{
			string stripText = System.Text.RegularExpressions.Regex.Replace(text, "<.*?>", String.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline).Trim();
			stripText = stripText.Replace("\r\n", "\n");
			stripText = System.Text.RegularExpressions.Regex.Replace(stripText, @"\n\s*\n", "\n", RegexOptions.Singleline);
			return stripText;
		}

		#endregion

		#endregion

		#region Fields

		BackstageCommandList _cmdList;
		bool _initialized;

		#endregion
	}
}
