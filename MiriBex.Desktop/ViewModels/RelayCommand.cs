/*
 * Turns delegates into an ICommand. CanExecute ignores its parameter and returns true when no
 * predicate was given, and CanExecuteChanged fires only when RaiseCanExecuteChanged is called.
 */
using System.Windows.Input;

namespace MiriBex.Desktop.ViewModels;

public class RelayCommand : ICommand
{
    private readonly Action<object?> _execute;
    private readonly Func<bool>? _canExecute;

    public RelayCommand(Action execute)
        : this(execute, null)
    {
    }

    public RelayCommand(Action execute, Func<bool>? canExecute)
    {
        _execute = _ => execute();
        _canExecute = canExecute;
    }

    /// <summary>
    /// No predicate is set here, so _canExecute stays null and CanExecute always returns true.
    /// </summary>
    public RelayCommand(Action<object?> execute)
    {
        _execute = execute;
    }

    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter) => _canExecute?.Invoke() ?? true;

    public void Execute(object? parameter) => _execute(parameter);

    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}
