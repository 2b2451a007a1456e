/*
 * Sums a customer's invoices that have status Issued into totals for the amounts invoiced, paid
 * and outstanding. Invoices in any other status are left out.
 */
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;
using MiriBex.Domain.Entities;

namespace MiriBex.Application.Services;

/// <summary>
/// Aggregates a customer's issued invoices into a single outstanding summary.
/// </summary>
public class CustomerOutstandingService : ICustomerOutstandingService
{
    private readonly IInvoiceRepository _invoiceRepository;

    public CustomerOutstandingService(IInvoiceRepository invoiceRepository)
    {
        _invoiceRepository = invoiceRepository;
    }

    public async Task<CustomerOutstandingDto> GetForCustomerAsync(int customerId, CancellationToken cancellationToken = default)
    {
        // Filtering happens in memory after the repository returns all of the customer's invoices.
        // A customer with no issued invoices gets 0 in every total.
        var issuedInvoices = (await _invoiceRepository.GetByCustomerIdAsync(customerId, cancellationToken))
            .Where(i => i.Status == InvoiceStatus.Issued)
            .ToList();

        return new CustomerOutstandingDto
        {
            CustomerId = customerId,
            TotalInvoiced = issuedInvoices.Sum(i => i.TotalAmount),
            TotalPaid = issuedInvoices.Sum(i => i.PaidAmount),
            TotalOutstanding = issuedInvoices.Sum(i => i.BalanceAmount),
        };
    }
}
