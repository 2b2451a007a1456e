/*
 * Records, edits, removes and reads payments against invoices, keeping each invoice's stored paid
 * amount, balance and payment status in step with its payments. Add and update load the invoice
 * and its payments, sum the payments that will remain, validate the new amount against what is
 * left, recompute the invoice totals in ApplyRecalculatedTotals and hand both the payment and the
 * changed invoice to the payment repository in one call; delete does the same without the amount
 * check. Read methods either map the stored invoice totals or recompute paid and outstanding from
 * the current payment rows. Unknown invoices or payments and rule breaches surface as
 * ValidationException.
 */
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;
using MiriBex.Domain.Entities;

namespace MiriBex.Application.Services;

public class PaymentService : IPaymentService
{
    private readonly IPaymentRepository _paymentRepository;
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly IInvoiceCalculationService _calculationService;

    public PaymentService(
        IPaymentRepository paymentRepository,
        IInvoiceRepository invoiceRepository,
        IInvoiceCalculationService calculationService)
    {
        _paymentRepository = paymentRepository;
        _invoiceRepository = invoiceRepository;
        _calculationService = calculationService;
    }

    public async Task<InvoicePaymentSummaryDto> GetSummaryAsync(int invoiceId, CancellationToken cancellationToken = default)
    {
        var invoice = await _invoiceRepository.GetByIdAsync(invoiceId, cancellationToken)
            ?? throw new ValidationException($"Invoice #{invoiceId} was not found.");

        var payments = await _paymentRepository.GetByInvoiceIdAsync(invoiceId, cancellationToken);

        // The summary reports the invoice's stored PaidAmount and BalanceAmount rather than
        // re-summing the payment list it also returns.
        return MapSummary(invoice, payments);
    }

    public async Task<PaymentDto> AddAsync(int invoiceId, PaymentDto payment, CancellationToken cancellationToken = default)
    {
        var invoice = await _invoiceRepository.GetByIdAsync(invoiceId, cancellationToken)
            ?? throw new ValidationException($"Invoice #{invoiceId} was not found.");

        var payments = await _paymentRepository.GetByInvoiceIdAsync(invoiceId, cancellationToken);
        var currentPaid = payments.Sum(p => p.Amount);

        // Draft and Void invoices are refused before any amount check.
        ValidateInvoiceEligible(invoice);

        // Example: a total of 100 with payments of 60 leaves 40, so an amount of 40 passes and
        // 40.01 fails.
        var outstanding = invoice.TotalAmount - currentPaid;
        ValidateAmount(payment.Amount, outstanding);

        // Reference and Notes are trimmed, and null becomes an empty string.
        var entity = new Payment
        {
            InvoiceId = invoiceId,
            PaymentDate = payment.PaymentDate,
            Amount = payment.Amount,
            PaymentMethod = payment.PaymentMethod,
            Reference = payment.Reference?.Trim() ?? string.Empty,
            Notes = payment.Notes?.Trim() ?? string.Empty
        };

        // Totals must be applied before the repository call, because the invoice passed alongside
        // the new payment is what carries the updated paid amount, balance and status.
        ApplyRecalculatedTotals(invoice, currentPaid + payment.Amount);
        var added = await _paymentRepository.AddAsync(entity, invoice, cancellationToken);

        return MapPayment(added, invoice.InvoiceNumber);
    }

