using System.Windows;

namespace mTVS_UIElements
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// <para>This is the main Trim window.</para>
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// Does not call InitializeComponent, so the named XAML buttons stay unloaded and null.
        /// </summary>
        public Window1()
        {
        }
    }
}
