/*
 * Builds the document model for one invoice by id. The result is nullable.
 */
using MiriBex.Application.Documents;

namespace MiriBex.Application.Interfaces;

public interface IInvoiceDocumentService
{
    Task<InvoiceDocumentModel?> GetInvoiceDocumentAsync(int invoiceId, CancellationToken cancellationToken = default);
}
