// A small stand-in for the QuestPDF library, written for this project (it is not QuestPDF).
using QuestPDF.Fluent;

namespace QuestPDF.Infrastructure;

public enum LicenseType
{
    Community,
}

public enum ImageFormat
{
    Png,
}

/// <summary>The value is the encoder quality (0-100).</summary>
public enum ImageCompressionQuality
{
    High = 90,
}

public sealed class ImageGenerationSettings
{
    public ImageFormat ImageFormat { get; set; } = ImageFormat.Png;
    public ImageCompressionQuality ImageCompressionQuality { get; set; } = ImageCompressionQuality.High;
    public int RasterDpi { get; set; } = 150;
}

/// <summary>A slot that takes exactly one element; the fluent extensions fill it.</summary>
public interface IContainer
{
}

public interface IDocument
{
}

public interface IDocumentContainer
{
    void Page(Action<PageDescriptor> handler);
}

/// <summary>Immutable text style; unset values are inherited from the enclosing style.</summary>
public sealed class TextStyle
{
    internal static readonly TextStyle Empty = new();
    internal static readonly TextStyle Base = new() { Size = 12, IsBold = false, Color = "#000000" };

    internal float? Size { get; private init; }
    internal bool? IsBold { get; private init; }
    internal string? Color { get; private init; }

    private TextStyle()
    {
    }

    public TextStyle FontSize(float value) => new() { Size = value, IsBold = IsBold, Color = Color };

    public TextStyle Bold() => new() { Size = Size, IsBold = true, Color = Color };

    internal TextStyle FontColor(string value) => new() { Size = Size, IsBold = IsBold, Color = value };

    internal TextStyle Over(TextStyle parent) =>
        new() { Size = Size ?? parent.Size, IsBold = IsBold ?? parent.IsBold, Color = Color ?? parent.Color };
}
