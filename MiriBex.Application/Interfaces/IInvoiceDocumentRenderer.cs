using MiriBex.Application.Documents;

namespace MiriBex.Application.Interfaces;

public interface IInvoiceDocumentRenderer
{
    Task<InvoiceDocumentRenderResult> RenderAsync(
        InvoiceDocumentModel document,
        CancellationToken cancellationToken = default);

    /// <summary>Renders to <paramref name="filePath"/> or a temp file when null.</summary>
    Task<string> RenderToFileAsync(
        InvoiceDocumentModel document,
        string? filePath = null,
        CancellationToken cancellationToken = default);
}
