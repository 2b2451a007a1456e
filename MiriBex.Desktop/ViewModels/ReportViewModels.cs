/*
 * Defines display-side shapes for report screens. There are string-only row classes whose fields
 * hold values that are already formatted, a label and value card for summary figures, and column
 * definitions naming the property each grid column reads. ReportColumns.For maps a ReportType to
 * its ordered column list of header, property name and width. The property names come from nameof,
 * so a rename of a referenced member shows up at compile time. The names themselves are plain
 * strings, so one list can serve any row object that has properties with those names.
 */
using System.Windows;
using MiriBex.Application;
using MiriBex.Application.DTOs;
using MiriBex.Application.DTOs.Reports;
using MiriBex.Application.Interfaces;
using MiriBex.Desktop.Services;
using Microsoft.Win32;

namespace MiriBex.Desktop.ViewModels;

/// <summary>
/// One customer's line in the sales-by-customer report, with counts and amounts kept as text so the
/// grid shows them unchanged.
/// </summary>
public class CustomerSalesReportDisplayRow
{
    public string CustomerName { get; set; } = string.Empty;
    public string InvoiceCount { get; set; } = string.Empty;
    public string GrossSales { get; set; } = string.Empty;
    public string Discounts { get; set; } = string.Empty;
    public string Tax { get; set; } = string.Empty;
    public string NetInvoiceValue { get; set; } = string.Empty;
    public string PaymentsReceived { get; set; } = string.Empty;
    public string Outstanding { get; set; } = string.Empty;
}

/// <summary>
/// One customer's totals for the customer outstanding report, as formatted text.
/// </summary>
public class CustomerOutstandingReportDisplayRow
{
    public string CustomerName { get; set; } = string.Empty;
    public string TotalInvoiced { get; set; } = string.Empty;
    public string TotalPaid { get; set; } = string.Empty;
    public string Outstanding { get; set; } = string.Empty;
}

/// <summary>
/// One invoice in the invoice list reports; its property names match the invoice column set in
/// ReportColumns.
/// </summary>
public class InvoiceReportDisplayRow
{
    public string InvoiceNumber { get; set; } = string.Empty;
    public string InvoiceDate { get; set; } = string.Empty;
    public string DueDate { get; set; } = string.Empty;
    public string CustomerName { get; set; } = string.Empty;
    public string TotalAmount { get; set; } = string.Empty;
    public string PaidAmount { get; set; } = string.Empty;
    public string OutstandingAmount { get; set; } = string.Empty;
    public string PaymentStatus { get; set; } = string.Empty;
}

/// <summary>
/// One voided invoice, carrying the totals it had before voiding and when it was last modified.
/// </summary>
public class VoidInvoiceReportDisplayRow
{
    public string InvoiceNumber { get; set; } = string.Empty;
    public string InvoiceDate { get; set; } = string.Empty;
    public string CustomerName { get; set; } = string.Empty;
    public string OriginalInvoiceTotal { get; set; } = string.Empty;
    public string OriginalPaidAmount { get; set; } = string.Empty;
    public string LastModifiedAt { get; set; } = string.Empty;
}

/// <summary>
/// One product or service line in the sales-by-product report, keyed by description rather than by
/// code.
/// </summary>
public class ProductSalesReportDisplayRow
{
    public string Description { get; set; } = string.Empty;
    public string Quantity { get; set; } = string.Empty;
    public string GrossAmount { get; set; } = string.Empty;
    public string Discount { get; set; } = string.Empty;
    public string Tax { get; set; } = string.Empty;
    public string NetAmount { get; set; } = string.Empty;
}

/// <summary>
/// One payment in the payment report, as formatted text.
/// </summary>
public class PaymentReportDisplayRow
{
    public string PaymentDate { get; set; } = string.Empty;
    public string InvoiceNumber { get; set; } = string.Empty;
    public string CustomerName { get; set; } = string.Empty;
    public string Amount { get; set; } = string.Empty;
    public string PaymentMethod { get; set; } = string.Empty;
    public string Reference { get; set; } = string.Empty;
    /// <summary>
    /// The source for the payment report's Note column.
    /// </summary>
    public string VoidNote { get; set; } = string.Empty;
}

