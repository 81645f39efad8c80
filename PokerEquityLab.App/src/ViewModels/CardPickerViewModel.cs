/*
 * Builds the grid of pickable cards, one choice per suit and rank, where each choice's command
 * hands its card to a shared callback. MarkUsed flags the choices whose cards are already placed
 * elsewhere.
 */
using System;
using System.Collections.Generic;

using PokerEquity.Core.Cards;

using PokerEquityLab.App.Mvvm;

namespace PokerEquityLab.App.ViewModels;

public sealed class CardChoiceViewModel : ObservableObject
{
    private bool _isUsed;

    public CardChoiceViewModel(Card card, Action<Card> choose)
    {
        Card = card;
        // The lambda captures this choice's card, so one shared callback can tell which card was
        // picked.
        ChooseCommand = new RelayCommand(() => choose(card));
    }

    public Card Card { get; }
    public RelayCommand ChooseCommand { get; }
    public string Text => Card.ToString();
    public bool IsRed => Card.IsRed;
    public Suit Suit => Card.Suit;
    public string RankText => CardGlyphs.RankText(Card.Rank);
    public string SuitGlyph => CardGlyphs.SuitSymbol(Card.Suit);

    public bool IsUsed
    {
        get => _isUsed;
        set => SetProperty(ref _isUsed, value);
    }
}

public sealed class CardPickerViewModel
{
    public CardPickerViewModel(Action<Card> choose)
    {
        var cards = new List<CardChoiceViewModel>(Card.Count);
        foreach (var suit in new[] { Suit.Spades, Suit.Hearts, Suit.Diamonds, Suit.Clubs })
        {
            // Counts down from Ace to Two, which relies on the Rank enum ordering Ace highest.
            // Each suit's row therefore reads high to low.
            for (var rank = Rank.Ace; rank >= Rank.Two; rank--)
            {
                cards.Add(new CardChoiceViewModel(Card.Create(rank, suit), choose));
            }
        }

        Cards = cards;
    }

    public IReadOnlyList<CardChoiceViewModel> Cards { get; }

    public void MarkUsed(IEnumerable<Card> usedCards)
    {
        // Merges all used cards into one bit set. Duplicates change nothing, and an empty input
        // leaves the mask at zero.
        ulong mask = 0;
        foreach (var card in usedCards)
        {
            mask |= card.Mask;
        }

        // Every choice is rewritten on each call, so cards missing from the latest set become
        // unused again.
        foreach (var card in Cards)
        {
            card.IsUsed = (card.Card.Mask & mask) != 0;
        }
    }
}
