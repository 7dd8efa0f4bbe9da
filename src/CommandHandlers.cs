using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Controllers;
using DRAVEVIO.Robotics.RobotStudio.Diagnostics;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.UI.Controls;
using ValleTia.FileCommands;
using ValleTia.GUISupport;
using ValleTia.OnlineManagement;
using RobotStudio.Administration.Forms;
using RobotStudio.API.Internal;
using RobotStudio.Services.Graphics;
using RobotStudio.UI.Controller.Commands;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Text;
using System.Xml.Linq;
using ValleTia.EnvironmentAPI;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Diagnostics.CodeAnalysis;
using System.Configuration;

namespace RobotStudio
{
  /// <summary>
  /// This class is responsible for all registered CommandHandlers
  /// </summary>
  internal static class CommandHandlers
  {
    static bool _askRestart = true;
        
    #region Interop
    [DllImport("user32.dll")]
    private static extern IntPtr GetFocus();

    [DllImport("user32.dll")]
    private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll")]
    static extern int GetClassName(IntPtr hWnd, [Out] StringBuilder lpClassName, int nMaxCount);

    static StringBuilder m_getClassNameStringBuilder = new StringBuilder(256);

    /// <summary>
    /// True where user32 can be called; under Mono it can't, and the focus is then read from the
    /// active form instead.
    /// </summary>
    static readonly Lazy<bool> _isUser32Available = new Lazy<bool>(() =>
    {
      try
      {
        GetFocus();
        return true;
      }
      catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
      {
        return false;
      }
    });

    /// <summary>
    /// The WinForms control with keyboard focus and the native handle of the focus. Without user32
    /// the control is the innermost active control of the active form (the main window while no
    /// form is active), and the handle is zero.
    /// </summary>
    static Control GetFocusedControl(out IntPtr ptr)
    {
      ptr = IntPtr.Zero;
      if (_isUser32Available.Value)
      {
        ptr = GetFocus();
        return Control.FromHandle(ptr);
      }
      Control control = Form.ActiveForm ?? UIEnvironment.MainWindow;
      while (control is ContainerControl && ((ContainerControl)control).ActiveControl != null)
        control = ((ContainerControl)control).ActiveControl;
      return control;
    }
    #endregion Interop

    #region Command & Undo Handler Registration
    /// <summary>
    /// Method that register all command handlers
    /// </summary>
    public static void RegisterCommandHandlers()
    {
      // Viewer installations never get the unpack command; the capture command is registered only
      // at the Developer feature level.
      if (AppConfiguration.FeatureLevel != FeatureLevel.Viewer)
      {
        RegisterCommand("FileUnpackAndWork");
      }

      if (AppConfiguration.FeatureLevel == FeatureLevel.Developer)
      {
        ScreenShot.Register();
        RegisterCommand("FileCaptureAppStart");
      }
      
      RegisterCommand("FileOpen");
      RegisterCommand("FileNewRapidModule");

      RegisterCommand("OnlineConnectController");
      RegisterCommand("ToolsOneClickConnect");
      RegisterCommand("ToolsSystemBuilder");
      RegisterCommand("ControllerConvertLicense");
      RegisterCommand("ToolsInstallationManager");
      RegisterCommand("ToolsImportAdditionalOptions");
      RegisterCommand("FilePrint");
      RegisterCommand("ToolsTerminal");

      RegisterCommand("OnlineImportControllers");
      RegisterCommand("AddVirtualController");
      RegisterCommand("ABBCommunity");
      RegisterCommand("ManageLicenses");
      RegisterCommand("ContentSharingSite");
      RegisterCommand("DeveloperCenter");
      RegisterCommand("OnlineTutorials");

      // Specialized handler for most commands that need the Station Manager
      CommandBarButton.FromID("GoOffline").ExecuteCommand += GoOffline_ExecuteCommand;
      CommandBarButton.FromID("OnlineMonitor").ExecuteCommand += OnlineMonitor_ExecuteCommand;
      CommandBarButton.FromID("CollisionAvoidanceHandCfg").ExecuteCommand += OnlineMonitor_ExecuteCommand;

      // Specialized handler for the dynamic recent controllers menu     
      CommandBarButtonGroup grp = CommandBarButtonGroup.FromID("RecentControllers");
      grp.DisplayCommandGroup += grp_DisplayCommandGroup;
      grp.ExecuteCommand += grp_ExecuteCommand;

      UIEnvironment.TrackCommandBarControl += UIEnvironment_TrackCommandBarControl;
      UIEnvironment.UpdateCommandUI += UIEnvironment_UpdateCommandUI;
      UIEnvironment.ExecutingCommand += UIEnvironment_ExecutingCommand;
      UIEnvironment.ExecutedCommand += UIEnvironment_ExecutedCommand;

      ((CommandBarPopup)CommandBarGalleryPopup.FromID("MigrateMenu")).Enabled = CommandBarPopupEnableMode.Always;
      ((CommandBarPopup)CommandBarGalleryPopup.FromID("MigrateMenu")).UpdateContent += MigrateMenu_UpdateContent;
      UIEnvironment.ActiveRibbonTabChanged += UIEnvironment_ActiveRibbonTabChanged;
      // Delete in the text editor window is left out of usage tracking.
      SafUsage.AddExcludedCommand("EditDelete:FileTextEditorWindow");

      // The physics tools are removed unless the setting is exactly "true", compared without
      // regard to case. A missing control is ignored.
      if (!string.Equals(ConfigurationManager.AppSettings["EnableAgxPhysics"], "true", StringComparison.OrdinalIgnoreCase))
      {
        try
        {
          UIEnvironment.RibbonTabs["Home"].Groups["BuildStation"].Controls.Remove("PhysicsTools");
        }
        catch
        {
          // Do nothing if the command does not exist
        }
      }
    }
    #region List command button controls
    /// <summary>
    /// Exports name of child controls, data to file
    /// </summary>
    /// <param name="path"></param>
    internal static void ExportCommands(string path)
    {
      // Controls without an id are left out of the export; a null caption is written as an empty
      // string.
      var childControls = UIEnvironment.CommandBarControls.Where(c => !string.IsNullOrEmpty(c.Id));

      var document = new XDocument(
        new XElement("CommandBarControls",
          childControls.Select(cc => new XElement(cc.GetType().Name,
          new XAttribute("id", cc.Id),
          new XAttribute("caption", cc.Caption ?? ""))
          )));

      document.Save(path);
    }
    #endregion List command button controls

