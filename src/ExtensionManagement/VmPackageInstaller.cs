/*
 * Builds the view model for a package catalogue from two kinds of source: an XML list downloaded
 * from a web service, and asynchronous document browses whose results arrive through a document
 * manager event. Every package lands in the flat Packages list and, unless the installable-only
 * filter hides it, in the Packages list of one category. The search, the filter and the category
 * lists all read Packages, so each source must add to it. Installed state is looked up on demand
 * against the extension manager, whose Updated event makes every package re-raise its
 * state-dependent properties. The shared event subscriptions made in the constructor are removed
 * only by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValleTia.GUISupport;
using System.Collections.ObjectModel;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Documents;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows;
using DRAVEVIO.Robotics.RobotStudio.Diagnostics;
using DRAVEVIO.Robotics.RobotStudio.UI;
using RobotStudio.API.Internal.ExtensionManagement;
using RobotStudio.API.Internal;
using System.Threading;

namespace RobotStudio.ExtensionManagement
{
    public class VmPackageInstaller : ViewModelBase, IDisposable
    {
        private bool _onlyShowInstallable;
        private bool _showOnStartup;
        private VmPackageCategory _searchCategory;
        private string _searchText = "";
        private VmPackageCategory _selectedCategory = null;

        public ObservableCollection<VmPackage> Packages { get; private set; }
        public ObservableCollection<VmPackageCategory> Categories { get; private set; }


        public VmPackageInstaller()
        {
            // The stored option is cast straight to bool, so a missing or non-bool value throws
            // here and no view model is built.
            _showOnStartup = (bool)Options.GetValue("RobotStudio", "ShowRobotAppsOnStartup");

            Packages = new ObservableCollection<VmPackage>();
            Categories = new ObservableCollection<VmPackageCategory>();

            DocumentManager.DocumentResult += DocumentManager_DocumentResult;
            DocumentManager.BrowseComplete += DocumentManager_BrowseComplete;

            ExtensionManager.Instance.Updated += Instance_Updated;

            // The categories must exist before the first selection below and before
            // ConvertCategory, which indexes them by position.
            PopulateCategories();
            SelectedCategory = Categories[0];

            // Not awaited: the constructor returns while packages are still loading, and the lists
            // fill in as results come in.
            FindPackages();
        }

        public void Dispose()
        {
            // Unsubscribing is what stops this instance from receiving later browse results and
            // extension updates. Without Dispose it stays attached to the shared event sources.
            Packages.Clear();
            Categories.Clear();

            DocumentManager.DocumentResult -= DocumentManager_DocumentResult;
            DocumentManager.BrowseComplete -= DocumentManager_BrowseComplete;

            ExtensionManager.Instance.Updated -= Instance_Updated;
        }

        public VmPackageCategory SelectedCategory
        {
            get { return _selectedCategory; }
            set
            {
                if (_selectedCategory != value)
                {
                    _selectedCategory = value;
                    Notify("SelectedCategory");
                }
            }
        }

        public bool OnlyShowInstallable
        {
            get { return _onlyShowInstallable; }
            set
            {
                if (_onlyShowInstallable != value)
                {
                    _onlyShowInstallable = value;
                    // Changing the filter rebuilds every category list but the search results
                    // from Packages.
                    UpdateCategoryLists();
                }
            }
        }

        public bool ShowOnStartup
        {
            get { return _showOnStartup; }
            set
            {
                // The value is written to the options on every assignment, including unchanged
                // ones. Nothing is notified because only the bound control changes it.
                _showOnStartup = value;
                Options.SetValue("RobotStudio", "ShowRobotAppsOnStartup", _showOnStartup);
            }
        }


        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (_searchText != value)
                {
                    _searchText = value;

                    if (_searchCategory == null)
                    {
                        // The results category is created on first use and appended after the
                        // fixed and provider categories, so the positional indexes 0 to 4 stay
                        // valid.
                        _searchCategory = new VmPackageCategory() { Caption = MainResource.PackageCategorySearchResults };
                        this.Categories.Add(_searchCategory);
                    }

                    _searchCategory.Packages.Clear();

                    // Searching starts at two characters and matches any part of the title,
                    // ignoring case. For example, "ro" matches "RobotWare 6". Shorter text only
                    // empties the results and leaves the selection where it is.
                    if (_searchText.Length > 1)
                    {
                        // The search scans Packages, not the category lists, so it also finds
                        // packages that the installable-only filter hides.
                        foreach (var p in this.Packages)
                        {
                            if (p.Title.IndexOf(_searchText, StringComparison.CurrentCultureIgnoreCase) >= 0)
                                _searchCategory.Packages.Add(p);
                        }

                        this.SelectedCategory = _searchCategory;
                    }
                }
            }
        }

        private void UpdateCategoryLists()
        {
            // The search results ignore the filter, so they are kept as they are.
            foreach (var c in this.Categories)
                if (c != _searchCategory)
                    c.Packages.Clear();

            foreach (var p in this.Packages)
            {
                // The same inclusion rule is applied wherever a package is added to its category,
                // and the three places must agree: distribution packages are always listed, and
                // others only while the filter is off.
                if (p.IsDistributionPackage || !_onlyShowInstallable)
                    p.Category.Packages.Add(p);
            }
        }

        private void PopulateCategories()
        {
            Categories.Add(new VmPackageCategory() { Caption = MainResource.PackageCategoryRobotWare });
            Categories.Add(new VmPackageCategory() { Caption = MainResource.PackageCategoryAdditionalOptions });
            Categories.Add(new VmPackageCategory() { Caption = MainResource.PackageCategoryAddIns });
            Categories.Add(new VmPackageCategory() { Caption = MainResource.PackageCategoryComponentsModels });
            Categories.Add(new VmPackageCategory() { Caption = MainResource.PackageCategoryOther });
        }

        /// <summary>
        /// Packages is emptied first so repeated loads don't duplicate entries. The service
        /// download is awaited in its own try so that its failure still lets the browses below
        /// start.
        /// </summary>
        private async void FindPackages()
        {
            Packages.Clear();

            try
            {
                try
                {
                    await GetDocumentsFromRobotStudioServices();
                }
                catch
                {
                    // A failed service download marks the still-empty categories as having no
                    // connection; the package sources below are browsed all the same.
                    foreach (var cat in this.Categories.Where(c => c.Packages.Count == 0))
                        cat.NoConnectionVisibility = Visibility.Visible;
                }

                // This browse passes no category tag, so its results are placed by document type
                // in DocumentManager_DocumentResult.
                RobotAppsDocumentProvider robotAppsProvider = new RobotAppsDocumentProvider(
                    "ExtensionManagerRobotAppsProvider",
                    WebHelper.Url.RobotAppsApi,
                    "RobotApps",
                    "*.*");

                DocumentManager.BeginBrowse(new BrowseSpec(robotAppsProvider, "", null));

                // Browse for other sources
                var providers = DocumentManager.Providers.OfType<FileSystemDocumentProvider>().Where(p => p.IsPackageInstallSource);
                foreach (var provider in providers)
                {
                    VmPackageCategory category = new VmPackageCategory() { Caption = provider.DisplayName };
                    this.Categories.Add(category);
                    // The category is passed as the browse tag. DocumentManager_DocumentResult
                    // then puts each result from this provider into that category instead of one
                    // derived from its type.
                    DocumentManager.BeginBrowse(new BrowseSpec(provider, "", category));
                }
            }
            catch
            {
                // Any other failure marks every still-empty category as having no connection.
                foreach(var cat in this.Categories)
                {
                    if (cat.Packages.Count == 0)
                        cat.NoConnectionVisibility = Visibility.Visible;
                }
            }
        }

        private async System.Threading.Tasks.Task GetDocumentsFromRobotStudioServices()
        {
            // Any failure here propagates to FindPackages: a download error, a missing attribute
            // (null Value access) or an unparsable size. Packages are only added after the loop,
            // so such a failure adds nothing from the service.
            var xDoc = (await WebHelper.DownloadXmlDocument(WebHelper.Url.Services + "/document/all"));
            var els = xDoc.Root.Elements("Document").ToList();
            var bitmap = new BitmapImage(new Uri("pack://application:,,,/RobotStudio;component/Images/Cabinet.png"));
            var docs = new List<VmPackage>();
            foreach (var el in els)
            {
                var downloadUrl = el.Attribute("url").Value;
                var size = long.Parse(el.Attribute("size").Value);

                // Service entries start in the first category and share one image, so their
                // ImageSource never needs the GDI conversion.
                var vmDoc = new VmPackage() { Title = el.Attribute("name").Value, Author = "Contoso", Date = "", ImageUrl = null, ImageSource = bitmap, Category = Categories[0], IsDistributionPackage = el.Attribute("type").Value == "DistributionPackage", DownloadUrl = downloadUrl, Size = size };
                if(vmDoc.IsDistributionPackage)
                {
                    vmDoc.PackageName = Path.GetFileNameWithoutExtension(downloadUrl);
                }
                var xDesc = el.Element("Description");
                if (xDesc != null)
                    vmDoc.Description = xDesc.Value;

                if (vmDoc.IsDistributionPackage)
                {
                    var compNames = el.Element("Components").Elements("Component").Select(c => c.Attribute("name").Value).ToArray();
                    vmDoc.ToolTip = string.Join("\n", compNames);

                    // A distribution package none of whose component names starts with the fixed
                    // prefix moves to the second category. Non-distribution entries stay in the
                    // first.
                    if (!compNames.Any(c => c.StartsWith("abb.robotics.robotware_")))
                        vmDoc.Category = Categories[1]; // Additional Options
                }

                docs.Add(vmDoc);
            }

            // LINQ ordering is stable, so the second sort makes distribution packages come first,
            // each group keeping the descending natural title order. Grouping by title and taking
            // the first therefore keeps the distribution package when a title occurs twice.
            docs = docs.OrderByDescending(p => p.Title, UIServices.NaturalOrderSorter).OrderByDescending(p => p.IsDistributionPackage).ToList();
            foreach (var doc in docs.GroupBy(p => p.Title).Select(g => g.First()))
            {
                Packages.Add(doc);
                if (doc.IsDistributionPackage || !_onlyShowInstallable)
                    doc.Category.Packages.Add(doc);
            }
        }

        void Instance_Updated(object sender, EventArgs e)
        {
            // Only the properties that depend on the installed set change, and Update re-raises
            // exactly those.
            foreach (var p in Packages)
                p.Update();
        }

        private void DocumentManager_DocumentResult(object sender, DocumentEventArgs e)
        {
            try
            {
                // A package counts as a distribution package by its ".rspak" file extension,
                // ignoring case. Results tagged with a category keep that category, and all others
                // are placed by document type.
                var p = new VmPackage() { Title = e.Document.Title, Author = string.IsNullOrEmpty(e.Document.Author) ? MainResource.UnknownAuthor : e.Document.Author, Date = e.Document.LastWrite.Date.ToShortDateString(), ImageUrl = e.Document.PreviewUrl != null ? e.Document.PreviewUrl.ToString() : "", GdiImage = e.Document.Preview, Category = e.Tag is VmPackageCategory ? (VmPackageCategory)e.Tag : ConvertCategory(e.Document.DocumentType), IsDistributionPackage = e.Document.FileName.EndsWith(".rspak", StringComparison.OrdinalIgnoreCase), Size = e.Document.FileSize, DownloadUrl = e.Document.Url };
                if (e.Tag is VmPackageCategory)
                {
                    // For tagged file-system sources, the document URL is combined with the
                    // provider URL, and the provider's comments become the description.
                    p.DownloadUrl = Path.Combine(e.Document.Provider.Url, e.Document.Url);
                    p.Description = e.Document.Comments;
                }

                this.Packages.Add(p);
                if (p.IsDistributionPackage || !_onlyShowInstallable)
                    p.Category.Packages.Add(p);

                if (p.IsDistributionPackage)
                {
                    p.PackageName = Path.GetFileNameWithoutExtension(e.Document.FileName);
                }
            }
            catch (Exception ex)
            {
                // A bad result is logged and skipped, so one malformed document doesn't stop the
                // rest of the browse.
                ApplicationLogger.LogException(ex, false);
            }
        }

        /// <summary>
        /// The indexes follow the insertion order in PopulateCategories: 2 is add-ins, 3 is
        /// components and models, and 4 is other. "Smart Component" and "Model" share index 3, and
        /// any other type, including null, goes to 4.
        /// </summary>
        private VmPackageCategory ConvertCategory(string type)
        {
            switch (type)
            {
                case "Add-In":
                    return Categories[2];
                case "Smart Component":
                    return Categories[3];
                case "Model":
                    return Categories[3];
                default:
                    return Categories[4];
            }
        }

        private void DocumentManager_BrowseComplete(object sender, ResultEventArgs e)
        {
        }

    }

    public class VmPackageCategory : ViewModelBase
    {
        Visibility _noConnectionVisibility = Visibility.Hidden;

        public VmPackageCategory()
        {
            this.Packages = new ObservableCollection<VmPackage>();
        }

        public ObservableCollection<VmPackage> Packages { get; private set; }
        public string Caption { get; set; }
        /// <summary>
        /// Every set raises the change notification, even when the value is unchanged. The default
        /// is Hidden, so a category shows the no-connection state only after a load failure finds
        /// it empty.
        /// </summary>
        public Visibility NoConnectionVisibility
        {
            get { return _noConnectionVisibility; }
            set
            {
                _noConnectionVisibility = value;
                Notify("NoConnectionVisibility");
            }
        }

        public string Source { get; set; }

        /// <summary>
        /// Lets the category display by caption wherever it is shown as text.
        /// </summary>
        public override string ToString()
        {
            return this.Caption;
        }
    }

    public class VmPackage : ViewModelBase
    {
        // Typed object, not ImageSource: Mono loads no class with a field of a WPF type, and the
        // package install path creates this class.
        private object _imgSource;

        public string Title { get; set; }
        public string Author { get; set; }
        public string ImageUrl { get; set; }
        public System.Drawing.Image GdiImage { get; set; }
        public string Date { get; set; }
        public VmPackageCategory Category { get; set; }
        public bool IsDistributionPackage { get; set; }
        public string DownloadUrl { get; set; }
        public long Size { get; set; }
        public string Description { get; set; }
        public string ToolTip { get; set; }
        public string PackageName { get; set; }


        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// The caller's image is never disposed. Only a temporary Bitmap copy, made when the image
        /// isn't already a Bitmap, is disposed, and that happens as soon as its HBITMAP exists.
        /// </summary>
        private ImageSource ImageSourceFromGdiBitmap(System.Drawing.Image image)
        {
            if (image == null)
                return null;

            Bitmap bitmap = image as Bitmap;
            if (bitmap == null)
                bitmap = new Bitmap(image);

            var hBitmap = bitmap.GetHbitmap();
            if (bitmap != image)
                bitmap.Dispose();

            try
            {
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
                    IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                // The HBITMAP is a GDI handle that the WPF conversion doesn't release, so it is
                // deleted in finally, even when the conversion throws.
                DeleteObject(hBitmap);
            }
        }



        public System.Windows.Media.ImageSource ImageSource
        {
            get
            {
                // The conversion runs on the first read and is then cached. A null GdiImage gives
                // null, which isn't cached, so the conversion is retried on each read.
                if (_imgSource == null)
                    _imgSource = ImageSourceFromGdiBitmap(this.GdiImage);
                return (ImageSource)_imgSource;
            }
            set
            {
                _imgSource = value;
            }
        }

        public string SizeText
        {
            get
            {
                // Each step uses integer division and needs strictly more than 1024. For example,
                // 5,000,000 becomes 4882 KB and then "4MB", while exactly 1024 stays "1024b".
                var size = this.Size;
                var fm = "b";
                if (size > 1024)
                {
                    size /= 1024;
                    fm = "KB";
                }
                if (size > 1024)
                {
                    size /= 1024;
                    fm = "MB";
                }
                if (size > 1024)
                {
                    size /= 1024;
                    fm = "GB";
                }
                return size + fm;
            }
        }


        /// <summary>
        /// Setting this raises no notification. CancelVisibility and IsEnabled refresh only when
        /// Update is called.
        /// </summary>
        public bool IsDownloading { get; set; }
        
        public CancellationTokenSource CancellationTokenSource { get; set; }


        public Visibility DownloadVisibility
        {
            get { return this.IsDistributionPackage ? Visibility.Collapsed : Visibility.Visible; }
        }
        public Visibility InstallVisibility
        {
            get { return this.IsDistributionPackage ? Visibility.Visible : Visibility.Collapsed; }
        }
        public Visibility UninstallVisibility
        {
            get
            {
                if (!this.IsDistributionPackage)
                    return Visibility.Collapsed;

                // A package that is installed but flagged as deleted is treated like one that
                // isn't installed, so no uninstall is offered.
                var installedPackage = this.GetInstalledDistributionPackage();
                if (installedPackage == null || installedPackage.IsDeleted)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        public Visibility CancelVisibility
        {
            get
            {
                if (!this.IsDistributionPackage)
                    return Visibility.Collapsed;

                if (!IsDownloading)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }


        public bool IsEnabled
        {
            get
            {
                // Non-distribution packages are always enabled. A distribution package is disabled
                // while it downloads or once its exact id and version are installed.
                if (!this.IsDistributionPackage)
                    return true;

                if (IsDownloading)
                    return false;

                return GetInstalledDistributionPackage() == null;
            }
        }

        bool IsInstalled()
        {
            return GetInstalledDistributionPackage() != null;
        }

        public DistributionPackage GetInstalledDistributionPackage()
        {
            try
            {
                // Find the package among installed packages
                if (this.PackageName == null)
                    return null;

                // PackageName looks like "RobotWare_ServicePack-3HAC052135-001-5.09.0.100"
                int i = this.PackageName.LastIndexOf('-');
                
                if (i <= 0)
                    return null;

                string packageId = this.PackageName.Substring(0, i); // "RobotWare_ServicePack-3HAC052135-001"
                string ver = this.PackageName.Substring(i + 1, this.PackageName.Length - i - 1); // "5.09.0.100"
                
                Version version;
                // Version.TryParse needs at least major and minor, so a suffix like "5" returns
                // null. "5.09" parses as 5.9 and then matches an installed 5.9 exactly.
                if (!Version.TryParse(ver, out version))
                    return null;

                // The id is compared case-insensitively, and the version must be equal in every
                // parsed component.
                return ExtensionManager.Instance.Packages.FirstOrDefault(d => string.Equals(packageId, d.PackageId, StringComparison.OrdinalIgnoreCase) && d.Version == version);
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex);
                return null;
            }
        }


        public void Update()
        {
            // InstallVisibility and DownloadVisibility are left out because they depend only on
            // IsDistributionPackage.
            Notify("IsEnabled");
            Notify("UninstallVisibility");
            Notify("CancelVisibility");
        }

        public override string ToString()
        {
            // Falls back to the last path segment of the download URL, splitting on either slash.
            // For example, "dir/sub\\pkg.rspak" gives "pkg.rspak".
            if (!string.IsNullOrEmpty(this.Title))
                return this.Title;
            else if (!string.IsNullOrEmpty(this.DownloadUrl))
                return this.DownloadUrl.Split('/', '\\').LastOrDefault();
            else
                return string.Empty;
        }
    }
}
