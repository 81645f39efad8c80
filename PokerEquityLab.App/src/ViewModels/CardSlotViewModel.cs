/*
 * Represents one labelled slot that either holds a card or is empty. Its select command passes the
 * slot itself to the owner's callback, so one handler can serve many slots. Changing the card also
 * raises change notifications for every display property derived from it.
 */
using System;

using PokerEquity.Core.Cards;

using PokerEquityLab.App.Mvvm;

namespace PokerEquityLab.App.ViewModels;

public sealed class CardSlotViewModel : ObservableObject
{
    private Card? _card;
    private bool _isSelected;

    public CardSlotViewModel(string label, string description, SlotKind kind, Action<CardSlotViewModel> select)
    {
        Label = label;
        Description = description;
        Kind = kind;
        SelectCommand = new RelayCommand(() => select(this));
    }

    public string Label { get; }
    public string Description { get; }
    public SlotKind Kind { get; }
    public RelayCommand SelectCommand { get; }

    public Card? Card
    {
        get => _card;
        set
        {
            // Skips the extra notifications when SetProperty reports that the value did not
            // change.
            if (!SetProperty(ref _card, value))
            {
                return;
            }

            // The derived properties below read the card field and have no setters of their own,
            // so bindings only refresh through these calls.
            OnPropertyChanged(nameof(Text));
            OnPropertyChanged(nameof(HasCard));
            OnPropertyChanged(nameof(IsEmpty));
            OnPropertyChanged(nameof(IsRed));
            OnPropertyChanged(nameof(Suit));
            OnPropertyChanged(nameof(RankText));
            OnPropertyChanged(nameof(SuitGlyph));
        }
    }

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    /// <summary>
    /// An empty slot shows empty text and glyphs, a null Suit and IsRed false.
    /// </summary>
    public bool HasCard => _card is not null;
    public bool IsEmpty => _card is null;
    public bool IsRed => _card?.IsRed ?? false;
    public Suit? Suit => _card?.Suit;
    public string RankText => _card is { } card ? CardGlyphs.RankText(card.Rank) : string.Empty;
    public string SuitGlyph => _card is { } card ? CardGlyphs.SuitSymbol(card.Suit) : string.Empty;
    public string Text => _card?.ToString() ?? string.Empty;

    /// <summary>
    /// Goes through the Card setter so that clearing raises the same notifications as placing a
    /// card.
    /// </summary>
    public void Clear() => Card = null;
}
