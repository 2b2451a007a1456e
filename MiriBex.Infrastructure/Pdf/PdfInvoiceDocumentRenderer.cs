/*
 * Turns an invoice model into PDF bytes with QuestPDF, and can also save them to disk. RenderAsync
 * gets a display-ready content object from PdfInvoiceContentBuilder. It lays out a single A4 page
 * definition whose header, body and footer are filled by the private Compose helpers, and derives
 * a file name from the invoice number. RenderToFileAsync reuses RenderAsync and then picks and
 * prepares a target path. All layout helpers read only that shared content object. The company
 * logo is embedded only after a trial render shows the library can decode it.
 */
using MiriBex.Application.Interfaces;
using MiriBex.Application.Documents;
using MiriBex.Infrastructure.Configuration;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace MiriBex.Infrastructure.Pdf;

public class PdfInvoiceDocumentRenderer : IInvoiceDocumentRenderer
{
    /// <summary>
    /// Runs once, before the class is first used, so the license setting is already in place when
    /// ComposePdf or the logo probe calls GeneratePdf.
    /// </summary>
    static PdfInvoiceDocumentRenderer()
    {
        QuestPDF.Settings.License = LicenseType.Community;
    }

    /// <summary>
    /// All the work runs synchronously on the calling thread, and the result is wrapped in an
    /// already completed task. Cancellation is checked only once, here, so a token cancelled during
    /// composition does not stop generation.
    /// </summary>
    public Task<InvoiceDocumentRenderResult> RenderAsync(InvoiceDocumentModel document, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var content = PdfInvoiceContentBuilder.Build(document);

        var bytes = ComposePdf(content);

        // For example, an invoice number "INV/0042" becomes "INV_0042.pdf", because '/' is an
        // invalid file name character. A blank number gives "invoice.pdf".
        var suggestedName = SanitizeFileName(content.InvoiceNumber) + ".pdf";

        return Task.FromResult(new InvoiceDocumentRenderResult
        {
            ContentType = "application/pdf",
            Content = bytes,
            SuggestedFileName = suggestedName
        });
    }

    /// <summary>
    /// Renders the invoice and writes it to disk, returning the path that was written. An existing
    /// file at that path is overwritten.
    /// </summary>
    public async Task<string> RenderToFileAsync(
        InvoiceDocumentModel document,
        string? filePath = null,
        CancellationToken cancellationToken = default)
    {
        var result = await RenderAsync(document, cancellationToken);

        // A null filePath falls back to the invoices folder plus the suggested name. A
        // caller-supplied path is used exactly as given.
        var path = filePath ?? Path.Combine(AppPaths.InvoicesFolder, result.SuggestedFileName);

        // A bare name such as "a.pdf" yields an empty directory, meaning the current directory, so
        // no folder is created. CreateDirectory does nothing when the folder already exists.
        var directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }

        await File.WriteAllBytesAsync(path, result.Content, cancellationToken);

