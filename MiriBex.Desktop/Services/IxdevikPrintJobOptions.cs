/*
 * Holds init-only print settings: Copies defaults to 1, and PaperSize and Orientation default to
 * their enums' zero-valued members.
 */
namespace MiriBex.Desktop.Services;

/// <summary>
/// User-selectable print-job settings for an Ixdevik document: copies, paper size and orientation.
/// </summary>
public sealed class IxdevikPrintJobOptions
{
    public int Copies { get; init; } = 1;

    public IxdevikPrintPaperSize PaperSize { get; init; }

    public IxdevikPrintOrientation Orientation { get; init; }
}
