/*
 * Registers the infrastructure services into the dependency injection container and adds a startup
 * step that applies database migrations. Nearly everything is scoped, so services resolved in one
 * scope share one MiriBexDbContext on the SQLite connection string from AppPaths. The calculation
 * service and the feature access policy are singletons. The three online licensing clients are
 * typed HttpClients with the same base address and timeout, and a hosted service runs online
 * validation in the background.
 */
using System.Net.Http;
using MiriBex.Application.Email;
using MiriBex.Application.Interfaces;
using MiriBex.Application.Services;
using MiriBex.Infrastructure.Backup;
using MiriBex.Infrastructure.Configuration;
using MiriBex.Infrastructure.Data;
using MiriBex.Infrastructure.Email;
using MiriBex.Infrastructure.Licensing;
using MiriBex.Infrastructure.Pdf;
using MiriBex.Infrastructure.Repositories;
using MiriBex.Infrastructure.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace MiriBex.Infrastructure.DependencyInjection;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddMiriBexInfrastructure(this IServiceCollection services)
    {
        // The first ServiceLifetime sets the context's lifetime and the second the options'
        // lifetime, both scoped to match the scoped repositories that use them.
        services.AddDbContext<MiriBexDbContext>(options =>
            options.UseSqlite(AppPaths.ConnectionString), ServiceLifetime.Scoped, ServiceLifetime.Scoped);

        services.AddScoped<ICompanySettingsRepository, CompanySettingsRepository>();
        services.AddScoped<ICompanySettingsService, CompanySettingsService>();
        services.AddScoped<ICompanyLogoStorage, CompanyLogoStorage>();

        services.AddScoped<ICustomerRepository, CustomerRepository>();
        services.AddScoped<ICustomerService, CustomerService>();

        services.AddScoped<IProductRepository, ProductRepository>();
        services.AddScoped<IProductService, ProductService>();

        services.AddScoped<IInvoiceRepository, InvoiceRepository>();
        services.AddScoped<IInvoiceService, InvoiceService>();
        // A singleton is shared across all scopes, so a scoped dependency such as the DbContext
        // taken through its constructor would be held for the whole application lifetime.
        services.AddSingleton<IInvoiceCalculationService, InvoiceCalculationService>();

        services.AddScoped<IPaymentRepository, PaymentRepository>();
        services.AddScoped<IPaymentService, PaymentService>();
        services.AddScoped<ICustomerOutstandingService, CustomerOutstandingService>();

        services.AddScoped<IDashboardRepository, DashboardRepository>();
        services.AddScoped<IDashboardService, DashboardService>();

        services.AddScoped<IInvoiceDocumentService, InvoiceDocumentService>();
        services.AddScoped<IInvoiceDocumentRenderer, PdfInvoiceDocumentRenderer>();
        services.AddScoped<IReportDocumentRenderer, PdfReportDocumentRenderer>();
        // Consumers resolve IInvoiceEmailService, so changing the delivery backend only means
        // changing this implementation type.
        services.AddScoped<IInvoiceEmailService, NotConfiguredInvoiceEmailService>();

        services.AddScoped<IBackupService, BackupService>();

        // Read-only reports (additive; no user-visible cost/profit/tax).
        services.AddScoped<IReportRepository, ReportRepository>();
        services.AddScoped<IInvoiceReportService, InvoiceReportService>();
        services.AddScoped<ISalesReportService, SalesReportService>();
        services.AddScoped<IPaymentReportService, PaymentReportService>();
        services.AddScoped<IOutstandingReportService, OutstandingReportService>();

        services.AddScoped<ILicenseStore, LicenseStore>();
        services.AddScoped<ILicenseSignatureVerifier, RsaLicenseSignatureVerifier>();
        services.AddScoped<ILicenseActivationProvider, LocalLicenseActivationProvider>();
        services.AddScoped<ILicenseService, LicenseService>();
        // Also a singleton, so any scoped service it took through its constructor would be
        // captured once for the application lifetime.
        services.AddSingleton<ILicenseFeatureAccess, LicenseFeatureAccessPolicy>();

        // Online license validation + device deactivation.
        services.AddScoped<IDeviceFingerprintProvider, WindowsDeviceFingerprintProvider>();
        services.AddScoped<IOnlineValidationStateStore, OnlineValidationStateStore>();
        // Registers the concrete OnlineLicenseActivationProvider as a transient typed client. It
        // is resolved by its class, while ILicenseActivationProvider still maps to the local
        // provider above.
        services.AddHttpClient<OnlineLicenseActivationProvider>(client =>
        {
            client.BaseAddress = new Uri("http://localhost:63670");
            client.Timeout = OnlineLicenseConfiguration.HttpTimeout;
        });
        // The validation service gets its HttpClient here, so its relative "/api/license/validate"
        // path resolves against this base address. This timeout also decides when a slow server
        // counts as unreachable and triggers the grace check.
        services.AddHttpClient<IOnlineLicenseValidationService, OnlineLicenseValidationService>(client =>
        {
            client.BaseAddress = new Uri("http://localhost:63670");
            client.Timeout = OnlineLicenseConfiguration.HttpTimeout;
        });
        // Automatic online re-validation in the background.
        services.AddHostedService<OnlineLicenseValidationHostedService>();
        // Each typed client sets its own address and timeout, so a change of licensing server has
        // to be made in all three registrations.
        services.AddHttpClient<IOnlineDeviceDeactivationService, OnlineDeviceDeactivationService>(client =>
        {
            client.BaseAddress = new Uri("http://localhost:63670");
            client.Timeout = OnlineLicenseConfiguration.HttpTimeout;
        });

        return services;
    }

    /// <summary>
    /// Creates its own short-lived scope because the DbContext is registered as scoped.
    /// MigrateAsync creates the SQLite database if needed and applies pending EF Core migrations.
    /// </summary>
    public static async Task InitializeDatabaseAsync(this IServiceProvider provider, CancellationToken cancellationToken = default)
    {
        using var scope = provider.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<MiriBexDbContext>();
        await db.Database.MigrateAsync(cancellationToken);
    }
}
