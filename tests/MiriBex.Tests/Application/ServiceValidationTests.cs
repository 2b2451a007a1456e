/*
 * Checks that each application service rejects bad input with a ValidationException whose Errors
 * list holds one message per broken rule. Each service gets a repository whose every method throws
 * NotImplementedException, so a test passes only if validation stops the call before storage is
 * touched. Assert.ThrowsAsync demands the exact exception type, so a repository's exception would
 * fail the test. The expected lists are compared element by element, which pins both the wording
 * and the order in which the services check fields.
 */
using MiriBex.Application;
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;
using MiriBex.Application.Services;
using MiriBex.Domain.Entities;

namespace MiriBex.Tests.Application;

public class ServiceValidationTests
{
    [Fact]
    public async Task Company_settings_report_every_broken_field()
    {
        var service = new CompanySettingsService(new UnusedCompanySettingsRepository());
        // BusinessName and Country are left unset, so they fail as required. Every other field
        // breaks a length, format or range rule just past its limit: for example, 4 currency
        // characters against 3, 21 prefix characters against 20, and 2001 note characters against
        // 2000.
        var dto = new CompanySettingsDto
        {
            CurrencyCode = "USDX",
            CurrencySymbol = "ABCDEF",
            Email = "no-at-sign",
            Website = "not a url",
            InvoicePrefix = new string('P', 21),
            DefaultDueDays = -1,
            DefaultNotes = new string('n', 2001),
            DefaultTermsAndConditions = new string('t', 2001),
        };

        var ex = await Assert.ThrowsAsync<ValidationException>(() => service.SaveAsync(dto));

        Assert.Equal(
        [
            "Business name is required.",
            "Currency code cannot exceed 3 characters (e.g. USD, AED, INR).",
            "Currency symbol cannot exceed 5 characters.",
            "Country is required.",
            "Email address does not look valid.",
            "Website does not look like a valid URL (e.g. https://example.com).",
            "Invoice prefix cannot exceed 20 characters.",
            "Default due days cannot be negative.",
            "Default notes cannot exceed 2000 characters.",
            "Default terms & conditions cannot exceed 2000 characters.",
        ], ex.Errors);
    }

    [Fact]
    public async Task Customer_needs_a_name_and_a_plausible_email()
    {
        var service = new CustomerService(new UnusedCustomerRepository());

        // A name of only a space counts as missing, and an email without an at sign is rejected.
        var ex = await Assert.ThrowsAsync<ValidationException>(
            () => service.CreateAsync(new CustomerDto { Name = " ", Email = "someone.example.com" }));

        Assert.Equal(["Customer name is required.", "Email address looks invalid."], ex.Errors);
    }

    [Fact]
    public async Task Product_needs_a_name_and_no_negative_price_or_tax()
    {
        var service = new ProductService(new UnusedProductRepository());

        var ex = await Assert.ThrowsAsync<ValidationException>(
            () => service.CreateAsync(new ProductDto { SellingPrice = -1m, TaxRate = -5m }));

        Assert.Equal(
            ["Product/service name is required.", "Selling price cannot be negative.", "Tax rate cannot be negative."],
            ex.Errors);
    }

    [Fact]
    public async Task Invoice_needs_a_customer_items_and_a_due_date_not_before_the_invoice_date()
    {
        // InvoiceService gets a real InvoiceCalculationService; only the repository is a throwing
        // double.
        var service = new InvoiceService(new UnusedInvoiceRepository(), new InvoiceCalculationService());
        // CustomerId and Items stay at their defaults, and the due date is one day before the
        // invoice date. A due date equal to the invoice date, as in the next test, raises no
        // error.
        var dto = new InvoiceDto { InvoiceDate = new DateTime(2026, 3, 10), DueDate = new DateTime(2026, 3, 9) };

        var ex = await Assert.ThrowsAsync<ValidationException>(() => service.CreateAsync(dto, asDraft: false));

        Assert.Equal(
        [
            "A customer is required.",
            "At least one invoice item is required.",
            "Due date cannot be before the invoice date.",
        ], ex.Errors);
    }

