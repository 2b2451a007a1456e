using System.Windows.Controls;

namespace MiriBex.Desktop.Views
{
    /// <summary>
    /// Interaction logic for PaymentsListView.xaml
    /// </summary>
    public partial class PaymentsListView : UserControl
    {
        public PaymentsListView()
        {
            InitializeComponent();
        }
    }
}
