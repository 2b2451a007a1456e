using MiriBex.Application.DTOs;

namespace MiriBex.Application.Interfaces;

/// <summary>Customer outstanding balance and credit snapshot.</summary>
public interface ICustomerOutstandingService
{
    Task<CustomerOutstandingDto> GetForCustomerAsync(int customerId, CancellationToken cancellationToken = default);
}
