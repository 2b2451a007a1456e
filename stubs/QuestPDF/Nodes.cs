// A small stand-in for the QuestPDF library, written for this project (it is not QuestPDF).
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF;

internal enum Fit
{
    Wrap,
    Partial,
    Full,
}

/// <summary>How much of a node fits in an area (Wrap: nothing, Partial: some, Full: all) and its size.</summary>
internal readonly record struct Plan(Fit Fit, float Width, float Height)
{
    public static readonly Plan Wrap = new(Fit.Wrap, 0, 0);
    public static readonly Plan Zero = new(Fit.Full, 0, 0);
}

/// <summary>State of one layout pass: the canvas (null while pages are only counted), page numbers, fonts.</summary>
internal sealed class Ctx : IDisposable
{
    private readonly Dictionary<(SKTypeface, float), SKFont> fonts = [];

    public SKCanvas? Canvas;
    public int Page;
    public int Total;

    public SKFont Font(SKTypeface face, float size)
    {
        if (!fonts.TryGetValue((face, size), out var font))
        {
            fonts[(face, size)] = font = new SKFont(face, size) { Subpixel = true, LinearMetrics = true, Hinting = SKFontHinting.None };
        }

        return font;
    }

    public void Fill(SKRect rect, string color)
    {
        if (Canvas is null || rect.IsEmpty) return;
        using var paint = new SKPaint { Color = SKColor.Parse(color), IsAntialias = true };
        Canvas.DrawRect(rect, paint);
    }

    public void Dispose()
    {
        foreach (var font in fonts.Values) font.Dispose();
    }
}

/// <summary>
/// A layout node. Run with draw false only reports what fits in the area; with draw true it draws
/// that much and remembers where to continue, so the next page carries on from there. A node that
/// has been drawn completely goes back to its start, so headers and footers draw again on every page.
/// </summary>
internal abstract class Node
{
    protected const float Eps = 0.01f;

    public virtual IEnumerable<Node> Kids => [];

    public virtual void Prepare(TextStyle style)
    {
        foreach (var kid in Kids) kid.Prepare(style);
    }

    public abstract Plan Run(Ctx ctx, SKRect area, bool draw);

    public Plan Measure(Ctx ctx, float width, float height) => Run(ctx, SKRect.Create(width, height), false);
}

/// <summary>A container slot; subclasses wrap the child with one effect.</summary>
internal class Box : Node, IContainer
{
    public Node? Child;

    public override IEnumerable<Node> Kids => Child is null ? [] : [Child];

    public override Plan Run(Ctx ctx, SKRect area, bool draw) => Child?.Run(ctx, area, draw) ?? Plan.Zero;
}

internal sealed class PaddingNode(float left, float top, float right, float bottom) : Box
{
    public override Plan Run(Ctx ctx, SKRect area, bool draw)
    {
        if (top + bottom > area.Height + Eps) return Plan.Wrap;
        var inner = new SKRect(
            area.Left + left,
            area.Top + top,
            Math.Max(area.Left + left, area.Right - right),
            Math.Max(area.Top + top, area.Bottom - bottom));
        var plan = base.Run(ctx, inner, draw);
        return plan.Fit == Fit.Wrap ? plan : plan with { Width = plan.Width + left + right, Height = plan.Height + top + bottom };
    }
}

internal sealed class BackgroundNode(string color) : Box
{
    public override Plan Run(Ctx ctx, SKRect area, bool draw)
    {
        if (draw) ctx.Fill(area, color);
        return base.Run(ctx, area, draw);
    }
}

/// <summary>Draws lines centred on the area's edges; takes no space.</summary>
internal sealed class BorderNode(float left, float top, float right, float bottom) : Box
{
    public string Color = "#000000";

    public override Plan Run(Ctx ctx, SKRect area, bool draw)
    {
        var plan = base.Run(ctx, area, draw);
        if (!draw) return plan;
        var (l, t, r, b) = (area.Left - left / 2, area.Top - top / 2, area.Right + right / 2, area.Bottom + bottom / 2);
        ctx.Fill(new SKRect(l, t, r, area.Top + top / 2), Color);
        ctx.Fill(new SKRect(l, area.Bottom - bottom / 2, r, b), Color);
        ctx.Fill(new SKRect(l, t, area.Left + left / 2, b), Color);
        ctx.Fill(new SKRect(area.Right - right / 2, t, r, b), Color);
        return plan;
    }
}

/// <summary>Places the child at its measured width: 0 left, 0.5 centre, 1 right.</summary>
internal sealed class AlignNode(float position) : Box
{
    public override Plan Run(Ctx ctx, SKRect area, bool draw)
    {
        var plan = base.Run(ctx, area, false);
        if (!draw || plan.Fit == Fit.Wrap) return plan;
        var left = area.Left + (area.Width - plan.Width) * position;
        return base.Run(ctx, new SKRect(left, area.Top, left + plan.Width, area.Bottom), true);
    }
}