    /// <summary>
    /// Ribbon tab change handler
    /// </summary>
    static void UIEnvironment_ActiveRibbonTabChanged(object sender, EventArgs e)
    {
      if (UIEnvironment.ActiveRibbonTab != null)
      {
        if (UIEnvironment.ActiveRibbonTab.Id == "Controller" || UIEnvironment.ActiveRibbonTab.Id == "RAPID")
        {
          // Unsubscribing before the initialization makes it run only once, the first time the
          // Controller or RAPID tab becomes active. Any later tab change does nothing.
          UIEnvironment.ActiveRibbonTabChanged -= new EventHandler(UIEnvironment_ActiveRibbonTabChanged);
          OnShowControllerTab();
        }
      }
    }

    /// <summary>
    /// When the ribbon tab is clicked for the first time, perform some initialization
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static void OnShowControllerTab()
    {
			// Pending UI messages are pumped before the online manager starts, so the tab switch
			// is drawn first.
			Application.DoEvents();

			RobotStudioInit.InitializeOnlineManager();

      var rr = ControllerManager.RecentControllers;
      var cmd = new UASReset();
      cmd.Register("ControllerUASReset");    
    }

    /// <summary>
    /// When the migration menu is opened for the first time, perform some initialization
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static void MigrateMenu_UpdateContent(object sender, EventArgs e)
    {
      RobotStudioInit.InitializeOnlineManager();
    }
    #endregion

    #region Track/Update CommandBarControls
    /// <summary>
    /// Determines to display command as disabled
    /// </summary>
    static void UIEnvironment_TrackCommandBarControl(object sender, TrackCommandBarControlEventArgs e)
    {
      //Handle an invalid license if any here
      var cbb = (e.Id != null) ? UIEnvironment.CommandBarControls[e.Id] as CommandBarButton : null;
      // A button tied to a license feature shows a disabled reason when that feature is not
      // licensed.
      if (cbb != null && !string.IsNullOrEmpty(cbb.LicenseFeature) && !LicenseValidator.IsValidLicenseAvailable(cbb.LicenseFeature))
      {
        e.DisabledReason = String.Format(MainResource.LicenseFeatureNotAvailable, cbb.LicenseFeature);
      }

      // Checks if 64bit does not support specified command
      if (Environment.Is64BitProcess && !string.IsNullOrEmpty(e.Id))
      {
        // In a 64-bit process these commands are always disabled, and this reason replaces any
        // license reason set above.
        if (e.Id == "MenuSafety" || e.Id.StartsWith("SafeMove") || e.Id == "IntegratedVision")
        {
          e.DisabledReason = MainResource.x64NotSupported;
        }
      }      
    }

