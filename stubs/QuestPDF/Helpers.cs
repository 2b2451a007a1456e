// A small stand-in for the QuestPDF library, written for this project (it is not QuestPDF).
namespace QuestPDF.Helpers;

/// <summary>Page size in points (1/72 inch).</summary>
public sealed class PageSize
{
    internal PageSize(float width, float height)
    {
        Width = width;
        Height = height;
    }

    internal float Width { get; }
    internal float Height { get; }

    public PageSize Landscape() => new(Math.Max(Width, Height), Math.Min(Width, Height));
}

public static class PageSizes
{
    public static PageSize A4 => new(595.28f, 841.89f);
}

/// <summary>Colours as "#RRGGBB" strings (Material design palette values).</summary>
public static class Colors
{
    public const string Black = "#000000";
    public const string White = "#FFFFFF";

    public static class Red
    {
        public const string Lighten4 = "#FFCDD2";
        public const string Medium = "#F44336";
        public const string Darken2 = "#D32F2F";
    }

    public static class Green
    {
        public const string Medium = "#4CAF50";
    }

    public static class Orange
    {
        public const string Medium = "#FF9800";
    }

    public static class Grey
    {
        public const string Lighten3 = "#EEEEEE";
        public const string Lighten2 = "#E0E0E0";
        public const string Medium = "#9E9E9E";
        public const string Darken1 = "#757575";
        public const string Darken2 = "#616161";
    }
}
