/*
 * Turns an InvoiceDocumentModel into PdfInvoiceContent by formatting every value to text up front.
 * Build maps the header, company, customer and totals fields and hands each item, together with
 * the document's currency symbol, to BuildItemRow, so all amounts on one invoice share a single
 * symbol. Money goes through MoneyFormatter, while dates, quantities and percentages use the
 * invariant culture, so the output does not depend on the machine's locale. Blank optional parts
 * such as phone, email, tax numbers and logo path are dropped rather than printed as empty labels
 * or separators.
 */
using System.Globalization;
using MiriBex.Application.Documents;
using MiriBex.Application.DTOs;
using MiriBex.Application.Formatting;
using MiriBex.Domain.Entities;

namespace MiriBex.Infrastructure.Pdf;

public static class PdfInvoiceContentBuilder
{
    /// <summary>
    /// Gives a two-digit day, an abbreviated month name and a four-digit year; with the invariant
    /// culture the month names stay in English.
    /// </summary>
    private const string DateFormat = "dd MMM yyyy";

    public static PdfInvoiceContent Build(InvoiceDocumentModel document)
    {
        return new PdfInvoiceContent
        {
            InvoiceNumber = document.InvoiceNumber,
            InvoiceDateDisplay = document.InvoiceDate.ToString(DateFormat, CultureInfo.InvariantCulture),
            DueDateDisplay = document.DueDate.ToString(DateFormat, CultureInfo.InvariantCulture),
            Status = document.Status,
            CompanyName = document.Company.CompanyName,
            CompanyAddress = document.Company.Address,
            CompanyContactLine = JoinNonEmpty(" | ", document.Company.Phone, document.Company.Email),
            CompanyWebsite = document.Company.Website,
            CompanyTaxLine = FormatTaxLine(document.Company.TaxLabel, document.Company.TaxNumber),
            CompanyLogoPath = string.IsNullOrWhiteSpace(document.Company.LogoPath) ? null : document.Company.LogoPath,
            CustomerName = document.Customer.CustomerName,
            CustomerCompanyName = document.Customer.CompanyName,
            CustomerAddress = document.Customer.Address,
            CustomerContactLine = JoinNonEmpty(" | ", document.Customer.Phone, document.Customer.Email),
            CustomerTaxLine = string.IsNullOrWhiteSpace(document.Customer.TaxNumber)
                ? string.Empty
                : "Tax No: " + document.Customer.TaxNumber,
            Items = document.Items.Select(item => BuildItemRow(item, document.CurrencySymbol)).ToList(),
            SubtotalDisplay = FormatMoney(document.Subtotal, document.CurrencySymbol),
            DiscountDisplay = FormatMoney(document.DiscountAmount, document.CurrencySymbol),
            TaxDisplay = FormatMoney(document.TaxAmount, document.CurrencySymbol),
            TotalDisplay = FormatMoney(document.TotalAmount, document.CurrencySymbol),
            PaidDisplay = FormatMoney(document.PaymentSummary.PaidAmount, document.CurrencySymbol),
            OutstandingDisplay = FormatMoney(document.PaymentSummary.OutstandingAmount, document.CurrencySymbol),
            PaymentStatusLabel = FormatStatusLabel(document.PaymentSummary.PaymentStatus),
            Notes = document.Notes,
            TermsAndConditions = document.TermsAndConditions,
            Footer = document.Footer
        };
    }

    private static PdfInvoiceItemRow BuildItemRow(InvoiceDocumentItem item, string currencySymbol)
    {
        return new PdfInvoiceItemRow
        {
            Description = item.Description,
            QuantityDisplay = FormatQuantity(item.Quantity),
            Unit = item.Unit,
            UnitPriceDisplay = FormatMoney(item.UnitPrice, currencySymbol),
            DiscountDisplay = FormatDiscount(item.DiscountPercent, item.DiscountAmount, currencySymbol),
            TaxDisplay = FormatTax(item.TaxRate, item.TaxAmount, currencySymbol),
            LineTotalDisplay = FormatMoney(item.LineTotal, currencySymbol)
        };
    }

    private static string FormatMoney(decimal amount, string currencySymbol)
        => MoneyFormatter.Format(amount, currencySymbol);

    /// <summary>
    /// Keeps at most four decimals and drops trailing zeros: 2.5000 gives "2.5", 3 gives "3", and
    /// 1.23456 rounds to "1.2346".
    /// </summary>
    private static string FormatQuantity(decimal quantity)
        => quantity.ToString("0.####", CultureInfo.InvariantCulture);

    /// <summary>
    /// Returns "-" only when both inputs are zero or negative. A positive percent takes precedence:
    /// percent 10 with amount 5 gives "10% (" plus the money text plus ")", while percent 0 with
    /// amount 5 gives the money text alone. The percent keeps at most two decimals.
    /// </summary>
    private static string FormatDiscount(decimal discountPercent, decimal discountAmount, string currencySymbol)
    {
        if (discountAmount <= 0 && discountPercent <= 0)
        {
            return "-";
        }

        var amountText = FormatMoney(discountAmount, currencySymbol);

        return discountPercent > 0
            ? discountPercent.ToString("0.##", CultureInfo.InvariantCulture) + "% (" + amountText + ")"
            : amountText;
    }

    /// <summary>
    /// Follows the same rule as FormatDiscount, so a positive rate with a zero tax amount still
    /// shows the rate followed by the formatted zero amount in brackets.
    /// </summary>
    private static string FormatTax(decimal taxRate, decimal taxAmount, string currencySymbol)
    {
        if (taxAmount <= 0 && taxRate <= 0)
        {
            return "-";
        }

        var amountText = FormatMoney(taxAmount, currencySymbol);

        return taxRate > 0
            ? taxRate.ToString("0.##", CultureInfo.InvariantCulture) + "% (" + amountText + ")"
            : amountText;
    }

    /// <summary>
    /// Known values get spaced, readable labels; any other enum value falls back to its enum name.
    /// </summary>
    private static string FormatStatusLabel(PaymentStatusView status)
    {
        return status switch
        {
            PaymentStatusView.Paid => "Paid",
            PaymentStatusView.PartiallyPaid => "Partially Paid",
            PaymentStatusView.Unpaid => "Unpaid",
            PaymentStatusView.Overdue => "Overdue",
            _ => status.ToString()
        };
    }

    /// <summary>
    /// Returns empty when there is no tax number, even if a label is set; a blank label falls back
    /// to "Tax No", so label "VAT" with number "123" gives "VAT: 123".
    /// </summary>
    private static string FormatTaxLine(string taxLabel, string taxNumber)
    {
        if (string.IsNullOrWhiteSpace(taxNumber))
        {
            return string.Empty;
        }

        var label = string.IsNullOrWhiteSpace(taxLabel) ? "Tax No" : taxLabel;

        return label + ": " + taxNumber;
    }

    /// <summary>
    /// Skips null and whitespace parts so that no separator is left dangling: an empty phone with a
    /// set email yields the email alone, and when both are empty the result is an empty string.
    /// </summary>
    private static string JoinNonEmpty(string separator, params string[] parts)
    {
        return string.Join(separator, parts.Where(p => !string.IsNullOrWhiteSpace(p)));
    }
}