    /// <summary>
    /// Check if a command is enabled
    /// </summary>
    static void UIEnvironment_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
    {
      // Already enabled controls are disabled again when their license feature is missing.
      if (e.Enabled)
      {
        //Handle invalid controls that may be enabled without a valid license
        var cbb = (e.Id != null) ? UIEnvironment.CommandBarControls[e.Id] as CommandBarButton : null;
        if (cbb != null && !string.IsNullOrEmpty(cbb.LicenseFeature) && !LicenseValidator.IsValidLicenseAvailable(cbb.LicenseFeature))
        {
          if (API.Internal.ApiConfiguration.BuildTag == "Developer")
            Logger.AddMessage("ERROR - Unlicensed control enabled: " + e.Id);
          e.Enabled = false;
        }
      }

      // Edit commands are enabled according to whichever window has keyboard focus. Focus is
      // checked as a WinForms text box, then a list box, then a list view, and finally as a native
      // window class name when the handle is not a WinForms control.
      if (e.Id != null && e.Id.StartsWith("Edit", StringComparison.Ordinal))
      {
        IntPtr ptr;
        var control = GetFocusedControl(out ptr);
        var tb = control as System.Windows.Forms.TextBoxBase;
        var lb = control as ListBox;
        var lv = control as ListView;

        if (tb != null)
        {
          var rtb = control as RichTextBox;
          switch (e.Id)
          {
            case "EditUndo":
              // A read-only text box never enables Undo, even when it has undo history.
              e.Enabled = tb.CanUndo && !tb.ReadOnly;
              break;
            case "EditRedo":
              // Redo is enabled only for a RichTextBox; for a plain text box e.Enabled keeps
              // whatever value it came in with.
              if (rtb != null)
                e.Enabled = rtb.CanRedo && !rtb.ReadOnly;
              break;
            case "EditCut":
              e.Enabled = true;
              break;
            case "EditCopy":
              e.Enabled = true; 
              break;
            case "EditPaste":
              e.Enabled = true; 
              break;
            case "EditDelete":
              e.Enabled = true; 
              break;
          }
        }
        else if (lb != null)
        {
          switch (e.Id)
          {
            case "EditDelete":
              e.Enabled = true;
              break;
          }
        }
        else if (lv != null)
        {
          switch (e.Id)
          {
            case "EditDelete":
              e.Enabled = true;
              break;
          }
        }
        else if (control == null && _isUser32Available.Value)
        {
          // The class name is read into a shared buffer of 256 characters. This is only safe
          // because the handler runs on the UI thread.
          GetClassName(ptr, m_getClassNameStringBuilder, 256);
          var className = m_getClassNameStringBuilder.ToString().ToLower();
          if (className == "edit" || className == "atl:edit")
          {
            switch (e.Id)
            {
              case "EditUndo":
                // The native edit control is asked directly whether it can undo; a zero reply
                // disables Undo.
                var canUndo = SendMessage(ptr, 0xC6, IntPtr.Zero, IntPtr.Zero).ToInt32();
                e.Enabled = (canUndo != 0);
                break;
              case "EditCut":
                e.Enabled = true;
                break;
              case "EditCopy":
                e.Enabled = true;
                break;
              case "EditPaste":
                e.Enabled = true;
                break;
              case "EditDelete":
                e.Enabled = true;
                break;
              default:
                break;
            }
          }
          else if (className == "atl:syslistview32")
          {
            switch (e.Id)
            {
              case "EditDelete":
                e.Enabled = true;
                break;
              default:
                break;
            }
          }
        }
      }
    }
    #endregion

    #region Execute Command - Controlled undo

    /// <summary>
    /// Initializes the undo step possible if the new command should be the
    /// first command in an undo step.
    /// </summary>
    static void UIEnvironment_ExecutingCommand(object sender, ExecutingCommandEventArgs e)
    {
      ApplicationLogger.LogInfo("Executing Command " + (String.IsNullOrEmpty(e.Control.Id) ? e.Control.Caption : e.Control.Id));

      UIEnvironment.StatusBar.Text = "";

      if (e.Control.Id == "Options")
      {
        // Ensure that options dialog has all options loaded        
        RobotStudioInit.InitializeOnlineManager();

        if (AppConfiguration.FeatureLevel != FeatureLevel.Viewer)
        {
          //Ensure that AddIns gets loaded
          RobotStudioInit.InitializeStationManager();
        }        
      }
      
      // Edit commands go to the focused element and cancel the ribbon command when they are
      // consumed there. WPF focus is tried first, and the WinForms and native checks below still
      // run afterwards.
      if (e.Control.Id != null && e.Control.Id.StartsWith("Edit", StringComparison.Ordinal))
      {
        IntPtr ptr;
        var control = GetFocusedControl(out ptr);
        
        
        if (Program.IsWpfAvailable)
          ExecuteInWpfFocus(e);
        var tb = control as System.Windows.Forms.TextBoxBase;
        var lb = control as ListBox;
        var lv = control as ListView;

        if (tb != null)
        {
          var rtb = control as RichTextBox;
          e.Cancel = true;
          switch (e.Control.Id)
          {
            case "EditUndo":
              tb.Undo();
              break;
            case "EditRedo":
              if (rtb != null)
                rtb.Redo();
              break;
            case "EditCut":
              tb.Cut();
              break;
            case "EditCopy":
              tb.Copy();
              break;
            case "EditPaste":
              tb.Paste();
              break;
            case "EditDelete":
              // Delete is sent to the control as a key-down message, so the control runs its own
              // delete handling.
              SendMessage(tb.Handle, 0x100, (IntPtr)Keys.Delete, IntPtr.Zero);
              break;
            default:
              e.Cancel = false;
              break;
          }
        }
        else if (lb != null)
        {
          e.Cancel = true;
          switch (e.Control.Id)
          {
            case "EditDelete":
              SendMessage(lb.Handle, 0x100, (IntPtr)Keys.Delete, IntPtr.Zero);
              break;
            default:
              e.Cancel = false;
              break;
          }
        }
        else if (lv != null)
        {
          e.Cancel = true;
          switch (e.Control.Id)
          {
            case "EditDelete":
              SendMessage(lv.Handle, 0x100, (IntPtr)Keys.Delete, IntPtr.Zero);
              break;
            default:
              e.Cancel = false;
              break;
          }
        }
        else if (_isUser32Available.Value)
        {
					// A local buffer is used here, unlike UpdateCommandUI, which reuses the shared
					// one.
					var sb = new StringBuilder("", 256);
          GetClassName(ptr, sb, 256);
          var className = sb.ToString().ToLower();
          if (className == "edit" || className == "atl:edit" || className == "atl:syslistview32")
          {
            e.Cancel = true;
            switch (e.Control.Id)
            {
              case "EditUndo":
                SendMessage(ptr, 0xC7, IntPtr.Zero, IntPtr.Zero);
                break;
              case "EditCut":
                SendMessage(ptr, 0x300, IntPtr.Zero, IntPtr.Zero);
                break;
              case "EditCopy":
                SendMessage(ptr, 0x301, IntPtr.Zero, IntPtr.Zero);
                break;
              case "EditPaste":
                SendMessage(ptr, 0x302, IntPtr.Zero, IntPtr.Zero);
                break;
              case "EditDelete":
                SendMessage(ptr, 0x100, (IntPtr)Keys.Delete, IntPtr.Zero);
                break;
              default:
                e.Cancel = false;
                break;
            }
          }
        }
      }
      
      // An undo step is opened only for commands that were not consumed by a focused control. The
      // matching EndUndoStep in ExecutedCommand depends on UsesDefaultUndoStep giving the same
      // answer for the same control.
      if(!e.Cancel)
      {
        bool useUndoStep = UsesDefaultUndoStep(e.Control);

        //Remove any formatting in caption text (ampersands and ... indicating dialog follows)
        string caption = (e.Control.Caption != null) ? e.Control.Caption.Replace("&", "").Replace("...", "") : e.Control.Id;

        // May want to check this with the driver, so that we can see which drivers execute commands within active undostep
        if(Project.UndoContext.IsInUndoStep)
        {
          Trace.WriteLine(String.Format("{0} : Executing command while in undo step - id={1} caption={2} undostep = {3}"
            , DateTime.Now.ToString(), e.Control.Id, e.Control.Caption, Project.UndoContext.CurrentUndoStepName));
        }

        if(useUndoStep)
        {
          Project.UndoContext.BeginUndoStep(caption);
        }
      }
    }

