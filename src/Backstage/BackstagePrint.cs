/*
 * Builds the print page of the backstage view, with a command list on the left and, on the right,
 * a preview of the current printable window above a page toolbar. The controls are created once,
 * on first activation. After that, an idle handler polls the print manager's current window and
 * rebuilds the preview whenever the window changes or _updatePreview is set. Windows that supply a
 * classic print document are rendered to page images through a preview controller and shown one
 * page at a time in a picture box. WPF-printable windows are shown in a hosted document viewer
 * instead. Both viewers share one layout, sized to the page's aspect ratio.
 */
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Diagnostics;
using DRAVEVIO.Robotics.RobotStudio.Documents;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using ValleTia.GUISupport;
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Threading;
using System.Windows.Forms;

namespace RobotStudio.Backstage
{
  class BackstagePrint : BackstageBase
  {
    public BackstagePrint()
    {
      this.Name = "Backstage_Print";
    }

    BackstageCommandList _commandListBox;
    CommandBarHeader _curPageHeaderCtl;
    PictureBox _previewBox;
    Panel _previewPanel;
    /// <summary>
    /// Marks the preview as stale. It is set on activation, on a window change and after the
    /// printer properties dialog, and cleared when UpdatePrintWindow rebuilds. It starts true so
    /// that the first qualifying idle pass renders.
    /// </summary>
    private bool _updatePreview = true;
    /// <summary>
    /// Index into _pages of the page on show; SetPage keeps it in range.
    /// </summary>
    int _curPage;
    /// <summary>
    /// Page images from the last classic print run, or null while nothing or a WPF document is
    /// shown.
    /// </summary>
    PreviewPageInfo[] _pages;
    /// <summary>
    /// Window last seen as PrintManager.CurrentPrintableWindow, compared by reference to detect a
    /// switch.
    /// </summary>
    object _curWindow;

    Control CreateToolbar()
    {
      var toolBar = new ToolBarControl();
      toolBar.Height = 24;
      toolBar.Dock = DockStyle.Bottom;
      var prevCmd = new CommandBarButton(null, "Previous Page") { Image = Images.Prev };
      // Enabled states are refreshed through UpdateCommandUI, so Previous is off on the first page
      // and Next is off on the last; SetPage also clamps.
      prevCmd.UpdateCommandUI += (s, e) =>
      {
        e.Enabled = _pages != null && _curPage > 0;
      };
      prevCmd.ExecuteCommand += (s, e) =>
      {
        SetPage(_curPage - 1);
      };
      var nextCmd = new CommandBarButton(null, "Next Page") { Image = Images.Next };
      nextCmd.UpdateCommandUI += (s, e) =>
      {
        e.Enabled = _pages != null && _curPage < _pages.Length - 1;
      };
      nextCmd.ExecuteCommand += (s, e) =>
      {
        SetPage(_curPage + 1);
      };
      // The caption shows page and total through the PrintPage format, starting at 1 of 1.
      _curPageHeaderCtl = new CommandBarHeader(string.Format(MainResource.PrintPage, 1, 1));
      toolBar.CommandBar.Controls.Add(prevCmd);
      toolBar.CommandBar.Controls.Add(_curPageHeaderCtl);
      toolBar.CommandBar.Controls.Add(nextCmd);
      return toolBar;
    }

    /// <summary>
    /// Clamps the requested index to the available pages, then shows that image, refits the box and
    /// updates the caption. For example, 5 with three pages gives index 2 and the caption 3 of 3.
    /// Does nothing while no pages exist.
    /// </summary>
    void SetPage(int page)
    {
      if (_pages == null)
      {
        return;
      }
      if (page < 0)
      {
        page = 0;
      }
      if (page >= _pages.Length)
      {
        page = _pages.Length - 1;
      }
      _curPage = page;
      _previewBox.Image = _pages[page].Image;
      UpdatePictureBoxSize();
      _curPageHeaderCtl.Caption = string.Format(MainResource.PrintPage, page + 1, _pages.Length);
    }

