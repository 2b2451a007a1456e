/*
 * Loads a dashboard summary from the dashboard service, either for all time or for the current
 * calendar month, and exposes its totals and invoice counts as read-only properties. The
 * constructor starts a first load. The range commands set the month flag and then reload, while
 * refresh reloads with whatever flag is already set. Each load replaces the stored summary and
 * raises change notifications for the eight properties that read from it. IsLoading is true while
 * a load runs and is cleared even if the service throws.
 */
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;

namespace MiriBex.Desktop.ViewModels;

public class DashboardViewModel : ObservableObject
{
    #region Fields

    private readonly IDashboardService _dashboardService;
    private bool _isThisMonth;
    private bool _isLoading;
    /// <summary>
    /// Starts as an empty DTO so the derived properties have values before the first load finishes.
    /// </summary>
    private DashboardSummaryDto _summary = new();

    #endregion

    #region Properties

    public bool IsThisMonth { get => _isThisMonth; private set => SetProperty(ref _isThisMonth, value); }
    public bool IsLoading { get => _isLoading; private set => SetProperty(ref _isLoading, value); }

    /// <summary>
    /// These properties have no backing fields of their own, so LoadAsync must raise their change
    /// notifications by hand after swapping the summary.
    /// </summary>
    public decimal TotalInvoiced => _summary.TotalInvoiced;
    public decimal TotalPaid => _summary.TotalPaid;
    public decimal TotalOutstanding => _summary.TotalOutstanding;
    public decimal OverdueAmount => _summary.OverdueAmount;
    public int PaidInvoiceCount => _summary.PaidInvoiceCount;
    public int PartiallyPaidInvoiceCount => _summary.PartiallyPaidInvoiceCount;
    public int UnpaidInvoiceCount => _summary.UnpaidInvoiceCount;
    public int OverdueInvoiceCount => _summary.OverdueInvoiceCount;

    #endregion

    #region Commands

    public RelayCommand AllTimeCommand { get; }
    public RelayCommand ThisMonthCommand { get; }
    public RelayCommand RefreshCommand { get; }

    #endregion

    #region Constructor

    public DashboardViewModel(IDashboardService dashboardService)
    {
        _dashboardService = dashboardService;
        AllTimeCommand = new RelayCommand(async () => await SetRangeAsync(thisMonth: false));
        ThisMonthCommand = new RelayCommand(async () => await SetRangeAsync(thisMonth: true));
        RefreshCommand = new RelayCommand(async () => await LoadAsync());
        // The first load is not awaited, so the constructor returns before the summary arrives.
        _ = LoadAsync();
    }

    #endregion

    #region Private methods

    private async Task SetRangeAsync(bool thisMonth)
    {
        // The flag is set before reloading because LoadAsync reads it to pick the date range.
        IsThisMonth = thisMonth;
        await LoadAsync();
    }

    #endregion

    #region Public methods

    public async Task LoadAsync()
    {
        IsLoading = true;
        try
        {
            // Leaving both bounds null asks the service for the all-time summary.
            DateTime? from = null, to = null;
            if (IsThisMonth)
            {
                var now = DateTime.Today;
                from = new DateTime(now.Year, now.Month, 1);
                // The range runs from the first to the last day of the month, so a 30-day month
                // gives day 1 to day 30, and a 31-day month gives day 1 to day 31.
                to = from.Value.AddMonths(1).AddDays(-1);
            }

            _summary = await _dashboardService.GetSummaryAsync(from, to);

            OnPropertyChanged(nameof(TotalInvoiced));
            OnPropertyChanged(nameof(TotalPaid));
            OnPropertyChanged(nameof(TotalOutstanding));
            OnPropertyChanged(nameof(OverdueAmount));
            OnPropertyChanged(nameof(PaidInvoiceCount));
            OnPropertyChanged(nameof(PartiallyPaidInvoiceCount));
            OnPropertyChanged(nameof(UnpaidInvoiceCount));
            OnPropertyChanged(nameof(OverdueInvoiceCount));
        }
        finally
        {
            // Runs on failure as well, so the view never stays stuck in the loading state.
            IsLoading = false;
        }
    }

    #endregion
}
