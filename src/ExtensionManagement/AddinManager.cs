/*
 * Discovers extension add-ins, registers them and starts them, and keeps track of the one PowerPac
 * add-in that is active. Initialize hooks the assembly-resolve handlers and scans the configured
 * add-in directories and package components for .rsaddin manifests or bare assemblies. It then
 * flags duplicates and enables each add-in whose Enabled is true; enabling wires document
 * providers, ribbon controls and PowerPac buttons, and may load the add-in. The shared m_Addins
 * list and the per-add-in assembly directories feed both the resolve handlers and the duplicate
 * checks, so a directory must be registered before an assembly that needs it is loaded. At most
 * one PowerPac is active; SetActivePowerPac swaps it and is reached from the ribbon buttons, the
 * quick-access close command and a hosted add-in's own deactivation event. Auto-load add-ins wait
 * until every dependency flag they declare has been reported through DependenciesLoaded.
 */
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using System.IO;
using System.Reflection;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using System.Windows;
using System.Windows.Markup;
using System.Xml.Linq;
using System.Linq;
using System.Xml;
using System.Diagnostics;
using DRAVEVIO.Robotics.RobotStudio.Documents;
using RobotStudio.API.Internal;
using RobotStudio.API.Internal.ExtensionManagement;
using RobotStudio.API.Exceptions;
using RobotStudio.API.Internal.Online;
using DRAVEVIO.Robotics.RobotStudio.Diagnostics;
using RobotStudio.API.Persistence;
using ValleTia.GUISupport;
using System.Threading;

namespace RobotStudio.ExtensionManagement
{
    /// <summary>
    /// All state is static and shared by the scanning, enabling, activation and assembly-resolve
    /// paths; no locking is done around the lists.
    /// </summary>
    internal static class AddinManager
    {
        /// <summary>
        /// Directories registered with no owning add-in, such as each top-level add-in directory.
        /// They are searched first when resolving assemblies and are skipped when looking for an
        /// add-in's Ribbon folder.
        /// </summary>
        private static List<string> m_SharedAssemblyDirectories = new List<string>();
        /// <summary>
        /// Every registered add-in in discovery order. FindAddin checks this list by assembly path
        /// so one assembly is not registered twice. The Addins property exposes this same list, not
        /// a copy.
        /// </summary>
        private static List<Addin> m_Addins = new List<Addin>();
        /// <summary>
        /// Union of the dependency flags reported through DependenciesLoaded. An auto-load add-in
        /// is loaded only once all of its own flags are contained in it.
        /// </summary>
        private static AddinDependencies m_loadedDependencies = AddinDependencies.None;
        private static string defaultPowerPacRsAddInFilePath = string.Empty;
        
        /// <summary>
        /// Raised with the new Addin as sender after it is in the list. It is not raised for
        /// candidates dropped during scanning.
        /// </summary>
        public static event EventHandler AddinAdded;

        public static List<Addin> Addins
        {
            get { return m_Addins; }
        }

        /// <summary>
        /// Runs once before the class is first used. It wires the shared "DeactivatePowerPac"
        /// command and the exit and self-deactivation events, so that every way of closing a
        /// PowerPac goes through SetActivePowerPac or removes its close button.
        /// </summary>
        static AddinManager()
        {
            //New PowerPac engine
            CommandBarButton cmdBtn = CommandBarButton.FromID("DeactivatePowerPac");
            cmdBtn.UpdateCommandUI += deactivatePowerPac_UpdateUI;
            cmdBtn.ExecuteCommand += deactivatePowerPac_ExecuteCommand;

            UIEnvironment.Exited += new EventHandler(UIEnvironment_Exited);
            DRAVEVIO.Robotics.RobotStudio.HostedAddInBase.InternalDeactivated += HostedAddInBase_InternalDeactivated;
        }

        /// <summary>
        /// The PowerPac currently active, or null. Only SetActivePowerPac assigns it, and only
        /// after the add-in has accepted activation.
        /// </summary>
        static Addin m_activePowerPac;

        public static Addin ActivePowerPac
        {
            get { return m_activePowerPac; }
        }

