/*
 * One cell of the hand-pattern grid: a fixed pattern and a mutable weight. A weight change also
 * raises IsPainted and WeightLabel, so bindings on those update.
 */
using System.Globalization;
using PokerEquity.Core.Cards;
using PokerEquityLab.App.Mvvm;

namespace PokerEquityLab.App.ViewModels;

public sealed class RangeCellViewModel : ObservableObject
{
    private double _weight;

    public RangeCellViewModel(HandPattern pattern)
    {
        Pattern = pattern;
    }

    public HandPattern Pattern { get; }
    public string Text => Pattern.ToString();

    public double Weight
    {
        get => _weight;
        set
        {
            if (!SetProperty(ref _weight, value)) { return; }
            OnPropertyChanged(nameof(IsPainted));
            OnPropertyChanged(nameof(WeightLabel));
        }
    }

    public bool IsPainted => _weight > 0;

    /// <summary>
    /// A label shows only for partial weights. For example, 0.25 shows "25%", while 0 and 1 show
    /// nothing.
    /// </summary>
    public string WeightLabel => _weight is > 0 and < 1
        ? Math.Round(_weight * 100d).ToString("0", CultureInfo.InvariantCulture) + "%"
        : string.Empty;
}