    void UpdatePictureBoxSize()
    {
      try
      {
        // scale is page height over width: taken from the current preview page if there is one,
        // otherwise from the default printer page, otherwise square.
        double scale = 1d;
        if (_pages != null)
        {
          var physSize = _pages[_curPage].PhysicalSize;
          scale = (double)physSize.Height / physSize.Width;
        }
        else if (PrintManager.PrinterSettings.IsValid)
        {
          var bounds = PrintManager.PrinterSettings.DefaultPageSettings.Bounds;
          scale = (double)bounds.Height / bounds.Width;
        }
        Rectangle rect = _previewPanel.ClientRectangle;
        rect.Inflate(-4, -4);
        double destScale = (double)rect.Height / rect.Width;
        // Fits the page inside the panel less a 4-pixel margin on each side, keeping the aspect
        // ratio. Example: a page of 850x1100 gives scale 1.294, and a 408x508 panel gives rect
        // 400x500 at (4,4) with destScale 1.25. That is not greater, so the height fills: the size
        // is 386x500, centred at x = 4 + (400 - 386) / 2 = 11.
        if (destScale > scale)
        {
          _previewBox.Size = new Size(rect.Width, (int)(rect.Width * scale));
          _previewBox.Location = new Point(rect.X, rect.Y + (rect.Height - _previewBox.Height) / 2);
        }
        else
        {
          _previewBox.Size = new Size((int)(rect.Height / scale), rect.Height);
          _previewBox.Location = new Point(rect.X + (rect.Width - _previewBox.Width) / 2, rect.Y);
        }
        // The WPF host takes the same bounds, so switching between the two viewers keeps the
        // layout.
        _wpfHost.Size = _previewBox.Size;
        _wpfHost.Location = _previewBox.Location;
      }
      catch (Exception ex)
      {
        ApplicationLogger.LogException(ex, false);
      }

      // After layout, a disabled visual-style setting is logged and switched back on; this check
      // runs on every resize and page change.
      if (!System.Windows.Forms.VisualStyles.VisualStyleInformation.IsEnabledByUser)
      {
        ApplicationLogger.LogError("Print - VisualStyleInformation.IsEnabledByUser=false");
        System.Windows.Forms.Application.EnableVisualStyles();
      }
      if (System.Windows.Forms.Application.VisualStyleState != System.Windows.Forms.VisualStyles.VisualStyleState.ClientAndNonClientAreasEnabled)
      {
        ApplicationLogger.LogError("Print - VisualStyleState!=ClientAndNonClientAreasEnabled");
        System.Windows.Forms.Application.VisualStyleState = System.Windows.Forms.VisualStyles.VisualStyleState.ClientAndNonClientAreasEnabled;
      }
    }

    bool _initialized;
    Control _wpfHost;

    protected override void OnBackstageTabActivated()
    {
      // One-time construction; later activations go straight to the refresh below.
      if (!_initialized)
      {
        _initialized = true;

        // These handlers sit on the shared PrinterProperties command, so attaching them only once
        // avoids duplicates. The command is off for WPF-printable windows and when the printer
        // settings are invalid.
        CommandBarButton.FromID("PrinterProperties").UpdateCommandUI += (s, e) =>
        {
          if (_curWindow is IWpfPrintableWindow)
          {
            e.Enabled = false;
            return;
          }
          e.Enabled = PrintManager.PrinterSettings.IsValid;
        };

        CommandBarButton.FromID("PrinterProperties").ExecuteCommand += (s, e) =>
        {
          // The page is disabled while the dialog is open. Afterwards the preview is marked stale,
          // so the next idle pass regenerates it with the new settings.
          this.Enabled = false;
          PrintManager.OpenPrinterPropertiesDialog();
          _updatePreview = true;
          this.Enabled = true;
        };

        this._commandListBox = new BackstageCommandList(CommandBarPopup.FromID("BackstagePrint").Controls, false);
        _commandListBox.CommandListStyle = BackstageCommandListStyle.Separator;
        _commandListBox.Dock = DockStyle.Fill;
        _commandListBox.Name = "Backstage_Print_CmdList";
        _leftPaneMaxWidth = 400;
        _leftPaneMinWidth = 250;
        _leftPane.Controls.Add(_commandListBox);

        _rightPaneMaxWidth = 1000;
        _previewPanel = new Panel();
        _previewPanel.Dock = DockStyle.Fill;
        _previewPanel.BackColor = Color.FromArgb(240, 240, 240);
        _rightPane.Controls.Add(_previewPanel);
        _previewBox = new PictureBox();
        _previewBox.BackColor = Color.White;
        // Zoom keeps the image's aspect ratio inside the box that UpdatePictureBoxSize has already
        // fitted to the page.
        _previewBox.SizeMode = PictureBoxSizeMode.Zoom;
        _previewBox.BorderStyle = BorderStyle.FixedSingle;
        _previewPanel.Controls.Add(_previewBox);

        _previewPanel.Resize += (s, e) =>
        {
          UpdatePictureBoxSize();
        };

        // The WPF document viewer exists only where WPF can be loaded; elsewhere an empty,
        // hidden control keeps its place.
        _wpfHost = Program.IsWpfAvailable ? CreateWpfHost() : new Control();
        _wpfHost.Visible = false;
        _previewPanel.Controls.Add(_wpfHost);

        var toolBar = CreateToolbar();
        _rightPane.Controls.Add(toolBar);

        UpdatePictureBoxSize();

        // Idle polling is how window switches and stale previews are noticed while the tab is
        // shown.
        UIEnvironment.Idle += UIEnvironment_Idle;
      }
      // Every activation forces a rebuild, even when the window has not changed.
      _updatePreview = true;
      UpdatePrintWindow();
    }

