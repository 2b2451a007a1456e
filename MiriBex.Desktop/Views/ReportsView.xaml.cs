/*
 * Builds the results grid's columns in code from the column definitions for the selected report
 * type, and rebuilds them whenever the view model raises ColumnsNeeded.
 */
using System.Windows;
using System.Windows.Controls;
using MiriBex.Desktop.ViewModels;

namespace MiriBex.Desktop.Views;

public partial class ReportsView : UserControl
{
    public ReportsView()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue is ReportsViewModel oldViewModel)
        {
            // Unsubscribing stops the previous view model from rebuilding this grid after the
            // DataContext has moved on.
            oldViewModel.ColumnsNeeded -= BuildColumns;
        }

        if (e.NewValue is ReportsViewModel newViewModel)
        {
            newViewModel.ColumnsNeeded += BuildColumns;
            // Builds right away for the current report type instead of waiting for the next
            // ColumnsNeeded.
            BuildColumns(newViewModel.SelectedReportType);
        }
    }

    private void BuildColumns(ReportType reportType)
    {
        ResultsGrid.Columns.Clear();

        foreach (var definition in ReportColumns.For(reportType))
        {
            ResultsGrid.Columns.Add(new DataGridTextColumn
            {
                Header = definition.Header,
                Binding = new System.Windows.Data.Binding(definition.PropertyName),
                Width = definition.Width,
            });
        }
    }
}
