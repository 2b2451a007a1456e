// ReportType.cs names the WPF part's views namespace in a using line but takes no type from it; it stays empty here.
namespace MiriBex.Desktop.Views;
