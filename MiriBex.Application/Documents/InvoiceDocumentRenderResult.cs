namespace MiriBex.Application.Documents;

/// <summary>
/// The output of rendering an <see cref="InvoiceDocumentModel"/>: the raw bytes
/// plus enough metadata to serve or save the file.
/// </summary>
public sealed class InvoiceDocumentRenderResult
{
    public string ContentType { get; init; } = string.Empty;
    public byte[] Content { get; init; } = Array.Empty<byte>();
    public string SuggestedFileName { get; init; } = string.Empty;
}
