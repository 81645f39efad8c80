namespace PokerEquityLab.App.ViewModels;

/// <summary>Where a card slot sits: a player's hole cards or the board.</summary>
public enum SlotKind
{
    HoleCard,
    Board,
}
