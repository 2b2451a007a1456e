using System.Windows.Controls;

namespace MiriBex.Desktop.Views
{
    /// <summary>
    /// Interaction logic for BackupRestoreView.xaml
    /// </summary>
    public partial class BackupRestoreView : UserControl
    {
        public BackupRestoreView()
        {
            InitializeComponent();
        }
    }
}
