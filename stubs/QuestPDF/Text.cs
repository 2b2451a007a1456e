// A small stand-in for the QuestPDF library, written for this project (it is not QuestPDF).
using System.Collections.Concurrent;
using System.Text;
using System.Text.RegularExpressions;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF;

/// <summary>A piece of text whose content may depend on the page being drawn (page numbers).</summary>
internal sealed class TextSpan(Func<Ctx, string> text)
{
    public Func<Ctx, string> Text { get; } = text;
    public TextStyle Style { get; set; } = TextStyle.Empty;
}

/// <summary>Spans wrapped into lines at word boundaries; a page break may fall between lines.</summary>
internal sealed partial class TextNode : Node
{
    private TextStyle style = TextStyle.Base;
    private int first;

    public readonly List<TextSpan> Spans = [];

    public override void Prepare(TextStyle inherited) => style = inherited;

    public override Plan Run(Ctx ctx, SKRect area, bool draw)
    {
        var lines = Layout(ctx, area.Width);
        float y = 0, width = 0;
        var start = Math.Min(first, lines.Count - 1);
        var i = start;
        for (; i < lines.Count && y + lines[i].Height <= area.Height + Eps; i++)
        {
            if (draw) lines[i].Draw(ctx, area.Left, area.Top + y);
            y += lines[i].Height;
            width = Math.Max(width, lines[i].Width);
        }

        if (i == start) return Plan.Wrap;
        var fit = i == lines.Count ? Fit.Full : Fit.Partial;
        if (draw) first = fit == Fit.Full ? 0 : i;
        return new Plan(fit, width, y);
    }

    private List<Line> Layout(Ctx ctx, float maxWidth)
    {
        var lines = new List<Line>();
        var line = new Line();
        foreach (var span in Spans)
        {
            var s = span.Style.Over(style);
            foreach (Match match in Words().Matches(span.Text(ctx)))
            {
                var word = match.Value;
                var space = char.IsWhiteSpace(word[0]);
                if (space && word != "\n") word = new string(' ', word.Length);
                var font = ctx.Font(Fonts.Face(ctx, s.IsBold == true, word), s.Size ?? 12);
                line.Grow(font);
                if (word == "\n" || (!space && line.HasWord && line.Width + font.MeasureText(word) > maxWidth + Eps))
                {
                    lines.Add(line.Trim());
                    line = new Line();
                    line.Grow(font);
                    if (space) continue;
                }

                if (space && line.Parts.Count == 0 && lines.Count > 0) continue;
                var width = font.MeasureText(word);
                while (!space && word.Length > 1 && line.Width + width > maxWidth + Eps)
                {
                    // A word wider than the line is broken between characters.
                    var n = word.Length - 1;
                    while (n > 1 && line.Width + font.MeasureText(word[..n]) > maxWidth) n--;
                    line.Add(word[..n], font, s.Color!, font.MeasureText(word[..n]), false);
                    lines.Add(line.Trim());
                    line = new Line();
                    line.Grow(font);
                    word = word[n..];
                    width = font.MeasureText(word);
                }

                line.Add(word, font, s.Color!, width, space);
            }
        }

        lines.Add(line.Trim());
        return lines;
    }

    [GeneratedRegex(@"\n|[^\S\n]+|\S+")]
    private static partial Regex Words();

    private sealed class Line
    {
        public readonly List<(string Text, SKFont Font, string Color, float X, float Width, bool Space)> Parts = [];
        public float Width, Height, Ascent;
        public bool HasWord;

        public void Grow(SKFont font)
        {
            Ascent = Math.Max(Ascent, -font.Metrics.Ascent);
            Height = Math.Max(Height, font.Spacing);
        }

        public void Add(string text, SKFont font, string color, float width, bool space)
        {
            Parts.Add((text, font, color, Width, width, space));
            Width += width;
            HasWord |= !space;
        }

        public Line Trim()
        {
            while (Parts.Count > 0 && Parts[^1].Space)
            {
                Width -= Parts[^1].Width;
                Parts.RemoveAt(Parts.Count - 1);
            }

            return this;
        }

        public void Draw(Ctx ctx, float x, float y)
        {
            if (ctx.Canvas is null) return;
            for (var i = 0; i < Parts.Count;)
            {
                // Neighbouring parts in the same font and colour are drawn as one run, spaces included,
                // so PDF readers extract whole phrases.
                var (font, color, left, text) = (Parts[i].Font, Parts[i].Color, Parts[i].X, new StringBuilder());
                for (; i < Parts.Count && Parts[i].Font == font && Parts[i].Color == color; i++) text.Append(Parts[i].Text);
                using var paint = new SKPaint { Color = SKColor.Parse(color), IsAntialias = true };
                // Words are measured with MeasureText and drawn with DrawText, so this stub does
                // no text shaping: there is no kerning and there are no ligatures, and a script
                // that needs shaping is drawn as separate glyphs. QuestPDF shapes text before it
                // places it.
                ctx.Canvas.DrawText(text.ToString(), x + left, y + Ascent, SKTextAlign.Left, font, paint);
            }
        }
    }
}

/// <summary>Machine fonts through fontconfig, with a per-word fallback for characters the main face lacks.</summary>
internal static class Fonts
{
    private static readonly SKTypeface Regular = Load(SKFontStyle.Normal);
    private static readonly SKTypeface Bold = Load(SKFontStyle.Bold);
    private static readonly ConcurrentDictionary<(int, bool), SKTypeface> Fallbacks = new();

    public static SKTypeface Face(Ctx ctx, bool bold, string text)
    {
        var face = bold ? Bold : Regular;
        foreach (var rune in text.EnumerateRunes())
        {
            if (rune.Value > 32 && !ctx.Font(face, 12).ContainsGlyph(rune.Value))
            {
                return Fallbacks.GetOrAdd((rune.Value, bold), key => SKFontManager.Default.MatchCharacter(
                    null, bold ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal, SKFontStyleWidth.Normal,
                    SKFontStyleSlant.Upright, null, key.Item1) ?? face);
            }
        }

        return face;
    }

    private static SKTypeface Load(SKFontStyle style) => SKTypeface.FromFamilyName("sans-serif", style) ?? SKTypeface.Default;
}