    public async Task<PaymentDto> UpdateAsync(PaymentDto payment, CancellationToken cancellationToken = default)
    {
        var existing = await _paymentRepository.GetByIdAsync(payment.Id, cancellationToken)
            ?? throw new ValidationException($"Payment #{payment.Id} was not found.");

        var invoice = await _invoiceRepository.GetByIdAsync(existing.InvoiceId, cancellationToken)
            ?? throw new ValidationException($"Invoice #{existing.InvoiceId} was not found.");

        ValidateInvoiceEligible(invoice);

        var otherPayments = await _paymentRepository.GetByInvoiceIdAsync(existing.InvoiceId, cancellationToken);
        // The payment being edited is excluded so its old amount does not count against the limit:
        // total 100 with this payment at 40 and another at 50 gives currentPaid 50 and outstanding
        // 50, so the edited amount may rise to 50.
        var currentPaid = otherPayments.Where(p => p.Id != existing.Id).Sum(p => p.Amount);
        var outstanding = invoice.TotalAmount - currentPaid;
        ValidateAmount(payment.Amount, outstanding);

        existing.PaymentDate = payment.PaymentDate;
        existing.Amount = payment.Amount;
        existing.PaymentMethod = payment.PaymentMethod;
        existing.Reference = payment.Reference?.Trim() ?? string.Empty;
        existing.Notes = payment.Notes?.Trim() ?? string.Empty;
        // Only UpdatedAt is stamped here; CreatedAt keeps its stored value.
        existing.UpdatedAt = DateTime.UtcNow;

        ApplyRecalculatedTotals(invoice, currentPaid + payment.Amount);
        await _paymentRepository.UpdateAsync(existing, invoice, cancellationToken);

        return MapPayment(existing, invoice.InvoiceNumber);
    }

    public async Task DeleteAsync(int paymentId, CancellationToken cancellationToken = default)
    {
        var existing = await _paymentRepository.GetByIdAsync(paymentId, cancellationToken)
            ?? throw new ValidationException($"Payment #{paymentId} was not found.");

        var invoice = await _invoiceRepository.GetByIdAsync(existing.InvoiceId, cancellationToken)
            ?? throw new ValidationException($"Invoice #{existing.InvoiceId} was not found.");

        var otherPayments = await _paymentRepository.GetByInvoiceIdAsync(existing.InvoiceId, cancellationToken);
        // Remaining payments exclude the one being deleted, so the invoice totals fall to the sum
        // of the others; no eligibility or amount check runs on this path.
        var currentPaid = otherPayments.Where(p => p.Id != existing.Id).Sum(p => p.Amount);

        ApplyRecalculatedTotals(invoice, currentPaid);
        await _paymentRepository.DeleteAsync(existing, invoice, cancellationToken);
    }

    public async Task<List<PaymentDto>> SearchAsync(
        string? invoiceNumberSearch = null,
        DateTime? fromDate = null,
        DateTime? toDate = null,
        PaymentMethod? method = null,
        CancellationToken cancellationToken = default)
    {
        var payments = await _paymentRepository.SearchAsync(invoiceNumberSearch, fromDate, toDate, method, cancellationToken);
        // The invoice number comes from the payment's Invoice navigation and falls back to an
        // empty string when that is not populated.
        return payments.Select(p => MapPayment(p, p.Invoice?.InvoiceNumber ?? string.Empty)).ToList();
    }

    public async Task<decimal> GetPaidAmountAsync(int invoiceId, CancellationToken cancellationToken = default)
    {
        // Called only so that an unknown invoice id throws instead of returning zero.
        await GetInvoiceOrThrow(invoiceId, cancellationToken);
        return await SumPaymentsAsync(invoiceId, cancellationToken);
    }

    public async Task<decimal> GetOutstandingAmountAsync(int invoiceId, CancellationToken cancellationToken = default)
    {
        var invoice = await GetInvoiceOrThrow(invoiceId, cancellationToken);
        var paid = await SumPaymentsAsync(invoiceId, cancellationToken);
        return _calculationService.RoundMoney(invoice.TotalAmount - paid);
    }

    public async Task<PaymentStatusView> GetPaymentStatusAsync(int invoiceId, CancellationToken cancellationToken = default)
    {
        var invoice = await GetInvoiceOrThrow(invoiceId, cancellationToken);
        var paid = await SumPaymentsAsync(invoiceId, cancellationToken);

        var outstanding = _calculationService.RoundMoney(invoice.TotalAmount - paid);
        // The order sets the label: a settled or overpaid invoice is Paid even when past due, and
        // any open balance past its due date is Overdue before partial payment is considered.
        // Total 100, paid 30, due date before today gives Overdue, not PartiallyPaid.
        if (outstanding <= 0m)
        {
            return PaymentStatusView.Paid;
        }

        // Compares against the local system date, so the result depends on when and where it runs.
        if (invoice.DueDate.Date < DateTime.Today)
        {
            return PaymentStatusView.Overdue;
        }

        return paid > 0m ? PaymentStatusView.PartiallyPaid : PaymentStatusView.Unpaid;
    }

