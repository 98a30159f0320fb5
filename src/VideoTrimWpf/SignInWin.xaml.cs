/*
 * A sign-in dialog that embeds a Windows Forms web browser, loads the engine's login page and
 * turns the browser's navigations into a result. When the window loads, Reset builds the login URL
 * and appends the user token if one was set, so SetUserToken must be called before the dialog
 * loads. BrowserNavigates closes the dialog either as cancelled or with a pickup URL. After the
 * dialog closes, callers read the outcome through GetExitState and GetFileUrl.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

namespace VideoTrimWpf
{
    /// <summary>
    /// Interaction logic for SignInWin.xaml.
    /// </summary>
    public partial class SignInWin : Toolbox.Dialog
    {
        public SignInWin()
        {
            InitializeComponent();
        }
        private void Reset()
        {
            Point dpi = Toolbox.Utils.GetDPI(this);
            double txScale = dpi.X / 96;
            double tyScale = dpi.Y / 96;

            //host for web browser
            WebBrowserControl webBrowser = new WebBrowserControl();
            webBrowser.SetParent(this);

            // A Windows Forms control can only be placed in a WPF grid through this host.
            System.Windows.Forms.Integration.WindowsFormsHost host = new System.Windows.Forms.Integration.WindowsFormsHost();

            host.Child = webBrowser;
            gridWeb.Children.Add(host);

            host.Visibility = Visibility.Visible;

            string stringURL = "";
            VideoTrimSDKLib.IMVVideoTrimer pEngine = MVRTL.m_trimerEngine as VideoTrimSDKLib.IMVVideoTrimer;
            Debug.Assert(pEngine != null);
            // The engine fills in a path, which is appended to the account host below.
            pEngine.GetLoginUrl(ref stringURL);

            stringURL = "https://account.talmedor.com" + stringURL;

            // The token is added only when it is non-empty; otherwise the URL stays as the engine
            // gave it.
            if (m_userToken.Length > 0)
            {
                stringURL += "&token=";
                stringURL += m_userToken;

            }

            webBrowser.SetUrl(stringURL);
            webBrowser.Show();

            // The result is cleared here, so a dialog closed without provisioning reports 0 and an
            // empty URL.
            m_ExitState = 0;
            m_sFileUrl = "";
        }
        public void SetUserToken(string userToken)
        {
            m_userToken = userToken;
        }
        public void BrowserNavigates(string uri)
        {
            if (uri == EXIT_CLICK)
            {
                LoginCancelled();
            }
            else if (uri.StartsWith("https://account.talmedor.com/app/provision/"))
            {
                // For ".../app/provision/ABC", saCode is "ABC".
                string saCode = uri.Substring("https://account.talmedor.com/app/provision/".Length);

                string sMACAddress = "";
                VideoTrimSDKLib.IMVVideoTrimer pEngine = MVRTL.m_trimerEngine as VideoTrimSDKLib.IMVVideoTrimer;
                Debug.Assert(pEngine != null);
                pEngine.GetHardwareID(ref sMACAddress);

                // The code and hardware ID are joined with no separator: "ABC" and "0011" give
                // ".../pickup/ABC0011".
                m_sFileUrl = "https://account.talmedor.com/app/pickup/" + saCode + sMACAddress;
                m_ExitState = 1;
                Close();
            }
        }
        public int GetExitState()
        {
            return m_ExitState;
        }
        public string GetFileUrl()
        {
            return m_sFileUrl;
        }
        public void LoginCancelled()
        {
            m_ExitState = 0;
            Close();
        }
        private void SignInWin_Loaded(object sender, RoutedEventArgs e)
        {
            Reset();
        }
        /// <summary>
        /// Closing here keeps the current exit state, which is 0 unless a provision navigation set
        /// it to 1.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        const string EXIT_CLICK = @"app:exit";

        string m_sProductName = VideoTrimWpf.Properties.Resources.MVAppTitle;
        int m_ExitState = 0;
        string m_sFileUrl = "";
        string m_userToken = "";
    }
}
