/*
 * Builds a printable A4 invoice from an InvoiceDocumentModel and hands it back as PDF bytes, as a
 * file on disk, or as one PNG image per page. Every public path first turns the model into a flat
 * PdfInvoiceContent through PdfInvoiceContentBuilder.Build, applying the chosen copy label.
 * BuildDocument then lays out that content through the Compose helpers: a header, a body with
 * bill-to, items and totals, and a footer. The QuestPDF license is set in the static constructor,
 * so it is in place before any of these methods generates a document.
 */
using MiriBex.Application.Documents;
using MiriBex.Application.Interfaces;
using MiriBex.Infrastructure.Configuration;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace MiriBex.Infrastructure.Pdf;

public class PdfInvoiceDocumentRenderer : IInvoiceDocumentRenderer
{
    /// <summary>
    /// Runs once per process, before the first member of this class is used, so the license is
    /// always set before any document is generated.
    /// </summary>
    static PdfInvoiceDocumentRenderer()
    {
        QuestPDF.Settings.License = LicenseType.Professional;
    }

    /// <summary>
    /// Does all its work synchronously and wraps the result in a completed task; cancellation is
    /// checked only before rendering starts.
    /// </summary>
    public Task<InvoiceDocumentRenderResult> RenderAsync(
        InvoiceDocumentModel document,
        CancellationToken cancellationToken = default,
        DocumentCopyLabel copyLabel = DocumentCopyLabel.Original)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var content = PdfInvoiceContentBuilder.Build(document, copyLabel);
        var bytes = ComposePdf(content);
        // The file name comes from the invoice number after sanitizing, so invoice "INV/0042" is
        // suggested as "INV_0042.pdf".
        var suggestedName = SanitizeFileName(content.InvoiceNumber) + ".pdf";

