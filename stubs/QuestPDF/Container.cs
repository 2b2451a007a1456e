// A small stand-in for the QuestPDF library, written for this project (it is not QuestPDF).
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent;

/// <summary>Each call puts one node into the container and, for wrappers, returns the node's own slot.</summary>
public static class ContainerExtensions
{
    public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);

    public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);

    public static void Column(this IContainer container, Action<ColumnDescriptor> handler) =>
        handler(new ColumnDescriptor(container.Set(new ColumnNode())));

    public static void Row(this IContainer container, Action<RowDescriptor> handler) =>
        handler(new RowDescriptor(container.Set(new RowNode())));

    public static void Table(this IContainer container, Action<TableDescriptor> handler)
    {
        var table = new TableDescriptor();
        handler(table);
        container.Set(table.Build());
    }

    public static TextSpanDescriptor Text(this IContainer container, string? text)
    {
        var span = new TextSpan(_ => text ?? string.Empty);
        container.Set(new TextNode()).Spans.Add(span);
        return new TextSpanDescriptor(span);
    }

    public static void Text(this IContainer container, Action<TextDescriptor> handler) =>
        handler(new TextDescriptor(container.Set(new TextNode())));

    /// <summary>Decodes the picture now and throws if it cannot be decoded.</summary>
    public static ImageDescriptor Image(this IContainer container, byte[] imageData)
    {
        var bitmap = SKBitmap.Decode(imageData) ?? throw new ArgumentException("The image cannot be decoded.", nameof(imageData));
        container.Set(new ImageNode(bitmap));
        return new ImageDescriptor();
    }

    public static IContainer Padding(this IContainer container, float value) => container.Set(new PaddingNode(value, value, value, value));

    public static IContainer PaddingTop(this IContainer container, float value) => container.Set(new PaddingNode(0, value, 0, 0));

    public static IContainer PaddingBottom(this IContainer container, float value) => container.Set(new PaddingNode(0, 0, 0, value));

    public static IContainer PaddingVertical(this IContainer container, float value) => container.Set(new PaddingNode(0, value, 0, value));

    public static IContainer Border(this IContainer container, float value) => container.Set(new BorderNode(value, value, value, value));

    public static IContainer BorderTop(this IContainer container, float value) => container.Set(new BorderNode(0, value, 0, 0));

    public static IContainer BorderBottom(this IContainer container, float value) => container.Set(new BorderNode(0, 0, 0, value));

    /// <summary>Colours the border set just before; without one it adds an invisible border.</summary>
    public static IContainer BorderColor(this IContainer container, string color)
    {
        var border = container as BorderNode ?? container.Set(new BorderNode(0, 0, 0, 0));
        border.Color = color;
        return border;
    }

    public static IContainer Background(this IContainer container, string color) => container.Set(new BackgroundNode(color));

    public static IContainer AlignRight(this IContainer container) => container.Set(new AlignNode(1));

    public static IContainer AlignCenter(this IContainer container) => container.Set(new AlignNode(0.5f));

    public static IContainer Width(this IContainer container, float value) => container.Set(new SizeNode(value, null));

    public static IContainer Height(this IContainer container, float value) => container.Set(new SizeNode(null, value));

    public static IContainer DefaultTextStyle(this IContainer container, Func<TextStyle, TextStyle> handler) =>
        container.Set(new StyleNode(handler(TextStyle.Empty)));

    private static T Set<T>(this IContainer container, T node)
        where T : Node
    {
        var box = (Box)container;
        // A second element in one slot throws InvalidOperationException here, while QuestPDF
        // throws its own DocumentComposeException.
        if (box.Child is not null) throw new InvalidOperationException("A container holds only one element.");
        box.Child = node;
        return node;
    }
}

public sealed class ColumnDescriptor
{
    private readonly ColumnNode column;

    internal ColumnDescriptor(ColumnNode column) => this.column = column;

    public void Spacing(float value) => column.Spacing = value;

    public IContainer Item()
    {
        var item = new Box();
        column.Items.Add(item);
        return item;
    }
}

public sealed class RowDescriptor
{
    private readonly RowNode row;

    internal RowDescriptor(RowNode row) => this.row = row;

    public IContainer RelativeItem(float size = 1) => Add(0, size);

    public IContainer ConstantItem(float size) => Add(size, 0);

    private Box Add(float constant, float relative)
    {
        var item = new Box();
        row.Items.Add((item, constant, relative));
        return item;
    }
}

/// <summary>Cells fill the relative columns left to right, one row after another.</summary>
public sealed class TableDescriptor
{
    private readonly List<float> columns = [];
    private readonly List<Box> headerCells = [];
    private readonly List<Box> cells = [];

    internal TableDescriptor()
    {
    }

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) =>
        handler(new TableColumnsDefinitionDescriptor(columns));

    public void Header(Action<TableCellDescriptor> handler) => handler(new TableCellDescriptor(headerCells));

    public IContainer Cell() => TableCellDescriptor.Add(cells);

    internal Node Build() => columns.Count == 0 ? new Box() : new TableNode(Grid(headerCells), Grid(cells));

    private ColumnNode Grid(List<Box> boxes)
    {
        var grid = new ColumnNode();
        foreach (var chunk in boxes.Chunk(columns.Count))
        {
            var row = new RowNode();
            for (var i = 0; i < columns.Count; i++) row.Items.Add((i < chunk.Length ? chunk[i] : new Box(), 0, columns[i]));
            grid.Items.Add(row);
        }

        return grid;
    }
}

public sealed class TableColumnsDefinitionDescriptor
{
    private readonly List<float> columns;

    internal TableColumnsDefinitionDescriptor(List<float> columns) => this.columns = columns;

    public void RelativeColumn(float size = 1) => columns.Add(size);
}

public sealed class TableCellDescriptor
{
    private readonly List<Box> cells;

    internal TableCellDescriptor(List<Box> cells) => this.cells = cells;

    public IContainer Cell() => Add(cells);

    internal static Box Add(List<Box> cells)
    {
        var cell = new Box();
        cells.Add(cell);
        return cell;
    }
}

public sealed class TextDescriptor
{
    private readonly TextNode text;

    internal TextDescriptor(TextNode text) => this.text = text;

    public TextSpanDescriptor Span(string? value) => Add(_ => value ?? string.Empty);

    public TextSpanDescriptor CurrentPageNumber() => Add(ctx => ctx.Page.ToString());

    public TextSpanDescriptor TotalPages() => Add(ctx => ctx.Total.ToString());

    private TextSpanDescriptor Add(Func<Ctx, string> value)
    {
        var span = new TextSpan(value);
        text.Spans.Add(span);
        return new TextSpanDescriptor(span);
    }
}

public sealed class TextSpanDescriptor
{
    private readonly TextSpan span;

    internal TextSpanDescriptor(TextSpan span) => this.span = span;

    public TextSpanDescriptor FontSize(float value) => Set(span.Style.FontSize(value));

    public TextSpanDescriptor Bold() => Set(span.Style.Bold());

    public TextSpanDescriptor FontColor(string color) => Set(span.Style.FontColor(color));

    private TextSpanDescriptor Set(TextStyle style)
    {
        span.Style = style;
        return this;
    }
}

public sealed class ImageDescriptor
{
    internal ImageDescriptor()
    {
    }

    /// <summary>
    /// FitArea does nothing in this stub; in QuestPDF it scales the image to fill the available
    /// space while keeping its aspect ratio.
    /// </summary>
    public ImageDescriptor FitArea() => this;
}