    /// <summary>
    /// Edit commands on the focused WPF element; skipped where WPF can't be loaded.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static void ExecuteInWpfFocus(ExecutingCommandEventArgs e)
    {
        var wpfFocusedControl = Keyboard.FocusedElement;

        var wpfTextBoxBase = wpfFocusedControl as System.Windows.Controls.Primitives.TextBoxBase;
        var wpfControl = wpfFocusedControl as System.Windows.Controls.Control;
        if (wpfTextBoxBase != null)
        {
          // The command is cancelled only for the edit ids handled here; the default case clears
          // the cancel again so other Edit commands keep running.
          e.Cancel = true;
          switch (e.Control.Id)
          {
            case "EditUndo":
              wpfTextBoxBase.Undo();
              break;
            case "EditRedo":
              wpfTextBoxBase.Redo();
              break;
            case "EditCut":
              wpfTextBoxBase.Cut();
              break;
            case "EditCopy":
              wpfTextBoxBase.Copy();
              break;
            case "EditPaste":
              wpfTextBoxBase.Paste();
              break;
            case "EditDelete":
              // Delete is simulated as a key press, because TextBoxBase has no delete method.
              var keyEventArgs = new System.Windows.Input.KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, Key.Delete);
              keyEventArgs.RoutedEvent = Keyboard.KeyDownEvent;
              wpfTextBoxBase.RaiseEvent(keyEventArgs);
              break;
            default:
              e.Cancel = false;
              break;
          }
        }
        else if (wpfControl != null && (!(wpfControl is System.Windows.Controls.DataGridCell)))
        {
          RoutedUICommand routedUICommand = null;
          switch (e.Control.Id)
          {
            case "EditUndo":
              routedUICommand = ApplicationCommands.Undo;
              break;
            case "EditRedo":
              routedUICommand = ApplicationCommands.Redo;
              break;
            case "EditCut":
              routedUICommand = ApplicationCommands.Cut;
              break;
            case "EditCopy":
              routedUICommand = ApplicationCommands.Copy;
              break;
            case "EditPaste":
              routedUICommand = ApplicationCommands.Paste;
              break;
            case "EditDelete":
              routedUICommand = ApplicationCommands.Delete;
              break;
          }
          if (routedUICommand != null)
          {
            // The routed command is replayed through its first key gesture. If that key event is
            // not handled, the ribbon command is not cancelled.
            var keyGesture = routedUICommand.InputGestures.OfType<KeyGesture>().FirstOrDefault();
            if (keyGesture != null)
            {
              System.Windows.Input.KeyEventArgs keyDownEventArgs = new System.Windows.Input.KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, keyGesture.Key);
              keyDownEventArgs.RoutedEvent = Keyboard.KeyDownEvent;
              wpfControl.RaiseEvent(keyDownEventArgs);
              e.Cancel = keyDownEventArgs.Handled;
            }
          }
        }
    }

    /// <summary>
    /// Executed command completed
    /// </summary>
    static void UIEnvironment_ExecutedCommand(object sender, ExecutedCommandEventArgs e)
    {
      ApplicationLogger.LogInfo("Executed Command " + (e.Control.Id ?? e.Control.Caption));

      // This must match the decision made in ExecutingCommand, so that every step begun there is
      // ended here.
      bool useUndoStep = UsesDefaultUndoStep(e.Control);

      if (e.Control.Id == "Options")
      {
        Options.Save();
        // _askRestart makes the restart question appear at most once per session, even if Options
        // is reopened.
        if (_askRestart && Options.RestartRequired)
        {
          _askRestart = false; 
          if(ShellTaskDialog.ShowQuestionYesNo(MainResource.MsgLicenseRestart) == DialogResult.Yes)
          {
            //Close project gracefully to get valid associations
            CommandBarButton.FromID("FileClose").Execute();

            // A restart happens only if closing the project succeeded; otherwise nothing is done.
            if (Project.ActiveProject == null)
            {
              // With no file arguments, Application.Restart is used. Otherwise a new process is
              // started without the arguments, so the files are not reopened.
              if (Environment.GetCommandLineArgs().Length <= 1)
              {
                Application.Restart();
              }
              else
              {
                Process.Start(Application.ExecutablePath);
                Application.Exit();
              }
            }
          }
        }
      }
      if (e.Exception != null)
      {
        // Remove any formatting in caption text (ampersands and ... indicating dialog follows)
        string caption = e.Control.Caption ?? e.Control.Id ?? "";
        caption = caption.Replace("&", "");
        caption = caption.Replace("...", "");
        ApplicationLogger.LogException(Strings.RS_UNKNOWN_ERROR_MESSAGE + ": " + caption, e.Exception);

        // if we crash in the middle of command execution we need to clean up...
        // if the command was canceled we don't need to cancel the undostep
        if (useUndoStep)
        {
          Project.UndoContext.CancelUndoStep(CancelUndoStepType.ShowMessage);
        }
      }

      //End undo step if possible
      if (useUndoStep)
      {
        Project.UndoContext.EndUndoStep();
      }
      
      // May want to check this with the driver, so that we can see which drivers execute commands within active undostep
      if(Project.UndoContext.IsInUndoStep)
      {
        Trace.WriteLine(String.Format("{0} : Executed command still in undo step - id={1} caption={2} undostep = {3}"
          , DateTime.Now.ToString(), e.Control.Id, e.Control.Caption, Project.UndoContext.CurrentUndoStepName));
      }
    }

    /// <summary>
    /// Should the specified command create a RobotStudio undo step?
    /// </summary>
    private static bool UsesDefaultUndoStep(CommandBarControl ctrl)
    {
      return !(ctrl.Id == "EditUndo" 
        || ctrl.Id == "EditRedo" 
        || ctrl.Id == "EditUndoList"
        || ctrl.Id == "EditRedoList"
        || ctrl.Id == "SimulationReset"
        || ctrl.Id == "Options"
        || ctrl.Id == "WorkEnvelope");
    }
    #endregion
    
    /// <summary>
    /// Helper to register RobotStudio commands and controls with dedicated command handlers
    /// </summary>
    static void RegisterCommand(string id)
    {
      CommandBarButton btn = CommandBarButton.FromID(id);
      // An unknown id is only logged, so registration continues with the remaining commands.
      if (btn == null)
      {
        Logger.AddMessage(new LogMessage("Internal Error - command '" + id + "' not found!", LogMessageSeverity.Error));
      }
      else
      {
        btn.ExecuteCommand += btn_ExecuteCommand;
        btn.UpdateCommandUI += btn_UpdateCommandUI;
      }
    }

    #region ExecuteCommand - Universal
    /// <summary>
    /// Handles executing on all registered CommandBarControls, bypassing additional validation
    /// </summary>
    static void btn_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
    {
      bool normal = true;

      switch (e.Id)
      {
        case "FileOpen":
          {
            // Viewer installations open only remote projects and RAPID modules through the
            // controller user interface, without the station manager.
            if (AppConfiguration.FeatureLevel != FeatureLevel.Viewer)
            {
              //Ensure that AddIns gets loaded
              RobotStudioInit.InitializeStationManager();
            }
            else
            {
              normal = false;
              ShellOpenProjectDialog dlg = 
                new ShellOpenProjectDialog(ProjectFileTypes.RemoteProject | ProjectFileTypes.RapidModule);
              dlg.MultiSelect = true;
              if (dlg.ShowDialog(UIEnvironment.MainWindow) == DialogResult.OK)
              {
                RobotStudioInit.InitializeOnlineManager();
                foreach (string arg in dlg.FileNames)
                {
                  ControllerManager.ShowControllerUserInterface(arg);
                }
              }
            }
          }
          break;
        case "FileUnpackAndWork":
        case "FileCaptureAppStart":
          {
            RobotStudioInit.InitializeStationManager(); // loads all addins and pag tasks
            break;
          }
        case "FileNewRapidModule":
        case "OnlineConnectController": //Also OnlineConnectControllerNoBrowse
        case "OnlineImportControllers":
        case "ToolsOneClickConnect":
        case "ToolsSystemBuilder":
        case "ControllerConvertLicense":
        case "ToolsInstallationManager":
        case "ToolsTerminal":
        case "ToolsImportAdditionalOptions":
        case "AddVirtualController":
          //Ensure that online and communication domains are loaded
          RobotStudioInit.InitializeOnlineManager();
          break;
        case "FilePrint":
          // With invalid printer settings the command does nothing at all, not even the driver
          // execution.
          if (!PrintManager.PrinterSettings.IsValid)
          {
            return;
          }
          else
          {
            normal = false;
            PrintManager.Print();
          }
          break;
        case "ABBCommunity":
          normal = false;
          try
          {
            // A failure to open the browser is only logged and does not raise an error to the
            // user.
            Process.Start(WebHelper.Url.ABBCommunity);
          }
          catch (Exception exception)
          {
            DRAVEVIO.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(exception, false);
          }
          break;
        case "DeveloperCenter":
          normal = false;
          try
          {
            Process.Start(WebHelper.Url.DevCenter);
          }
          catch (Exception exception)
          {
            DRAVEVIO.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(exception, false);
          }
          break;
        case "ContentSharingSite":
          normal = false;
          try
          {
            Process.Start(WebHelper.Url.RobotAppsWeb);
          }
          catch (Exception exception)
          {
            DRAVEVIO.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(exception, false);
          }
          break;
        case "OnlineTutorials":
          normal = false;
          try
          {
            Process.Start(WebHelper.Url.OnlineTutorials);
          }
          catch (Exception exception)
          {
            DRAVEVIO.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(exception, false);
          }
          break;
        case "ManageLicenses":
          normal = false;
          RobotStudioInit.InitializeOnlineManager();
          if (AppConfiguration.FeatureLevel != FeatureLevel.Viewer)
          {
            //Ensure that AddIns gets loaded
            RobotStudioInit.InitializeStationManager();
          }
          UIEnvironment.ApplicationMenu.LaunchOptionsPage("Licensing");
          break;
        default:
          // All commands are handled by drivers
          break;
      } 
      // When normal is false, the command was fully handled in the switch and the driver is never
      // invoked. FilePrint with invalid printer settings returns before this point and does
      // neither.
      if (normal)
      {
        // Execute the command that was registered
        // All commands are implemented by drivers and the GUISupport dll 
        CommandBarButton btn = (CommandBarButton)sender;
        // The dedicated handlers are detached before Execute, so the second Execute reaches the
        // driver implementation instead of coming back here. After the first run, this button
        // never passes through this switch again.
        btn.ExecuteCommand -= btn_ExecuteCommand;
        btn.UpdateCommandUI -= btn_UpdateCommandUI;
        // Once the handlers are removed, DefaultEnabled keeps the button enabled without
        // btn_UpdateCommandUI.
        btn.DefaultEnabled = true;
        btn.Execute();
      }
    }

    /// <summary>
    /// Called when there's a command to Update UI with that needs a dedicated handler
    /// </summary>
    static void btn_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
    {
      switch (e.Id)
      {
        case "FilePrint":
          {
            // Print is enabled only while a printable window is current; every other registered
            // command is always enabled here.
            e.Enabled = (PrintManager.CurrentPrintableWindow != null);
          }
          break;
        default:
          {
            e.Enabled = true;
          }
          break;
      }
    }
    #endregion
    #region ExecuteCommand - Specialized

    /// <summary>
    /// Called when user wants to go offline from a controller
    /// </summary>
    static void GoOffline_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
    {
      if (AppConfiguration.FeatureLevel != FeatureLevel.Viewer)
      {
        //Ensure that events will work with Station Manager
        RobotStudioInit.InitializeStationManager();
      }
      CommandBarButton btn = (CommandBarButton)sender;
      // This handler runs only for the first execution. It then hands the command on to its
      // regular implementation, after the station manager is up.
      btn.ExecuteCommand -= GoOffline_ExecuteCommand;
      btn.Execute();
    }

    /// <summary>
    /// Called when user wants to start online mode with a controller
    /// </summary>
    static void OnlineMonitor_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
    {
      //Start Station Manager first, if not the Graphical Panel etc. will not get controller notifications
      RobotStudioInit.InitializeStationManager();
      CommandBarButton btn = (CommandBarButton)sender;
      btn.ExecuteCommand -= OnlineMonitor_ExecuteCommand;
      btn.Execute();
    }

    /// <summary>
    /// Called when user clicks command in RecentControllers list
    /// </summary>
    static void grp_ExecuteCommand(object sender, CommandGroupExecuteCommandEventArgs e)
    {
      CommandBarButtonGroup grp = (CommandBarButtonGroup)sender;
      string id = grp.Id;
      switch (id)
      {
        case "RecentControllers":
          RobotStudioInit.InitializeOnlineManager();
          // Tag is assumed to hold the RecentControllerInfo placed there when the menu was filled
          // by FillRecentControllersMenu.
          RecentControllerInfo info = (RecentControllerInfo)e.Tag;
          // The connection task is returned through CompletionTask rather than awaited, so the
          // click handler returns at once.
          e.CompletionTask = ConnectController.TryConnect(info.SystemId, info, false, null, null);
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Called when dynamic commands need to be created for RecentControllers
    /// </summary>
    static void grp_DisplayCommandGroup(object sender, DisplayCommandGroupEventArgs e)
    {
      CommandBarButtonGroup grp = (CommandBarButtonGroup)sender;
      string id = grp.Id;
      switch (id)
      {
        case "RecentControllers":
          // The recent controllers menu depends on the online manager, so it is started before the
          // menu is filled.
          RobotStudioInit.InitializeOnlineManager();
          ConnectController.FillRecentControllersMenu(e);
          break;
        default:
          break;
      }
    }
    #endregion

    #region Open File - commands
    /// <summary>
    /// Open files from command line 
    /// </summary>
    /// <param name="args"></param>
    public static void HandleCommandLine(string[] args)
    {
      if (args.Length == 0)
        return;

      System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

      RobotStudioInit.InitializeOnlineManager();
      // If the first argument is taken by the controller user interface, no other argument is
      // processed.
      if (ControllerManager.ShowControllerUserInterface(args[0]))
        return;

      // Switches and further file arguments are honoured only at the Developer feature level. The
      // wait cursor set above is not reset on these early returns.
      if (AppConfiguration.FeatureLevel != FeatureLevel.Developer)
        return;

      foreach (var arg in args)
      {
        if(arg.Equals("/LoadAddins", StringComparison.InvariantCultureIgnoreCase))
          RobotStudioInit.InitializeStationManager();
        else if (arg.StartsWith("/defaultpowerpac:", StringComparison.InvariantCultureIgnoreCase))
        {
          // Everything after the first colon is kept, and surrounding quotes are removed. For
          // example, /defaultpowerpac:"X" stores X.
          var splitted = arg.Substring(arg.IndexOf(":") + 1).Trim('"');
          Options.SetDefaultValue("RobotStudio", "PowerPac.Default", splitted);
        }
        else
          TryOpenFile(arg);
      }

      System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
    }

    /// <summary>
    /// Convert an argument to the full path of an existing file. If appropriate focus the already
    /// open instance of the passed in file. Only for Rapid modules and configuration files
    /// </summary>
    internal static bool OpenInExistingInstance(string arg)
    {
      if (FileServices.IsValidFilePath(arg, false) && File.Exists(arg))
      {
        // We only get into this code when RobotStudio is already opened and we are trying to open a mod, cfg or sys
        // file.
        string lowerExt = Path.GetExtension(arg).ToLowerInvariant();
        // Only RAPID module, system and configuration files are handed to a running instance;
        // every other file type always returns false and opens here.
        if (lowerExt == ".mod" || lowerExt == ".sys" || lowerExt == ".cfg")
        {
          try
          {
            // Get a reference to the current process, we need its path and name to find the correct RS instance.
            Process currentProcess = Process.GetCurrentProcess();

            // Find the first process that is a RS instance, not the current process instance and runs from the
            // same executable path.
            Process process;
            IntPtr handle;
            var processes = Process.GetProcessesByName(currentProcess.ProcessName);
            // Matching on the executable path as well as the process name makes sure the file goes
            // only to an instance of the same installation. Reading MainModule can throw
            // Win32Exception, which the catch below turns into false.
            process = processes.FirstOrDefault(p => p.Id != currentProcess.Id && p.MainModule.FileName == currentProcess.MainModule.FileName);

            // An instance that has no main window yet yields a zero handle, so the file is opened
            // in this process instead.
            handle = process != null ? process.MainWindowHandle : IntPtr.Zero;
            if (handle != IntPtr.Zero)
            {
              Win32.SetForegroundWindow(handle);
              // The tag 1 passed here must match the check in OnCopyData, or the receiving
              // instance drops the message.
              Win32.SendString(handle, 1, arg);
              return true;
            }
          }
          catch (System.ComponentModel.Win32Exception)
          {
            // Ignore possible exception here, we will always fall through to load our own new instance of RS
            return false;
          }
        }
      }
      
      return false;
    }

    /// <summary>
    /// Someone has sent us a message (only we know that we accept type 1). It should be either an mod, cfg or sys file
    /// Copy the file path from the message and try open the file.
    /// </summary>
    internal static void OnCopyData(IntPtr lParam)
    {
      try
      {
        var cd = (Win32.COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(Win32.COPYDATASTRUCT));
        // Only messages tagged 1 are treated as file paths; OpenInExistingInstance sends that same
        // tag, and any other tag is ignored.
        if (cd.dwData.ToInt32() == 1)
        {
          // cbData is a byte count of UTF-16 text that includes its terminating null, so halving
          // it and dropping one character keeps only the path. For example, 20 bytes give 10
          // characters, of which 9 are read.
          string file = Marshal.PtrToStringUni(cd.lpData, cd.cbData / 2 - 1);
          TryOpenFile(file);
        }
      }
      catch (Exception ex)
      {
        ApplicationLogger.LogException(ex);
      }
    }

    /// <summary>
    /// Check if a given file path exists, if so open the file to see what kind of file it is
    /// </summary>
    private static void TryOpenFile(string arg)
    {
      try
      {
        if (File.Exists(arg)) 
        {
          // The open is posted to the UI synchronization context rather than run inline, so it
          // starts after the current message or startup work has returned. This relies on
          // SynchronizationContext.Current being set on the calling thread.
          SynchronizationContext.Current.Post(_ => OpenFile(arg), null);
        }
      }
      catch (Exception ex)
      {
        ApplicationLogger.LogException(ex);
      }
    }

    /// <summary>
    /// We are sure that the file exists, open mod, cfg and sys files using the Rapid driver
    /// Open station and library files using the 3d driver
    /// </summary>
    private static void OpenFile(string fileArg)
    {
      try
			{
				switch (Path.GetExtension(fileArg).ToLowerInvariant())
				{
					case ".rsstn":
					case ".rspag":
					case ".rslib":
          case ".rssln":
            // Station, library and solution files open only at the Developer feature level; other
            // feature levels ignore them.
            if (ValleTia.GUISupport.AppConfiguration.FeatureLevel == ValleTia.GUISupport.FeatureLevel.Developer)
						  OpenStationFile(fileArg);
						break;
					case ".mod":
					case ".sys":
					case ".cfg":
            RobotStudioInit.InitializeOnlineManager();
            ControllerManager.ShowControllerUserInterface(fileArg);
						break;
				}
      }
      catch (Exception ex)
      {
        ApplicationLogger.LogException(ex);
      }
    }

    /// <summary>
    /// Open Station and library files
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void OpenStationFile(string fileArg)
    {
      RobotStudioInit.InitializeStationManager();
      switch (Path.GetExtension(fileArg).ToLowerInvariant())
      {
        case ".rsstn":
        case ".rspag":
          FileCommandServices.OpenStation(fileArg, true, false);
          break;
        case ".rslib":
          // A library file is loaded into a newly created station.
          FileCommandServices.CreateStation();
          FileCommandServices.LoadLibrary(fileArg);
          break;
        case ".rssln":
          FileCommandServices.OpenSolution(fileArg, true);
          break;
      }
    }
    #endregion

    #region Exporting Help tags table
    /// <summary>
    /// Dumps all help IDs and their corresponding commands to a text file
    /// </summary>
    internal static void ExportHelpIDs(string fileName)
    {

      using (StreamWriter wr = new StreamWriter(fileName))
      {
        wr.WriteLine("Help IDs for RobotStudio " + AppConfiguration.FullVersion);
        wr.WriteLine("### Commands & Menus ###\t###\t###\t###");
        wr.WriteLine("ID\tCaption\tHelpText\tType");

        WriteCommandBarControls(wr, typeof(CommandBarPopup));
        WriteCommandBarControls(wr, typeof(CommandBarGalleryPopup));
        WriteCommandBarControls(wr, typeof(CommandBarButton));
        WriteCommandBarControls(wr, typeof(CommandBarButtonGroup));
        WriteCommandBarControls(wr, typeof(CommandBarComboBox));
        WriteCommandBarControls(wr, typeof(CommandBarCustomControl));
        wr.WriteLine();

        wr.WriteLine("### Windows ###\t###\t###\t###");
        wr.WriteLine("ID\tCaption");
        List<Window> list = new List<Window>();
        foreach (Window wnd in UIEnvironment.Windows)
        {
          list.Add(wnd);
        }
        list.Sort(delegate(Window a, Window b)
        {
          // Windows are sorted by the same help id that is written for them.
          return string.Compare(GetHelpID(a), GetHelpID(b));
        });
        foreach (Window wnd in list)
        {
          wr.WriteLine(GetHelpID(wnd) + "\t" + wnd.Caption);
        }
      }
      Logger.AddMessage(new LogMessage("Help IDs saved to " + fileName));
    }

    /// <summary>
    /// Get RobotStudio help ID or typename for the window
    /// </summary>
    private static string GetHelpID(Window wnd)
    {
      // The help id falls back to the window id and then to the type name, so it is never empty.
      string s = "";
      if (wnd is ToolControlWindow)
        s = ((ToolControlWindow)wnd).HelpId;

      if (string.IsNullOrEmpty(s))
        s = wnd.Id as string;

      if (string.IsNullOrEmpty(s))
        s = wnd.GetType().Name;
      return s;
    }

    /// <summary>
    /// Write controls of specific type to the stream
    /// </summary>
    private static void WriteCommandBarControls(StreamWriter wr, Type cmdType)
    {
      string typeName = cmdType.Name;

      List<CommandBarControl> ctrls = new List<CommandBarControl>();
      foreach (CommandBarControl ctrl in UIEnvironment.CommandBarControls)
      {
        // The type must match exactly, so subclasses are listed only under their own type.
        if (ctrl.GetType() == cmdType)
          ctrls.Add(ctrl);
      }
      ctrls.Sort(delegate(CommandBarControl x, CommandBarControl y)
      { return string.Compare(x.Id, y.Id); });
      foreach (CommandBarControl ctrl in ctrls)
      {
        string id = ctrl.HelpId;
        // When a control has no help id, its command id is written instead.
        if (string.IsNullOrEmpty(id))
          id = ctrl.Id;
        string helpText = ctrl.HelpText;
        if (!string.IsNullOrEmpty(helpText))
        {
          //Replace any TAB and CR characters with a single space
          helpText = helpText.Replace('\t', ' ').Replace(Environment.NewLine, " ");
        }
        wr.WriteLine(id + "\t" + (ctrl.Caption ?? "").Replace("&", "") + "\t" + helpText + "\t" + typeName);
      }
    }
    #endregion
  }
}
