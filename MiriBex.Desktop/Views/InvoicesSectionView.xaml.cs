using System.Windows.Controls;

namespace MiriBex.Desktop.Views
{
    /// <summary>
    /// Interaction logic for InvoicesSectionView.xaml
    /// </summary>
    public partial class InvoicesSectionView : UserControl
    {
        public InvoicesSectionView()
        {
            InitializeComponent();
        }
    }
}
