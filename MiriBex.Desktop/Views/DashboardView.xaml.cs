/*
 * Code-behind that only loads the XAML markup of DashboardView.
 */
using System.Windows.Controls;

namespace MiriBex.Desktop.Views
{
    public partial class DashboardView : UserControl
    {
        public DashboardView()
        {
            InitializeComponent();
        }
    }
}
