/*
 * Holds what a PDF report renderer needs: header text, filter descriptions, summary cards and a
 * table of string cells. It also holds the render output with its bytes, content type and
 * suggested file name. Every value is a preformatted string.
 */
namespace MiriBex.Application.Documents;

/// <summary>
/// Document payload for PDF report rendering.
/// </summary>
public sealed class ReportDocumentModel
{
    public string ReportTitle { get; init; } = string.Empty;

    public string CompanyName { get; init; } = string.Empty;

    public string CompanyAddress { get; init; } = string.Empty;

    public string GeneratedAtDisplay { get; init; } = string.Empty;

    public List<string> FilterLines { get; init; } = new();

    public List<ReportDocumentSummaryCard> SummaryCards { get; init; } = new();

    public List<string> ColumnHeaders { get; init; } = new();

    /// <summary>
    /// Each inner list is one table row. Nothing here checks that a row has as many cells as
    /// ColumnHeaders.
    /// </summary>
    public List<List<string>> Rows { get; init; } = new();
}

public sealed class ReportDocumentSummaryCard
{
    public ReportDocumentSummaryCard(string label, string value)
    {
        Label = label;
        Value = value;
    }

    public string Label { get; }

    public string Value { get; }
}

public sealed class ReportDocumentRenderResult
{
    public string ContentType { get; init; } = string.Empty;

    public byte[] Content { get; init; } = Array.Empty<byte>();

    public string SuggestedFileName { get; init; } = string.Empty;
}