        return Task.FromResult(new InvoiceDocumentRenderResult
        {
            ContentType = "application/pdf",
            Content = bytes,
            SuggestedFileName = suggestedName
        });
    }

    /// <summary>
    /// Reuses RenderAsync for the bytes, so the file and the returned stream are always the same
    /// document.
    /// </summary>
    public async Task<string> RenderToFileAsync(
        InvoiceDocumentModel document,
        string? filePath = null,
        CancellationToken cancellationToken = default,
        DocumentCopyLabel copyLabel = DocumentCopyLabel.Original)
    {
        var result = await RenderAsync(document, cancellationToken, copyLabel);
        // With no explicit path, the file goes to the invoices folder under the suggested name, so
        // rendering the same invoice number again writes to the same path.
        var targetPath = filePath ?? Path.Combine(AppPaths.InvoicesFolder, result.SuggestedFileName);
        var dir = Path.GetDirectoryName(targetPath);
        // A bare file name gives an empty directory, and CreateDirectory would reject it, so it is
        // only called when there is a directory part; creating a folder that already exists is
        // harmless.
        if (!string.IsNullOrEmpty(dir))
            Directory.CreateDirectory(dir);

        // WriteAllBytesAsync replaces any file already at the target path.
        await File.WriteAllBytesAsync(targetPath, result.Content, cancellationToken);
        return targetPath;
    }

    /// <summary>
    /// Shared by the PDF and image paths so both produce the same layout; header and footer are
    /// repeated on every page, and the content flows across pages as needed.
    /// </summary>
    private static QuestPDF.Infrastructure.IDocument BuildDocument(PdfInvoiceContent content)
    {
        return Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                // Margins are in points, and 36 points is half an inch on each side.
                page.Margin(36);
                page.DefaultTextStyle(x => x.FontSize(10));

                page.Header().Element(c => ComposeHeader(c, content));
                page.Content().Element(c => ComposeContent(c, content));
                page.Footer().Element(c => ComposeFooter(c, content));
            });
        });
    }

    private static byte[] ComposePdf(PdfInvoiceContent content)
    {
        var doc = BuildDocument(content);
        return doc.GeneratePdf();
    }

    /// <summary>
    /// Returns one PNG byte array per page, in page order; at the default 150 dpi an A4 page is
    /// about 1240 by 1754 pixels.
    /// </summary>
    public Task<IReadOnlyList<byte[]>> RenderToPageImagesAsync(
        InvoiceDocumentModel document,
        DocumentCopyLabel copyLabel = DocumentCopyLabel.Original,
        int dpi = 150,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var content = PdfInvoiceContentBuilder.Build(document, copyLabel);
        var pdfDoc = BuildDocument(content);

        var settings = new ImageGenerationSettings
        {
            ImageFormat = ImageFormat.Png,
            ImageCompressionQuality = ImageCompressionQuality.High,
            RasterDpi = dpi
        };

        // ToList forces every page to render now, before the task is returned.
        var pages = pdfDoc.GenerateImages(settings).ToList();

        return Task.FromResult<IReadOnlyList<byte[]>>(pages);
    }

    private static void ComposeHeader(IContainer container, PdfInvoiceContent content)
    {
        container.Column(column =>
        {
            column.Item().Row(row =>
            {
                // If the logo cannot be loaded, its 50-point slot is skipped and the company
                // column takes the space instead.
                if (TryLoadLogo(content.CompanyLogoPath, out var logoBytes))
                {
                    row.ConstantItem(50)
                        .Height(50)
                        .Image(logoBytes!)
                        .FitArea();
                }

                row.RelativeItem(2).Column(companyColumn =>
                {
                    // A blank company name is replaced by a single space, so the bold title line
                    // is still drawn and the lines below keep their position.
                    companyColumn.Item().Text(string.IsNullOrWhiteSpace(content.CompanyName) ? " " : content.CompanyName)
                        .FontSize(16)
                        .Bold();

                    if (!string.IsNullOrWhiteSpace(content.CompanyAddress))
                        companyColumn.Item().Text(content.CompanyAddress).FontSize(9);

                    if (!string.IsNullOrWhiteSpace(content.CompanyContactLine))
                        companyColumn.Item().Text(content.CompanyContactLine).FontSize(9);

                    if (!string.IsNullOrWhiteSpace(content.CompanyWebsite))
                        companyColumn.Item().Text(content.CompanyWebsite).FontSize(9);

                    if (!string.IsNullOrWhiteSpace(content.CompanyTaxLine))
                        companyColumn.Item().Text(content.CompanyTaxLine).FontSize(9);
                });

                row.RelativeItem(1).Column(invoiceColumn =>
                {
                    invoiceColumn.Item().AlignRight().Text("INVOICE").FontSize(18).Bold();
                    invoiceColumn.Item().AlignRight().Text("#" + content.InvoiceNumber).FontSize(11);
                    invoiceColumn.Item().AlignRight().Text("Invoice Date: " + content.InvoiceDateDisplay).FontSize(9);
                    invoiceColumn.Item().AlignRight().Text("Due Date: " + content.DueDateDisplay).FontSize(9);

                    // The copy label line appears only when the builder produced a non-blank
                    // display text for the chosen label.
                    if (!string.IsNullOrWhiteSpace(content.CopyLabelDisplay))
                    {
                        invoiceColumn.Item().PaddingTop(2).AlignRight()
                            .Text(content.CopyLabelDisplay)
                            .FontSize(9)
                            .Bold()
                            .FontColor(Colors.Grey.Darken2);
                    }
                });
            });

            // A voided invoice gets a red banner across the full header width, so it shows on
            // every page.
            if (content.IsVoid)
            {
                column.Item().PaddingTop(10)
                    .Background(Colors.Red.Lighten4)
                    .Border(1)
                    .BorderColor(Colors.Red.Medium)
                    .Padding(6)
                    .AlignCenter()
                    .Text("THIS INVOICE HAS BEEN VOIDED")
                    .FontSize(12)
                    .Bold()
                    .FontColor(Colors.Red.Darken2);
            }
        });
    }

    private static void ComposeContent(IContainer container, PdfInvoiceContent content)
    {
        container.PaddingTop(15).Column(column =>
        {
            // Spacing puts 12 points between the bill-to block, the table, the totals and the
            // optional sections.
            column.Spacing(12);

            column.Item().Element(c => ComposeBillTo(c, content));
            column.Item().Element(c => ComposeItemsTable(c, content));
            column.Item().Element(c => ComposeTotals(c, content));

            if (!string.IsNullOrWhiteSpace(content.TermsAndConditions))
            {
                column.Item().PaddingTop(6).Text("Terms & Conditions").FontSize(9).Bold();
                column.Item().Text(content.TermsAndConditions).FontSize(9);
            }

            if (!string.IsNullOrWhiteSpace(content.Notes))
            {
                column.Item().PaddingTop(6).Text("Notes").FontSize(9).Bold();
                column.Item().Text(content.Notes).FontSize(9);
            }
        });
    }

    private static void ComposeBillTo(IContainer container, PdfInvoiceContent content)
    {
        container.BorderBottom(1).BorderColor(Colors.Grey.Lighten2).PaddingBottom(10).Column(column =>
        {
            column.Item().Text("BILL TO").FontSize(9).Bold().FontColor(Colors.Grey.Darken1);

            // A customer company name is the headline when present, and the person's name is used
            // only as a fallback.
            if (!string.IsNullOrWhiteSpace(content.CustomerCompanyName))
                column.Item().Text(content.CustomerCompanyName).FontSize(11).Bold();
            else
                column.Item().Text(content.CustomerName).FontSize(11).Bold();

            // The person's name gets a second line only when both names exist, so it is never
            // printed twice.
            if (!string.IsNullOrWhiteSpace(content.CustomerCompanyName) && !string.IsNullOrWhiteSpace(content.CustomerName))
                column.Item().Text(content.CustomerName).FontSize(9);

            if (!string.IsNullOrWhiteSpace(content.CustomerAddress))
                column.Item().Text(content.CustomerAddress).FontSize(9);

            if (!string.IsNullOrWhiteSpace(content.CustomerContactLine))
                column.Item().Text(content.CustomerContactLine).FontSize(9);

            if (!string.IsNullOrWhiteSpace(content.CustomerTaxLine))
                column.Item().Text(content.CustomerTaxLine).FontSize(9);
        });
    }

    private static void ComposeItemsTable(IContainer container, PdfInvoiceContent content)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                // The relative widths add up to 11, so the description gets 3.2/11 (about 29%) of
                // the table width and quantity and unit get about 8% each.
                columns.RelativeColumn(3.2f);
                columns.RelativeColumn(0.9f);
                columns.RelativeColumn(0.9f);
                columns.RelativeColumn(1.4f);
                columns.RelativeColumn(1.6f);
                columns.RelativeColumn(1.6f);
                columns.RelativeColumn(1.4f);
            });

            // Cells fill the table row by row, so the order of these seven header cells and the
            // seven body cells per item must match the column order above.
            table.Header(header =>
            {
                header.Cell().Element(HeaderCell).Text("Description");
                header.Cell().Element(HeaderCell).AlignRight().Text("Qty");
                header.Cell().Element(HeaderCell).Text("Unit");
                header.Cell().Element(HeaderCell).AlignRight().Text("Unit Price");
                header.Cell().Element(HeaderCell).AlignRight().Text("Discount");
                header.Cell().Element(HeaderCell).AlignRight().Text("Tax");
                header.Cell().Element(HeaderCell).AlignRight().Text("Total");
            });

            foreach (var item in content.Items)
            {
                table.Cell().Element(BodyCell).Text(item.Description);
                table.Cell().Element(BodyCell).AlignRight().Text(item.QuantityDisplay);
                table.Cell().Element(BodyCell).Text(item.Unit);
                table.Cell().Element(BodyCell).AlignRight().Text(item.UnitPriceDisplay);
                table.Cell().Element(BodyCell).AlignRight().Text(item.DiscountDisplay);
                table.Cell().Element(BodyCell).AlignRight().Text(item.TaxDisplay);
                table.Cell().Element(BodyCell).AlignRight().Text(item.LineTotalDisplay);
            }
        });
    }

    /// <summary>
    /// Header cells are bold with a black rule under them, and body cells use a light grey rule, so
    /// the header stands apart from the item rows.
    /// </summary>
    private static IContainer HeaderCell(IContainer c) =>
        c.DefaultTextStyle(x => x.FontSize(9).Bold())
            .PaddingVertical(5)
            .BorderBottom(1)
            .BorderColor(Colors.Black);

    private static IContainer BodyCell(IContainer c) =>
        c.DefaultTextStyle(x => x.FontSize(9))
            .PaddingVertical(5)
            .BorderBottom(1)
            .BorderColor(Colors.Grey.Lighten3);

    private static void ComposeTotals(IContainer container, PdfInvoiceContent content)
    {
        // The totals block is a fixed 220-point column pushed to the right edge, beneath the
        // table's numeric columns.
        container.AlignRight().Width(220).Column(column =>
        {
            AddTotalRow(column, "Subtotal", content.SubtotalDisplay);
            AddTotalRow(column, "Discount", content.DiscountDisplay);
            AddTotalRow(column, "Tax", content.TaxDisplay);

            // This empty item only draws the rule that separates the adjustments from the bold
            // Total row.
            column.Item().PaddingTop(4).BorderTop(1).BorderColor(Colors.Black);
            AddTotalRow(column, "Total", content.TotalDisplay, bold: true);
            AddTotalRow(column, "Paid", content.PaidDisplay);
            AddTotalRow(column, "Outstanding", content.OutstandingDisplay, bold: true);

            // The status badge takes its colour from StatusBackground, and its text is always
            // white.
            column.Item()
                .PaddingTop(4)
                .AlignRight()
                .Background(StatusBackground(content))
                .Padding(4)
                .Text(content.PaymentStatusLabel)
                .FontSize(10)
                .Bold()
                .FontColor(Colors.White);
        });
    }

    /// <summary>
    /// Compares the label text exactly and case-sensitively, so only these three strings get a
    /// colour and any other label falls back to grey.
    /// </summary>
    private static string StatusBackground(PdfInvoiceContent content) => content.PaymentStatusLabel switch
    {
        "Paid" => Colors.Green.Medium,
        "Overdue" => Colors.Red.Medium,
        "Partially Paid" => Colors.Orange.Medium,
        _ => Colors.Grey.Medium
    };

    /// <summary>
    /// All label and value cells are 10 points; the bold flag only changes the weight.
    /// </summary>
    private static void AddTotalRow(ColumnDescriptor column, string label, string value, bool bold = false)
    {
        column.Item().Row(row =>
        {
            if (bold)
            {
                row.RelativeItem().Text(label).FontSize(10).Bold();
                row.RelativeItem().AlignRight().Text(value).FontSize(10).Bold();
            }
            else
            {
                row.RelativeItem().Text(label).FontSize(10);
                row.RelativeItem().AlignRight().Text(value).FontSize(10);
            }
        });
    }

    private static void ComposeFooter(IContainer container, PdfInvoiceContent content)
    {
        container.Column(column =>
        {
            if (!string.IsNullOrWhiteSpace(content.Footer))
                column.Item().AlignCenter().Text(content.Footer).FontSize(8).FontColor(Colors.Grey.Darken1);

            // Builds the "current / total" page counter, for example "2 / 3", which QuestPDF fills
            // in per page.
            column.Item().AlignCenter().Text(text =>
            {
                text.CurrentPageNumber().FontSize(8).FontColor(Colors.Grey.Medium);
                text.Span(" / ").FontSize(8).FontColor(Colors.Grey.Medium);
                text.TotalPages().FontSize(8).FontColor(Colors.Grey.Medium);
            });
        });
    }

    /// <summary>
    /// Returns false instead of throwing whenever the logo is unusable: blank path, missing file,
    /// read error, zero-length file, or bytes QuestPDF cannot decode. In that case bytes stays
    /// null.
    /// </summary>
    private static bool TryLoadLogo(string? logoPath, out byte[]? bytes)
    {
        bytes = null;
        // File.Exists is checked first, but the read below is still guarded because the file can
        // vanish or be locked between the two calls.
        if (string.IsNullOrWhiteSpace(logoPath) || !File.Exists(logoPath))
            return false;

        byte[] candidate;
        try
        {
            candidate = File.ReadAllBytes(logoPath);
        }
        catch
        {
            return false;
        }

        if (candidate.Length == 0 || !CanQuestPdfDecodeImage(candidate))
            return false;

        bytes = candidate;
        return true;
    }

    /// <summary>
    /// Tests decoding by rendering a throwaway one-page PDF that holds only the image. Any
    /// exception means the image is rejected, so a bad logo cannot make the real invoice render
    /// fail.
    /// </summary>
    private static bool CanQuestPdfDecodeImage(byte[] candidate)
    {
        try
        {
            Document.Create(container =>
            {
                container.Page(page =>
                {
                    page.Content().Image(candidate);
                });
            }).GeneratePdf();

            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// A blank invoice number falls back to "invoice". Otherwise each character that is invalid in
    /// a file name on the current platform is replaced by an underscore, and the length is
    /// unchanged.
    /// </summary>
    private static string SanitizeFileName(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return "invoice";
        var invalid = Path.GetInvalidFileNameChars();
        return new string(name.Select(ch => invalid.Contains(ch) ? '_' : ch).ToArray());
    }
}
