using System.Windows;
using VideoTrimWpf;

namespace WPFTest
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // The dialogs read the SDK engine from here.
            MVRTL.m_trimerEngine = new VideoTrimSDKLib.MVVideoTrimer();
            base.OnStartup(e);
        }
    }
}
