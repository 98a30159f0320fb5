/*
 * Hosts a Windows Forms WebBrowser that fills the control and passes each navigation's address, as
 * the navigation starts, to the SignInWin given through SetParent; SetUrl starts a navigation.
 */
using System.Windows.Forms;

namespace VideoTrimWpf
{
    /// <summary>
    /// Windows Forms control holding a browser for SignInWin. Every navigation's address goes to
    /// the dialog's BrowserNavigates.
    /// </summary>
    public class WebBrowserControl : UserControl
    {
        private WebBrowser m_browser;
        private SignInWin m_parent;

        public WebBrowserControl()
        {
            m_browser = new WebBrowser();
            m_browser.Dock = DockStyle.Fill;
            m_browser.Navigating += Browser_Navigating;
            Controls.Add(m_browser);
        }

        public void SetParent(SignInWin parent)
        {
            m_parent = parent;
        }

        public void SetUrl(string url)
        {
            m_browser.Navigate(url);
        }

        private void Browser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            // Navigations that begin before SetParent is called, including one started by SetUrl,
            // are not passed on.
            if (m_parent != null)
            {
                m_parent.BrowserNavigates(e.Url.ToString());
            }
        }
    }
}
