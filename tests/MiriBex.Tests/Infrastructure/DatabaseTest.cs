using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;
using MiriBex.Infrastructure.DependencyInjection;

namespace MiriBex.Tests.Infrastructure;

/// <summary>
/// Joins the services as the program does (AddMiriBexInfrastructure, then InitializeDatabaseAsync,
/// services taken from the root provider) over a data folder of its own: on Linux the local
/// application-data folder follows XDG_DATA_HOME, which each test points at a fresh temp folder.
/// Tests that use it run one at a time, since that variable is shared by the process.
/// </summary>
[Collection(nameof(DatabaseTest))]
public abstract class DatabaseTest : IAsyncLifetime
{
    private readonly string _dataHome = Path.Combine(Path.GetTempPath(), "miribex-test-" + Guid.NewGuid().ToString("N"));

    protected ServiceProvider Services { get; private set; } = null!;

    protected string DataFolder => Path.Combine(_dataHome, "MiriBex");

    protected T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    protected virtual void ConfigureServices(IServiceCollection services)
    {
    }

    public async Task InitializeAsync()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
        var services = new ServiceCollection();
        services.AddMiriBexInfrastructure();
        ConfigureServices(services);
        Services = services.BuildServiceProvider();
        await Services.InitializeDatabaseAsync();
    }

    public async Task DisposeAsync()
    {
        await Services.DisposeAsync();
        SqliteConnection.ClearAllPools();
        Directory.Delete(_dataHome, recursive: true);
    }

    /// <summary>Saves the company profile that first run asks for.</summary>
    protected Task<CompanySettingsDto> SaveCompanyAsync(string invoicePrefix = "INV-", int nextInvoiceNumber = 1) =>
        Get<ICompanySettingsService>().SaveAsync(new CompanySettingsDto
        {
            BusinessName = "Test Traders",
            Country = "India",
            CurrencyCode = "INR",
            CurrencySymbol = "₹",
            InvoicePrefix = invoicePrefix,
            NextInvoiceNumber = nextInvoiceNumber,
        });

    protected Task<CustomerDto> AddCustomerAsync(string name) =>
        Get<ICustomerService>().CreateAsync(new CustomerDto { Name = name });

    /// <summary>Saves an invoice with one untaxed line per (description, quantity, unit price).</summary>
    protected Task<InvoiceDto> CreateInvoiceAsync(int customerId, DateTime invoiceDate, DateTime dueDate, bool asDraft,
        params (string Description, decimal Quantity, decimal UnitPrice)[] lines) =>
        Get<IInvoiceService>().CreateAsync(new InvoiceDto
        {
            CustomerId = customerId,
            InvoiceDate = invoiceDate,
            DueDate = dueDate,
            Items = lines.Select(l => new InvoiceItemDto { Description = l.Description, Quantity = l.Quantity, UnitPrice = l.UnitPrice }).ToList(),
        }, asDraft);
}

[CollectionDefinition(nameof(DatabaseTest), DisableParallelization = true)]
public class DatabaseTestCollection
{
}
