namespace MiriBex.Application.Licensing;

public class LicenseInfo
{
    /// <summary>
    /// The product this license belongs to.
    /// </summary>
    public string ProductCode { get; set; } = "IXDEVIK-DESKTOP";
    public string? LicenseKey { get; set; }
    public LicenseStatus Status { get; set; }
    public LicenseType Type { get; set; }
    public string? CustomerName { get; set; }
    public string? CustomerEmail { get; set; }
    public DateTime? ActivatedOnUtc { get; set; }
    public DateTime? ExpiryDateUtc { get; set; }
    public DateTime TrialStartDateUtc { get; set; }

    /// <summary>
    /// The latest date observed. Compared against the current
    /// machine date to detect the classic clock-rollback trial reset.
    /// </summary>
    public DateTime LastKnownDateUtc { get; set; }

    public bool ClockRollbackDetected { get; set; }
    public DateTime LastValidatedOnUtc { get; set; }

    /// <summary>The server's activation id when the licence was activated online; null otherwise.</summary>
    public Guid? ActivationId { get; set; }

    public LicenseInfo Clone() => (LicenseInfo)MemberwiseClone();
}
