/*
 * Names the kinds of report: invoice summaries, sales breakdowns, invoices by payment state,
 * payments, outstanding balances and aging, and a financial summary.
 */
using System.Windows;
using Microsoft.Win32;
using MiriBex.Application.Documents;
using MiriBex.Application.DTOs;
using MiriBex.Application;
using MiriBex.Application.Formatting;
using MiriBex.Application.Interfaces;
using MiriBex.Desktop.Services;
using MiriBex.Desktop.Views;
using MiriBex.Domain.Entities;

namespace MiriBex.Desktop.ViewModels;

public enum ReportType
{
    /// <summary>
    /// Underlying values follow declaration order from 0, so reordering members changes them.
    /// </summary>
    InvoiceSummary,
    SalesByDate,
    SalesByCustomer,
    SalesByProduct,
    PaidInvoices,
    UnpaidInvoices,
    PartiallyPaidInvoices,
    OverdueInvoices,
    VoidInvoices,
    PaymentReport,
    PaymentMethodSummary,
    CustomerOutstanding,
    InvoiceOutstanding,
    OutstandingAging,
    FinancialSummary
}
