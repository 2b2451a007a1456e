/*
 * Three invoice states; Draft comes first, so it is the default value.
 */
namespace MiriBex.Domain.Entities;

public enum InvoiceStatus
{
    Draft,
    Issued,
    Void,
}