        /// <summary>
        /// Set the specified add-in as the active power pack add-in. Current active power pack, if any, will be deactivated
        /// </summary>
        /// <param name="addIn">Reference to the add-in to activate</param>
        public static void SetActivePowerPac(Addin addIn)
        {
            //Do nothing if the addin is already active
            if (m_activePowerPac == addIn)
                return;

            // This one command object is placed on the quick-access toolbar while a PowerPac is
            // active and removed when none is. Its caption names the active add-in.
            CommandBarButton cmdBtn = CommandBarButton.FromID("DeactivatePowerPac");
            if (m_activePowerPac != null)
            {
                try
                {
                    // A false return vetoes the whole switch: the old PowerPac stays active and
                    // the new one is not tried. An exception, however, is only logged, and
                    // deactivation carries on.
                    if (m_activePowerPac.HostedAddIn.InternalDeactivate() == false)
                    {
                        //Addin reject request. Do not go on with the deactivate
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Logger.AddMessage(new ExceptionLogMessage(m_activePowerPac.DisplayName + MainResource.PowerPacInternalError, ex));
                }

                //Restore default ribbon tabs
                foreach (RibbonTab tab in UIEnvironment.RibbonTabs)
                {
                    // Shows the fixed set of built-in tabs and hides every other tab, which
                    // removes any tabs the outgoing PowerPac had shown.
                    switch (tab.Id)
                    {
                        case "Home":
                        case "Modeling":
                        case "Simulation":
                        case "Controller":
                        case "RAPID":
                        case "AddIns":
                        case "ScreenMaker":
                            tab.Visible = true;
                            break;
                        default:
                            tab.Visible = false;
                            break;
                    }
                }

                if (UIEnvironment.QuickAccessToolBar.Controls.Contains(cmdBtn))
                {
                    UIEnvironment.QuickAccessToolBar.Controls.Remove(cmdBtn);
                }

                // Cleared before the new add-in is tried. If that add-in is invalid, refuses or
                // throws, the method returns with no PowerPac active at all.
                m_activePowerPac = null;
            }

            if (addIn != null)
            {
                // With no hosted add-in there is nothing to activate: the failure is logged and
                // no PowerPac is active.
                if (addIn.HostedAddIn == null || addIn.AddInType != AddInType.PowerPac)
                {
                    Logger.AddMessage(new LogMessage(string.Format(MainResource.FailedToActivatePPP, addIn.DisplayName), LogMessageSeverity.Error));
                    return;
                }

                try
                {
                    if (addIn.HostedAddIn.InternalActivate() == false)
                    {
                        //Addin reject request. Do not go on with the activate
                        return;
                    }
                }
                catch (Exception ex)
                {
                    //Error loading the Addin
                    bool hasErrorBeenCaught = addIn.OnLoadException(ex);
                    // OnLoadException reports whether the add-in dealt with the error itself; only
                    // errors it left unhandled are logged here.
                    if (!hasErrorBeenCaught)
                    {
                        Logger.AddMessage(new ExceptionLogMessage(addIn.DisplayName + MainResource.PowerPacInternalError, ex));
                    }
                    return;
                }

                m_activePowerPac = addIn;

                // A display name of "Paint Tool" gives the caption "Close Paint Tool".
                cmdBtn.Caption = "Close " + addIn.DisplayName;
                if (!UIEnvironment.QuickAccessToolBar.Controls.Contains(cmdBtn))
                {
                    UIEnvironment.QuickAccessToolBar.Controls.Add(cmdBtn);
                }
                // Usage is logged only for add-ins that declare a license feature.
                if (!String.IsNullOrEmpty(addIn.LicenseFeature))
                {
                    UsageLogger.Log("ActivatedPP", addIn.LicenseFeature);
                }
            }
        }

        public static Addin[] GetPowerPacs()
        {
            // Returns a new array, so later changes to the add-in list do not show up in it.
            return Addins.FindAll(delegate(Addin addin) 
            {
                return addin.AddInType == AddInType.PowerPac;
            }).ToArray();
        }

        public static Addin FindAddin(string assemblyPath)
        {
            return Addins.Find(delegate(Addin addin)
            {
                // The comparison ignores case but does not normalize paths: "C:\A\x.dll" matches
                // "c:\a\X.DLL", while a relative spelling of the same file does not.
                return string.Compare(addin.AssemblyPath, assemblyPath, true) == 0;
            });
        }

        /// <summary>
        /// Each call adds both resolve handlers again and rescans into the same lists.
        /// </summary>
        public static void Initialize()
        {
            //Register for AssemblyResolve event for loading missing dependencies
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            // Registered before scanning because TryAddAddin reflection-loads candidate
            // assemblies, and their references are resolved through this handler.
            AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += new ResolveEventHandler(CurrentDomain_ReflectionOnlyAssemblyResolve);

            //Scan all add-ins
            foreach (string dir in AppConfiguration.AddinDirectories)
            {
                // Directories are scanned in configuration order. An assembly found again in a
                // later directory is skipped by FindAddin, so the first occurrence wins.
                ScanAddins(dir);
            }

            //Scan add-ins registred in the extension manager
            ScanPackageAddins();

            //Scan for duplicate application IDs
            ScanForDuplicateApplicationIds();

            //Scan for duplicate assembly names. This will potentially slow down the load-times.
            ScanForDuplicateAssemblyNames();

            //Load all enabled add-ins
            foreach (Addin addin in m_Addins.Where(a => a.Enabled))
            {
                // The duplicate-ID pass has already set its DisabledReason values by the time
                // Enabled is read here. EnableAddin catches its own exceptions, so one failing
                // add-in does not stop the rest.
                EnableAddin(addin);
            }
        }

        /// <summary>
        /// Each package component of type AddinWithRsAddin goes through TryAddRsAddin, which skips
        /// an assembly already registered from the add-in directories.
        /// </summary>
        private static void ScanPackageAddins()
        {
            IEnumerable<PackageComponent> paths =
                ExtensionManager.Instance.GetComponentsByType(PackageComponentType.AddinWithRsAddin);
            foreach (PackageComponent path in paths)
            {
                TryAddRsAddin(path.FullPath);
            }
        }

        /// <summary>
        /// Runs three passes in a fixed order: manifests at the top level, then bare DLLs with no
        /// manifest beside them, then one manifest or DLL per subdirectory. A directory that does
        /// not exist is ignored.
        /// </summary>
        private static void ScanAddins(string addinDir)
        {
            if (!Directory.Exists(addinDir)) return;

            // The top-level directory is shared. Its assemblies resolve for every add-in, and
            // EnableAddin never treats it as an add-in's own Ribbon location.
            AddAssemblyDirectory(addinDir, null);

            string[] rsaddins = Directory.GetFiles(addinDir, "*.rsaddin");
            foreach (string rsaddinFile in rsaddins)
            {
                TryAddRsAddin(rsaddinFile);
            }

            string[] dlls = Directory.GetFiles(addinDir, "*.dll");
            foreach (string dlls_file in dlls)
            {
                // "Tool.dll" is skipped when "Tool.rsaddin" lies beside it, because the manifest
                // pass above has already handled it.
                if (!File.Exists(Path.ChangeExtension(dlls_file, ".rsaddin")))
                {
                    //Only try to load dll:s if there is no rsaddin file with the same name.
                    TryAddAddin(dlls_file);
                }
            }

            // A subdirectory is only examined for a file named after it: "Tool\Tool.rsaddin" is
            // preferred over "Tool\Tool.dll", and nothing else in it is scanned. Subdirectories
            // are not added as shared directories.
            string[] ddirs = Directory.GetDirectories(addinDir);
            foreach (string ddir in ddirs)
            {
                string dirname = Path.GetFileName(ddir);
                string rsaddin_file = Path.Combine(ddir, dirname + ".rsaddin");
                string dll_file = Path.Combine(ddir, dirname + ".dll");
                if (File.Exists(rsaddin_file)) TryAddRsAddin(rsaddin_file);
                else if (File.Exists(dll_file)) TryAddAddin(dll_file);
            }
        }

        /// <summary>
        /// Decides whether a file is a managed assembly by reading just enough of its PE header to
        /// reach the data directory table, without loading the file.
        /// </summary>
        private static bool IsDotNetAssembly(string filePath)
        {
            uint PE_HeaderOffset;
            uint PE_Signature;
            ushort Machine;
            ushort NumberOfSections;
            uint CreationTimestamp;
            uint ptrToSymbolTable;
            uint numOfSymbols;
            ushort OptHeaderSize;
            ushort Characteristics;

            uint[] DataDirectory = new uint[16];
            uint[] DataDirectorySize = new uint[16];

            Stream binFile = null;
            BinaryReader peFileReader = null;
            try
            {
                binFile = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                peFileReader = new BinaryReader(binFile);

                // In the PE format, offset 0x3c of the DOS header holds the file offset of the PE
                // signature.
                binFile.Position = 0x3c;
                PE_HeaderOffset = peFileReader.ReadUInt32();

                binFile.Position = PE_HeaderOffset;
                PE_Signature = peFileReader.ReadUInt32();

                // These COFF header values are not used afterwards. Reading them only moves the
                // stream to the start of the optional header.
                Machine = peFileReader.ReadUInt16();
                NumberOfSections = peFileReader.ReadUInt16();
                CreationTimestamp = peFileReader.ReadUInt32();
                ptrToSymbolTable = peFileReader.ReadUInt32();
                numOfSymbols = peFileReader.ReadUInt32();
                OptHeaderSize = peFileReader.ReadUInt16();
                Characteristics = peFileReader.ReadUInt16();
                // The optional header follows the 20-byte COFF header. Its data directory table
                // starts 96 bytes in for a 32-bit (PE32) image and 112 bytes in for a 64-bit
                // (PE32+, magic 0x20b) one, whose image base and stack and heap sizes are wider.
                // The position is taken before the magic is read. Positions are cast to ushort,
                // so a header past 65535 bytes overflows and the method returns false.
                ushort ptrToDataDirectory = Convert.ToUInt16(Convert.ToUInt16(binFile.Position) + (peFileReader.ReadUInt16() == 0x20b ? 112 : 96));

                binFile.Position = ptrToDataDirectory;
                // Reads entries 0 to 14 as address and size pairs. In the PE format entry 14 is
                // the CLR runtime header, so a nonzero address means a managed image.
                for (int i = 0; i < 15; i++)
                {
                    DataDirectory[i] = peFileReader.ReadUInt32();
                    DataDirectorySize[i] = peFileReader.ReadUInt32();
                }

                if (DataDirectory[14] == 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // The file is closed on every path. Any read failure, such as a missing file, a
                // short file or an offset past the end, ends in the false below.
                if (binFile != null)
                    binFile.Close();
            }

            return false;
        }

        /// <summary>
        /// Finds DLL file names that appear in more than one searched directory, because the
        /// resolve handlers load whichever copy they meet first.
        /// </summary>
        private static void ScanForDuplicateAssemblyNames()
        {
            try
            {
                //Get full paths to all candidate assemblies
                Dictionary<string, List<string>> asses = new Dictionary<string, List<string>>();

                // Directories are deduplicated without regard to case. Bin32 is added first, so
                // its copy is listed first in each group.
                Dictionary<string, string> dirs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                //Add bin32 first...
                dirs.Add(AppConfiguration.Bin32Directory, "");
                //...then Addin-directories
                foreach (string dir in GetAssemblyDirectories())
                {
                    if (!dirs.ContainsKey(dir))
                        dirs.Add(dir, "");
                }

                foreach (string dir in dirs.Keys)
                {
                    string[] files = Directory.GetFiles(dir, "*.dll");
                    foreach (string filePath in files)
                    {
                        string file = Path.GetFileName(filePath);
                        List<string> paths;
                        // Grouped by file name only: "Util.dll" in Bin32 and in an add-in folder
                        // becomes one key with two paths.
                        if (!asses.TryGetValue(file, out paths))
                        {
                            paths = new List<string>();
                            asses.Add(file, paths);
                        }
                        paths.Add(filePath);
                    }
                }

                bool first = true;
                foreach (KeyValuePair<string, List<string>> tmpAss in asses)
                {
                    // Only the first path of a group is checked for being managed, so same-named
                    // native DLLs are not reported.
                    if (tmpAss.Value.Count > 1 && IsDotNetAssembly(tmpAss.Value[0]))
                    {
                        // A Production build writes to the application log. Other builds write to
                        // the user-visible log, with the header message emitted once before the
                        // first group.
                        if (ApiConfiguration.BuildTag == "Production")
                            ApplicationLogger.LogError("Duplicate assemblies: " + string.Join(";", tmpAss.Value));
                        else
                        {
                            if (first)
                            {
                                Logger.AddMessage(new LogMessage(String.Format("Add-In assemblies, and their referenced assemblies must have unique names. Duplicates found:"), LogMessageSeverity.Error));
                                first = false;
                            }
                            foreach (string dup in tmpAss.Value)
                                Logger.AddMessage(new LogMessage(dup, LogMessageSeverity.Warning));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Among enabled add-ins sharing a non-empty ApplicationId, keeps the highest version and
        /// gives every other member a DisabledReason.
        /// </summary>
        private static void ScanForDuplicateApplicationIds()
        {
            var groups = m_Addins.Where(a => a.Enabled && !string.IsNullOrEmpty(a.ApplicationId)).GroupBy(a => a.ApplicationId);
            foreach (IGrouping<string, Addin> group in groups.Where(group => group.Count() > 1))
            {
                Addin addinWithHighestversion;

                try
                {
                    // If any version string in the group fails to parse, the whole group is
                    // ordered as text instead. For "1.9" and "1.10", Version ordering picks 1.10,
                    // while text ordering picks "1.9" because '9' sorts after '1'.
                    addinWithHighestversion = group.OrderBy(a => new Version(a.DisplayVersion)).Last();
                }
                catch
                {
                    addinWithHighestversion = group.OrderBy(a => a.DisplayVersion).Last();
                }

                string message = string.Format(MainResource.DuplicateAddinMsg, group.Key);

                // The losing entries stay in m_Addins and carry the message; it is logged once per
                // group.
                foreach (Addin addin in group.Except(new[] {addinWithHighestversion}))
                    addin.DisabledReason = message;

                Logger.AddMessage(message);
            }
        }

        /// <summary>
        /// Try to add a RobotStudio add-in to the collection of add-ins
        /// </summary>
        /// <param name="rsaddinPath">The file path of the add-in</param>
        public static void TryAddRsAddin(string rsaddinPath)
        {
            // Any failure below is caught at the end and logged with the manifest's file name, and
            // the add-in is then not added. Failures include a schema violation, a missing
            // required element, and bool, enum or version text that does not parse.
            try
            {
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                readerSettings.NameTable = new NameTable();
                //Load the xsd
                using (XmlTextReader xsdReader = new XmlTextReader(Path.Combine(AppConfiguration.DataDirectory, "Schemas\\RobotStudioAddin.xsd")))
                    readerSettings.Schemas.Add("urn:abb-robotics-robotstudio-addin", xsdReader);
                // The document is validated against the schema while it is read, so a
                // non-conforming manifest throws during Load.
                readerSettings.ValidationType = ValidationType.Schema;


                //Create parser Context
                XmlNamespaceManager nsManager = new XmlNamespaceManager(readerSettings.NameTable);
                // Maps unprefixed elements to the schema namespace, so a manifest that omits the
                // namespace declaration still parses in it.
                nsManager.AddNamespace("", "urn:abb-robotics-robotstudio-addin");
                XmlParserContext xmlContext = new XmlParserContext(readerSettings.NameTable, nsManager, "", XmlSpace.Default);

                //Parse the document
                XmlDocument doc = new XmlDocument();
                using (XmlReader reader = XmlReader.Create(rsaddinPath, readerSettings, xmlContext))
                    doc.Load(reader);

                //Create traversel context (use same namespaces so we do not have to mess with another namespace variable)
                nsManager.AddNamespace("ns", "urn:abb-robotics-robotstudio-addin");

                // App Id
                string applicationId = null;
                XmlNode appIdNode = doc.SelectSingleNode("/ns:RobotStudioAddIn/ns:ApplicationId", nsManager);
                if (appIdNode != null)
                {
                    applicationId = appIdNode.InnerText.Trim();
                }

                //Get the assembly directories
                List<String> assemblyDirectories = new List<string>();
                XmlNode xmlNode = doc.SelectSingleNode("/ns:RobotStudioAddIn/ns:Assembly/ns:FileName", nsManager);
                // FileName is required; if it is missing, InnerText throws and the manifest fails.
                string fileName = xmlNode.InnerText.Trim();
                string folder = Path.GetDirectoryName(rsaddinPath);
                // The manifest's folder comes first in the directory list, so FindImage and the
                // Ribbon lookup try it before any Path entry.
                assemblyDirectories.Add(folder);  //The first folder is the same as the rsaddin.
                string assPath = Path.Combine(folder, fileName);
                XmlNodeList addinPaths = doc.SelectNodes("/ns:RobotStudioAddIn/ns:Assembly/ns:Path", nsManager);
                foreach (XmlNode xmlPath in addinPaths)
                {
                    string path = ParsePath(xmlPath.InnerText.Trim());
                    if (!Path.IsPathRooted(path))
                        path = Path.GetFullPath(Path.Combine(folder, path));
                    assemblyDirectories.Add(path);
                    // assPath keeps moving to the next Path entry until a candidate exists, so the
                    // first location holding the file wins. With FileName "Tool.dll" absent beside
                    // the manifest and Path entries "bin" then "lib", it becomes "bin\Tool.dll" if
                    // that exists, otherwise "lib\Tool.dll". Every Path entry is still added as a
                    // directory.
                    if (!File.Exists(assPath))
                        assPath = Path.Combine(path, fileName);
                }

                //Make shure we have an assembly
                if (!File.Exists(assPath))
                    throw new FileNotFoundException(String.Format("Assembly specified in {0} not found: {1}", rsaddinPath, assPath), assPath);


                // An assembly already registered from an earlier scan is skipped silently, with no
                // event and no log.
                if (FindAddin(assPath) != null)
                {
                    //Assembly already exist in current environment
                    return;
                }
                // Addin Entrypoint
                xmlNode = doc.SelectSingleNode("/ns:RobotStudioAddIn/ns:Assembly/ns:Entrypoint", nsManager);
                // A missing Entrypoint becomes an empty string; only the PowerPac check further
                // down rejects that.
                string entrypoint = xmlNode == null ? string.Empty : xmlNode.InnerText.Trim();
                Addin addin = new Addin(assPath, entrypoint, Path.GetFileName(rsaddinPath));
                addin.ApplicationId = applicationId;
                XmlElement addinRoot = doc.SelectSingleNode("/ns:RobotStudioAddIn", nsManager) as XmlElement;
                // Stores a default AutoLoad option keyed by the assembly name, for example
                // "GeneralAddins.Tool.AutoLoad". A missing or non-boolean autoLoad attribute makes
                // bool.Parse throw, and the add-in is dropped.
                Options.SetDefaultValue("RobotStudio", "GeneralAddins." + Path.GetFileNameWithoutExtension(assPath) + ".AutoLoad",
                                        bool.Parse(addinRoot.GetAttribute("autoLoad")));
                // License Feature
                xmlNode = doc.SelectSingleNode("/ns:RobotStudioAddIn/ns:LicenseFeature", nsManager);
                if (xmlNode != null)
                {
                    string licenseFeature = xmlNode.InnerText.Trim();
                    addin.LicenseFeature = licenseFeature;
                    // An empty feature element counts as licensed.
                    bool validLicense = string.IsNullOrEmpty(licenseFeature) ||
                                        LicenseValidator.IsValidLicenseAvailable(licenseFeature);
                    if (!validLicense)
                    {
                        LicenseInformation li;
                        // Try to install trial license if specified
                        XmlNode trialLicense =
                            doc.SelectSingleNode("/ns:RobotStudioAddIn/ns:TrialLicenseFile", nsManager);
                        // A trial license is installed only when the validator has no information
                        // for the feature at all. Validity is checked again after a successful
                        // install.
                        if ((trialLicense != null) && !LicenseValidator.GetLicenseInformation(licenseFeature, out li))
                        {
                            string trialLicensePath = ParsePath(trialLicense.InnerText.Trim());
                            if (File.Exists(trialLicensePath))
                            {
                                if (LicenseValidator.InstallLicense(File.ReadAllBytes(trialLicensePath), out li, true))
                                {
                                    validLicense = LicenseValidator.IsValidLicenseAvailable(licenseFeature);
                                }
                                else
                                {
                                    Logger.AddMessage(new LogMessage(
                                                          string.Format("{0}: Failed to install trial license: {1}",
                                                                        addin.DisplayName,
                                                                        LicenseValidator.GetLastError()),
                                                          LogMessageSeverity.Warning));
                                }
                            }
                        }
                    }
                    if (!validLicense)
                    {
                        // The add-in is still registered, but it carries this reason. Each later
                        // failing check overwrites DisabledReason, so the last failing check's
                        // message is the one kept.
                        addin.DisabledReason = string.Format(MainResource.FailedToAcquireFeature, xmlNode.InnerText);
                    }
                }
                // Platform
                xmlNode = doc.SelectSingleNode("/ns:RobotStudioAddIn/ns:Platform", nsManager);
                if (xmlNode != null)
                {
                    // The text must match exactly, including case. Any other value sets no reason.
                    switch (xmlNode.InnerText)
                    {
                        case "Any":
                            break;
                        case "x86":
                            if (Environment.Is64BitProcess)
                            {
                                addin.DisabledReason = MainResource.x64NotSupported;
                            }
                            break;
                        case "x64":
                            if (!Environment.Is64BitProcess)
                            {
                                addin.DisabledReason = MainResource.x86NotSupported;
                            }
                            break;
                    }
                }
                else if (Environment.Is64BitProcess && !rsaddinPath.StartsWith(AppConfiguration.BinDirectory))
                {
                    addin.DisabledReason = MainResource.x64NotSupported;
                }
                // Minimum host version
                xmlNode = doc.SelectSingleNode("/ns:RobotStudioAddIn/ns:MinimumHostVersion", nsManager);
                if (xmlNode != null)
                {
                    // Version text needs two to four numeric parts; anything else throws, and the
                    // add-in is dropped.
                    Version minimumHostVersion = new Version(xmlNode.InnerText);
                    // A minimum of "7.2" disables the add-in on a host whose assembly version is
                    // 7.1.0.0.
                    if (minimumHostVersion > Assembly.GetExecutingAssembly().GetName().Version)
                    {
                        addin.DisabledReason = string.Format(MainResource.RequiredVersionMsg,
                                                             minimumHostVersion.ToString());
                    }
                }
                // Maximum host version
                xmlNode = doc.SelectSingleNode("/ns:RobotStudioAddIn/ns:MaximumHostVersion", nsManager);
                if (xmlNode != null)
                {
                    Version maximumHostVersion = new Version(xmlNode.InnerText);
                    if (maximumHostVersion < Assembly.GetExecutingAssembly().GetName().Version)
                    {
                        addin.DisabledReason = string.Format(MainResource.RequiredVersionMsg1,
                                                             maximumHostVersion.ToString());
                    }
                }
                // Version info from assembly
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(assPath);
                // The file version resource supplies these values first; DisplayVersion and
                // Description elements in the manifest override them below.
                addin.DisplayVersion = fvi.FileVersion;
                addin.Description = fvi.FileDescription;
                // Display name
                xmlNode = doc.SelectSingleNode("/ns:RobotStudioAddIn/ns:DisplayName", nsManager);
                if (xmlNode != null) addin.DisplayName = xmlNode.InnerText;
                // Version
                xmlNode = doc.SelectSingleNode("/ns:RobotStudioAddIn/ns:DisplayVersion", nsManager);
                if (xmlNode != null) addin.DisplayVersion = xmlNode.InnerText;
                // Description
                xmlNode = doc.SelectSingleNode("/ns:RobotStudioAddIn/ns:Description", nsManager);
                if (xmlNode != null) addin.Description = xmlNode.InnerText;
                // Image
                xmlNode = doc.SelectSingleNode("/ns:RobotStudioAddIn/ns:Image", nsManager);
                if (xmlNode != null)
                {
                    addin.Image = FindImage(xmlNode.InnerText, assemblyDirectories);
                }
                // Start Page
                xmlNode = doc.SelectSingleNode("/ns:RobotStudioAddIn/ns:StartPage", nsManager);
                if (xmlNode != null)
                {
                    // When StartPage is present, its show attribute is required and must parse as
                    // a bool.
                    addin.StartPageShow = bool.Parse(xmlNode.Attributes["show"].Value);
                }
                // Dependencies
                xmlNode = doc.SelectSingleNode("/ns:RobotStudioAddIn/ns:Dependencies", nsManager);
                // Dependencies is required. Enum.Parse also accepts a comma-separated list such as
                // "Station, Online".
                addin.Dependencies = (AddinDependencies)Enum.Parse(typeof(AddinDependencies), xmlNode.InnerText);
                //Dependancy to Station engine should prevent loading for features that is not distributed with this product
                if (addin.Dependencies.HasFlag(AddinDependencies.Station))
                {
                    // A Station-dependent add-in needs the BasicPlus level, or the Basic level
                    // with one of two listed application IDs. Otherwise the method returns without
                    // registering it and without logging.
                    bool isSupported = (AppConfiguration.FeatureLevel == FeatureLevel.BasicPlus)
                        || ((AppConfiguration.FeatureLevel == FeatureLevel.Basic)
                            && ((addin.ApplicationId == "com.abb.in.palletizingpowerpac")
                                || (addin.ApplicationId == "com.abb.in.paintingpowerpac2")));
                    if (!isSupported)
                        return;
                }
                // Add-In type
                xmlNode = doc.SelectSingleNode("/ns:RobotStudioAddIn/ns:AddInType", nsManager);
                addin.AddInType = (AddInType)Enum.Parse(typeof(AddInType), xmlNode.InnerText);
                // A PowerPac must name an entry point. Without one it is logged as an error and
                // not registered.
                if (addin.AddInType == AddInType.PowerPac && string.IsNullOrEmpty(addin.EntryPoint))
                {
                    Logger.AddMessage(
                        new LogMessage(addin.DisplayName + ": " + MainResource.PowerPacAddinEntrypointMsg,
                                       LogMessageSeverity.Error));
                    return;
                }
                // Document provider
                xmlNode = doc.SelectSingleNode("/ns:RobotStudioAddIn/ns:DocumentProviders/ns:Path", nsManager);
                // A missing element yields an empty string, which ParsePath returns unchanged
                // because the split produces no parts.
                addin.DocumentProviderPath = ParsePath(xmlNode == null ? string.Empty : xmlNode.InnerText.Trim());

                if (addin.AddInType != AddInType.Internal)
                {
                    UsageLogger.Log("AddinAdded", addin.DisplayName, addin.AddInType.ToString());
                }

                // Registration happens only after every check has passed. The add-in's directories
                // are attached afterwards, and only then is AddinAdded raised.
                m_Addins.Add(addin);
                foreach (string tmpPath in assemblyDirectories)
                    AddAssemblyDirectory(tmpPath, addin);
                if (AddinAdded != null)
                    AddinAdded(addin, EventArgs.Empty);
            }
            catch (Exception e)
            {
                Logger.AddMessage(new ExceptionLogMessage(MainResource.FailedToLoad + Path.GetFileName(rsaddinPath), e));
            }
        }

        /// <summary>
        /// Enable add-in. Load all dependencies
        /// </summary>
        /// <param name="addin"></param>
        private static void EnableAddin(Addin addin)
        {
            // Exceptions from any step are logged with the add-in's name and version, and the
            // remaining steps are skipped.
            try
            {
                // Document providers
                if (!String.IsNullOrEmpty(addin.DocumentProviderPath) &&
                    File.Exists(addin.DocumentProviderPath))
                {
                    IEnumerable<DocumentProvider> providers = DocumentManager.LoadProviders(addin.DocumentProviderPath);
                    foreach (DocumentProvider provider in providers)
                    {
                        // Each loaded provider is marked non-persistent and appended to the global
                        // provider list.
                        provider.Persistent = false;
                        DocumentManager.Providers.Add(provider);
                        FileSystemDocumentProvider fsdp = provider as FileSystemDocumentProvider;
                        if (fsdp != null)
                        {
                            // A file-system provider with Id "Library" makes "%Library%" map to
                            // its Url.
                            PimDocumentManager.AddPathMapping("%" + fsdp.Id + "%", fsdp.Url);
                        }
                    }
                }
                // Add a button in the add-in tab for the power pac
                if (addin.AddInType == AddInType.PowerPac)
                {
                    string ppName = addin.DisplayName;
                    // One button per PowerPac goes in the AddIns tab. Tag links the button back to
                    // its add-in for the UI handlers and for ActivateDefaultPowerPac's lookup.
                    CommandBarButton cmdBtn = new CommandBarButton("", ppName);
                    cmdBtn.DefaultEnabled = true;
                    cmdBtn.HelpText = MainResource.ActivateOrDeactivatePP + addin.DisplayName;
                    cmdBtn.Image = addin.Image;
                    cmdBtn.Tag = addin;
                    cmdBtn.UpdateCommandUI += new UpdateCommandUIEventHandler(btn_PowerPacStartUpdateCommandUI);
                    cmdBtn.ExecuteCommand += new ExecuteCommandEventHandler(btn_PowerPacStartExecuteCommand);
                    cmdBtn.TrackCommandBarControl += new TrackCommandBarControlEventHandler(btn_PowerPacStartTrackCommandBarControl);
                    UIEnvironment.RibbonTabs["AddIns"].Groups["PowerPacs"].Controls.Add(cmdBtn);
                }

                //Add the command bar controls that are defined in an external xml file.
                foreach (string dir in addin.AssemblyDirectories.Except(m_SharedAssemblyDirectories))
                {
                    // Shared directories are excluded. Only the first remaining directory that has
                    // a Ribbon subfolder is used; the break below stops the search there.
                    string ribbonPath = Path.Combine(dir, "Ribbon");

                    if (Directory.Exists(ribbonPath))
                    {
                        List<CommandBarControl> controls = new List<CommandBarControl>();
                        try
                        {
                            // Controls collected before a failure stay in the list and are still
                            // routed below.
                            CommandLoader.Load(ribbonPath, controls);
                        }
                        catch (Exception ex)
                        {
                            // Schema or ApplicationException errors are logged under the add-in's
                            // name; any other error goes to the application log. Both cases set
                            // DisabledReason.
                            if (ex is System.Xml.Schema.XmlSchemaValidationException ||
                                ex is ApplicationException)
                            {
                                //Something wrong with the xml file
                                var errorMessage = string.Format(MainResource.AddinFailedToLoadControls, addin.DisplayName);
                                Logger.AddMessage(new ExceptionLogMessage(errorMessage, ex));
                                addin.DisabledReason = errorMessage;
                            }
                            else
                            {
                                //Probably error about adding the command bar control to the ribbon
                                ApplicationLogger.LogException(ex);
                                addin.DisabledReason = ex.Message;
                            }
                        }

                        foreach (CommandBarButton button in controls
                                                                .OfType<CommandBarButton>()
                                                                .Where(btn => btn.DefaultEnabled))
                        {
                            // Only buttons that are enabled by default are routed to the add-in.
                            addin.AddRoutedCommand(button);
                        }
                        break;
                    }
                }

                // Try to load the add-in if autoLoad is enabled
                if (addin.AutoLoad && addin.AddInType != AddInType.PowerPac && (addin.Dependencies & m_loadedDependencies) == addin.Dependencies)
                {
                    // Only non-PowerPac add-ins that have AutoLoad set and all dependency flags
                    // available are loaded now. The others wait for DependenciesLoaded or, for
                    // PowerPacs, for a button click.
                    addin.TryLoad();
                }
            }
            catch (Exception ex)
            {
                Logger.AddMessage(new ExceptionLogMessage(MainResource.FailedToLoad + addin.DisplayName + " " + addin.DisplayVersion, ex));
            }
        }

        private static string ParsePath(string pathString)
        {
            // A string like "$ProgramFiles$\Tools\Addin" splits into two parts. A 64-bit process
            // maps ProgramFiles to ProgramFilesX86, giving that folder combined with
            // "Tools\Addin". Any other part count returns the input unchanged.
            string[] container = pathString.Split("$".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            if (container.Length == 2)
            {
                string specialFolder = container[0];
                if (Environment.Is64BitProcess)
                {
                    if (specialFolder == "ProgramFiles")
                        specialFolder = "ProgramFilesX86";
                    if (specialFolder == "CommonProgramFiles")
                        specialFolder = "CommonProgramFilesX86";
                }
                // An unknown folder name makes Enum.Parse throw, and the exception propagates to
                // the caller.
                Environment.SpecialFolder folder = (Environment.SpecialFolder)Enum.Parse(typeof(Environment.SpecialFolder), specialFolder);
                pathString = Path.Combine(Environment.GetFolderPath(folder), container[1].Trim('\\', '/'));
            }
            return pathString;
        }

        /// <summary>
        /// Try to load add-in from assembly path.
        /// This is a fall back if no rsaddin file is found.
        /// </summary>
        /// <param name="assemblyPath">The assembly file to add</param>
        public static void TryAddAddin(string assemblyPath)
        {
            // Registers a bare assembly only when it contains a static AddinMain method. A path
            // that is already known or does not exist is ignored.
            if (FindAddin(assemblyPath) != null)
            {
                //Assembly already exist in current environment
                return;
            }

            if (!File.Exists(assemblyPath))
            {
                return;
            }

            // A 64-bit process accepts only paths containing "Bin64" (case-insensitive), plus the
            // five assembly names listed below.
            if (Environment.Is64BitProcess && assemblyPath.IndexOf("Bin64", StringComparison.InvariantCultureIgnoreCase) == -1)
            {
                string name = Path.GetFileNameWithoutExtension(assemblyPath);
                if (name != "InstructionTemplates" && name != "MultiMove" && name != "SafeMove2AddIn" && name != "VisualSafeMove2" && name != "EPSAddin")
                    return;
            }

            Addin addin = null;
            // Any failure in this block, such as a file that is not a managed assembly, removes
            // the add-in again without logging.
            try
            {
                addin = new Addin(assemblyPath);
                // Registered before reflection so that its directory, attached next, is among
                // those GetAssemblyDirectories can return to the reflection-only resolve handler,
                // as long as the add-in counts as enabled.
                m_Addins.Add(addin);

                //Add path for add-in assemblies
                AddAssemblyDirectory(Path.GetDirectoryName(assemblyPath), addin);

                //Reflect on assembly to search for the required AddinMain method
                Assembly ass = Assembly.ReflectionOnlyLoadFrom(assemblyPath);
                Type[] types = null;
                try
                {
                    types = ass.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // When some types fail to load, the exception still carries the array of types
                    // that did load.
                    types = ex.Types;
                }

                MethodInfo method = null;
                foreach (Type t in types)
                {
                    // The first type with a static AddinMain method, public or not, is taken as
                    // the entry point.
                    method = t.GetMethod("AddinMain", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                    if (method != null)
                    {
                        break;
                    }
                }

                //No entry point found. This is not an Add-In
                if (method == null)
                {
                    // No entry point means this is not an add-in: it is removed and no event is
                    // raised.
                    m_Addins.Remove(addin);
                    return;
                }

                //Check components used by this Add-In
                AssemblyName[] refAsses = ass.GetReferencedAssemblies();
                // Dependency flags come from the names of referenced assemblies. The first name
                // sets Station, and the four names in the second test set Online.
                foreach (AssemblyName refAss in refAsses)
                {
                    if (refAss.Name == @"ABB.Robotics.RobotStudio.Stations") addin.Dependencies |= AddinDependencies.Station;
                    if (refAss.Name == @"ABB.Robotics.RobotStudio.Controllers" || refAss.Name == @"RobotStudio.Services.RobApi" || refAss.Name == @"ABB.Robotics.Controllers" || refAss.Name == @"ABB.Robotics.Controllers.PC") addin.Dependencies |= AddinDependencies.Online;
                }

                // Below the BasicPlus level, a Station-dependent assembly is kept only for the two
                // names checked below.
                if (addin.Dependencies.HasFlag(AddinDependencies.Station) && ValleTia.GUISupport.AppConfiguration.FeatureLevel != ValleTia.GUISupport.FeatureLevel.BasicPlus)
                {
                    //Station limited version. Disable add-in if not limited version supported
                    string name = Path.GetFileNameWithoutExtension(assemblyPath);
                    if (name != "SafeMove2AddIn" && name != "VisualSafeMove2")
                    {
                        m_Addins.Remove(addin);
                        return;
                    }
                }

                //Set addin version info
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(assemblyPath);
                // A bare assembly gets its version and description only from its file version
                // resource.
                addin.DisplayVersion = fvi.FileVersion;
                addin.Description = fvi.FileDescription;

                if(addin.AddInType != AddInType.Internal)
                {
                    UsageLogger.Log("AddinAdded", addin.DisplayName, addin.AddInType.ToString());
                }

                if (AddinAdded != null)
                    AddinAdded(addin, EventArgs.Empty);
            }
            catch (Exception)
            {
                //Could not load Addin. Remove it
                if (addin != null) m_Addins.Remove(addin);
            }
        }

        /// <summary>
        /// Only runs at the BasicPlus level. Picks the configured default PowerPac and triggers it
        /// through its ribbon button.
        /// </summary>
        public static void ActivateDefaultPowerPac()
        {
            if (AppConfiguration.FeatureLevel != FeatureLevel.BasicPlus)
                return;

            string defaultFileName = Options.GetValue("RobotStudio", "PowerPac.Default") as string;
            string defaultAssPath = Options.GetValue("RobotStudio", "PowerPac.AutoStart") as string;

            Addin addin = null;
            if (defaultFileName != null && !string.IsNullOrEmpty(defaultFileName))
            {
                // The PowerPac.Default option, matched by file name, takes precedence;
                // PowerPac.AutoStart, matched by assembly path, is used only when Default is
                // empty.
                addin = Addins.FirstOrDefault(a => string.Equals(a.FileName, defaultFileName, StringComparison.InvariantCultureIgnoreCase));
                if (addin == null)
                    Logger.AddMessage(new LogMessage("The default PowerPac '" + defaultFileName + "' was not found.", LogMessageSeverity.Error));
            }
            else if (!string.IsNullOrEmpty(defaultAssPath))
            {
                addin = Addins.FirstOrDefault(a => string.Equals(a.AssemblyPath, defaultAssPath, StringComparison.OrdinalIgnoreCase));
            }

            // A missing add-in, or one that is not a PowerPac, ends the call silently. A disabled
            // one is reported below.
            if (addin == null || addin.AddInType != AddInType.PowerPac)
                return;

            if (!string.IsNullOrEmpty(addin.DisabledReason))
            {
                Logger.AddMessage(new LogMessage(addin.DisplayName + ": " + addin.DisabledReason, LogMessageSeverity.Error));
                return;
            }

            // Finds the button EnableAddin created for this add-in by its Tag.
            CommandBarButton btn = UIEnvironment.RibbonTabs["AddIns"].Groups["PowerPacs"].Controls.OfType<CommandBarButton>()
                .FirstOrDefault(b => b.Tag == addin);

            if (btn != null)
            {
                // The click is posted to the current SynchronizationContext, so it runs later
                // through the normal command path. This needs a non-null context on the calling
                // thread.
                SynchronizationContext.Current.Post(_ => btn.Execute(), null);
            }
        }

        /// <summary>
        /// Merges new flags into the loaded set and re-runs auto-loading only when the set grew.
        /// With Station already loaded, reporting Station again does nothing, while reporting
        /// Online triggers AutoLoadAddins.
        /// </summary>
        internal static void DependenciesLoaded(AddinDependencies d)
        {
            AddinDependencies org = m_loadedDependencies;
            m_loadedDependencies |= d;
            if (m_loadedDependencies != org)
            {
                AutoLoadAddins();
            }
        }

        /// <summary>
        /// Takes the close-PowerPac command off the quick-access toolbar when the UI exits.
        /// </summary>
        private static void UIEnvironment_Exited(object sender, EventArgs e)
        {
            //Remove the deactivate PowerPac button on exit
            CommandBarButton cmdBtn = CommandBarButton.FromID("DeactivatePowerPac");
            if (UIEnvironment.QuickAccessToolBar.Controls.Contains(cmdBtn))
            {
                UIEnvironment.QuickAccessToolBar.Controls.Remove(cmdBtn);
            }
        }

        #region Powerpac UI eventhandlers

        private static void btn_PowerPacStartUpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            Addin addin = ((CommandBarButton)sender).Tag as Addin;

            // The button shows as checked while its add-in is the active PowerPac.
            e.Checked = m_activePowerPac == addin;
            //Disable all buttons if startup failed
            if (!addin.Enabled)
            {
                e.Enabled = false;
            }
            else if (!addin.Loaded)
            {
                //Allow tracking in case we need to report a disabled reason
                e.Enabled = true;  
            }
            else
            {
                //Check button enabled
                string reason;
                if (e.Checked)
                {   
                    // For a loaded add-in, the hosted add-in decides whether deactivating or
                    // activating is allowed now. The reason is not used here; the track handler
                    // reports it.
                    e.Enabled = addin.HostedAddIn.CanDeactivate(out reason);
                }
                else
                {
                    e.Enabled = addin.HostedAddIn.CanActivate(out reason);
                }
            }
        }

        /// <summary>
        /// Supplies the disabled-reason text for the button: the add-in's own DisabledReason if it
        /// is not enabled, otherwise the hosted add-in's refusal reason.
        /// </summary>
        private static void btn_PowerPacStartTrackCommandBarControl(object sender, TrackCommandBarControlEventArgs e)
        {
            Addin addin = ((CommandBarButton)sender).Tag as Addin;

            //Report if this addin is enabled as documents contained in the package might
            //fail to be loaded at script startup if the addin is not loaded correctly
            if (!addin.Enabled)
            {
                e.DisabledReason = addin.DisabledReason;
                return;
            }

            // Powerpac might not have been successfully loaded
            if (addin.HostedAddIn != null)
            {
                string reason;
                if (addin == ActivePowerPac)
                {
                    addin.HostedAddIn.CanDeactivate(out reason);
                }
                else
                {
                    addin.HostedAddIn.CanActivate(out reason);
                }
                e.DisabledReason = reason;
            }
        }

        /// <summary>
        /// Toggles the clicked PowerPac. If it is not loaded yet, it is loaded first, along with
        /// the managers its dependencies need.
        /// </summary>
        private static void btn_PowerPacStartExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            Addin addin = ((CommandBarButton)sender).Tag as Addin;
            if (!addin.Loaded)
            {
                if ((addin.Dependencies & AddinDependencies.Online) != 0)
                {
                    // The managers matching the declared dependency flags are initialized before
                    // TryLoad, so the add-in finds them when it starts.
                    RobotStudioInit.InitializeOnlineManager();
                }
                if ((addin.Dependencies & AddinDependencies.Station) != 0)
                {
                    RobotStudioInit.InitializeStationManager();
                }

                //Try load the Addin
                addin.TryLoad();

                //Check if the addin can be activated
                string deactivatedMessage;
                // If HostedAddIn is still null after TryLoad, control falls through, and
                // SetActivePowerPac logs the activation failure.
                if (addin.HostedAddIn != null && !addin.HostedAddIn.CanActivate(out deactivatedMessage))
                {
                    Logger.AddMessage(new LogMessage(MainResource.CouldNotActivate + addin.DisplayName + " (" + deactivatedMessage + ")", LogMessageSeverity.Warning));
                    return;
                }
            }

            // Clicking the active PowerPac deactivates it; clicking another one switches to it.
            if (addin == ActivePowerPac)
            {
                SetActivePowerPac(null);
            }
            else
            {
                SetActivePowerPac(addin);
                UsageLogger.Log("ActivatedPP", addin.DisplayName);
            }
        }
        #endregion

        private static void deactivatePowerPac_UpdateUI(object sender, UpdateCommandUIEventArgs e)
        {
            string reason;
            // The && keeps CanDeactivate from being called when no PowerPac is active.
            e.Enabled = ActivePowerPac != null && ActivePowerPac.HostedAddIn.CanDeactivate(out reason);
        }

        private static void deactivatePowerPac_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            SetActivePowerPac(null);
        }

        /// <summary>
        /// Raised when a hosted add-in deactivates itself. This clears the active PowerPac,
        /// restores the default tabs and removes the close button.
        /// </summary>
        private static void HostedAddInBase_InternalDeactivated(object sender, EventArgs e)
        {
            SetActivePowerPac(null);
        }

        /// <summary>
        /// Try to find missing dependant assemblies in the RobotStudio add-in folders
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        /// <returns>The missing assembly, or null if not found</returns>
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Searches GetAssemblyDirectories for "<simple name>.dll" and ignores version and
            // culture. A null return lets the runtime report the failure.
            Assembly missingAss = null;
            AssemblyName missingAssName = new AssemblyName(args.Name);
            List<string> duplicateAssemblies = new List<string>();
            foreach (string dir in GetAssemblyDirectories())
            {
                string candidateAssFile = Path.Combine(dir, missingAssName.Name + ".dll");
                if (File.Exists(candidateAssFile))
                {
                    try
                    {
                        // The first file that loads wins. Later matches are only collected, so
                        // duplicates can be reported.
                        if (missingAss == null)
                        {
                            missingAss = Assembly.LoadFrom(candidateAssFile);
                        }
                        duplicateAssemblies.Add(candidateAssFile);
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogException("AssemblyResolve - Failed to load Assembly '" + missingAssName.Name + "'", ex);
                    }
                }
            }

            // A Production build logs duplicates to the application log; other builds show them in
            // the user-visible log.
            if (duplicateAssemblies.Count > 1)
            {
                if (ApiConfiguration.BuildTag == "Production")
                    ApplicationLogger.LogError("AssemblyResolve - duplicate assemblies found: " + string.Join(";", duplicateAssemblies));
                else
                {
                    Logger.AddMessage(new LogMessage(String.Format("AssemblyResolve - Add-In assemblies, and their referenced assemblies must have unique names. When loading '{0}', the following duplicates were found:", missingAssName.Name), LogMessageSeverity.Error));
                    for (int i = 0; i < duplicateAssemblies.Count; i++)
                        Logger.AddMessage(new LogMessage(duplicateAssemblies[i], LogMessageSeverity.Warning));
                }
            }

            return missingAss;
        }

        /// <summary>
        /// Try to find missing dependant assemblies in the RobotStudio add-in folders.
        /// NOTE! If ReflectionOnly is in progress already for one add-in this might bee called even for unrelated Add-ins.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        /// <returns>The missing assembly, or null if not found</returns>
        private static Assembly CurrentDomain_ReflectionOnlyAssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Returns the first candidate that reflection-loads. Files that fail are skipped
            // silently.
            foreach (string dir in GetAssemblyDirectories())
            {
                AssemblyName missingAssName = new AssemblyName(args.Name);
                string candidateAssFile = Path.Combine(dir, missingAssName.Name + ".dll");
                if (File.Exists(candidateAssFile))
                {
                    try
                    {
                        return Assembly.ReflectionOnlyLoadFrom(candidateAssFile);
                    }
                    catch { }
                }
            }
            try
            {
                // As a last resort, the runtime's own reflection-only lookup is tried with the
                // full requested name.
                return Assembly.ReflectionOnlyLoad(args.Name);
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Load all add-ins that is configured for autoload
        /// </summary>
        private static void AutoLoadAddins()
        {
            // Already loaded add-ins and PowerPacs are skipped. With Dependencies = Station|Online
            // and only Station loaded, the mask gives Station, which is not equal to the flags, so
            // the add-in waits.
            foreach (Addin addin in m_Addins)
            {
                if (!addin.Loaded && addin.AutoLoad && addin.AddInType != AddInType.PowerPac &&
                    (addin.Dependencies & m_loadedDependencies) == addin.Dependencies)
                {
                    addin.TryLoad();
                }
            }
        }

        /// <summary>
        /// Add directory with assemblies loaded by the specified add-in
        /// </summary>
        /// <param name="dir">The directory to add</param>
        /// <param name="addin">Reference to the add-in requiring this direcotry or null to share the direcotry</param>
        private static void AddAssemblyDirectory(string dir, Addin addin)
        {
            // A directory that does not exist is ignored, and an exact duplicate string is not
            // added twice. A null add-in means the directory is shared.
            if (Directory.Exists(dir))
            {
                if (addin == null)
                {
                    //Shared directory
                    if (!m_SharedAssemblyDirectories.Contains(dir))
                        m_SharedAssemblyDirectories.Add(dir);
                }
                else if (!addin.AssemblyDirectories.Contains(dir))
                {
                    addin.AssemblyDirectories.Add(dir);
                }
            }
        }

        private static IEnumerable<string> GetAssemblyDirectories()
        {
            // Shared directories come first, then those of enabled add-ins in list order, with
            // duplicates removed. The query is lazy, so each enumeration reflects the lists as
            // they are at that moment.
            return m_SharedAssemblyDirectories
                     .Concat(m_Addins
                       .Where(a => a.Enabled)
                       .SelectMany(a => a.AssemblyDirectories))
                       .Distinct();
        }

        private static System.Drawing.Image FindImage(string fileName, List<string> listDirs)
        {
            // Returns the image from the first listed directory that contains the file, or null
            // when the name is empty or no directory has it.
            if (string.IsNullOrEmpty(fileName)) return null;

            foreach (string dir in listDirs)
            {
                string path = Path.Combine(dir, fileName);
                if (File.Exists(path))
                {
                    return System.Drawing.Image.FromFile(path);
                }
            }
            return null;
        }
    }
}