    /// <summary>
    /// Shows a WPF window's document in the viewer; such a window exists only where WPF loads.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    bool ShowWpfDocument(IWpfPrintableWindow wpfWindow)
    {
          bool printed = false;
          // The host is the ElementHost built by CreateWpfHost, and its child is the document
          // viewer. Returns false when the window yields no document, and the caller then falls
          // back to the blank picture box.
          var docViewer = (System.Windows.Controls.DocumentViewer)((System.Windows.Forms.Integration.ElementHost)_wpfHost).Child;
          var doc = wpfWindow.GetPrintDocument(793.76, 1122.56);
          if (doc != null)
          {
            printed = true;
            docViewer.Document = doc;
          }
          return printed;
    }

    /// <summary>
    /// NoInlining keeps the WPF types named here from being resolved while a caller is compiled, so
    /// callers still run where WPF cannot load.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    Control CreateWpfHost()
    {
        var wpfHost = new System.Windows.Forms.Integration.ElementHost();
        var docViewer = new System.Windows.Controls.DocumentViewer();
        wpfHost.Child = docViewer;

        // ApplyTemplate builds the viewer's visual parts so that FindName can find the
        // find-toolbar host, which is then collapsed.
        docViewer.ApplyTemplate();
        if (docViewer.Template != null)
        {
          var findToolBarHost = docViewer.Template.FindName("PART_FindToolBarHost", docViewer) as System.Windows.Controls.ContentControl;
          if (findToolBarHost != null)
          {
            findToolBarHost.Visibility = System.Windows.Visibility.Collapsed;
          }
        }
        return wpfHost;
    }

    private void UIEnvironment_Idle(object sender, EventArgs e)
    {
      UpdatePrintWindow();
    }

    void UpdatePrintWindow()
    {
      if (!ReferenceEquals(_curWindow, PrintManager.CurrentPrintableWindow))
      {
        _curWindow = PrintManager.CurrentPrintableWindow;
        _updatePreview = true;
      }
      // Regenerates only when the preview is stale, this tab is the active backstage page, a
      // parent is attached and the printer settings are valid. Otherwise the flag stays set and a
      // later idle pass tries again.
      if (_activeBackstageControl == this && _updatePreview && Parent != null && PrintManager.PrinterSettings.IsValid)
      {
        // Cleared first; only activation, a window change or the printer dialog sets it again.
        _updatePreview = false;
        var oldPages = _pages;
        var wpfWindow = _curWindow as IWpfPrintableWindow;
        var printableWindow = _curWindow as IPrintableWindow;
        bool printed = false;
        if (wpfWindow != null)
        {
          _previewBox.Visible = false;
          _wpfHost.Visible = true;
          printed = ShowWpfDocument(wpfWindow);
        }
        else if (printableWindow != null)
        {
          var document = printableWindow.GetPrintDocument();
          if (document != null)
          {
            printed = true;
            _previewBox.Visible = true;
            _wpfHost.Visible = false;
            // The document's own controller is swapped for a preview controller, so printing
            // renders pages into images rather than to a printer. It is then restored so that
            // later real printing uses it again.
            var saveController = document.PrintController;
            var preController = new PreviewPrintController();
            document.PrintController = preController;
            PrintManager.Print(document, false);
            _pages = preController.GetPreviewPageInfo();
            document.PrintController = saveController;
            SetPage(0);
          }
        }
        // Neither kind of window gave a document, so a blank picture box captioned 1 of 1 is
        // shown, sized from the printer page because _pages is now null.
        if (!printed)
        {
          _previewBox.Visible = true;
          _wpfHost.Visible = false;
          _pages = null;
          _previewBox.Image = null;
          _curPageHeaderCtl.Caption = string.Format(MainResource.PrintPage, 1, 1);
          UpdatePictureBoxSize();
        }
        // The images of a replaced preview are no longer shown.
        if (oldPages != null && oldPages != _pages) foreach (var page in oldPages) page.Image.Dispose();
      }
    }
  }
}