        return path;
    }

    private static byte[] ComposePdf(PdfInvoiceContent content)
    {
        // The whole PDF is generated into memory. The header and footer are repeated on every page
        // that the content spills onto.
        return Document
            .Create(container =>
            {
                container.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    // 36 points is half an inch, at 72 points per inch, on every side.
                    page.Margin(36);
                    page.DefaultTextStyle(style => style.FontSize(10));

                    page.Header().Element(c => ComposeHeader(c, content));
                    page.Content().Element(c => ComposeContent(c, content));
                    page.Footer().Element(c => ComposeFooter(c, content));
                });
            })
            .GeneratePdf();
    }

    private static void ComposeHeader(IContainer container, PdfInvoiceContent content)
    {
        container.Column(column =>
        {
            column.Item().Row(row =>
            {
                // A missing, unreadable or undecodable logo simply leaves the slot out. The
                // remaining width is then split 2:1 between the company and invoice columns. With
                // a logo, that split applies to what is left after its fixed 50-point box.
                if (TryLoadLogo(content.CompanyLogoPath, out var logoBytes))
                {
                    // FitArea scales the image into the 50 by 50 box while keeping its aspect
                    // ratio.
                    row.ConstantItem(50)
                        .Height(50)
                        .Image(logoBytes!)
                        .FitArea();
                }

                row.RelativeItem(2).Column(companyColumn =>
                {
                    // A single space keeps the bold name line present even when no company name is
                    // set.
                    companyColumn.Item().Text(string.IsNullOrWhiteSpace(content.CompanyName) ? " " : content.CompanyName)
                        .FontSize(16)
                        .Bold();

                    if (!string.IsNullOrWhiteSpace(content.CompanyAddress))
                    {
                        companyColumn.Item().Text(content.CompanyAddress).FontSize(9);
                    }

                    if (!string.IsNullOrWhiteSpace(content.CompanyContactLine))
                    {
                        companyColumn.Item().Text(content.CompanyContactLine).FontSize(9);
                    }

                    if (!string.IsNullOrWhiteSpace(content.CompanyWebsite))
                    {
                        companyColumn.Item().Text(content.CompanyWebsite).FontSize(9);
                    }

                    if (!string.IsNullOrWhiteSpace(content.CompanyTaxLine))
                    {
                        companyColumn.Item().Text(content.CompanyTaxLine).FontSize(9);
                    }
                });

                row.RelativeItem(1).Column(invoiceColumn =>
                {
                    invoiceColumn.Item()
                        .AlignRight()
                        .Text("INVOICE")
                        .FontSize(18)
                        .Bold();

                    invoiceColumn.Item()
                        .AlignRight()
                        .Text($"#{content.InvoiceNumber}")
                        .FontSize(11);

                    invoiceColumn.Item()
                        .AlignRight()
                        .Text($"Invoice Date: {content.InvoiceDateDisplay}")
                        .FontSize(9);

                    invoiceColumn.Item()
                        .AlignRight()
                        .Text($"Due Date: {content.DueDateDisplay}")
                        .FontSize(9);
                });
            });

            // The void banner sits under the company and invoice row, so it appears in the header
            // on every page.
            if (content.IsVoid)
            {
                column.Item()
                    .PaddingTop(10)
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
            // Puts 12 points between each block: bill-to, items, totals, terms and notes.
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

            // The company name is preferred as the headline. The person's name then drops to a
            // smaller second line, and only when both are present.
            if (!string.IsNullOrWhiteSpace(content.CustomerCompanyName))
            {
                column.Item().Text(content.CustomerCompanyName).FontSize(11).Bold();
            }
            else
            {
                column.Item().Text(content.CustomerName).FontSize(11).Bold();
            }

            if (!string.IsNullOrWhiteSpace(content.CustomerCompanyName) && !string.IsNullOrWhiteSpace(content.CustomerName))
            {
                column.Item().Text(content.CustomerName).FontSize(9);
            }

            if (!string.IsNullOrWhiteSpace(content.CustomerAddress))
            {
                column.Item().Text(content.CustomerAddress).FontSize(9);
            }

            if (!string.IsNullOrWhiteSpace(content.CustomerContactLine))
            {
                column.Item().Text(content.CustomerContactLine).FontSize(9);
            }

            if (!string.IsNullOrWhiteSpace(content.CustomerTaxLine))
            {
                column.Item().Text(content.CustomerTaxLine).FontSize(9);
            }
        });
    }

    private static void ComposeItemsTable(IContainer container, PdfInvoiceContent content)
    {
        container.Table(table =>
        {
            // Seven columns whose weights sum to 11, so the description takes 3.2/11, about 29% of
            // the width. The header and every item must add exactly seven cells in this order, or
            // cells shift into the wrong columns.
            table.ColumnsDefinition(columns =>
            {
                columns.RelativeColumn(3.2f);
                columns.RelativeColumn(0.9f);
                columns.RelativeColumn(0.9f);
                columns.RelativeColumn(1.4f);
                columns.RelativeColumn(1.6f);
                columns.RelativeColumn(1.6f);
                columns.RelativeColumn(1.4f);
            });

            // A table header is repeated at the top of each page when the items table breaks
            // across pages.
            table.Header(header =>
            {
                // Header cells use bold 9-point text with a black underline. Body cells below use
                // plain text with a light grey rule.
                static IContainer HeaderCell(IContainer c) =>
                    c.DefaultTextStyle(x => x.FontSize(9).Bold())
                        .PaddingVertical(5)
                        .BorderBottom(1)
                        .BorderColor(Colors.Black);

                header.Cell().Element(HeaderCell).Text("Description");
                header.Cell().Element(HeaderCell).AlignRight().Text("Qty");
                header.Cell().Element(HeaderCell).Text("Unit");
                header.Cell().Element(HeaderCell).AlignRight().Text("Unit Price");
                header.Cell().Element(HeaderCell).AlignRight().Text("Discount");
                header.Cell().Element(HeaderCell).AlignRight().Text("Tax");
                header.Cell().Element(HeaderCell).AlignRight().Text("Total");
            });

            // An empty Items collection renders only the header row.
            foreach (var item in content.Items)
            {
                static IContainer BodyCell(IContainer c) =>
                    c.DefaultTextStyle(x => x.FontSize(9))
                        .PaddingVertical(5)
                        .BorderBottom(1)
                        .BorderColor(Colors.Grey.Lighten3);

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

    private static void ComposeTotals(IContainer container, PdfInvoiceContent content)
    {
        // The totals block is a fixed 220 points wide and pushed to the right edge. Each row
        // splits that width equally between label and value.
        container.AlignRight().Width(220).Column(column =>
        {
            AddTotalRow(column, "Subtotal", content.SubtotalDisplay);
            AddTotalRow(column, "Discount", content.DiscountDisplay);
            AddTotalRow(column, "Tax", content.TaxDisplay);

            // An empty item with only a top border draws the rule that separates the components
            // from the grand total.
            column.Item().PaddingTop(4).BorderTop(1).BorderColor(Colors.Black);

            AddTotalRow(column, "Total", content.TotalDisplay, bold: true);
            AddTotalRow(column, "Paid", content.PaidDisplay);
            AddTotalRow(column, "Outstanding", content.OutstandingDisplay, bold: true);

            // The status badge's colour comes from StatusBackground, and its text is always white.
            column.Item().PaddingTop(4).AlignRight().Background(StatusBackground(content))
                .Padding(4)
                .Text(content.PaymentStatusLabel)
                .FontSize(10)
                .Bold()
                .FontColor(Colors.White);
        });
    }

    /// <summary>
    /// Matches the label exactly and case-sensitively. Any other label, including null or a
    /// differently worded one, gets grey.
    /// </summary>
    private static string StatusBackground(PdfInvoiceContent content)
    {
        return content.PaymentStatusLabel switch
        {
            "Paid" => Colors.Green.Medium,
            "Overdue" => Colors.Red.Medium,
            "Partially Paid" => Colors.Orange.Medium,
            _ => Colors.Grey.Medium,
        };
    }

    /// <summary>
    /// The bold flag is used for the Total and Outstanding rows. Both branches build the same
    /// two-cell row and differ only in weight.
    /// </summary>
    private static void AddTotalRow(ColumnDescriptor column, string label, string value, bool bold = false)
    {
        column.Item().Row(row =>
        {
            if (bold)
            {
                row.RelativeItem().Text(label).FontSize(10).Bold();
                row.RelativeItem().AlignRight().Text(value).FontSize(10).Bold();
                return;
            }

            row.RelativeItem().Text(label).FontSize(10);
            row.RelativeItem().AlignRight().Text(value).FontSize(10);
        });
    }

    private static void ComposeFooter(IContainer container, PdfInvoiceContent content)
    {
        container.Column(column =>
        {
            if (!string.IsNullOrWhiteSpace(content.Footer))
            {
                column.Item().AlignCenter().Text(content.Footer).FontSize(8).FontColor(Colors.Grey.Darken1);
            }

            // Renders as, for example, "2 / 5". The library fills in the page numbers at
            // generation time.
            column.Item().AlignCenter().Text(text =>
            {
                text.CurrentPageNumber().FontSize(8).FontColor(Colors.Grey.Medium);
                text.Span(" / ").FontSize(8).FontColor(Colors.Grey.Medium);
                text.TotalPages().FontSize(8).FontColor(Colors.Grey.Medium);
            });
        });
    }

    /// <summary>
    /// Never throws. A missing path, a nonexistent file, a read error, an empty file or undecodable
    /// bytes all return false, leaving bytes null.
    /// </summary>
    private static bool TryLoadLogo(string? logoPath, out byte[]? bytes)
    {
        bytes = null;

        if (string.IsNullOrWhiteSpace(logoPath) || !File.Exists(logoPath))
        {
            return false;
        }

        byte[] candidate;
        try
        {
            candidate = File.ReadAllBytes(logoPath);
        }
        catch
        {
            return false;
        }

        // The zero-length check comes first, so an empty file never reaches the more expensive
        // decode probe.
        if (candidate.Length == 0 || !CanQuestPdfDecodeImage(candidate))
        {
            return false;
        }

        bytes = candidate;
        return true;
    }

    /// <summary>
    /// Probes decodability by rendering a throwaway one-page document that holds only the image,
    /// and treats any exception as unusable. This costs a full extra PDF generation for every
    /// invoice that has a logo.
    /// </summary>
    private static bool CanQuestPdfDecodeImage(byte[] candidate)
    {
        try
        {
            Document
                .Create(container =>
                {
                    container.Page(page =>
                    {
                        page.Content().Image(candidate);
                    });
                })
                .GeneratePdf();

            return true;
        }
        catch
        {
            return false;
        }
    }

    private static string SanitizeFileName(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return "invoice";
        }

        var invalid = Path.GetInvalidFileNameChars();
        // Each invalid character is replaced one for one with '_', so the length is kept. The set
        // of invalid characters depends on the operating system the code runs on.
        return new string(name.Select(ch => invalid.Contains(ch) ? '_' : ch).ToArray());
    }
}
