/*
 * Turns a ReportDocumentModel into a QuestPDF layout of landscape A4 pages. Each page has a
 * repeating header, a content area with summary cards and a results table, and a page-number
 * footer. BuildDocument assembles this layout on each call, and both the PDF path and the image
 * path use it, so both outputs show the same pages. RenderAsync produces the PDF bytes and a file
 * name taken from the report title, and RenderToFileAsync builds on it to write those bytes to
 * disk. Layout and generation run synchronously, and cancellation is checked only before they
 * start.
 */
using MiriBex.Application.Documents;
using MiriBex.Application.Interfaces;
using MiriBex.Infrastructure.Configuration;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace MiriBex.Infrastructure.Pdf;

public class PdfReportDocumentRenderer : IReportDocumentRenderer
{
    /// <summary>
    /// Runs once before the type is first used, so the QuestPDF license is set before any document
    /// here is generated.
    /// </summary>
    static PdfReportDocumentRenderer()
    {
        QuestPDF.Settings.License = LicenseType.Community;
    }

    public Task<ReportDocumentRenderResult> RenderAsync(
        ReportDocumentModel document,
        CancellationToken cancellationToken = default)
    {
        // The token is checked only at this point and is not passed into generation, so a render
        // that has started runs to completion.
        cancellationToken.ThrowIfCancellationRequested();
        var content = ComposePdf(document);
        return Task.FromResult(new ReportDocumentRenderResult
        {
            ContentType = "application/pdf",
            Content = content,
            SuggestedFileName = $"{SanitizeFileName(document.ReportTitle)}.pdf",
        });
    }

    public async Task<string> RenderToFileAsync(
        ReportDocumentModel document,
        string? filePath = null,
        CancellationToken cancellationToken = default)
    {
        var result = await RenderAsync(document, cancellationToken);
        // With no path given, the file goes into AppPaths.ReportsFolder under the sanitized title;
        // a title of "Sales Q1" gives "Sales Q1.pdf" there.
        var path = filePath ?? Path.Combine(AppPaths.ReportsFolder, result.SuggestedFileName);
        var directory = Path.GetDirectoryName(path);
        // A bare name like "out.pdf" has an empty directory part, so no folder is created and the
        // path is taken relative to the current working directory.
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }

