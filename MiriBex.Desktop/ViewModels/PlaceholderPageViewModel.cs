/*
 * Carries one fixed message for a section without its own page.
 */
namespace MiriBex.Desktop.ViewModels;

public class PlaceholderPageViewModel
{
    public PlaceholderPageViewModel(string message)
    {
        Message = message;
    }

    public string Message { get; }
}
