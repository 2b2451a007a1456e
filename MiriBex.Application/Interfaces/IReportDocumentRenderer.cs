/*
 * Renders a ReportDocumentModel either to a ReportDocumentRenderResult or to a file, with the file
 * variant returning a string and taking an optional path.
 */
using MiriBex.Application.Documents;

namespace MiriBex.Application.Interfaces;

public interface IReportDocumentRenderer
{
    Task<ReportDocumentRenderResult> RenderAsync(
        ReportDocumentModel document,
        CancellationToken cancellationToken = default);

    Task<string> RenderToFileAsync(
        ReportDocumentModel document,
        string? filePath = null,
        CancellationToken cancellationToken = default);
}
