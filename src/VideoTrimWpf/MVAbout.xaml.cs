using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VideoTrimWpf
{
    /// <summary>
    /// Interaction logic for MVAbout.xaml
    /// </summary>
    public partial class MVAbout : Toolbox.Dialog
    {

        public MVAbout()
        {
            InitializeComponent();
        }


        private void MVAbout_Loaded(object sender, RoutedEventArgs e)
        {
            string yearStr = DateTime.Now.Year.ToString();
            // The year comes from the local clock each time the dialog loads.
            tbkMVRights.Text = Properties.Resources.MVAbouttbkMVRightsFormat(yearStr);
            
            string verStr;
            string verStrNoAlpha;
            ((VideoTrimSDKLib.IMVVideoTrimer)MVRTL.m_trimerEngine).GetAppVersionInfo(out verStr, out verStrNoAlpha);

            // The format resource receives verStr as argument 0 and verStrNoAlpha as argument 1.
            tbkVersion.Text = String.Format(Properties.Resources.MVAbouttbkVersion, verStr, verStrNoAlpha);
        }

        private void MVAbout_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Preview tunnels from the window down, so the dialog takes focus before any child
            // control handles the press.
            this.Focus();
        }

        private void MVAbout_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void hyplnkMVWeb_Click(object sender, RoutedEventArgs e)
        {
            string mvWebUrl = "www.vendor.example";
            MVRTL.SHExecOpen(mvWebUrl);
        }
    }
}
