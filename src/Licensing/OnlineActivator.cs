/*
 * Activates a license online in two asynchronous steps: a connectivity test that fetches the
 * activation service's WSDL, then a SOAP activation request whose returned license bytes are
 * installed and saved under the common application data directory. A 120-second timer spans the
 * whole attempt; every ending path stops it, clears the activating flag and raises Success or
 * Fail, with ErrorInfo holding the reason on failure. If the connectivity test fails to connect on
 * Windows, the activation call is retried through a proxy found by WinHTTP auto-discovery, falling
 * back to the current user's configured proxy. The proxy helpers call winhttp.dll through P/Invoke
 * on a session opened once per process.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using ValleTia.GUISupport;
using Microsoft.Licensing;
using Microsoft.Licensing.ActivationWS;
using RobotStudio.API.Internal;

namespace RobotStudio.Licensing
{
    #region Online Activator
    /// <summary>
    /// State is per attempt; Start overwrites the key and flag, so one attempt should finish before
    /// the next begins.
    /// </summary>
    internal class OnlineActivator
    {
        #region Data
        /// <summary>
        /// True from Start until success, failure or timeout; exposed as Activating.
        /// </summary>
        private bool m_activating;
        private string m_errorInfo = "";
        /// <summary>
        /// Kept for the second step, which builds the request from it, and used as the file name
        /// when saving the license.
        /// </summary>
        private string m_currentlyActivatingKey;
        /// <summary>
        /// A Windows Forms timer, so the timeout is raised on the UI thread like the other
        /// completion handlers.
        /// </summary>
        private System.Windows.Forms.Timer m_timeoutTimer;
        #endregion

        #region Constructor
        internal OnlineActivator()
        {
            // One timer is reused for every attempt; Start restarts it and each completion path
            // stops it.
            m_timeoutTimer = new Timer();
            m_timeoutTimer.Interval = 120 * 1000; // timeout after 120 seconds
            m_timeoutTimer.Tick += new EventHandler(m_timeoutTimer_Tick);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Starts the connectivity test and returns at once; the outcome arrives later through
        /// Success or Fail.
        /// </summary>
        internal void Start(string activationKey)
        {
            m_currentlyActivatingKey = activationKey;
            m_activating = true;
            // first, test connection
            WebClient wcConnTest = new WebClient();
            // The test goes through the system proxy with the logged-on user's credentials, the
            // same setup the activation call uses when no retry is needed.
            var proxy = WebRequest.GetSystemWebProxy();
            proxy.Credentials = CredentialCache.DefaultCredentials;
            wcConnTest.Proxy = proxy;
            wcConnTest.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wcConnTest_DownloadStringCompleted);
            // Fetching the service description is a cheap way to check that the service is
            // reachable before sending the activation request.
            var uri = new Uri(WebHelper.Url.ActivationService + "?wsdl");
            wcConnTest.DownloadStringAsync(uri);

            // The timeout covers the test and the activation call together, not each step
            // separately.
            m_timeoutTimer.Start();
        }

        /// <summary>
        /// Decides whether to go on to activation. A plain connect failure is not fatal: it
        /// switches to WPAD proxy auto-discovery. Any other error, a
        /// cancel, or a reply without "wsdl" ends the attempt.
        /// </summary>
        void wcConnTest_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // When set, the test failure is ignored and activation is attempted through a
            // discovered proxy.
            bool testProxy = false;
            WebException errWebException = e.Error as System.Net.WebException;
            // Only ConnectFailure triggers the proxy retry; name-resolution or protocol errors are
            // reported straight away. The retry looks the proxy up through WinHTTP, so it is
            // skipped where there is no WinHTTP (Mono outside Windows).
            if (!Object.ReferenceEquals(null, errWebException) && errWebException.Status == WebExceptionStatus.ConnectFailure &&
                Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // Only reached for a connect failure on a Windows NT platform.
                testProxy = true;
            }

            // try one more time systemproxy depending on current user
            if (!testProxy &&
                (e.Error != null || e.Cancelled || !e.Result.Contains("wsdl")))
            {
                // Checking Error and Cancelled before reading e.Result matters, because Result
                // cannot be read after a failed or cancelled download; the short-circuit in the
                // condition above keeps that order too.
                if (e.Error != null)
                {
                    // activation failed
                    BuildErrorInfo(e.Error, "Connectivity Test");
                }
                else if (e.Cancelled)
                {
                    m_errorInfo = "Online activation cancelled.";
                }
                else
                {
                    m_errorInfo = "Connectivity test gave the wrong response from server:\r\n" + e.Result;
                }
                // Stopping the timer here means the timeout can no longer raise a second Fail for
                // this attempt.
                m_timeoutTimer.Stop();
                m_activating = false;
                if (Fail != null)
                {
                    Fail(this, EventArgs.Empty);
                }
            }
            else
            {
                // Reached when the test succeeded or when the proxy retry was chosen; the request
                // bytes are built from the stored key.
                byte[] requestXml = ActivationHelper.CreateActivationRequest(m_currentlyActivatingKey);

                try
                {
                    // A process-wide setting: POST requests no longer wait for a 100-Continue
                    // reply before sending the body.
                    ServicePointManager.Expect100Continue = false;
                    ActivationWS actWS = new ActivationWS();
                    actWS.Url = WebHelper.Url.ActivationService;
                    // Discovered proxy on the retry path, system proxy otherwise.
                    var proxy = testProxy ? ProxyDiscovery.GetWebProxy(actWS.Url) : WebRequest.GetSystemWebProxy();
                    proxy.Credentials = CredentialCache.DefaultCredentials;
                    actWS.Proxy = proxy;
                    actWS.ActivateLicenseCompleted += new ActivateLicenseCompletedEventHandler(actWS_ActivateLicenseCompleted);
                    // Failures during the call are reported later by the completion handler; the
                    // catch below only covers errors while setting up the call.
                    actWS.ActivateLicenseAsync(requestXml, "");
                }
                catch (Exception ex)
                {
                    m_timeoutTimer.Stop();
                    m_activating = false;
                    m_errorInfo = "Online activation failed:\r\n";
                    m_errorInfo += ex.ToString();
                    if (Fail != null)
                    {
                        Fail(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Ends the attempt: installs the returned license on success, or builds the error text on
        /// failure.
        /// </summary>
        private void actWS_ActivateLicenseCompleted(object sender, ActivateLicenseCompletedEventArgs e)
        {
            // Stopped first so the timeout cannot fire after the service has answered.
            m_timeoutTimer.Stop();
            m_activating = false;
            if (e.Error != null || e.Cancelled)
            {
                if (e.Error != null)
                {
                    // activation failed
                    BuildErrorInfo(e.Error, "Activation");
                }
                else if (e.Cancelled)
                {
                    m_errorInfo = "Online activation cancelled.";
                }
                if (Fail != null)
                {
                    Fail(this, EventArgs.Empty);
                }
            }
            else
            {
                // The raw license bytes from the service are both installed and written to disk
                // below.
                byte[] licenseFile = e.Result;
                try
                {
                    // install license
                    string activationKey;
                    // Success is raised only if installation returns without throwing; the
                    // returned key is not used here.
                    ActivationHelper.InstallLicense(licenseFile, out activationKey);
                    if (Success != null)
                    {
                        Success(this, EventArgs.Empty);
                    }
                }
                catch (Exception ex)
                {
                    m_errorInfo = "License installation failed.\r\n" + ex.Message;
                    if (ex.InnerException != null)
                    {
                        m_errorInfo += "\r\n" + ex.InnerException.Message;
                    }
                    if (Fail != null)
                    {
                        Fail(this, EventArgs.Empty);
                    }
                }
                try // do not bother with this part if it fails. Worst case the user will have to enter key again.
                {
                    // Saving the file is best-effort, and it runs whether or not installation
                    // succeeded above.
                    if (!System.IO.Directory.Exists(AppConfiguration.CommonAppDataDirectory))
                    {
                        System.IO.Directory.CreateDirectory(AppConfiguration.CommonAppDataDirectory);
                    }
                    // The file name is the activation key plus ".bin", so activating the same key
                    // again overwrites the file.
                    System.IO.File.WriteAllBytes(System.IO.Path.Combine(AppConfiguration.CommonAppDataDirectory, m_currentlyActivatingKey+".bin"), licenseFile);
                }
                catch { }
            }
        }

        /// <summary>
        /// Overwrites ErrorInfo with a message tagged by the failed step; e.g. extra "Activation"
        /// gives "Online activation failed:Activation" followed by a line break and the details.
        /// </summary>
        private void BuildErrorInfo(Exception ex, string extra)
        {
            m_errorInfo = "Online activation failed:" + extra + "\r\n";
            var soapEx = ex as System.Web.Services.Protocols.SoapHeaderException;
            // For a SOAP header fault only the fault code name is added when a code is present;
            // otherwise the full exception text is appended.
            if (soapEx != null)
            {
                if (soapEx.Code != null)
                {
                    m_errorInfo += soapEx.Code.Name;
                }
                else
                {
                    // get full error response
                    m_errorInfo += "\r\n---\r\n" + soapEx.ToString();
                }
            }
            else
            {
                // Other errors add their message and one level of inner message.
                m_errorInfo += ex.Message;
                if (ex.InnerException != null)
                {
                    m_errorInfo += "\r\n" + ex.InnerException.Message;
                }
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Lets callers check whether an attempt is still running.
        /// </summary>
        internal bool Activating
        {
            get { return m_activating; }
        }

        /// <summary>
        /// Raised on the thread that runs the completion handlers or the timer tick; Fail is raised
        /// at most once per path that ends the attempt.
        /// </summary>
        internal event EventHandler Success;
        internal event EventHandler Fail;
        /// <summary>
        /// Gives up on an attempt that has not finished within the interval and reports it as a
        /// failure.
        /// </summary>
        private void m_timeoutTimer_Tick(object sender, EventArgs e)
        {
            // With the 120-second interval this reads "Online activation timed out after
            // 120000ms".
            m_errorInfo = "Online activation timed out after " + m_timeoutTimer.Interval + "ms";
            m_timeoutTimer.Stop();
            m_activating = false;
            if (Fail != null)
            {
                Fail(this, EventArgs.Empty);
            }
        }

        internal string ErrorInfo
        {
            get { return m_errorInfo; }
        }
        #endregion
    }
    #endregion

    /// <summary>
    /// Utility class to find possible Proxy servers to use when connecting to RobotStudio Online Services. 
    /// This utility class searches for possible proxies in the following order:
    /// 1. WPAD Auto discovery
    /// 2. Configured IE Proxy
    /// </summary>
    static class ProxyDiscovery
    {

        /// <summary>
        /// One WinHTTP session shared by every proxy lookup in the process.
        /// </summary>
        static IntPtr _winHttpSession;

        /// <summary>
        /// Opened with no proxy of its own, since the session is used only to ask WinHTTP which
        /// proxy applies to a URL.
        /// </summary>
        static ProxyDiscovery()
        {
            _winHttpSession = WinHttpOpen(null, AccessType.NoProxy, null, null, 0);
        }

        /// <summary>
        /// Does Automatic proxy configuration for url. For a more detailed information regarding Automatic proxy configuration See
        /// http://msdn2.microsoft.com/en-us/library/aa383153.aspx
        /// </summary>
        public static ProxyInfo GetAutoProxyUrls(string inurl)
        {
            WINHTTP_AUTOPROXY_OPTIONS options = new WINHTTP_AUTOPROXY_OPTIONS();
            options.AutoLogonIfChallenged = true;
            // Automatic detection through DHCP and DNS rather than a fixed configuration script
            // URL.
            options.Flags = AutoProxyFlags.AutoDetect;
            options.AutoConfigUrl = null;
            options.AutoDetectFlags = AutoDetectType.Dhcp | AutoDetectType.DnsA;

            WINHTTP_PROXY_INFO proxyInfo = new WINHTTP_PROXY_INFO();
            try
            {
                // On success WinHTTP fills the proxy strings that the finally block frees.
                bool result = WinHttpGetProxyForUrl(_winHttpSession, inurl, ref options, out proxyInfo);
                if (result)
                {
                    string proxyUrls = Marshal.PtrToStringUni(proxyInfo.Proxy);
                    return new ProxyInfo() { ErrorCode = 0, ProxyUrls = ParseProxyList(proxyUrls), AccessType = proxyInfo.AccessType };
                }
                else
                {
                    // Works because the import sets SetLastError; a failed lookup returns no URLs
                    // and NoProxy.
                    int lastErrorCode = Marshal.GetLastWin32Error();
                    return new ProxyInfo() { ErrorCode = lastErrorCode, ProxyUrls = null, AccessType = AccessType.NoProxy };
                }
            }
            finally
            {
                // cleanup the allocated strings
                Marshal.FreeHGlobal(proxyInfo.Proxy);
                Marshal.FreeHGlobal(proxyInfo.ProxyBypass);
            }
        }

        /// <summary>
        /// Does Automatic proxy configuration for url using wpadUrl. For a more detailed information regarding Automatic proxy configuration See
        /// http://msdn2.microsoft.com/en-us/library/aa383153.aspx
        /// </summary>
        public static ProxyInfo GetAutoProxyUrls(string inurl, string wpadUrl)
        {
            // Same lookup as the overload above, but the configuration script is taken from the
            // given URL instead of being detected.
            WINHTTP_AUTOPROXY_OPTIONS options = new WINHTTP_AUTOPROXY_OPTIONS();
            options.AutoConfigUrl = wpadUrl;
            options.AutoLogonIfChallenged = true;
            options.Flags = AutoProxyFlags.AutoProxyConfigUrl;

            WINHTTP_PROXY_INFO proxyInfo = new WINHTTP_PROXY_INFO();
            try
            {
                bool result = WinHttpGetProxyForUrl(_winHttpSession, inurl, ref options, out proxyInfo);
                if (result)
                {
                    string proxyUrls = Marshal.PtrToStringUni(proxyInfo.Proxy);
                    return new ProxyInfo() { ErrorCode = 0, ProxyUrls = ParseProxyList(proxyUrls), AccessType = proxyInfo.AccessType };
                }
                else
                {
                    int lastErrorCode = Marshal.GetLastWin32Error();
                    return new ProxyInfo() { ErrorCode = lastErrorCode, ProxyUrls = null, AccessType = AccessType.NoProxy };
                }
            }
            finally
            {
                // cleanup the allocated strings
                Marshal.FreeHGlobal(proxyInfo.Proxy);
                Marshal.FreeHGlobal(proxyInfo.ProxyBypass);
            }
        }

        /// <summary>
        /// Null in gives null out; otherwise all whitespace is removed and the list is split on
        /// semicolons, so "a:80; b:8080" becomes ["a:80", "b:8080"].
        /// </summary>
        private static string[] ParseProxyList(string plist)
        {
            if (plist == null)
            {
                return null;
            }

            string trimmed = new string(plist.Where(c => !char.IsWhiteSpace(c)).ToArray());
            return trimmed.Split(new char[] { ';' });
        }

        /// <summary>
        /// Returns the current user's manually configured proxy string, or null if the settings
        /// cannot be read.
        /// </summary>
        public static string GetConfiguredProxy()
        {
            WINHTTP_CURRENT_USER_IE_PROXY_CONFIG iECurrUserConfig = new WINHTTP_CURRENT_USER_IE_PROXY_CONFIG();
            try
            {
                // All three strings the call may fill are freed in the finally block, including on
                // the failure path.
                bool result = WinHttpGetIEProxyConfigForCurrentUser(ref iECurrUserConfig);
                if (result)
                {
                    return Marshal.PtrToStringUni(iECurrUserConfig.Proxy);
                }
                return null;
            }
            finally
            {
                // cleanup the allocated strings
                Marshal.FreeHGlobal(iECurrUserConfig.AutoConfigUrl);
                Marshal.FreeHGlobal(iECurrUserConfig.Proxy);
                Marshal.FreeHGlobal(iECurrUserConfig.ProxyBypass);
            }
        }

        /// <summary>
        /// Auto-discovery first, then the configured proxy; the result can be null when neither
        /// yields a proxy.
        /// </summary>
        public static WebProxy GetWebProxy(string url)
        {
            WebProxy proxy = null;
            ProxyInfo info = GetAutoProxyUrls(url);
            // Perform proxy auto discovery
            if (info.ProxyUrls != null && info.ProxyUrls.Length > 0)
            {
                // Only the first discovered proxy is used; any others in the list are ignored.
                proxy = new WebProxy(info.ProxyUrls[0]);
            }
            else
            {
                // If automatic discovery fails, get manual values from the proxy
                string configuredProxy = GetConfiguredProxy();
                if (configuredProxy != null)
                {
                    proxy = new WebProxy(configuredProxy);
                }
            }

            // if a proxy was found, return it with default credentials
            if (proxy != null)
            {
                // The proxy authenticates with the logged-on user's credentials.
                proxy.Credentials = CredentialCache.DefaultCredentials;
            }

            return proxy;
        }

        /// <summary>
        /// Same fallback chain as GetWebProxy, but discovery uses the standard WPAD script URL
        /// instead of DHCP/DNS detection.
        /// </summary>
        public static WebProxy GetWebProxyUsingStandardWpadUrl(string url)
        {
            WebProxy proxy = null;
            ProxyInfo info = GetAutoProxyUrls(url, "http://wpad/wpad.dat");
            // Perform proxy auto discovery
            if (info.ProxyUrls != null && info.ProxyUrls.Length > 0)
            {
                proxy = new WebProxy(info.ProxyUrls[0]);
            }
            else
            {
                // If automatic discovery fails, get manual values from the proxy
                string configuredProxy = GetConfiguredProxy();
                if (configuredProxy != null)
                {
                    proxy = new WebProxy(configuredProxy);
                }
            }

            // if a proxy was found, return it with default credentials
            if (proxy != null)
            {
                proxy.Credentials = CredentialCache.DefaultCredentials;
            }

            return proxy;
        }

        #region winhttp interop
        #region flags and enums
        /// <summary>
        /// Values are passed to WinHTTP as-is in the options struct, so they must match the native
        /// flag values.
        /// </summary>
        [Flags]
        private enum AutoProxyFlags
        {
            RunInProcess = 0x00010000,
            RunOutProcessOnly = 0x00020000,
            AutoDetect = 0x00000001,
            AutoProxyConfigUrl = 0x00000002,
        }

        [Flags]
        private enum AutoDetectType
        {
            None = 0x00000000,
            Dhcp = 0x00000001,
            DnsA = 0x00000002,
        }
        #endregion

        #region structures
        /// <summary>
        /// Field order and types mirror the native structure; the reserved fields keep later fields
        /// at their native offsets, and bool marshals as a 4-byte BOOL.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINHTTP_AUTOPROXY_OPTIONS
        {
            public AutoProxyFlags Flags;
            public AutoDetectType AutoDetectFlags;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string AutoConfigUrl;
            private IntPtr lpvReserved;
            private int dwReserved;
            public bool AutoLogonIfChallenged;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINHTTP_CURRENT_USER_IE_PROXY_CONFIG
        {
            public bool AutoDetect;
            public IntPtr AutoConfigUrl;
            public IntPtr Proxy;
            public IntPtr ProxyBypass;
        }

        /// <summary>
        /// Values match the WinHTTP access types; used both when opening the session and in lookup
        /// results.
        /// </summary>
        public enum AccessType
        {
            DefaultProxy = 0,
            NoProxy = 1,
            NamedProxy = 3
        };

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINHTTP_PROXY_INFO
        {
            public AccessType AccessType;
            public IntPtr Proxy;
            public IntPtr ProxyBypass;
        }

        /// <summary>
        /// Managed result of a lookup: the parsed proxy list, the Win32 error code (0 on success)
        /// and the access type.
        /// </summary>
        public class ProxyInfo
        {
            public string[] ProxyUrls;
            public int ErrorCode;
            public AccessType AccessType;
        }
        #endregion

        #region dllimports
        /// <summary>
        /// SetLastError on these imports is what makes Marshal.GetLastWin32Error meaningful after a
        /// failed call.
        /// </summary>
        [DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr WinHttpOpen(string userAgent, AccessType accessType, string proxyName, string proxyBypass, int dwFlags);

        /// <summary>
        /// The options struct is passed by reference for input only; the output struct receives
        /// native string pointers that the caller must free.
        /// </summary>
        [DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool WinHttpGetProxyForUrl(IntPtr session, string url, [In] ref WINHTTP_AUTOPROXY_OPTIONS autoProxyOptions, out WINHTTP_PROXY_INFO proxyInfo);


        [DllImport("winhttp.dll", SetLastError = true)]
        private static extern bool WinHttpGetIEProxyConfigForCurrentUser(ref WINHTTP_CURRENT_USER_IE_PROXY_CONFIG proxyConfig);
        #endregion

        #endregion
    }
}
