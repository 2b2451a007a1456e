namespace MiriBex.Application;

/// <summary>
/// Thrown by application services when input fails business-rule validation. Carries one or more user-facing error strings.
/// </summary>
public class ValidationException : Exception
{
    public IReadOnlyList<string> Errors { get; }

    public ValidationException(string message) : base(message)
    {
        Errors = [message];
    }

    public ValidationException(IEnumerable<string> errors) : base(string.Join(" ", errors))
    {
        Errors = errors.ToList();
    }
}