/// <summary>
/// One payment method's total and count in the method summary.
/// </summary>
public class PaymentMethodSummaryDisplayRow
{
    public string PaymentMethod { get; set; } = string.Empty;
    public string Amount { get; set; } = string.Empty;
    public string PaymentCount { get; set; } = string.Empty;
}

/// <summary>
/// One open invoice in the aging report; the days overdue and the bucket it falls in are stored as
/// text.
/// </summary>
public class AgingReportDisplayRow
{
    public string InvoiceNumber { get; set; } = string.Empty;
    public string CustomerName { get; set; } = string.Empty;
    public string InvoiceDate { get; set; } = string.Empty;
    public string DueDate { get; set; } = string.Empty;
    public string TotalAmount { get; set; } = string.Empty;
    public string OutstandingAsOf { get; set; } = string.Empty;
    public string DaysOverdue { get; set; } = string.Empty;
    public string Bucket { get; set; } = string.Empty;
}

/// <summary>
/// One figure shown alongside a report, such as a label and its preformatted value; both are fixed
/// at construction.
/// </summary>
public class ReportSummaryCard
{
    public ReportSummaryCard(string label, string value)
    {
        Label = label;
        Value = value;
    }

    public string Label { get; }
    public string Value { get; }
}

/// <summary>
/// Describes one grid column; the width defaults to 130 when none is given.
/// </summary>
public class ReportColumnDefinition
{
    public ReportColumnDefinition(string header, string propertyName, double width = 130)
    {
        Header = header;
        PropertyName = propertyName;
        Width = width;
    }

    public string Header { get; }
    /// <summary>
    /// Holds the name of the row property the column shows, not the value itself.
    /// </summary>
    public string PropertyName { get; }
    public double Width { get; }
}