        // An existing file at the same path is overwritten.
        await File.WriteAllBytesAsync(path, result.Content, cancellationToken);
        return path;
    }

    private static QuestPDF.Infrastructure.IDocument BuildDocument(ReportDocumentModel document)
    {
        return Document.Create(container =>
        {
            container.Page(page =>
            {
                // Header and footer repeat on every page, while the content area flows onto as
                // many pages as the rows need.
                page.Size(PageSizes.A4.Landscape());
                page.Margin(30);
                page.DefaultTextStyle(style => style.FontSize(9));

                page.Header().Element(c => ComposeHeader(c, document));
                page.Content().Element(c => ComposeContent(c, document));
                page.Footer().Element(ComposeFooter);
            });
        });
    }

    private static byte[] ComposePdf(ReportDocumentModel document)
    {
        return BuildDocument(document).GeneratePdf();
    }

    public Task<IReadOnlyList<byte[]>> RenderToPageImagesAsync(
        ReportDocumentModel document,
        int dpi = 150,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var pdfDocument = BuildDocument(document);
        // The dpi value sets the raster resolution, so a higher value gives larger images for the
        // same page count.
        var settings = new ImageGenerationSettings
        {
            ImageFormat = ImageFormat.Png,
            ImageCompressionQuality = ImageCompressionQuality.High,
            RasterDpi = dpi,
        };
        // ToList forces every page to be rasterized now, giving one PNG byte array per page in
        // page order.
        IReadOnlyList<byte[]> images = pdfDocument.GenerateImages(settings).ToList();
        return Task.FromResult(images);
    }

    private static void ComposeHeader(IContainer container, ReportDocumentModel document)
    {
        container
            .BorderBottom(1)
            .BorderColor(Colors.Grey.Lighten2)
            .PaddingBottom(8)
            .Column(column =>
            {
                column.Item().Row(row =>
                {
                    row.RelativeItem().Column(titleColumn =>
                    {
                        if (!string.IsNullOrWhiteSpace(document.CompanyName))
                        {
                            titleColumn.Item().Text(document.CompanyName).FontSize(12).Bold();
                        }

                        if (!string.IsNullOrWhiteSpace(document.CompanyAddress))
                        {
                            titleColumn.Item().Text(document.CompanyAddress)
                                .FontSize(8)
                                .FontColor(Colors.Grey.Darken1);
                        }

                        titleColumn.Item().PaddingTop(4).Text(document.ReportTitle)
                            .FontSize(16)
                            .Bold();
                    });

                    // The fixed 200-point item keeps the timestamp at the right edge, and the
                    // title column takes the remaining width.
                    row.ConstantItem(200).AlignRight().Text($"Generated: {document.GeneratedAtDisplay}")
                        .FontSize(8)
                        .FontColor(Colors.Grey.Darken1);
                });

                if (document.FilterLines.Count > 0)
                {
                    // All filter lines share one text line; ["Status: Paid", "Client: All"]
                    // becomes "Status: Paid    |    Client: All".
                    column.Item().PaddingTop(4).Text(string.Join("    |    ", document.FilterLines))
                        .FontSize(8)
                        .FontColor(Colors.Grey.Darken2);
                }
            });
    }

    private static void ComposeContent(IContainer container, ReportDocumentModel document)
    {
        container.PaddingTop(12).Column(column =>
        {
            column.Spacing(12);

            // Empty sections are left out entirely, so a report with no cards starts directly with
            // the table.
            if (document.SummaryCards.Count > 0)
            {
                column.Item().Element(c => ComposeSummaryCards(c, document));
            }

            // With no column headers no table is drawn, even if Rows holds data.
            if (document.ColumnHeaders.Count > 0)
            {
                column.Item().Element(c => ComposeResultsTable(c, document));
            }
        });
    }

    private static void ComposeSummaryCards(IContainer container, ReportDocumentModel document)
    {
        container.Row(row =>
        {
            foreach (var card in document.SummaryCards)
            {
                // Cards split the row width equally, so four cards each take a quarter.
                row.RelativeItem().Border(1).BorderColor(Colors.Grey.Lighten2).Padding(8).Column(cardColumn =>
                {
                    cardColumn.Item().Text(card.Label)
                        .FontSize(8)
                        .FontColor(Colors.Grey.Darken1);
                    cardColumn.Item().Text(card.Value)
                        .FontSize(12)
                        .Bold();
                });
            }
        });
    }

    private static void ComposeResultsTable(IContainer container, ReportDocumentModel document)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                for (var c = 0; c < document.ColumnHeaders.Count; c++)
                {
                    // One equal-width column is added per header, so the header count fixes the
                    // table width.
                    columns.RelativeColumn();
                }
            });

            // Cells added in table.Header repeat at the top of each page the table continues onto.
            table.Header(header =>
            {
                foreach (var column in document.ColumnHeaders)
                {
                    header.Cell().Element(HeaderCell).Text(column);
                }
            });

            // Cells fill the grid left to right and wrap after ColumnHeaders.Count cells, so each
            // row must hold exactly that many values; a row of a different length shifts every
            // later cell into another column.
            foreach (var row in document.Rows)
            {
                foreach (var cell in row)
                {
                    table.Cell().Element(BodyCell).Text(cell);
                }
            }
        });

        static IContainer HeaderCell(IContainer c) =>
            c.DefaultTextStyle(x => x.Bold().FontSize(8))
                .PaddingVertical(5)
                .BorderBottom(1)
                .BorderColor(Colors.Black);

        static IContainer BodyCell(IContainer c) =>
            c.DefaultTextStyle(x => x.FontSize(8))
                .PaddingVertical(4)
                .BorderBottom(1)
                .BorderColor(Colors.Grey.Lighten3);
    }

    private static void ComposeFooter(IContainer container)
    {
        container.AlignCenter().Text(text =>
        {
            // The footer reads "current / total", for example "2 / 5" on the second of five pages.
            text.CurrentPageNumber().FontSize(8).FontColor(Colors.Grey.Medium);
            text.Span(" / ").FontSize(8).FontColor(Colors.Grey.Medium);
            text.TotalPages().FontSize(8).FontColor(Colors.Grey.Medium);
        });
    }

    private static string SanitizeFileName(string name)
    {
        // Null, empty or whitespace titles fall back to "report", which gives "report.pdf".
        if (string.IsNullOrWhiteSpace(name)) return "report";
        var invalid = Path.GetInvalidFileNameChars();
        // Each character invalid in a file name on this platform becomes an underscore;
        // "Sales/Returns" becomes "Sales_Returns".
        return new string(name.Select(ch => invalid.Contains(ch) ? '_' : ch).ToArray());
    }
}
