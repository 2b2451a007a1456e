/*
 * Loads one invoice's document model by id, then renders it either as page images for preview and
 * printing or as PDF bytes for export and email. LoadAsync must complete first: it caches the
 * model and derives the title, recipient address and file name from it, and both render methods
 * throw until the model is present.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MiriBex.Application.Documents;
using MiriBex.Application.Interfaces;

namespace MiriBex.Desktop.ViewModels
{
    /// <summary>
    /// Adapts an existing invoice to <see cref="IDocumentCentreSource"/> so the Document Centre can preview,
    /// print, export and email it.
    /// </summary>
    public sealed class InvoiceDocumentCentreSource : IDocumentCentreSource
    {
        /// <summary>
        /// Also handed to the email request as the entity id, so a sent message refers to the same
        /// invoice that was loaded.
        /// </summary>
        private readonly int _invoiceId;
        private readonly IInvoiceDocumentService _documentService;
        private readonly IInvoiceDocumentRenderer _documentRenderer;

        private InvoiceDocumentModel _document;

        public InvoiceDocumentCentreSource(
            int invoiceId,
            IInvoiceDocumentService documentService,
            IInvoiceDocumentRenderer documentRenderer)
        {
            _invoiceId = invoiceId;
            _documentService = documentService;
            _documentRenderer = documentRenderer;
        }

        public bool IsLoaded { get; private set; }

        public string DisplayTitle { get; private set; } = string.Empty;

        public string SuggestedFileName { get; private set; } = string.Empty;

        public string InitialRecipientEmail { get; private set; } = string.Empty;

        public bool SupportsCopyLabel => true;

        public int EmailEntityId => _invoiceId;

        public async Task LoadAsync(CancellationToken cancellationToken = default)
        {
            _document = await _documentService.GetInvoiceDocumentAsync(_invoiceId, cancellationToken);
            DisplayTitle = _document.InvoiceNumber;
            InitialRecipientEmail = _document.Customer.Email;
            // The invoice number becomes the file name: "INV/07" gives "INV_07.pdf", and a blank
            // number gives "document.pdf".
            SuggestedFileName = DocumentFileNaming.Sanitize(_document.InvoiceNumber) + ".pdf";
            // Set last, so if fetching the document throws, IsLoaded stays false and the Document
            // Centre skips rendering.
            IsLoaded = true;
        }

        public Task<IReadOnlyList<byte[]>> RenderPagesAsync(
            DocumentCopyLabel copyLabel,
            int dpi = 150,
            CancellationToken cancellationToken = default)
        {
            EnsureLoaded();
            // Resolution defaults to 150 dpi for both preview and print, since the Document Centre
            // never passes one.
            return _documentRenderer.RenderToPageImagesAsync(_document, copyLabel, dpi, cancellationToken);
        }

        public async Task<byte[]> RenderToBytesAsync(DocumentCopyLabel copyLabel, CancellationToken cancellationToken = default)
        {
            EnsureLoaded();
            var document = await _documentRenderer.RenderAsync(_document, cancellationToken, copyLabel);
            // Only the rendered content is returned; the Document Centre writes it to disk or
            // attaches it to an email.
            return document.Content;
        }

        private void EnsureLoaded()
        {
            if (_document == null)
            {
                throw new InvalidOperationException($"{nameof(InvoiceDocumentCentreSource)}.{nameof(LoadAsync)} must complete successfully before rendering.");
            }
        }
    }
}