    [Fact]
    public async Task Invoice_lines_need_a_description_and_sane_quantity_price_tax_and_discount()
    {
        var service = new InvoiceService(new UnusedInvoiceRepository(), new InvoiceCalculationService());
        var day = new DateTime(2026, 3, 10);
        // The first item breaks every line rule at once. The second breaks only the discount cap,
        // 100.01% against 100%, and its unset tax rate draws no error.
        var dto = new InvoiceDto
        {
            CustomerId = 1,
            InvoiceDate = day,
            DueDate = day,
            Items =
            [
                new InvoiceItemDto { Description = "", Quantity = 0m, UnitPrice = -1m, TaxRate = -1m, DiscountPercent = -1m },
                new InvoiceItemDto { Description = "Repair", Quantity = 1m, UnitPrice = 10m, DiscountPercent = 100.01m },
            ],
        };

        // UpdateAsync with asDraft true still runs these checks, so a draft is not exempt from the
        // line rules.
        var ex = await Assert.ThrowsAsync<ValidationException>(() => service.UpdateAsync(dto, asDraft: true));

        // Line messages name the item by its quoted description, so the first item's messages show
        // an empty pair of quotes. A missing description is reported before the item's numeric
        // rules, and items are checked in list order.
        Assert.Equal(
        [
            "Line item description is required.",
            "Quantity must be greater than zero for \"\".",
            "Price cannot be negative for \"\".",
            "Tax rate cannot be negative for \"\".",
            "Discount cannot be negative for \"\".",
            "Discount cannot exceed 100% for \"Repair\".",
        ], ex.Errors);
    }

    // Validation throws before any repository call, so these are never reached.
    private sealed class UnusedCompanySettingsRepository : ICompanySettingsRepository
    {
        public Task<CompanySettings?> GetAsync(CancellationToken cancellationToken = default) => throw new NotImplementedException();
        public Task<CompanySettings> UpsertAsync(CompanySettings settings, CancellationToken cancellationToken = default) => throw new NotImplementedException();
    }

    private sealed class UnusedCustomerRepository : ICustomerRepository
    {
        public Task<List<Customer>> GetAllAsync(bool includeInactive, string? searchText, CancellationToken cancellationToken = default) => throw new NotImplementedException();
        public Task<Customer?> GetByIdAsync(int id, CancellationToken cancellationToken = default) => throw new NotImplementedException();
        public Task<Customer> AddAsync(Customer customer, CancellationToken cancellationToken = default) => throw new NotImplementedException();
        public Task UpdateAsync(Customer customer, CancellationToken cancellationToken = default) => throw new NotImplementedException();
    }

    private sealed class UnusedProductRepository : IProductRepository
    {
        public Task<List<Product>> GetAllAsync(bool includeInactive, string? searchText, CancellationToken cancellationToken = default) => throw new NotImplementedException();
        public Task<Product?> GetByIdAsync(int id, CancellationToken cancellationToken = default) => throw new NotImplementedException();
        public Task<Product> AddAsync(Product product, CancellationToken cancellationToken = default) => throw new NotImplementedException();
        public Task UpdateAsync(Product product, CancellationToken cancellationToken = default) => throw new NotImplementedException();
    }

    private sealed class UnusedInvoiceRepository : IInvoiceRepository
    {
        public Task<List<Invoice>> GetAllAsync(DateTime? fromDate, DateTime? toDate, string? searchText, CancellationToken cancellationToken = default) => throw new NotImplementedException();
        public Task<Invoice?> GetByIdAsync(int id, CancellationToken cancellationToken = default) => throw new NotImplementedException();
        public Task<Invoice> AddAsync(Invoice invoice, CancellationToken cancellationToken = default) => throw new NotImplementedException();
        public Task UpdateAsync(Invoice invoice, CancellationToken cancellationToken = default) => throw new NotImplementedException();
        /// <summary>
        /// GetByCustomerIdAsync belongs to the interface, so it has to be implemented even though
        /// no test path calls it.
        /// </summary>
        public Task<List<Invoice>> GetByCustomerIdAsync(int customerId, CancellationToken cancellationToken = default) => throw new NotImplementedException();
    }
}
