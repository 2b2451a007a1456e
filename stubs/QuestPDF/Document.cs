// A small stand-in for the QuestPDF library, written for this project (it is not QuestPDF).
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent;

public sealed class Document : IDocument
{
    private readonly Action<IDocumentContainer> compose;

    private Document(Action<IDocumentContainer> compose) => this.compose = compose;

    public static Document Create(Action<IDocumentContainer> handler) => new(handler);

    /// <summary>
    /// Builds the pages afresh and lays them out, handing each page to a canvas from beginPage
    /// (null to only count pages). Returns the number of pages.
    /// </summary>
    internal int Render(Func<PageSize, SKCanvas?> beginPage, Action endPage, int totalPages)
    {
        var container = new PageList();
        compose(container);
        using var ctx = new Ctx { Total = totalPages };
        foreach (var page in container.Pages)
        {
            var style = page.Style.Over(TextStyle.Base);
            Node[] parts = [page.HeaderBox, page.ContentBox, page.FooterBox];
            foreach (var part in parts) part.Prepare(style);
            var size = page.Dimensions;
            var area = new SKRect(page.PageMargin, page.PageMargin, size.Width - page.PageMargin, size.Height - page.PageMargin);
            Fit fit;
            do
            {
                ctx.Page++;
                var header = page.HeaderBox.Measure(ctx, area.Width, area.Height);
                var footer = page.FooterBox.Measure(ctx, area.Width, area.Height - header.Height);
                var body = new SKRect(area.Left, area.Top + header.Height, area.Right, area.Bottom - footer.Height);
                fit = page.ContentBox.Run(ctx, body, false).Fit;
                // Content that cannot be laid out throws InvalidOperationException in this stub,
                // while QuestPDF reports it with DocumentLayoutException.
                if (header.Fit != Fit.Full || footer.Fit != Fit.Full || fit == Fit.Wrap || ctx.Page > 100_000)
                {
                    throw new InvalidOperationException($"The content of page {ctx.Page} does not fit in the page area.");
                }

                ctx.Canvas = beginPage(size);
                page.HeaderBox.Run(ctx, SKRect.Create(area.Left, area.Top, area.Width, header.Height), true);
                page.ContentBox.Run(ctx, body, true);
                page.FooterBox.Run(ctx, new SKRect(area.Left, body.Bottom, area.Right, area.Bottom), true);
                endPage();
            }
            while (fit != Fit.Full);
        }

        return ctx.Page;
    }

    private sealed class PageList : IDocumentContainer
    {
        public readonly List<PageDescriptor> Pages = [];

        public void Page(Action<PageDescriptor> handler)
        {
            var page = new PageDescriptor();
            handler(page);
            Pages.Add(page);
        }
    }
}

/// <summary>A page layout: header and footer on every page, content flowing over as many pages as needed.</summary>
public sealed class PageDescriptor
{
    internal readonly Box HeaderBox = new();
    internal readonly Box ContentBox = new();
    internal readonly Box FooterBox = new();
    internal PageSize Dimensions = PageSizes.A4;
    internal float PageMargin;
    internal TextStyle Style = TextStyle.Empty;

    internal PageDescriptor()
    {
    }

    public void Size(PageSize size) => Dimensions = size;

    public void Margin(float value) => PageMargin = value;

    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => Style = handler(TextStyle.Empty);

    public IContainer Header() => HeaderBox;

    public IContainer Content() => ContentBox;

    public IContainer Footer() => FooterBox;
}

public static class GenerateExtensions
{
    public static byte[] GeneratePdf(this IDocument document)
    {
        var source = (Document)document;
        var total = source.Render(_ => null, () => { }, 0);
        using var stream = new MemoryStream();
        using (var pdf = SKDocument.CreatePdf(stream))
        {
            source.Render(size => pdf.BeginPage(size.Width, size.Height), pdf.EndPage, total);
            pdf.Close();
        }

        return stream.ToArray();
    }

    /// <summary>One PNG per page; a point is 1/72 inch, so pixels = points * RasterDpi / 72.</summary>
    public static IEnumerable<byte[]> GenerateImages(this IDocument document, ImageGenerationSettings settings)
    {
        var source = (Document)document;
        var total = source.Render(_ => null, () => { }, 0);
        var scale = settings.RasterDpi / 72f;
        var images = new List<byte[]>();
        SKSurface? surface = null;
        source.Render(
            size =>
            {
                var info = new SKImageInfo((int)Math.Ceiling(size.Width * scale), (int)Math.Ceiling(size.Height * scale));
                surface = SKSurface.Create(info) ?? throw new InvalidOperationException("Cannot create a raster surface.");
                surface.Canvas.Clear(SKColors.White);
                surface.Canvas.Scale(scale);
                return surface.Canvas;
            },
            () =>
            {
                using var image = surface!.Snapshot();
                using var data = image.Encode(SKEncodedImageFormat.Png, (int)settings.ImageCompressionQuality);
                images.Add(data.ToArray());
                surface.Dispose();
            },
            total);
        return images;
    }
}
