/*
 * Loads invoice totals and status counts from the dashboard service and exposes them as read-only
 * bindable properties. The constructor starts an all-time load, the two range commands set
 * IsThisMonth and reload, and Refresh reloads with whatever range is current. Each load replaces
 * the whole summary object, then raises a change notification for every pass-through property so
 * bindings re-read it.
 */
using System;
using System.Threading.Tasks;
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;

namespace MiriBex.Desktop.ViewModels
{
    public class DashboardViewModel : ObservableObject
    {
        private readonly IDashboardService _dashboardService;

        public DashboardViewModel(IDashboardService dashboardService)
        {
            _dashboardService = dashboardService;
            AllTimeCommand = new RelayCommand(async () => await SetRangeAsync(false));
            ThisMonthCommand = new RelayCommand(async () => await SetRangeAsync(true));
            RefreshCommand = new RelayCommand(async () => await LoadAsync());
            // Started without awaiting so the constructor returns at once; IsThisMonth is still
            // false here, so the first load covers all time.
            _ = LoadAsync();
        }

        /// <summary>
        /// Initialised before the constructor body runs, so the pass-through properties read zeros
        /// instead of failing until the first load finishes.
        /// </summary>
        private DashboardSummaryDto _summary = new DashboardSummaryDto();

        private bool _isThisMonth;
        public bool IsThisMonth
        {
            get => _isThisMonth;
            private set => SetProperty(ref _isThisMonth, value);
        }

        private bool _isLoading;
        private int _loadVersion;
        public bool IsLoading
        {
            get => _isLoading;
            private set => SetProperty(ref _isLoading, value);
        }

        public decimal TotalInvoiced => _summary.TotalInvoiced;
        public decimal TotalPaid => _summary.TotalPaid;
        public decimal TotalOutstanding => _summary.TotalOutstanding;
        public decimal OverdueAmount => _summary.OverdueAmount;

        public int PaidInvoiceCount => _summary.PaidInvoiceCount;
        public int PartiallyPaidInvoiceCount => _summary.PartiallyPaidInvoiceCount;
        public int UnpaidInvoiceCount => _summary.UnpaidInvoiceCount;
        public int OverdueInvoiceCount => _summary.OverdueInvoiceCount;

        public RelayCommand AllTimeCommand { get; }
        public RelayCommand ThisMonthCommand { get; }
        public RelayCommand RefreshCommand { get; }

        private async Task SetRangeAsync(bool thisMonth)
        {
            // The flag is set before loading because LoadAsync reads it to decide the date range.
            IsThisMonth = thisMonth;
            await LoadAsync();
        }

        public async Task LoadAsync()
        {
            // Only the newest load fills in its results and clears the flag; an older one that finishes later is dropped.
            var loadVersion = ++_loadVersion;
            IsLoading = true;
            try
            {
                DateTime? from = null;
                DateTime? to = null;
                // Null bounds ask for all time. For this month the range runs from the first day
                // to the last day, both at midnight: in a 31-day month, adding one month to day 1
                // gives day 1 of the next month, and stepping back one day gives day 31.
                if (IsThisMonth)
                {
                    var today = DateTime.Today;
                    from = new DateTime(today.Year, today.Month, 1);
                    to = from.Value.AddMonths(1).AddDays(-1);
                }

                _summary = await _dashboardService.GetSummaryAsync(from, to);
                if (loadVersion != _loadVersion)
                {
                    return;
                }

                // The totals and counts have no setters, so each name must be raised here after
                // _summary is replaced; a new pass-through property needs its own line or its
                // binding keeps the old value.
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
                // Cleared in finally by the newest load, so the loading indicator goes off even
                // when the service throws.
                if (loadVersion == _loadVersion)
                {
                    IsLoading = false;
                }
            }
        }
    }
}
