namespace MiriBex.Application.Email;

/// <summary>Sends an invoice PDF by e-mail.</summary>
public interface IInvoiceEmailService
{
    bool IsConfigured { get; }

    Task<InvoiceEmailResult> SendInvoiceAsync(InvoiceEmailRequest request, CancellationToken cancellationToken = default);
}

/// <summary>An invoice to send: who gets it and the PDF to attach.</summary>
public sealed class InvoiceEmailRequest
{
    public int InvoiceId { get; init; }
    public string RecipientEmail { get; init; } = string.Empty;
    public string InvoiceNumber { get; init; } = string.Empty;
    public byte[] PdfBytes { get; init; } = Array.Empty<byte>();
    public string PdfFileName { get; init; } = string.Empty;
}

public sealed class InvoiceEmailResult
{
    public bool Success { get; init; }
    public string Message { get; init; } = string.Empty;

    public static InvoiceEmailResult NotConfigured(string message) => new() { Success = false, Message = message };
}
