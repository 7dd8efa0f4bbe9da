/*
 * Describes one add-in assembly and loads it on demand. The constructor derives the display name
 * and type from the path, treating a fixed set of display names as internal. AutoLoad reads and
 * writes per-add-in options, and internal add-ins always load. TryLoad loads the assembly by
 * reflection and either invokes a static entry method or, for PowerPac add-ins, creates a hosted
 * instance; any failure is recorded in DisabledReason, which makes Enabled false. Commands
 * registered through AddRoutedCommand trigger the load on first use: their handler initializes the
 * managers the add-in needs, loads it, then re-runs the command against the loaded code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DRAVEVIO.Robotics.RobotStudio;
using System.Windows.Forms;
using DRAVEVIO.Robotics.RobotStudio.Diagnostics;
using ValleTia.GUISupport;
using DRAVEVIO.Robotics.RobotStudio.Services;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using System.Runtime.InteropServices;
using System.IO;
using System.Drawing;

namespace RobotStudio.ExtensionManagement
{
  class Addin
  {
    /// <summary>
    /// Passes an empty entry point, so TryLoad searches for an AddinMain method; the file name is
    /// the last segment of the path.
    /// </summary>
    internal Addin(string assemblyPath)
      : this(assemblyPath, string.Empty, Path.GetFileName(assemblyPath))
    {
    }

    internal Addin(string assemblyPath, string entryPoint, string fileName)
    {
      Loaded = false;
      AssemblyPath = assemblyPath;
      EntryPoint = entryPoint;
      FileName = fileName;
      // The display name starts as the file name without extension and decides the type below.
      DisplayName = Path.GetFileNameWithoutExtension(assemblyPath);
      DisplayVersion = "";
      Description = "";
      StartPageShow = false;
      Dependencies = AddinDependencies.None;

      AddInType = AddInType.General;

      // Get type
      if (DisplayName == "MultiMove" || DisplayName == "InstructionTemplates" || DisplayName == "RRS2" ||
        DisplayName == "EPSAddin" || DisplayName == "SafeMove" || DisplayName == "ScreenMakerAddin" || DisplayName == "IntegratedVision")
      {
        AddInType = AddInType.Internal;
      }
    }

    /// <summary>
    /// Commands whose execution is routed through RoutedCommand_ExecuteCommand until the add-in
    /// loads.
    /// </summary>
    List<string> _assemblyDirectories = new List<string>();
    List<CommandBarButton> _routedCommands = new List<CommandBarButton>();

    /// <summary>
    /// Raised for each add-in once it is marked loaded, with the add-in as sender.
    /// </summary>
    public static event EventHandler AddinLoaded;

    public string ApplicationId { get; set; }

    public bool Loaded { get; private set; }

    public string AssemblyPath { get; private set; }

    public List<string> AssemblyDirectories
    {
      get
      {
        return _assemblyDirectories;
      }
    }

    public string FileName { get; private set; }

    public string DisplayName { get; set; }

    public string DisplayVersion { get; set; }

    public string Description { get; set; }

    public string LicenseFeature { get; set; }

    /// <summary>
    /// An add-in counts as enabled while no disabled reason is recorded; a failed TryLoad records
    /// one.
    /// </summary>
    public bool Enabled
    {
      get
      {
        return String.IsNullOrEmpty(DisabledReason);
      }
    }

    public string EntryPoint { get; private set; }

    public string DisabledReason { get; set; }

    public bool StartPageShow { get; set; }

    public Image Image { get; set; }

    public AddinDependencies Dependencies { get; set; }

    public AddInType AddInType { get; set; }

    public HostedAddInBase HostedAddIn { get; private set; }
    public string DocumentProviderPath { get; set; }

    public bool AutoLoad
    {
      get
      {
        if (AddInType == AddInType.Internal)
        {
          return true;
        }
        else if (AddInType == AddInType.PowerPac)
        {
          // Only one PowerPac auto-starts: the option holds a single assembly path, compared with
          // this one without regard to case.
          object o = Options.GetValue("RobotStudio", "PowerPac.AutoStart");
          return string.Equals(AssemblyPath, o as string, StringComparison.InvariantCultureIgnoreCase);
        }
        else
        {
          object value = Options.GetValue("RobotStudio", "GeneralAddins." + Path.GetFileNameWithoutExtension(AssemblyPath) + ".AutoLoad");
          // A missing or non-boolean option value means the add-in loads by default.
          if (!(value is bool))
            return true;
          return (bool)value;
        }
      }
      set
      {
        // Internal add-ins ignore the setting, in line with the getter, which always returns true
        // for them.
        if (AddInType == AddInType.Internal)
        {
          return;
        }
        if (AddInType == AddInType.PowerPac)
        {
          if (value)
          {
            Options.SetValue("RobotStudio", "PowerPac.AutoStart", AssemblyPath);
          }
          else if (AutoLoad)
          {
            Options.RemoveKey("RobotStudio", "PowerPac.AutoStart");
          }
        }
        else
        {
          Options.SetValue("RobotStudio", "GeneralAddins." + Path.GetFileNameWithoutExtension(AssemblyPath) + ".AutoLoad", value);
        }
      }
    }

    public void TryLoad()
    {
      // Routed commands are copied, disabled and detached before loading, so the loaded add-in's
      // own handlers take over. On an early return below, they stay detached and disabled.
      var autoEnabledList = _routedCommands.ToArray();
      foreach (CommandBarButton cmd in _routedCommands)
      {
        cmd.DefaultEnabled = false;
        cmd.ExecuteCommand -= RoutedCommand_ExecuteCommand;
      }
      _routedCommands.Clear();

      try
      {
        // An add-in that is disabled, for example after an earlier failure, or already loaded is
        // not loaded again.
        if (!Enabled)
        {
          return;
        }
        if (Loaded)
        {
          return;
        }

        if (AddInType != AddInType.Internal)
        {
          RobotStudio.API.Internal.UsageLogger.Log(new string[] { "AddinLoading", DisplayName });
        }

        Assembly asm = Assembly.LoadFrom(AssemblyPath);

        if (AddInType != AddInType.PowerPac)
        {
          MethodInfo main = null;
          if (!string.IsNullOrEmpty(EntryPoint))
          {
            // EntryPoint is split at its last dot into type and method, so 'Pkg.Tools.Start' gives
            // type 'Pkg.Tools' and method 'Start'. GetType throws if the type is missing.
            int p = EntryPoint.LastIndexOf('.');
            Type t = asm.GetType(EntryPoint.Substring(0, p), true);
            main = t.GetMethod(EntryPoint.Substring(p + 1), BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
          }
          else
          {
            // Without an entry point, the first type that declares a static AddinMain, public or
            // not, is used.
            foreach (Type t in asm.GetTypes())
            {
              main = t.GetMethod("AddinMain", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
              if (main != null)
                break;
            }
          }
          if (main == null)
          {
            throw new ApplicationException(String.Format("Entry point for '{0}' not found", DisplayName));
          }
          // Invoked with no target and no arguments, so the method must be static and
          // parameterless.
          main.Invoke(null, null);
          Loaded = true;
          if (AddinLoaded != null)
          {
            AddinLoaded(this, EventArgs.Empty);
          }
        }
        else
        {
          // PowerPac add-ins are created by full type name, and the event fires before OnLoad. An
          // instance that does not derive from HostedAddInBase leaves HostedAddIn null without
          // raising an error.
          HostedAddIn = asm.CreateInstance(EntryPoint) as HostedAddInBase;
          Loaded = true;

          if (AddinLoaded != null)
          {
            AddinLoaded(this, EventArgs.Empty);
          }

          if (HostedAddIn != null)
          {
            HostedAddIn.OnLoad();
          }
        }

        if (AddInType != AddInType.Internal)
        {
          RobotStudio.API.Internal.UsageLogger.Log(new string[] { "AddinLoaded", DisplayName });
        }

        // Commands still disabled after loading have DefaultEnabled switched back on.
        foreach (CommandBarButton cmd in autoEnabledList)
        {
          if (!cmd.IsEnabled)
          {
            cmd.DefaultEnabled = true;
          }
        }
      }
      catch (Exception e)
      {
        // Exceptions thrown inside the invoked entry method arrive wrapped, and the inner one
        // carries the useful message.
        if (e is System.Reflection.TargetInvocationException)
        {
          if (e.InnerException != null)
          {
            e = e.InnerException;
          }
        }
        // Recording the message disables the add-in, so later TryLoad calls return early.
        DisabledReason = e.Message;
        bool handled = OnLoadException(e);
        if (!handled)
        {
          ApplicationLogger.LogException(DisplayName, e);
        }
      }
    }

    /// <summary>
    /// Addin failed to load. Check if the most possible reason.
    /// </summary>
    /// <param name="ex">The thrown exception.</param>
    /// <returns>True if handled, false if caller should display the error.</returns>
    public bool OnLoadException(Exception ex)
    {
      // Two cases are handled here and return true. For a blocked assembly the user may unblock
      // the file, and a restart is needed. A missing dependency is logged under its simple name,
      // for example 'Foo' from 'Foo, Culture=neutral'. Any other exception returns false, and
      // TryLoad then logs it.
      bool res = false;

      FileNotFoundException fileEx = ex.GetBaseException() as FileNotFoundException;
      FileLoadException fileLoadEx = ex as FileLoadException;
      uint hr = (uint)Marshal.GetHRForException(ex);
      if (fileLoadEx != null && hr == 0x80131515)
      {
        // Assembly blocked

        string localPath = new Uri(fileLoadEx.FileName).LocalPath;

        string caption = String.Format(MainResource.UnblockMsg, DisplayName, localPath);
        var result = ShellTaskDialog.ShowQuestionYesNo(caption);

        if (result == System.Windows.Forms.DialogResult.Yes)
        {
          if (RobotStudio.API.Internal.FileServices.UnblockFile(localPath))
          {
            ShellTaskDialog.ShowInfoMessage(MainResource.UnblockRestartMsg);
          }
          else
          {
            Logger.AddMessage(new LogMessage(String.Format(MainResource.UnblockFailedMsg, localPath), LogMessageSeverity.Error));
          }
        }

        res = true;
      }
      else if (fileEx != null)
      {
        Logger.AddMessage(new LogMessage(String.Format(MainResource.AddInFileNotFound, fileEx.FileName.Split(',').FirstOrDefault(), DisplayName), LogMessageSeverity.Error));
        RobotStudio.API.Internal.UsageLogger.Log(new string[] { "AddinNotFound", DisplayName });

        res = true;
      }

      return res;
    }

    public void AddRoutedCommand(CommandBarButton btn)
    {
      // Attaches the routing handler; every TryLoad call detaches it again.
      btn.ExecuteCommand += new ExecuteCommandEventHandler(RoutedCommand_ExecuteCommand);
      _routedCommands.Add(btn);
    }

    void RoutedCommand_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
    {
      // Managers named in Dependencies are initialized before a load attempt, and only while the
      // add-in is not loaded.
      if (!Loaded)
      {
        if (Dependencies.HasFlag(AddinDependencies.Online))
        {
          RobotStudioInit.InitializeOnlineManager();
        }
        if (Dependencies.HasFlag(AddinDependencies.Station))
        {
          RobotStudioInit.InitializeStationManager();
        }
      }
      TryLoad();
      // The command is looked up again by ID and run only if it is enabled after loading. Because
      // TryLoad detached this handler, the call reaches the add-in's own handler rather than
      // coming back here.
      CommandBarButton targetBtn = CommandBarButton.FromID(e.Id);
      if (targetBtn != null && targetBtn.IsEnabled)
      {
        targetBtn.Execute();
      }
    }
  }
}
