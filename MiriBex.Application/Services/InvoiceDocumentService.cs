/*
 * Builds a presentation model for one invoice from four existing services. GetInvoiceDocumentAsync
 * loads the invoice, then its customer by the invoice's CustomerId, then the company settings,
 * then the payment status. It throws ValidationException at the first missing piece. Amounts are
 * copied from the invoice DTO rather than recalculated, currency and footer come from the company
 * settings, and both addresses are composed by AddressFormatter.
 */
using MiriBex.Application.Documents;
using MiriBex.Application.DTOs;
using MiriBex.Application.Formatting;
using MiriBex.Application.Interfaces;

namespace MiriBex.Application.Services;

/// <summary>
/// Builds the presentation-ready <see cref="InvoiceDocumentModel"/> by composing the existing invoice,
/// customer, company settings and payment services — without duplicating any persistence or calculation logic.
/// </summary>
public class InvoiceDocumentService : IInvoiceDocumentService
{
    /// <summary>
    /// Read-only dependencies set once by the constructor; the service keeps no other state.
    /// </summary>
    private readonly IInvoiceService _invoiceService;
    private readonly ICustomerService _customerService;
    private readonly ICompanySettingsService _companySettingsService;
    private readonly IPaymentService _paymentService;

    public InvoiceDocumentService(
        IInvoiceService invoiceService,
        ICustomerService customerService,
        ICompanySettingsService companySettingsService,
        IPaymentService paymentService)
    {
        _invoiceService = invoiceService;
        _customerService = customerService;
        _companySettingsService = companySettingsService;
        _paymentService = paymentService;
    }

    public async Task<InvoiceDocumentModel> GetInvoiceDocumentAsync(int invoiceId, CancellationToken cancellationToken = default)
    {
        // Each lookup stops the whole build with a specific message when its piece is missing.
        var invoice = await _invoiceService.GetByIdAsync(invoiceId, cancellationToken)
            ?? throw new ValidationException($"Invoice #{invoiceId} was not found.");

        var customer = await _customerService.GetByIdAsync(invoice.CustomerId, cancellationToken)
            ?? throw new ValidationException($"Customer #{invoice.CustomerId} for invoice #{invoiceId} was not found.");

        // Without a saved profile no document can be produced, since currency, footer and company
        // details all come from it.
        var companySettings = await _companySettingsService.GetAsync(cancellationToken)
            ?? throw new ValidationException("Company settings have not been configured yet.");

        // Only the payment status comes from the payment service; paid and outstanding amounts
        // come from the invoice's own PaidAmount and BalanceAmount.
        var paymentStatus = await _paymentService.GetPaymentStatusAsync(invoiceId, cancellationToken);

        // The currency code and symbol come from the current company settings, not from the
        // invoice.
        return new InvoiceDocumentModel
        {
            Company = MapCompany(companySettings),
            Customer = MapCustomer(customer),
            InvoiceNumber = invoice.InvoiceNumber,
            InvoiceDate = invoice.InvoiceDate,
            DueDate = invoice.DueDate,
            Status = invoice.Status,
            CurrencyCode = companySettings.CurrencyCode,
            CurrencySymbol = companySettings.CurrencySymbol,
            Items = invoice.Items.Select(MapItem).ToList(),
            Subtotal = invoice.Subtotal,
            DiscountAmount = invoice.DiscountAmount,
            TaxAmount = invoice.TaxAmount,
            TotalAmount = invoice.TotalAmount,
            PaymentSummary = new InvoiceDocumentPaymentSummary
            {
                PaidAmount = invoice.PaidAmount,
                OutstandingAmount = invoice.BalanceAmount,
                PaymentStatus = paymentStatus,
            },
            Notes = invoice.Notes,
            TermsAndConditions = invoice.TermsAndConditions,
            Footer = companySettings.InvoiceFooter,
        };
    }

    /// <summary>
    /// BusinessName becomes CompanyName, and the six address parts are joined into one string by
    /// AddressFormatter.Compose.
    /// </summary>
    private static InvoiceDocumentCompany MapCompany(CompanySettingsDto company) => new()
    {
        CompanyName = company.BusinessName,
        Address = AddressFormatter.Compose(
            company.AddressLine1, company.AddressLine2, company.City, company.State, company.PostalCode, company.Country),
        Phone = company.Phone,
        Email = company.Email,
        Website = company.Website,
        TaxNumber = company.TaxNumber,
        TaxLabel = company.TaxLabel,
        LogoPath = company.LogoPath,
    };

    /// <summary>
    /// The customer's name and company name stay separate; the address is composed in the same way
    /// as the company's.
    /// </summary>
    private static InvoiceDocumentCustomer MapCustomer(CustomerDto customer) => new()
    {
        CustomerName = customer.Name,
        CompanyName = customer.CompanyName,
        Address = AddressFormatter.Compose(
            customer.AddressLine1, customer.AddressLine2, customer.City, customer.State, customer.PostalCode, customer.Country),
        Phone = customer.Phone,
        Email = customer.Email,
        TaxNumber = customer.TaxNumber,
    };

    /// <summary>
    /// Copies stored per-line amounts (discount, tax, line total) as they are, with no rounding or
    /// recalculation.
    /// </summary>
    private static InvoiceDocumentItem MapItem(InvoiceItemDto item) => new()
    {
        Description = item.Description,
        Quantity = item.Quantity,
        Unit = item.Unit,
        UnitPrice = item.UnitPrice,
        DiscountPercent = item.DiscountPercent,
        DiscountAmount = item.DiscountAmount,
        TaxRate = item.TaxRate,
        TaxAmount = item.TaxAmount,
        LineTotal = item.LineTotal,
    };
}
