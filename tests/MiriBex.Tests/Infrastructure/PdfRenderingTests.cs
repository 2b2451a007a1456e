/*
 * Renders documents to PDF and reads them back with PdfPig to check their text. An issued invoice
 * must show its number, customer, line descriptions and formatted grand total. Saving it to a file
 * must give the same bytes under the data folder's Invoices directory. A 120-row report must
 * spread over several pages with the column header and a page number on each, and its page images
 * must match the PDF page count and be PNG data.
 */
using MiriBex.Application.Documents;
using MiriBex.Application.Formatting;
using MiriBex.Application.Interfaces;
using MiriBex.Infrastructure.Pdf;
using UglyToad.PdfPig;

namespace MiriBex.Tests.Infrastructure;

public class PdfRenderingTests : DatabaseTest
{
    [Fact]
    public async Task Issued_invoice_renders_to_a_pdf_with_its_number_customer_lines_and_total()
    {
        await SaveCompanyAsync(invoicePrefix: "INV-", nextInvoiceNumber: 7);
        var customer = await AddCustomerAsync("Asha Retail");
        // Lines are 10 × 12.50 = 125, 3 × 1000 = 3000 and 1 × 80 = 80, giving the 3205 grand total
        // checked below.
        var invoice = await CreateInvoiceAsync(customer.Id, new DateTime(2025, 3, 1), new DateTime(2025, 3, 31), asDraft: false,
            ("Steel bolts", 10m, 12.50m), ("Copper wire", 3m, 1000m), ("Delivery", 1m, 80m));

        var model = await Get<IInvoiceDocumentService>().GetInvoiceDocumentAsync(invoice.Id);
        Assert.NotNull(model);
        var renderer = Get<IInvoiceDocumentRenderer>();
        var result = await renderer.RenderAsync(model);

        Assert.Equal("application/pdf", result.ContentType);
        // Whitespace is stripped from both sides of each comparison, so checks hold however the
        // extracted text spaces or breaks words, as in "AshaRetail".
        var text = Squeeze(ReadPages(result.Content));
        Assert.Contains(Squeeze(invoice.InvoiceNumber), text);
        Assert.Contains("AshaRetail", text);
        Assert.Contains("Steelbolts", text);
        Assert.Contains("Copperwire", text);
        Assert.Contains("Delivery", text);
        Assert.Contains(Squeeze(MoneyFormatter.Format(3205m, "₹")), text);

        var path = await renderer.RenderToFileAsync(model);
        Assert.Equal(Path.Combine(DataFolder, "Invoices"), Path.GetDirectoryName(path));
        // The saved file must hold exactly the bytes RenderAsync returned for the same model.
        Assert.Equal(result.Content, await File.ReadAllBytesAsync(path));
    }

    [Fact]
    public async Task Long_report_repeats_the_column_header_and_numbers_every_page()
    {
        var result = await Get<IReportDocumentRenderer>().RenderAsync(LongReport());

        Assert.Equal("application/pdf", result.ContentType);
        var pages = ReadPages(result.Content).Select(Squeeze).ToList();
        Assert.True(pages.Count > 1);
        var all = string.Concat(pages);
        // Each row's cells must appear side by side after squeezing, e.g. row 7 as
        // "Row007Cust00770.00", so every one of the 120 rows is present with its cells adjacent.
        for (var i = 1; i <= 120; i++)
        {
            Assert.Contains($"Row{i:000}Cust{i:000}{i * 10}.00", all);
        }

        for (var p = 0; p < pages.Count; p++)
        {
            Assert.Contains("InvoiceNo", pages[p]);
            // Each page's text must end with its own number over the page count, e.g. "2/3" on the
            // second of three pages, which places the number last on every page.
            Assert.EndsWith($"{p + 1}/{pages.Count}", pages[p]);
        }
    }

    [Fact]
    public async Task Long_report_gives_one_png_per_pdf_page()
    {
        var renderer = (PdfReportDocumentRenderer)Get<IReportDocumentRenderer>();
        var report = LongReport();
        var pdf = await renderer.RenderAsync(report);
        // Page images come from the same model at 50 dpi and must number exactly as many as the
        // PDF's pages.
        var images = await renderer.RenderToPageImagesAsync(report, dpi: 50);

        using var reader = PdfDocument.Open(pdf.Content);
        Assert.Equal(reader.NumberOfPages, images.Count);
        // The eight-byte PNG file signature, compared with the start of every image.
        byte[] signature = [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A];
        Assert.All(images, png => Assert.Equal(signature, png.Take(8)));
    }

    private static ReportDocumentModel LongReport() => new()
    {
        ReportTitle = "Sales Register",
        CompanyName = "Test Traders",
        ColumnHeaders = ["Invoice No", "Customer", "Amount"],
        Rows = Enumerable.Range(1, 120).Select(i => new List<string> { $"Row{i:000}", $"Cust{i:000}", $"{i * 10}.00" }).ToList(),
    };

    private static List<string> ReadPages(byte[] pdf)
    {
        using var reader = PdfDocument.Open(pdf);
        return reader.GetPages().Select(p => p.Text).ToList();
    }

    /// <summary>
    /// Removes every whitespace character, line breaks included, so "Invoice No" becomes
    /// "InvoiceNo".
    /// </summary>
    private static string Squeeze(string text) => string.Concat(text.Where(c => !char.IsWhiteSpace(c)));

    private static string Squeeze(IEnumerable<string> pages) => string.Concat(pages.Select(Squeeze));
}