    public async Task<List<PaymentDto>> GetPaymentsAsync(int invoiceId, CancellationToken cancellationToken = default)
    {
        var invoice = await GetInvoiceOrThrow(invoiceId, cancellationToken);
        var payments = await _paymentRepository.GetByInvoiceIdAsync(invoiceId, cancellationToken);

        // Newest payment date first; the descending Id breaks ties between payments on the same
        // date.
        return payments
            .OrderByDescending(p => p.PaymentDate)
            .ThenByDescending(p => p.Id)
            .Select(p => MapPayment(p, invoice.InvoiceNumber))
            .ToList();
    }

    private async Task<Invoice> GetInvoiceOrThrow(int invoiceId, CancellationToken cancellationToken)
    {
        return await _invoiceRepository.GetByIdAsync(invoiceId, cancellationToken)
            ?? throw new ValidationException($"Invoice #{invoiceId} was not found.");
    }

    private async Task<decimal> SumPaymentsAsync(int invoiceId, CancellationToken cancellationToken)
    {
        var payments = await _paymentRepository.GetByInvoiceIdAsync(invoiceId, cancellationToken);
        return _calculationService.RoundMoney(payments.Sum(p => p.Amount));
    }

    private static void ValidateInvoiceEligible(Invoice invoice)
    {
        if (invoice.Status == InvoiceStatus.Draft)
        {
            throw new ValidationException("Payments cannot be recorded for Draft invoices.");
        }

        if (invoice.Status == InvoiceStatus.Void)
        {
            throw new ValidationException("Payments cannot be recorded for Void invoices.");
        }
    }

    private static void ValidateAmount(decimal amount, decimal outstanding)
    {
        // Checked first, so an invoice with nothing left rejects every amount with this message,
        // including zero or negative ones.
        if (outstanding <= 0m)
        {
            throw new ValidationException("This invoice has no outstanding balance.");
        }

        if (amount <= 0m)
        {
            throw new ValidationException("Payment amount must be greater than zero.");
        }

        // An amount equal to the outstanding balance is accepted and settles the invoice exactly.
        if (amount > outstanding)
        {
            throw new ValidationException("Payment amount cannot be greater than the outstanding amount.");
        }
    }

    private void ApplyRecalculatedTotals(Invoice invoice, decimal newPaidAmount)
    {
        // Paid is rounded first, and the balance and status are then derived from that same
        // rounded figure that gets stored.
        var rounded = _calculationService.RoundMoney(newPaidAmount);

        invoice.PaidAmount = rounded;
        invoice.BalanceAmount = _calculationService.RoundMoney(invoice.TotalAmount - rounded);
        invoice.PaymentStatus = _calculationService.DeterminePaymentStatus(invoice.TotalAmount, rounded);
        invoice.UpdatedAt = DateTime.UtcNow;
    }

    private static InvoicePaymentSummaryDto MapSummary(Invoice invoice, List<Payment> payments)
    {
        return new InvoicePaymentSummaryDto
        {
            InvoiceId = invoice.Id,
            InvoiceNumber = invoice.InvoiceNumber,
            TotalAmount = invoice.TotalAmount,
            PaidAmount = invoice.PaidAmount,
            OutstandingAmount = invoice.BalanceAmount,
            PaymentStatus = invoice.PaymentStatus,
            InvoiceStatus = invoice.Status,
            Payments = payments
                .OrderByDescending(p => p.PaymentDate)
                .ThenByDescending(p => p.Id)
                .Select(p => MapPayment(p, invoice.InvoiceNumber))
                .ToList()
        };
    }

    private static PaymentDto MapPayment(Payment payment, string invoiceNumber)
    {
        return new PaymentDto
        {
            Id = payment.Id,
            InvoiceId = payment.InvoiceId,
            InvoiceNumber = invoiceNumber,
            PaymentDate = payment.PaymentDate,
            Amount = payment.Amount,
            PaymentMethod = payment.PaymentMethod,
            Reference = payment.Reference,
            Notes = payment.Notes,
            CreatedAt = payment.CreatedAt
        };
    }
}
