/*
 * One paint-weight choice: a weight of 0.5 gets the name "50%" and a hint showing ":0.5", while 1
 * or above gets the full-weight hint. ApplyCommand passes the captured weight to the callback, and
 * IsActive is set from outside to mark the current choice.
 */
using PokerEquityLab.App.Mvvm;

namespace PokerEquityLab.App.ViewModels;

public sealed class RangeWeightViewModel : ObservableObject
{
    private bool _isActive;

    public RangeWeightViewModel(double weight, Action<double> apply)
    {
        Weight = weight;
        Name = FormattableString.Invariant($"{weight * 100d:0}%");
        Hint = weight >= 1d
            ? "Full weight: hands count once."
            : FormattableString.Invariant($"Paint hands with {weight * 100d:0}% weight (written as :{weight:0.##}).");
        ApplyCommand = new RelayCommand(() => apply(weight));
    }

    public double Weight { get; }
    public string Name { get; }
    public string Hint { get; }
    public RelayCommand ApplyCommand { get; }
    public bool IsActive { get => _isActive; set => SetProperty(ref _isActive, value); }
}
