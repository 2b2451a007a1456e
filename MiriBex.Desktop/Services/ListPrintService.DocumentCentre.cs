/*
 * Turns a list screen's rows into a report model headed with the company name, address and
 * generation time. It then either renders a PDF and prints it through the shell, or hands the
 * model to the document centre. Both public methods refuse an empty list and report every failure
 * through the dialog service instead of throwing. Printing checks for a default printer before
 * building anything, and it reports PDF generation errors separately from errors starting the
 * print.
 */
using System.ComponentModel;
using MiriBex.Application.Documents;
using MiriBex.Application.Formatting;
using MiriBex.Application.Interfaces;

namespace MiriBex.Desktop.Services;

/// <summary>
/// Prints a list view (already materialised into plain display strings) as a report document
/// with the company header, either straight to the printer via the rendered PDF or through the
/// document centre.
/// </summary>
public static class ListPrintService
{
    /// <summary>
    /// The native error code compared against a failed print start to choose the
    /// no-associated-application message.
    /// </summary>
    private const int Win32ErrorNoAssociation = 1155;

    private static async Task<ReportDocumentModel> BuildDocumentAsync(
        ICompanySettingsService companySettingsService,
        string reportTitle,
        IReadOnlyList<string> filterLines,
        IReadOnlyList<string> columnHeaders,
        IReadOnlyList<IReadOnlyList<string>> rows)
    {
        // With no saved settings the header shows an empty company name and address instead of
        // failing.
        var settings = await companySettingsService.GetAsync();
        var companyName = settings?.BusinessName ?? string.Empty;
        var companyAddress = settings is null
            ? string.Empty
            : AddressFormatter.Compose(
                settings.AddressLine1, settings.AddressLine2, settings.City, settings.State,
                settings.PostalCode, settings.Country);

        // The timestamp is local time shown as day, abbreviated month, four-digit year and 24-hour
        // time. ToList copies the filter lines, the headers and each row, so later changes to the
        // caller's lists don't reach the model.
        return new ReportDocumentModel
        {
            ReportTitle = reportTitle,
            CompanyName = companyName,
            CompanyAddress = companyAddress,
            GeneratedAtDisplay = DateTime.Now.ToString("dd-MMM-yyyy HH:mm"),
            FilterLines = filterLines.ToList(),
            ColumnHeaders = columnHeaders.ToList(),
            Rows = rows.Select(row => row.ToList()).ToList()
        };
    }

    public static async Task PrintAsync(
        IReportDocumentRenderer renderer,
        IDialogService dialogService,
        ICompanySettingsService companySettingsService,
        string reportTitle,
        IReadOnlyList<string> filterLines,
        IReadOnlyList<string> columnHeaders,
        IReadOnlyList<IReadOnlyList<string>> rows)
    {
        // The empty-list and printer checks both run before any settings lookup or rendering, so
        // nothing is generated when printing can't happen.
        if (rows.Count == 0)
        {
            dialogService.ShowError("There is nothing to print - the list is empty.");
            return;
        }

        if (!dialogService.IsPrinterAvailable())
        {
            dialogService.ShowError(
                "No printer is currently available. Please configure a printer (or a virtual PDF " +
                "printer) and try again.");
            return;
        }

        try
        {
            var document = await BuildDocumentAsync(companySettingsService, reportTitle, filterLines, columnHeaders, rows);
            // The renderer chooses the file path, and its existence is checked before printing so
            // a missing file gets its own message.
            var pdfPath = await renderer.RenderToFileAsync(document);

            if (!dialogService.FileExists(pdfPath))
            {
                dialogService.ShowError("Ixdevik could not find the generated PDF file. Please try again.");
                return;
            }

            // A separate try keeps a shell print failure from being reported as a generation
            // failure; the PDF already exists by then, so the message gives its path.
            try
            {
                dialogService.PrintFile(pdfPath);
            }
            catch (Exception printEx)
            {
                dialogService.ShowError(BuildPrintFailureMessage(pdfPath, printEx));
            }
        }
        catch (Exception ex)
        {
            // Covers the settings lookup and rendering, and adds the exception's message to the
            // text shown.
            dialogService.ShowError("Could not generate the PDF: " + ex.Message);
        }
    }

    /// <summary>
    /// Applies the same empty-list rule as PrintAsync but skips the printer check and rendering;
    /// the built model goes straight to the document centre.
    /// </summary>
    public static async Task OpenDocumentCentreAsync(
        IDialogService dialogService,
        ICompanySettingsService companySettingsService,
        string reportTitle,
        IReadOnlyList<string> filterLines,
        IReadOnlyList<string> columnHeaders,
        IReadOnlyList<IReadOnlyList<string>> rows)
    {
        if (rows.Count == 0)
        {
            dialogService.ShowError("There is nothing to print - the list is empty.");
            return;
        }

        try
        {
            var document = await BuildDocumentAsync(companySettingsService, reportTitle, filterLines, columnHeaders, rows);
            dialogService.ShowDocumentCentre(document);
        }
        catch (Exception ex)
        {
            dialogService.ShowError("Could not prepare the document: " + ex.Message);
        }
    }

    private static string BuildPrintFailureMessage(string pdfPath, Exception ex)
    {
        // Only a Win32Exception whose native code equals Win32ErrorNoAssociation gets the
        // install-a-PDF-application message; any other exception gets the generic one, and both
        // messages include the saved path.
        if (ex is Win32Exception { NativeErrorCode: Win32ErrorNoAssociation })
        {
            return "Ixdevik generated the PDF successfully, but Windows does not have a default " +
                "PDF application associated with PDF files. Please install or select a PDF " +
                "application and try again. The PDF was saved at \"" + pdfPath + "\".";
        }

        return "The PDF was generated successfully, but Windows could not start the print " +
            "operation. You can open the PDF and print it manually. The PDF was saved at \"" +
            pdfPath + "\".";
    }
}