internal sealed class SizeNode(float? width, float? height) : Box
{
    public override Plan Run(Ctx ctx, SKRect area, bool draw)
    {
        if (height > area.Height + Eps) return Plan.Wrap;
        var w = Math.Min(width ?? area.Width, area.Width);
        var plan = base.Run(ctx, SKRect.Create(area.Left, area.Top, w, height ?? area.Height), draw);
        return plan.Fit == Fit.Wrap ? plan : new Plan(plan.Fit, width is null ? plan.Width : w, height ?? plan.Height);
    }
}

internal sealed class StyleNode(TextStyle style) : Box
{
    public override void Prepare(TextStyle inherited) => base.Prepare(style.Over(inherited));
}

/// <summary>Items stacked top to bottom; continues on the next page from the first unfinished item.</summary>
internal sealed class ColumnNode : Node
{
    private int first;

    public readonly List<Node> Items = [];
    public float Spacing;

    public override IEnumerable<Node> Kids => Items;

    public override Plan Run(Ctx ctx, SKRect area, bool draw)
    {
        float y = 0, width = 0;
        var fit = Fit.Full;
        var start = first;
        for (var i = start; i < Items.Count; i++)
        {
            var gap = i > start ? Spacing : 0;
            var plan = y + gap <= area.Height + Eps ? Items[i].Measure(ctx, area.Width, area.Height - y - gap) : Plan.Wrap;
            if (plan.Fit == Fit.Wrap)
            {
                if (i == start) return Plan.Wrap;
                fit = Fit.Partial;
                break;
            }

            y += gap;
            if (draw)
            {
                Items[i].Run(ctx, SKRect.Create(area.Left, area.Top + y, area.Width, plan.Height), true);
                first = plan.Fit == Fit.Full ? i + 1 : i;
            }

            y += plan.Height;
            width = Math.Max(width, plan.Width);
            if (plan.Fit == Fit.Partial)
            {
                fit = Fit.Partial;
                break;
            }
        }

        if (draw && fit == Fit.Full) first = 0;
        return new Plan(fit, width, y);
    }
}

/// <summary>Items side by side: constant widths first, the rest shared by relative weight.</summary>
internal sealed class RowNode : Node
{
    private bool[] done = [];

    public readonly List<(Node Item, float Constant, float Relative)> Items = [];

    public override IEnumerable<Node> Kids => Items.Select(i => i.Item);

    public override Plan Run(Ctx ctx, SKRect area, bool draw)
    {
        if (done.Length != Items.Count) done = new bool[Items.Count];
        var free = Math.Max(0, area.Width - Items.Sum(i => i.Constant));
        var weights = Items.Sum(i => i.Relative);
        var widths = Items.Select(i => i.Relative > 0 ? free * i.Relative / weights : i.Constant).ToArray();
        var plans = new Plan[Items.Count];
        float height = 0;
        var fit = Fit.Full;
        for (var i = 0; i < Items.Count; i++)
        {
            if (done[i]) continue;
            plans[i] = Items[i].Item.Measure(ctx, widths[i], area.Height);
            if (plans[i].Fit == Fit.Wrap) return Plan.Wrap;
            if (plans[i].Fit == Fit.Partial) fit = Fit.Partial;
            height = Math.Max(height, plans[i].Height);
        }

        if (draw)
        {
            var x = area.Left;
            for (var i = 0; i < Items.Count; x += widths[i], i++)
            {
                if (done[i]) continue;
                Items[i].Item.Run(ctx, new SKRect(x, area.Top, x + widths[i], area.Bottom), true);
                done[i] = plans[i].Fit == Fit.Full;
            }

            if (fit == Fit.Full) Array.Clear(done);
        }

        return new Plan(fit, Math.Min(area.Width, widths.Sum()), height);
    }
}

/// <summary>Header rows drawn again above the body on every page the body continues onto.</summary>
internal sealed class TableNode(Node header, Node body) : Node
{
    public override IEnumerable<Node> Kids => [header, body];

    public override Plan Run(Ctx ctx, SKRect area, bool draw)
    {
        var head = header.Measure(ctx, area.Width, area.Height);
        if (head.Fit != Fit.Full) return Plan.Wrap;
        var rest = new SKRect(area.Left, area.Top + head.Height, area.Right, Math.Max(area.Top + head.Height, area.Bottom));
        var plan = body.Run(ctx, rest, false);
        if (plan.Fit == Fit.Wrap) return plan;
        if (draw)
        {
            header.Run(ctx, SKRect.Create(area.Left, area.Top, area.Width, head.Height), true);
            body.Run(ctx, rest, true);
        }

        return new Plan(plan.Fit, area.Width, head.Height + plan.Height);
    }
}

/// <summary>A picture scaled to fit the area, keeping its aspect ratio.</summary>
internal sealed class ImageNode(SKBitmap bitmap) : Node
{
    public override Plan Run(Ctx ctx, SKRect area, bool draw)
    {
        var scale = Math.Max(0, Math.Min(area.Width / bitmap.Width, area.Height / bitmap.Height));
        var target = SKRect.Create(area.Left, area.Top, bitmap.Width * scale, bitmap.Height * scale);
        if (draw && !target.IsEmpty)
        {
            ctx.Canvas?.DrawBitmap(bitmap, target, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
        }

        return new Plan(Fit.Full, target.Width, target.Height);
    }
}
