/*
 * Answers every invoice e-mail request with a not-configured result: IsConfigured is always false,
 * and sends return a user-facing message suggesting a PDF export, without reading the request or
 * doing any I/O.
 */
using MiriBex.Application.Email;

namespace MiriBex.Infrastructure.Email;

/// <summary>
/// The email seam, wired today. There is no SMTP/Mailgun backend yet, so every
/// send reports "not configured" with a friendly message. When that backend is wired, only this
/// implementation is replaced — the UI and the request/result contract are unchanged.
/// </summary>
public sealed class NotConfiguredInvoiceEmailService : IInvoiceEmailService
{
    public bool IsConfigured => false;

    /// <summary>
    /// Returns an already completed task, so callers never wait and get no exception from this
    /// class.
    /// </summary>
    public Task<InvoiceEmailResult> SendInvoiceAsync(InvoiceEmailRequest request, CancellationToken cancellationToken = default)
        => Task.FromResult(InvoiceEmailResult.NotConfigured(
            "Email delivery is not yet available in Ixdevik. You can export the invoice as a PDF and send it yourself."));
}