/// <summary>
/// Maps each report type to the columns its grid shows, in display order; each call builds new
/// lists from collection expressions.
/// </summary>
public static class ReportColumns
{
    /// <summary>
    /// Six invoice report types share one eight-column set. VoidInvoices keeps the invoice number,
    /// date and customer and adds the original total, original paid amount and modification time.
    /// PaymentReport takes six names from PaymentReportRow and its Note column from
    /// PaymentReportDisplayRow.VoidNote, while SalesByCustomer and CustomerOutstanding use
    /// display-row names only. Every column here has an explicit width, so the default of 130 is
    /// never used. Any report type without a case falls to the discard arm and gets an empty array,
    /// which means a grid with no columns.
    /// </summary>
    public static IReadOnlyList<ReportColumnDefinition> For(ReportType reportType) => reportType switch
    {
        ReportType.InvoiceSummary or ReportType.PaidInvoices or ReportType.UnpaidInvoices or ReportType.PartiallyPaidInvoices or ReportType.OverdueInvoices or ReportType.InvoiceOutstanding =>
        [
            new("Invoice #", nameof(InvoiceReportRow.InvoiceNumber), 110),
            new("Invoice Date", nameof(InvoiceReportRow.InvoiceDate), 100),
            new("Due Date", nameof(InvoiceReportRow.DueDate), 100),
            new("Customer", nameof(InvoiceReportRow.CustomerName), 180),
            new("Total", nameof(InvoiceReportRow.TotalAmount), 110),
            new("Paid", nameof(InvoiceReportRow.PaidAmount), 110),
            new("Outstanding", nameof(InvoiceReportRow.OutstandingAmount), 110),
            new("Status", nameof(InvoiceReportRow.PaymentStatus), 110)
        ],
        ReportType.VoidInvoices =>
        [
            new("Invoice #", nameof(InvoiceReportRow.InvoiceNumber), 110),
            new("Invoice Date", nameof(InvoiceReportRow.InvoiceDate), 100),
            new("Customer", nameof(InvoiceReportRow.CustomerName), 180),
            new("Original Total", nameof(VoidInvoiceReportRow.OriginalInvoiceTotal), 120),
            new("Original Paid", nameof(VoidInvoiceReportRow.OriginalPaidAmount), 120),
            new("Voided/Modified", nameof(VoidInvoiceReportRow.LastModifiedAt), 130)
        ],
        ReportType.SalesByCustomer =>
        [
            new("Customer", nameof(CustomerSalesReportDisplayRow.CustomerName), 200),
            new("Invoices", nameof(CustomerSalesReportDisplayRow.InvoiceCount), 80),
            new("Gross Sales", nameof(CustomerSalesReportDisplayRow.GrossSales), 110),
            new("Discounts", nameof(CustomerSalesReportDisplayRow.Discounts), 100),
            new("Tax", nameof(CustomerSalesReportDisplayRow.Tax), 90),
            new("Net Sales", nameof(CustomerSalesReportDisplayRow.NetInvoiceValue), 110),
            new("Paid", nameof(CustomerSalesReportDisplayRow.PaymentsReceived), 100),
            new("Outstanding", nameof(CustomerSalesReportDisplayRow.Outstanding), 110)
        ],
        ReportType.SalesByProduct =>
        [
            new("Description", nameof(ProductSalesReportRow.Description), 220),
            new("Qty", nameof(ProductSalesReportRow.Quantity), 80),
            new("Gross", nameof(ProductSalesReportRow.GrossAmount), 100),
            new("Discount", nameof(ProductSalesReportRow.Discount), 100),
            new("Tax", nameof(ProductSalesReportRow.Tax), 90),
            new("Net Amount", nameof(ProductSalesReportRow.NetAmount), 110)
        ],
        ReportType.PaymentReport =>
        [
            new("Date", nameof(PaymentReportRow.PaymentDate), 100),
            new("Invoice #", nameof(PaymentReportRow.InvoiceNumber), 110),
            new("Customer", nameof(PaymentReportRow.CustomerName), 180),
            new("Amount", nameof(PaymentReportRow.Amount), 100),
            new("Method", nameof(PaymentReportRow.PaymentMethod), 120),
            new("Reference", nameof(PaymentReportRow.Reference), 150),
            new("Note", nameof(PaymentReportDisplayRow.VoidNote), 100)
        ],
        ReportType.PaymentMethodSummary =>
        [
            new("Payment Method", nameof(PaymentMethodSummaryRow.PaymentMethod), 160),
            new("Amount", nameof(PaymentMethodSummaryRow.Amount), 120),
            new("Payment Count", nameof(PaymentMethodSummaryRow.PaymentCount), 120)
        ],
        ReportType.CustomerOutstanding =>
        [
            new("Customer", nameof(CustomerOutstandingReportDisplayRow.CustomerName), 220),
            new("Total Invoiced", nameof(CustomerOutstandingReportDisplayRow.TotalInvoiced), 130),
            new("Total Paid", nameof(CustomerOutstandingReportDisplayRow.TotalPaid), 130),
            new("Outstanding", nameof(CustomerOutstandingReportDisplayRow.Outstanding), 130)
        ],
        ReportType.OutstandingAging =>
        [
            new("Invoice #", nameof(AgingReportRow.InvoiceNumber), 110),
            new("Customer", nameof(AgingReportRow.CustomerName), 180),
            new("Invoice Date", nameof(AgingReportRow.InvoiceDate), 100),
            new("Due Date", nameof(AgingReportRow.DueDate), 100),
            new("Total", nameof(AgingReportRow.TotalAmount), 100),
            new("Outstanding", nameof(AgingReportRow.OutstandingAsOf), 110),
            new("Days Overdue", nameof(AgingReportRow.DaysOverdue), 100),
            new("Bucket", nameof(AgingReportRow.Bucket), 100)
        ],
        _ => Array.Empty<ReportColumnDefinition>()
    };
}
