/*
 * Holds one player's seat: two hole-card slots, range text parsed into a PokerRange, a range grid
 * editor, and the equity figures shown for it. The range text is the single source of truth.
 * Typing, grid commits and slot picks all go through ApplyRangeText, which reparses the text,
 * syncs the slots and the grid, clears old results and then calls the scenario callback. Slot
 * changes feed back into the text, and _isUpdatingSlots stops the loop when the text writes the
 * slots. Results come in through SetResult and ClearResult, and the hand label through UpdateHand.
 */
using System.ComponentModel;
using System.Numerics;
using PokerEquity.Core.Cards;
using PokerEquity.Core.Equity;
using PokerEquityLab.App.Mvvm;

namespace PokerEquityLab.App.ViewModels;

public sealed class PlayerViewModel : ObservableObject
{
    /// <summary>
    /// Runs after every effective range change, once results have been cleared, so the owner sees
    /// the new range with no stale equity.
    /// </summary>
    private readonly Action _scenarioChanged;
    private string _rangeText = string.Empty;
    private PokerRange _range = PokerRange.Empty;
    private string? _rangeError;
    /// <summary>
    /// True while UpdateSlotCardsFromRange writes slot cards, so OnHoleCardChanged ignores those
    /// writes instead of rewriting the range text from them.
    /// </summary>
    private bool _isUpdatingSlots;
    private bool _hasResult;
    private bool _isLeader;
    private double _equity;
    private string _equityText = "-";
    private string _winText = "-";
    private string _tieText = "-";
    private string _loseText = "-";
    private string _handText = string.Empty;

    public PlayerViewModel(string name, Action scenarioChanged, Action<CardSlotViewModel> selectSlot)
    {
        Name = name;
        _scenarioChanged = scenarioChanged;
        FirstCard = new CardSlotViewModel("1", name + " · card 1", SlotKind.HoleCard, selectSlot);
        SecondCard = new CardSlotViewModel("2", name + " · card 2", SlotKind.HoleCard, selectSlot);
        FirstCard.PropertyChanged += OnHoleCardChanged;
        SecondCard.PropertyChanged += OnHoleCardChanged;
        // The editor reads the current text through the closure and writes through ApplyRangeText,
        // so grid commits take the same path as typed text. The Refresh call syncs the grid with
        // the initial empty text.
        RangeEditor = new RangeEditorViewModel(() => _rangeText, ApplyRangeText);
        RangeEditor.Refresh();
    }

    public string Name { get; }
    public CardSlotViewModel FirstCard { get; }
    public CardSlotViewModel SecondCard { get; }
    public RangeEditorViewModel RangeEditor { get; }

    public string RangeText
    {
        get => _rangeText;
        set => ApplyRangeText(value);
    }

    public string? RangeError
    {
        get => _rangeError;
        private set
        {
            if (SetProperty(ref _rangeError, value))
            {
                OnPropertyChanged(nameof(HasRangeError));
            }
        }
    }

    public bool HasRangeError => !string.IsNullOrEmpty(_rangeError);
    /// <summary>
    /// Invariant formatting keeps '.' as the decimal separator: up to two decimals for the combo
    /// weight and one for the percentage.
    /// </summary>
    public string RangeSummary => FormattableString.Invariant($"{_range.TotalWeight:0.##} combos · {_range.PercentageOfDeck:0.0}%");
    public PokerRange Range => _range;
    public Combo? SingleCombo { get; private set; }
    public bool HasSingleCombo => SingleCombo is not null;
    public bool HasResult { get => _hasResult; private set => SetProperty(ref _hasResult, value); }
    public bool IsLeader { get => _isLeader; set => SetProperty(ref _isLeader, value); }

    public double Equity
    {
        get => _equity;
        private set
        {
            if (SetProperty(ref _equity, value))
            {
                OnPropertyChanged(nameof(EquityPercent));
            }
        }
    }

    public double EquityPercent => _equity * 100d;
    public string EquityText { get => _equityText; private set => SetProperty(ref _equityText, value); }
    public string WinText { get => _winText; private set => SetProperty(ref _winText, value); }
    public string TieText { get => _tieText; private set => SetProperty(ref _tieText, value); }
    public string LoseText { get => _loseText; private set => SetProperty(ref _loseText, value); }

    /// <summary>
    /// DetailsText is computed, and the text setters do not raise it, so SetResult and ClearResult
    /// raise it themselves.
    /// </summary>
    public string DetailsText => HasResult ? FormattableString.Invariant($"Win {WinText} · Tie {TieText} · Lose {LoseText}") : string.Empty;

    public string HandText { get => _handText; private set => SetProperty(ref _handText, value); }

    public void SetRange(string text) => ApplyRangeText(text);

    public void SetResult(PlayerEquity equity)
    {
        Equity = equity.Equity;
        EquityText = Percent(equity.Equity);
        WinText = Percent(equity.Win);
        TieText = Percent(equity.Tie);
        LoseText = Percent(equity.Lose);
        HasResult = true;
        OnPropertyChanged(nameof(DetailsText));
    }

    /// <summary>
    /// IsLeader is reset as well, so a cleared player never keeps a leader mark from an earlier
    /// run.
    /// </summary>
    public void ClearResult()
    {
        HasResult = false;
        IsLeader = false;
        Equity = 0;
        EquityText = "-";
        WinText = "-";
        TieText = "-";
        LoseText = "-";
        OnPropertyChanged(nameof(DetailsText));
    }

