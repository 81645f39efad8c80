using System.Windows.Input;

namespace PokerEquityLab.App.Mvvm;

/// <summary>A command that runs an action; with no canExecute it can always run.</summary>
public class RelayCommand : ICommand
{
    private readonly Action _execute;
    private readonly Func<bool>? _canExecute;

    public RelayCommand(Action execute, Func<bool>? canExecute = null)
    {
        _execute = execute;
        _canExecute = canExecute;
    }

    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter) => _canExecute?.Invoke() ?? true;

    public void Execute(object? parameter) => _execute();

    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}

/// <summary>A command that starts an asynchronous task.</summary>
public sealed class AsyncRelayCommand : RelayCommand
{
    public AsyncRelayCommand(Func<Task> execute, Func<bool>? canExecute)
        : base(async () => await execute(), canExecute)
    {
    }
}
