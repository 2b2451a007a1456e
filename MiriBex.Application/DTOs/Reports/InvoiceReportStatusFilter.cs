/*
 * Status choices a caller passes to filter invoice reports, from AllIssued through Void.
 */
namespace MiriBex.Application.DTOs.Reports;

public enum InvoiceReportStatusFilter
{
    AllIssued,
    Paid,
    PartiallyPaid,
    Unpaid,
    Overdue,
    Void,
}
