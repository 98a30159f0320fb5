using System.Windows;

namespace mTVS_UIElements
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// <para>This is the main Trim window.</para>
    /// </summary>
    public partial class Window1 : Window
    {
        public Window1()
        {
            InitializeComponent();
        }
    }
}
