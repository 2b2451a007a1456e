/*
 * Maps the six entity sets onto the tables and declares the same indexes and delete rules as the
 * schema. Invoices restrict deletion of their customer, payments restrict deletion of their
 * invoice, lines are deleted with their invoice and lose their ProductId when the product goes.
 */
using MiriBex.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MiriBex.Infrastructure.Data;

public class MiriBexDbContext : DbContext
{
    public MiriBexDbContext(DbContextOptions<MiriBexDbContext> options) : base(options)
    {
    }

    public DbSet<CompanySettings> CompanySettings => Set<CompanySettings>();
    public DbSet<Customer> Customers => Set<Customer>();
    public DbSet<Product> Products => Set<Product>();
    public DbSet<Invoice> Invoices => Set<Invoice>();
    public DbSet<InvoiceItem> InvoiceItems => Set<InvoiceItem>();
    public DbSet<Payment> Payments => Set<Payment>();

    /// <summary>
    /// Only indexes and relationships are set up here; column types and nullability come from the
    /// entity properties and the provider's conventions.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Customer>().HasIndex(c => c.CustomerCode);
        modelBuilder.Entity<Product>().HasIndex(p => p.Code);
        modelBuilder.Entity<Invoice>().HasIndex(i => i.InvoiceNumber);
        modelBuilder.Entity<Invoice>()
            .HasOne(i => i.Customer).WithMany().HasForeignKey(i => i.CustomerId).OnDelete(DeleteBehavior.Restrict);
        // WithMany(i => i.InvoiceItems) ties this key to the collection on Invoice, so the lines
        // of a loaded invoice fill that collection.
        modelBuilder.Entity<InvoiceItem>()
            .HasOne(ii => ii.Invoice).WithMany(i => i.InvoiceItems).HasForeignKey(ii => ii.InvoiceId).OnDelete(DeleteBehavior.Cascade);
        // HasOne<Product>() has no navigation property, so a line refers to its product only
        // through ProductId.
        modelBuilder.Entity<InvoiceItem>()
            .HasOne<Product>().WithMany().HasForeignKey(ii => ii.ProductId).OnDelete(DeleteBehavior.SetNull);
        modelBuilder.Entity<Payment>()
            .HasOne(p => p.Invoice).WithMany().HasForeignKey(p => p.InvoiceId).OnDelete(DeleteBehavior.Restrict);
    }
}
