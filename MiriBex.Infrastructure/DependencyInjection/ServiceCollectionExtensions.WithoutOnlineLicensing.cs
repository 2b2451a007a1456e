/*
 * Registers the infrastructure's services with the dependency injection container and brings the
 * SQLite database schema up to date at startup. AddMiriBexInfrastructure runs first, while the
 * container is being built: it wires the database context, each repository with the service that
 * uses it, the PDF renderers, backup, reporting and the offline licensing chain.
 * InitializeDatabaseAsync needs the built provider and should run before any code that queries the
 * database. Almost every registration is scoped, so all of them share the single database context
 * inside one scope; only the calculation service and the feature-access policy are singletons.
 */
using System;
using System.Threading.Tasks;
using MiriBex.Application.Interfaces;
using MiriBex.Application.Services;
using MiriBex.Infrastructure.Backup;
using MiriBex.Infrastructure.Configuration;
using MiriBex.Infrastructure.Data;
using MiriBex.Infrastructure.Licensing;
using MiriBex.Infrastructure.Pdf;
using MiriBex.Infrastructure.Repositories;
using MiriBex.Infrastructure.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace MiriBex.Infrastructure.DependencyInjection
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddMiriBexInfrastructure(this IServiceCollection services)
        {
            // AddDbContext registers the context as scoped by default. The options lambda runs
            // when options are built, so AppPaths.ConnectionString is read then, not at
            // registration.
            services.AddDbContext<MiriBexDbContext>(options =>
                options.UseSqlite(AppPaths.ConnectionString));

            services.AddScoped<ICompanySettingsRepository, CompanySettingsRepository>();
            services.AddScoped<ICompanySettingsService, CompanySettingsService>();
            services.AddScoped<ICompanyLogoStorage, CompanyLogoStorage>();

            services.AddScoped<ICustomerRepository, CustomerRepository>();
            services.AddScoped<ICustomerService, CustomerService>();

            services.AddScoped<IProductRepository, ProductRepository>();
            services.AddScoped<IProductService, ProductService>();

            services.AddScoped<IInvoiceRepository, InvoiceRepository>();
            services.AddScoped<IInvoiceService, InvoiceService>();
            // A singleton lives for the whole application, so it must not take scoped dependencies
            // such as the database context or the repositories; that would hold one scope's
            // instance for the whole run.
            services.AddSingleton<IInvoiceCalculationService, InvoiceCalculationService>();

            services.AddScoped<IPaymentRepository, PaymentRepository>();
            services.AddScoped<IPaymentService, PaymentService>();
            services.AddScoped<ICustomerOutstandingService, CustomerOutstandingService>();

            services.AddScoped<IDashboardRepository, DashboardRepository>();
            services.AddScoped<IDashboardService, DashboardService>();

            services.AddScoped<IInvoiceDocumentService, InvoiceDocumentService>();
            services.AddScoped<IInvoiceDocumentRenderer, PdfInvoiceDocumentRenderer>();
            services.AddScoped<IReportDocumentRenderer, PdfReportDocumentRenderer>();

            services.AddScoped<IBackupService, BackupService>();

            services.AddScoped<IReportRepository, ReportRepository>();
            services.AddScoped<IInvoiceReportService, InvoiceReportService>();
            services.AddScoped<ISalesReportService, SalesReportService>();
            services.AddScoped<IPaymentReportService, PaymentReportService>();
            services.AddScoped<IOutstandingReportService, OutstandingReportService>();

            // The licensing chain builds bottom-up. LicenseStore persists state,
            // RsaLicenseSignatureVerifier checks signed blobs, LocalLicenseActivationProvider uses
            // the verifier, and LicenseService combines the store and the provider.
            services.AddScoped<ILicenseStore, LicenseStore>();
            services.AddScoped<ILicenseSignatureVerifier, RsaLicenseSignatureVerifier>();
            services.AddScoped<ILicenseActivationProvider, LocalLicenseActivationProvider>();
            services.AddScoped<ILicenseService, LicenseService>();
            // This is a singleton like the calculation service above, so the same rule about
            // scoped dependencies applies.
            services.AddSingleton<ILicenseFeatureAccess, LicenseFeatureAccessPolicy>();

            return services;
        }

        public static async Task InitializeDatabaseAsync(this IServiceProvider provider, System.Threading.CancellationToken cancellationToken = default)
        {
            // The context is scoped, so it is resolved from a new scope rather than the root
            // provider. Disposing the scope at the end of the method disposes the context once
            // migration finishes.
            using var scope = provider.CreateScope();
            var dbContext = scope.ServiceProvider.GetRequiredService<MiriBexDbContext>();
            // Applies any pending migrations, and creates the SQLite file if it does not exist
            // yet.
            await dbContext.Database.MigrateAsync(cancellationToken);
        }
    }
}