    public void UpdateHand(IReadOnlyList<Card> board)
    {
        if (SingleCombo is not { } combo)
        {
            HandText = string.Empty;
            return;
        }
        // Only a single exact combo gets a label. With three or more board cards it is described
        // against the board; before the flop it shows the combo's pattern text.
        HandText = board.Count >= 3 ? HandStrength.Describe(combo, board) : combo.ToPattern().ToString();
    }

    private void ApplyRangeText(string? text)
    {
        var normalized = text ?? string.Empty;
        // Null is treated as empty first. If the text is unchanged, SetProperty returns false and
        // nothing happens: no reparse, no result clearing and no scenario callback.
        if (!SetProperty(ref _rangeText, normalized, nameof(RangeText))) { return; }
        if (RangeParser.TryParse(normalized, out var range, out var error))
        {
            RangeError = null;
            _range = range;
        }
        else
        {
            // On a parse error the invalid text stays in RangeText for editing, but the range
            // becomes empty.
            RangeError = error;
            _range = PokerRange.Empty;
        }
        // Only exactly one combo with weight 1 (within 1e-9) counts as a single combo. A lone
        // combo at weight 0.5 does not count, so it fills no slots as a pair.
        SingleCombo = _range.ComboCount == 1 && Math.Abs(_range.Combos[0].Weight - 1.0) < 1e-9 ? _range.Combos[0].Combo : null;
        UpdateSlotCardsFromRange();
        OnPropertyChanged(nameof(RangeSummary));
        OnPropertyChanged(nameof(Range));
        OnPropertyChanged(nameof(HasSingleCombo));
        // The slots are synced before the grid refresh and the result clearing, and the scenario
        // callback runs last, once the view model is fully updated.
        RangeEditor.Refresh();
        ClearResult();
        _scenarioChanged();
    }

    private void UpdateSlotCardsFromRange()
    {
        // Auto-fill the slots from the range: a single combo fills both slots, while a range
        // whose combos all contain one card (e.g. "Ah") fills that card. Otherwise the slots
        // are freed so they can be chosen individually.
        var sharedCard = SingleCombo is null ? FindSharedCard(_range) : null;
        if (SingleCombo is null && sharedCard is null)
        {
            // Without the flag, each null write would call back into OnHoleCardChanged and reapply
            // text while this update is still running.
            _isUpdatingSlots = true;
            try
            {
                FirstCard.Card = null;
                SecondCard.Card = null;
            }
            finally
            {
                _isUpdatingSlots = false;
            }
            return;
        }

        _isUpdatingSlots = true;
        try
        {
            if (SingleCombo is { } combo)
            {
                FirstCard.Card = combo.First;
                SecondCard.Card = combo.Second;
            }
            else if (sharedCard is { } shared)
            {
                // Keep the shared card in whichever slot already holds it and clear the other;
                // if neither holds it, put it in the first slot.
                if (FirstCard.Card == shared)
                {
                    SecondCard.Card = null;
                }
                else if (SecondCard.Card == shared)
                {
                    FirstCard.Card = null;
                }
                else
                {
                    FirstCard.Card = shared;
                    SecondCard.Card = null;
                }
            }
        }
        finally
        {
            _isUpdatingSlots = false;
        }
    }

    private static Card? FindSharedCard(PokerRange range)
    {
        // A range of fewer than two combos has no shared card. A single combo is handled by
        // SingleCombo instead.
        if (range.ComboCount < 2) { return null; }

        // A card is shared when it appears in every combo of the range.
        var common = ulong.MaxValue;
        foreach (var weighted in range.Combos)
        {
            // The 64-bit card masks are ANDed together. For combos AhKs and AhQd only the Ah bit
            // survives, so PopCount is 1 and that bit's index becomes the card. The loop stops
            // early once no bit is left in common.
            common &= weighted.Combo.Mask;
            if (common == 0UL) { return null; }
        }
        return BitOperations.PopCount(common) == 1 ? Card.FromId(BitOperations.TrailingZeroCount(common)) : null;
    }

    private void OnHoleCardChanged(object? sender, PropertyChangedEventArgs args)
    {
        // The handler reacts only to Card changes made by the user, not to other slot properties
        // or to auto-fill writes.
        if (_isUpdatingSlots || args.PropertyName != nameof(CardSlotViewModel.Card)) { return; }
        if (FirstCard.Card is { } first && SecondCard.Card is { } second)
        {
            // With both slots set, the range text becomes exactly that combo. Reapplying it
            // rewrites the slots from the parsed combo, under the flag.
            ApplyRangeText(Combo.Create(first, second).ToString());
        }
        else if ((FirstCard.Card ?? SecondCard.Card) is { } card)
        {
            // With one slot set, the range becomes that one card, so FindSharedCard later keeps
            // the card in its slot.
            ApplyRangeText(card.ToString());
        }
        else
        {
            ApplyRangeText(string.Empty);
        }
    }

    /// <summary>
    /// For example, 0.5 formats as "50.00%", always with a '.' separator.
    /// </summary>
    private static string Percent(double value) => FormattableString.Invariant($"{value * 100d:0.00}%");
}
