using System.Windows;

namespace Toolbox
{
    /// <summary>
    /// Base window of the program's dialogs: no taskbar entry, centred on its owner.
    /// </summary>
    public class Dialog : Window
    {
        public Dialog()
        {
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
    }
}
