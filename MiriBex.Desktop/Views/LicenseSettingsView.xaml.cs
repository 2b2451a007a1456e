using System.Windows.Controls;

namespace MiriBex.Desktop.Views
{
    /// <summary>
    /// Interaction logic for LicenseSettingsView.xaml
    /// </summary>
    public partial class LicenseSettingsView : UserControl
    {
        public LicenseSettingsView()
        {
            InitializeComponent();
        }
    }
}
