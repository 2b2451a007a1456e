/*
 * Six payment methods; Cash comes first, so it is the default value.
 */
namespace MiriBex.Domain.Entities;

public enum PaymentMethod
{
    Cash,
    BankTransfer,
    Card,
    Upi,
    Cheque,
    Other,
}
