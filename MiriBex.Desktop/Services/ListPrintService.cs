using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using MiriBex.Application.Documents;
using MiriBex.Application.Formatting;
using MiriBex.Application.Interfaces;

namespace MiriBex.Desktop.Services;

/// <summary>
/// Shared generate-then-print workflow for the list print actions. Builds a
/// <see cref="ReportDocumentModel"/> from the supplied columns and rows, renders
/// it to a PDF file, and hands the file to the OS for printing.
/// </summary>
public static class ListPrintService
{
    // Win32 ERROR_NO_ASSOCIATION (1155): no application is registered to handle the
    // file extension, i.e. ".pdf" has no shell verb / handler. This is expected on
    // a machine without a PDF application and gets its own message.
    private const int Win32ErrorNoAssociation = 1155;

    public static async Task PrintAsync(
        IReportDocumentRenderer renderer,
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

        if (!dialogService.IsPrinterAvailable())
        {
            dialogService.ShowError(
                "No printer is currently available. Please configure a printer (or a virtual PDF printer) and try again.");
            return;
        }

        try
        {
            var company = await companySettingsService.GetAsync();
            var model = new ReportDocumentModel
            {
                ReportTitle = reportTitle,
                CompanyName = company?.BusinessName ?? string.Empty,
                CompanyAddress = company is null
                    ? string.Empty
                    : AddressFormatter.Compose(
                        company.AddressLine1,
                        company.AddressLine2,
                        company.City,
                        company.State,
                        company.PostalCode,
                        company.Country),
                GeneratedAtDisplay = DateTime.Now.ToString("dd-MMM-yyyy HH:mm"),
                FilterLines = filterLines.ToList(),
                ColumnHeaders = columnHeaders.ToList(),
                Rows = rows.Select(row => row.ToList()).ToList()
            };

            var pdfPath = await renderer.RenderToFileAsync(model, null);

            // Never hand an empty/missing path to the shell.
            if (!dialogService.FileExists(pdfPath))
            {
                dialogService.ShowError(
                    "Ixdevik could not find the generated PDF file. Please try again.");
                return;
            }

            try
            {
                dialogService.PrintFile(pdfPath);
            }
            catch (Exception ex)
            {
                dialogService.ShowError(BuildPrintFailureMessage(pdfPath, ex));
            }
        }
        catch (Exception ex)
        {
            dialogService.ShowError("Could not generate the PDF: " + ex.Message);
        }
    }

    private static string BuildPrintFailureMessage(string pdfPath, Exception ex)
    {
        if (ex is Win32Exception { NativeErrorCode: Win32ErrorNoAssociation })
        {
            return
                "Ixdevik generated the PDF successfully, but Windows does not have a " +
                "default PDF application associated with PDF files. Please install or " +
                $"select a PDF application and try again. The PDF was saved at \"{pdfPath}\".";
        }

        return
            "The PDF was generated successfully, but Windows could not start the print operation. " +
            "You can open the PDF and print it manually. " +
            $"The PDF was saved at \"{pdfPath}\".";
    }
}
