using System.Windows.Controls;

namespace MiriBex.Desktop.Views
{
    /// <summary>
    /// Interaction logic for InvoiceEditView.xaml
    /// </summary>
    public partial class InvoiceEditView : UserControl
    {
        public InvoiceEditView()
        {
            InitializeComponent();
        }
    }
}
